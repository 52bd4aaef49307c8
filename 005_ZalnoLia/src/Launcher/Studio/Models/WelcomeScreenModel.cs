/*
 * Supplies the text and the close action for the welcome screen, using the running App for its
 * version and its open windows.
 */
namespace Launcher.Studio.Models
{
    public class WelcomeScreenModel
    {
        private static WelcomeScreenModel _instance = null;

        public WelcomeScreenModel()
        {
        }

        public string AppVersion()
        {
            App app = System.Windows.Application.Current as App;
            // Appends (x64) when pointers are 8 bytes and (x86) otherwise.
            return string.Format("Presenter " + app.CurrentVersion.ToString() + (System.IntPtr.Size == 8 ? " (x64)" : " (x86)"));
        }

        public string LastUpdated()
        {
            return "";
        }

        public void Close()
        {
            App app = System.Windows.Application.Current as App;
            //  Only happens if this is the only window and no window is to be brought up -> then shut down.
            if (!(app.m_newControlPanel != null && app.m_newControlPanel.IsVisible) || !(app.m_loginScreen != null))
            {
                // Reached when the control panel is null or hidden, or when no login screen object
                // exists.
                app.Shutdown();
            }
        }

        /// <summary>
        /// A non-static accessor that fills the static field on first use, so it can only be called
        /// on an existing instance.
        /// </summary>
        public WelcomeScreenModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WelcomeScreenModel();
                }

                return _instance;
            }
        }
    }
}
