using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;

using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using LiveResources;
using System.Windows.Media.Animation;
 

using Launcher.LocalText;

using CaptureSampleCore;
using Launcher.Manager;
using Launcher.Properties;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for DesktopUe.xaml
    /// </summary>
    /// 
    public class DesktopUe : Window , INotifyPropertyChanged
    {
        public double CameraImageWidth;
        public double CameraImageHeight;

        protected psy.WLiveController _liveController;

        private const double DEFAULT_UE_SCALE = 20;


        /// <summary>
        /// 用這個來存 Layout.
        /// 成員的 Index 與 ControlPanel 裡面的 lstPresets 是一對一的關係喔。注意！！要記得同步更新
        /// </summary>
        protected List<ImageRadioButton> lstPresets;
        public static int UEGapExperiment = 10; // Used ONLY in this file, easier to tweak

        // These three should be kept in sync with the value in the customized button control!
        // 1. my_new_round_image_template.xaml, 2. prototypeActionButton.xaml/prototypeButton.xaml 3. Stategic Partner's actionButton.xaml
        public static double  MIN_UE_SCALE = 5, //  tuned on 3840x2160, 2880x1620 for 10.5", 15", 17", 20"
                        MAX_UE_SCALE = 20, // tuned 3840x2160, 2880x1620 for 10.5", 15", 17", 20"
                        MAX_UE_SCALE_FRACTION = 0.7;
        protected Blue.Windows.StickyWindow _stickyWindow;
        protected IntPtr _fgWin;

        protected IntPtr _desktopHandle;
        protected IntPtr _shellHandle;
       

        #region PositionRadioButton
        public enum PositionRadioButton
        {
            preset_position_left,
            preset_position_middle,
            preset_position_right,
            None
        }
        #endregion

        #region PresetRadioButton
        public enum PresetRadioButton
        {
            preset_p1,
            preset_p2,
            preset_p3,
            preset_p4,
            None
        }
        #endregion

        public System.Windows.Thickness PRESETX_MARGIN_LEFT = new Thickness(-32, 16, 0, 0);
        public System.Windows.Thickness PRESETX_MARGIN_MIDDLE = new Thickness(0, 16, 0, 0);
        public System.Windows.Thickness PRESETX_MARGIN_RIGHT = new Thickness(32, 16, 0, 0);

        // WPF float 1*1 ~ 1280*720 but actually it's 2*2~2560*1440
        private double _max_height = 720;
        private double _max_width = 1280;
        public double _actually_height = 720;
        public double _actually_width = 1280;
        protected Storyboard sb = new Storyboard();

        public event UeWorkingScreenChangedHandler UeWorkingScreenChanged;
        /// <summary>
        /// Ue working screen changed's event handler
        /// Event argument's related class
        /// </summary>
        /// <param name="oldScreen"></param>
        /// <param name="newScreen"></param>
        public delegate void UeWorkingScreenChangedHandler(System.Windows.Forms.Screen oldScreen,System.Windows.Forms.Screen newScreen);

        /// <summary>
        /// local variable used to hold previous screen 
        /// </summary>
        private System.Windows.Forms.Screen _prevUeScreen = null;


        bool mShowSilhouette = true;
        bool mShowFeedback = true;
        bool mShowFeedbackMessage = true;

        public double dpi = 0;
        public System.Windows.Forms.Screen WorkingScreen = null;

        public DesktopUe()
        {
            this.SizeChanged += DesktopUe_SizeChanged;
            DpiChanged += DesktopUe_DpiChanged;
        }

        //This function used to reset DPI ,Window size, Position to accommodate 
        //current working screen
        public void SetFPS(uint fps) {
            //no need to change DirtyRectRefreshTime if >25
            const int FPS30 = 33;

            if (fps <= 15)
                DirtyRectRefreshTime = FPS30 * 2;
            else if (fps <= 20)
                DirtyRectRefreshTime = 50; // 50ms
            else if (fps <= 25)
                DirtyRectRefreshTime = 40; // 40ms
            else // FPS30
                DirtyRectRefreshTime = FPS30;
        }

        #region Properties
        public int DirtyRectRefreshTime { get; set; }
        public double MaxUeScale
        {
            get
            {
                return MAX_UE_SCALE;
            }
        }

        public double MinUeScale
        {
            get
            {
                return MIN_UE_SCALE;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether UI controls needing authorization should be enabled.
        /// true if showing controls, otherwise; false, to hide controls
        /// </summary>
        public virtual bool ShowingUE
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a UI element that is the display of the rendered 3D avatar image.
        /// </summary>
        public virtual FrameworkElement UEImage
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the element hosting the 3D avatar image
        /// </summary>
        public virtual Grid UEContainer
        {
            get { return null; }

        }

        /// <summary>
        /// Gets or sets the 3D avatar image buffer.
        /// </summary>
        public virtual System.Windows.Media.Imaging.BitmapSource DisplayedImage { get; set; }

        /// <summary>
        /// Gets or sets the pointer to the unmanaged 3D avatar image buffer.
        /// </summary>
        public virtual long DisplayedImageRawPtr { get; set; }

        /// <summary>
        /// Gets or sets the 3D avatar image buffer (in System.String format).
        /// </summary>
        public virtual string DisplayedMessage { get; set; }
        #endregion



        #region Virtual functions (exposes simulate3D UE abstraction layer)
        /// <summary>
        /// Hides the avatar silhouette placeholder that is displayed when the client is in a disconnected state and is waiting for the 3D render engine to reconnect.
        /// </summary>
        public virtual void HideSilhouette() { }

        public virtual void ShowResolutionChangeDialog(bool isShow) { }
        public virtual Visibility GetResolutionDialogState() { return Visibility.Hidden; }

        public virtual void ShowVideoHintDialog(bool isShow) { }
        public virtual Visibility GetVideoHintDialogState() { return Visibility.Hidden; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public BitmapSource SilhouetteSource
        {
            get { return _silhouetteSource; }
            set
            {
                _silhouetteSource = value;
                OnPropertyChanged("SilhouetteSource");
            }
        }
        #endregion

        #region Support routines 
        #region Handling Dragging

        /// <summary>
        /// This function helps to move window
        /// </summary>
        /// <param name="hWnd">handler to be moved</param>
        /// <param name="x">new x position</param>
        /// <param name="y">new y position</param>
        /// <param name="nWidth">new weight</param>
        /// <param name="nHeight">new height</param>
        /// <param name="BRePaint">new bRePaint</param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool BRePaint);

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        private BitmapSource _silhouetteSource; // cached silhouette

        private double mUeScale; // cached Scale value
        /// <summary>
        /// Gets or sets the scale % of the avatar image.
        /// </summary>
        public double UeScale
        {
            get
            {
                return mUeScale;
            }
            set
            {
                if (mUeScale == value)
                {
                    return;
                }
                mUeScale = value;
                ScaleUeDimensions(value);
                OnPropertyChanged("UeScale");
            }
        }

        public virtual void RestoreStartupPositionSize()
        {
            // get the size and position of the UE
            App app = (App)System.Windows.Application.Current;
            bool isFromSetting = false;
            if (Settings.Default.CurrentUeLayout != null && Settings.Default.CurrentUeLayout.Scale != -1 && Settings.Default.CurrentUeLayout.Top != -1)
            {
                // Set the UE position
                Left = Settings.Default.CurrentUeLayout.Left;
                Top = Settings.Default.CurrentUeLayout.Top;

                UeScale = Settings.Default.CurrentUeLayout.Scale;
                if (!app.CurrentUeScreenRec.Contains(new System.Drawing.Point((int)(Left + this.Width / 2), (int)(Top + this.Height / 2 + UEImage.Height / 3))))
                {

                    isFromSetting = false;
                }
                else
                {
                    isFromSetting = true;
                }
            }
            if (!isFromSetting)
            {
                app.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UeScale = ControlPanel.SITTING_COOL_SCALE;

                    app.m_newControlPanel.PresetPredefined(0, app.CurrentUeScreenRec);
                    Properties.Settings.Default.Save();
                    app.m_controlPanel_ButtonClicked("CustomLayout1");
                    StickToScreenBottom();
                }));
            }

            if (app.m_newControlPanel != null){
               app.m_newControlPanel.DefaultPresetChecked = true;
            }
        }

        public virtual void ShiftUserImage(double ue_offset)
        {
        }

        /// <summary>
        /// Converts a point sent in terms of desktop pixels (provided to us from the 0.17.8184.0719 and PsyObjDlls)
        /// to a WPF point that we can actually use
        /// </summary>
        /// <param name="w">window</param>
        /// <param name="p">Point in desktop pixels</param>
        /// <returns>The point in WPF coords</returns>
        protected static Point RealPixelsToWpf(Window w, Point p)
        {
            // Return the transformation from SCREEN PIXELS to WIDGETS
            return PresentationSource.FromVisual(w).CompositionTarget.TransformFromDevice.Transform(p);
        }


        #endregion
        #region Sticky window

        private double TopToStickToBottom()
        {
            double res = WorkingScreen.WorkingArea.Bottom / dpi - this.ActualHeight + UEGapExperiment;
            return res;
        }

        public void StickToScreenBottom()
        {
            if (this.Visibility != System.Windows.Visibility.Visible) return;
            Top = TopToStickToBottom();
        }
        #endregion

        /// <summary>
        /// Resize the avatar image dimensions (used by image zoom UX).
        /// </summary>
        /// <param name="scale">scale to resize the avatar image to</param>
        public void ScaleUeDimensions(double scale)
        {
            App app = (App)System.Windows.Application.Current;
 
            UEImage.Height = scale * this.Height / MAX_UE_SCALE;
            UEImage.Width = scale * this.Width / MAX_UE_SCALE;
            UEImage.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            ResetTop();
        }

        #region UEImage events

        public virtual bool WasRenderInitialized()
        {
            return true;
        }

        protected virtual void UEFeedback(int flags, float lightGauge, float positionGauge)
        {
        }

        #endregion

        /// <summary>
        /// This function resolves that sticky window post a left button down 
        /// message= moves the window normally And passess all other WndMSg
        /// normally.
        /// </summary>
        /// <param name="hwnd">window handle</param>
        /// <param name="msg">msg</param>
        /// <param name="wParam">wparam</param>
        /// <param name="lParam">lParam</param>
        /// <param name="handled">bool handled</param>
        /// <returns>pointer</returns>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
           ref bool handled)
        {
            //working window handle
            const int WM_WINDOWPOSCHANGING = 0x46;
            IntPtr ret = IntPtr.Zero;
            switch (msg)
            {
                case WM_WINDOWPOSCHANGING:
                    {
                        // Send the sticky window message.
                        if (Mouse.LeftButton != MouseButtonState.Pressed)
                        {
                            WINDOWPOS wp = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                            wp.flags = wp.flags | 0x0002; // No Z order
                            Marshal.StructureToPtr(wp, lParam, false);
                            break;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return ret;
        }




        #endregion

        protected Grid _FeedbackMessageGrid = null; // The UI element of the red "Lost Connection" modal dialog
        #region MVVM Properties

        bool mShowBackground = false;
        /// <summary>
        /// Gets or sets a value indicating whether the stage background should be:
        /// true for replacing the user's windows desktop with a solid black window
        /// false for transparent, which shows the user's actual desktop
        /// and let everyone else know!
        /// </summary>
        public bool ShowBackground
        {
            get { return mShowBackground; }
            set
            {
                if (mShowBackground == value)
                {
                    return;
                }

                mShowBackground = value;

                Settings.Default.ProShowBackground = value;
                Settings.Default.Save();

                App app = (App)System.Windows.Application.Current;
                app.m_liveController.ShowBackground(value);
                // and let everyone else know!
                OnPropertyChanged("ShowBackground");

                // fix #25986 that while 2D BG, 3D cloud avatar selector will show avatar instead of silhouette.
                // help to set whether enable 3D avatar's Unity EventHandle.
                if (!mShowBackground){
                   AvatarHelper.EnableAvatarUnityEventHandle();
                }else{
                   AvatarHelper.DisableAvatarUnityEventHandle();
                }
            }
        }

        bool mToggleUeBtnChecked = true;
        /// <summary>
        /// this should sync to m_newControlPanel.ToggleUeBtnChecked
        /// </summary>
        public bool ToggleUeBtnChecked
        {
            get { return mToggleUeBtnChecked; }
            set
            {
                if (mToggleUeBtnChecked == value) return;
                mToggleUeBtnChecked = value;
                //sync
                App app = (App)System.Windows.Application.Current;
                app.Dispatcher.Invoke(new Action(() => {
                    if (app.m_newControlPanel != null){
                        app.m_newControlPanel.ToggleUeBtnChecked = !value;
                    }
                }));
                OnPropertyChanged("ToggleUeBtnChecked");
            }
        }
        #region ForceSilhouettes 
        /// <summary>
        /// Handles the explicit state that the Ue should revert to
        /// </summary>
        /// <param name="state">turn the state on if true, off if false</param>
        protected bool _connectState = true;

        public virtual void SetConnectedState(bool state)
        {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => SetConnectedState(state)));
                return;
            }
            _connectState = state;

            // unconnected: show the disconnected placeholder
            if (!state)                                 
            {
                // Display the word "Disconnected"
                DisplayedMessage = LocalText.Lang.DisconnectedText;


                // Display the red box "Lost connection, attempting to reconnect mesage".
                ShowFeedbackMessage = true;
                // Display the avatar silhouette.
                ShowSilhouette = true;
                // Hide the 3D or 2D avatar image.
                UEImage.Visibility = Visibility.Hidden;
            }
            else
            {
                ShowSilhouette = false;
                UEImage.Visibility = Visibility.Visible;
            }
        }
        #endregion
        /// <summary>
        /// Show Silhouette
        /// </summary>
        public bool ShowSilhouette
        {
            get
            {
                return mShowSilhouette;
            }
            set
            {
                // didn't really change? do nothing
                if (mShowSilhouette == value)
                {
                    return;
                }
                mShowSilhouette = value;

                OnPropertyChanged("ShowSilhouette");
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the Lost Connection dialog is showing or not.
        /// "Feedback" really means "Lost Connection"
        /// </summary>
        public bool ShowFeedback
        {
            get
            {
                return mShowFeedback;
            }
            set
            {
                // didn't really change? do nothing
                if (mShowFeedback == value)
                {
                    return;
                }
                mShowFeedback = value;

                OnPropertyChanged("ShowFeedback");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Lost Connection *message* portion dialog is showing or no.
        /// "Feedback" really means "Lost Connection"
        /// </summary>
        public bool ShowFeedbackMessage
        {
            get
            {
                return mShowFeedbackMessage;
            }
            set
            {
                // didn't really change? do nothing
                if (mShowFeedbackMessage == value)
                {
                    return;
                }
                mShowFeedbackMessage = value;

                OnPropertyChanged("ShowFeedbackMessage");
            }
        }


        /// <summary>
        /// This sets if the quick access window should be shown or not
        /// </summary>
        bool mShowQuickAccess = false;
        public bool ShowQuickAccess
        {
            get
            {
                return mShowQuickAccess;
            }
            set
            {
                mShowQuickAccess = value;
                OnPropertyChanged("ShowQuickAccess");
            }
        }

        bool tempHidePersonaMiniToolbar = false;
        public bool ShowPersonaMiniToolbar
        {
            get
            {
                return Settings.Default.EnableMiniTool;
            }
            set
            {
                if (value == Settings.Default.EnableMiniTool) return;
                Settings.Default.EnableMiniTool = value;
                Settings.Default.Save();
                OnPropertyChanged("ShowPersonaMiniToolbar");
            }
        }

        public bool TempHidePersonaMiniToolbar
        {
            get
            {
                return tempHidePersonaMiniToolbar;
            }
            set
            {
                if (value == tempHidePersonaMiniToolbar) return;
                tempHidePersonaMiniToolbar = value;
                OnPropertyChanged("TempHidePersonaMiniToolbar");
            }
        }
        PositionRadioButton mSelectedPostion = (PositionRadioButton)Enum.Parse(typeof(PositionRadioButton), Settings.Default.ProPosition);
        public PositionRadioButton SelectedPosition
        {
            get { return mSelectedPostion; }
            set
            {
                mSelectedPostion = value;
                Settings.Default.ProPosition = value.ToString();
                Settings.Default.Save();
                OnPropertyChanged("SelectedPosition");
                StoreCurrentUeLayoutToSetting();
            }
        }

        PresetRadioButton mSelectedPreset = (PresetRadioButton)Enum.Parse(typeof(PresetRadioButton), Settings.Default.ProPreset);
        public PresetRadioButton SelectedPreset
        {
            get { return mSelectedPreset; }
            set
            {
                mSelectedPreset = value;
                Settings.Default.ProPreset = value.ToString();
                Settings.Default.Save();
                OnPropertyChanged("SelectedPreset");
                StoreCurrentUeLayoutToSetting();
            }
        }

        public void UpdatePresetUICorespondingWithPresetXData(int index, IDictionary<int, System.Collections.ArrayList> m_PresetMixMap)
        {
            UeLayout tmpLayout = (UeLayout)m_PresetMixMap[index][2];
            ImageRadioButton tmpBtn = null;
            if (lstPresets != null && lstPresets.Count > index)
            {
                tmpBtn = lstPresets[index];
            }
            else
            {
                return;
            }

            if (tmpLayout.Scale > App.UE_SCALE_CONSIDER_AS_STANDING)
            {
                tmpBtn.HoverImageUnChecked = ControlPanel.IMG_STAND_UNCHECKED_HOVER;

                tmpBtn.NormalImage = ControlPanel.IMG_STAND_INACTIVE;
                tmpBtn.CheckedImage = ControlPanel.IMG_STAND_ACTIVE;

            }
            else
            {
                tmpBtn.HoverImageUnChecked = ControlPanel.IMG_SITTING_UNCHECKED_HOVER;

                tmpBtn.NormalImage = ControlPanel.IMG_SITTING_INACTIVE;
                tmpBtn.CheckedImage = ControlPanel.IMG_SITTING_ACTIVE;
            }

            App app = (App)System.Windows.Application.Current;
            if (tmpLayout.Left < app.m_newControlPanel.MiddleMinLeft)
            {
                tmpBtn.ImageMargin = PRESETX_MARGIN_LEFT;
            }
            else if (tmpLayout.Left > app.m_newControlPanel.MiddleMaxRight)
            {
                tmpBtn.ImageMargin = PRESETX_MARGIN_RIGHT;
            }
            else
            {
                tmpBtn.ImageMargin = PRESETX_MARGIN_MIDDLE;
            }
        }

        #endregion

        #region Handler for UI events
        protected void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;

            app.Dispatcher.Invoke(new Action(() =>
            {
                if (app.m_newControlPanel != null)
                {
                    app.m_newControlPanel.ToggleUeBtnChecked = true;
                }
            }));
            e.Cancel = true;
        }

        //Quick Access Button 
        //
        /// <summary>
        /// This function handles quickaccess button which shows all the quick access
        /// buttons.
        /// </summary>
        /// <param name="sender"> quick access button handle</param>
        /// <param name="e">event</param>
        protected virtual void QuickAccessButton_Click(object sender, RoutedEventArgs e)
        {
            ShowQuickAccess = !ShowQuickAccess;
        }

        protected void UEslider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                app.m_newControlPanel.UEslider_DragStarted(sender, e);
            }));
        }

        protected void UEslider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (app.m_newControlPanel != null)
                {
                    app.m_newControlPanel.UEslider_DragCompleted(sender, e);
                }
            }));

        }

        #endregion

        #region Override DesktopUE Functions

        private void DesktopUe_DpiChanged(object sender, System.Windows.DpiChangedEventArgs e)
        {
            dpi = e.NewDpi.DpiScaleX;
            WorkingScreen = Screen.FromHandle(new WindowInteropHelper(this).Handle);
            ComputeToWorkWithUeScreen();
        }

        private void DesktopUe_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Initializes the user control, gets the settings and updates the UI
        /// </summary>
        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _stickyWindow = new Blue.Windows.StickyWindow(this);
            _stickyWindow.StickToScreen = true;
            _stickyWindow.StickToOther = false;
            _stickyWindow.StickOnResize = false;
            _stickyWindow.StickOnMove = true;



            Screen currentDisplay = null;
            if (String.IsNullOrEmpty(Settings.Default.CurrentUeLayout.DeviceName))
            {
                SetToDefaultPosition(Screen.PrimaryScreen);
            }
            else
            {
                currentDisplay = Screen.AllScreens.FirstOrDefault(s => s.DeviceName == Settings.Default.CurrentUeLayout.DeviceName);

                if (currentDisplay != null)
                {
                    // push over to the current ue screen's work coordinates
                    // this needs to be done otherwise the dpi will NOT show up right
                    MoveWindow(new WindowInteropHelper(this).Handle, currentDisplay.WorkingArea.Left, currentDisplay.WorkingArea.Top, 0, 0, true);
                    // reset window size
                    ResetTheWindowSize(currentDisplay);
                    // if the display is the exact same dimension as where UE was last open
                    // & is the same exact DPI as before, just restore the Ue the exact same way it was last positioned
                    if (currentDisplay.Bounds.Height == Settings.Default.CurrentUeLayout.WorkAreaHeight &&
                       currentDisplay.Bounds.Width == Settings.Default.CurrentUeLayout.WorkAreaWidth &&
                       currentDisplay.Bounds.Left == Settings.Default.CurrentUeLayout.WorkAreaLeft &&
                       currentDisplay.Bounds.Top == Settings.Default.CurrentUeLayout.WorkAreaTop)
                    {
                        if (VisualTreeHelper.GetDpi(this).DpiScaleX == Settings.Default.CurrentUeLayout.DPI)
                        {
                            // push over to the saved ue position
                            MoveWindow(new WindowInteropHelper(this).Handle, (int)(Settings.Default.CurrentUeLayout.Left * Settings.Default.CurrentUeLayout.DPI), (int)(Settings.Default.CurrentUeLayout.Top * Settings.Default.CurrentUeLayout.DPI), (int)_actually_width, (int)_actually_height, true);




                            Task.Factory.StartNew(() =>
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (this.Width != _actually_width)
                                        this.Width = _actually_width;
                                    if (this.Height != _actually_height)
                                        this.Height = _actually_height;
                                }));
                            });



                        }
                        else
                        {
                            SetToDefaultPosition(currentDisplay);
                        }
                    }
                    else
                    {
                        // otherwise, use the height/width relative to screen to (a) use same DPI
                        // that the OS gives it and (b) calculate a relative size for what that should be

                        SetToDefaultPosition(currentDisplay);
                    }
                }
                else
                {
                    SetToDefaultPosition(Screen.PrimaryScreen);
                }
            }

            // final step, compute a REAL relative size
            ComputeToWorkWithUeScreen();
        }

        /// <summary>
        /// if the restored setting is different from current infomation.
        /// Set avatar to default position and size.
        /// Move window to the center of currrent dispaly.
        /// </summary>
        /// <param name="currentScreen"></param>
        private void SetToDefaultPosition(Screen currentDisplay)
        {
            MoveWindow(new WindowInteropHelper(this).Handle, currentDisplay.WorkingArea.Left, currentDisplay.WorkingArea.Top, 0, 0, true);
            DpiScale realDpiScale = VisualTreeHelper.GetDpi(this);
            ResetTheWindowSize(currentDisplay);
            MoveWindow(new WindowInteropHelper(this).Handle, (int)((currentDisplay.WorkingArea.Width / realDpiScale.DpiScaleX - Width) / 2 * realDpiScale.DpiScaleX) + currentDisplay.WorkingArea.Left, (int)((currentDisplay.WorkingArea.Height / realDpiScale.DpiScaleX - Height) / 2 * realDpiScale.DpiScaleX) + currentDisplay.WorkingArea.Top, (int)_actually_width, (int)_actually_height, true);
        }
        private void ResetTheWindowSize(Screen currentScreen)
        {
            // reset the Height and Width based on previous scale ratio vs. new screen dpi
            // which will alia fix the Left and Top values
            DpiScale Tmp = GetDPI(currentScreen);
            double standardHeight = currentScreen.Bounds.Height;
            double aspectRatio = (double)currentScreen.Bounds.Width / currentScreen.Bounds.Height;
            if (aspectRatio != 16.0 / 9.0)
            {
                standardHeight = currentScreen.Bounds.Width * 9.0 / 16.0;
            }
            this.Width = _actually_width = _max_width * (currentScreen.Bounds.Width / 1920.0) / Tmp.DpiScaleX;
            this.Height = _actually_height = _max_height * (standardHeight / 1080.0) / Tmp.DpiScaleY;

            ScaleUeDimensions(UeScale);
            UEImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            UEImage.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
        }
        protected void UserImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _prevUeScreen = Screen.FromHandle(new WindowInteropHelper(this).Handle);



            _fgWin = WinAPI.GetForegroundWindow();

            this.Activate();

            App app = (App)System.Windows.Application.Current;
            bool enabled = app.loginResult.userCapabilities.ueGlassEnabled;

            if (!ShowBackground && enabled)
            {
                ShowGlass(1000, false, 0);
                ShowWatermark(1000, false, 0);
            }
            HwndSource hwndsrc = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            HwndSourceHook h = new HwndSourceHook(WndProc);
            hwndsrc.AddHook(h);
            DragMove();
            hwndsrc.RemoveHook(h);

            MouseUP();
        }

        protected void UserImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion
        #region Private Helper Functions

        /// <summary>
        /// Perform MouseUP functions depending on the new position of the avatar
        /// </summary>
        protected void MouseUP()
        {
            App app = (App)System.Windows.Application.Current;
            // fade the UI elements
            if (!ShowBackground)
            {
                HideGlass(1000, 0);
                HideWatermark(1000, 0);
            }
            WinAPI.SetForegroundWindow(_fgWin);

            // if the dpi changed (you dragged it to a new screen with a different resolution)
            // let the new screen reemerge from the outside as if it just launched
            // let the system sort out bad positioning first.

            //clear all hilight
            app.m_newControlPanel.CleanAllPresetX();
            app.m_newControlPanel.CleanAllPresetPosition();
            Screen currentScreen = Screen.FromHandle(new WindowInteropHelper(this).Handle);
            DpiScale realDpiScale = VisualTreeHelper.GetDpi(this);
            WorkingScreen = currentScreen;
            dpi = GetDPI(WorkingScreen).DpiScaleX;
            if (realDpiScale.DpiScaleX != dpi)
            {
                Hide();
                SetToDefaultPosition(currentScreen);
                ResetTheWindowSize(WorkingScreen);
                Show();
            }
            if (_prevUeScreen != null && currentScreen != null && _prevUeScreen.DeviceName != currentScreen.DeviceName)
            {
                if (UeWorkingScreenChanged != null)
                {
                    UeWorkingScreenChanged(_prevUeScreen, currentScreen);
                }
            }

            if (app.m_subtitlesWindow != null)
            {
                app.m_subtitlesWindow.ReTop();
            }

            double topSnapBottom = TopToStickToBottom();
            if (Math.Abs(Top - topSnapBottom) < DISTANCE_TO_SNAP_TO_BOTTOM)
            {
                Top = topSnapBottom;
            }

            // reset the top for the new screen & size
            ResetTop();

            StoreCurrentUeLayoutToSetting();

   
        }

        private void ResetTop() {
            if (WorkingScreen != null && dpi != 0)
            {
                double workBot = WorkingScreen.Bounds.Bottom / dpi - this.Height + UEImage.Height / 2;
                if (Top > workBot) Top = workBot;
            }
        }

        /// <summary>
        /// This function help to get the DPI of the screen on which we want to open the UE
        /// </summary>
        /// <param name="currentDisplay"></param>
        /// <returns>DPI of the currentScreen</returns>
        private DpiScale GetDPI(System.Windows.Forms.Screen currentScreen)
        {
            try
            {
                DpiScale realDpiScale = new DpiScale();
                Window w = new Window();
                w.AllowsTransparency = true;
                w.ResizeMode = ResizeMode.NoResize;
                w.Width = 2;
                w.Height = 2;
                w.Background = Brushes.Transparent;
                w.WindowStyle = WindowStyle.None;

                w.Show();
                MoveWindow(new WindowInteropHelper(w).Handle, currentScreen.WorkingArea.Left, currentScreen.WorkingArea.Top, 0, 0, true);
                realDpiScale = VisualTreeHelper.GetDpi(w);
                w.Close();
                return realDpiScale;
            }
            catch (Exception) {
                DpiScale d = new DpiScale();
                return d;
            }
        }
        /// <summary>
        /// Check new left corresponding the max and min left position of presetX
        /// </summary>
        /// <param name="l">Left of Window</param>
        /// <returns>valid left</returns>
        private double ValidateNewLeft(double l)
        {
            App app = (App)System.Windows.Application.Current;

            double leftSide = app.m_newControlPanel.PresetLeftComputation(app.CurrentUeScreenRec);
            double rightSide = app.m_newControlPanel.PresetRightComputation(app.CurrentUeScreenRec);

            if (l < leftSide)
            {
                return leftSide;
            }
            else if (l > rightSide)
            {
                return rightSide;
            }
            else
            {
                return l;
            }
        }
        /// <summary>
        /// Virtual Methods on showing and hiding ue refer other part for real implementation..
        /// </summary>
        #region Highlighting and hiding the ue

        protected virtual void ShowGlass(int speed, bool autoHide, int delay){}
        protected virtual void HideGlass(int speed, int delay){}


        protected virtual void ShowWatermark(int speed, bool autoHide, int delay){}
        protected virtual void HideWatermark(int speed, int delay){}

        #endregion
        /// <summary>
        /// Function to Show UE
        /// </summary>
        /// <param name="showAll">receives highlight all Ue</param>
        /// <param name="speed">speed for fade</param>
        /// <param name="delay">delay time</param>
        /// <param name="showUEComplete">after show complete call back</param>
        public void ShowUE(bool showAll, int speed, int delay, Action showUEComplete = null)
        {
            App app = (App)System.Windows.Application.Current;

            bool enabled = app.loginResult.userCapabilities.ueGlassEnabled;

            if (showAll && enabled && !ShowBackground)
            {
                ShowGlass(speed, true, delay);
                ShowWatermark(speed, true, delay);
            }

            ShowUEimage(speed, showUEComplete);

            if (app.m_subtitlesWindow != null)
            {
                app.m_subtitlesWindow.ReTop();
            }

            if (app.m_newControlPanel.CurrentPresetsXIndex >= 0 && (Settings.Default.CustomLayouts.Layouts[app.m_newControlPanel.CurrentPresetsXIndex].IsDefault == true))
            {
                StickToScreenBottom();
                app.m_newControlPanel.TopCustomPreset = this.Top;
            }
            UEslider_DragCompleted(null, null);
            //show persona Mini toolbar
            if (UEImage.Visibility == Visibility.Collapsed)
            {
                UEImage.Visibility = this.Visibility;
                TempHidePersonaMiniToolbar = true;
            }

                Task.Factory.StartNew(() =>
                {
                    // for below animation to completed
                    Thread.Sleep(1000);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        StoreCurrentUeLayoutToSetting();;
                    }));
                });

            
        }

        /// <summary>
        /// function to Hide UE
        /// </summary>
        /// <param name="hideAll">hide all Ue</param>
        /// <param name="speed">speed for fade</param>
        /// <param name="delay">delay time</param>
        /// <param name="hideUEComplete">after show complete call back</param>
        public void HideUE(bool hideAll, int speed, int delay, Action hideUEComplete = null)
        {
            App app = (App)System.Windows.Application.Current;

            bool enabled = app.loginResult.userCapabilities.ueGlassEnabled;
            
            if (hideAll && enabled && !ShowBackground)
            {
                ShowGlass(speed, true, delay);
                ShowWatermark(speed, true, delay);
            }

            HideUEimage(speed, delay, hideUEComplete);
        }

        /// <summary>
        /// showing the ue
        /// </summary>
        /// <param name="speed"></param>
        /// <param name="showUEComplete"></param>
        protected void ShowUEimage(int speed, Action showUEComplete = null)
        {
            App app = (App)System.Windows.Application.Current;
            app.m_liveController.PauseCamera(false);
            
            Show();

            DoubleAnimation dblani = new DoubleAnimation(UEContainer.Opacity, 1, new TimeSpan(0, 0, 0, 0, speed));
            dblani.BeginTime = new TimeSpan(0, 0, 0, 0, 100);
            Storyboard.SetTargetName(dblani, "UEcontainer");
            Storyboard.SetTargetProperty(dblani, new PropertyPath(OpacityProperty));

            dblani.Completed += delegate (object sender, EventArgs e)
            {
                app.m_newControlPanel.EnableUEclick(true);
                if (showUEComplete != null) showUEComplete();
            };
            sb.Children.Clear();
            sb.Children.Add(dblani);
            sb.Begin(UEContainer);
        }

        /// <summary>
        /// hiding the ue
        /// </summary>
        /// <param name="speed"></param>
        /// <param name="delay"></param>
        /// <param name="hideUEComplete"></param>
        protected void HideUEimage(int speed, int delay, Action hideUEComplete = null)
        {
            DoubleAnimation dblani = new DoubleAnimation(UEContainer.Opacity, 0, new TimeSpan(0, 0, 0, 0, speed));
            Storyboard.SetTargetName(dblani, "UEcontainer");
            Storyboard.SetTargetProperty(dblani, new PropertyPath(OpacityProperty));
            dblani.BeginTime = new TimeSpan(0, 0, 0, 0, delay);

            dblani.Completed += delegate (object sender, EventArgs e)
            {
                Hide();
                
                App app = (App)System.Windows.Application.Current;
                
                app.m_newControlPanel.EnableUEclick(true);
                app.m_liveController.PauseCamera(true);
                if (hideUEComplete != null) hideUEComplete();
            };
            sb.Children.Clear();
            sb.Children.Add(dblani);
            sb.Begin(UEContainer);
        }

        /// <summary>
        /// reserve visibility of image and glass controls for provided
        /// api.
        /// </summary>
        public void HideImageForPausing()
        {
            TempHidePersonaMiniToolbar = true;
            UEImage.Visibility = Visibility.Hidden;
            // re-enable presetX so that it's possible to drag the avatar out of it's textbox hot zone
            App app = (App)System.Windows.Application.Current;
            app.m_newControlPanel.EnableUEclick(true);
            if (app.m_liveController != null){
               app.m_liveController.PauseCamera(true);
            }
        }

        /// <summary>
        /// dismiss button click handler 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void DismissButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            ShowFeedback = false;

            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                app.m_newControlPanel.ToggleHintBtnChecked = false;
            }));
          }
        #endregion

        public static readonly DependencyProperty ShowUeProperty = DependencyProperty.Register("ShowingUE", typeof(bool), typeof(DesktopUe));
        private static double DISTANCE_TO_SNAP_TO_BOTTOM = 56;

        /// <summary>
        /// Respond to screen change event to reset the UI scenario
        /// </summary>
        /// <param name="prevBottom">bottom margin of previous screen</param>
        public void ComputeToWorkWithUeScreen(double prevBottom = 0)
        {
            App app = (App)System.Windows.Application.Current;
            if (WorkingScreen == null)
            {
                WorkingScreen = Screen.FromHandle(new WindowInteropHelper(this).Handle);
                dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
            }
            app.m_newControlPanel.MiddleMinLeft = app.m_newControlPanel.PresetMiddleComputation(WorkingScreen.WorkingArea)-this.Width / 12;
            app.m_newControlPanel.MiddleMaxRight = app.m_newControlPanel.PresetRightComputation(WorkingScreen.WorkingArea) - this.Width / 12;
        }

        private void StoreCurrentUeLayoutToSetting()
        {
            if (Settings.Default.CurrentUeLayout != null && WorkingScreen != null)
            {
                DpiScale realDpiScale = VisualTreeHelper.GetDpi(this);
                App app = (App)System.Windows.Application.Current;
                app.m_logger.Log(psy.Severity.Information, "++++++Left+======" + Left.ToString());
                app.m_logger.Log(psy.Severity.Information, "++++++Top+======" + Top.ToString());
                app.m_logger.Log(psy.Severity.Information, "++++++Width+======" + this.Width.ToString());
                app.m_logger.Log(psy.Severity.Information, "++++++Height+======" + this.Height.ToString());
                Settings.Default.CurrentUeLayout.Left = Left;
                Settings.Default.CurrentUeLayout.Top = Top;
                Settings.Default.CurrentUeLayout.Scale = UeScale;
                Settings.Default.CurrentUeLayout.DPI = realDpiScale.DpiScaleX;
                Settings.Default.CurrentUeLayout.DeviceName = WorkingScreen.DeviceName;
                Settings.Default.CurrentUeLayout.Width = this.Width;
                Settings.Default.CurrentUeLayout.Height = this.Height;
                Settings.Default.CurrentUeLayout.WorkAreaWidth = WorkingScreen.Bounds.Width;
                Settings.Default.CurrentUeLayout.WorkAreaHeight = WorkingScreen.Bounds.Height;
                Settings.Default.CurrentUeLayout.WorkAreaLeft = WorkingScreen.Bounds.Left;
                Settings.Default.CurrentUeLayout.WorkAreaTop = WorkingScreen.Bounds.Top;
                Settings.Default.Save();
            }
        }
    }
}
