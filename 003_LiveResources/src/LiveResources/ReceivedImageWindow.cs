using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace LiveResources
{
    /// <summary>
    /// Shows an image received by URL, fading in and out.
    /// </summary>
    public class ReceivedImageWindow : Window
    {
        public delegate void updateImageComplete();

        public string imageURL;

        private Image m_image = new Image();
        private BitmapImage m_downloadedImage;

        public ReceivedImageWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            MaxWidth = SystemParameters.WorkArea.Width * 0.8;
            MaxHeight = SystemParameters.WorkArea.Height * 0.8;
            Content = m_image;
        }

        // Downloads the image at imageURL; onComplete is called once it is there.
        public void updateImage(updateImageComplete onComplete)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(imageURL);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            m_downloadedImage = image;

            if (image.IsDownloading)
            {
                image.DownloadCompleted += (s, e) => onComplete();
            }
            else
            {
                onComplete();
            }
        }

        public void updateFrame()
        {
            m_image.Source = m_downloadedImage;
        }

        public void fadeWindow(string fade, int milliseconds)
        {
            Fade(this, fade == "fadeIn", milliseconds);
        }

        internal static void Fade(Window window, bool fadeIn, int milliseconds)
        {
            DoubleAnimation animation = new DoubleAnimation(fadeIn ? 1.0 : 0.0, TimeSpan.FromMilliseconds(milliseconds));
            if (fadeIn)
            {
                window.Opacity = 0.0;
                window.Show();
            }
            else
            {
                animation.Completed += (s, e) => window.Hide();
            }
            window.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}
