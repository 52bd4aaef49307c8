/*
 * Backs the About settings page as one shared view model: it shows the build version and
 * architecture, a localized license notice with an upgrade or renew button, and the update status.
 * Update checks go through the App object, which fills HasNewVersion, CloudVersion and
 * CurrentVersion. OnCommand_CheckForUpdate then rewrites PPVersion and the up-to-date label, and
 * opens the updater or a dialog only when it gets a non-null parameter. CheckActivation builds the
 * license text from app.loginResult, and the language-change event calls it so every string is
 * localized again. DisposeResouces drops the subscription and the cached instance.
 */
namespace Launcher.Studio.ViewModels.SettingsViewModels
{
    using System;
    using System.Reflection;
    using System.Windows;
    using Launcher.LocalText;
    using Launcher.Studio.Common;
    using Launcher.Studio.Views.SettingsViews;
    using RalbeRex;

    public class AboutViewModel : ObservableObject
    {
        /// <summary>
        /// Cached singleton, set on the first Instance read and cleared by DisposeResouces.
        /// </summary>
        private static AboutViewModel _instance = null;
        private string _OfflineLicenseNotificationMsg = "";
        public Visibility EnterpriseWithOfflineActivationVisiblility
        {
            get
            {
                // Fixed at Collapsed, so any element bound to it stays hidden and no change notice
                // is ever raised for it.
                return Visibility.Collapsed;
            }
        }
        public string OfflineLicenseNotificationMsg
        {
            get
            {
                return _OfflineLicenseNotificationMsg;
            }
            set
            {
                 _OfflineLicenseNotificationMsg = value;
                OnPropertyChanged("OfflineLicenseNotificationMsg");
            }
        }

        private Visibility _UpgradeVisibility = Visibility.Collapsed;

        public Visibility UpgradeVisibility
        {
            get
            {
                return _UpgradeVisibility;
            }
            set
            {
                _UpgradeVisibility = value;
                OnPropertyChanged("UpgradeVisibility");
            }
        }

        private string _LicenseNotification = "";

        public string LicenseNotification
        {
            get
            {
                return _LicenseNotification;
            }
            set
            {
                _LicenseNotification = value;
                OnPropertyChanged("LicenseNotification");
            }
        }

        /// <summary>
        /// Starts as the upgrade caption; CheckActivation swaps it to the renew caption when the
        /// domain or paid license has expired.
        /// </summary>
        private string _LicenseUpgradeBtnText = Lang.Mp_UpgradePlan;

        public string LicenseUpgradeBtnText
        {
            get
            {
                return _LicenseUpgradeBtnText;
            }
            set
            {
                _LicenseUpgradeBtnText = value;
                OnPropertyChanged("LicenseUpgradeBtnText");
            }
        }

        /// <summary>
        /// Visible until an update check finds a newer version.
        /// </summary>
        private Visibility _UpToDateVisibility = Visibility.Visible;

        public Visibility UpToDateVisibility
        {
            get
            {
                return _UpToDateVisibility;
            }
            set
            {
                _UpToDateVisibility = value;
                OnPropertyChanged("UpToDateVisibility");
            }
        }

        private string _PPVersion = "";

        public string PPVersion
        {
            get
            {
                // Built on first read while empty or whitespace, then kept until the setter or a
                // language change replaces it.
                if (string.IsNullOrWhiteSpace(_PPVersion))
                {
                    _PPVersion = string.Format(Lang.VersionFormat, Assembly.GetExecutingAssembly().GetName().Version.ToString() + (IntPtr.Size == 8 ? " (x64)" : " (x86)"));
                }

                return _PPVersion;
            }
            set
            {
                _PPVersion = value;
                OnPropertyChanged("PPVersion");
            }
        }

        public string CopyRightText
        {
            get
            {
                // Formatted from the current time at every read, so the localized format decides
                // which part of the date is shown.
                return string.Format(Lang.CopyRightsReserved, DateTime.Now);
            }
        }

        public bool AutoUpdate
        {
            get
            {
                // Each read while the saved setting is on queues a background
                // OnCommand_CheckForUpdate with a null argument, which refreshes the version
                // labels without opening the updater or a dialog.
                if (Properties.Settings.Default.AutoUpdate)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        this.OnCommand_CheckForUpdate(null);
                    });
                }

                return Properties.Settings.Default.AutoUpdate;
            }
            set
            {
                // Saved at once so the choice outlives the session; turning it on starts the same
                // silent background check.
                Properties.Settings.Default.AutoUpdate = value;
                Properties.Settings.Default.Save();

                if (Properties.Settings.Default.AutoUpdate)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        this.OnCommand_CheckForUpdate(null);
                    });
                }
            }
        }

        public DelegateCommand<object> UpgradeCommand { get; set; }
        public DelegateCommand<object> OpenSupportCommand { get; set; }
        public DelegateCommand<object> CheckForUpdateCommand { get; set; }

        private App app = System.Windows.Application.Current as App;

        /// <summary>
        /// Created on first access; after DisposeResouces the next access builds a new instance,
        /// which subscribes to global events again.
        /// </summary>
        public static AboutViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AboutViewModel();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get the object; the subscription made here lets
        /// language changes refresh the texts.
        /// </summary>
        private AboutViewModel()
        {
            this.UpgradeCommand = new DelegateCommand<object>(this.OnUpgradeCommand);
            this.OpenSupportCommand = new DelegateCommand<object>(this.OnCommand_OpenSupport);
            this.CheckForUpdateCommand = new DelegateCommand<object>(this.OnCommand_CheckForUpdate);

            Global.Subscribe(new GlobalEventHandler<GlobalEventArgs>(this.OnSubscribeGlobalEvent));
        }

        public void CheckActivation()
        {
            try
            {
                // A SUCCESS login status leads to the expired-license messages, chosen by
                // subscription status.
                if (app.loginResult.loginStatus == LoginStatus.SUCCESS)
                {
                    this.UpgradeVisibility = Visibility.Visible;

                    // Only en-US joins the two message parts with ". "; other languages join them
                    // directly.
                    var space = (Properties.Settings.Default.Language == "en-US") ? ". " : "";

                    switch (app.loginResult.subscriptionStatus)
                    {
                        case SubscriptionStatus.QLMLICENSE_IS_EXPIRED:
                            LicenseNotification = Lang.Expired_Domain + space + Lang.Expired_Paid_Notif;
                            LicenseUpgradeBtnText = Lang.Renew;
                            break;
                        case SubscriptionStatus.PAID_LICENSE_IS_EXPIRED:
                            LicenseNotification = Lang.Expired_Paid + space + Lang.Expired_Paid_Notif;
                            LicenseUpgradeBtnText = Lang.Renew;
                            break;
                        case SubscriptionStatus.TRIAL_LICENSE_IS_EXPIRED:
                        // An expired trial and any status not listed above share the trial message
                        // and the upgrade caption.
                        default:
                            this.LicenseNotification = Lang.Expired_Trial + space + Lang.Expired_Trial_Notif;
                            this.LicenseUpgradeBtnText = Lang.Mp_UpgradePlan;
                            break;
                    }
                }
                else
                {
                    // Shows the trial countdown only when neither the domain nor the paid license
                    // has expired and the days left are zero or more; otherwise the upgrade button
                    // is hidden.
                    if (app.loginResult.subscriptionStatus != SubscriptionStatus.QLMLICENSE_IS_EXPIRED &&
                        app.loginResult.subscriptionStatus != SubscriptionStatus.PAID_LICENSE_IS_EXPIRED &&
                        app.loginResult.trialDaysLeft >= 0) // Normal trial period
                    {
                        var space = (Properties.Settings.Default.Language == "en-US") ? " " : "";
                        // One day or fewer picks MsgLicenseNotif1, more picks Mp_LicenseNotif; the
                        // chosen format gets trialDaysLeft, for example 5, as its argument.
                        var validity = app.loginResult.trialDaysLeft <= 1 ? Lang.MsgLicenseNotif1 : Lang.Mp_LicenseNotif;
                        this.LicenseNotification = string.Format(validity, app.loginResult.trialDaysLeft) + space + Lang.Mp_LicenseNotif1;
                        UpgradeVisibility = Visibility.Visible;
                    }
                    else
                    {
                        UpgradeVisibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure, such as a missing App or login result, is logged by message only and
                // leaves the earlier texts in place.
                Global.LogError(ex.Message);
            }
        }

        public void DisposeResouces()
        {
            // After this the object keeps its property values but no longer reacts to language
            // changes.
            Global.UnSubscribe(new GlobalEventHandler<GlobalEventArgs>(this.OnSubscribeGlobalEvent));
            _instance = null;
        }

        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            if (args != null)
            {
                if (args.CommandType == Common.EnumCommandType.LanguageChanged)
                {
                    // Rebuilt because the version text uses a localized format; this path reads
                    // app.CurrentVersion instead of the assembly version the getter uses.
                    if (app.HasNewVersion)
                    {
                        PPVersion = string.Format(Lang.NewVersionAvailable, app.CloudVersion.ToString(), app.CurrentVersion.ToString() + (IntPtr.Size == 8 ? " (x64)" : " (x86)"));
                    }
                    else
                    {
                        PPVersion = string.Format(Lang.VersionFormat, app.CurrentVersion.ToString() + (IntPtr.Size == 8 ? " (x64)" : " (x86)"));
                    }

                    // Localizes the license notice and button caption again.
                    CheckActivation();
                }
            }
        }

        private void OnUpgradeCommand(object obj)
        {
            // If CheckSubscription leaves these fields unset, they read as an invalid login with
            // an expired trial.
            CheckSubscriptionResult result = new CheckSubscriptionResult()
            {
                loginStatus = LoginStatus.INVALID,
                subscriptionStatus = SubscriptionStatus.TRIAL_LICENSE_IS_EXPIRED
            };

            var chkSubscriptionResult = app.m_cloud.CheckSubscription(ref result);
            // A successful login with an expired paid license hides the upgrade button and opens
            // nothing.
            if (chkSubscriptionResult &&
                result.loginStatus == LoginStatus.SUCCESS &&
                SubscriptionStatus.PAID_LICENSE_IS_EXPIRED == result.subscriptionStatus)
            {
                UpgradeVisibility = Visibility.Collapsed;
                return;
            }

            // Otherwise the order page opens in the default handler; the access token is appended
            // only while a login screen object exists and the check returned a non-empty token.
            var loginUrl = Properties.Settings.Default.CloudServerPrefix + "get/presenter/order";
            if (app.m_loginScreen != null && !string.IsNullOrEmpty(result.accessToken))
            {
                loginUrl += $"?token={result.accessToken}";
            }

            System.Diagnostics.Process.Start(loginUrl);
        }

        private void OnCommand_OpenSupport(object obj)
        {
            System.Diagnostics.Process.Start("https://support.vendor.example");
        }

        private void OnCommand_CheckForUpdate(object obj)
        {
            // Refreshes the app's version state first, because the branches below read
            // HasNewVersion, CloudVersion and CurrentVersion.
            app.CheckForNewVersion();

            if (app.HasNewVersion)
            {
                UpToDateVisibility = Visibility.Collapsed;
                PPVersion = string.Format(Lang.NewVersionAvailable, app.CloudVersion.ToString(), app.CurrentVersion.ToString() + (IntPtr.Size == 8 ? " (x64)" : " (x86)"));

                // Only a non-null parameter launches the updater; the automatic checks pass null
                // and stop after updating the labels.
                if (obj != null)
                {
                    Updater upd = new Updater(Properties.Settings.Default.UpdateStreamUrl);
                    // Pauses 200 ms on the calling thread before the updater checks its feed.
                    System.Threading.Thread.Sleep(200);
                    upd.CheckForUpdates();
                }
            }
            else
            {
                UpToDateVisibility = Visibility.Visible;
                PPVersion = string.Format(Lang.VersionFormat, app.CurrentVersion.ToString() + (IntPtr.Size == 8 ? " (x64)" : " (x86)"));

                // A manual check that finds nothing new shows a dialog with the up-to-date text
                // and the version line just built.
                if (obj != null)
                {
                    LiveResources.CustomDialog confirmation = new LiveResources.CustomDialog(356)
                    {
                        MessageTitle = Lang.CheckForUpdates,
                        Message = Lang.UptodateText + Environment.NewLine + PPVersion,
                        ButtonContent = Lang.OKTest,
                        ButtonContentMargin = new Thickness(119, 0, 0, 0)
                    };
                    confirmation.ShowDialog();
                }
            }
        }
    }
}
