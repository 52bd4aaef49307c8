using System.Windows.Navigation;

namespace Launcher
{
    /// <summary>
    /// Hosts the camera troubleshooting page; DialogResult tells whether the camera came up
    /// </summary>
    public class CameraErrorWindow : NavigationWindow
    {
        public bool isUeInit = false;
        public string CameraName;
        public int CameraErrorCode = 0;

        public CameraErrorWindow()
        {
            Title = "Milerel Presenter";
            Width = 520;
            Height = 420;
            ShowsNavigationUI = false;
            Navigate(new CameraProblemTroubleshootingPage(this));
        }
    }
}
