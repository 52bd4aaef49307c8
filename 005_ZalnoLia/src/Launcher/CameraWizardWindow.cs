using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Launcher
{
    /// <summary>
    /// The camera set-up wizard (opened from Help): the device speed test, then the end page
    /// </summary>
    public class CameraWizardWindow : NavigationWindow
    {
        public bool isUeInit = false;
        public bool IsBenchmarking = false;
        public Page introPage;
        public Page wizardPage3;

        public CameraWizardWindow()
        {
            Title = "Camera setup";
            Width = 520;
            Height = 420;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowsNavigationUI = false;
            introPage = new CameraWizardDeviceSpeedPage(this);
            wizardPage3 = new Page { Content = new TextBlock { Text = "Your camera is set up.", Margin = new Thickness(12) } };
            Navigate(introPage);
        }
    }
}
