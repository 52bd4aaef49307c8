using System.Windows;
using Launcher.LocalText;

namespace Launcher
{
    /// <summary>
    /// Asks before leaving the annotation with drawings on screen; "don't show again" is kept in the settings (the caller saves them)
    /// </summary>
    public partial class LeaveWorkingFunction : Window
    {
        public LeaveWorkingFunction(string title, string content, bool isHideSecondButton)
        {
            InitializeComponent();
            Title = title;
            txtTitle.Text = title;
            txtContent.Text = content;
            chkDontShowAgain.Content = Lang.DontShowAgain;
            chkDontShowAgain.IsChecked = Properties.Settings.Default.DontShowQuitAnnoAlert;
            yesBtn.Content = Lang.OKTest;
            noBtn.Content = Lang.CancelText;
            if (isHideSecondButton)
            {
                noBtn.Visibility = Visibility.Collapsed;
            }
        }

        private void yesBtn_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.DontShowQuitAnnoAlert = chkDontShowAgain.IsChecked == true;
            DialogResult = true;
        }
    }
}
