/*
 * A help window that greets the signed-in user, shows the running assembly's version and, for
 * trial subscriptions, the remaining trial days, and opens web pages under the configured cloud
 * server prefix. Its three string dependency properties are bound through DataContext and are
 * refreshed each time the window becomes visible. Tutorial buttons and clickable grid items both
 * map an identifier to a URL suffix and fall back to the help page. Camera setup closes this
 * window and runs the camera wizard modally with a control panel toggle forced on, then puts the
 * toggle back.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using LiveResources;
using Control = System.Windows.Controls.Control;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : Window
    {
        public string Username
        {
            get { return (string) GetValue(UsernameProperty); }
            set { SetValue(UsernameProperty, value); }
        }

        public static readonly DependencyProperty UsernameProperty =
            DependencyProperty.Register("Username", typeof(string), typeof(Help));


        public string VersionNumber
        {
            get { return (string)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }

        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register("VersionNumber", typeof(string), typeof(Help));

        public string DaysLeft
        {
            get { return (string)GetValue(DaysLeftProperty); }
            set { SetValue(DaysLeftProperty, value); }
        }

        public static readonly DependencyProperty DaysLeftProperty =
            DependencyProperty.Register("DaysLeft", typeof(string), typeof(Help));

        /// <summary>
        /// DataContext is set after InitializeComponent so XAML bindings resolve against this
        /// window's properties; the `as` cast leaves app null when the current application is not
        /// App, and the Owner line then throws.
        /// </summary>
        public Help()
        {
            var app = Application.Current as App;

            InitializeComponent();
            DataContext = this;

            Owner = app.m_newControlPanel;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which holds here because this runs on
            // MouseLeftButtonDown.
            DragMove();
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            // The suffix is appended directly with no separator, so the prefix setting must end in
            // one.
            string url = Launcher.Properties.Settings.Default.CloudServerPrefix + "pricing";
            Process.Start(new ProcessStartInfo(url));
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            // Persists user settings before the window closes.
            Properties.Settings.Default.Save();
            this.Close();
        }

        private void Support_Click(object sender, RoutedEventArgs e)
        {
            string url = string.Format("{0}help", Launcher.Properties.Settings.Default.CloudServerPrefix);
            Process.Start(new ProcessStartInfo(url));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }


        private void Tutorial_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws if this handler is attached to anything other than an ImageButton.
            var btn = (LiveResources.ImageButton) sender;

            var url = Launcher.Properties.Settings.Default.CloudServerPrefix;

            // The suffix is chosen by the button's Name; any name not listed opens the help page.
            switch (btn.Name)
            {
                case "AdobeConnectTutorial":
                    url += "adobeconnect";
                    break;
                case "WebexTutorial":
                    url += "view/5QFf9kMNtV";
                    break;
                case "RecordTutorial":
                    url += "view/6CpNwb1E05f";
                    break;
                default:
                    url += "help";
                    break;
            }
            Process.Start(new ProcessStartInfo(url));
        }


        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the window's own Visibility rather than the event values, and runs on every
            // show, so the text is rebuilt from current login data each time.
            if (this.Visibility == Visibility.Visible)
            {
                var app = (App) Application.Current;
                Username = "Welcome, " + app.m_cloud.GetFriendlyUsername();
                VersionNumber = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                var lr = app.loginResult;

                // DaysLeft and the upgrade button are only touched for trial users; otherwise they
                // keep whatever value they already had.
                if (lr.subscriptionStatus == RalbeRex.SubscriptionStatus.Trial)
                {
                    DaysLeft = "Trial Days Remaining: " + lr.trialDaysLeft.ToString();
                    UpgradeButton.Visibility = Visibility.Visible;
                }

                // The record section is shown or collapsed to match the user's record capability.
                recordCapacity.Visibility = lr.userCapabilities.recordEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void Grid_Help_Click(object sender, MouseButtonEventArgs e)
        {
            // Senders that are not FrameworkElements are ignored, and the choice uses Tag instead
            // of Name; a null or unlisted Tag opens the help page, while a non-string Tag makes
            // the cast throw.
            if (sender is FrameworkElement)
            {
                var fe = (FrameworkElement) sender;

                var url = Launcher.Properties.Settings.Default.CloudServerPrefix;

                switch ((string)fe.Tag)
                {
                    case "AdobeConnectTutorial":
                        url += "adobeconnect";
                        break;
                    case "WebexTutorial":
                        url += "view/5QFf9kMNtV";
                        break;
                    case "RecordTutorial":
                        url += "view/6CpNwb1E05f";
                        break;
                    default:
                        url += "help";
                        break;
                }
                Process.Start(new ProcessStartInfo(url));
            }
        }

        private void CameraSetup_Click(object sender, RoutedEventArgs e)
        {
            // Closing first keeps the help window from sitting behind the modal wizard.
            this.Close();

            var app = (App) Application.Current; 
            // Remembers the toggle state so it can be restored after the wizard.
            var oneTouch = app.m_newControlPanel.ToggleUeBtnChecked;

            app.m_newControlPanel.ToggleUeBtnChecked = true; // Make sure Milerel is the output device
            var camwiz = new CameraWizardWindow();

            // ShowDialog blocks until the wizard closes, so the restore below runs only
            // afterwards.
            camwiz.ShowDialog();

            app.m_newControlPanel.ToggleUeBtnChecked = oneTouch; // Switch back to what they previously had
        }
    }
}
