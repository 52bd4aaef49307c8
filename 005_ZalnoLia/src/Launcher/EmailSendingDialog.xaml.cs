using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Launcher
{
    /// <summary>
    /// Asks for the recipients, subject and message of an annotation screenshot to send by email
    /// </summary>
    public partial class EmailSendingDialog : Window
    {
        public EmailSendingDialog()
        {
            InitializeComponent();
        }

        public string ImageSourcePath
        {
            set
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(value);
                image.EndInit();
                ScreenshotImage.Source = image;
            }
        }

        public string EmailSender
        {
            get { return txtSender.Text; }
            set { txtSender.Text = value; }
        }

        public string MessageTitle
        {
            get { return txtTitle.Text; }
            set { txtTitle.Text = value; }
        }

        public string InputText
        {
            get { return txtRecipients.Text; }
        }

        public string AdditionalBody
        {
            get { return txtBody.Text; }
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
