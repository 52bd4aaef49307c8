/*
 * Holds the ControlPanel window's state, events, bindable properties and native-window wiring.
 * Once WPF has created the window handle, OnSourceInitialized attaches the HwndHook message
 * handler, registers the global hotkeys and subscribes the handle to USB device notifications;
 * OnClosed removes the hook and releases the hotkeys. RegisterHotKey and UnregisterHotKey share
 * the IsHotKeyEnabled flag, so each does its work only once per enable/disable cycle. The license
 * text properties raise PropertyChanged only when their value changes, and a change to
 * MiddleMaxRight refreshes the preset UI.
 */
using Launcher.Studio.Views.SettingsViews;
using LiveResources;
using Newtonsoft.Json;
using RalbeRex;
using NuvixaLive;
using Nuvixa;
using psy;
using FenvoZa;
using QlmLicenseLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Infralution.Localization.Wpf;

namespace Launcher
{
    public partial class ControlPanel : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set in OnSourceInitialized and cleared in OnClosed; it carries the HwndHook message hook
        /// for the window's lifetime.
        /// </summary>
        private HwndSource _source;
        private bool m_animateQuestionMark = false;
        public Blue.Windows.StickyWindow _stickyWindow;
        private BackgroundWorker _animationWorker;

        public NuvixaLiveController m_nxLiveController;
        public RalbeRex.IRalbeRex m_nxCloud;

        public DesktopUe m_desktopUeWin { get; set; }

        private WLiveController m_liveController;
        private string m_navigateUri;
        private string m_meetingId;
        private ObservableCollection<ListViewItem> m_rosterCollection;
        Launcher.Studio.Views.SettingsViews.CameraErrorWin win;
        LiveResources.NoCameraFoundPopup noCameraFoundPopup;
        /// <summary>
        /// Notifications waiting to be shown, ordered by priority rather than by arrival.
        /// </summary>
        private Nuvixa.PriorityQueue<nxUserNotification> _pendingNotifications;
        private LiveResources.FlatMessageBox _currrentNotificationWindow;

        Window _previewWindow;
        DispatcherTimer restartCameratimer;
        public ShortcutListWindow _shortcutListWindow;
        public event EventHandler<ShowMessageBoxEventArgs> ShowMessageBoxEvent;
        public event ButtonClickedHandler ButtonClicked;
        public event PanelClosingHandler IsAppBusy;
        public event QuestionMarkClickHandler StopQuestionMark;
        public event NetworkChangedHandler NetworkChanged;
        public event HideSilhouetteHandler HideSilhouette;
        public event SaveCustomLayoutHandler SaveCustomLayout;
        public event CustomLayoutEnabledHandler CustomLayoutEnabled;
        /// <summary>
        /// Win32 MoveWindow: positions and sizes a native window by handle, in pixels, and repaints
        /// it when the last argument is true.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool BRePaint);
        public const int WM_GENTLESTOP = 0x666;
        /// <summary>
        /// Standard Win32 message codes: WM_HOTKEY arrives for each combination registered in
        /// RegisterHotKey, and WM_SYSCOMMAND with SC_CLOSE is the system close command.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;
        public const int WM_SYSCOMMAND = 0x112;
        public const int SC_CLOSE = 0xF060;

        //=================== Save as Preset button ==============
        private bool toggleSavePresetBtnChecked;
        //=================== Select Preset Buttons ==============
        private bool defaultPresetChecked;
        /// <summary>
        /// One flag per selectable preset button, seven in all, kept apart from the save-as-preset
        /// toggle above.
        /// </summary>
        private bool sittingPresetChecked;
        private bool standingPresetChecked;
        private bool custom1PresetChecked;
        private bool custom2PresetChecked;
        private bool custom3PresetChecked;
        private bool custom4PresetChecked;

        private int personaTransparentLevel;
        private string recordedLocation;

        private ObservableCollection<EffectItemData> mEffectItems;
        private EffectItemData mSelectedEffectData;
        private string _currentCamera;
        private List<string> _lstResCameraSupported;

        /// <summary>
        /// Plain pass-through with no change check, so setting it triggers no UI refresh, unlike
        /// MiddleMaxRight.
        /// </summary>
        public double MiddleMinLeft
        {
            get
            {
                return middleMinLeft;
            }
            set
            {
                middleMinLeft = value;
            }
        }

        public double MiddleMaxRight
        {
            get
            {
                return middleMaxRight;
            }
            set
            {
                // The equality check keeps repeated assignments of the same value from rebuilding
                // every preset's UI.
                if (middleMaxRight == value)
                {
                    return;
                }
                middleMaxRight = value;

                // Re-applies preset data to the UI after the new right bound is stored, so the
                // update sees the new value.
                UpdatePresetUICorespondingWithDataForAll();
            }
        }

        public const string RES_360 = "640x360";
        public const string RES_480 = "640x480";
        public const string RES_720 = "1280x720";
        public const string RES_1080 = "1920x1080";
        private const int TimeoutMaxWait = 10000;

        public const int LOW_PC_GRADE = 15;
        public const int MID_PC_GRADE = 20;
        public const int HIGH_PC_GRADE = 30;

        public string LicenseEndedText
        {
            get { return _licenseEndedText; }
            set
            {
                // Same-value assignments return early, so bindings are notified only on a real
                // change; the name passed to OnPropertyChanged must match the property name
                // exactly or bound controls will not refresh.
                if (value == _licenseEndedText) return;
                _licenseEndedText = value;
                OnPropertyChanged("LicenseEndedText");
            }
        }

        public string LicenseEndedGuide
        {
            get { return _licenseEndedGuide; }
            set
            {
                if (value == _licenseEndedGuide) return;
                _licenseEndedGuide = value;
                OnPropertyChanged("LicenseEndedGuide");
            }
        }

        public string LicenseEndedBtnText
        {
            get { return _licenseEndedBtnText; }
            set
            {
                if (value == _licenseEndedBtnText) return;
                _licenseEndedBtnText = value;
                OnPropertyChanged("LicenseEndedBtnText");
            }
        }

        public string OfflineLicenseNotificationMsg
        {
            get { return _offlineLicenseNotificationMsg; }
            set
            {
                if (value == _offlineLicenseNotificationMsg) return;
                _offlineLicenseNotificationMsg = value;
                OnPropertyChanged("OfflineLicenseNotificationMsg");
            }
        }

        /// <summary>
        /// Holds a native window handle; IntPtr.Zero until assigned.
        /// </summary>
        IntPtr m_fgWin;

        bool _isShowAvatars = false;
        bool _isShowAvatar = false;
        string _avatarModelPath = "";

        public bool IsSubMenuShow
        {
            get => mIsSubMenuShow;
        }

        /// <summary>
        /// Returns false in every case, so any UI or logic gated on it stays in its non-enterprise
        /// state.
        /// </summary>
        public bool IsEnterpriseEnabled
        {
            get
            {
                return false;
            }
        }

        public bool IsEnterpriseWithOfflineActivationEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Re-evaluated on every read: the localized format string gets the current date and time
        /// as argument 0, so the format placeholder decides how much of the date appears.
        /// </summary>
        public string CopyRightText => string.Format(LocalText.Lang.CopyRightsReserved, DateTime.Now);

        public event PropertyChangedEventHandler PropertyChanged;

        private void Tutorial_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws InvalidCastException if the handler is attached to anything other
            // than an Image.
            System.Windows.Controls.Image btn = (System.Windows.Controls.Image)sender;
            string url = m_navigateUri;
            // Every image name falls through to default, so all tutorial images open the same
            // address: m_navigateUri with the fixed path suffix appended.
            switch (btn.Name)
            {
                case "tutorial_how_it_work":
                case "youtube_how_it_work":
                default:
                    url += "view/2fn4KHBH5IM";
                    break;
            }
            // Passes the built address to Process.Start, which hands it to the system to open; a
            // null or unusable m_navigateUri surfaces here as an exception from the call.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
        }

        FeedbackWindow feedbackWindow;

        /// <summary>
        /// Null if the running Application is not of type App.
        /// </summary>
        private App app => Application.Current as App;

        /// <summary>
        /// The window handle exists only from this point on, so the hook, the hotkeys and USB
        /// notification are set up here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Get the handle of this window.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            _source = HwndSource.FromHwnd(helper.Handle);

            // Attach our WndProc handler to this Window
            _source.AddHook(new HwndSourceHook(HwndHook));
            // Must follow AddHook so that WM_HOTKEY messages raised by these registrations reach
            // HwndHook.
            RegisterHotKey();

            UsbNotification.RegisterUsbDeviceNotification(_source.Handle);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            if (_source != null)
            {
                // A fresh delegate for the same method and instance compares equal, so this
                // removes the hook added in OnSourceInitialized.
                _source.RemoveHook(new HwndSourceHook(HwndHook));
                _source = null;
            }
            // Called in every case, even when _source was already null; IsHotKeyEnabled makes a
            // second call a no-op.
            UnregisterHotKey();

            base.OnClosed(e);
        }

        private bool IsHotKeyEnabled { get; set; }

        void RegisterHotKey()
        {
            // Guards against registering the same ids twice for this window.
            if (IsHotKeyEnabled)
                return;

            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Modifiers are the Win32 flags MOD_ALT 0x0001, MOD_CONTROL 0x0002 and MOD_SHIFT
            // 0x0004, summed; the last argument is a virtual-key code, e.g. 0x0001 + 0x0002 +
            // 0x0004 with 84 is Ctrl+Alt+Shift+T.
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.ADJUST_HOT_KEY, 0x0001 + 0x0002 + 0x0004, 84))
            {
            }
            //For Capturing Webcam
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.WEBCAM_TOGGLE_HOT_KEY, 0x0001 + 0x0002 + 0x0004, 69))
            {
            }
            // Key 66 is B here with Ctrl+Alt+Shift, while BACKGROUND_SHOW_HIDE uses B with
            // Ctrl+Shift only; the differing modifiers keep the two combinations distinct.
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.TRANSPARENT_BG_HOT_KEY, 0x0001 + 0x0002 + 0x0004, 66))
            {
            }

            // From here most keys use Ctrl+Shift (0x0002 + 0x0004) with no Alt.
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_PANEL, 0x0002 + 0x0004, 65))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.SILHOUETTE_SHOW_HIDE, 0x0002 + 0x0004, 86))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.BACKGROUND_SHOW_HIDE, 0x0002 + 0x0004, 66))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.SHORTCUTLIST_SHOW_HIDE, 0x0002 + 0x0004, 77))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.RECORDWINDOW_SHOW_HIDE, 0x0002 + 0x0004, 82))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.BLC_ENABLE_DISABLE, 0x0002 + 0x0004, 71))
            {
            }

            // 109 and 107 are the numeric-keypad minus and plus keys.
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.BRIGHTNESS_SUBTRACTION, 0x0002 + 0x0004, 109))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.BRIGHTNESS_ADDITION, 0x0002 + 0x0004, 107))
            {
            }

            // 189 and 187 are the main-keyboard minus and equals/plus keys.
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_PANEL_RIGHT, 0x0002 + 0x0004, 189))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_PANEL_LEFT, 0x0002 + 0x0004, 187))
            {
            }

            //     up
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_MODELS_UP, 0x0002 + 0x0004, 37))
            {
            }

            //     down
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_MODELS_DOWN, 0x0002 + 0x0004, 40))
            {
            }

            //     left
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_MODELS_LEFT, 0x0002 + 0x0004, 39))
            {
            }

            //     right
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_MODELS_RIGHT, 0x0002 + 0x0004, 49))
            {
            }

            // Keys 50, 51 and 52 are the digits 2, 3 and 4.
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.TOGGLE_UE_INDICATORS_LOW, 0x0002 + 0x0004, 50))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.TOGGLE_UE_INDICATORS_MID, 0x0002 + 0x0004, 51))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.TOGGLE_UE_INDICATORS_HIGH, 0x0002 + 0x0004, 52))
            {
            }

            // 190 is the period key and 188 the comma key.
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.DISCHAIR_ENABLE_DISABLE, 0x0002 + 0x0004, 190))
            {
            }

            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.CENTER_PERSONA, 0x0002 + 0x0004, 188))
            {
            }
            // Shares key 84 (T) with ADJUST_HOT_KEY but without Alt, so both can be registered.
            if (!WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.SUBTITLES_TOGGLE, 0x0002 + 0x0004, 84))
            {
            }

            // Digits 0 and 1 with Ctrl+Alt+Shift; these two and the copy keys below have their
            // results discarded.
            WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.CHANGE_MAIN_SCREEN, 0x0001 + 0x0002 + 0x0004, 48);
            WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.CHANGE_PRIMARY_SCREEN, 0x0001 + 0x0002 + 0x0004, 49);

            //Ctrl + Shift + C
            WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.COPY_PRESENTER, 0x0002 + 0x0004, 67);
            //Ctrl + Shift + D
            WinAPI.RegisterHotKey(helper.Handle, (int)HotKeySetting.COPY_DISCHAIR, 0x0002 + 0x0004, 68);
            // Set even when individual registrations failed, so a later call will not retry them.
            IsHotKeyEnabled = true;
        }

        void UnregisterHotKey()
        {
            if (!IsHotKeyEnabled)
                return;

            // Each id is released by the same id and handle used in RegisterHotKey; all 27
            // registered ids appear below, in a different order, which does not matter since
            // release is per id.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.TRANSPARENT_BG_HOT_KEY);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.SILHOUETTE_SHOW_HIDE);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.BACKGROUND_SHOW_HIDE);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.SHORTCUTLIST_SHOW_HIDE);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.BLC_ENABLE_DISABLE);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.BRIGHTNESS_SUBTRACTION);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.BRIGHTNESS_ADDITION);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_MODELS_UP);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_MODELS_DOWN);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_MODELS_LEFT);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_MODELS_RIGHT);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.TOGGLE_UE_INDICATORS_LOW);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.TOGGLE_UE_INDICATORS_MID);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.TOGGLE_UE_INDICATORS_HIGH);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.DISCHAIR_ENABLE_DISABLE);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.COPY_PRESENTER);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.COPY_DISCHAIR);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.CENTER_PERSONA);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.ADJUST_HOT_KEY);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.WEBCAM_TOGGLE_HOT_KEY);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_PANEL);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.RECORDWINDOW_SHOW_HIDE);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_PANEL_RIGHT);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.AVATAR_PANEL_LEFT);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.SUBTITLES_TOGGLE);

            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.CHANGE_MAIN_SCREEN);
            WinAPI.UnregisterHotKey(helper.Handle, (int)HotKeySetting.CHANGE_PRIMARY_SCREEN);
            // Cleared last so that RegisterHotKey can register the full set again afterwards.
            IsHotKeyEnabled = false;
        }

    }
}
