/*
 * Shows a welcome window whose way of closing is recorded in the shared Global.IsOnBoarding flag,
 * which is true only when the text button closed it and false otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Launcher.Studio.Common;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for ProjectWelcomeWindow.xaml
    /// </summary>
    public partial class ProjectWelcomeWindow
    {
        #region Constructor
        public ProjectWelcomeWindow()
        {
            InitializeComponent();
            // Cleared on open, so closing the window any other way leaves onboarding off.
            Global.IsOnBoarding = false;
        }
        #endregion

        #region Events
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BGTextButton_Click(object sender, RoutedEventArgs e)
        {
            Global.IsOnBoarding = true;
            this.Close();
        }
        #endregion
    }
}
