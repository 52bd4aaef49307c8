/*
 * Backs the Account settings page as one shared view model: it shows the signed-in name, keeps two
 * reporting opt-ins in saved settings, opens account and billing pages, and handles logout.
 * AddTokenForUrl adds an access token to those pages by running a fresh subscription check on
 * app.m_cloud each time. Logout runs from the command or from a global Logout event, and proceeds
 * only when no studio recording is running; otherwise it shows the recording message. A global
 * camera event switches IsEnableLogout so the logout control can be disabled while the camera
 * starts.
 */
namespace Launcher.Studio.ViewModels.SettingsViewModels
{
    using System;
    using System.Security.Cryptography;
    using System.Windows;
    using Launcher.Studio.Common;
    using Launcher.Studio.Views;
    using Launcher.Studio.Views.HomePage;
    using Launcher.Studio.Views.SettingsViews;
    using LiveResources;
    using RalbeRex;

    public class AccountViewModel : ObservableObject
    {
        /// <summary>
        /// Cached singleton, created on the first Instance read; no code here clears it.
        /// </summary>
        private static AccountViewModel _instance = null;

        public bool IsEnableLogout
        {
            get
            {
                return isEnableLogout;
            }
            set
            {
                isEnableLogout = value;
                this.OnPropertyChanged("IsEnableLogout");
            }
        }
        /// <summary>
        /// Google sign-in takes precedence over Azure, and the plain user name is the fallback;
        /// Email uses the same order and returns the same value.
        /// </summary>
        public string UserName
        {
            get
            {
                if (Properties.Settings.Default.GoogleLogin)
                {
                    return Properties.Settings.Default.GoogleUsername;
                }
                else if (Properties.Settings.Default.IsAzureLogin)
                {
                    return Properties.Settings.Default.AzureUserName;
                }
                else
                {
                    return Properties.Settings.Default.UserName;
                }
            }
        }
        public string Email
        {
            get
            {
                if (Launcher.Properties.Settings.Default.GoogleLogin)
                {
                    return Properties.Settings.Default.GoogleUsername;
                }
                else if (Launcher.Properties.Settings.Default.IsAzureLogin)
                {
                    return Launcher.Properties.Settings.Default.AzureUserName;
                }
                else
                {
                    return Launcher.Properties.Settings.Default.UserName;
                }
            }
        }
        /// <summary>
        /// Each set writes and saves the application settings at once, so no separate save step is
        /// needed; IsSendCrashInfo works the same way. Neither raises a change notice.
        /// </summary>
        public bool IsSendBasicInfo
        {
            get
            {
                return Launcher.Properties.Settings.Default.SendUserInfo;
            }
            set
            {
                 Launcher.Properties.Settings.Default.SendUserInfo = value;
                Launcher.Properties.Settings.Default.Save();
            }
        }
        public bool IsSendCrashInfo
        {
            get
            {
                return Properties.Settings.Default.SendCrashInfo;
            }
            set
            {
                Properties.Settings.Default.SendCrashInfo = value;
                Properties.Settings.Default.Save();
            }
        }

        public DelegateCommand<object> OpenMyAccountCommand { get; set; }
        public DelegateCommand<object> OpenBillInfoCommand { get; set; }
        public DelegateCommand<object> LogOutCommand { get; set; }

        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Starts enabled; only the camera event changes it.
        /// </summary>
        private bool isEnableLogout = true;
        public static AccountViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AccountViewModel();
                }

                return _instance;
            }
        }
        private AccountViewModel()
        {
            this.OpenMyAccountCommand = new DelegateCommand<object>(this.OnCommand_OpenMyAccount);
            this.OpenBillInfoCommand = new DelegateCommand<object>(this.OnCommand_OpenBillInfo);
            this.LogOutCommand = new DelegateCommand<object>(this.OnCommand_LogOut);

            Global.Subscribe(new GlobalEventHandler<GlobalEventArgs>(this.OnSubscribeGlobalEvent));
        }

        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    if (args.CommandType == Common.EnumCommandType.Logout)
                    {
                        // Sent through the UI dispatcher because logout closes windows, and forced
                        // so the control panel receives "LogoutForce".
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Logout(true);
                        }));
                    }
                    if (args.CommandType == Common.EnumCommandType.IsStartingCameraChanged)
                    {
                        // Parameters is inverted here: true gives isStartingCamera false and
                        // disables logout at once, while false enables it again after a 2000 ms
                        // delay on a background task.
                        bool isStartingCamera = !(bool)args.Parameters;
                        if (isStartingCamera)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                System.Threading.Thread.Sleep(2000);
                                IsEnableLogout = isStartingCamera;
                            });
                        }
                        else
                        {
                            IsEnableLogout = isStartingCamera;
                        }
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }
        private void OnCommand_OpenMyAccount(object obj)
        {
            string myAccountUrl = Properties.Settings.Default.CloudServerPrefix + "me";
            myAccountUrl = AddTokenForUrl(myAccountUrl);
            System.Diagnostics.Process.Start(myAccountUrl);
        }

        private void OnCommand_OpenBillInfo(object obj)
        {
            string myBillInfoUrl = Properties.Settings.Default.CloudServerPrefix + "subscription/history";
            myBillInfoUrl = AddTokenForUrl(myBillInfoUrl);
            System.Diagnostics.Process.Start(myBillInfoUrl);
        }

        /// <summary>
        /// Appends "?token=" only when the check succeeds with SUCCESS and returns a non-empty
        /// token, so the url must not already have a query. On an exception it logs the url and
        /// stack trace and returns the url unchanged, and the page opens without a token.
        /// </summary>
        private string AddTokenForUrl(string url)
        {
            try
            {
                CheckSubscriptionResult result = new CheckSubscriptionResult()
                {
                    loginStatus = LoginStatus.INVALID,
                    subscriptionStatus = SubscriptionStatus.TRIAL_LICENSE_IS_EXPIRED
                };

                var chkSubscriptionResult = app.m_cloud.CheckSubscription(ref result);
                if (chkSubscriptionResult && result.loginStatus == LoginStatus.SUCCESS)
                {
                    if (!string.IsNullOrEmpty(result.accessToken))
                    {
                        url += $"?token={result.accessToken}";
                    }
                }
            }
            catch (System.Exception ex)
            {
                Global.LogError("AddTokenForUrl()-> url: " + url + ", error: " + ex.StackTrace);
            }
            return url;
        }

        private void OnCommand_LogOut(object obj)
        {
            Logout();
        }

        private void Logout(bool forceEvenAppsBusy = false)
        {
            Settings setting = Settings.Instance;
            // Logout proceeds when no recording manager exists or it is not recording.
            if (app.recordingManager == null || !app.recordingManager.IsStudioRecording)
            {
                setting.CloseSetting();
                // The main window is found by its title; if it is missing or not a
                // ProjectMainView, only the settings close before the signal.
                var mainView = Global.GetWindow("Milerel Presenter Studio");
                ProjectMainView view = mainView as ProjectMainView;
                if (view != null)
                {  //we need to close the projectmainview, when to logout, because PPt files open under SQM asks to save end exit forever.   
                    ProjectMainViewModel vm = ProjectMainViewModel.Instance;
                    vm.CloseProjectMain(false);
                }
                app.m_controlPanel_ButtonClicked("Logout" + (forceEvenAppsBusy ? "Force" : ""));
            }
            else
            {
                // The recording message is placed over the center panel window when that is
                // visible, otherwise over the main window.
                var win = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                Global.LogInfo("Show msg -> Logout");
                Launcher.Manager.RecordingManager.ShowRecordingMsg(win);
            }
        }
    }
}
