/*
 * Hosts the settings window, where each option's Checked handler swaps one of several cached page
 * objects into rightContentControl, and a static Instance property hands out one shared window.
 * Showing the window through Show or ShowOnProjectMainWindow sets PPDriverManager.CanRun to false,
 * and closing it sets the flag back to true. Closed and CloseSetting both clear the cached
 * instance, so the next Instance access builds a fresh window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Launcher.Manager;
using Launcher.Properties;
using Launcher.Studio.Common.Events;
using Launcher.Studio.Common.MockDatas;
using Launcher.Studio.ViewModels.SettingsViewModels;
using StudioResources.UserControls;

namespace Launcher.Studio.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        Feedback feedback;
        Shortcuts shortcuts;

        /// <summary>
        /// Pages are created once per window and reused, so switching between options keeps each
        /// page's state until the window is closed.
        /// </summary>
        private Account account = new Account();
        private General general = new General();
        private AudioAndVideo audioAndVideo = new AudioAndVideo();
        private BackgroundView backgroudView = new BackgroundView();
        private About about = new About();
        Launcher.Studio.ViewModels.SettingsViewModels.ShortcutViewModel shortcutsDic = new Launcher.Studio.ViewModels.SettingsViewModels.ShortcutViewModel();

        /// <summary>
        /// Cached window behind Instance; it is reset to null on close because a closed WPF window
        /// cannot be shown again.
        /// </summary>
        private static Settings _instance = null;

        public Settings()
        {
            this.InitializeComponent();
            this.Closing += Settings_Closing;
            this.Closed += Settings_Closed;
            this.gridProgress.DataContext = GeneralViewModel.Instance;

            Account.IsChecked = true;

            // The same text is passed to Global.GetWindow in Shortcuts when it opens its message
            // boxes.
            feedback = new Feedback("Milerel Presenter Settings");
            shortcutsDic.Shortcuts = ShortcutMockData.GetDataShortcuts();
            // Shortcuts reads its entries from Properties.Settings.Default, not from the mock list
            // assigned to shortcutsDic above.
            shortcuts = new Shortcuts();
        }

        void Settings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Undoes the CanRun = false set by Show and ShowOnProjectMainWindow, and brings the
            // owner back to the front.
            PPDriverManager.CanRun = true;
            if (this.Owner != null)
            {
                this.Owner.Activate();
            }
        }

        void Settings_Closed(object sender, System.EventArgs e)
        {
            _instance = null;
        }

        public void CloseSetting()
        {
            // Close raises Closed, which already clears _instance; the reset below repeats that.
            this.Close();
            _instance = null;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseSetting();
        }

        private void General_Checked(object sender, RoutedEventArgs e)
        {
            // Each option wraps its cached page in a new Frame, replacing whatever the content
            // control held before.
            rightContentControl.Content = new Frame { Content = general };
        }

        private void Account_Checked(object sender, RoutedEventArgs e)
        {
            rightContentControl.Content = new Frame { Content = account };
        }

        private void VideoAudio_Checked(object sender, RoutedEventArgs e)
        {
            rightContentControl.Content = new Frame { Content = audioAndVideo };
        }

        private void Background_Checked(object sender, RoutedEventArgs e)
        {
            rightContentControl.Content = new Frame { Content = backgroudView };
        }

        private void Shortcuts_Checked(object sender, RoutedEventArgs e)
        {
            rightContentControl.Content = new Frame { Content = shortcuts };
        }

        private void About_Checked(object sender, RoutedEventArgs e)
        {
            rightContentControl.Content = new Frame { Content = about };
        }

        private void Feedback_Checked(object sender, RoutedEventArgs e)
        {
            rightContentControl.Content = new Frame { Content = feedback };
        }

        /// <summary>
        /// Hides Window.Show instead of overriding it, because Window.Show is not virtual, so only
        /// calls made through a Settings reference set CanRun to false. With an owner, the window
        /// is centred on it and sized to the owner's current ActualWidth and ActualHeight.
        /// </summary>
        public void Show()
        {
            PPDriverManager.CanRun = false;
            if (Owner != null)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.Width = Owner.ActualWidth;
                this.Height = Owner.ActualHeight;
                base.Show();
            }
            else
                base.Show();
        }

        /// <summary>
        /// Unlike Show, this keeps whatever position and size were set before the call, since the
        /// startup location is Manual.
        /// </summary>
        public void ShowOnProjectMainWindow()
        {
            PPDriverManager.CanRun = false;
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            base.Show();
        }

        /// <summary>
        /// Creates the window on first use or after the previous one has closed; every later access
        /// returns that same window.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Settings();
                }
                return _instance;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void SettingsScreen_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
