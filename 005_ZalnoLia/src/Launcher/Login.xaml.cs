using System;
using System.ComponentModel;
using System.Windows;
using Launcher.Manager;
using Launcher.Properties;
using Launcher.Studio.Common;
using LiveResources;
using RalbeRex;

namespace Launcher
{
    /// <summary>
    /// The sign-in window: signs the user in to the cloud, then opens the mode chooser; in Pro mode it starts the control panel
    /// </summary>
    public partial class Login : Window
    {
        private LoginResult m_loginResult;

        public Login()
        {
            InitializeComponent();
            InitialState();
        }

        public LoginResult LoginResult
        {
            get { return m_loginResult; }
        }

        /// <summary>
        /// Fills the form from the saved sign-in settings (emptied on logout)
        /// </summary>
        public void InitialState()
        {
            LoginCtrl.Text = Settings.Default.UserName;
            txtPassword.Password = LoginService.ReadPassword(Settings.Default.Password);
            chkRememberPassword.IsChecked = Settings.Default.RememberPassword;
            txtError.Text = string.Empty;
            txtError.Visibility = Visibility.Collapsed;
            btnSignIn.IsEnabled = true;
        }

        /// <summary>
        /// Signs in with the form's user name and password, or with the token of a milerel: link; throws when the cloud refuses
        /// </summary>
        public void SignIn()
        {
            App app = (App)Application.Current;
            string userName = LoginCtrl.Text.Trim();
            string password = txtPassword.Password;
            string token = null;
            if (app.m_validCommand && app.m_token != null)
            {
                token = app.m_token;
                userName = app.m_username;
            }

            if (app.m_cloud == null)
            {
                app.m_cloud = LoginService.CreateCloud(Settings.Default.CloudServerPrefix);
            }

            LoginResult result = new LoginResult();
            string chatServer = null;
            string chatToken = null;
            string error = LoginService.SignIn(app.m_cloud, app.GetUuid(), userName, password, token, ref result, ref chatServer, ref chatToken);
            if (error != null)
            {
                txtError.Text = error;
                txtError.Visibility = Visibility.Visible;
                throw new InvalidOperationException(error);
            }

            m_loginResult = result;
            app.loginResult = result;
            app.m_login = result.username;
            app.m_password = password;
            app.m_chatServer = chatServer;
            app.m_chatToken = chatToken;
            app.m_loggingOut = false;
            Global.LoginUserName = result.username;
            Global.LoginUserEmail = string.IsNullOrEmpty(result.email) ? result.username : result.email;
            Global.SubscriptionStatus = result.subscriptionStatus;

            Settings.Default.UserName = userName;
            Settings.Default.Password = LoginService.SavePassword(password);
            Settings.Default.RememberPassword = chkRememberPassword.IsChecked == true;
            Settings.Default.Save();

            app.InitHeartbeatTimer();
            app.m_heartbeatTimer.Start();
            // one heartbeat now applies the subscription by the heartbeat's rule, instead of 120 s later
            app.m_heartbeatTimer_Elapsed(null, null);
            if (app.m_loggingOut)
            {
                return;
            }

            Hide();
            app.CreateAndShowWelcomeScreen();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // closed by the user (not hidden after signing in): the program ends, as with its other windows
            if (IsVisible)
            {
                Application.Current.Shutdown();
            }
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            btnSignIn.IsEnabled = false;
            try
            {
                SignIn();
            }
            catch (Exception ex)
            {
                App app = (App)Application.Current;
                if (app.m_logger != null)
                {
                    app.m_logger.Log(psy.Severity.Information, "Sign-in refused: " + ex.Message);
                }
            }
            btnSignIn.IsEnabled = true;
        }

        /// <summary>
        /// Pro mode: creates the engine controllers, the persona window and the control panel, and starts the camera
        /// </summary>
        public void StartAppAfterLoggingIn(LoginResult loginResult)
        {
            App app = (App)Application.Current;
            app.loginResult = loginResult;
            app.SetStartTime();

            if (app.m_liveController == null)
            {
                app.m_useLiveCamera = string.IsNullOrEmpty(Settings.Default.UeDumpFilename);
                app.m_liveController = new psy.WLiveController(Settings.Default.UeDumpFilename);
                app.m_liveController.Init(psy.AppType.Live);
                app.m_liveController.InitializeAvatarHelper();
                AvatarHelper.RunAvatarUnity();
            }

            if (app.m_nxLiveController == null)
            {
                app.m_nxLiveController = new NuvixaLive.NuvixaLiveController();
                app.m_nxLiveControllerLoaded = true;

                app.m_nxLiveController.SignalBroadcastStarted += app.SignalBroadcastStarted;
                app.m_nxLiveController.SignalBroadcastEnded += app.SignalBroadcastEnded;
                app.m_nxLiveController.SignalBroadcastError += app.SignalBroadcastError;
                app.m_nxLiveController.SignalUploadProgress += app.SignalUploadProgress;
                app.m_nxLiveController.SignalUploadSuccess += app.SignalUploadSuccess;
                app.m_nxLiveController.SignalSaveSuccess += app.SignalSaveSuccess;
                app.m_nxLiveController.SignalUploadError += app.SignalUploadError;
                app.m_nxLiveController.SignalDesktopOverlayOpen += app.SignalDesktopOverlayOpen;
                app.m_nxLiveController.SignalSubtilesHasValue += app.SignalSubtitlesHasValue;
                app.m_nxLiveController.SignalUpdateRecordingTime += app.SignalUpdateRecordingTimeHandler;
                app.m_nxLiveController.SignalNoDiskSpaceError += app.SignalNoDiskSpaceErrorHandler;
            }

            if (app.m_desktopUe == null)
            {
                app.m_desktopUe = new DesktopUeWpf(app.m_liveController);
                app.m_desktopUe.UeWorkingScreenChanged += app.OnUeWorkingScreenChanged;
            }

            if (app.darkBackground == null)
            {
                app.darkBackground = new DarkBackground();
                app.currentUploadedImage = new ReceivedImageWindow();
                app.tempUploadedImage = new ReceivedImageWindow();
                app.newUploadedImage = new ReceivedImageWindow();
            }

            if (app.m_newControlPanel == null)
            {
                app.m_newControlPanel = new ControlPanel(app.m_nxLiveController, app.m_cloud, app.m_liveController, app.m_desktopUe,
                    Settings.Default.CloudServerPrefix, app.m_validCommand ? app.m_evt : null, Settings.Default.AnimateQuestionMark);
                app.m_newControlPanel.ButtonClicked += app.m_controlPanel_ButtonClicked;
                app.m_newControlPanel.NetworkChanged += app.m_controlPanel_NetworkChanged;
                app.m_newControlPanel.StopQuestionMark += app.m_controlPanel_StopQuestionMark;
                app.m_newControlPanel.IsAppBusy += app.IsAppBusy;
                app.m_newControlPanel.SaveCustomLayout += app.SaveCustomLayout;
                app.m_newControlPanel.CustomLayoutEnabled += app.CustomLayoutEnabled;
                app.m_newControlPanel.InitEffects();
            }

            app.AttachUEEvents();
            app.m_newControlPanel.Show();
            app.m_newControlPanel.Activate();
            app.m_newControlPanel.StartCamera();
        }

        public void OnLanguageChanged()
        {
            txtError.Text = string.Empty;
            txtError.Visibility = Visibility.Collapsed;
        }
    }
}
