/*
 * Code-behind for the borderless welcome window bound to the shared WelcomeScreenViewModel. On
 * load it selects the Home option, mirrors the saved remember-launcher-mode flag and subscribes to
 * global messages so that flag stays in sync. Checking the Settings option shows the shared
 * Settings window as a modal dialog owned by this window; when it closes, the window is enabled
 * again and Home is reselected. Closing the window closes the view model unless IsShutdown has
 * been set to false.
 */
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using Launcher.Studio.Views.SettingsViews;
using StudioResources.UserControls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for WelcomeScreen.xaml
    /// </summary>
    public partial class WelcomeScreen : Window
    {
        private WelcomeScreenViewModel _viewModel = WelcomeScreenViewModel.Instance;
        private Visibility _isTextVinsable = Visibility.Visible;
        /// <summary>
        /// When true, closing this window also closes the view model.
        /// </summary>
        public bool IsShutdown = true;

        public WelcomeScreen()
        {
            InitializeComponent();
            this.DataContext = _viewModel;

            this.Loaded += WelcomeScreen_Loaded;
        }

        private void WelcomeScreen_Loaded(object sender, RoutedEventArgs e)
        {
            rd_Home.IsChecked = true;
            chkChoosenLauncherMode.IsChecked = Launcher.Properties.Settings.Default.RememberLauncherMode;
            Global.Subscribe(OnReceiveGlobalMessage);
        }

        private void OnReceiveGlobalMessage(GlobalEventArgs args)
        {
            if (args == null) return;
            if (args.CommandType == EnumCommandType.RememberLauncherModeChanged)
            {
                if (IsVisible)
                {
                    // reset ChoosenLauncher due to its oneside behavior (ProMode -> StudioMode)
                    Launcher.Properties.Settings.Default.ChoosenLauncherMode = "";
                    Launcher.Properties.Settings.Default.Save();
                }

                // The checkbox is updated through the application dispatcher so it runs on the UI
                // thread whichever thread published the message.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    chkChoosenLauncherMode.IsChecked = Launcher.Properties.Settings.Default.RememberLauncherMode;
                });
            }
        }

        /// <summary>
        /// Plain wrapper over the backing field with no change notification.
        /// </summary>
        public Visibility isTextVinsable
        {
            get { return _isTextVinsable; }
            set { _isTextVinsable = value; }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Close();
            // Callers that set IsShutdown to false keep the view model open when the window
            // closes.
            if (IsShutdown)
            {
                _viewModel.Close();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void rd_Settings_Checked(object sender, RoutedEventArgs e)
        {
            Settings view = Settings.Instance;
            // A Closed handler is attached each time the Settings option is checked.
            view.Closed += settingView_Closed;
            // This window is disabled and made the owner before ShowDialog, which blocks until
            // Settings closes.
            this.IsEnabled = false;
            view.Owner = this;
            view.Background = Brushes.Transparent;
            view.ShowDialog();
        }

        private void settingView_Closed(object sender, EventArgs e)
        {
            this.IsEnabled = true;
            // Reselecting Home unchecks the Settings option, so checking it again raises Checked
            // and reopens Settings.
            rd_Home.IsChecked = true;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
    }
}
