/*
 * Controls the application's whole lifetime. Startup parses the command line and allows only one
 * running instance, using a named mutex plus a hand-off to any prior process. It then starts the
 * tray helper and a named-pipe listener, and shows a splash screen followed by the login window.
 * After login, camera frames from m_liveController pass through NewUEImage or NewUEImageForDx into
 * the DesktopUe overlay, and a watchdog timer restarts the camera when frames stop. Control-panel
 * button names are routed through m_controlPanel_ButtonClicked to the recording, streaming,
 * subtitle, layout and logout paths, which share the recording counter and the flags StopCam,
 * exitApp and m_loggingOut. Every shutdown path goes through CloseAllWindows, which does nothing
 * while IsAppBusy reports unfinished work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using psy;
using NuvixaLive;
using RalbeRex;
using System.Collections;
using System.Xml;
using Winforms = System.Windows.Forms;
using RenlaVik.AlviLin.Conversation.Views;
using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web.Script.Serialization;
using nQuant;
using LiveResources;
using Launcher.Manager;
using Launcher.Studio.Common;
using Launcher.LocalText;
using System.Globalization;
using System.Windows.Shell;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Resources;
using System.Net;
using Infralution.Localization.Wpf;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Encrypts strings for text storage. Text is UTF-8 encoded and encrypted with Rijndael in
        /// CBC mode, with PKCS7 padding and a 128-bit key and block, then carried as uppercase hex.
        /// DecodeAndDecrypt reverses EncryptAndEncode exactly.
        /// </summary>
        private static class EncryptionHelper
        {
            /// <summary>
            /// Every encryptor and decryptor uses this one array as both key and IV. It must
            /// therefore stay exactly 16 bytes, to match the 128-bit key and block sizes set in
            /// GetCryptoAlgorithm.
            /// </summary>
            static byte[] keyAndIvBytes;

            /// <summary>
            /// The static constructor runs once, before the helper's first member is used, so the
            /// key bytes are always in place before any encrypt or decrypt call.
            /// </summary>
            static EncryptionHelper()
            {
                keyAndIvBytes = Encoding.UTF8.GetBytes("REPLACE_KEY_16B!");
            }

            /// <summary>
            /// BitConverter.ToString writes each byte as an uppercase pair and joins the pairs with
            /// dashes. For example, bytes 0x0A and 0xFF give "0A-FF", and removing the dashes
            /// leaves "0AFF", two characters per byte.
            /// </summary>
            public static string ByteArrayToHexString(byte[] ba)
            {
                return BitConverter.ToString(ba).Replace("-", "");
            } 

            /// <summary>
            /// Visits every even index and parses the two characters there as one base-16 byte, so
            /// "0AFF" gives 0x0A and 0xFF; upper and lower case both parse. An odd-length string
            /// makes the final Substring run past the end and throw ArgumentOutOfRangeException,
            /// and a non-hex pair throws FormatException.
            /// </summary>
            public static byte[] StringToByteArray(string hex)
            {
                return Enumerable.Range(0, hex.Length)
                                 .Where(x => x % 2 == 0)
                                 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                                 .ToArray();
            }

            /// <summary>
            /// Inverse of EncryptAndEncode. The hex text is turned back into bytes first, and only
            /// then decrypted into the original UTF-8 text.
            /// </summary>
            public static string DecodeAndDecrypt(string cipherText)
            {
                string result = AesDecrypt(StringToByteArray(cipherText));
                return result;
            }

            public static string EncryptAndEncode(string plaintext)
            {
                return ByteArrayToHexString(AesEncrypt(plaintext));
            }

            public static string AesDecrypt(byte[] inputBytes)
            {
                byte[] buffer = inputBytes;
                string plaintext = string.Empty;
                // The reader pulls plaintext through the CryptoStream until the end. A CBC
                // ciphertext whose length is not a whole multiple of 16 bytes cannot be decrypted,
                // and ReadToEnd throws instead of returning text.
                using (MemoryStream memo = new MemoryStream(buffer))
                {
                    using (CryptoStream cs = new CryptoStream(memo, GetCryptoAlgorithm().CreateDecryptor(keyAndIvBytes, keyAndIvBytes), CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cs))
                        {
                            plaintext = reader.ReadToEnd();
                        }
                    }
                }

                return plaintext;                
            }

            /// <summary>
            /// The output length is the input byte count rounded up to the next multiple of 16,
            /// because PKCS7 always adds between 1 and 16 padding bytes. Five bytes of text give 16
            /// bytes, 16 give 32, and the hex form from EncryptAndEncode doubles that again.
            /// </summary>
            public static byte[] AesEncrypt(string inputText)
            {
                byte[] buffer = Encoding.UTF8.GetBytes(inputText);
                byte[] xBuff = null;
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, GetCryptoAlgorithm().CreateEncryptor(keyAndIvBytes, keyAndIvBytes), CryptoStreamMode.Write))
                    {
                        cs.Write(buffer, 0, buffer.Length);
                        // FlushFinalBlock writes the padded last block into ms. The array must be
                        // read only after this call, or the final block would be missing from the
                        // result.
                        cs.FlushFinalBlock();
                        xBuff = ms.ToArray();
                    }
                }

                return xBuff;
            }

            /// <summary>
            /// Builds a new algorithm object on every call, so encrypt and decrypt calls share no
            /// cryptographic state.
            /// </summary>
            private static RijndaelManaged GetCryptoAlgorithm()
            {
                RijndaelManaged algorithm = new RijndaelManaged();
                algorithm.Padding = PaddingMode.PKCS7;
                algorithm.Mode = CipherMode.CBC;
                algorithm.KeySize = 128;
                algorithm.BlockSize = 128;
                return algorithm;
            }
        }



        #region [GLOBAL VARIABLES]

        /// <summary>
        /// Layout and timing values shared with other windows. They are mutable public statics, so
        /// a change made anywhere is seen by every reader for the rest of the process.
        /// </summary>
        public static double VALID_X_POSITION = 9000;
        public static string APP_START_TIME_REG_KEY = "AppStartedTime";
        public static string PRESENTER_BASE_REGISTRY_KEY = @"Software\Milerel, Inc\Milerel Presenter";
        public static int MAINPANEL_GAP = 11;
        public static double DISTANCE_TO_AUTO_SNAP_MAINPANEL = 46;
        public static int MAINPANEL_MARGIN = 59;
        public static int ANNOTATE_MARGIN = 59;
        public static System.Windows.Size SCREEN_BASIC_SIZE = new System.Windows.Size(16, 9);
        public static int UE_SCALE_CONSIDER_AS_STANDING = 15;
        public static double PERSONA_POSITION_PRESETX_HEIGHT = 53;
        public static double PERSONA_POSITION_PRESETX_WIDTH = 75;
        public static double PERSONA_POSITION_PRESET_HEIGHT = 40;
        public static double PERSONA_POSITION_PRESET_WIDTH = 54;
        public static double MAX_SUBTITLES_BOX_HEIGHT_2_LINE = 76;
        public static int TIME_TO_CHECK_FOR_NEW_VERSION_IN_HOURS = 6;
        public static double SUBMENU_ARROW_WIDTH = 7;
        public static double TOP_GAP_ALIGNMENT = 165;
        public static int DAYS_TO_SHOW_TRIAL_NOTIFICATION = 5;
        public static double INFO_MENUS_HEIGHT = 54;
        public static double INFO_PANEL_SUPPORT_CENTER_HEIGHT = 174;
        public static int INFO_PANEL_HEIGHT_FOR_LICENSE_NOTIFICATION = 60;

        /// <summary>
        /// The three preset margins differ only in their left offset (-32, 0 and +32) and share a
        /// top offset of 23.
        /// </summary>
        public static Thickness PRESETX_MARGIN_LEFT = new Thickness(-32, 23, 0, 0);
        public static Thickness PRESETX_MARGIN_MIDDLE = new Thickness(0, 23, 0, 0);
        public static Thickness PRESETX_MARGIN_RIGHT = new Thickness(32, 23, 0, 0);

        #endregion

        /// <summary>
        /// StartStudioRecording creates this controller when the field is null and subscribes it to
        /// the Signal* handlers below. m_nxLiveControllerLoaded records that creation, so OnExit
        /// knows whether Cleanup is due.
        /// </summary>
        public NuvixaLive.NuvixaLiveController m_nxLiveController;
        public bool m_nxLiveControllerLoaded;
        /// <summary>
        /// Camera source whose frame and connection events are attached in AttachUEEvents.
        /// CloseAllWindows stops it, resets it and nulls it, which is why every frame handler
        /// checks it for null first.
        /// </summary>
        public WLiveController m_liveController;
        /// <summary>
        /// StartApp clears this flag. The first frame handler that runs sets it, and that handler
        /// alone shows m_desktopUe.
        /// </summary>
        public bool m_ue_initialized;

        /// <summary>
        /// Overlay window that receives camera frames. CloseAllWindows nulls it; Logout only hides
        /// it.
        /// </summary>
        public DesktopUe m_desktopUe;
        public ControlPanel m_newControlPanel;
        public Preview m_previewPanel;



        /// <summary>
        /// Service client used for the heartbeat, events, e-mail and reports. Teardown paths such
        /// as Logout and CloseAllWindows check it for null before use.
        /// </summary>
        public IRalbeRex m_cloud = null;
        public Login m_loginScreen = null;
        public Studio.Views.WelcomeScreen m_welcomeScreen = null;

        /// <summary>
        /// Static flag set by CloseAllWindows once it commits to closing. It is read through
        /// ExitApp by the frame handlers, the error dialogs and IsAppBusy, and StartProductionMode
        /// clears it.
        /// </summary>
        private static bool exitApp = false;
        /// <summary>
        /// A Windows Forms timer whose one-second Tick counts recorded seconds. Every stop path
        /// removes the Tick handler before stopping, so the next start does not leave two handlers
        /// attached.
        /// </summary>
        private Winforms.Timer dispatcherTimer = new Winforms.Timer();
        /// <summary>
        /// Whole seconds since the current recording started, advanced by dispatcherTimer_Tick.
        /// Stop paths read it to flag takes shorter than 10 seconds, then reset it to 0.
        /// </summary>
        public int totalRecordingTime = 0;
		public bool StudioShowPersona = false;
		public Onboarding m_onboardingPanel = null;


		/// <summary>
		/// Set by SetStartTime and read only by AskForFeedback.
		/// </summary>
		private DateTime m_startTime;
		public NewFeatures m_newFeatures;

 
		public FlatMessageBox m_expirationWarning = null;
		/// <summary>
		/// StartApp resets its status fields to error and expired before any sign-in.
		/// CheckForNewVersion reads its capabilities, and AnnoSend_Work reads the sender's name and
		/// address from it.
		/// </summary>
		public LoginResult loginResult;
		/// <summary>
		/// Set by Logout. While it is true, the frame handlers stop feeding and showing the
		/// overlay.
		/// </summary>
		public bool m_loggingOut;
		/// <summary>
		/// When set, the UE toggle hides the overlay at once without animation and then clears this
		/// flag.
		/// </summary>
		public bool m_openingPreviewer;



		public string m_login;
		public string m_password;
		public DesktopOverlay m_desktopOverlay;
		public WLogger m_logger;
		public string m_uuid;

        private QLM.LicenseValidator lv = null;
        /// <summary>
        /// Both paths are filled by OfflineActivationInit, which builds them next to the executing
        /// assembly.
        /// </summary>
        private string settingsFile = null;
        private string wizardExe = null;
        private QlmLicenseLib.ELicenseBinding licenseBinding;

		public string m_chatServer = null;
		public string m_chatToken = null;
		/// <summary>
		/// Auto-reset timer with a 120000 ms (two-minute) period, built by InitHeartbeatTimer.
		/// RemoveHearbeatTimer unhooks it, stops it, disposes it and nulls it.
		/// </summary>
		public System.Timers.Timer m_heartbeatTimer = null;
		/// <summary>
		/// Receives the message returned by each heartbeat; it is reset to empty at the start of
		/// every heartbeat.
		/// </summary>
		public string message = "";
		private bool m_cancelledRecording = false;
    	
        public SubtitlesWindow m_subtitlesWindow = null;
        public Previewer m_prev = new Previewer();
        public AutoResetEvent m_appInitialized = new AutoResetEvent(false);

        /// <summary>
        /// Stamped by NewUEImageForDx for each non-null frame. CheckSleepTimer_Elapsed compares it
        /// with the current time to detect a camera that has stopped delivering frames.
        /// </summary>
        private DateTime personaRunningTime;
		
        #region [ANNOTATION VARIABLES]
        public AnnotationTools m_annoTools = null;
        public AnnoCanvas m_annoCanvas = null;

        /// <summary>
        /// Scale factor per screen, keyed by the screen's Bounds rectangle. GetStatisticAboutScreen
        /// fills it and GetDPIScale reads it.
        /// </summary>
        private IDictionary<Rectangle, double> m_DPIScales = new Dictionary<Rectangle, double>();

        public BackgroundWorker annoSendWorker;
        public BackgroundWorker annoDeleteScreenshotWorker;
        public SimpleStatusReportBox m_annoSendReport = null;
        public DispatcherTimer annoSendReportMonitor = null;
        public DispatcherTimer latencyShowCameraError = null;

        /// <summary>
        /// Tracks one annotation e-mail: SENDING while the worker runs, then SUCCESSFUL or FALURE.
        /// NONE makes CreateAndShowAnnoSendReportBox return without showing anything.
        /// </summary>
        public enum AnnoSendStatus : uint
        {
            NONE = 0,
            SENDING = 1,
            FALURE = 2,
            SUCCESSFUL = 3
        };

        /// <summary>
        /// Boxed into RunWorkerAsync and unboxed in AnnoSend_Work. Because it is a struct, the
        /// worker receives its own copy of the fields, but the recipients list inside is still the
        /// same list object.
        /// </summary>
        struct AnnoSendWorkArgs
        {
            public string senderEmail;
            public List<string> recipients;
            public string fileName;
            public string captureTime;
            public string messageTitle;
            public string additionalBody;
        };

        /// <summary>
        /// Carries only the capture path to AnnoDeleteScreenshot_Work.
        /// </summary>
        struct AnnoDeleteScreenshotWorkArgs
        {
            public string fileName;
        };

        /// <summary>
        /// Written by AnnotationSend on the UI thread and by the send worker.
        /// AnnoSendUpdateStatusUI reads this field, not its argument, to decide whether the send
        /// button is enabled.
        /// </summary>
        private AnnoSendStatus m_sendStatus = AnnoSendStatus.NONE;

        #endregion

        #region [ HIDDEN PANEL ]
        private DispatcherTimer oaCheckLicenseTimer = null;
        #endregion
        
        /// <summary>
        /// Set when the first command-line argument is "/auto". While it is set, showLogin never
        /// shows the login window.
        /// </summary>
        public bool m_autoStarted = false;

        public bool m_hidFirstWindow = false;

        /// <summary>
        /// True only for a "stream" command that carries username, token and event values. It also
        /// lets showLogin call SignIn directly.
        /// </summary>
        public bool m_validCommand = false;
        public string m_command = null;
        public string m_username = null;
        public string m_token = null;
        public string m_evt = null;

        /// <summary>
        /// Five-second camera watchdog, created disabled in the constructor. Each accepted DX frame
        /// enables it, and CheckSleepTimer_Elapsed disables it before restarting a stalled camera.
        /// </summary>
        public System.Timers.Timer checkSleepTimer = null;

        /// <summary>
        /// Folder for annotation captures. StartApp defaults it under the local application data
        /// folder and deletes every file already inside it.
        /// </summary>
        static public string ScreenshotPath = null;

        public DispatcherTimer showImageInTaskbarTimer = null;
        public DispatcherTimer hideImageInTaskbarTimer = null;
        /// <summary>
        /// Created lazily by whichever image method runs first, and that creator fixes the
        /// interval: zero from OnNewContentImageDownload, two seconds from CloseContentImage.
        /// </summary>
        public DispatcherTimer guaranteeDesktopUEisTopmostTimer = null;
        //== recording manager
        public RecordingManager recordingManager = null;
		/// <summary>
		/// Updated by m_controlPanel_NetworkChanged. It is passed to every m_nxLiveController.Stop
		/// call, and it gates the broadcast toggle in SignalBroadcastError and
		/// ToggleBroadcastThread.
		/// </summary>
		private bool _networkAvailable = true;

        public event EventHandler<bool> StartStopStudioRecordEvent;
        public event EventHandler EndRecordWithErrorEvent;
        public event EventHandler StudioCameraHasChangedEvent;

        public bool m_useLiveCamera = true;

        /// <summary>
        /// Set in Application_Startup from the process token's claims. CheckForNewVersion reads it
        /// when the registry update policy value is 2.
        /// </summary>
        private bool m_isAdminRight = false;
        public bool IsAdminRight()
        {
            return m_isAdminRight;
        }

        /// <summary>
        /// CloseAllWindows aborts this thread if it is still alive.
        /// </summary>
        public System.Threading.Thread m_checkUpdateThread = null;
        public AnimatedSplash m_animatedSplash = null;
        /// <summary>
        /// Re-entrancy guard for IsAppBusy. While one of its modal prompts is open, a second call
        /// answers busy instead of opening another prompt.
        /// </summary>
        private bool isDialogShowing = false;

        /// <summary>
        /// Win32 ShowWindow command values. DoProcess uses SW_RESTORE to bring back the running
        /// instance's window.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        private const int SW_RESTORE = 9;
        //pipe server
        private Manager.NamedPipeServer m_serverNamedPipe;
        /// <summary>
        /// Name of the mutex that marks a running instance; the static mutex field below is created
        /// with it.
        /// </summary>
        public const string MutexString = "2D1D8EC6-1B68-4E7F-BED1-289E47822C92";

        /// <summary>
        /// When true, CloseAllWindows also closes the login screen. CloseProMode clears it so the
        /// login window survives, and StartProductionMode sets it again.
        /// </summary>
        public bool CloseAppWhenCloseCtrlPanel
        {
            get { return closeAppWhenCloseCtrlPanel; }
            set { closeAppWhenCloseCtrlPanel = value; }
        }
        private bool closeAppWhenCloseCtrlPanel = true;

        /// <summary>
        /// StartApp replaces this with the executing assembly's version; the value shown here is
        /// only seen before that.
        /// </summary>
        private Version currentVersion = new Version("0.0.0.1");

        public Version CurrentVersion
        {
            get { return currentVersion; }
        }
        /// <summary>
        /// Set from the update feed in CheckForNewVersion and compared with CurrentVersion to
        /// decide HasNewVersion.
        /// </summary>
        private Version cloudVersion = new Version("0.0.0.1");

        public Version CloudVersion
        {
            get { return cloudVersion; }
        }

        public bool HasNewVersion
        {
            get { return hasNewVersion; }
            set { hasNewVersion = value; }
        }
        private bool hasNewVersion = false;

        /// <summary>
        /// Computed on the first call from getSHA512Hash over the hardware ID and a fixed string,
        /// then cached in m_uuid. Later calls return the cached value without recomputing.
        /// </summary>
        public string GetUuid()
        {
            if (m_uuid == null)
            {
                PsyHardwareIdApi.PsyHardwareId hardwareId = new PsyHardwareIdApi.PsyHardwareId();
                m_uuid = hardwareId.getSHA512Hash(hardwareId.GetHardwareID(), "MilerelPresenter");
            }
            return m_uuid;
        }

        /// <summary>
        /// Builds and wires the timer but does not start it; callers must call Start. Elapsed fires
        /// on a thread-pool thread, which is why the handler marshals logout onto the dispatcher.
        /// </summary>
        public void InitHeartbeatTimer()
        {
            Global.LogInfo("InitHeartbeatTimer...");
            m_heartbeatTimer = new System.Timers.Timer(120000);
            m_heartbeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_heartbeatTimer_Elapsed);
            m_heartbeatTimer.AutoReset = true;
        }

        /// <summary>
        /// Does nothing when no timer exists, so both Logout and CloseAllWindows can call it in any
        /// order.
        /// </summary>
        public void RemoveHearbeatTimer()
        {
            Global.LogInfo("RemoveHearbeatTimer...");
            if (m_heartbeatTimer != null)
            {
                // Unsubscribing with a freshly made delegate works because delegates compare equal
                // by target and method.
                m_heartbeatTimer.Elapsed -= new System.Timers.ElapsedEventHandler(m_heartbeatTimer_Elapsed);
                m_heartbeatTimer.Stop();
                m_heartbeatTimer.Dispose();
                m_heartbeatTimer = null;
            }
        }

        /// <summary>
        /// Each heartbeat reports this machine's ID, the user and the UI language, then reconciles
        /// the subscription that comes back. A downgrade from Ultimate to Basic, or an expiry more
        /// than 10 days past, forces logout. The drive feature and its sync trigger are switched to
        /// follow the subscription. An SS_EXPIRED reply changes nothing unless the service itself
        /// set forceLogout. Exceptions are logged, so the auto-reset timer keeps firing.
        /// </summary>
        public void m_heartbeatTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                bool forceLogout = false;
                message = "";
                Global.LogInfo("m_heartbeatTimer_Elapsed...");
                // Starting from SS_EXPIRED means that if Heartbeat leaves the value untouched, the
                // whole reconciliation block is skipped.
                SubscriptionStatus subscription = SubscriptionStatus.SS_EXPIRED;
                DateTime? subscriptionExpiration = null;
                m_cloud.Heartbeat(GetUuid(), m_login, Launcher.Properties.Settings.Default.Language, ref forceLogout, ref message, ref subscription, ref subscriptionExpiration, "", "");
                string expirationText = subscriptionExpiration.HasValue ? subscriptionExpiration.ToString() : "null";
                Global.LogInfo("Receive Heartbeat info, : subscription: " + subscription.ToString() + ", subscriptionExpiration:" + expirationText);

                if (subscription != SubscriptionStatus.SS_EXPIRED)
                {
                    // Only the step from Ultimate down to Basic forces logout. The comparison must
                    // run before Global.SubscriptionStatus is overwritten just below.
                    if (subscription == SubscriptionStatus.SS_BASIC && Global.SubscriptionStatus == SubscriptionStatus.SS_ULTIMATE)
                    {
                        Global.LogInfo("The user's subscription has changed from " + SubscriptionStatus.SS_ULTIMATE.ToString() + " to " + subscription.ToString() + ", pp4 will be forced log out...");
                        forceLogout = true;
                    }

                    Global.SubscriptionStatus = subscription;

                    if (subscription == SubscriptionStatus.SS_ULTIMATE)
                    {
                        // A subscription counts as expired only when an expiry date exists and
                        // today's date is later than it; a null expiry counts as valid. With
                        // expiry day D, the feature stays on through day D and is off from D+1.
                        Global.DriveSubscriptionExpired = subscriptionExpiration.HasValue && DateTime.Now.Date > subscriptionExpiration.Value.Date;
                        if (Global.DriveSubscriptionExpired)
                        {
                            Global.LogInfo("Drive Subscription has been Expired...");
                            Global.Publish(new GlobalEventArgs(EnumCommandType.CloseDriveMainWindow, null));
                            Studio.ViewModels.Drive.DriveSyncTrigger.Instance.StopSyncTrigger();
                        }
                        else
                        {
                            Global.LogInfo("Drive Subscription is valid...");
                            Global.ShowOrHideDriveFeature(true);
                            Studio.ViewModels.Drive.DriveSyncTrigger.Instance.StartSyncTrigger();
                        }
                    }
                    else
                    {
                        Global.LogInfo("The user's subscription is not ultimate...");
                        Global.ShowOrHideDriveFeature(false);
                        Global.DriveSubscriptionExpired = true;
                        Global.Publish(new GlobalEventArgs(EnumCommandType.CloseDriveMainWindow, null));
                        Studio.ViewModels.Drive.DriveSyncTrigger.Instance.StopSyncTrigger();
                    }

                    // Expiry day D forces logout from day D+11 onward, because the test is
                    // strictly later than D+10. Excluding DateTime.MaxValue also keeps AddDays(10)
                    // from overflowing past the largest DateTime.
                    bool expiredLongAgo = subscriptionExpiration.HasValue
                        && subscriptionExpiration.Value.Date != DateTime.MaxValue.Date
                        && DateTime.Now.Date > subscriptionExpiration.Value.Date.AddDays(10);
                    if (expiredLongAgo)
                    {
                        Global.LogInfo("The user's subscription has been expired more than 10 days.");
                        forceLogout = true;
                    }
                }

                // When the control panel exists and is not recording, it performs the logout on
                // the dispatcher thread. If there is no panel, or it is recording, only a Logout
                // event is published instead.
                if (forceLogout && m_newControlPanel != null && !m_newControlPanel.IsRecording())
                {
                    if (!this.Dispatcher.CheckAccess())
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (m_newControlPanel != null)
                            {
                                m_newControlPanel.Logout(true);
                            }
                        }));
                    }
                    else
                    {
                        if (m_newControlPanel != null)
                        {
                            m_newControlPanel.Logout(true);
                        }
                    }
                }
                else if (forceLogout)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.Logout, null));
                }
            }
            catch (Exception ex)
            {
                Global.LogError("m_heartbeatTimer_Elapsed error: " + ex);
            }
        }

        /// <summary>
        /// Three gates decide HasNewVersion. First is the user's updateEnabled capability. Second
        /// is an optional UpdateType value in HKLM: 0 blocks updates, 1 allows them, 2 allows them
        /// only for administrators, and a missing or other value leaves them allowed. Last, the
        /// version from the update feed is compared with the running assembly.
        /// </summary>
        public void CheckForNewVersion()
        {
            if (!loginResult.userCapabilities.updateEnabled)
            {
                HasNewVersion = false;
                return;
            }

            bool allowUpdate = true;
            string liveKeyPath = "Software\\Milerel\\Live";
            string updateTypeName = "UpdateType";
            // The key is opened read-only. When it is absent, updates stay allowed.
            Microsoft.Win32.RegistryKey liveKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(liveKeyPath);
            if (liveKey != null)
            {
                try
                {
                    object updateType = liveKey.GetValue(updateTypeName);
                    if (updateType != null && !string.IsNullOrEmpty(updateType.ToString()))
                    {
                        m_logger.Log(Severity.Information, "UpdateType is " + updateType.ToString() + " in registry");
                        // A non-numeric value makes int.Parse throw. The catch below logs it, and
                        // updates stay allowed because allowUpdate is still true.
                        int type = int.Parse(updateType.ToString());
                        if (type == 0)
                        {
                            allowUpdate = false;
                        }
                        else if (type == 1)
                        {
                            allowUpdate = true;
                        }
                        else if (type == 2)
                        {
                            allowUpdate = IsAdminRight();
                            m_logger.Log(Severity.Information, "IsAdminRight is " + allowUpdate.ToString());
                        }
                    }
                    else
                    {
                        m_logger.Log(Severity.Information, "UpdateType is not exsiting in registry");
                    }
                }
                catch (Exception ex)
                {
                    m_logger.Log(Severity.Error, "Read UpdateType failed in registry, error: " + ex.Message);
                }
            }
            else
            {
                m_logger.Log(Severity.Information, "Live registry folder is not exsiting in registry");
            }

            if (!allowUpdate)
            {
                HasNewVersion = false;
                return;
            }

            try
            {
                XmlDocument updateDoc = new XmlDocument();
                // XmlDocument.Load with a URL fetches the feed synchronously, so this thread
                // blocks for the whole network round trip.
                updateDoc.Load(Launcher.Properties.Settings.Default.UpdateStreamUrl);
                XmlNodeList enclosures = updateDoc.DocumentElement.SelectNodes("/rss/channel/item/enclosure");
                string version = null;
                // Each enclosure overwrites version, so the last item's sparkle:version wins. An
                // enclosure without that attribute yields a null attribute, and reading Value
                // throws into the catch, which leaves HasNewVersion unchanged.
                foreach (XmlNode enclosure in enclosures)
                {
                    version = enclosure.Attributes["sparkle:version"].Value;
                }
                if (version != null)
                {
                    cloudVersion = new Version(version);
                    // Version.CompareTo compares component by component, so 4.2.10 counts as newer
                    // than 4.2.9 even though it sorts lower as text.
                    HasNewVersion = cloudVersion.CompareTo(CurrentVersion) > 0;
                }
            }
            catch (Exception ex)
            {
                if (m_logger != null)
                {
                    m_logger.Log(Severity.Error, "Exception in CheckForNewVersion, " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Calls the import that matches the process bitness. Any failure, such as
        /// DllNotFoundException or EntryPointNotFoundException, is swallowed and startup continues.
        /// </summary>
        public void InitializeDedicatedGraphics()
        {
            try
            {
                if (Environment.Is64BitProcess)
                {
                    LoadNvApi64();
                }
                else
                {
                    LoadNvApi32();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-posts itself to the UI thread when needed. It then applies the culture to the current
        /// thread, to the defaults for threads created later, and to the localization manager.
        /// Finally it saves the choice to settings and reloads both annotation e-mail templates. An
        /// unknown culture name makes the CultureInfo constructor throw before anything is changed.
        /// </summary>
        public void UpdateLanguage(string culture)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => UpdateLanguage(culture)));
                return;
            }

            CultureInfo cultureInfo = new CultureInfo(culture);
            CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            CultureManager.UICulture = cultureInfo;
            Launcher.Properties.Settings.Default.Language = culture;
            Launcher.Properties.Settings.Default.Save();
            // The templates are cached as plain strings. Without this refresh, a mail sent after a
            // language change would keep the old wording.
            emailcontent_with_user_msg = Lang.anno_send_content_temp_with_addition_win;
            emailcontent_without_user_msg = Lang.anno_send_content_temp_wo_addition_win;
        }

        /// <summary>
        /// Acts only when the camera is not running. It starts the saved camera if it is still
        /// listed, otherwise the first listed camera. On success, the camera name is posted to the
        /// service and copied to m_nxLiveController unless it is "unknown_camera", and the panel's
        /// settings are pushed to the camera. The panel's camera list is refreshed whether or not
        /// the start succeeded.
        /// </summary>
        public void StartupUE()
        {
            if (!m_liveController.IsRunning())
            {
                // 7/20/2016 -- we need to pass the current name, if there is one, or the driver may crash
                List<string> camNames = m_liveController.GetCameraNames();
                string currCam = m_liveController.GetCameraName();
                // check if saved camera is in the list, otherwise choose first
                if (!string.IsNullOrEmpty(currCam))
                {
                    if (camNames.IndexOf(currCam) < 0)
                    {
                        currCam = "";
                    }
                }
                // For example, saved "Cam B" with the list ["Cam A"] is first reset to "" and then
                // becomes "Cam A". An empty list leaves "", and StartCamera receives an empty
                // name.
                if (string.IsNullOrEmpty(currCam))
                {
                    if (camNames.Count > 0)
                    {
                        currCam = camNames[0];
                    }
                }
				
                if (CameraManager.StartCamera(m_liveController, currCam))
                {
                    string name = m_liveController.GetCameraName();

                    // The camera name is posted as the event name, together with this machine's
                    // ID.
                    m_cloud.PostEvent(name, GetUuid());

                    if (name != "unknown_camera")
                    {
                        m_nxLiveController.SetCameraName(name);
                    }

                    // The mirror, auto-GE and chair settings are read from the control panel,
                    // which must exist on this success path.
                    m_liveController.SetMirror(m_newControlPanel.IsMirrorUser);
                    m_liveController.SetAutoGE(m_newControlPanel.IsAutoGE);
                    m_liveController.SetDisableChair(m_newControlPanel.IsDisableChair);

                    // The name is lowered once so the match ignores case. Multi-person support is
                    // enabled only when the name contains one of the four listed model fragments,
                    // and disabled for every other camera.
                    string lname = name.ToLower();
                    var val = (lname.Contains("asus xtion") || lname.Contains("kinect") || lname.Contains("primesense") || 
                        lname.Contains("intel realsense 415"));
                    m_newControlPanel.EnableMultiPersonSupportControl(val);
                }

                if (m_newControlPanel != null)
                {
                    m_newControlPanel.UpdateCameraList(false, true);
                }

            }
        }

        /// <summary>
        /// Dispatches control-panel actions by the control's name string; a name with no case does
        /// nothing. Several cases open modal dialogs or change shared recording, overlay and
        /// subtitle state. SignalBroadcastError also calls this with "toggle_stream_btn" to replay
        /// a stream click.
        /// </summary>
        public void m_controlPanel_ButtonClicked(string name)
        {
            App app = Application.Current as App;
            bool compEnabled = false;
         
            switch (name)
            {
                // Accepted but no action is taken.
                case "enableMultiUserMode_chk":
                    break;

                case "toggle_hints_btn":
                    app.m_desktopUe.ShowFeedback = app.m_newControlPanel.ToggleHintBtnChecked;
                    break;

                case "toggle_stream_btn":
                    // When desktop composition is on and m_nxLiveController's state is STOPPED,
                    // composition is disabled before toggling, and the panel's compatibility flag
                    // is cleared to match.
                    LiveResources.WinAPI.DwmIsCompositionEnabled(out compEnabled);
                    if (compEnabled && app.m_nxLiveController.getState() == NuvixaLive.PState.STOPPED)
                    {
                        LiveResources.WinAPI.DwmEnableComposition(LiveResources.WinAPI.CompositionAction.DWM_EC_DISABLECOMPOSITION);
                        m_newControlPanel.useWithHangOuts = false;
                    }

                    // ToggleBroadcastThread runs on a thread-pool thread, so the click returns
                    // before the broadcast starts or stops.
                    ThreadPool.QueueUserWorkItem(ToggleBroadcastThread);
                    break;

                case "toggle_subtitles_btn":
                    bool subtitlesChecked = app.m_newControlPanel.toggle_subtitles_btn.IsChecked;
                    string currentMic = "";
                    // GetCurrentMic fills currentMic by reference. An empty result or the
                    // no-microphone text resets the UI and shows an error, but the subtitle window
                    // below is still opened or closed according to the button state.
                    app.m_nxLiveController.GetCurrentMic(ref currentMic);
                    if (currentMic.Equals("No microphone found") || currentMic.Equals(""))
                    {
                        m_newControlPanel.StopRecordStreamUI();

                        var showMsg = new CommonErrorMessageBox(Lang.MsgSubtitlesError, Lang.MsgNoMicDetail);
                        showMsg.ShowDialog();
                    }
                    else
                    {
                        app.m_nxLiveController.EnableSubtitles(subtitlesChecked);
                    }
                    if (subtitlesChecked)
                    {
                        // Closing first keeps at most one subtitle window. The new window starts
                        // empty, 20 by 20 and collapsed, and SignalSubtitlesHasValue fills it
                        // later.
                        CloseSubtitles();
                        
                        m_subtitlesWindow = new SubtitlesWindow();
                        m_subtitlesWindow.SubtitlesUIElement.Text = "";
                        m_subtitlesWindow.MainSubBorder.Width = m_subtitlesWindow.MainSubBorder.Height = 20;
                        m_subtitlesWindow.Visibility = Visibility.Collapsed;
                        m_subtitlesWindow.Show();
                    }
                    else
                    {
                        CloseSubtitles();
                    }

                    break;

                case "toggle_record_btn":
                    // The free-space check runs first, so a full disk only shows the dialog and
                    // leaves the recording state as it was.
                    if(!recordingManager.CanRecord())
                    {
                        notEnoughSpaceForRecordingDialog = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.notEnoughDiskSpaceForRecordingMsgDetail, true);
                        notEnoughSpaceForRecordingDialog.yesBtn.Text = Lang.OKTest;
                        notEnoughSpaceForRecordingDialog.ShowDialog();
                        break;
                    }
                    // Taken from the control panel's monitor. With one monitor this is the screen
                    // that gets recorded; with several, the selection dialog chooses instead.
                    RecordScreen = GetScreen(m_newControlPanel);
                    string currMic = Launcher.Properties.Settings.Default.AudioName;

                    // The mic comes from saved settings, not from the live controller as in the
                    // subtitles case, and is handed to RecordingManager before either starting or
                    // stopping.
                    Manager.RecordingManager.MicName = currMic;
                    m_logger.Log(Severity.Information, "toggle_record_btn -> CurrentMic:" + currMic);

                    // The stop path removes the Tick handler, stops the timer and resets the
                    // counter before StopRecord(false). It therefore does not use the
                    // under-10-second test that the automatic stop paths apply.
                    if (recordingManager.IsRecording)
                    {
                        dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
                        dispatcherTimer.Stop();
                        totalRecordingTime = 0;
                        // Blocks the calling thread for one second between stopping the counter
                        // and calling StopRecord.
                        System.Threading.Thread.Sleep(1000);
                        recordingManager.StopRecord(false);

                        // Passing true lets a newly created preview receive the overlay's current
                        // visibility.
                        ShowPreviewWindows(true);
                    }
                    else
                    {
                        // Blank, "none" and the no-microphone text, compared case-insensitively,
                        // all count as having no microphone.
                        if (string.IsNullOrWhiteSpace(currMic) || currMic.ToLower().Equals("none") || currMic.ToLower().Equals("no microphone found"))
                        {
                            m_newControlPanel.StopRecordStreamUI();
                            var showMsg = new CommonErrorMessageBox(Lang.MsgRecordingError, Lang.MsgNoMicDetail);
                            showMsg.ShowDialog();
                        }
                        else
                        {
                            if (Winforms.Screen.AllScreens.Length > 1)
                            {
                                //start screen selection  window  --  only select screen to record, but not allow change ue screen
                                StartRecordingScreenSelection();
                            }
                            else
                            {
                                StartRecording(RecordScreen);
                            }
                        }
                    }
                    break;

                case "recordings_btn":
                    ShowPreviewWindows(true);
                    break;

                case "toggle_ue_btn":
                    // A checked ToggleUeBtnChecked means the overlay is being hidden, so the
                    // unchecked branch shows it. ueGlassEnabled selects the timing arguments:
                    // showing uses 1000 and then 2000 or 0, hiding uses 500 and then 1000 or 0.
                    if (app != null && app.m_desktopUe != null)
                    {
                        bool ueComp = app.loginResult.userCapabilities.ueGlassEnabled;
                        if (!app.m_newControlPanel.ToggleUeBtnChecked)
                        {
                            try
                            {
                                // Show on a window that has already been closed throws
                                // InvalidOperationException. The exception is ignored and ShowUE
                                // still runs.
                                m_desktopUe.Show();
                            }
                            catch (InvalidOperationException)
                            {

                            }
                            app.m_desktopUe.ShowUE(ueComp, 1000, ueComp ? 2000 : 0);
                        }
                        else
                        {

                            // LiveShareStream feed data to stream together.
                            if (m_nxLiveController != null)
                            {
                                // Cleared on hide; NewUEImage sets it back to true when it
                                // displays the next frame.
                                m_nxLiveController.mUeConnected = false;
                            }

                            if (m_openingPreviewer)
                            {
                                // start the process of the UE closing when we are doing the recording
                                app.m_desktopUe.HideUE(false, 0, 0);
                                app.m_openingPreviewer = false; // close it back down
                            }
                            else if (app.m_desktopUe != null)
                            {
                                // When the persona mini toolbar is showing, the overlay stays up;
                                // only the video hint appears and the pausing image is hidden.
                                if (app.m_newControlPanel.ToggleUeBtnChecked && app.m_desktopUe.ShowPersonaMiniToolbar)
                                {
                                    app.m_desktopUe.ShowVideoHintDialog(true);
                                    app.m_desktopUe.HideImageForPausing();
                                }
                                else
                                {
                                    // Hides the overlay only when neither the resolution dialog
                                    // nor the video hint dialog is visible. Otherwise only the
                                    // pausing image is hidden.
                                    if (app.m_desktopUe.GetResolutionDialogState() != Visibility.Visible
                                        && app.m_desktopUe.GetVideoHintDialogState() != Visibility.Visible)
                                    {
                                        app.m_desktopUe.HideUE(ueComp, 500, ueComp ? 1000 : 0);
                                    }
                                    else
                                    {
                                        app.m_desktopUe.HideImageForPausing();
                                    }
                                }
                            }
                        }
                    }

                    break;

                case "exit_btn":
                    // Shutdown leads to OnExit, which runs the full teardown through
                    // CloseAllWindows.
                    Application.Current.Shutdown();

                    break;

                case "Logout":
                    Logout();
                    break;

                case "LogoutForce":
                    Logout(true);
                    break;

                case "RestoreLayout":
                    // Each layout case hides the overlay over 250 ms and passes a callback to
                    // HideUE. The callback applies the change, marks the toggle as showing and
                    // shows the overlay again.
                    m_desktopUe.HideUE(false, 250, 0, delegate()
                    {
                        m_desktopUe.RestoreStartupPositionSize();
                        m_newControlPanel.ToggleUeBtnChecked = false;
                        m_desktopUe.ShowUE(false, 500, 50);
                    });
                    break;

                case "preset_save_button":
                    // The highlight follows the save-preset toggle's new state.
                    if(m_newControlPanel.ToggleSavePresetBtnChecked)
                    {
                        m_newControlPanel.HighlightPresets(true);
                    }
                    else
                    {
                        m_newControlPanel.HighlightPresets(false);
                    }
                    break;

                // CustomLayout1 to CustomLayout4 map to zero-based slots 0 to 3.
                case "CustomLayout1":
                    m_desktopUe.HideUE(false, 250, 0, delegate()
                    {
                        ApplyCustomLayout(0);
                        m_newControlPanel.ToggleUeBtnChecked = false;
                        m_desktopUe.ShowUE(false, 500, 50);
                    });
                    break;

                case "CustomLayout2":
                    m_desktopUe.HideUE(false, 250, 0, delegate()
                    {
                        ApplyCustomLayout(1);
                        m_newControlPanel.ToggleUeBtnChecked = false;
                        m_desktopUe.ShowUE(false, 500, 50);
                    });
                    break;

                case "CustomLayout3":
                    m_desktopUe.HideUE(false, 250, 0, delegate()
                    {
                        ApplyCustomLayout(2);
                        m_newControlPanel.ToggleUeBtnChecked = false;
                        m_desktopUe.ShowUE(false, 500, 50);
                    });
                    break;

                case "CustomLayout4":
                    m_desktopUe.HideUE(false, 250, 0, delegate()
                    {
                        ApplyCustomLayout(3);
                        m_newControlPanel.ToggleUeBtnChecked = false;
                        m_desktopUe.ShowUE(false, 500, 50);
                    });
                    break;
            }
        }

        /// <summary>
        /// Runs once per second while recording. It increments the counter and shows it as
        /// hh:mm:ss, so 3725 seconds appears as 01:02:05.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            totalRecordingTime++;
            TimeSpan t = TimeSpan.FromSeconds(totalRecordingTime);

            string answer = string.Format("{0:D2}:{1:D2}:{2:D2}",
                            t.Hours,
                            t.Minutes,
                            t.Seconds);


            if (m_newControlPanel != null)
            {
                m_newControlPanel.RecordedLength = answer;
            }

            // Free space is rechecked on every tick. When it runs out, the recording stops,
            // StopRecord receives true if fewer than 10 seconds were recorded, and the full-disk
            // dialog is shown.
            if (!recordingManager.CanRecord())
            {
                dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Stop();
                recordingManager.StopRecord(totalRecordingTime < 10);
                totalRecordingTime = 0;

                notEnoughSpaceForRecordingDialog = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.notEnoughDiskSpaceForRecordingMsgDetail, true);
                notEnoughSpaceForRecordingDialog.yesBtn.Text = Lang.OKTest;
                notEnoughSpaceForRecordingDialog.ShowDialog();

                m_newControlPanel.StopRecordStreamUI();
                m_newControlPanel.UpdateStopRecording();
            }
        }

		/// <summary>
		/// Holds the last full-disk dialog. Once it is set, ShowCannotStartRecording returns early,
		/// so its generic error is not shown on top.
		/// </summary>
		CommonErrorMessageBox notEnoughSpaceForRecordingDialog = null;

        /// <summary>
        /// Records connectivity for the broadcast and stop calls that read _networkAvailable.
        /// </summary>
        public void m_controlPanel_NetworkChanged(bool isAvailable)
        {
            App app = Application.Current as App;
            if(isAvailable)
            {
                _networkAvailable = true;
            }
            else
            {
                _networkAvailable = false;
            }
        }


        /// <summary>
        /// Saved immediately, so the question-mark animation stays off in later sessions.
        /// </summary>
        public void m_controlPanel_StopQuestionMark()
        {
            Launcher.Properties.Settings.Default.AnimateQuestionMark = false;
            Launcher.Properties.Settings.Default.Save();
        }

        #region [Handlers for nuvixa live events register]

        /// <summary>
        /// Callback from m_nxLiveController that may arrive on another thread, so it re-posts
        /// itself to the dispatcher. It then shows the full-disk dialog, resets the panel's
        /// recording UI and stops the controller. It does nothing once exit has begun.
        /// </summary>
        public virtual void SignalNoDiskSpaceErrorHandler(bool discardTake)
        {
            if (exitApp) return;
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SignalNoDiskSpaceErrorHandler(discardTake);
                }));
                return;
            }

            notEnoughSpaceForRecordingDialog = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.notEnoughDiskSpaceForRecordingMsgDetail, true);
            notEnoughSpaceForRecordingDialog.yesBtn.Text = Lang.OKTest;
            notEnoughSpaceForRecordingDialog.ShowDialog();

            if(m_newControlPanel != null)
            {
                m_newControlPanel.StopRecordStreamUI();
                m_newControlPanel.UpdateStopRecording();
            }

            if(m_nxLiveController != null)
            {
                m_nxLiveController.Stop(_networkAvailable);
            }
        }

        /// <summary>
        /// recordingTime is in whole seconds, so 125 is shown as 00:02:05.
        /// </summary>
        public virtual void SignalUpdateRecordingTimeHandler(int recordingTime)
        {
            if (m_newControlPanel != null)
            {
                m_newControlPanel.RecordedLength = TimeSpan.FromSeconds(recordingTime).ToString(@"hh\:mm\:ss");
            }
        }

        public virtual void SignalBroadcastStarted(string meetingId)
        {
        }

        public virtual void SignalBroadcastEnded()
        {
        }

        /// <summary>
        /// With the network up, it replays the stream button, letting ToggleBroadcastThread stop or
        /// restart the broadcast. With the network down, nothing is done.
        /// </summary>
        public virtual void SignalBroadcastError(string err)
        {
            if (_networkAvailable)
            {
                m_controlPanel_ButtonClicked("toggle_stream_btn");
            }
        }

        /// <summary>
        /// This forwarder, like the upload, save and error ones below, drops the event when no
        /// preview panel is open.
        /// </summary>
        public virtual void SignalUploadProgress(int percentDone)
        {
            if (m_previewPanel != null)
            {
                m_previewPanel.UploadProgress(percentDone);
            }
        }

        public virtual void SignalUploadSuccess()
        {
            if (m_previewPanel != null)
            {
                m_previewPanel.UploadSuccess();
            }
        }

        public virtual void SignalSaveSuccess()
        {
            if (m_previewPanel != null)
            {
                m_previewPanel.SaveSuccess();
            }
        }

        /// <summary>
        /// Subtitle text is forwarded only while a subtitle window exists.
        /// </summary>
        public virtual void SignalSubtitlesHasValue(string subtitles)
        {
            if (m_subtitlesWindow != null)
            {
                m_subtitlesWindow.UpdateSubtitles(subtitles);
            }
        }
        
        public virtual void SignalUploadError(string error)
        {
            if (m_previewPanel != null)
            {
                m_previewPanel.UploadError(error);
            }
        }

        /// <summary>
        /// Re-posts itself to the UI thread when needed. It starts BroadcastThread on a thread-pool
        /// thread and starts the one-second counter right away, without waiting for the recorder to
        /// begin.
        /// </summary>
        public virtual void SignalDesktopOverlayOpen()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SignalDesktopOverlayOpen();
                }));
                return;
            }

            App app = (Application.Current as App);

            ThreadPool.QueueUserWorkItem(BroadcastThread);
            
            m_desktopOverlay_StartRecordEvent (null, null);
             
        }

        /// <summary>
        /// Records RecordingManager.CurrentScreen at its full pixel bounds. Both files share one
        /// timestamp name: the temporary one in RecordingsPath and the final one in
        /// CmdVarRecordingsPath. Any exception is logged as critical, and the panel is then not
        /// switched to recording UI.
        /// </summary>
        private void BroadcastThread(object stateInfo)
        {
            App app = (Application.Current as App);

            try
            {
                app.m_logger.Log(Severity.Information, "Record: start.");

                string fileTime = Manager.TimerHelper.GetTimeStamp();

                string tempOutFile = Path.Combine(Manager.RecordingDatasManager.RecordingsPath, string.Format("{0}.mp4", fileTime));
                string outFile = Path.Combine(Manager.RecordingDatasManager.CmdVarRecordingsPath, string.Format("{0}.mp4", fileTime));

                app.m_logger.Log(Severity.Information, string.Format("Record: outFile: {0}", outFile));
                app.recordingManager.StartRecord(Manager.RecordingManager.CurrentScreen.Bounds.Left, Manager.RecordingManager.CurrentScreen.Bounds.Top, Manager.RecordingManager.CurrentScreen.Bounds.Width, Manager.RecordingManager.CurrentScreen.Bounds.Height, outFile, tempOutFile);

                m_logger.Log(Severity.Information, string.Format("Record: startRecordingUI."));
                app.m_newControlPanel.StartRecordingUI();

                m_logger.Log(Severity.Information, "Record: end.");
            }
            catch(Exception ex)
            {
                app.m_logger.Log(Severity.Critical, "Record Exception:  " + ex.Message);
            }
        }
        /// <summary>
        /// Each += here pairs with a -= in a stop path. A second start without a stop would attach
        /// the handler twice, and the counter would then advance twice per second.
        /// </summary>
        void m_desktopOverlay_StartRecordEvent(object sender, EventArgs e)
        {
            dispatcherTimer.Interval = 1000; // 1000 = 1 second
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Start();
        }
        #endregion

        /// <summary>
        /// Logging is set up before anything else. The saved culture is applied before any window
        /// exists, so later windows pick it up. The recording-codec check runs on a background
        /// task. A compatibility-layer registry entry for this executable is deleted, with a
        /// message and a shutdown request, and then the disabled sleep watchdog is created.
        /// </summary>
        public App()
        {
            if (m_logger == null)
            {
                WLogger.InitLogging("MilerelPresenter");
                WLogger.SetSeverityAll(Severity.Information);
                WLogger.LogToStdout(Severity.Warning);
               
                m_logger = new WLogger("App");
            }

            UpdateLanguage(Launcher.Properties.Settings.Default.Language);

            MonitorPersona = false;

            Task.Factory.StartNew(() =>
            {
                // The task is not awaited, so construction continues while the check runs.
                new TestRecordCodes().CheckRecordingCodes();
            });

            try
            {
                Microsoft.Win32.RegistryKey dpiSettingsKeyHKCU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers", true);
                if (dpiSettingsKeyHKCU != null)
                {
                    // Layers values are keyed by the full executable path. BaseDirectory ends with
                    // a separator, so appending FriendlyName, which is the executable's file name,
                    // gives that path.
                    string pathToCheck = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.FriendlyName;

                    if (dpiSettingsKeyHKCU.GetValue(pathToCheck) != null)
                    {
                        dpiSettingsKeyHKCU.DeleteValue(pathToCheck);

                        System.Windows.MessageBox.Show("Dpi settings for " + AppDomain.CurrentDomain.FriendlyName + " was incorrect, will close Milerel Presenter, please run it again");
                        System.Windows.Application.Current.Shutdown();
                    }
                }

                // fix for sleep-wake situation
                checkSleepTimer = new System.Timers.Timer();
                checkSleepTimer.Interval = 5000;

                // Hook up the Elapsed event for the timer. 
                checkSleepTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckSleepTimer_Elapsed);
                checkSleepTimer.AutoReset = true;
                checkSleepTimer.Enabled = false;

            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }

        }


        public void SetPersonaRunningTime(DateTime dt)
        {
            personaRunningTime = dt;
        }

        /// <summary>
        /// Runs on a thread-pool thread while the watchdog is enabled. It restarts a running camera
        /// whose last DX frame is older than 20 seconds when an avatar is shown, or older than 5
        /// seconds otherwise. A 7-second gap, for example, restarts the camera without an avatar
        /// but not with one. The timer disables itself first and stays off until the next frame
        /// re-enables it.
        /// </summary>
        private void CheckSleepTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (CameraManager.HasCameraRunning)
            {
                DateTime currentTime = DateTime.Now;
                TimeSpan deltaTimespan = currentTime - personaRunningTime;

                if ((StudioShowPersona && Global.currentScene != null && Global.currentScene.IsShowAvatar) ||
                    (m_newControlPanel != null && m_newControlPanel.IsShowAvatar))
                {
                    if (deltaTimespan.TotalSeconds > 20)
                    {
                        Global.LogInfo(string.Format("CheckSleepTimer_Elapsed: ShowVatar = true, time: {0}", deltaTimespan.TotalSeconds));
                        checkSleepTimer.Enabled = false;
                        CameraManager.StopCamera(m_liveController);
                        CameraManager.StartCamera(m_liveController);
                    }
                }
                else
                {
                    if (deltaTimespan.TotalSeconds > 5)
                    {
                        Global.LogInfo(string.Format("CheckSleepTimer_Elapsed: ShowVatar = false, time: {0}", deltaTimespan.TotalSeconds));
                        checkSleepTimer.Enabled = false;
                        CameraManager.StopCamera(m_liveController);
                        CameraManager.StartCamera(m_liveController);
                    }
                }
            }
        }


        /// <summary>
        /// Handles the PowerModeChanged event of the SystemEvents control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Microsoft.Win32.PowerModeChangedEventArgs"/> instance containing the event data.</param>
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // Only Resume acts; Suspend and StatusChange are just logged.
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume:
                    // To handle possible Z77N-D3H motherboard USB disconnect issue, USB camera won't be turn on/off properly
                    // after suspended system is resumed.
                    // Workaround for this issue is to disable and enable USB camera again, this turn-off and on handler turn off
                    // and on USB camera automatically after system is resumed from suspended condition, making the camera state
                    // properly recognized
                    m_logger.Log(Severity.Information, "Resume.");
                    // The restart condition depends on the saved launcher mode. Studio restarts
                    // when the persona is shown; Pro restarts when the overlay toggle is
                    // unchecked. Any other mode does nothing.
                    if (Launcher.Properties.Settings.Default.ChoosenLauncherMode == "Studio")
                    {
                        m_logger.Log(Severity.Information, "Studio Mode: StudioShowPersona: " + StudioShowPersona.ToString());
                        if (StudioShowPersona)
                        {
                            CameraManager.StopCamera(m_liveController);
                            CameraManager.StartCamera(m_liveController);
                            m_logger.Log(Severity.Information, "Studio Mode Start Camera.");
                        }
                    }
                    else if (Launcher.Properties.Settings.Default.ChoosenLauncherMode == "Pro")
                    {
                        m_logger.Log(Severity.Information, "Pro Mode: ToggleUeBtnChecked: " + m_newControlPanel.ToggleUeBtnChecked.ToString());
                        if (!m_newControlPanel.ToggleUeBtnChecked)
                        {
                            CameraManager.StopCamera(m_liveController);
                            CameraManager.StartCamera(m_liveController);
                            m_logger.Log(Severity.Information, "Pro Mode Start Camera.");
                        }
                    }

					break;

				case Microsoft.Win32.PowerModes.Suspend:
                    m_logger.Log(Severity.Information, "Suspend.");
					break;

				case Microsoft.Win32.PowerModes.StatusChange:
                    m_logger.Log(Severity.Information, "StatusChange.");
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Kills every tray-helper process, saves IsRestarting so the next instance's DoProcess
		/// takes over from this one instead of deferring to it, and launches a new copy of this
		/// executable. This process is not ended here.
		/// </summary>
		public void RestartApp()
		{
            System.Diagnostics.Process[] processes = Process.GetProcessesByName("Presenter SystemTray");

            if (processes.Count() > 0)
            {
                foreach (Process process in processes)
                {
                    process.Kill();
                }
            }

			Launcher.Properties.Settings.Default.IsRestarting = true;
			Launcher.Properties.Settings.Default.Save();
			Process.Start(System.Windows.Application.ResourceAssembly.Location);
		}

		/// <summary>
		/// Logs the stack trace and marks the exception handled, so an exception on the UI thread
		/// does not end the app. Only the instance that owns the mutex subscribes this handler.
		/// </summary>
		private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			try
			{
                m_logger.Log(Severity.Critical, e.Exception.StackTrace);
				e.Handled = true;
			}
			catch (Exception ex)
			{
                m_logger.Log(Severity.Critical, ex.StackTrace);
			}
		}

        /// <summary>
        /// Flag values for SetErrorMode. StartApp combines the critical-error flag and the
        /// open-file-error flag so the system does not show its own error boxes for those failures.
        /// </summary>
        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        /// <summary>
        /// Created when the App type is first used. WaitOne(TimeSpan.Zero) in StartApp never
        /// blocks: it returns true when this thread owns or can take the mutex, and false when
        /// another process holds it. AbandonedMutexException signals that a previous owner ended
        /// without releasing it.
        /// </summary>
        static readonly Mutex mutex = new Mutex(true, MutexString);

        delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);
        /// <summary>
        /// Collects the non-child windows of every thread in the process, so an instance whose
        /// MainWindowHandle is zero can still be messaged. The callback fills the list before this
        /// method returns.
        /// </summary>
        private static IEnumerable<IntPtr> EnumerateProcessWindowHandles(Process process)
        {
            var handles = new List<IntPtr>();

            foreach (ProcessThread thread in process.Threads)
                EnumThreadWindows(thread.Id, delegate(IntPtr hWnd, IntPtr lParam)
            {
                handles.Add(hWnd);
                return true;
            }, IntPtr.Zero);

            return handles;
        }

        /// <summary>
        /// Counts the monitors currently attached.
        /// </summary>
        private int GetActiveMonitors()
        {
            return Winforms.Screen.AllScreens.Count();
        }

        /// <summary>
        /// When true, every frame calls IsUEIsStillGood and may offer a restart. It is cleared as
        /// soon as the prompt appears, so the prompt is shown once. The constructor starts it
        /// false.
        /// </summary>
        public bool MonitorPersona { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public void StartApp()
        {
            // Startup sequence called first by AppInit. It resets the login and camera flags,
            // reads the version and projects location, kills stray tray helpers, parses the first
            // argument and settles single-instance ownership. If this process continues, it starts
            // the tray helper and pipe listener, then registers the jump list, error mode,
            // crash-dump writer, exit and power handlers. It also clears old screenshots, creates
            // the annotation timers and workers, and briefly runs the camera-detection helper.
            bool skipSplash = false;

            // Reset before any sign-in, so code that reads loginResult early sees an error status
            // and an expired subscription.
            loginResult.loginStatus = LoginStatus.LS_ERROR;
            loginResult.subscriptionStatus = SubscriptionStatus.SS_EXPIRED;

            StopCam = false;
            IsUpgradeCase = false;
            m_ue_initialized = false;
            m_nxLiveControllerLoaded = false;

            currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            // ?? "" turns a missing registry value into an empty string before ToString is called.
            Launcher.Properties.Settings.Default.ProjectsLocation = (Launcher.Studio.Common.Global.GetCurrentUserDataFromRegister("ProjectsLocation") ?? "").ToString();
            Launcher.Properties.Settings.Default.Save();

            // Any running tray helpers are killed before the fresh start further down, so only one
            // new helper runs.
            Process[] processes = Process.GetProcessesByName("Presenter SystemTray");

            if (processes.Count() > 0)
            {
                foreach (Process process in processes)
                {
                    process.Kill();
                }
            }

            // commands[0] is the executable, so only the first real argument is parsed. After
            // quotes and the scheme prefix are removed, "stream&username=u&token=t&event=e" gives
            // m_command "stream" and the three values. A part without '=' becomes m_command, and
            // the last such part wins.
            string[] commands = Environment.GetCommandLineArgs();
            if (commands.Length >= 2)
            {
                string cmd = commands[1];
                cmd = cmd.Trim(new [] { '\"' });
                cmd = cmd.Replace("milerel:", "");

                string[] cmdParams = cmd.Split('&');
                foreach (var str in cmdParams)
                {
                    if (!str.Contains('='))
                    {
                        m_command = str;
                    }
                    else
                    {
                        // Parts with more than one '=' are skipped, so "token=a=b" splits into
                        // three pieces and sets nothing.
                        string[] args = str.Split('=');

                        if (args.Length == 2)
                        {
                            if (args[0].Equals("username"))
                                m_username = args[1];
                            else if (args[0].Equals("token"))
                                m_token = args[1];
                            else if (args[0].Equals("event"))
                                m_evt = args[1];
                        }
                    }
                }
            }

            // "/close" asks the running copy to close and exits this process with code 0, before
            // the mutex is examined.
            if (m_command != null && m_command.Equals("/close"))
            {
                CloseActiveProcesses();
                System.Environment.Exit(0);
            }

            if (m_command != null && m_command.Equals("/auto"))
            {
                m_autoStarted = true;
            }

            if (m_command != null && m_command.Equals("stream") && m_username != null && m_token != null && m_evt != null)
            {
                m_validCommand = true;
                // skipSplash is what DoProcess receives as killProcesses, so a valid stream
                // command forces a takeover of any running instance.
                skipSplash = true;
            }
            
            // 5/18/2016 -- put mutex check here, since checking
            // for prior process without self and then killing it -- can wind up
            // blocking us ALL from running more than 1 instance ever again . . .
            try
            {
                // Owning the mutex means this is the first instance; it adds the UI exception
                // handler and continues. Otherwise DoProcess either restores the running copy and
                // shuts this one down (returns true), or removes the prior copy and lets this one
                // continue. An abandoned mutex takes the same DoProcess path.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    // Add the event handler for handling UI thread exceptions to the event.
                    DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
                }
                else
                {
                    if (DoProcess(skipSplash))
                    {
                        return;
                    }
                }

            }
            catch (AbandonedMutexException)
            {
                if (DoProcess(skipSplash))
                {
                    return;
                }
                
            }

            try
            {
                // The tray helper is started only when no window with its title exists, so a
                // helper that is already running is not duplicated.
                IntPtr handle = FindWindow(null, "PresenterSystemTray");

                if (handle == IntPtr.Zero)
                {
                    ProcessStartInfo info = new ProcessStartInfo("Presenter SystemTray.exe");

                    info.UseShellExecute = false;
                    info.RedirectStandardError = false;
                    info.RedirectStandardOutput = false;

                    Process.Start(info);
                }


                // The pipe server starts on a task, so StartApp does not wait for it to be ready.
                Task.Factory.StartNew(() =>
                {
                    //========== Communcation with SystemTray app
                    m_serverNamedPipe = new Manager.NamedPipeServer("Presnter_NamedPipe");
                    m_serverNamedPipe.Readed += new Func<string, string>(OnPipeReadMsg);
                    m_serverNamedPipe.Start();
                    //=================
                });
            }
            catch (Exception ex)
            {
                m_logger.Log(Severity.Critical, ex.Message);
            }

            InitJumpList();
            // With OnLastWindowClose the app ends when its last window closes, unless Shutdown is
            // called earlier.
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            SetErrorMode(ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOOPENFILEERRORBOX);
            
            // Writes one text file per unhandled exception under local application data. The file
            // holds the version, the assembly file's last write time, the camera name when one
            // exists, and the exception text.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler((s, ex) =>
                {
                    string folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Nuvixa\\live\\";
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    // The time uses dots instead of colons because colons are not allowed in
                    // Windows file names.
                    string dumpFile = folderPath + "\\crash dump " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss") + ".txt";
                    using (StreamWriter writer = new StreamWriter(dumpFile, true))
                    {
                        // add the information about the system
                        System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
                        if (assembly == null)
                        {
                            assembly = System.Reflection.Assembly.GetExecutingAssembly();
                        }
                        if (assembly != null)
                        {
                            writer.WriteLine("Milerel Presenter Version: " + assembly.GetName().Version);

                            // Get the assembly information
                            System.IO.FileInfo info = new System.IO.FileInfo(assembly.Location);
                            writer.WriteLine("Modification Date: " + info.LastWriteTime.ToString());
                        }
                        if(m_liveController != null)
                        {
                            writer.WriteLine("Camera: " + m_liveController.GetCameraName());
                        }
                        else
                        {
                            writer.WriteLine("Unhandled exception prior to UE utilization, camera unknown.");
                        }

                        // and the exception information
                        writer.WriteLine(ex.ExceptionObject.ToString());
                    }
                });

            // Exit triggers one more ExitTheApp pass after OnExit's own teardown.
            this.Exit += (sender, e) => 
                {
                    ExitTheApp();

                };

            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            if (string.IsNullOrEmpty(ScreenshotPath))
            {
                ScreenshotPath = string.Format("{0}\\Milerel\\Screenshots", Environment.GetEnvironmentVariable("LocalAppData"));
            }

            // Every file left in the screenshot folder is deleted at startup; subfolders are left
            // alone.
            DirectoryInfo di = new DirectoryInfo(ScreenshotPath);
            if (di.Exists)
            {
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
            }


            // The 3-second monitor closes a finished send report. The 350 ms timer delays the
            // camera error dialog, so repeated ShowCameraError calls in that window produce a
            // single dialog.
            if (annoSendReportMonitor == null)
            {
                annoSendReportMonitor = new DispatcherTimer();
                annoSendReportMonitor.Tick += new EventHandler(AnnoSendReportMonitorTick);
                annoSendReportMonitor.Interval = new TimeSpan(0, 0, 3);
            }

            if (latencyShowCameraError == null)
            {
                latencyShowCameraError = new DispatcherTimer();
                latencyShowCameraError.Tick += new EventHandler(LatencyShowCameraErrorTick);
                latencyShowCameraError.Interval = new TimeSpan(0, 0, 0, 0, 350);
            }

            // Cancellation is enabled so that Logout and CloseAllWindows can request it.
            annoSendWorker = new BackgroundWorker();
            annoSendWorker.WorkerSupportsCancellation = true;
            annoSendWorker.WorkerReportsProgress = false;
            annoSendWorker.DoWork += new DoWorkEventHandler(AnnoSend_Work);

            annoDeleteScreenshotWorker = new BackgroundWorker();
            annoDeleteScreenshotWorker.WorkerSupportsCancellation = true;
            annoDeleteScreenshotWorker.WorkerReportsProgress = false;
            annoDeleteScreenshotWorker.DoWork += new DoWorkEventHandler(AnnoDeleteScreenshot_Work);

            // The detection helper gets 450 ms and is killed if it is still running. A start
            // failure, such as a missing executable, is logged and startup continues.
            Process pDepthCameraDetect = new Process();   // detect camera
            pDepthCameraDetect.StartInfo = new ProcessStartInfo()
            {
                FileName = "DepthCameraDetect.exe",
                Arguments = "",
                UseShellExecute = false,
                RedirectStandardOutput = false,
                CreateNoWindow = true
            };
            try
            {
                pDepthCameraDetect.Start();
                Thread.Sleep(450);
                if (!pDepthCameraDetect.HasExited)
                {
                    pDepthCameraDetect.Kill();
                }
            }
            catch (Exception ex)
            {
                m_logger.Log(Severity.Error, "DepthCameraDetect error: " + ex.Message);
            }
            finally
            {
                pDepthCameraDetect.Dispose();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public string OnPipeReadMsg(string arg)
        {
            // Any pipe message, whatever its content, triggers ExitTheApp. ExitTheApp marshals to
            // the dispatcher synchronously, so the echoed reply returns only after the close
            // attempt has run.
            m_logger.Log(Severity.Information, "OnPipeReadMsg -> " + arg);
            ExitTheApp();
            return arg;
        }

        /// <summary>
        /// Runs when another instance holds the mutex. On a forced takeover, a pending restart, or
        /// a prior process with no main window, it gently stops each prior process, kills any that
        /// remain after 5 seconds, and returns false so this instance continues. Otherwise it
        /// restores the prior window, shuts down with code 1 and returns true. It returns false
        /// when no prior process exists.
        /// </summary>
        private bool DoProcess(bool killProcesses)
        {
            App app = (App)Application.Current;

            try
            {
                Process p = PriorProcess();

                // killProcesses is set when we need to take over from a prior instance, as is a restart of the application
                if ((killProcesses || Launcher.Properties.Settings.Default.IsRestarting) || (p != null && p.MainWindowHandle == IntPtr.Zero))
                {
                    // PriorProcess returns the first other process with this name, so the loop
                    // ends only when none are left.
                    while (p != null)
                    {
                        // Get the application's handles. If we force kill the app
                        // and there was a UI then it would get out of sync.
                        try
                        {

                            foreach (IntPtr handle in EnumerateProcessWindowHandles(p))
                            {
                                Console.WriteLine("sending gentle kill to whnd: " + handle.ToString());
                                // PostMessage queues the message and returns without waiting for
                                // the target window to handle it.
                                PostMessage(handle, ControlPanel.WM_GENTLESTOP, new UIntPtr(0), new IntPtr(0));
                            }
                            // see if we can kindley get it to exit
                            if (!p.WaitForExit(5000))
                            {
                                // Killed only when it has not exited within 5 seconds of the
                                // gentle stop.
                                p.Kill();
                            }
                        }
                        catch (Exception)
                        {
                            // the application may not have exited before the result is returned
                            // but go back to look for the next one
                        }

                        p = PriorProcess();
                    }
                }
                else if (p != null)
                {
                    // SW_RESTORE brings the running instance's window back, even if minimized;
                    // this process then ends with exit code 1.
                    ShowWindow(p.MainWindowHandle, SW_RESTORE);
                    if (app == null)
                    {
                    }
                    else
                    {
                        app.m_logger?.Log(Severity.Error, "Mutex detected, cannot launch app if it's already running.");
                    }
                    Application.Current?.Shutdown(1);

                    return true;
                }
            }
            catch (Exception exp)
            {
                if (app == null)
                {
                }
                else
                {
                    app.m_logger?.Log(Severity.Critical, String.Format("Error on DoProcess: {0}", exp.Message));
                }
            }

            return false;
        }

        /// <summary>
        /// Win32 entry points used for the instance hand-off, window restore and error-mode setup.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int wMsg,

           IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);


        [DllImport("kernel32.dll")]
        static extern ErrorModes SetErrorMode(ErrorModes uMode);

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        /// <summary>
        /// Both imports name the entry point "fake". InitializeDedicatedGraphics calls whichever
        /// one matches the process bitness, inside a catch.
        /// </summary>
        [DllImport("nvapi64.dll", EntryPoint = "fake")]
        private static extern int LoadNvApi64();

        [DllImport("nvapi.dll", EntryPoint = "fake")]
        private static extern int LoadNvApi32();

        /// <summary>
        /// Stops a screen recording only if one is running. StopRecord receives true when deletion
        /// is requested or fewer than 10 seconds were recorded, so 9 seconds gives true and 10
        /// gives false.
        /// </summary>
        public void StopFFmpegRecording(bool isDeleteFile = false)
        {
            if(recordingManager != null && recordingManager.IsRecording)
            {
                dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Stop();

                recordingManager.StopRecord(isDeleteFile ? true : totalRecordingTime < 10);
                totalRecordingTime = 0;
            }
        }


        /// <summary>
        /// Cleared by StartApp. When it is set, Logout leaves the login window hidden and restarts
        /// the app.
        /// </summary>
        public static bool IsUpgradeCase
        {
            get;
            set;
        }


		/// <summary>
		/// Set on logout and exit so the frame handlers return before touching any window;
		/// StartProductionMode clears it.
		/// </summary>
		public static bool StopCam
		{
			get;
			set;
		}
		public static bool ExitApp
		{
			get { return exitApp; }
		}

		/// <summary>
		/// Uses synchronous Invoke, so a caller on another thread blocks until CloseAllWindows has
		/// run on the UI thread.
		/// </summary>
		public void ExitTheApp()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(new Action(() =>
					ExitTheApp()));
			}
			else
				CloseAllWindows();
		}

        /// <summary>
        /// Tries the polite route first: it posts a close system command to the window found by the
        /// main-window title. Only when no such window exists does it loop over prior processes,
        /// sending the gentle stop, waiting 5 seconds and killing any that remain.
        /// </summary>
        private void CloseActiveProcesses()
        {
            // let's detect if we are running and tell it to close gracefully instead of killing it
            // so it can cleanup
            // first let's find it
            IntPtr main = FindWindow(null, "Milerel Presenter Pro");
            if (main != IntPtr.Zero)
            {
                // send the kill command so it can shutdown nicely
                PostMessage(main, ControlPanel.WM_SYSCOMMAND, (UIntPtr)(ControlPanel.SC_CLOSE), (IntPtr)(0));
                // got it to close nicely, no need to continue killing
            }
            else
            {
                Process p = PriorProcess();
                while (p != null)
                {
                    try
                    {

                        foreach (IntPtr handle in EnumerateProcessWindowHandles(p))
                        {
                            PostMessage(handle, ControlPanel.WM_GENTLESTOP, new UIntPtr(0), new IntPtr(0));
                        }
                        // see if we can kindley get it to exit
                        if (!p.WaitForExit(5000))
                        {
                            p.Kill();
                        }
                    }
                    catch (Exception)
                    {
                        // the application may not have exited before the result is returned
                        // but go back to look for the next one
                    }

                    p = PriorProcess();
                }
            }
        }

        /// <summary>
        /// Matches by process name only, so any other process with this executable's name
        /// qualifies, and the first one the system lists is returned. Any error gives null.
        /// </summary>
        private System.Diagnostics.Process PriorProcess()
        {
            try
            {
                Process current = Process.GetCurrentProcess();
                Process[] processes = Process.GetProcessesByName(current.ProcessName);

                foreach (Process process in processes)
                {
                    if (process.Id != current.Id)
                    {
                        return process;
                    }
                }
            }
            catch(Exception)
            {}
            return null;
        }

        public void SetStartTime()
        {
            m_startTime = DateTime.Now;
        }

        /// <summary>
        /// Adds one jump-list task that relaunches this executable with "/close", which StartApp
        /// and Application_Startup treat as a request to close the running copy. The frequent and
        /// recent categories are hidden.
        /// </summary>
        private void InitJumpList()
        {
            JumpTask closeTask = new JumpTask
            {
                ApplicationPath = System.Reflection.Assembly.GetEntryAssembly().Location,
                Title = Lang.ClosePP,
                Description = Lang.MsgFullyClosePP,
                Arguments = "/close",
                IconResourcePath = System.Reflection.Assembly.GetEntryAssembly().Location,
                IconResourceIndex = 0
            };

            JumpList jumpList = new JumpList();
            jumpList.JumpItems.Add(closeTask);
            jumpList.ShowFrequentCategory = false;
            jumpList.ShowRecentCategory = false;
            JumpList.SetJumpList(Application.Current, jumpList);
        }

        /// <summary>
        /// Called from OnExit. Apply is needed because changes to an already-installed jump list
        /// take effect only when applied.
        /// </summary>
        private void ClearJumpList()
        {
            JumpList jumpList = JumpList.GetJumpList(Application.Current);
            if (jumpList != null)
            {
                jumpList.JumpItems.Clear();
                jumpList.Apply();
            }
        }

        /// <summary>
        /// A disconnect shows the delayed camera error dialog; a reconnect closes all three camera
        /// dialogs. Either way, the overlay is told the new state.
        /// </summary>
        private void CameraConnectedStateChanged(bool state)
        {
            // show the camera error dialog so they can move the cord around
            if (!state)
            {
                ShowCameraError(null, Launcher.LocalText.Lang.MsgCameraDisconnected);
            }
            else
            {
                CloseCameraError();

				CloseCameraErrorWizardMsgError();
				CloseCameraInitializationError();
			}

            if (m_desktopUe != null)
            {
                m_desktopUe.SetConnectedState(state);
            }
        }

        /// <summary>
        /// Pairs with RemoveUEEvents. Calling this twice without a removal in between would
        /// subscribe each handler twice, and every frame would then be handled twice.
        /// </summary>
        public void AttachUEEvents()
        {
            if (m_liveController == null)
            {
                return;
            }
            m_liveController.OnFrameReady += NewUEImage;
            m_liveController.OnDxFrameReady += NewUEImageForDx;
            m_liveController.OnCameraConnectedStateChanged += CameraConnectedStateChanged;
        }

        public void RemoveUEEvents()
        {
            if (m_liveController != null)
            {
                m_liveController.OnFrameReady -= NewUEImage;
                m_liveController.OnDxFrameReady -= NewUEImageForDx;
                m_liveController.OnCameraConnectedStateChanged -= CameraConnectedStateChanged;
            }
        }
        /// <summary>
        /// SwipeLeft sends a Page Up key press and SwipeRight a Page Down key press to the
        /// foreground window; other gestures are ignored.
        /// </summary>
        public void NewGesture(psy.Gesture ueGesture)
        {
            switch (ueGesture)
            {
                case Gesture.SwipeLeft:
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.PRIOR);
                    break;

                case Gesture.SwipeRight:
                    WindowsInput.InputSimulator.SimulateKeyPress(WindowsInput.VirtualKeyCode.NEXT);
                    break;
            }
        }

        #region DIALOGS & DIALOG MESSAGE
        /// <summary>
        /// 
        /// </summary>
        private void CheckAndShowRestartAppRequester()
        {
            // Called for every frame. After moving to the UI thread, it calls IsUEIsStillGood only
            // while MonitorPersona is on. On the first bad answer it clears MonitorPersona so the
            // modal prompt appears once, and an OK answer restarts the app.
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => 
                {
                    CheckAndShowRestartAppRequester();
                }));
                return;
            }

            if (MonitorPersona && m_liveController != null)
            {
                if(!m_liveController.IsUEIsStillGood())
                {
                    MonitorPersona = false;
                    // show a message and restart after the user hits OK
                    if (ShowRestartAppRequester().GetValueOrDefault(false))
                    {
                        RestartApp();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Frame callback for the raw-pointer path. It ignores frames during logout or exit and
        /// while StopCam is set. Otherwise any open camera dialog is closed, and the first accepted
        /// frame shows the overlay if its toggle is unchecked. The FPS figures are forwarded before
        /// a zero pointer ends processing. A valid pointer goes to the overlay with its size and
        /// refreshes the watchdog time.
        /// </summary>
        public void NewUEImageForDx(long ueRawPtr, int width, int height)
        {
            if (m_liveController != null && m_desktopUe != null && !m_loggingOut && !ExitApp)
            {
                if (StopCam)
                    return;

                if (mCameraErrorInstance != null)
                    CloseCameraError();

                if (mCameraErrorWizardMsgInstance != null)
                    CloseCameraErrorWizardMsgError();

				if (mCameraInitializationInstance != null)
					CloseCameraInitializationError();

				if (!m_ue_initialized)
                {
                    m_ue_initialized = true;

                    App app = (App)Application.Current;

                    if (!app.m_newControlPanel.ToggleUeBtnChecked && !m_loggingOut)
                    {
                        if (!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                m_desktopUe.Show();
                            }));
                        }
                        else
                        {
                            m_desktopUe.Show();
                        }
                    }
                }

                if (m_nxLiveController != null)
                {
                    m_nxLiveController.setUE_FPS(m_liveController.TotalFPS(), m_liveController.FPS());
                }

                // A zero pointer still counts toward the FPS report above, but it changes neither
                // the displayed frame nor the watchdog time.
                if (ueRawPtr == 0)
                {
                    return;
                }

                // HACK -- we have to check if we've lost responsiveness with the UE
                CheckAndShowRestartAppRequester();

                if (m_desktopUe != null && !m_newControlPanel.ToggleUeBtnChecked && !m_loggingOut)
                {
                    m_desktopUe.CameraImageWidth = width;
                    m_desktopUe.CameraImageHeight = height;
                    m_desktopUe.DisplayedImageRawPtr = ueRawPtr;

                    if (m_desktopUe.GetResolutionDialogState() == Visibility.Visible)
                    {
                        if(!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.BeginInvoke(new Action(() => 
                                {
                                    if (m_desktopUe != null)
                                    {
                                        m_desktopUe.ShowResolutionChangeDialog(false);
                                    }
                                }));
                        }
                        else
                        {
                            m_desktopUe.ShowResolutionChangeDialog(false);
                        }
                    }
                }

                // Only frames that get this far refresh the watchdog. A stream of zero pointers
                // therefore lets the restart fire after 5 or 20 seconds.
                SetPersonaRunningTime(DateTime.Now);
                if (!checkSleepTimer.Enabled)
                {
                    checkSleepTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// For a non-depth camera at 20 FPS or less the index is doubled, so frame 150 at 15 FPS
        /// becomes 300. Depth cameras, faster rates and a missing panel leave it unchanged.
        /// </summary>
        private long ReCalFrameIndexFor2DCam(long frameIndex)
        {
            if (m_newControlPanel != null && !m_newControlPanel.m_IsDepthCamera)
            {
                if (m_newControlPanel.FPS <= 20)
                {
                    frameIndex *= 2;
                }
            }
            return frameIndex;
        }

        /// <summary>
        /// Same gatekeeping as NewUEImageForDx, applied to the bitmap path. In addition, it marks
        /// m_nxLiveController as connected to the overlay. Unlike the DX path, it does not refresh
        /// the watchdog time.
        /// </summary>
        public void NewUEImage(System.Windows.Media.Imaging.BitmapSource bitmap)
        {
            
            if (m_liveController != null && m_desktopUe != null && !m_loggingOut && !ExitApp)
            {
                if (StopCam)
                    return;

                if (mCameraErrorInstance != null)
                    CloseCameraError();

                if (mCameraErrorWizardMsgInstance != null)
                    CloseCameraErrorWizardMsgError();

				if (mCameraInitializationInstance != null)
					CloseCameraInitializationError();

				if (!m_ue_initialized)
                {
                    m_ue_initialized = true;

                    App app = (App)Application.Current;

                    if (!app.m_newControlPanel.ToggleUeBtnChecked && !m_loggingOut)
                    {
                        if (!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if(m_desktopUe != null)
                                    m_desktopUe.Show();
                            }));
                        }
                        else
                        {
                            m_desktopUe.Show();
                        }
                    }
                }

                if (m_nxLiveController != null)
                {
                    m_nxLiveController.setUE_FPS(m_liveController.TotalFPS(), m_liveController.FPS());
                }

                if (bitmap == null)
                {
                    return;
                }

                // HACK -- we have to check if we've lost responsiveness with the UE
                CheckAndShowRestartAppRequester();

                if (m_desktopUe != null && !m_newControlPanel.ToggleUeBtnChecked && !m_loggingOut)
                {
                    // BitmapSource.Width and Height are in device-independent units, so they match
                    // the pixel size only at 96 DPI.
                    m_desktopUe.DisplayedImage = bitmap;
                    m_desktopUe.CameraImageWidth = bitmap.Width;
                    m_desktopUe.CameraImageHeight = bitmap.Height;

                    // LiveShareStream feed data to stream together.

                    if (m_nxLiveController != null)
                    {
                        if(m_nxLiveController.mUeConnected == false)
                        {
                            m_nxLiveController.mUeConnected = true;
                        }
                    }

                    if (m_desktopUe.GetResolutionDialogState() == Visibility.Visible)
                    {

                        if(!this.Dispatcher.CheckAccess())
                        {
                            this.Dispatcher.BeginInvoke(new Action(() => 
                            {
                                m_desktopUe.ShowResolutionChangeDialog(false);
                            }));
                        }
                        else
                        {
                            m_desktopUe.ShowResolutionChangeDialog(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three image windows rotate: currentUploadedImage is on screen, newUploadedImage
        /// receives the next download, and tempUploadedImage is used for the swap.
        /// </summary>
        public LiveResources.DarkBackground darkBackground;
		public LiveResources.ReceivedImageWindow currentUploadedImage;
		public LiveResources.ReceivedImageWindow tempUploadedImage;
		public LiveResources.ReceivedImageWindow newUploadedImage;
        public string aws_URL;

        /// <summary>
        /// Runs when a shared image finishes downloading, with window owners cleared first. The
        /// first image fades in over the dark background. Later images fade the old window out and
        /// the new one in at the same position, then swap current and new. Both paths schedule a
        /// topmost refresh of the overlay.
        /// </summary>
        public void OnNewContentImageDownload()
        {
            App app = (App)Application.Current;
            app.darkBackground.Owner = null;
            app.currentUploadedImage.Owner = null;
            app.tempUploadedImage.Owner = null;
            app.newUploadedImage.Owner = null;

            if (!app.darkBackground.ContentModeEnabled)
            {
                app.currentUploadedImage.ShowInTaskbar = true;
                app.darkBackground.fadeWindow("fadeIn", 500);
                app.currentUploadedImage.updateFrame();
                app.currentUploadedImage.fadeWindow("fadeIn", 500);

                if (app.guaranteeDesktopUEisTopmostTimer == null)
                {
                    app.guaranteeDesktopUEisTopmostTimer = new DispatcherTimer();
                    app.guaranteeDesktopUEisTopmostTimer.Tick += new EventHandler(guaranteeDesktopUEisTopmost);
                    // With a zero interval, the Tick runs at the dispatcher's next opportunity and
                    // then stops itself.
                    app.guaranteeDesktopUEisTopmostTimer.Interval = new TimeSpan(0, 0, 0);
                }
                app.guaranteeDesktopUEisTopmostTimer.Start();
            }
            else
            {
                app.newUploadedImage.ShowInTaskbar = true;
                app.newUploadedImage.Top = app.currentUploadedImage.Top;
                app.newUploadedImage.Left = app.currentUploadedImage.Left;
                app.currentUploadedImage.fadeWindow("fadeOut", 500);

                app.newUploadedImage.updateFrame();
                app.newUploadedImage.fadeWindow("fadeIn", 500);

                // After the swap, temp and new both refer to the old window, which receives the
                // next download.
                app.tempUploadedImage = app.currentUploadedImage;
                app.currentUploadedImage = app.newUploadedImage;
                app.newUploadedImage = app.tempUploadedImage;

                if (app.guaranteeDesktopUEisTopmostTimer == null)
                {
                    app.guaranteeDesktopUEisTopmostTimer = new DispatcherTimer();
                    app.guaranteeDesktopUEisTopmostTimer.Tick += new EventHandler(guaranteeDesktopUEisTopmost);
                    app.guaranteeDesktopUEisTopmostTimer.Interval = new TimeSpan(0, 0, 0);
                }
                app.guaranteeDesktopUEisTopmostTimer.Start();

                // app is this same Application instance, so app.showImageInTaskbarTimer and
                // showImageInTaskbarTimer are the same field. After 2 seconds only the visible
                // image keeps a taskbar button.
                if (app.showImageInTaskbarTimer == null)
                {
                    showImageInTaskbarTimer = new DispatcherTimer();
                    showImageInTaskbarTimer.Tick += new EventHandler(ShowCurrentImageInTaskbar);
                    showImageInTaskbarTimer.Interval = new TimeSpan(0, 0, 2);
                }
                showImageInTaskbarTimer.Start();
            }
        }

        /// <summary>
        /// The first image downloads into the visible window and later ones into the back window.
        /// OnNewContentImageDownload runs when the download completes.
        /// </summary>
        public void NewContentImage()
        {
            App app = (Application.Current as App);

			var uploadedImage = (!app.darkBackground.ContentModeEnabled) ? app.currentUploadedImage : app.newUploadedImage;
			uploadedImage.imageURL = app.aws_URL;
            uploadedImage.updateImage(new LiveResources.ReceivedImageWindow.updateImageComplete(OnNewContentImageDownload));  // when image-downloading is completed, the callback-OnNewContentImageDownload will be called
        }

        /// <summary>
        /// Returns the image windows to the control panel as owner, fades out the current image and
        /// the background, removes all image windows from the taskbar after 2 seconds, and
        /// schedules a topmost refresh.
        /// </summary>
        public void CloseContentImage()
        {
            App app = (App)Application.Current;

            app.darkBackground.Owner = app.m_newControlPanel;
            app.currentUploadedImage.Owner = app.m_newControlPanel;
            app.tempUploadedImage.Owner = app.m_newControlPanel;
            app.newUploadedImage.Owner = app.m_newControlPanel;

            if (app.currentUploadedImage != null)
            {
                app.currentUploadedImage.fadeWindow("fadeOut", 500);
                app.darkBackground.fadeWindow("fadeOut", 500);
            }

            if (app.hideImageInTaskbarTimer == null)
            {
                hideImageInTaskbarTimer = new DispatcherTimer();
                hideImageInTaskbarTimer.Tick += new EventHandler(HideCurrentImageInTaskbar);
                hideImageInTaskbarTimer.Interval = new TimeSpan(0, 0, 2);
            }
            hideImageInTaskbarTimer.Start();

            if (app.guaranteeDesktopUEisTopmostTimer == null)
            {
                app.guaranteeDesktopUEisTopmostTimer = new DispatcherTimer();
                app.guaranteeDesktopUEisTopmostTimer.Tick += new EventHandler(guaranteeDesktopUEisTopmost);
                app.guaranteeDesktopUEisTopmostTimer.Interval = new TimeSpan(0, 0, 2);
            }
            app.guaranteeDesktopUEisTopmostTimer.Start();
            
        }

        /// <summary>
        /// One-shot: after the delay, only the current image stays in the taskbar, and the timer
        /// stops itself.
        /// </summary>
        private void ShowCurrentImageInTaskbar(object sender, EventArgs e)
        {
            App app = (Application.Current as App);
            app.newUploadedImage.ShowInTaskbar = false;
            app.tempUploadedImage.ShowInTaskbar = false;
            app.currentUploadedImage.ShowInTaskbar = true;
            app.showImageInTaskbarTimer.Stop();
        }

        /// <summary>
        /// One-shot: removes every image window from the taskbar and stops the timer.
        /// </summary>
        private void HideCurrentImageInTaskbar(object sender, EventArgs e)
        {
            App app = (Application.Current as App);
            app.newUploadedImage.ShowInTaskbar = false;
            app.tempUploadedImage.ShowInTaskbar = false;
            app.currentUploadedImage.ShowInTaskbar = false;
            app.hideImageInTaskbarTimer.Stop();
        }

        /// <summary>
        /// Switching Topmost off and on again places the overlay at the top of the topmost band,
        /// above image windows shown since. The toggle is done twice, and the timer stops after one
        /// tick.
        /// </summary>
        private void guaranteeDesktopUEisTopmost(object sender, EventArgs e)
        {
            App app = (Application.Current as App);

            app.m_desktopUe.Topmost = false;
            app.m_desktopUe.Topmost = true;

            app.m_desktopUe.Topmost = false;
            app.m_desktopUe.Topmost = true;

            app.guaranteeDesktopUEisTopmostTimer.Stop();
        }

        public void OpenURL(string url)
        {
            int httpIndex = url.IndexOf("http://", StringComparison.CurrentCultureIgnoreCase);
            int httpsIndex = url.IndexOf("https://", StringComparison.CurrentCultureIgnoreCase);
            int fileIndex = url.IndexOf("file:///", StringComparison.CurrentCultureIgnoreCase);
            bool analyzePass = (httpIndex == 0 || httpsIndex == 0);
            bool analyzePath = fileIndex == -1;
            if (url != "" && analyzePass && analyzePath)
            {
                App app = (Application.Current as App);
                Process process = new Process();
                app.CloseContentImage();

                try
                {
                    // UseShellExecute true hands the URL to the default registered handler rather
                    // than trying to run it as a program.
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.FileName = url;
                    process.Start();
                }
                catch (Win32Exception)
                {
                    FlatMessageBox message = new FlatMessageBox(null, "#B48186", "#B42C39", "Share URL Error", @"Unable to open " + url + ". Verify that you have a browser installed and registered.", FlatMessageBox.MessageType.WARNING);
                    message.ShowDialog();
                }
            }
        }

        private void ShowDWM_Disabled_Warning()
        {
            FlatMessageBox message = new FlatMessageBox(null, "#0C3458", "#016BA5", "Disabling 'Google Hangouts' compatibility", "Disabling 'Google Hangouts' compatibility for " +
                        "optimal recording performance.\nYou can enable it after recording in the 'Adjust' settings.", FlatMessageBox.MessageType.WARNING);
            message.ShowDialog();
        }

        #region CONTROL PANEL
       
        /// <summary>
        /// Runs on a thread-pool thread. It stops only when broadcasting and online; in every other
        /// case, including broadcasting while offline, it calls PrepareToBroadcast.
        /// </summary>
        public void ToggleBroadcastThread(object stateInfo)
        {
            App app = (Application.Current as App);

            if (app.m_nxLiveController.IsBroadcasting() == true && _networkAvailable)
            {
                app.m_nxLiveController.Stop(_networkAvailable);
            }
            else
            {
                // this will eventually call back to our callback on success
                app.m_nxLiveController.PrepareToBroadcast();
            }
        }

        #region CUSTOM LAYOUT SLOTS
        /// <summary>
        /// A slot counts as saved when Scale, Left or Top is non-negative. ClearCustomLayout writes
        /// -1 to all of them to mark the slot empty. A layout on a monitor left of the primary has
        /// a negative Left but still counts through its Scale. i must be a valid index into
        /// Layouts.
        /// </summary>
        public bool CustomLayoutEnabled(int i)
        {
            if (Launcher.Properties.Settings.Default.CustomLayouts == null)
                return false;

            return (Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Scale >= 0 ||
                Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Left >= 0) ||
                (Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Top >= 0);
        }

        /// <summary>
        /// Saves the overlay's position, scale and DPI into slot i and persists settings at once.
        /// CustomLayouts must already exist.
        /// </summary>
        public void SaveCustomLayout(int i)
        {
            Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Left = m_desktopUe.Left;
            Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Top = m_desktopUe.Top;
            Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Scale = m_desktopUe.UeScale;
            Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].DPI = m_desktopUe.dpi;
            Launcher.Properties.Settings.Default.Save();
        }

        public void ClearCustomLayout(int i)
        {
            Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Left = -1;
            Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Top = -1;
            Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Scale = -1;
            Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].DPI = -1;
            Launcher.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Scale is applied before position. An empty slot changes nothing, but the save-preset
        /// toggle is still unchecked.
        /// </summary>
        private void ApplyCustomLayout(int i)
        {
            if (CustomLayoutEnabled(i))
            {
                m_desktopUe.UeScale = Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Scale;
                m_desktopUe.Left = Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Left;
                m_desktopUe.Top = Launcher.Properties.Settings.Default.CustomLayouts.Layouts[i].Top;
            }
            m_newControlPanel.ToggleSavePresetBtnChecked = false;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="recordScreen"> </param>
        private void StartRecording(Winforms.Screen recordScreen)
        {
            // A null screen keeps the previously chosen RecordingManager.CurrentScreen.
            if(recordScreen != null)
            {
                Manager.RecordingManager.CurrentScreen = recordScreen;
            }

            SignalDesktopOverlayOpen();	// open desktop overlay

			// need to start recording UI AFTER the desktop overlay or we crash! (cannot access BitmapSourse from -non-Dispatcher- thread)
			m_newControlPanel.StartRecording();
        }


        /// <summary>
        /// When m_nxLiveController is null, it is created here and all eleven callbacks are
        /// subscribed; an existing controller is reused as it is. It then prepares a 1280 by 720
        /// recording at origin 0,0. The start/stop event and the camera's recording status report
        /// whether that succeeded.
        /// </summary>
        public bool StartStudioRecording()
        {
            App app = (Application.Current as App);

            if (app.m_nxLiveController == null)
            {
                app.m_nxLiveController = new NuvixaLive.NuvixaLiveController();
                app.m_nxLiveControllerLoaded = true;

                app.m_nxLiveController.SignalBroadcastStarted += new Action<string>(app.SignalBroadcastStarted);
                app.m_nxLiveController.SignalBroadcastEnded += new Action(app.SignalBroadcastEnded);
                app.m_nxLiveController.SignalBroadcastError += new Action<string>(app.SignalBroadcastError);
                app.m_nxLiveController.SignalUploadProgress += new Action<int>(app.SignalUploadProgress);
                app.m_nxLiveController.SignalUploadSuccess += new Action(app.SignalUploadSuccess);
                app.m_nxLiveController.SignalSaveSuccess += new Action(app.SignalSaveSuccess);

                app.m_nxLiveController.SignalUploadError += new Action<string>(app.SignalUploadError);
                app.m_nxLiveController.SignalDesktopOverlayOpen += new Action(app.SignalDesktopOverlayOpen);
                app.m_nxLiveController.SignalSubtilesHasValue += new Action<string>(app.SignalSubtitlesHasValue);
                app.m_nxLiveController.SignalUpdateRecordingTime += new Action<int>(app.SignalUpdateRecordingTimeHandler);
                app.m_nxLiveController.SignalNoDiskSpaceError += new Action<bool>(app.SignalNoDiskSpaceErrorHandler);
            }

            // False means nothing started, so listeners and the camera are told that recording is
            // off.
            if (!app.m_nxLiveController.PrepareToRecord(true, 0, 0, 1280, 720))
            {
                OnStartStopStudioRecordEvent(false);
                app.m_liveController.SetRecordingStatus(false);
                return false;
            }

            OnStartStopStudioRecordEvent(true);
            app.m_liveController.SetRecordingStatus(true);

            return true;
        }

        public void StopStudioRecording(bool isDelete = false)
        {
            if (recordingManager != null && recordingManager.IsStudioRecording)
            {
                recordingManager.StopImageRecord(isDelete);
            }
        }

        /// <summary>
        /// The delegate is copied before the null test, so a subscriber removed on another thread
        /// cannot null it between the test and the call. The two methods below use the same
        /// pattern.
        /// </summary>
        protected virtual void OnStartStopStudioRecordEvent(bool isStart)
        {
            EventHandler<bool> handler = StartStopStudioRecordEvent;
            if (handler != null)
            {
                handler(this, isStart);
            }
        }

        public virtual void OnEndRecordWithErrorEvent()
        {
            EventHandler handler = EndRecordWithErrorEvent;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        public virtual void OnStudioCameraHasChangedEvent()
        {
            EventHandler handler = StudioCameraHasChangedEvent;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        #region Image recording
        /// <summary>
        /// Round-trips the bitmap through PNG in memory. OnLoad caching reads the whole stream
        /// during EndInit, so the MemoryStream can be disposed on return, and Freeze makes the
        /// image usable from any thread.
        /// </summary>
        public static BitmapImage ToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

        #region RECORD-SCREEN-SELECTION
        /// <summary>
        /// start screen selection  window  --  only select screen to record, but not allow change ue screen
        /// </summary>
        private void StartRecordingScreenSelection()
        {
            // Modal monitor chooser. Only an explicit true result starts recording on the chosen
            // screen; cancelling or closing starts nothing.
            RecordingMonitorSelection selectScreenWin = new RecordingMonitorSelection();
            selectScreenWin.Activate();
            SetFocusUIElement(selectScreenWin, this.Dispatcher);

            bool? dialogResult = selectScreenWin.ShowDialog();
            if(dialogResult == true)
            {
                StartRecording(selectScreenWin.SelectMonitorControl.Screen);
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion

        #region DESKTOP RECORDING (BOUNDARIES)
        /// <summary>
        /// NoInlining keeps this call in its own method. OnExit calls it only when
        /// m_nxLiveControllerLoaded is set, since the controller may otherwise be null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void CleanupLiveController()
        {
            m_nxLiveController.Cleanup();
        }

        /// <summary>
        /// Order: studio listeners are told recording stopped, the jump list is cleared, the
        /// controller is cleaned up and the windows are closed, and only then are settings saved.
        /// The stored password is wiped unless Remember Password is on or a mode switch is pending,
        /// because showLogin signs in automatically after a mode switch.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if(recordingManager != null && recordingManager.IsStudioRecording)
            {
                OnStartStopStudioRecordEvent(false);
            }

            ClearJumpList();
            
			if (m_nxLiveControllerLoaded)
			{
				CleanupLiveController();
			}

			CloseAllWindows();

            if (!Launcher.Properties.Settings.Default.RememberPassword)
            {
				if (!Launcher.Properties.Settings.Default.IsModeSwitch)
					Launcher.Properties.Settings.Default.Password = "";
            }

            Launcher.Properties.Settings.Default.Save();

			Updater.ClearUpdater();

            // base.OnExit raises the Exit event, so the ExitTheApp handler added in StartApp runs
            // after this teardown.
            base.OnExit(e);
        }

        /// <summary>
        /// Off the UI thread it only queues itself and returns before the window exists. On the UI
        /// thread it creates the login window once, retrying on exceptions. If every attempt fails,
        /// an error dialog is shown and OK shuts the app down.
        /// </summary>
        private void CreateLoginPanel()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CreateLoginPanel();
                }));
                return;
            }

            if (m_loginScreen == null)
            {
                bool createLoginFormSuccess = false;
                // The post-decrement test gives exactly three attempts: the checks see 3, 2 and 1
                // as positive, then 0 stops the loop.
                int retryCounter = 3;

                while (retryCounter-- > 0 && !createLoginFormSuccess)
                {
                    try
                    {
                        m_loginScreen = new Login();
                        createLoginFormSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        if (m_logger != null)
                        {
                            m_logger.Log(Severity.Critical, string.Format("CreateLoginPanel: Exception in creating Login object, with detail {0}", ex.Message));
                        }
                    }
                }

                if (m_loginScreen == null)
                {
                    if (m_logger != null)
                    {
                        m_logger.Log(Severity.Critical, "CreateLoginPanel: Cannot create Login object");
                    }

                    CommonErrorMessageBox showMsg = new CommonErrorMessageBox(Launcher.LocalText.Lang.MsgUnableCreateLoginForm, Launcher.LocalText.Lang.MsgUnableCreateLoginFormDetail, true);
                    showMsg.yesBtn.Text = Lang.OKTest;
                    bool? dialogResult = showMsg.ShowDialog();

                    if (dialogResult == true)
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                }
            }
        }

        /// <summary>
        /// 96 DPI is the 100% Windows scale.
        /// </summary>
        static public double STANDARD_DPI_100 = 96;
        /// <summary>
        /// Set from the control panel's screen whenever the record button is pressed.
        /// </summary>
        static public Winforms.Screen RecordScreen = null;

        #endregion

    #region SELF PAYMENT
        /// <summary>
        /// Ensures the login window exists and closes the splash. It signs in automatically when
        /// the password is remembered, a mode switch is pending, or a stream command carried a
        /// token. A failed sign-in, or no automatic sign-in, shows the login window unless started
        /// with /auto. Finally the image windows are collapsed.
        /// </summary>
        void showLogin()
		{
			CreateLoginPanel();

			CloseAnimatedSplash();
			
			// && binds tighter than ||, so the token test applies only to the stream-command case.
			if (Launcher.Properties.Settings.Default.RememberPassword || Launcher.Properties.Settings.Default.IsModeSwitch || m_validCommand && m_token != null)
			{
				try
				{
					// The mode-switch flag is cleared and saved before SignIn, so it takes effect
					// once even if SignIn throws.
					Launcher.Properties.Settings.Default.IsModeSwitch = false;
					Launcher.Properties.Settings.Default.Save();

					m_loginScreen.SignIn();
				}
				catch (Exception)
				{
					// An /auto start keeps the login window hidden even after a failed sign-in.
					if (!m_autoStarted)
					{
						m_loginScreen.WindowState = WindowState.Normal;
						m_loginScreen.Show();
						SetFocusUIElement(m_loginScreen.LoginCtrl, m_loginScreen.Dispatcher);
						m_loginScreen.Activate();
					}
				}
			}
			else
			{
				if (!m_autoStarted)
				{
					m_loginScreen.WindowState = WindowState.Normal;
					m_loginScreen.Show();
					SetFocusUIElement(m_loginScreen.LoginCtrl, m_loginScreen.Dispatcher);
					m_loginScreen.Activate();
				}
			}

			MakeUnexpectedWindowsCollapsed();
		}

        /// <summary>
        /// Skips the welcome screen when a remembered launcher mode, matched case-insensitively as
        /// studio or pro, or the saved active mode during a restart, names a mode; that mode starts
        /// instead. Otherwise any existing welcome screen is closed and a new one is created with
        /// up to three tries. If all tries fail, an error is shown and OK shuts down.
        /// </summary>
        public void CreateAndShowWelcomeScreen()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => CreateAndShowWelcomeScreen()));
                return;
            }

            if (Launcher.Properties.Settings.Default.RememberLauncherMode && Launcher.Properties.Settings.Default.ChoosenLauncherMode != null)
            {
                if (Launcher.Properties.Settings.Default.ChoosenLauncherMode.ToLower() == "studio")
                {
                    Global.StartStudioMode();
                    return;
                }
                if (Launcher.Properties.Settings.Default.ChoosenLauncherMode.ToLower() == "pro")
                {
                    Global.StartProductionMode();
                    return;
                }
            }

            // Reached only when no remembered mode matched; the restart path uses the ActiveMode
            // names, not the launcher mode names.
            if (Launcher.Properties.Settings.Default.IsRestarting)
            {
                if (Launcher.Properties.Settings.Default.ActiveMode == "StudioMode")
                {
                    Global.StartStudioMode();
                    return;
                }
                if (Launcher.Properties.Settings.Default.ActiveMode == "ProMode")
                {
                    Global.StartProductionMode();
                    return;
                }
            }

            if (m_welcomeScreen != null)
            {
                m_welcomeScreen.IsShutdown = false;
                m_welcomeScreen.Close();
                m_welcomeScreen = null;
            }

            bool createWelcomeScreenSuccess = false;
            int retryCounter = 3;

            while (retryCounter-- > 0 && !createWelcomeScreenSuccess)
            {
                try
                {
                    m_welcomeScreen = new Studio.Views.WelcomeScreen();
                    createWelcomeScreenSuccess = true;
                }
                catch (Exception ex)
                {
                    if (m_logger != null)
                    {
                        m_logger.Log(Severity.Critical, string.Format("CreateAndShowWelcomeScreen: Exception in creating Welcom screen, with detail {0}", ex.Message));
                    }
                }
            }

            if (m_welcomeScreen == null)
            {
                if (m_logger != null)
                {
                    m_logger.Log(Severity.Critical, "CreateAndShowWelcomeScreen: Cannot create Welcome screen");
                }

                CommonErrorMessageBox showMsg = new CommonErrorMessageBox(Launcher.LocalText.Lang.MsgUnableCreateLoginForm, Launcher.LocalText.Lang.MsgUnableCreateLoginFormDetail, true);
                showMsg.yesBtn.Text = Lang.OKTest;
                bool? dialogResult = showMsg.ShowDialog();

                if (dialogResult == true)
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }
            else
            {
                m_welcomeScreen.WindowState = WindowState.Normal;
                m_welcomeScreen.Show();
                SetFocusUIElement(m_welcomeScreen, m_welcomeScreen.Dispatcher);
                m_welcomeScreen.Activate();
            }
        }

        /// <summary>
        /// XAML startup entry. Any argument containing "close" or "uninstall" asks the running copy
        /// to close and exits this process. Otherwise animations are capped at 20 frames per
        /// second, administrator membership is checked, and AppInit runs.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            foreach (string arg in args)
            {
                if (arg.Contains("close"))
                {
                    CloseActiveProcesses();
                    Environment.Exit(0);
                    return;
                }
                if (arg.Contains("uninstall"))
                {
                    CloseActiveProcesses();
                    Environment.Exit(0);
                    return;
                }
            }

            // Changes the default DesiredFrameRate of every Timeline to 20, which limits animation
            // redraw for the whole app unless an animation sets its own rate.
            System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(System.Windows.Media.Animation.Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });

            try
            {
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (identity != null)
                {
                    System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);
                    List<System.Security.Claims.Claim> claims = new List<System.Security.Claims.Claim>(principal.UserClaims);
                    // Any claim whose value contains the local Administrators group SID marks the
                    // user as an administrator.
                    System.Security.Claims.Claim adminClaim = claims.Find(claim => claim.Value.Contains("S-1-5-32-544"));
                    if (adminClaim != null)
                    {
                        m_isAdminRight = true;
                    }
                }
            }
            catch
            {
                // Any failure reading the identity counts as no admin rights, which blocks
                // policy-2 updates.
                m_isAdminRight = false;
            }

            AppInit();
        }

        /// <summary>
        /// Nothing is shown once exit has begun. Errors while creating the splash are ignored, and
        /// startup continues without it.
        /// </summary>
        private void CreateAndShowAnimatedSplashScreen()
        {
            if (exitApp) return;

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CreateAndShowAnimatedSplashScreen();
                }));
                return;
            }

            try
            {
                m_animatedSplash = new AnimatedSplash();
                m_animatedSplash.Activate();
                m_animatedSplash.ShowInTaskbar = false;
                m_animatedSplash.Show();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing when no splash exists, so the many callers need no check of their own.
        /// </summary>
        public void CloseAnimatedSplash()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CloseAnimatedSplash();
                }));
                return;
            }

            if (m_animatedSplash != null)
            {
                m_animatedSplash.Close();
                m_animatedSplash = null;
            }
        }

        /// <summary>
        /// StartApp runs first and may exit the process (for example on /close); then the splash is
        /// shown, then the login logic runs.
        /// </summary>
        private void AppInit()
        {
            StartApp();
            CreateAndShowAnimatedSplashScreen();
            showLogin();
        }

        #region Licensing
        public QLM.LicenseValidator GetLicenseValidator()
        {
            return lv;
        }

        private bool isOfflineActivationInit = false;
        /// <summary>
        /// Runs its setup only once: the flag is set only after the validator has been built from
        /// the settings file next to the running assembly. Any exception is logged, shown in a
        /// dialog, and shuts the app down with exit code 1.
        /// </summary>
        private void OfflineActivationInit()
        {
            if (isOfflineActivationInit)
                return;

            try
            {
                System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                String s = Path.GetDirectoryName(a.Location);
                settingsFile = Path.Combine(s, "MilerelPresenter_3.0.lw.xml");
                wizardExe = Path.Combine(s, "QlmLicenseWizard.exe");
                lv = new QLM.LicenseValidator(settingsFile);

                //provide metadata
                lv.CustomData1 = "C#";
                lv.CustomData2 = "Desktop";
                lv.CustomData3 = "ZalnoLia";

                licenseBinding = new QlmLicenseLib.ELicenseBinding();

                isOfflineActivationInit = true;
            }
            catch (Exception ex)
            {
                if (m_logger != null)
                {
                    m_logger.Log(Severity.Critical, string.Format("OfflineActivationInit: exception with detail {0}", ex.Message));
                }

                ShowUnexpectedMessageBox();

                Shutdown(1); // Application startup error
            }
        }

        private void ShowUnexpectedMessageBox()
        {
            CommonErrorMessageBox showMsg = new CommonErrorMessageBox(Launcher.LocalText.Lang.UnexpectedError, Launcher.LocalText.Lang.UnexpectedErrorMsg, true);
            showMsg.yesBtn.Text = Lang.OKTest;
            showMsg.ShowDialog();
        }

        /// <summary>
        /// Checks the license at startup. On failure it hides the splash, may switch the UI
        /// language, and shows the activation dialog. A false dialog result calls Shutdown. The
        /// check then repeats, and a second failure calls Shutdown(1). Any exception shows the
        /// unexpected-error box and shuts down with code 1.
        /// </summary>
        private void OfflineActivationIntegration()
        {
            try
            {
                bool isTrialHasExpired = false;
                String errorMsg = String.Empty;
                // The ref parameters receive the trial-expired flag and the error message, and the
                // second check reuses them.
                if (!lv.ValidateLicenseAtStartup(licenseBinding, ref isTrialHasExpired, ref errorMsg))
                {
                    this.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        m_animatedSplash.Hide();
                    }));

                    System.Threading.Thread.Sleep(600);

			    	if (m_logger != null)
			    	{
			    		m_logger.Log(Severity.Information, string.Format("OfflineActivationIntegration: open Offline activation form to help user activate. ErrorMsg: {0}", errorMsg));
			    	}

                    // detect system language
                    String current_ui_culture = Launcher.Properties.Settings.Default.Language;
                    // An empty or English setting (any value containing "en", such as "en-us")
                    // becomes Korean or Japanese when the installed OS UI language is one of
                    // those. Other languages keep the saved setting.
                    if (String.IsNullOrEmpty(current_ui_culture) || current_ui_culture.Contains("en"))
                    {
                        var uiCulture = System.Globalization.CultureInfo.InstalledUICulture;
                        string lang = uiCulture.TwoLetterISOLanguageName;
                        if (lang.Contains("ko"))
                        {
                            UpdateLanguage("ko-kr");
                        }
                        else if (lang.Contains("ja"))
                        {
                            UpdateLanguage("ja-jp");
                        }
                    }
                    LicenseActivation la = new LicenseActivation(ref lv); // offline-activation from QLM-SDK
                    Nullable<bool> OA_result = la.ShowDialog();
                    if (OA_result == false)
                    {
			    		if (m_logger != null)
			    		{
			    			m_logger.Log(Severity.Critical, string.Format("OfflineActivationIntegration: la.ShowDialog() return false. ErrorMsg: {0}", errorMsg));
			    		}

                        // fail go next time, not show onboarding
                        Shutdown(); // Exit Application Normally
                    }
					
                    if (!lv.ValidateLicenseAtStartup(licenseBinding, ref isTrialHasExpired, ref errorMsg))
                    {
			    		if (m_logger != null)
			    		{
			    			m_logger.Log(Severity.Error, string.Format("OfflineActivationIntegration: lv.ValidateLicenseAtStartup return false. ErrorMsg: {0}", errorMsg));
			    		}

                        Shutdown(1); // Application startup error
                    }

			    	if (m_logger != null)
			    	{
			    		string osdLeftDays = lv.IsEvaluation ? lv.EvaluationRemainingDays.ToString() : "∞";
			    		m_logger.Log(Severity.Information, string.Format("OfflineActivationIntegration: [First] Product is activated with remaining-days {0}", osdLeftDays));
			    	}
                }
			    else
			    {
			    	if (m_logger != null)
			    	{
			    		string osdLeftDays = lv.IsEvaluation ? lv.EvaluationRemainingDays.ToString() : "∞";
			    		m_logger.Log(Severity.Information, string.Format("OfflineActivationIntegration: Product is activated with remaining-days {0}", osdLeftDays));
			    	}
			    }
            }
            catch (Exception ex)
            {
                if (m_logger != null)
                {
                    m_logger.Log(Severity.Critical, string.Format("OfflineActivationIntegration: exception with detail {0}", ex.Message));
                }

                ShowUnexpectedMessageBox();

                Shutdown(1); // Application startup error
            }
        }

        /// <summary>
        /// Reruns the license check on each tick, then stops and starts the timer, which restarts
        /// its full interval.
        /// </summary>
        void CheckLicenseTimeTrigger(object sender, EventArgs e)
        {
            App app = (Application.Current as App);

            OfflineActivationIntegration();

            oaCheckLicenseTimer.Stop();
            oaCheckLicenseTimer.Start();
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns true with probability 1 in 5, because Next(5) yields 0 to 4 and only 1
        /// qualifies, and only after more than five minutes since SetStartTime. If SetStartTime
        /// never ran, the start is DateTime.MinValue and the time condition always passes.
        /// </summary>
        private bool AskForFeedback()
        {
            bool dice = new Random().Next(5) == 1;
            bool ranLongEnough = DateTime.Now.Subtract(m_startTime).TotalMinutes > 5;
            return (ranLongEnough && dice);
        }

        /// <summary>
        /// Does nothing to the session while the app is busy, unless forced. Otherwise it deletes a
        /// cached token file, stops workers and the camera, clears and saves every stored
        /// credential, and prepares the login window. It also closes dialogs, annotation,
        /// onboarding and any recording, tears down the session windows, stops the heartbeat and
        /// reports the logout. Collapsing the image windows and the upgrade restart happen even
        /// when busy.
        /// </summary>
        private void Logout(bool forceEvenAppsBusy = false)
        {
            
            if (forceEvenAppsBusy || !IsAppBusy())
            {
                #region [FOR Google TOKEN]
                String pp_data_folder_path = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + @"Milerel,_Inc";
                if (File.Exists(pp_data_folder_path + @"\PersonifyLive.json\Google.Apis.Auth.OAuth2.Responses.TokenResponse-user"))
                {
                    try
                    {
                        File.Delete(pp_data_folder_path + @"\PersonifyLive.json\Google.Apis.Auth.OAuth2.Responses.TokenResponse-user");
                    }
                    catch { }
                }
                #endregion

                if (m_previewPanel != null)
                {
                    m_previewPanel.ForceQuitBgrWorkers();
                }

                // Raised first, so frame callbacks arriving during teardown return early instead
                // of touching windows that are closing.
                StopCam = true;
                m_loggingOut = true;

                Studio.ViewModels.SettingsViewModels.AudioVideoViewModel.DisposeInstance();
                Studio.Common.WebDAVClient.WebdavLib.Instance.DisposeResources();

                Launcher.Properties.Settings.Default.AppPassword = String.Empty;
                Launcher.Properties.Settings.Default.Drive_RefreshToken = String.Empty;

                // According to 2021-03-24 SPECT document  -- reset user's loginitems in Settings
                Launcher.Properties.Settings.Default.UserName = string.Empty;
                Launcher.Properties.Settings.Default.Password = string.Empty;

                Launcher.Properties.Settings.Default.GoogleLogin = false;
                Launcher.Properties.Settings.Default.GoogleUsername = string.Empty;
                Launcher.Properties.Settings.Default.GoogleOAuthRefreshToken = string.Empty;

                Launcher.Properties.Settings.Default.IsAzureLogin = false;
                Launcher.Properties.Settings.Default.AzureEmail = String.Empty;
                Launcher.Properties.Settings.Default.AzureUserName = String.Empty;
                Launcher.Properties.Settings.Default.AzureAccrssToken = string.Empty;
                Launcher.Properties.Settings.Default.AzureFamilyName = string.Empty;
                Launcher.Properties.Settings.Default.AzureGivenName = string.Empty;
                Launcher.Properties.Settings.Default.AzureAuthToken = null;

                // We're going directly to Login so force save this data.
                Launcher.Properties.Settings.Default.Save();
                Studio.Common.Global.DriveSubscriptionExpired = false;
                Studio.Common.Global.HasEnableDriveFeatureBefore = false;

                // Under OnLastWindowClose, the login window is created before the other windows
                // close, so one window always remains.
                CreateLoginPanel();
                m_loginScreen.InitialState();

                CloseCameraError();
				CloseCameraErrorWizardMsgError();
				CloseCameraInitializationError();
				CloseAnnoSendReport();
                CloseSubtitles();
                DeactivateAnnotationFeature();
				CloseOnBoardingPanel();

				StopFFmpegRecording();

                if (m_welcomeScreen != null)
                {
                    m_welcomeScreen.IsShutdown = false;
                    m_welcomeScreen.Close();
                    m_welcomeScreen = null;
                }

                if (m_previewPanel != null)
                {
                    m_previewPanel.Close();
                    m_previewPanel = null;
                }
                if (m_desktopUe != null)
                {
                    // Frame events are detached before hiding, so no further frames reach the
                    // overlay.
                    RemoveUEEvents();
                    m_desktopUe.Hide();
                }
                if (m_newControlPanel != null)
                {
					if (m_newControlPanel._shortcutListWindow?.IsVisible == true)
					{
						m_newControlPanel._shortcutListWindow.Close();
					}

                    m_newControlPanel.StopCamera(true);
                    m_newControlPanel.Hide();
                }
                if (m_cloud != null)
                {
                    RemoveHearbeatTimer();

                    // The logout event is posted before the service session is ended.
                    m_cloud.PostEvent("logout", GetUuid());
                    m_cloud.Logout();
                }
                if (!IsUpgradeCase) { 
                    m_loginScreen.WindowState = WindowState.Normal;
                    m_loginScreen.Show(); // fix for perpetual return after exit
                    SetFocusUIElement(m_loginScreen.LoginCtrl, m_loginScreen.Dispatcher);
                    m_loginScreen.Activate();
                }

                // Cancellation is only requested; a running worker finishes in the background.
                annoSendWorker.CancelAsync();
                annoDeleteScreenshotWorker.CancelAsync();
            }
			MakeUnexpectedWindowsCollapsed();

			if (IsUpgradeCase)
            {
                RestartApp();
            }
        }

        /// <summary>
        /// Answers whether exit or logout must wait, asking the user where work can be abandoned.
        /// Exit in progress is never busy, and studio recording is always busy. An open prompt and
        /// screen recording are busy. Streaming, uploading and saving ask for confirmation; if
        /// confirmed, that work is stopped and checking continues. Unsaved annotations ask too,
        /// unless suppressed. Returns false only when every check passes or is confirmed.
        /// </summary>
        public bool IsAppBusy()
        {
            if (ExitApp)
            {
                return false;
            }

            if (recordingManager != null && recordingManager.IsStudioRecording)
            {
                Global.LogInfo("Show msg -> IsAppBusy");
                // The message is owned by the center panel when it is visible; otherwise it goes
                // to the window found by the Studio title.
                System.Windows.Window target = (Studio.Views.HomePage.CenterPanelWindow.Instance.IsVisible) ? Studio.Views.HomePage.CenterPanelWindow.Instance : Studio.Common.Global.GetWindow("Milerel Presenter Studio");
                Manager.RecordingManager.ShowRecordingMsg(target);
                return true;
            }

            if(isDialogShowing)
                return true;

            App app = (App)Application.Current;

            if (m_newControlPanel != null && m_newControlPanel.IsRecording())
            {
                // isDialogShowing brackets the prompt, so a close request that arrives while it is
                // open answers busy instead of stacking dialogs.
                isDialogShowing = true;
                CommonErrorMessageBox showMsg = new CommonErrorMessageBox(Launcher.LocalText.Lang.Recording_in_progress, Launcher.LocalText.Lang.Recording_in_progress_msg2);
                showMsg.ShowDialog();
                isDialogShowing = false;
                return true;
            }

            if (m_newControlPanel != null && m_newControlPanel.IsStreaming())
            {
                FlatMessageBox message = new FlatMessageBox(m_newControlPanel, "#B48186", "#B42C39", "Stop Streaming Confirmation", "Are you sure you would like to stop streaming?", FlatMessageBox.MessageType.CONFIRMATION);
                bool? result = message.ShowDialog();

                // Confirming stops the streaming UI and, if still broadcasting, the controller;
                // checking then moves on to uploads.
                if (result.GetValueOrDefault() == true)
                {
                    m_newControlPanel.StopRecordStreamUI();
                    if (m_nxLiveController.IsBroadcasting())
                    {
                        m_nxLiveController.Stop(_networkAvailable);
                    }
                }
                else
                {
                    return true;
                }
            }

            if (m_previewPanel != null && m_previewPanel.IsUploading())
            {
                FlatMessageBox message = new FlatMessageBox(m_newControlPanel, "#B48186", "#B42C39", "Stop Uploading Confirmation", "Are you sure you would like to stop uploading?", FlatMessageBox.MessageType.CONFIRMATION);
                bool? result = message.ShowDialog();
                
                if (result.GetValueOrDefault() == true)
                {
                    // The cancel runs on the preview's CancelWorker with argument false, and the
                    // upload worker gets a cancellation request. Returning false lets the caller
                    // proceed while cancellation is still under way.
                    m_previewPanel.CancelWorker.RunWorkerAsync(false);
                    m_previewPanel.uploadWorker.CancelAsync();
                }
                else
                {
                    return true;
                }
            }

            if (m_previewPanel != null && m_previewPanel.IsSaving())
            {
                isDialogShowing = true;
                CommonErrorMessageBox message = new CommonErrorMessageBox(Launcher.LocalText.Lang.StopSavingConfirmation, Launcher.LocalText.Lang.MsgStopSaving, false)
                {
                    Title = Launcher.LocalText.Lang.StopSavingConfirmation
                };
                bool? result = message.ShowDialog();

                if (result.GetValueOrDefault() == true)
                {
                    // Same cancellation as for uploads, but sent to the save worker.
                    m_previewPanel.CancelWorker.RunWorkerAsync(false);
                    m_previewPanel.saveWorker.CancelAsync();
                    isDialogShowing = false;
                }
                else
                {
                    isDialogShowing = false;
                    return true;
                }
            }

			if (m_newControlPanel != null && app.m_annoTools != null
                && app.m_annoTools.ViewModel.IsClearAllButtonEnabled 
                && !Launcher.Properties.Settings.Default.DontShowQuitAnnoAlert)
			{
                isDialogShowing = true;
                LeaveWorkingFunction message = new LeaveWorkingFunction(Lang.LeaveAnnoWokingFunctionTitle, Lang.LeaveAnnoWorkingFunctionMsg, false);
				bool? result = message.ShowDialog();

				// Settings are saved on either answer, but only a true result lets the check pass.
				if (result.GetValueOrDefault() == true)
				{
					Launcher.Properties.Settings.Default.Save();
                    isDialogShowing = false;
				}
				else
				{
					Launcher.Properties.Settings.Default.Save();
                    isDialogShowing = false;
					return true;
				}
			}

            return false;
        }

        /// <summary>
        /// Shows each window that exists again. Show on a closed window throws
        /// InvalidOperationException; that is ignored so the remaining windows still appear. The
        /// three image windows are shown only together with the control panel.
        /// </summary>
        public void ShowAllWindows()
        {
            if (m_previewPanel != null)
            {
                try
                {
                    m_previewPanel.Show();
                    m_previewPanel.Activate();
                }
                catch (InvalidOperationException) 
                {

                }
            }

            if (m_newFeatures != null)
            {
                try
                {
                    m_newFeatures.Show();
                }
                catch (InvalidOperationException)
                {

                }
            }

            if (m_newControlPanel != null)
            {
                try
                {
                    App app = (App)Application.Current;

                    app.currentUploadedImage.Show();
                    app.tempUploadedImage.Show();
                    app.newUploadedImage.Show();

                    m_newControlPanel.Show();
                }
                catch (InvalidOperationException)
                {

                }
            }

            if (m_expirationWarning != null)
            {
                try
                {
                    m_expirationWarning.Show();
                }
                catch (InvalidOperationException)
                {

                }
            }
        }

        /// <summary>
        /// Returns true and does nothing while IsAppBusy says so; otherwise it tears everything
        /// down and returns false. Flags are set first so frame handlers stop, then every process
        /// named ffmpeg is killed. Camera, annotation, preview, overlay and panel windows close,
        /// client_exit is reported, and the update thread is aborted. Workers are cancelled, and
        /// the login screen closes when CloseAppWhenCloseCtrlPanel is set.
        /// </summary>
        private bool CloseAllWindows()
        {
            if (IsAppBusy())
            {
                // returning true means we are busy and cannot close the app.
                return true;
            }

            if (m_previewPanel != null)
            {
                m_previewPanel.ForceQuitBgrWorkers();
            }

            // Both flags are raised before teardown, so frame handlers and dialogs see exit in
            // progress.
            StopCam = exitApp = true;

            // kill ffmpeg proceses so the app can close fully, including those cancelled
            Process[] processes = Process.GetProcessesByName("ffmpeg");

            foreach(Process p in processes)
            {
                try
                {
                    p.Kill();
                    // Without a timeout, WaitForExit blocks until each killed process has ended.
                    p.WaitForExit();
                    p.Dispose();
                }
                catch
                {

                }
            }

            CloseCameraError();
			CloseCameraErrorWizardMsgError();
			CloseCameraInitializationError();
			CloseAnimatedSplash();

            if (m_liveController != null)
            {
                // The effect is cleared and the camera stopped before Reset. Nulling the field
                // makes later frame callbacks fail their m_liveController check.
                m_liveController.SetEffect(null);
                CameraManager.StopCamera(m_liveController);
                m_liveController.Reset();
                m_liveController = null;
            }

            CloseAnnoSendReport();

            DeactivateAnnotationFeature();

			CloseOnBoardingPanel();

            if (m_previewPanel != null)
            {
                m_previewPanel.Close();
                m_previewPanel = null;
            }

            if (m_newFeatures != null)
            {
                m_newFeatures.Close();
                m_newFeatures = null;
            }

            if (m_desktopUe != null)
            {
                RemoveUEEvents();
                m_desktopUe.Hide();
                m_desktopUe.Close();
                m_desktopUe = null;
            }
            if (m_cloud != null)
            {
                RemoveHearbeatTimer();

                m_cloud.PostEvent("client_exit", GetUuid());
            }
            if (m_newControlPanel != null)
            {
                m_newControlPanel.CleanUpEffects();
                if (m_newControlPanel._shortcutListWindow?.IsVisible == true)
                {
                    m_newControlPanel._shortcutListWindow.Close();
                }

                if (!m_newControlPanel._closing || (m_newControlPanel != null))
                {
                    m_newControlPanel.Close();
                    m_newControlPanel = null;
                }
            }

            if (m_checkUpdateThread != null && m_checkUpdateThread.IsAlive)
            {
                // Abort raises ThreadAbortException inside the update thread.
                m_checkUpdateThread.Abort();
                m_checkUpdateThread = null;
            }

            CloseSubtitles();

            if (annoSendWorker != null)
            {
                annoSendWorker.CancelAsync();
            }

            if (annoDeleteScreenshotWorker != null)
            {
                annoDeleteScreenshotWorker.CancelAsync();
            }

			if (CloseAppWhenCloseCtrlPanel)
			{
                CloseLoginScreen();
            }

            Studio.ViewModels.SettingsViewModels.AudioVideoViewModel.DisposeInstance();
            return false;
        }


        public void CloseLoginScreen()
        {
            if (m_loginScreen != null)
            {
                m_loginScreen.Close();
                m_loginScreen = null;
            }
        }

		/// <summary>
		/// Each camera dialog keeps its open instance in a field. The Close methods marshal to the
		/// dispatcher, close the dialog and null the field, so frame callbacks can call them
		/// repeatedly.
		/// </summary>
		CameraErrorWizardMsg mCameraErrorWizardMsgInstance = null;
		public void CloseCameraErrorWizardMsgError()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
					CloseCameraErrorWizardMsgError()));
				return;
			}
			if (mCameraErrorWizardMsgInstance != null)
			{
				mCameraErrorWizardMsgInstance.Close();
				mCameraErrorWizardMsgInstance = null;
			}
		}
		/// <summary>
		/// Replaces any camera error or wizard dialog with a new modal wizard. ShowDialog blocks
		/// the UI-thread caller, and the field lets frame handlers close the dialog when a frame
		/// arrives.
		/// </summary>
		public void ShowCameraErrorWizardMsgError(string cameraName, int cameraErrorCode, bool closeDialogWhenCameraConnected)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
					ShowCameraErrorWizardMsgError(cameraName, cameraErrorCode, closeDialogWhenCameraConnected)));
				return;
			}

			CloseCameraError();
			CloseCameraErrorWizardMsgError();

			mCameraErrorWizardMsgInstance = new CameraErrorWizardMsg();
			mCameraErrorWizardMsgInstance.CameraName = cameraName;
			mCameraErrorWizardMsgInstance.CameraErrorCode = cameraErrorCode;
			mCameraErrorWizardMsgInstance.CloseDialogWhenCameraConnected = closeDialogWhenCameraConnected;
			mCameraErrorWizardMsgInstance.Topmost = true;
			mCameraErrorWizardMsgInstance.ShowDialog();
		}

        CameraErrorInitializeMsg mCameraInitializationInstance = null;
		public void CloseCameraInitializationError()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
					CloseCameraInitializationError()));
				return;
			}
			if (mCameraInitializationInstance != null)
			{
				mCameraInitializationInstance.Close();
				mCameraInitializationInstance = null;
			}
		}
        Nullable<bool> mCameraErrorInitializeMsgReturn = null;
		/// <summary>
		/// Off the UI thread it queues itself and immediately returns false, the value set on
		/// entry, so only UI-thread callers get the real result. On the UI thread it closes the
		/// camera error dialog and shows this one modally. If displaying it throws, the error is
		/// logged and false is returned.
		/// </summary>
		public Nullable<bool> ShowCameraInitializationError()
		{
			mCameraErrorInitializeMsgReturn = false;
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
					ShowCameraInitializationError()));
				return mCameraErrorInitializeMsgReturn;
			}

			CloseCameraError();

            mCameraInitializationInstance = null;
			mCameraInitializationInstance = new CameraErrorInitializeMsg();
            try
            {
				mCameraInitializationInstance.Topmost = true;
                mCameraErrorInitializeMsgReturn = mCameraInitializationInstance.ShowDialog();
			}
            catch(Exception e)
            {
                if (m_logger != null)
                {
                    m_logger.Log(Severity.Error, string.Format("Exception in ShowCameraInitializationError with detail: {0}",e.StackTrace));
                }
			}
			return mCameraErrorInitializeMsgReturn;
		}

		CameraErrorMsg mCameraErrorInstance = null;
		public void CloseCameraError()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
					CloseCameraError()));
				return;
			}
			if (mCameraErrorInstance != null)
			{
				mCameraErrorInstance.Close();
				mCameraErrorInstance = null;
			}
		}

		RestartAppRequester mRestartAppRequesterInstance = null;
        Nullable<bool> mShowRestartAppRequesterReturn = null;
		/// <summary>
		/// Creates the dialog on first use with the given owner; later calls keep that owner. Each
		/// call updates the text, and the 350 ms delay timer starts only if it is not already
		/// running. Repeated calls within the delay therefore show one dialog with the latest text.
		/// </summary>
		public void ShowCameraError(Window owner, string err)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
					ShowCameraError(owner, err)));
				return;
			}
			if (mCameraErrorInstance == null)
			{
				mCameraErrorInstance = new CameraErrorMsg(owner);
			}
			mCameraErrorInstance.SetErrorContent(err);

			if (!latencyShowCameraError.IsEnabled)
				latencyShowCameraError.Start();
		}
		public void CloseRestartAppRequester()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
					CloseRestartAppRequester()));
				return;
			}
			if (mRestartAppRequesterInstance != null)
			{
				mRestartAppRequesterInstance.Close();
				mRestartAppRequesterInstance = null;
			}
		}
		/// <summary>
		/// Runs on the caller's thread without marshalling. The modal result is stored in the field
		/// and returned.
		/// </summary>
		public Nullable<bool> ShowRestartAppRequester()
		{
            if (mRestartAppRequesterInstance == null)
            {
                mRestartAppRequesterInstance = new RestartAppRequester();
            }
            mRestartAppRequesterInstance.Topmost = true;
            return mShowRestartAppRequesterReturn = mRestartAppRequesterInstance.ShowDialog();
		}

        /// <summary>
        /// 
        /// </summary>
        public void CloseOnBoardingPanel()
        {
			// Does nothing when no onboarding panel is open.
			if (m_onboardingPanel != null)
			{
				m_onboardingPanel.Close();
				m_onboardingPanel = null;
			}
        }

        /// <summary>
        /// The canvas cursor is reset before the tools close, then the screen-change handler is
        /// removed. A new delegate instance unsubscribes it because delegates compare by target and
        /// method.
        /// </summary>
        public void CloseAnnoTools()
        {
            if (m_annoTools != null)
            {
                ChangeCursorForAnnoCanvas(null);

                m_annoTools.Close();
                m_annoTools.AnnotationWorkingScreenChanged -= new AnnotationTools.AnnotationWorkingScreenChangedHandler(OnAnnotationWorkingScreenChanged);
                m_annoTools = null;
            }
        }

        public void CloseAnnoCanvas()
        {
            if (m_annoCanvas != null)
            {
                m_annoCanvas.Close();
                m_annoCanvas = null;
            }
        }

        /// <summary>
        /// Sizes the reused or new canvas to a screen in WPF units using the current DPI matrix. At
        /// 150% or more, the primary uses the system's primary-screen size at 0,0, and any other
        /// target becomes the first non-primary screen found. Below 150%, the chosen screen's pixel
        /// bounds are divided by M11, so 1920 by 1080 at 1.25 becomes 1536 by 864.
        /// </summary>
        private void CreateAndShowAnnoCanvas(Winforms.Screen currentScreen)
        {
            if (m_annoCanvas == null)
            {
                m_annoCanvas = new AnnoCanvas();
            }

            if (currentScreen.Primary && _currentMatrix.M11 >= 1.5)
            {
                m_annoCanvas.Left = 0;
                m_annoCanvas.Top = 0;
                m_annoCanvas.Width =  m_annoCanvas.AnnotationCanvas.Width = SystemParameters.PrimaryScreenWidth;
                m_annoCanvas.Height = m_annoCanvas.AnnotationCanvas.Height = SystemParameters.PrimaryScreenHeight;
            }
            else 
            {
                if(_currentMatrix.M11 >= 1.5)
                {
                    foreach (var screen_ in Winforms.Screen.AllScreens)
                    {
                        if (!screen_.Primary)
                        {
                            m_annoCanvas.Left = screen_.Bounds.Left / _currentMatrix.M11;
                            m_annoCanvas.Top = screen_.Bounds.Top / _currentMatrix.M11;
                            m_annoCanvas.Width = m_annoCanvas.AnnotationCanvas.Width = screen_.Bounds.Width / _currentMatrix.M11;
                            m_annoCanvas.Height = m_annoCanvas.AnnotationCanvas.Height = screen_.Bounds.Height / _currentMatrix.M11;
                            break;
                        }
                    }
                }
                else
                {
                    Rectangle rect = currentScreen.Bounds;
                    m_annoCanvas.Left = rect.Left / _currentMatrix.M11;
                    m_annoCanvas.Top = rect.Top / _currentMatrix.M11;
                    m_annoCanvas.Width = m_annoCanvas.AnnotationCanvas.Width = rect.Width / _currentMatrix.M11;
                    m_annoCanvas.Height = m_annoCanvas.AnnotationCanvas.Height = rect.Height / _currentMatrix.M11;
                }
            }
           
            m_annoCanvas.Activate();
            m_annoCanvas.Show();
        }

        /// <summary>
        /// With no overlay given, the annotation screen is the control panel's screen; otherwise it
        /// is the overlay's working screen, or the primary screen if there is none. It is stored in
        /// AnnotationTools.PrevScreen, which the capture and send report use later. The tools
        /// window is created once and wired to screen changes.
        /// </summary>
        public void ActivateAnnotationFeature(DesktopUe m_desktopUeWin)
        {
            if (m_desktopUeWin == null)
                CreateAndShowAnnoCanvas(AnnotationTools.PrevScreen = GetScreen(m_newControlPanel));
            else
            {
                Winforms.Screen ueScreen = m_desktopUeWin.WorkingScreen;
                if (ueScreen == null)
                {
                    ueScreen = Winforms.Screen.PrimaryScreen;
                }
                AnnotationTools.PrevScreen = ueScreen;
                CreateAndShowAnnoCanvas(ueScreen);
            }

            if (m_annoTools == null)
            {
                m_annoTools = new AnnotationTools();
                m_annoTools.AnnotationWorkingScreenChanged += new AnnotationTools.AnnotationWorkingScreenChangedHandler(OnAnnotationWorkingScreenChanged);
            }
            m_annoTools.Activate();
            m_annoTools.Show();
        }

		/// <summary>
		/// The tools window is notified of drawing only when it has neither the mouse nor focus.
		/// </summary>
		public void AnnotationCanvas_OnDrawing()
		{
            if (m_annoTools != null && !m_annoTools.IsMouseOver && !m_annoTools.IsFocused)
            {
                m_annoTools.OnDrawing();
            }
        }

        /// <summary>
        /// Closes tools and canvas and unchecks the panel's annotation button so the UI matches.
        /// </summary>
        public void DeactivateAnnotationFeature()
        {
            CloseAnnoTools();
            CloseAnnoCanvas();
            if (m_newControlPanel != null)
            {
                m_newControlPanel.btn_annotation.IsChecked = false;
            }
        }

        public void ChangeCursorForAnnoCanvas(ContentControl aControl)
        {
            if (m_annoCanvas != null)
            {
                m_annoCanvas.ChangeCursor(aControl);
            }
        }

        public void CloseSubtitles()
        {
            if (m_subtitlesWindow != null)
            {
                m_subtitlesWindow.Close();
                m_subtitlesWindow = null;
            }
        }

        #region COMMON HELPER

        /// <summary>
        /// Screen.FromHandle returns the monitor that holds the largest part of the window.
        /// </summary>
        public static Winforms.Screen GetScreen(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            var scr = Winforms.Screen.FromHandle(hwnd);
            return scr;
        }

        /// <summary>
        /// Uses the declared Width and Height, truncating the result: Left 100 with Width 301 gives
        /// X 250.
        /// </summary>
        public static System.Drawing.Point CenterOfWindow(Window window)
        {
            return new System.Drawing.Point((int)(window.Left + (window.Width / 2)), (int)(window.Top + (window.Height / 2))); 
        }

        /// <summary>
        /// Until a real transform is read, M11 is 1, so the scale code treats the display as 100%.
        /// </summary>
        private System.Windows.Media.Matrix _currentMatrix = new System.Windows.Media.Matrix(1, 1, 1, 1, 0, 0);
        public System.Windows.Media.Matrix CurrentMatrix { get { return _currentMatrix; } }
        /// <summary>
        /// Updates the shared _currentMatrix from the element's presentation source. An element not
        /// yet in a shown window has no source, and the previous matrix is returned unchanged. M11
        /// is the horizontal device scale, for example 1.5 at 144 DPI.
        /// </summary>
        public System.Windows.Media.Matrix GetTransformMatrix(FrameworkElement fe)
        {
            PresentationSource source = PresentationSource.FromVisual(fe);
            if (source != null)
            {
                _currentMatrix = source.CompositionTarget.TransformToDevice;   
            }
            return _currentMatrix;
        }

        /// <summary>
        /// Filled together by GetStatisticAboutScreen when the annotation screen changes; the
        /// rectangle is 1080 by 720 until then.
        /// </summary>
        public double _currentAnnoScaleValue = 1;
        private Rectangle _currentAnnoScreenRec = new Rectangle(0, 0, 1080, 720);
        public double CurrentAnnoScaleValue { get { return _currentAnnoScaleValue; } }
        public Rectangle CurrentAnnoScreenRec { get { return _currentAnnoScreenRec; } }
        public double _currentScaleValue = 1;

        public double CurrentScaleValue { get { return _currentScaleValue; } }
        private Rectangle _currentUeScreenRec = new Rectangle(0, 0, 1080, 720);
        public Rectangle CurrentUeScreenRec { get { return _currentUeScreenRec; } }

        /// <summary>
        /// Copies the screen's pixel bounds into a new bitmap. A failed copy is logged, and the
        /// blank bitmap is still returned, so callers always get an image of the screen's size.
        /// </summary>
        private Bitmap ScreenAsBitmap(Winforms.Screen screen)
        {
            Bitmap bmpScreenshot = new Bitmap(screen.Bounds.Width, screen.Bounds.Height);

            try
            {
                Graphics gfxScreenshot = Graphics.FromImage(bmpScreenshot);

                gfxScreenshot.CopyFromScreen(screen.Bounds.Left,
                                            screen.Bounds.Top,
                                            0,
                                            0,
                                            bmpScreenshot.Size);
            }
            catch (Exception ex)
            {
                this.m_logger.Log(Severity.Error, "Exception in ScreenAsBitmap " + ex.Message);
            }

            return bmpScreenshot;
        }

        /// <summary>
        /// Reduces the capture to an 8-bit palette with the Wu quantizer before saving it as PNG.
        /// On failure nothing is written, and AnnoSend_Work later finds no attachment.
        /// </summary>
        public void AnnotationScreenCaptureForAnnoSend(Winforms.Screen screen, string inFileName)
        {
            Bitmap bmpScreenshot = ScreenAsBitmap(screen);

            try
            {
                WuQuantizer quantizer = new WuQuantizer();
                using (System.Drawing.Image img = quantizer.QuantizeImage(bmpScreenshot))
                { //colors: 8 bit
                    img.Save(inFileName, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                this.m_logger.Log(Severity.Error, "Exception in annotation-screen-capture " + ex.Message);
            }
        }

        /// <summary>
        /// With no file name given, a save dialog asks for one, and cancelling returns without
        /// saving. The format follows the extension: .jpg or .jpeg give JPEG, .emf gives EMF, and
        /// anything else gives PNG.
        /// </summary>
        public void AnnotationScreenCapture(Winforms.Screen screen, string inFileName = "")
        {
            Bitmap bmpScreenshot = ScreenAsBitmap(screen);

            try
            {
                string outFileName = inFileName;
                if (string.IsNullOrEmpty(outFileName))
                {
                    Winforms.SaveFileDialog dlg = new Winforms.SaveFileDialog();

                    dlg.DefaultExt = "png";
                    dlg.Filter = ".png|.png|*.jpeg|*.jpeg|*.emf|*.emf|*.|.*";

                    // Show save file dialog box
                    if (dlg.ShowDialog() != Winforms.DialogResult.OK)   return;

                    outFileName = dlg.FileName; // Get the file name
                }

                switch (System.IO.Path.GetExtension(outFileName).ToLower())
                {
                    case ".jpeg":
                    case ".jpg":
                        bmpScreenshot.Save(outFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        break;

                    case ".emf":
                        bmpScreenshot.Save(outFileName, System.Drawing.Imaging.ImageFormat.Emf);
                        break;

                    default:
                        bmpScreenshot.Save(outFileName, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.m_logger.Log(Severity.Error, "Exception in annotation-screen-capture " + ex.Message);
            }
        }

        /// <summary>
        /// Restores the panel and re-asserts Topmost by toggling it, then activates the panel and
        /// asks the annotation tools to come back on top too.
        /// </summary>
        public void MakeMainPanelTopAgain()
        {
            m_newControlPanel.WindowState = WindowState.Normal;
            m_newControlPanel.Topmost = false;
            m_newControlPanel.Topmost = true;
            m_newControlPanel.InvalidateVisual();
            m_newControlPanel.Activate();

            if (m_annoTools != null)
            {
                m_annoTools.ReTopThis();
            }
        }

        /// <summary>
        /// Snaps the window's left or right edge to its screen's edge when it is within
        /// distanceToBeSnapped. The screen is the one passed in, or the one under the window's
        /// center. A left snap returns at once; otherwise the right edge is tested. For example,
        /// left edge 0, padding 10 and Left -5 give |-5 - 0 + 10| = 5, which is within 46, so Left
        /// becomes -10.
        /// </summary>
        public static void AutoSnapWindowToLeftOrRight(Window window, double distanceToBeSnapped, double padding, Winforms.Screen containerScreenIn = null)
        {
            Winforms.Screen currentScreen;
            if (containerScreenIn != null)
            {
                currentScreen = containerScreenIn;
            }
            else
            {
                currentScreen = Winforms.Screen.FromPoint(CenterOfWindow(window)); //Always get the screen from the window's center!
            }

            App app = (Application.Current as App);

            // Converts pixel bounds into WPF units. M11 1.5 with a secondary screen snapped to 1.0
            // gives 1.5, so a left edge at 1920 pixels becomes 1280.
            var dpiScale = app.CurrentMatrix.M11 / app.GetScaleValueOfScreen(currentScreen);

            var leftEdge = (currentScreen.Bounds.Left) / (double)dpiScale;

            //reset win -> snap to line
            if (window == app.m_newControlPanel)
            {
                if (Math.Abs(window.Left - leftEdge + padding) <= distanceToBeSnapped)
                {
                    window.Left = leftEdge - padding;
                    return;
                }
            }
            else
            {
                if (Math.Abs(window.Left - leftEdge + padding) <= distanceToBeSnapped)
                {
                    window.Left = leftEdge - padding;
                    return;
                }
            }
            

            // Right Edge
            double _rightEdgeOfSwitchScreen = currentScreen.Bounds.Right;
            // The primary's right edge is divided by M11 alone, other screens by dpiScale; Right
            // 3840 at a ratio of 1.5 gives 2560.
            if (!currentScreen.Primary)
            {
                _rightEdgeOfSwitchScreen /= dpiScale;
            }
            else
            {
                _rightEdgeOfSwitchScreen /= app.CurrentMatrix.M11;
            }

            //reset win -> snap to line
            if (window == app.m_newControlPanel)
            {
                // The control panel may overhang by MAINPANEL_MARGIN, plus MAINPANEL_GAP when its
                // submenu is hidden. With right edge 1920, width 300 and Left 1650: 1650 + 300 +
                // 11 - 59 - 1920 = -18, within 46, so Left becomes 1679, or 1690 without the
                // submenu.
                if (Math.Abs(window.Left + window.ActualWidth + MAINPANEL_GAP - MAINPANEL_MARGIN - _rightEdgeOfSwitchScreen) <= distanceToBeSnapped)
                {
                    window.Left = _rightEdgeOfSwitchScreen - window.ActualWidth + MAINPANEL_MARGIN;

                    if (app.m_newControlPanel.IsSubMenuShow == false)
                        window.Left += MAINPANEL_GAP;
                }
            }
            else
            {
                if (Math.Abs(window.Left + window.ActualWidth - ANNOTATE_MARGIN - _rightEdgeOfSwitchScreen) <= distanceToBeSnapped)
                {
                    window.Left = _rightEdgeOfSwitchScreen - window.ActualWidth;
                    window.Left += padding;
                }
            }
        }

        /// <summary>
        /// For a secondary screen, it records the primary's scale as M11 and the secondary's as 1.
        /// It converts the secondary work area into WPF units by dividing each edge by M11 and
        /// truncating, so left 1920 with width 1920 at 1.25 becomes 1536 and 1536. For the primary,
        /// it records M11 and returns the work area in pixels.
        /// </summary>
        private void GetStatisticAboutScreen(Winforms.Screen newScreen, out double scaleValue, out Rectangle rectValue)
        {
            //1. get scale value and working screen value after handling 
            if (!newScreen.Primary)
            {
                m_DPIScales[Winforms.Screen.PrimaryScreen.Bounds] = CurrentMatrix.M11;
                m_DPIScales[newScreen.Bounds] = scaleValue = 1;
                
                #region calculate secondly screen
                int screenWidth = (int)(newScreen.WorkingArea.Width / CurrentMatrix.M11);
                int screenHeight = (int)(newScreen.WorkingArea.Height / CurrentMatrix.M11);
                int secondaryLeft = (int)(newScreen.WorkingArea.Left / CurrentMatrix.M11);
                int secondaryTop = (int)(newScreen.WorkingArea.Top / CurrentMatrix.M11);
                rectValue = Rectangle.FromLTRB(secondaryLeft, secondaryTop, secondaryLeft + screenWidth, secondaryTop + screenHeight);
                #endregion
            }
            else
            {
                m_DPIScales[Winforms.Screen.PrimaryScreen.Bounds] = scaleValue = CurrentMatrix.M11;
                rectValue = newScreen.WorkingArea;
            }

            //2. log-it
            this.m_logger.Log(Severity.Debug, string.Format("Screen-Info: L({0}); W({1}); T({2}); H({3}); _currentScaleValue - ({4})", rectValue.Left, rectValue.Width, rectValue.Top, rectValue.Height, scaleValue));
        }

        /// <summary>
        /// Reads the device transform from the tools window, or from the control panel when there
        /// are no tools. It then recomputes the annotation scale and rectangle directly into their
        /// fields and moves the canvas to the new screen.
        /// </summary>
        public void OnAnnotationWorkingScreenChanged(Winforms.Screen oldScreen, Winforms.Screen newScreen)
        {
            PresentationSource source;
            if (this.m_annoTools != null)
            {
                source = PresentationSource.FromVisual(m_annoTools);
            }
            else
            {
                source = PresentationSource.FromVisual(m_newControlPanel);
            }
            _currentMatrix = source.CompositionTarget.TransformToDevice; 
            
            this.m_logger.Log(Severity.Debug, string.Format("M11 ({0}); M12 ({1}); M21 ({2}); M22 ({3})", _currentMatrix.M11, _currentMatrix.M12, _currentMatrix.M21, _currentMatrix.M22));

            this.m_logger.Log(Severity.Debug, string.Format("CurrentScreen: L({0}); W({1}); T({2}); H({3})", newScreen.WorkingArea.Left, newScreen.WorkingArea.Width, newScreen.WorkingArea.Top, newScreen.WorkingArea.Height));

            GetStatisticAboutScreen(newScreen, out _currentAnnoScaleValue, out _currentAnnoScreenRec);

            CreateAndShowAnnoCanvas(newScreen);
        }

        /// <summary>
        /// GetTransformMatrix updates _currentMatrix as a side effect, and the logs and
        /// GetStatisticAboutScreen below use that updated value. The subtitle window follows the
        /// overlay in either case.
        /// </summary>
        public void OnUeWorkingScreenChanged(Winforms.Screen oldScreen, Winforms.Screen newScreen)
        {
            if(m_desktopUe != null)
            {
                GetTransformMatrix(m_desktopUe.UEImage);

                this.m_logger.Log(Severity.Debug, string.Format("M11 ({0}); M12 ({1}); M21 ({2}); M22 ({3})", _currentMatrix.M11, _currentMatrix.M12, _currentMatrix.M21, _currentMatrix.M22));

                this.m_logger.Log(Severity.Debug, string.Format("CurrentScreen: L({0}); W({1}); T({2}); H({3})", newScreen.WorkingArea.Left, newScreen.WorkingArea.Width, newScreen.WorkingArea.Top, newScreen.WorkingArea.Height));

                GetStatisticAboutScreen(newScreen, out _currentScaleValue, out _currentUeScreenRec);
            }

            if(m_subtitlesWindow != null)
            {
                m_subtitlesWindow.OnUeWorkingScreenChanged(oldScreen, newScreen);
            }
        }
     
        /// <summary>
        /// Looks up the monitor nearest to the screen's center point, so a screen is still found
        /// when the point lies on an edge.
        /// </summary>
        public static void GetDpi(System.Windows.Forms.Screen screen, LiveResources.DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            var pnt = new System.Drawing.Point(screen.Bounds.Left + screen.Bounds.Width / 2, screen.Bounds.Top + screen.Bounds.Height / 2);
            var mon = WinAPI.MonitorFromPoint(new WinAPI.POINTSTRUCT(pnt.X, pnt.Y), 2/*MONITOR_DEFAULTTONEAREST*/);

            WinAPI.GetDpiForMonitor(mon, dpiType, out dpiX, out dpiY);
        }

        /// <summary>
        /// get Dpi scale in math which is only determined by screen.Bounds
        /// </summary>
        /// <param name="screen"></param>
        /// <returns></returns>
        public double GetDPIScale(Winforms.Screen screen)
        {
            // An empty table and an unknown screen both fall back to M11. Rectangles compare by
            // value, so a screen matches only while its bounds stay the same.
            if (m_DPIScales.Count <= 0)
            {
                return CurrentMatrix.M11;
            }
            foreach (KeyValuePair<Rectangle, double> item in m_DPIScales)
            {
                if (item.Key == screen.Bounds)
                {
                    return item.Value;
                }
            }
            return CurrentMatrix.M11;
        }
        
        #region VIRTUAL_BACK
        /// <summary>
        /// Rounds a measured ratio to a Windows scale step: up to 0.84 gives 75%, up to 1.115 gives
        /// 100%, up to 1.34 gives 125%, up to 1.588 gives 150%, up to 1.78 gives 175%, and anything
        /// above gives 200%. For example, 1.3 returns 1.25.
        /// </summary>
        private double RoundScaleSettingValue(double v)
        {
            if (v <= THRES_75)
                return 75/100.0;
            else if (THRES_75 < v && v <= THRES_100)
            {
                return 1.0;
            }
            else if (THRES_100 < v && v <= THRES_125)
            {
                return 125/100.0;
            }
            else if (THRES_125 < v && v <= THRES_150)
            {
                return 150/100.0;
            }
            else if (THRES_150 < v && v <= THRES_175)
            {
                return 175/100.0;
            }
            else
                return 2.0;
        }

        /// <summary>
        /// At 100% or less, the current M11 is returned directly. Above that, the screen's
        /// effective DPI divided by its raw DPI is rounded to a step: effective 120 over raw 92 is
        /// about 1.30, which gives 1.25. An API failure is logged and falls back to M11.
        /// </summary>
        public double GetScaleValueOfScreen(Winforms.Screen screen)
        {
            if (_currentMatrix.M11 <= 1)
            {
                return _currentMatrix.M11;
            }
            else
            {
                try
                {
                    uint dpiX, dpiY, xDpi, yDpi;
                    GetDpi(screen, DpiType.MDT_EFFECTIVE_DPI, out dpiX, out dpiY);
                    GetDpi(screen, DpiType.MDT_RAW_DPI, out xDpi, out yDpi);
                    
                    return RoundScaleSettingValue(dpiX / (double)xDpi);
                }
                catch (Exception ex)
                {
                    m_logger.Log(Severity.Error, string.Format("There is an exception with GetDpi with detail {0}", ex.StackTrace));
                    return _currentMatrix.M11;
                }
            }
        }

        /// <summary>
        /// Upper bounds of each step in RoundScaleSettingValue, tested in ascending order.
        /// </summary>
        static double THRES_75 = .84;
        static double THRES_100 = 1.115;
        static double THRES_125 = 1.34;
        static double THRES_150 = 1.588;
        static double THRES_175 = 1.78;

        /// <summary>
        /// Recipients may be separated by semicolon, comma or space. "a; b" splits into "a", "" and
        /// "b", and AnnotationSend drops the blank entry.
        /// </summary>
        public static char[] EMAIL_SEPA = new char[] {';', ',', ' '};

        /// <summary>
        /// Background job that waits one second, then deletes the capture if it still exists.
        /// </summary>
        private void AnnoDeleteScreenshot_Work(object sender, DoWorkEventArgs e)
        {
            AnnoDeleteScreenshotWorkArgs workInfo = (AnnoDeleteScreenshotWorkArgs)e.Argument;
            System.Threading.Thread.Sleep(1000);



            FileInfo fi = new FileInfo(workInfo.fileName);
            if (fi.Exists)
            {
                fi.Delete();
            }
        }

        /// <summary>
        /// Background send of one capture. With no recipients it returns before the try, so no
        /// status update and no deletion follow. Otherwise it builds the HTML body from the cached
        /// template, waits briefly for the capture file, sends it to all recipients and records the
        /// outcome in m_sendStatus. The finally block then updates the status UI and queues
        /// deletion of the capture.
        /// </summary>
        private void AnnoSend_Work(object sender, DoWorkEventArgs e)
        {
            AnnoSendWorkArgs workInfo = (AnnoSendWorkArgs)e.Argument;

            App app = (Application.Current as App);
            if (workInfo.recipients.Count <= 0)
                return;

            try
            {
                string senderDisplayName = string.IsNullOrWhiteSpace(loginResult.name) ? loginResult.username : loginResult.name;
                string senderEmail = loginResult.email;

                senderDisplayName = senderDisplayName.Replace("@", "&#64;");


                #region SENDING MAIL & STATUS HANDLE
                bool sendingResult = false;
                string emailBody = "";
                if (string.IsNullOrWhiteSpace(workInfo.additionalBody))
                {
                    emailBody = string.Format(emailcontent_without_user_msg, senderDisplayName, senderEmail, workInfo.captureTime);
                }
                else
                {
                    // & is replaced first; replacing it later would re-escape the entities just
                    // produced, turning < into &amp;lt;. Line breaks become <br/> last.
                    string xtraText = workInfo.additionalBody.Replace("&", "&amp;");
                    xtraText = xtraText.Replace("<", "&lt;");
                    xtraText = xtraText.Replace("\"", "&quot;");
                    xtraText = xtraText.Replace("'", "&#39;");
                    xtraText = xtraText.Replace(">", "&gt;");
                    xtraText = xtraText.Replace("\n", "<br/>");
                    emailBody = string.Format(emailcontent_with_user_msg, senderDisplayName, senderEmail, workInfo.captureTime, xtraText);
                }


                FileInfo saveFile = new FileInfo(workInfo.fileName);
                // 500 rounds with a 3 ms sleep each give a wait of at least 1.5 seconds for the
                // capture file.
                int waitCounter = 500;

                while (!saveFile.Exists && (waitCounter--) > 0)
                {
                    System.Threading.Thread.Sleep(3);
                }

                if (saveFile.Exists)
                {

                    Dictionary<string, string> attachments = new Dictionary<string, string>();
                    attachments.Add(Path.GetFileName(workInfo.fileName), workInfo.fileName);
                    SendEmailResult result = new SendEmailResult();

                    // Aggregate needs at least one element, which the early return guarantees;
                    // ["a", "b"] becomes "a; b".
                    sendingResult = app.m_cloud.SendEmail(ref result, workInfo.recipients.Aggregate((i, j)=>i+"; "+j), workInfo.messageTitle, emailBody, attachments);
                    if (sendingResult == false)
                    {
                        m_sendStatus = AnnoSendStatus.FALURE;
                        m_logger.Log(Severity.Error, string.Format("There is an error with your connection (offline).", new object[0]));
                    } 
                    else
                    {
                        // Only HTTP 200 counts as success; any other code is logged with the
                        // response.
                        if (result.httpStatusCode == System.Net.HttpStatusCode.OK)
                            m_sendStatus = AnnoSendStatus.SUCCESSFUL;
                        else
                        {
                            m_sendStatus = AnnoSendStatus.FALURE;
                            m_logger.Log(Severity.Error, string.Format("There is an error in send-mail API with detail {0}", result.resp));
                        }
                    }
                }
                else
                {
                    m_sendStatus = AnnoSendStatus.FALURE;
                    m_logger.Log(Severity.Critical, string.Format("There is no attachment file.", new object[0]));
                }
                #endregion
            }
            catch (Exception ex)
            {
                m_sendStatus = AnnoSendStatus.FALURE;
                m_logger.Log(Severity.Critical, string.Format("Exception in annotation-email-send with detail is {0}", ex.StackTrace));
            }
            finally
            {
                // Runs whether sending succeeded, failed or threw, so each send ends with a report
                // and a cleanup.
                if (m_sendStatus != AnnoSendStatus.FALURE)
                {
                    m_sendStatus = AnnoSendStatus.SUCCESSFUL;
                }
                AnnoSendUpdateStatusUI(m_sendStatus);
                
                AnnoDeleteScreenshotWorkArgs deleteWork = new AnnoDeleteScreenshotWorkArgs();
                deleteWork.fileName = workInfo.fileName;
                annoDeleteScreenshotWorker.RunWorkerAsync(deleteWork);
            }
        }

        /// <summary>
        /// Re-posts itself when needed. The send button stays disabled only while m_sendStatus is
        /// SENDING, and the report box shows the passed status.
        /// </summary>
        private void AnnoSendUpdateStatusUI(AnnoSendStatus sendStatus)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.AnnoSendUpdateStatusUI(sendStatus);
                }));
                return;
            }

            if (m_annoTools != null)
            {
                m_annoTools.ViewModel.IsSendButtonEnabled = (m_sendStatus != AnnoSendStatus.SENDING);
            }

            CreateAndShowAnnoSendReportBox(sendStatus);
        }
        
        /// <summary>
        /// Called by the delay timer; shows the pending camera dialog modally and on top.
        /// </summary>
        private void ShowCameraError()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    ShowCameraError()));
                return;
            }

            if (mCameraErrorInstance != null)
            {
                mCameraErrorInstance.Topmost = true;
                mCameraErrorInstance.ShowDialog();
            }
        }

        /// <summary>
        /// The timer stops only after ShowCameraError returns, which for the modal dialog means
        /// after the user closes it.
        /// </summary>
        private void LatencyShowCameraErrorTick(object sender, EventArgs e)
        {
            ShowCameraError();
            latencyShowCameraError.Stop();
        }

        /// <summary>
        /// Closes a finished report after 3 seconds, then stops so it fires once per report.
        /// </summary>
        private void AnnoSendReportMonitorTick(object sender, EventArgs e)
        {
            CloseAnnoSendReport();
            annoSendReportMonitor.Stop();
        }

		private string m_annosend_from = "annotation@presenter.example";
        /// <summary>
        /// Filled by UpdateLanguage. The with-message template takes four format arguments, the
        /// other takes three.
        /// </summary>
        string emailcontent_with_user_msg = "";
        string emailcontent_without_user_msg = "";

        /// <summary>
        /// UI-thread entry for sending. It captures the annotation screen to a timestamped PNG and
        /// opens the e-mail dialog with that image and a dated title. Only confirmation with at
        /// least one non-blank recipient marks SENDING and starts the worker; every other outcome
        /// queues deletion of the capture. RunWorkerAsync throws while the previous send is still
        /// running, and the catch logs it.
        /// </summary>
        public void AnnotationSend()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.AnnotationSend();
                }));
                return;
            }

            try
            {
                AnnoSendWorkArgs workInfo = new AnnoSendWorkArgs();

                workInfo.recipients = new List<string>();

                if (!Directory.Exists(ScreenshotPath)) Directory.CreateDirectory(ScreenshotPath);
                workInfo.captureTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                workInfo.fileName = string.Format("{0}\\{1}.png", ScreenshotPath, DateTime.Now.ToString("yyyy-MM-dd_HH_mm_ss_ffffff"));

                FileInfo captureInfo = new FileInfo(workInfo.fileName);
                if (captureInfo.Exists) captureInfo.Delete();
                
                AnnotationScreenCaptureForAnnoSend(AnnotationTools.PrevScreen, workInfo.fileName);

                EmailSendingDialog input = new EmailSendingDialog();
                input.ImageSourcePath = workInfo.fileName;
                // The chained assignment stores the same title in the dialog and in workInfo; the
                // title as edited in the dialog replaces it when sending.
                input.MessageTitle = workInfo.messageTitle = string.Format(Lang.AnnoSendingMessageTitle, workInfo.captureTime);
				input.EmailSender = m_annosend_from; 
                
                Nullable<bool> showPublishResult = input.ShowDialog();
                if (showPublishResult.GetValueOrDefault() == true)
                {
                    string recipientsInput = input.InputText;
                    if (!string.IsNullOrEmpty(recipientsInput))
                    {
                        var emails = recipientsInput.Split(EMAIL_SEPA);
                        foreach (var email in emails)
                        {
                            if (!string.IsNullOrWhiteSpace(email))
                                workInfo.recipients.Add(email);
                        }
                        if (workInfo.recipients.Count > 0)
                        {
                            workInfo.messageTitle = input.MessageTitle;
                            workInfo.additionalBody = input.AdditionalBody;

                            // SENDING is set before the worker starts, so the send button is
                            // disabled while the mail is in flight.
                            m_sendStatus = AnnoSendStatus.SENDING;
                            AnnoSendUpdateStatusUI(m_sendStatus);

                            annoSendWorker.RunWorkerAsync(workInfo);
                            return;
                        }
                    }
                }

                AnnoDeleteScreenshotWorkArgs deleteWork = new AnnoDeleteScreenshotWorkArgs();
                deleteWork.fileName = workInfo.fileName;
                annoDeleteScreenshotWorker.RunWorkerAsync(deleteWork);
            }
            catch (Exception ex)
            {
                this.m_logger.Log(Severity.Error, "Exception in annotation-send " + ex.Message);
            }
        }

        /// <summary>
        /// NONE returns before any marshalling. One report window is reused, and its text, width
        /// and colour follow the status. It is placed 24 units in from the bottom-right of the
        /// annotation screen's work area. SENDING stays up; other states start the 3-second
        /// auto-close.
        /// </summary>
        private void CreateAndShowAnnoSendReportBox(AnnoSendStatus sendStatus)
        {
            if (AnnoSendStatus.NONE == sendStatus)
                return;

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.CreateAndShowAnnoSendReportBox(sendStatus);
                }));
                return;
            }

            if (m_annoSendReport == null)
            {
                m_annoSendReport = new LiveResources.SimpleStatusReportBox();
                m_annoSendReport.WindowStartupLocation = WindowStartupLocation.Manual;
                m_annoSendReport.Height = 42;
                m_annoSendReport.ImageWidth = 16;
                m_annoSendReport.ImageHeight = 16;
                m_annoSendReport.ImageMargin = new Thickness(15, 13, 15, 13);
            }

            switch (sendStatus)
            {
                case AnnoSendStatus.SENDING:
                    m_annoSendReport.MessageContent = Launcher.LocalText.Lang.MsgSendingMessage;
                    m_annoSendReport.Width = 161;
                    m_annoSendReport.FrameBackground = new System.Windows.Media.BrushConverter().ConvertFrom("#1C2931") as SolidColorBrush;
                    m_annoSendReport.IsInprogress = true;
                    break;

                case AnnoSendStatus.SUCCESSFUL:
                    m_annoSendReport.MessageContent = Launcher.LocalText.Lang.MsgMessageSent;
                    m_annoSendReport.Width = 215;
                    m_annoSendReport.FrameBackground = new System.Windows.Media.BrushConverter().ConvertFrom("#48D99F") as SolidColorBrush;
                    m_annoSendReport.NormalImage = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/Annotation/anno_send_report_check.png"));
                    m_annoSendReport.IsInprogress = false;
                    break;

                case AnnoSendStatus.FALURE:
                    m_annoSendReport.MessageContent = Launcher.LocalText.Lang.MsgCouldnotSendMessage;
                    m_annoSendReport.Width = 246;
                    m_annoSendReport.FrameBackground = new System.Windows.Media.BrushConverter().ConvertFrom("#FF5353") as SolidColorBrush;
                    m_annoSendReport.NormalImage = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/Annotation/anno_send_report_cross.png"));
                    m_annoSendReport.IsInprogress = false;
                    break;

                default:
                    return;
            }

            var targetScreen = AnnotationTools.PrevScreen;

            App app = (Application.Current as App);
            Rectangle rect = new Rectangle();
            rect = targetScreen.WorkingArea;
            if (!targetScreen.Primary)
            {
                rect = app.CurrentAnnoScreenRec;
            }

            // For a scaled display, the pixel rectangle is divided by M11 on the primary, or by
            // M11 over the annotation scale on a secondary. With work area right 2880 at 1.5, a
            // success box gets Left 1920 - 24 - 215 = 1681.
            if (app.CurrentMatrix.M11 != 1)
            {
                double targetScale = app.CurrentMatrix.M11;
                
                if (!targetScreen.Primary)
                {
                    targetScale = app.CurrentMatrix.M11 / app.CurrentAnnoScaleValue;
                }

                m_annoSendReport.Left = rect.Right / targetScale - 24 - m_annoSendReport.Width;
                m_annoSendReport.Top = rect.Bottom / targetScale - 24 - m_annoSendReport.Height;
                m_logger.Log(Severity.Information, string.Format("m_annoSendReport: L({0}); T({1}); targetScale: ({2})", m_annoSendReport.Left, m_annoSendReport.Top, targetScale));
            }
            else
            {
                m_annoSendReport.Left = rect.Right - 24 - m_annoSendReport.Width;
                m_annoSendReport.Top = rect.Bottom - 24 - m_annoSendReport.Height;
            }

            m_annoSendReport.Activate();
            m_annoSendReport.Show();

            if (AnnoSendStatus.SENDING != sendStatus)
            {
                annoSendReportMonitor.Start();
            }
        }

        private void CloseAnnoSendReport()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    this.CloseAnnoSendReport()));
                return;
            }

            if (m_annoSendReport != null)
            {
                m_annoSendReport.Hide();
                m_annoSendReport.Close();
                m_annoSendReport = null;
            }
        }

        /// <summary>
        /// Chooses a screen by X. With one monitor, or X inside the primary's range, the result is
        /// the primary. With exactly two monitors, any other X gives the non-primary one. With
        /// more, X times CurrentScaleValue is matched against each secondary, so X 2000 at scale 1
        /// finds one spanning 1920 to 3840; if none matches, the primary is returned.
        /// </summary>
        public static Winforms.Screen GetScreenFromByPos(int x, int y)
        {
            // if we are single screen, we are done, return the primary screen
            if (Winforms.Screen.AllScreens.Length <= 1)
                return Winforms.Screen.PrimaryScreen;

            // now, is it on the primary?
            if (Winforms.Screen.PrimaryScreen.Bounds.Left <= x && x <= Winforms.Screen.PrimaryScreen.Bounds.Right)
            {
                return Winforms.Screen.PrimaryScreen;
            }

            // because 2 screens means there's only one possibility for the second one: return it
            if(Winforms.Screen.AllScreens.Length == 2)
            {
                return (Winforms.Screen.AllScreens[0].Primary) ? Winforms.Screen.AllScreens[1] : Winforms.Screen.AllScreens[0];
            }

            // ok, we have more than two, make sure we understand dpi
            App app = (Application.Current as App);

            double dpix = x * app.CurrentScaleValue;

            // find the screen it's on 
            foreach (Winforms.Screen s in Winforms.Screen.AllScreens)
            {
                if (!s.Primary && s.Bounds.Left <= dpix && dpix <= s.Bounds.Right)
                {
                    return s;
                }
            }

            // doh!, return the primary
            return Winforms.Screen.PrimaryScreen;
        }

        /// <summary>
        /// PointToScreen returns physical screen pixels and throws if the element is not connected
        /// to a presentation source.
        /// </summary>
        public static System.Windows.Point MousePointToScreenPoint(FrameworkElement fe)
        {
            // get the point relative to 
            System.Windows.Point pt = System.Windows.Input.Mouse.GetPosition(fe);

            // determine its position to the screen
            return fe.PointToScreen(pt);
        }

		/// <summary>
		/// Re-posts itself to the UI thread, then collapses the background and the three image
		/// windows that exist.
		/// </summary>
		public void MakeUnexpectedWindowsCollapsed()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					MakeUnexpectedWindowsCollapsed();
				}));
				return;
			}

			if (darkBackground != null)
			{
                darkBackground.Visibility = Visibility.Collapsed;
			}
			if (currentUploadedImage != null)
			{
                currentUploadedImage.Visibility = Visibility.Collapsed;
			}
			if (tempUploadedImage != null)
			{
                tempUploadedImage.Visibility = Visibility.Collapsed;
			}
			if (newUploadedImage != null)
			{
                    newUploadedImage.Visibility = Visibility.Collapsed;
            }
		}

        #region [ HELPER ]
        /// <summary>
        /// Encodes the image as BMP in memory and decodes it into a BitmapImage. OnLoad caching
        /// reads the stream fully in EndInit, so it can be disposed afterwards. Null input or an
        /// error returns null, and the error is logged. Unlike ToBitmapImage, the result is not
        /// frozen.
        /// </summary>
        public static ImageSource ConvertImage(System.Drawing.Image image)
        {
            try
            {
                if (image != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                        // rewind to the beginning of the stream
                        ms.Seek(0, SeekOrigin.Begin);
                        BitmapImage bi = new BitmapImage(); 

                        bi.BeginInit();
                        bi.CacheOption = BitmapCacheOption.OnLoad;

                        bi.StreamSource = ms;

                        bi.EndInit();

                        return bi;
                    }
                }
            }
            catch (Exception ex)
            {
                App app = (Application.Current as App);
                if (app.m_logger != null)
                {
                    app.m_logger.Log(Severity.Error, string.Format("Exception in ConvertImage with detail {0}", ex.Message));
                }
            }
            return null;
        }


        /// <summary>
        /// This function adjust element keyboard-input-focus with double check-mechanism to resolve "1160539-Technical difficulties when annotating with tablet acting as mouse"
        /// </summary>
        public static void SetFocusUIElement(UIElement anUIElement, System.Windows.Threading.Dispatcher aDispatcher)
        {
            // A null dispatcher falls back to the application's. Off that thread the call re-posts
            // itself, then focuses the element and logs any exception.
            if(aDispatcher == null)
                aDispatcher = (Application.Current as App).Dispatcher;

            if (!aDispatcher.CheckAccess())
            {
                aDispatcher.BeginInvoke(new Action(() => SetFocusUIElement(anUIElement, aDispatcher)));
                return;
            }

            if (anUIElement != null)
            {
                try
                {
                    anUIElement.Focus();
                }
                catch (System.Exception ex)
                {
                    App app = (Application.Current as App);
                    if (app.m_logger != null)
                    {
                        app.m_logger.Log(Severity.Critical, string.Format("SetFocusUIElement: Exception with detail {0}", ex.Message));
                    }
                }
            }
        }
        #endregion

        #endregion

        #endregion

        #region NUVIXA LIVE CONTROLLER HELPER
        /// <summary>
        /// Skipped during exit, or once a full-disk dialog has been shown, so the generic error
        /// does not stack on it. On the UI thread it shows the error, resets the panel, stops
        /// m_nxLiveController and any screen recording, and updates the panel's stop state.
        /// </summary>
        public void ShowCannotStartRecording()
        {
            if (exitApp || notEnoughSpaceForRecordingDialog != null)
                return;

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowCannotStartRecording();
                }));
                return;
            }

            CommonErrorMessageBox showMsg = new CommonErrorMessageBox(Launcher.LocalText.Lang.MsgRecordingError, Launcher.LocalText.Lang.AnErrorInRecordingMsgDetail, true);
            showMsg.yesBtn.Text = Lang.OKTest;
            showMsg.ShowDialog();

            m_newControlPanel.StopRecordStreamUI();

            if (m_nxLiveController != null)
            {
                m_nxLiveController.Stop(_networkAvailable);
            }

            StopFFmpegRecording();
            m_newControlPanel.UpdateStopRecording();
        }

        #endregion

        #region Switch Mode target
        /// <summary>
        /// Switch mode to Production mode.
        /// </summary>
        public void StartProductionMode()
        {
            // Resets the flags set by an earlier CloseProMode or exit, then reruns the post-login
            // flow with the login window's last result.
            this.CloseAppWhenCloseCtrlPanel = true;
            StopCam = false;
            exitApp = false;

            m_loginScreen.StartAppAfterLoggingIn(m_loginScreen.LoginResult);
        }

        /// <summary>
        /// Switch mode to Studio mode. It'll restart the app.
        /// </summary>
        public void StartStudioMode()
        {
            // Saves Studio as both the chosen and active mode, together with the restart and
            // mode-switch flags. It closes the login window synchronously on the UI thread and
            // launches a new instance. That instance takes over in DoProcess and starts Studio
            // mode from CreateAndShowWelcomeScreen.
            Launcher.Properties.Settings.Default.ChoosenLauncherMode = "Studio";
            Launcher.Properties.Settings.Default.ActiveMode = "StudioMode";
            Launcher.Properties.Settings.Default.IsRestarting = true;
            Launcher.Properties.Settings.Default.IsModeSwitch = true;
            Launcher.Properties.Settings.Default.Save();

            if (m_loginScreen != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    m_loginScreen.Close();
                }));
            }
            RestartApp();
        }
        #endregion

        #region Close-Live
        /// <summary>
        /// Performs the close live operation.
        /// </summary>
        /// <returns>True if the app is busy and could not be closed.</returns>
        public bool CloseProMode()
        {
            // Clearing the flag keeps the login screen open through CloseAllWindows.
            this.CloseAppWhenCloseCtrlPanel = false;
            return CloseAllWindows();
        }
        #endregion

        /// <summary>
        /// Sends through the service into a local result and copies it to the caller only on
        /// success; on failure the caller's result is left as it was passed in.
        /// </summary>
        public bool SendReport(ref SendEmailResult result,
                               string topic,
                               string product,
                               string platform,
                               string recipients,
                               string emailTitle,
                               string emailContent,
                               Dictionary<string, string> attachments)
        {
            SendEmailResult SD_result = new SendEmailResult();

            bool success = m_cloud.SendReport(ref SD_result, topic, product, platform, recipients, emailTitle, emailContent, attachments);

			if (success == false)
			{
				return false;
			}
			else
			{
				result = SD_result;
                return true;
            }
        }
        
        #region Preview
        /// <summary>
        /// Opens the preview when the drive feature is on or at least one local recording exists.
        /// The first call creates it, owned by the Studio window when that exists; later calls
        /// restore it and add the latest take. Otherwise an empty-recordings dialog worded for the
        /// launcher mode is shown, marshalled through synchronous Invoke when needed.
        /// </summary>
        public void ShowPreviewWindows(bool isGetShowingUEStatus)
        {
            List<Manager.RecordingData> recordings = Manager.RecordingDatasManager.GetRecordingDatas();

            // when drive is enabled, we are always available - which means we're able to retrieve results from the drive
            if (Global.EnableDriveFeature || (recordings != null && recordings.Any()))
            {
                if (m_previewPanel == null)
                {
                    Window prevWin = Studio.Common.Global.GetWindow("Milerel Presenter Studio");
                    // Passes the overlay's current visibility only when the caller asks; otherwise
                    // false.
                    m_previewPanel = new Preview(m_newControlPanel, isGetShowingUEStatus ? m_newControlPanel.IsShowingUE() : false, recordingManager);
                    if (prevWin != null)
                    {
                        m_previewPanel.Owner = prevWin;
                    }
                    m_previewPanel.Show();
                    m_previewPanel.Activate();
                    if (m_newControlPanel != null)
                    {
                        m_newControlPanel.PreviewPanel = m_previewPanel;
                    }
                }
                else
                {
                    m_previewPanel.WindowState = WindowState.Normal;
                    m_previewPanel.AddTake();
                    m_previewPanel.Activate();
                }
            }
            else
            {
                CustomDialog confirmInfo;
                // An exact "Studio" match selects the Studio wording; every other mode gets the
                // default wording.
                if (Launcher.Properties.Settings.Default.ChoosenLauncherMode == "Studio")
                {
                    confirmInfo = new CustomDialog(356)
                    {
                        MessageTitle = Launcher.LocalText.Lang.MsgRecordingsAreEmpty_Studio,
                        Message = Launcher.LocalText.Lang.MsgRecordingsAreEmptyNotif_Studio,
                        ButtonContentMargin = new Thickness(119, 0, 0, 0),
                        ButtonContent = Launcher.LocalText.Lang.OKTest
                    };
                }
                else
                {
                    confirmInfo = new CustomDialog(356)
                    {
                        MessageTitle = Launcher.LocalText.Lang.MsgRecordingsAreEmpty,
                        Message = Launcher.LocalText.Lang.MsgRecordingsAreEmptyNotif,
                        ButtonContentMargin = new Thickness(119, 0, 0, 0),
                        ButtonContent = Launcher.LocalText.Lang.OKTest
                    };
                }

                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        confirmInfo.ShowDialog();
                    }));
                }
                else
                {
                    confirmInfo.ShowDialog();
                }
            };
        }

        /// <summary>
        /// Brings the window to the foreground and, if it is minimized, restores it with the same
        /// value as SW_RESTORE. It then sends one more message synchronously with the two fixed
        /// codes.
        /// </summary>
        public static void BringToFront(System.IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                SetForegroundWindow(handle);
                if (IsIconic(handle))
                {
                    ShowWindow(handle, 9);
                }
                SendMessage(handle, 0x0112, (IntPtr)(0xF120), IntPtr.Zero);
            }
        }
        #endregion

        #region emergency method for recovery recording

        /// <summary>
        /// Force stop the record..
        /// </summary>
        public void ForceStopRecord()
        {
            // Stops without first checking whether a recording is running. StopRecord always
            // receives true here, whatever the length, and then the counter and the panel UI are
            // reset.
            dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Stop();
            totalRecordingTime = 0;
            recordingManager.StopRecord(true);
            m_newControlPanel.StopRecordStreamUI();
            m_newControlPanel.UpdateStopRecording();
        }

        #endregion
    }
}
