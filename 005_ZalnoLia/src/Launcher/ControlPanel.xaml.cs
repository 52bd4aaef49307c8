/*
 * Drives the control panel window by exposing bindable properties (decoder, frame rate, recording
 * length and folder, effects) that raise PropertyChanged, and by computing positions for the
 * desktop UE window and storing them in the saved custom layouts. The constructor sets things up
 * in a fixed order: controllers and cameras, then the XAML tree, language box, cloud and desktop
 * window references, license texts, hotkeys, controller and network event handlers, the
 * notification queue, the recording folder and the preset map. Controller signals become
 * prioritized notifications that HandleUserNotification shows through ShowMessageBoxEvent, mostly
 * after hopping onto the dispatcher. Persistent choices go through Settings.Default, with Save
 * called right after each change.
 */
using LiveResources;
using Microsoft.WindowsAPICodePack.Shell;
using RalbeRex;
using NuvixaLive;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections;
using WinFormsKeys = System.Windows.Forms.Keys;
using Launcher.Properties;
using Launcher.Manager;
using System.Windows.Shapes;
using QlmLicenseLib;
using System.Windows.Automation;
using Application = System.Windows.Application;
using File = System.IO.File;
using Path = System.IO.Path;
using System.Threading.Tasks;
using Launcher.LocalText;

namespace Launcher
{
    /// <summary>
    /// Groups camera models; it is the value type of the case-insensitive _cameraFamilies lookup
    /// below.
    /// </summary>
    public enum CameraFamily
    {
        CAMERA_FAMILY_INTEL_REALSENSE,
        CAMERA_FAMILY_OTHERS
    }

    /// <summary>
    /// Identifies the active preset hover entry; PRESETX_HOVER_UNKNOWN is pinned to 999, well away
    /// from the sequential entries 0 through 5, so it works as a "none" sentinel.
    /// </summary>
    public enum PresetHoverMenuType
    {
        PRESETX_HOVER_1,
        PRESETX_HOVER_2,
        PRESETX_HOVER_3,
        PRESETX_HOVER_4,
        PRESETX_HOVER_RESET_TO_DEFAULT,
        PRESETX_HOVER_SAVE_A_NEW_ONE,

        PRESETX_HOVER_UNKNOWN = 999,
    }

    public partial class ControlPanel : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Display name of the recording codec; while the backing field is empty or blank, the
        /// getter derives the name lazily from the saved RecordCodes setting.
        /// </summary>
        public string DecoderName
        {
            get
            {
                if (String.IsNullOrWhiteSpace(decoderName))
                {
                    decoderName = RecordingDatasManager.GetDisplayName(Properties.Settings.Default.RecordCodes.ToString());
                }

                return decoderName;
            }
            set
            {
                // The setter shows the requested name at once, then shows the testing message,
                // disables the decoder control and runs the codec test on a worker task so the UI
                // thread is not blocked.
                decoderName = value;
                OnPropertyChanged("DecoderName");

                this.TestingMsg = LocalText.Lang.RecordingTesting;
                this.IsDecoderEnable = false;
                Task.Factory.StartNew(() =>
                {
                    // Maps the display name to an encoder name; on success that encoder is saved
                    // to RecordCodes, and on failure decoderName reverts to the display name of
                    // the saved codec, so the shown name ends up matching the stored setting.
                    var codeName = RecordingDatasManager.GetEncoderName(value);
                    var result = new TestRecordCodes().Testdecoder(codeName);
                    if (result)
                    {
                        this.TestingMsg = LocalText.Lang.RecordingTestingSuccess;
                        // This allows the decoder name to be displayed
                        decoderName = value;
                        Settings.Default.RecordCodes = codeName;
                        Settings.Default.Save();
                    }
                    else
                    {
                        decoderName = RecordingDatasManager.GetDisplayName(Settings.Default.RecordCodes.ToString());
                        this.TestingMsg = LocalText.Lang.RecordingTestingFails;
                    }
                    // Raised from the worker thread after either branch, so bindings pick up the
                    // accepted or reverted name.
                    OnPropertyChanged("DecoderName");

                    // Keeps the success or failure message visible for two seconds before clearing
                    // it and re-enabling the decoder control.
                    Thread.Sleep(2000);
                    this.TestingMsg = string.Empty;
                    this.IsDecoderEnable = true;
                });
            }
        }

        /// <summary>
        /// Pass-through of the saved recommended frame rate; there is no setter and no change
        /// notification.
        /// </summary>
        public uint RecommendFPS
        {
            get
            {
                return Properties.Settings.Default.RecommendFPS;
            }
        }

        /// <summary>
        /// The getter returns a constant false, so the setter takes the else branch whatever value
        /// it receives, and applies the current FPS to both the live controller and the slider.
        /// </summary>
        public bool IsAutoVideoFps
        {
            get
            {
                return false;
            }
            set
            {
                OnPropertyChanged("IsAutoVideoFps");
                if (IsAutoVideoFps)
                {
                    m_liveController.SetFPS(RecommendFPS);
                    FpsSlider.Value = RecommendFPS;
                }
                else
                {
                    m_liveController.SetFPS(FPS);
                    FpsSlider.Value = FPS;
                }
            }
        }

        /// <summary>
        /// Only stores the value and notifies bindings; nothing here acts on the camera.
        /// </summary>
        bool isAutoVideoResolution = false;
        public bool IsAutoVideoResolution
        {
            get
            {
                return isAutoVideoResolution;
            }
            set
            {
                isAutoVideoResolution = value;

                OnPropertyChanged("IsAutoVideoResolution");
            }
        }

        /// <summary>
        /// Set by ControlPanel_Closing once a close has passed the busy check.
        /// </summary>
        public bool _closing = false;
        Storyboard sb = new Storyboard();

        bool m_needCoverMicSetting = false;
        bool m_isRenderSuccess = false;

        public bool m_IsDepthCamera = false;
        /// <summary>
        /// Readable from outside but writable only inside this class.
        /// </summary>
        public bool _cameraStarting { get; private set; } = false;
        bool _cameraStopping = false;
        bool _networkAvailable = true;

        bool _isPersonaSizeChanged = false;
        bool _dragStarted = false;
        bool _isFullyLoaded = false;
        bool _cameraSuccess = true;
        bool _animating = true, _toggleUE = true;

        bool isBreak = false;
        bool isStartTimer = true;

        #region "PresetX predefined strings"
        // start of presetX associated variables
        bool mIsPresetHoverMenuExt = false;
        /// <summary>
        /// Keyed by preset slot 0 to 3; each ArrayList holds, in order, the hover menu control, the
        /// preset button, the saved layout and its name string, and is filled only by the
        /// constructor when not upgrading.
        /// </summary>
        IDictionary<int, ArrayList> m_PresetMixMap = new Dictionary<int, ArrayList>();
        public double middleMinLeft = 200.0, middleMaxRight = 500.0;
        /// <summary>
        /// English defaults that the constructor replaces with LocalText.Lang strings;
        /// LicenseRemainDaysFormat is a composite format whose {0} receives the day count.
        /// </summary>
        private string _licenseEndedText = "Your free trial has ended";
        private string _licenseEndedGuide = "Upgrade to Presenter Ultimate to start presenting again!";
        private string _licenseEndedBtnText = "Upgrade Plan";
        private string _offlineLicenseNotificationMsg = "You are subscribed to Presenter Lifetime.";
        public string LicenseRemainDaysFormat = "You have {0} days left";


        #endregion
        /// <summary>
        /// Starts at the UNKNOWN sentinel, numerically 999.
        /// </summary>
        PresetHoverMenuType m_PresetX_Current = PresetHoverMenuType.PRESETX_HOVER_UNKNOWN;

        int m_Current_PresetX_Hover_Menu_Ex = 0;

        bool mIsHighSubMenu = false;
        bool mIsSubMenuShow = false;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so any UI work it triggers
        /// has to go through the Dispatcher.
        /// </summary>
        private System.Timers.Timer checkCameraTimer = null;
        bool hasCanRun = true;

        /// <summary>
        /// Maps a camera model name to its family; the OrdinalIgnoreCase comparer makes the lookup
        /// ignore the case of the device name.
        /// </summary>
        private Dictionary<string, CameraFamily> _cameraFamilies = new Dictionary<string, CameraFamily>(StringComparer.OrdinalIgnoreCase)
        {
            {"Intel RealSense 415", CameraFamily.CAMERA_FAMILY_INTEL_REALSENSE},
            {"Intel RealSense 435", CameraFamily.CAMERA_FAMILY_INTEL_REALSENSE},
        };

        /// <summary>
        /// The constructor hooks Tick for the preset hover menu timer and sets its interval to 400
        /// ms.
        /// </summary>
        DispatcherTimer dispatcherTimerPresetExMenu = new DispatcherTimer();
        DispatcherTimer dispatcherTimerMonitorSubmenu = new DispatcherTimer();

        public double _mainpanelWidth = 152;
        /// <summary>
        /// Divides the working area's right edge by dpi to get WPF units, subtracts the window
        /// width, adds back half the margin between the window and UEImage so the image lines up,
        /// then subtracts the one-twentieth gap. Example: Right 1920, dpi 1.25, ActualWidth 400,
        /// image 300 gives 1536 − 400 + 50 − 20 = 1166.
        /// </summary>
        public double PresetRightComputation(System.Drawing.Rectangle currentScreenRec)
        {
            App app = System.Windows.Application.Current as App;
            // Always have 5% gap from the right
            double gapFromLeft = m_desktopUeWin.ActualWidth / 20;

            double topRightPresetLeft = (m_desktopUeWin.WorkingScreen.WorkingArea.Right / m_desktopUeWin.dpi) - m_desktopUeWin.ActualWidth + (m_desktopUeWin.ActualWidth - (m_desktopUeWin.UEImage.ActualWidth)) / 2 - gapFromLeft;
            return topRightPresetLeft;
        }

        /// <summary>
        /// Same terms as PresetRightComputation, but the bracketed part is multiplied back by dpi
        /// before the gap is subtracted, so the result is in screen pixels. Example with the same
        /// numbers: (1536 − 400 + 50) × 1.25 − 20 = 1462.5. Preset slots 0 and 2 store this as
        /// Left.
        /// </summary>
        public double SetToRight()
        {
            App app = System.Windows.Application.Current as App;
            // Always have 5% gap from the right
            double gapFromLeft = m_desktopUeWin.ActualWidth / 20;

            double topRightPresetLeft = ((m_desktopUeWin.WorkingScreen.WorkingArea.Right / m_desktopUeWin.dpi) - m_desktopUeWin.ActualWidth + (m_desktopUeWin.ActualWidth - m_desktopUeWin.UEImage.ActualWidth) / 2) * m_desktopUeWin.dpi - gapFromLeft;
            return topRightPresetLeft;
        }

        /// <summary>
        /// Centres the window in the working area in WPF units and then adds the area's left edge;
        /// it returns 0 when the window or its WorkingScreen is null. Example: Width 1920, dpi
        /// 1.25, ActualWidth 400, Left 0 gives 768 − 200 + 0 = 568.
        /// </summary>
        public double PresetMiddleComputation(System.Drawing.Rectangle currentScreenRec)
        {
            double centerPresetLeft = 0;
            if (m_desktopUeWin != null && m_desktopUeWin.WorkingScreen != null)
            {
                centerPresetLeft = (m_desktopUeWin.WorkingScreen.WorkingArea.Width / m_desktopUeWin.dpi) / 2 - m_desktopUeWin.ActualWidth / 2 + m_desktopUeWin.WorkingScreen.WorkingArea.Left;
            }

            return centerPresetLeft;
        }

        /// <summary>
        /// The centred offset is scaled back by dpi before the pixel left edge is added. Example:
        /// (768 − 200) × 1.25 + 0 = 710; on a second monitor whose area starts at 1920, the result
        /// is 2630.
        /// </summary>
        public double SetToMiddle()
        {
            double centerPresetLeft = 0;
            if (m_desktopUeWin != null && m_desktopUeWin.WorkingScreen != null)
            {
                centerPresetLeft = ((m_desktopUeWin.WorkingScreen.WorkingArea.Width / m_desktopUeWin.dpi) / 2 - m_desktopUeWin.ActualWidth / 2) * m_desktopUeWin.dpi + m_desktopUeWin.WorkingScreen.WorkingArea.Left;
            }

            return centerPresetLeft;
        }

        /// <summary>
        /// Starts at the working area's left edge and pulls the window left by half its margin
        /// around UEImage, then adds the gap. Example: Left 0, ActualWidth 400, image 300 gives 0 −
        /// 50 + 20 = −30, so the window extends past the edge while the image keeps the gap.
        /// </summary>
        public double PresetLeftComputation(System.Drawing.Rectangle currentScreenRec)
        {
            App app = System.Windows.Application.Current as App;
            double gapFromLeft = m_desktopUeWin.ActualWidth / 20;

            double topLeftPresetLeft = m_desktopUeWin.WorkingScreen.WorkingArea.Left - (m_desktopUeWin.ActualWidth - (m_desktopUeWin.UEImage.ActualWidth)) / 2 + gapFromLeft;
            return topLeftPresetLeft;
        }

        /// <summary>
        /// Because of operator precedence, only the half margin is multiplied by dpi; Left and the
        /// gap are used as they are. Example: 0 − 50 × 1.25 + 20 = −42.5. Preset slot 3 stores this
        /// as Left.
        /// </summary>
        public double SetToLeft()
        {
            App app = System.Windows.Application.Current as App;
            double gapFromLeft = m_desktopUeWin.ActualWidth / 20;

            double topLeftPresetLeft = m_desktopUeWin.WorkingScreen.WorkingArea.Left - (m_desktopUeWin.ActualWidth - (m_desktopUeWin.UEImage.ActualWidth)) / 2 * m_desktopUeWin.dpi + gapFromLeft;
            return topLeftPresetLeft;
        }

        double topCustomPreset = 0;
        /// <summary>
        /// A value of zero or less means no custom top, and PresetPredefined then falls back to
        /// PresetTopComputation.
        /// </summary>
        public double TopCustomPreset
        {
            get
            {
                return topCustomPreset;
            }
            set
            {
                topCustomPreset = value;
            }
        }
        /// <summary>
        /// Places the window's bottom at the working area's bottom in WPF units, then moves it down
        /// by DesktopUe.UEGapExperiment divided by dpi. Example: Bottom 1080, dpi 1.25,
        /// ActualHeight 300 gives 864 − 300 + gap/1.25; unlike the Left setters, this result is not
        /// multiplied back by dpi.
        /// </summary>
        public double PresetTopComputation(System.Drawing.Rectangle currentScreenRec)
        {
            App app = System.Windows.Application.Current as App;
            double topTopPresetTop = m_desktopUeWin.WorkingScreen.WorkingArea.Bottom / m_desktopUeWin.dpi - m_desktopUeWin.ActualHeight + DesktopUe.UEGapExperiment / m_desktopUeWin.dpi;
            return topTopPresetTop;
        }

        /// <summary>
        /// Rebuilds one of the four built-in layouts and persists it: slots 0 and 1 use
        /// SITTING_COOL_SCALE at the right and the middle, slots 2 and 3 use MAX_UE_SCALE at the
        /// right and the left, and each slot stores the current dpi with its position.
        /// Layouts[index] is read before the switch, so an index outside the collection fails
        /// there, while an in-range index with no case only gets IsDefault set.
        /// </summary>
        public void PresetPredefined(int index, System.Drawing.Rectangle currentScreenRec)
        {
            // Computes WorkingScreen on demand, because the right, left and top helpers
            // dereference it without a null check.
            if (m_desktopUeWin.WorkingScreen == null)
            {
                m_desktopUeWin.ComputeToWorkWithUeScreen();
            }
            double topTopPresetTop = TopCustomPreset <= 0 ? PresetTopComputation(m_desktopUeWin.WorkingScreen.WorkingArea) : TopCustomPreset;

            Settings.Default.CustomLayouts.Layouts[index].IsDefault = true;
            switch (index)
            {
                case 0:
                    Settings.Default.CustomLayouts.Layouts[0].Scale = SITTING_COOL_SCALE;
                    Settings.Default.CustomLayouts.Layouts[0].Left = SetToRight();
                    Settings.Default.CustomLayouts.Layouts[0].Top = topTopPresetTop;
                    Settings.Default.CustomLayouts.Layouts[0].DPI = m_desktopUeWin.dpi;
                    break;
                case 1:
                    Settings.Default.CustomLayouts.Layouts[1].Scale = SITTING_COOL_SCALE;
                    Settings.Default.CustomLayouts.Layouts[1].Left = SetToMiddle();
                    Settings.Default.CustomLayouts.Layouts[1].Top = topTopPresetTop;
                    Settings.Default.CustomLayouts.Layouts[1].DPI = m_desktopUeWin.dpi;
                    break;
                case 2:
                    Settings.Default.CustomLayouts.Layouts[2].Scale = DesktopUe.MAX_UE_SCALE;
                    Settings.Default.CustomLayouts.Layouts[2].Left = SetToRight();
                    Settings.Default.CustomLayouts.Layouts[2].Top = topTopPresetTop;
                    Settings.Default.CustomLayouts.Layouts[2].DPI = m_desktopUeWin.dpi;
                    break;
                case 3:
                    Settings.Default.CustomLayouts.Layouts[3].Scale = DesktopUe.MAX_UE_SCALE;
                    Settings.Default.CustomLayouts.Layouts[3].Left = SetToLeft();
                    Settings.Default.CustomLayouts.Layouts[3].Top = topTopPresetTop;
                    Settings.Default.CustomLayouts.Layouts[3].DPI = m_desktopUeWin.dpi;
                    break;
            }

            // A single Save after the switch writes IsDefault and the new values together.
            Settings.Default.Save();
        }

        #region "Effect"

        /// <summary>
        /// Creates one effect per live effect name, wraps each in EffectItemData, adds it to the
        /// observable list, then selects the first, which resets it and hands it to the live
        /// controller. When there are no names, index 0 is out of range and nothing is selected.
        /// </summary>
        public void InitEffects()
        {
            List<string> effect_names = psy.WEffectsFactory.GetLiveEffectNames();
            foreach (var name in effect_names)
            {
                var effect = psy.WEffectsFactory.CreateEffect(name);
                EffectItemData item = new EffectItemData(effect, name);
                EffectItems.Add(item);
            }

            SetSelectedEffect(0);
        }

        /// <summary>
        /// Lower-cases the name and checks it for any of a fixed set of substrings, so the match
        /// ignores case and allows surrounding text; a null or empty name returns false.
        /// </summary>
        private bool HasSupportMultiUser(string camera_name)
        {
            if (string.IsNullOrEmpty(camera_name))
            {
                return false;
            }

            string name = camera_name.ToLower();
            return name.Contains("asus xtion") || name.Contains("kinect") || name.Contains("primesense") || name.Contains("intel realsense 415");
        }

        /// <summary>
        /// Thread safe to use CheckEnableMultiUser
        /// </summary>
        private void CheckEnableMultiUser(bool b)
        {
            // Off the UI thread, the call is queued with BeginInvoke and returns at once, so the
            // checkbox changes later and asynchronously.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => CheckEnableMultiUser(b)));
                return;
            }

            if (enableMultiUserMode_chk != null)
            {
                if (enableMultiUserMode_chk.IsChecked != b)
                {
                    enableMultiUserMode_chk.IsChecked = b;
                }
            }

        }

        // Thread safe method to toggle the control
        public void EnableMultiPersonSupportControl(bool b)
        {
            // Same dispatcher hop as CheckEnableMultiUser; both the toggle and the checkbox are
            // then changed on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => EnableMultiPersonSupportControl(b)));
                return;
            }

            enableMultiUserMode_chk.IsAnimatedToggleButtonEnable = b;

            // Disabling also forces the multi-user checkbox off, so it cannot stay checked while
            // unavailable.
            if (!b)
            {
                CheckEnableMultiUser(false);
            }

        }

        // Thread safe method to toggle the control's enable state
        public void EnableGUIControl(FlatMenuToggleButton control, bool b)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => EnableGUIControl(control, b)));
                return;
            }

            // The control stays enabled either way; b only reaches IsAnimatedToggleButtonEnable,
            // and both branches end up assigning b to it.
            control.IsEnabled = true;
            if (!b)
            {
                control.IsAnimatedToggleButtonEnable = b;
            }
            else
            {
                control.IsAnimatedToggleButtonEnable = true;
            }


        }

        /// <summary>
        /// Disposes each effect created by InitEffects and empties the list; mSelectedEffectData is
        /// not cleared here and still refers to its item.
        /// </summary>
        public void CleanUpEffects()
        {
            if (EffectItems != null)
            {
                foreach (var data in EffectItems)
                {
                    var effect = data.Source;
                    effect.Dispose();
                }
                EffectItems.Clear();
            }
        }

        public IList<EffectItemData> EffectItems
        {
            get
            {
                // Created lazily on first access as an ObservableCollection, so bindings see every
                // Add and Clear.
                return mEffectItems ?? (mEffectItems = new System.Collections.ObjectModel.ObservableCollection<EffectItemData>());
            }
        }

        public EffectItemData SelectedEffectData
        {
            get
            {
                return mSelectedEffectData;
            }
            set
            {
                // Choosing the item already selected returns early, so that effect is neither
                // reset nor re-sent. A new non-null item is reset before SetEffect so it starts
                // fresh, and null only clears the selection.
                if (mSelectedEffectData == value)
                {
                    return;
                }

                mSelectedEffectData = value;
                if (value != null)
                {
                    var effect = mSelectedEffectData.Source;
                    effect.Reset();
                    m_liveController.SetEffect(effect);
                }

                OnPropertyChanged("SelectedEffectData");
            }
        }


        public void SetSelectedEffect(int index)
        {
            // Out-of-range indexes are ignored, and so is any index when the list is empty.
            if (index >= 0 && index < EffectItems.Count)
            {
                SelectedEffectData = EffectItems.ElementAt(index);
            }
        }

        /// <summary>
        /// Only records the flag in _toggleUE.
        /// </summary>
        public void EnableUEclick(bool b)
        {
            _toggleUE = b;
        }

        #endregion

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            var app = System.Windows.Application.Current as App;
            app.ExitTheApp();
        }

        public bool IsRecording()
        {
            // From another thread, the toggle is read through a blocking Dispatcher.Invoke;
            // IsChecked.Value throws if the toggle is in its indeterminate null state.
            bool isRecoding = false;

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    isRecoding = toggle_record_btn.IsChecked.Value;
                }));
            }
            else
            {
                isRecoding = toggle_record_btn.IsChecked.Value;
            }

            return isRecoding;
        }

        public bool IsStreaming()
        {
            // Unlike IsRecording, this reads the toggle directly, so it must run on the UI thread,
            // since WPF controls throw when accessed from other threads.
            return toggle_stream_btn.IsChecked.Value;
        }

        public bool IsShowingUE()
        {
            // The UE counts as shown while its toggle is unchecked.
            return !ToggleUeBtnChecked;
        }

        /// <summary>
        /// Stores the two live controllers first, then enumerates cameras and builds the XAML tree
        /// before any named control below is touched.
        /// </summary>
        public ControlPanel(NuvixaLiveController controller, IRalbeRex cloud, psy.WLiveController liveController, DesktopUe desktopUeWin, string navigateUri, string meetingId, bool animateQuestionMark)
        {
            this.m_nxLiveController = controller;
            this.m_liveController = liveController;

            ReenumerateCameras(0);
            this.IsHotKeyEnabled = false;
            this.InitializeComponent();

            // Initialize data context
            this.DataContext = this;

            // Setup that needs a completed layout is left to ControlPanelLoaded.
            this.Loaded += ControlPanelLoaded;

            #region Update language combo box
            var lang = Settings.Default.Language;
            LangComboBox.Items.Add("English");
            LangComboBox.Items.Add("日本語/ Japanese");
            LangComboBox.Items.Add("한국어/ Korean");

            // Maps the saved culture code to a combo index: ja-jp gives 1, ko-kr gives 2, and
            // anything else, including an empty value, gives English at 0. The order of the Add
            // calls above must match these indexes.
            switch (lang)
            {
                case "ja-jp":
                    LangComboBox.SelectedIndex = 1;
                    break;
                case "ko-kr":
                    LangComboBox.SelectedIndex = 2;
                    break;
                default:
                    LangComboBox.SelectedIndex = 0;
                    break;
            }

            settings_ChoosenLauncherMode.IsChecked = Settings.Default.RememberLauncherMode;
            #endregion

            this.m_nxCloud = cloud;
            this.m_desktopUeWin = desktopUeWin;
            this.m_navigateUri = navigateUri;
            this.m_meetingId = meetingId;
            // Appends "remote" as plain text, so navigateUri must be absolute and end where the
            // segment belongs, e.g. a base ending in "/" yields ".../remote". A null base yields
            // just "remote", which the Uri constructor rejects as not absolute.
            this.DownloadUri = new Uri(navigateUri + "remote");
            meetingSelector.SetParent(controller, cloud);

            // The roster list binds to this collection, so later changes to it update the list.
            m_rosterCollection = new System.Collections.ObjectModel.ObservableCollection<ListViewItem>();

            MeetingInfo.RosterList.ItemsSource = m_rosterCollection;


            // Initial the offline license activation handlers
            InitBackgroundWorker();

            InitializeComponent();

            // For localization
            _licenseEndedBtnText = LocalText.Lang.Mp_UpgradePlan;
            // Localizes the license texts before UpdateUIForOfflineActivation runs.
            _licenseEndedGuide = LocalText.Lang.Expired_Trial_Notif;
            _licenseEndedText = LocalText.Lang.Expired_Trial;
            LicenseRemainDaysFormat = LocalText.Lang.Mp_LicenseNotif;

            UpdateUIForOfflineActivation();

            #region add shortcut for triggering mic failure manually
            // Ctrl+Shift+Q and Ctrl+Shift+W map through the MicFailLongPause and MicFailShortPause
            // commands; the input bindings link keys to commands, and the command bindings below
            // attach the handlers, so both sets are needed.
            InputBinding m_Q_LongPauseBinding = new InputBinding
                (MicFailLongPause, new KeyGesture(Key.Q, ModifierKeys.Control | ModifierKeys.Shift));

            InputBinding m_W_ShortPauseBinding = new InputBinding
                (MicFailShortPause, new KeyGesture(Key.W, ModifierKeys.Control | ModifierKeys.Shift));

            this.InputBindings.Add(m_Q_LongPauseBinding);
            this.InputBindings.Add(m_W_ShortPauseBinding);

            CommandBinding binding_Q_Trigger = new CommandBinding(MicFailLongPause);

            binding_Q_Trigger.Executed += TriggerMicFailLongPause;

            CommandBinding binding_W_Trigger = new CommandBinding(MicFailShortPause);

            binding_W_Trigger.Executed += TriggerMicFailShortPause;

            this.CommandBindings.Add(binding_Q_Trigger);
            this.CommandBindings.Add(binding_W_Trigger);

            #endregion

            // Bind the list name for the expander window
            ExpanderStackPanel.DataContext = new ExpanderListViewModel();

            UpdateMicList(true);
            setEventHandlers();

            m_animateQuestionMark = animateQuestionMark;
            if (animateQuestionMark)
            {
                AnimateQuestionMark();
            }

            // Notifications wait here, ordered by priority; HandleUserNotification takes the Max
            // on each pass.
            _pendingNotifications = new Nuvixa.PriorityQueue<nxUserNotification>(50);
            _currrentNotificationWindow = null;
            // The desktop composition state is read straight into _useWithHangOuts and mirrored by
            // the checkbox.
            WinAPI.DwmIsCompositionEnabled(out _useWithHangOuts);

            useWithHangOuts_chk.IsChecked = _useWithHangOuts;

            enableMultiUserMode_chk.IsChecked = Settings.Default.EnableMultiUser;

            // Mirroring and UE feedback are pushed only when a live controller was supplied.
            if (m_liveController != null)
            {
                m_liveController.SetMirror(Settings.Default.EnableMirroring);

                if (ToggleHintBtnChecked)
                {
                    m_liveController.SetUeFeedback(true);
                }
            }

            // Assigning through the property also writes the value back to Settings and saves it.
            RecordedLocation = Settings.Default.RecordedFileLocation;

            // Checks the backing field just set. An empty saved path falls back to the user's
            // Videos folder, and if that lookup throws, the text "Not available" is stored instead
            // and also persisted by the setter.
            if (string.IsNullOrEmpty(recordedLocation))
            {
                try
                {
                    RecordedLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

                    Settings.Default.RecordedFileLocation = recordedLocation;
                    Settings.Default.Save();
                }
                catch
                {
                    RecordedLocation = "Not available";
                }
            }

            #region Move from LauncherPanel

            dispatcherTimerPresetExMenu.Tick += new EventHandler(dispatcherTimerPresetExMenu_Tick);
            dispatcherTimerPresetExMenu.Interval = new TimeSpan(0, 0, 0, 0, 400);

            // Missing layout objects are created and saved before m_PresetMixMap reads Layouts[0]
            // through [3] below.
            if (Settings.Default.CustomLayouts == null)
            {
                Settings.Default.CustomLayouts = new CustomLayouts();
                Settings.Default.Save();
            }

            if (Settings.Default.CurrentUeLayout == null)
            {
                Settings.Default.CurrentUeLayout = new UeLayout();
                Settings.Default.Save();
            }

            // In the upgrade case the preset map stays empty and no UE scale is restored here.
            if (!App.IsUpgradeCase)
            {

                m_PresetMixMap.Add(0, new ArrayList() { preset_p1_hover_menu, preset_p1, Settings.Default.CustomLayouts.Layouts[0], "CustomLayout1" });
                m_PresetMixMap.Add(1, new ArrayList() { preset_p2_hover_menu, preset_p2, Settings.Default.CustomLayouts.Layouts[1], "CustomLayout2" });
                m_PresetMixMap.Add(2, new ArrayList() { preset_p3_hover_menu, preset_p3, Settings.Default.CustomLayouts.Layouts[2], "CustomLayout3" });
                m_PresetMixMap.Add(3, new ArrayList() { preset_p4_hover_menu, preset_p4, Settings.Default.CustomLayouts.Layouts[3], "CustomLayout4" });

                // A stored scale of -1 means none was saved; the else branch then gives both the
                // saved layout and the window SITTING_COOL_SCALE.
                if (Settings.Default.CurrentUeLayout != null
                    && Settings.Default.CurrentUeLayout.Scale != -1)
                {
                    m_desktopUeWin.UeScale = Settings.Default.CurrentUeLayout.Scale;
                }
                else
                {
                    // Set default UE Scale on first launch
                    if (Settings.Default.CurrentUeLayout == null)
                    {
                        Settings.Default.CurrentUeLayout = new UeLayout();
                    }

                    Settings.Default.CurrentUeLayout.Scale = m_desktopUeWin.UeScale = SITTING_COOL_SCALE;

                }
                _isPersonaSizeChanged = true;
            }
            #endregion
            // The slider and background toggle bind to the desktop UE window's properties, not to
            // the panel.
            UEslider.DataContext = toggle_bg_btn.DataContext = m_desktopUeWin;
            var app = System.Windows.Application.Current as App;
            app.MakeUnexpectedWindowsCollapsed();
        }

        bool isTrialLicense = true;
        bool enableLicenseNotification = false;
        double infoPanelHeight = 100.0, infoPanelRestHeight = 100.0;
        string updateVersionNotice = "A new version is available";
        bool licenseIsOver = false, hasNewVersion = false;
        bool toggleUeBtnChecked = true;
        bool videoUnCheckedEnable = true;
        bool videoUnChecked = true;
        bool videoOnOffEnabled = false;

        #region UE speed text

        /// <summary>
        /// Twenty-one labels from 0 to 2.0 in 0.1 steps, so list index i holds the label for i/10;
        /// for example, index 15 is "1.5".
        /// </summary>
        private List<string> _latencyList = new List<string>()
        {
            "0", "0.1", "0.2", "0.3", "0.4", "0.5", "0.6", "0.7", "0.8", "0.9",
            "1.0", "1.1", "1.2", "1.3", "1.4", "1.5", "1.6", "1.7", "1.8", "1.9", "2.0"
        };

        #endregion

        /// <summary>
        /// -1 means no preset index is current.
        /// </summary>
        private int currentPresetsXIndex = -1;

        private bool isDecoderEnable = true;
        string testingMsg = "";
        string decoderName = "";

        /// <summary>
        /// Formatted as hours:minutes:seconds, starting at zero.
        /// </summary>
        private string recordedLength = "00:00:00";
        public string RecordedLength
        {
            get
            {
                return recordedLength;
            }
            set
            {
                recordedLength = value;
                OnPropertyChanged("RecordedLength");
            }
        }

        /// <summary>
        /// Every assignment saves Settings immediately, so frequent updates each cost a settings
        /// write.
        /// </summary>
        public string RecordedLocation
        {
            get
            {
                return recordedLocation;
            }
            set
            {
                recordedLocation = value;
                Settings.Default.RecordedFileLocation = recordedLocation;
                Settings.Default.Save();

                OnPropertyChanged("RecordedLocation");
            }
        }

        public Uri DownloadUri
        {
            // Backed by DownloadUriProperty, so bindings and styles see changes made through
            // SetValue.
            get { return (Uri)GetValue(DownloadUriProperty); }
            set { SetValue(DownloadUriProperty, value); }
        }

        bool mCameraStarted = false;

        /// <summary>
        /// Separate lock objects let camera state, camera-change queueing and camera-list updates
        /// be guarded independently.
        /// </summary>
        object _cameraStateLock = new object();
        object _queueCameraChangeLock = new object();

        object _queueUpdateCameraListLock = new object();

        private string _currRes = "";
        private readonly object syncObject = new object();
        private bool isRefreshingCamera = false;
        private bool ueSliderWaitState = false;
        ContentControl m_CurrentHoverMenu = null;

        private bool _isShowAvatarEnable = true;

        /// <summary>
        /// Created with one slot, so at most one holder can be inside avatar window creation at a
        /// time.
        /// </summary>
        SemaphoreSlim createAvatarWindowLock = new SemaphoreSlim(1, 1);

        bool _useWithHangOuts = false;

        bool _IsEnabledSwitchToStudioButton = true;
        #region "Controller events"

        /// <summary>
        /// Subscribes to network availability and controller signals; it is called once from the
        /// constructor, and calling it again would subscribe each handler twice.
        /// </summary>
        private void setEventHandlers()
        {
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkAvailabilityChanged);

            MeetingInfo.setController(this.m_nxLiveController);
            meetingSelector.BeforeCountdown += new Action(meetingSelector_BeforeCountdown);

            m_nxLiveController.SignalBroadcastStarted += new Action<string>(this.m_nxLiveController_SignalBroadcastStarted);
            m_nxLiveController.SignalBroadcastEnded += new Action(this.m_nxLiveController_SignalBroadcastEnded);
            m_nxLiveController.SignalBroadcastError += new Action<string>(this.m_nxLiveController_SignalBroadcastError);
            m_nxLiveController.SignalRecordError += new Action<string>(this.m_nxLiveController_SignalRecordError);
            m_nxLiveController.SignalAudioInputError += new Action<string>(this.m_nxLiveController_SignalAudioInputError);
            m_nxLiveController.SignalLowDiskWarning += new Action(this.m_nxLiveController_SignalLowDiskWarning);
            m_nxLiveController.SignalDummyWarning += new Action(this.m_nxLiveController_SignalDummyWarning);
            m_nxLiveController.SignalDummyFatalError += new Action(this.m_nxLiveController_SignalDummyFatalError);
            m_nxLiveController.SignalStopEvent += new Action(m_nxLiveController_SignalStopEvent);
        }

        private void m_nxLiveController_SignalStopEvent()
        {
            // On the UI thread: resets the record and stream UI, stops an active broadcast with
            // true passed to Stop, then closes the window.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                StopRecordStreamUI();
                if(m_nxLiveController.IsBroadcasting())
                {
                    m_nxLiveController.Stop(true);
                }
                Close();

            }));
        }

        /// <summary>
        /// Priority 2 is the level for which HandleUserNotification cancels any open notification
        /// window; no yes/no answer is asked.
        /// </summary>
        private void m_nxLiveController_SignalDummyFatalError()
        {
            var notification = new nxUserNotification(nxUserNotificationKind.kLowFrameRate_DummyError);
            notification.needYesNoAnswer = false;
            notification.priority = 2;

            this.Dispatcher.BeginInvoke((Action)(() => HandleUserNotification(notification)));
        }

        private void m_nxLiveController_SignalDummyWarning()
        {
            var notification = new nxUserNotification(nxUserNotificationKind.kBadAudio_DummyWarning);
            notification.priority = 0;

            this.Dispatcher.BeginInvoke((Action)(() => HandleUserNotification(notification)));
        }


        /// <summary>
        /// Queues the notification; priority 2 first cancels an open window. If a window is still
        /// open, the method returns and leaves the item queued. Otherwise it loops while items
        /// remain, and shows a box only while recording or when the incoming notification is a
        /// record error.
        /// </summary>
        private void HandleUserNotification(nxUserNotification notification)
        {
            _pendingNotifications.Add(notification);

            if (notification.priority == 2)
            {
                if (this._currrentNotificationWindow != null)
                    this._currrentNotificationWindow.Cancel();
            }

            if (this._currrentNotificationWindow != null)
                return;

            while (_pendingNotifications.Count != 0)
            {
                nxUserNotification nextNotification = _pendingNotifications.Max();

                if (m_nxLiveController.IsRecording() || notification.kind == nxUserNotificationKind.kRecordError)
                {
                    ShowMessageBoxEventArgs window = null;

                    if (ShowMessageBoxEvent != null)
                    {
                        // The kind comes from the incoming notification, while the answer mode,
                        // description and discard flag come from the queue's top item.
                        window = new ShowMessageBoxEventArgs(notification.kind, nextNotification.needYesNoAnswer, nextNotification.description, nextNotification.discardTake);
                        ShowMessageBoxEvent(this, window);
                    }

                    this._currrentNotificationWindow = null;

                    // When the box was not cancelled and the answer was yes, or no answer was
                    // needed, an active recording is stopped through the record button path and
                    // the whole queue is cleared.
                    if (window != null && !window.WasCanceled && (window.Result == true || nextNotification.needYesNoAnswer == false))
                    {
                        if (m_nxLiveController.IsRecording())
                        {
                            ButtonClicked(toggle_record_btn.Name);
                            StopRecordStreamUI();
                        }
                        _pendingNotifications.Clear();
                    }
                }
            }
        }

        private void m_nxLiveController_SignalBadAudioWarning(string obj)
        {
            var notification = new nxUserNotification(nxUserNotificationKind.kBadAudio_Warning);
            // A newline is appended so the text ends on its own line in the message.
            notification.description = obj + "\n";
            notification.priority = 0;

            this.Dispatcher.BeginInvoke((Action)(() => HandleUserNotification(notification)));
        }

        private void m_nxLiveController_SignalLowFrameRateWarning()
        {
            var notification = new nxUserNotification(nxUserNotificationKind.kLowFrameRate_Warning);
            notification.priority = 0;

            this.Dispatcher.BeginInvoke((Action)(() => HandleUserNotification(notification)));

        }

        private void m_nxLiveController_SignalLowDiskWarning()
        {
            var notification = new nxUserNotification(nxUserNotificationKind.kLowDisk);
            notification.priority = 0;

            this.Dispatcher.BeginInvoke((Action)(() => HandleUserNotification(notification)));

        }

        /// <summary>
        /// The discardTake flag passes through unchanged to the message box arguments.
        /// </summary>
        private void m_nxLiveController_SignalNoDiskSpaceError(bool discardTake)
        {
            var notification = new nxUserNotification(nxUserNotificationKind.kNoDiskSpaceError);
            notification.priority = 2;
            notification.needYesNoAnswer = false;
            notification.discardTake = discardTake;

            this.Dispatcher.BeginInvoke((Action)(() => HandleUserNotification(notification)));
        }

        private void m_nxLiveController_SignalRecordError(string err)
        {
            var notification = new nxUserNotification(nxUserNotificationKind.kRecordError);
            notification.description = err;
            notification.needYesNoAnswer = false;
            notification.priority = 2;

            this.Dispatcher.BeginInvoke((Action)(() => HandleUserNotification(notification)));

        }

        /// <summary>
        /// A busy app cancels the close. Otherwise _closing is set, and the exit button's name is
        /// sent through ButtonClicked only when the app closes together with the panel. The
        /// heartbeat timer is removed whenever app is not null.
        /// </summary>
        protected void ControlPanel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsAppBusy())
            {
                e.Cancel = true;
                return;
            }

            this._closing = true;
            if (this.ButtonClicked != null)
            {
                if (app != null && app.CloseAppWhenCloseCtrlPanel)
                {
                    ButtonClicked.Invoke(exit_btn.Name);
                }
            }

            if (app != null)
            {
                app.RemoveHearbeatTimer();
            }
        }

        protected void ControlPanel_Activated(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Re-dispatched to the UI thread first; NetworkChanged subscribers hear the new state
        /// before local handling. A loss hides the meeting selector and ends an active broadcast
        /// through the same handler the controller's broadcast-ended signal uses.
        /// </summary>
        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => NetworkAvailabilityChanged(sender, e)));
                return;
            }

            if (NetworkChanged != null)
            {
                NetworkChanged(e.IsAvailable);
            }

            if (e.IsAvailable)
            {
                _networkAvailable = true;
            }
            else
            {
                _networkAvailable = false;
                meetingSelector.Visibility = Visibility.Collapsed;
                if (m_nxLiveController.IsBroadcasting())
                {
                    m_nxLiveController_SignalBroadcastEnded();
                }
            }
        }

        /// <summary>
        /// Handler for the Ctrl+Shift+Q command binding; forwards straight to the controller's
        /// long-pause trigger.
        /// </summary>
        private void TriggerMicFailLongPause(Object obSender, ExecutedRoutedEventArgs e)
        {
            m_nxLiveController.TriggerMicLongPause();
        }

        /// <summary>
        /// Handler for the Ctrl+Shift+W command binding; forwards to the controller's
        /// many-short-pauses trigger.
        /// </summary>
        private void TriggerMicFailShortPause(Object obSender, ExecutedRoutedEventArgs e)
        {
            m_nxLiveController.TriggerMicManyShortPause();
        }
        #endregion
    }

}
