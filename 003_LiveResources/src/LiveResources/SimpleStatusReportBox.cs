using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveResources
{
    /// <summary>
    /// A small topmost status box: an image (or a running progress bar while in progress) and a message.
    /// </summary>
    public class SimpleStatusReportBox : Window
    {
        private Border m_frame = new Border();
        private Image m_image = new Image();
        private ProgressBar m_progress = new ProgressBar() { IsIndeterminate = true };
        private TextBlock m_message = new TextBlock() { Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center };

        public SimpleStatusReportBox()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;

            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(m_image);
            panel.Children.Add(m_progress);
            panel.Children.Add(m_message);
            m_frame.Child = panel;
            Content = m_frame;
        }

        public double ImageWidth
        {
            get { return m_image.Width; }
            set { m_image.Width = m_progress.Width = value; }
        }

        public double ImageHeight
        {
            get { return m_image.Height; }
            set { m_image.Height = m_progress.Height = value; }
        }

        public Thickness ImageMargin
        {
            get { return m_image.Margin; }
            set { m_image.Margin = m_progress.Margin = value; }
        }

        public string MessageContent
        {
            get { return m_message.Text; }
            set { m_message.Text = value; }
        }

        public Brush FrameBackground
        {
            get { return m_frame.Background; }
            set { m_frame.Background = value; }
        }

        public ImageSource NormalImage
        {
            get { return m_image.Source; }
            set { m_image.Source = value; }
        }

        public bool IsInprogress
        {
            get { return m_progress.Visibility == Visibility.Visible; }
            set
            {
                m_progress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                m_image.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
