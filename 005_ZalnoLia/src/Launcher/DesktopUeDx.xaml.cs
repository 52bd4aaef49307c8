using D3DRenderHelper;
using LiveResources;
using System;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for DesktopUeDx.xaml
    /// </summary>
    public partial class DesktopUeDx : DesktopUe
    {
        // images for watermark and silhouette
        private static BitmapImage watermark_light = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/DesktopUE/MilerelWatermarkLight.png"));
        private static BitmapImage watermark_dark = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/DesktopUE/MilerelWatermarkDark.png"));
        private static BitmapImage silhouette_neutral = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/UeFeedback/silhouette.png"));

        private System.Windows.Threading.DispatcherTimer timer;

        public Grid UserImage;

        private D3DRenderHelper.D3DVideoRender _d3Render;
        private D3DImage _di;
        private System.Diagnostics.Stopwatch stopWatch;

        private BitmapSource _displayedImage;
        private string _displayedMessage;
        private bool isMouseEnter = false;

        // _DXInit indicates whether or not there was an error initiating the direct X signal chain
        // if any part of the chain throws an error, return false for the entire UE rendering
        private bool _DXInit = false;

        // native (IntPtr) pointer to the off-screen surface
        private IntPtr _scene = IntPtr.Zero;

        // image width and height values received from signal chain.  set to some default values
        private int _cameraImageWidth = 640;
        private int _cameraImageHeight = 360;

        // raw buffer pointer of user image, if set through 'DisplayedImageRawPtr' instead of BitmapSource
        private long _displayedImageRawPtr = 0;

        //
        // dependency property for glass background. int he future, we can use this to also include
        // videos and other assets which can be animated (color, movement etc)
        //
        public double GlassOpacity
        {
            get { return (double)GetValue(GlassOpacityProperty); }
            set { SetValue(GlassOpacityProperty, value); }
        }

        public static readonly DependencyProperty GlassOpacityProperty =
            DependencyProperty.Register("GlassOpacity", typeof(double), typeof(DesktopUeDx), new PropertyMetadata(OnGlassOpacityChanged));
        
        public double WatermarkOpacity
        {
            get { return (double)GetValue(WatermarkOpacityProperty); }
            set { SetValue(WatermarkOpacityProperty, value); }
        }

        public static readonly DependencyProperty WatermarkOpacityProperty =
            DependencyProperty.Register("WatermarkOpacity", typeof(double), typeof(DesktopUeDx));

        private static void OnGlassOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesktopUeDx ue = (DesktopUeDx)d;
            if (ue.GlassOpacity > 0.0)
                ue._d3Render.DisplayGlass(true);
            else
                ue._d3Render.DisplayGlass(false);

            ue._d3Render.InitBackgroundGlass(ue.GlassOpacity);
        }

        public DesktopUeDx(psy.WLiveController liveController)
        {
            DirtyRectRefreshTime = 33;

            InitializeComponent();

            // rewire UI elements
            _FeedbackMessageGrid = FeedbackMessageGrid;

            // initiate all windows, references va DirectX, etc
            _DXInit = InitDirectXRendering();
            if (_DXInit)
            {
                DataContext = this;
                _liveController = liveController;
                _liveController.OnUeFeedback += this.UEFeedback;
                DisplayedMessage = new System.Resources.ResourceManager("Launcher.Lang",
                    System.Reflection.Assembly.GetExecutingAssembly()).GetString(FeedbackMessages.Messages.Connecting.ToString());
                GlassOpacity = 0.0; // hide the dark background glass
                WatermarkOpacity = 0.0; // hide the logo overlay
            }

            SilhouetteSource = silhouette_neutral;

            //Add radio buttons to preset list for UE controls
            lstPresets = new System.Collections.Generic.List<ImageRadioButton>();
            lstPresets.Add(preset_p1);
            lstPresets.Add(preset_p2);
            lstPresets.Add(preset_p3);
            lstPresets.Add(preset_p4);
        }

        public override void ShowResolutionChangeDialog(Boolean isShow)
        {
            base.ShowResolutionChangeDialog(isShow);
            changeResolutionMsg.Visibility = isShow ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            VideoNotifyToggleButton.IsChecked = false;
        }


        public override System.Windows.Visibility GetResolutionDialogState()
        {
            return changeResolutionMsg.Visibility;
        }

        public override void ShowVideoHintDialog(Boolean isShow)
        {
            App app = System.Windows.Application.Current as App;

            if (GetResolutionDialogState() == this.Visibility && isShow == true)
            {
                return;
            }

            if (isShow)
            {
                    this.timer = new System.Windows.Threading.DispatcherTimer();
                    this.timer.Interval = TimeSpan.FromSeconds(5);
                    this.timer.Tick += this.TimerTickHintPopup;
                    this.timer.Start();
            }
            else if (this.timer != null)
            {
                    this.timer.Tick -= this.TimerTickHintPopup;
                    this.timer.Stop();
            }
            VideosOffHint.Visibility = isShow ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if (isShow == true)
            {
                VideosOffHint.MouseEnter += this.VideosOffHint_MouseEnter;
            }
        }


        /// <summary>
        /// A mouse leave event on videosOffHint to stop time about to hide it. 
        /// </summary>
        private void VideosOffHint_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.timer != null)
            {
                    this.timer.Tick -= this.TimerTickHintPopup;
                    this.timer.Stop();
            }
            VideosOffHint.Visibility = System.Windows.Visibility.Collapsed;
            VideosOffHint.MouseLeave -= this.VideosOffHint_MouseLeave;
            this.isMouseEnter = false;
        }

        /// <summary>
        /// A mouse enter event on videosOffHint to stop time about to hide it until mouse leaves again.
        /// </summary>
        private void VideosOffHint_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.timer != null)
            {
                    this.timer.Tick -= this.TimerTickHintPopup;
                    this.timer.Stop();

                    VideosOffHint.MouseLeave += this.VideosOffHint_MouseLeave;
            }
            VideosOffHint.MouseEnter -= this.VideosOffHint_MouseEnter;
            this.isMouseEnter = true;
        }

        /// <summary>
        /// tick event to hide video hint
        /// </summary>
        private void TimerTickHintPopup(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer theTimer = (System.Windows.Threading.DispatcherTimer)sender;
            theTimer.Stop();
            theTimer.Tick -= this.TimerTickHintPopup;
            if (!this.isMouseEnter)
            {
                VideosOffHint.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Validate the state of the video hint dialog.
        /// </summary>
        public override System.Windows.Visibility GetVideoHintDialogState()
        {
            // If resolution hint is showing then hide video hint
            if (GetResolutionDialogState() == this.Visibility)
            {
                return System.Windows.Visibility.Hidden;
            }
            else
            {
                return VideosOffHint.Visibility;
            }
        }

        public override bool WasRenderInitialized()
        {
            return _DXInit;
        }

        //
        // Initialization of DirectX 9 chain.  When Image Quality algorithms (Skype, Milerel, etc) are chosen,
        // the video pipeline gets acquired by a render thread for that algorithm.  That thread will issue callbacks
        // into LIVE with the final output video, which we then inject into DirectX 9 and display on-screen. 
        //
        // At a high level, the signal chain works as such:
        //   1. create a DirectX render context bound to an off-screen surface
        //   2. after context is created, create additional objects (please see 'BeingRenderScene' for a more thorough list)
        //   3. when all objects can be shared, set the IntPtr of the off-screen surface to a DirectX image, which
        //      can be applied to the UI in WPF
        //   4. start rendering via 'CompositionTarget.Rendering'
        //
        private bool InitDirectXRendering()
        {
            UserImage = new Grid();
            UserImage.Name = "UserImage";

            UserImage.MouseLeftButtonDown += UserImage_MouseLeftButtonDown;
            UserImage.MouseLeftButtonUp += UserImage_MouseLeftButtonUp;
            BorderGrid.MouseLeftButtonDown += UserImage_MouseLeftButtonDown;
            BorderGrid.MouseLeftButtonUp += UserImage_MouseLeftButtonUp;
            UEcontainer.Children.Insert(0, UserImage);
            
            // build the base DirectX image object, which is passed the off-screen surface later on
            _di = new D3DImage();

            int cameraWidth = 640;
            int cameraHeight = 360;

            //
            // initialize rendering context which contains a pointer to an off-screen buffer.  other objects,
            // including the final rendered composite of video images, etc, will start using this
            // shared surface and start rendering.  since this is DirectX 9, the IDirect3DSurface9 is the
            // type which we will reference and display via WPF.
            //
            // _Scene will contain a pointer to the off-screen surface which 'DXD3DVideoRender::RenderScene'
            // will add objects to and render to
            _d3Render = new D3DVideoRender(cameraWidth, cameraHeight);

            // replace timer with stopwatch object since its appropriate to the purposes
            // of slowing down (and limiting) frames per second while rendering
            stopWatch = new Stopwatch();
            stopWatch.Start();

            // the steps would include watching for 'IsFrontBufferAvailable' to become true, which happens when
            // the device (graphics card) has all the necessary shares available for it to render to the screen
            _di.IsFrontBufferAvailableChanged += OnIsFrontBufferAvailableChanged;
            UserImage.Background = new ImageBrush(_di);

            // _scene will be passed into D3D and used as a render target
            if (!BeginRenderingScene(_cameraImageWidth, _cameraImageHeight))
            {
                UEcontainer.Children.RemoveAt(0);
                UserImage.MouseLeftButtonDown -= UserImage_MouseLeftButtonDown;
                UserImage.MouseLeftButtonUp -= UserImage_MouseLeftButtonUp;
                UserImage = null;

                _d3Render = null;
                stopWatch = null;
                _di.IsFrontBufferAvailableChanged -= OnIsFrontBufferAvailableChanged;
                _di = null;
                return false;
            }

            return true;
        }

        private void OnIsFrontBufferAvailableChanged(object sender,
                                                    DependencyPropertyChangedEventArgs e)
        {
            if (_di.IsFrontBufferAvailable)
            {
                _DXInit = BeginRenderingScene(_cameraImageWidth, _cameraImageHeight);
            }
            else
            {
                StopRenderingScene();
                _DXInit = false;
            }
        }

        //
        // Allocate context object on GPU as well as create supporting objects involved in the rendering process.
        //
        // Below is a high-level pipeline of how the final, composite scene gets rendered to a DirectX context
        //
        private bool BeginRenderingScene(int cameraWidth, int cameraHeight)
        {
            // if the D3D surface isn't available, other objects that the D3D surface shares with (eg textures, surfaces)
            // won't be available either.
            if (!_di.IsFrontBufferAvailable)
            {
                return false;
            }

            // begin initializing all necessary objects on GPU, which includes an off-screen D3D9 surface
            _scene = _d3Render.InitScene();
            if (_scene == IntPtr.Zero)
            {
                return false;
            }

            if (!_d3Render.SetSilhouette(silhouette_neutral) ||
                !_d3Render.SetWatermarkDark(watermark_dark) ||
                !_d3Render.SetWatermarkLight(watermark_light))
            {
                _scene = IntPtr.Zero;
                _d3Render.ReleaseScene();
                return false;
            }

            // _surface is the D3D99 surface, which BackBuffer uses in its D3DResourceType (surface) parameter
            // as well as 'SetBackBuffer', we need to set which surface this DirectX interface will display
            _di.Lock();

            // adds '_surface' as the display target surface
            _di.SetBackBuffer(D3DResourceType.IDirect3DSurface9, _scene);
            _di.Unlock();

            CompositionTarget.Rendering += OnRendering;

            return true;
        }

        //
        // Call DX objects destructors and set over our pointer.
        //
        private void StopRenderingScene()
        {
            // clean up for DX
            CompositionTarget.Rendering -= OnRendering;
            _d3Render.ReleaseScene();
            _scene = IntPtr.Zero;
        }

        //
        // Execute 'RenderScene' with whatever textures have been updated from prior DX signal chain
        //
        private void OnRendering(object sender, EventArgs e)
        {
            if (stopWatch.ElapsedMilliseconds > DirtyRectRefreshTime)
            {
                _di.Lock();

                if (_di.IsFrontBufferAvailable && _scene != IntPtr.Zero)
                {
                    // reset stopwatch
                    stopWatch.Reset();
                    stopWatch.Start();

                    // update DX
                    Size scaledRect = _d3Render.RenderScene(WatermarkOpacity);
                    Int32Rect rect = new Int32Rect(0, 0, (int)scaledRect.Width, (int)scaledRect.Height);

                    _di.AddDirtyRect(rect);
                }

                _di.Unlock();
            }
        }

        //
        // properties
        //

        public override FrameworkElement UEImage
        {
            get { return UserImage; }
        }

        public override Grid UEContainer
        {
            get { return UEcontainer; }
        }

        //
        // required by GPU pipeline
        //

        public override BitmapSource DisplayedImage
        {
            get { return _displayedImage; }
            set
            {
                _displayedImage = value;

                bool resize = false;

                if (CameraImageHeight > 0 && CameraImageHeight != _cameraImageHeight)
                {
                    _cameraImageHeight = (int)CameraImageHeight;
                    resize = true;
                }

                if (CameraImageWidth > 0 && CameraImageWidth != _cameraImageWidth)
                {
                    _cameraImageWidth = (int)CameraImageWidth;
                    resize = true;
                }

                if (resize)
                {
                    _d3Render.UpdateTextureSize(_cameraImageWidth, _cameraImageHeight);
                }

                // we will only update this texture if its passed in the
                // right size.  this is to prevent odd bugs that could crash the delicate
                // PSYMain.dll rendering process.  we can also use this to ensure that only
                // valid textures are sent to the GPU
                if ((int)_displayedImage.Height == _cameraImageHeight &&
                    (int)_displayedImage.Width == _cameraImageWidth)
                {
                    _d3Render.SetUserImage(_displayedImage);
                }
            }
        }

        public override long DisplayedImageRawPtr
        {
            set {
                _displayedImageRawPtr = value;

                bool resize = false;

                if (CameraImageHeight > 0 && CameraImageHeight != _cameraImageHeight)
                {
                    _cameraImageHeight = (int)CameraImageHeight;
                    resize = true;
                }

                if (CameraImageWidth > 0 && CameraImageWidth != _cameraImageWidth)
                {
                    _cameraImageWidth = (int)CameraImageWidth;
                    resize = true;
                }

                if (resize)
                {
                    _d3Render.UpdateTextureSize(_cameraImageWidth, _cameraImageHeight);
                }

                if (_displayedImageRawPtr != 0)
                {
                    _d3Render.SetUserImageRawPtr(_displayedImageRawPtr, _cameraImageWidth, _cameraImageHeight);
                }

            }
        }

        /// <summary>
        /// Get/set for DisplayedMessage that part of the UEDataContext contract.
        /// </summary>
        public override String DisplayedMessage
        {
            get { return _displayedMessage; }
            set
            {
                _displayedMessage = value;
                this.OnPropertyChanged("DisplayedMessage");
            }
        }
        public override void HideSilhouette()
        {
            ShowSilhouette = false;
        }


        //
        // events
        //
        protected override void UEFeedback(int flags, float lightGauge, float positionGauge)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.UEFeedback(flags, lightGauge, positionGauge)));
                return;
            }

            // Get the FeedbackMessage value from the flags and then set the DisplayedMessage accordingly
            FeedbackMessages.Messages message = FeedbackMessages.GetFeedbackEnumFromFeedbackMessage(flags);
            DisplayedMessage = new System.Resources.ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly()).GetString(FeedbackMessages.GetEnumDescription(message));

            // Show/hide the feedback depending on the state of the FeedbackMessage value
            if (message == FeedbackMessages.Messages.GoodToGo)
            {
                ShowFeedbackMessage = false;
            }
            else
            {
                App app = System.Windows.Application.Current as App;
                if(app.m_newControlPanel.ToggleHintBtnChecked)
                {
                    ShowFeedbackMessage = true;
                }
            }

            // Only show silhouette for the default feedback value while the background isn't shown
            if (message == 0 && ShowBackground == false)
            {
                ShowSilhouette = true;
            }
            else
            {
                ShowSilhouette = false;
            }
        }

        public override void ShiftUserImage(double ue_offset)
        {
            // Scale the offset to the current UE size.
            // For the Desktop Ue the UE shrinks vertically to accomodate the
            // button row below the video image. Calculate the limits of X 
            // translation accordint to the ratio between current UE height and 
            // the camera image height.
            double scaleFactor = ActualHeight / CameraImageHeight;
            double scaledImageWidth = CameraImageWidth * scaleFactor;
            double maxTranslationX = Math.Max(0, ActualWidth - scaledImageWidth);
            // calculate the relative position of the UE offset within the camera image
            double ratio = (ue_offset - 120) / (CameraImageWidth - 240);
            double newTranslationX = maxTranslationX * ratio;

            _d3Render.SetUserTranslation(ue_offset + 320 - 640);
        }

        //
        // functions uses to animate background glass
        //
        protected override void ShowGlass(int speed, bool autoHide, int delay)
        {
            DoubleAnimation da = new DoubleAnimation(this.GlassOpacity, 0.25, new
                Duration(new TimeSpan(0, 0, 0, 0, speed)));
            Storyboard.SetTargetName(da, this.Name);
            Storyboard.SetTargetProperty(da, new PropertyPath(DesktopUeDx.GlassOpacityProperty));
            if (autoHide)
            {
                da.Completed += delegate (object sender, EventArgs e)
                {
                    HideGlass(speed, delay);
                };
            }
            sb.Children.Clear();
            sb.Children.Add(da);
            sb.Begin(this, true);
        }

        protected override void HideGlass(int speed, int delay)
        {
            Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, speed));
            DoubleAnimation da = new DoubleAnimation(this.GlassOpacity, 0.0, duration);
            Storyboard.SetTargetName(da, this.Name);
            Storyboard.SetTargetProperty(da, new PropertyPath(DesktopUeDx.GlassOpacityProperty));
            da.BeginTime = new TimeSpan(0, 0, 0, 0, delay);
            sb.Children.Clear();
            sb.Children.Add(da);
            sb.Begin(this, true);
        }

        protected override void ShowWatermark(int speed, bool autoHide, int delay)
        {
            DoubleAnimation da = new DoubleAnimation(this.WatermarkOpacity, 1.0, new
                Duration(new TimeSpan(0, 0, 0, 0, speed)));
            Storyboard.SetTargetName(da, this.Name);
            Storyboard.SetTargetProperty(da, new PropertyPath(DesktopUeDx.WatermarkOpacityProperty));
            if (autoHide)
            {
                da.Completed += delegate (object sender, EventArgs e)
                {
                    HideWatermark(speed, delay);
                };
            }
            sb.Children.Clear();
            sb.Children.Add(da);
            sb.Begin(this, true);
        }

        protected override void HideWatermark(int speed, int delay)
        {
            Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, speed));
            DoubleAnimation da = new DoubleAnimation(this.WatermarkOpacity, 0.0, duration);
            Storyboard.SetTargetName(da, this.Name);
            Storyboard.SetTargetProperty(da, new PropertyPath(DesktopUeDx.WatermarkOpacityProperty));
            da.BeginTime = new TimeSpan(0, 0, 0, 0, delay);
            sb.Children.Clear();
            sb.Children.Add(da);
            sb.Begin(this, true);
        }

        protected void PositionButton_Click(object sender, RoutedEventArgs e)
        {
            CustomToggleButton button = sender as CustomToggleButton;
            CustomToggleButton temp = button;
            temp.IsChecked = !button.IsChecked;

            if (button.IsChecked.HasValue && button.IsChecked.Value)
            {
                PositionMenu.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                PositionMenu.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (PresetsButton.IsChecked.HasValue && PresetsButton.IsChecked.Value)
            {
                PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
                PresetsButton.IsChecked = false;
            }
        }

        protected void PresetsButton_Click(object sender, RoutedEventArgs e)
        {
            CustomToggleButton button = sender as CustomToggleButton;
            CustomToggleButton temp = button;
            temp.IsChecked = !button.IsChecked;

            if (button.IsChecked.HasValue && button.IsChecked.Value)
            {
                PresetMenu.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (PositionButton.IsChecked.HasValue && PositionButton.IsChecked.Value)
            {
                PositionMenu.Visibility = System.Windows.Visibility.Collapsed;
                PositionButton.IsChecked = false;
            }
        }

        protected void ShowBackgroundButton_Click(object sender, RoutedEventArgs e)
        {
            ResetQuickAccessMenu();
        }

        protected void ShowVideoButton_Click(object sender, RoutedEventArgs e)
        {
            ResetQuickAccessMenu();
        }

        private void ResetQuickAccessMenu()
        {
            if (PresetsButton.IsChecked.HasValue && PresetsButton.IsChecked.Value)
            {
                PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
                PresetsButton.IsChecked = false;
            }

            if (PositionButton.IsChecked.HasValue && PositionButton.IsChecked.Value)
            {
                PositionMenu.Visibility = System.Windows.Visibility.Collapsed;
                PositionButton.IsChecked = false;
            }
        }

        private void preset_position_left_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_position_left.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }));

            PositionMenu.Visibility = System.Windows.Visibility.Collapsed;
            PositionButton.IsChecked = false;
        }

        private void preset_position_middle_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_position_middle.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }));

            PositionMenu.Visibility = System.Windows.Visibility.Collapsed;
            PositionButton.IsChecked = false;
        }

        private void preset_position_right_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_position_right.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }));

            PositionMenu.Visibility = System.Windows.Visibility.Collapsed;
            PositionButton.IsChecked = false;
        }

        private void QuickAccessButton_Unchecked(object sender, RoutedEventArgs e)
        {
            PositionMenu.Visibility = System.Windows.Visibility.Collapsed;
            PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void preset_p4_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_p4.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                app.m_newControlPanel.DiscardAllPresetxHoverMenu();
            }));

            PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
            PresetsButton.IsChecked = false;
        }

        private void preset_p3_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_p3.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                app.m_newControlPanel.DiscardAllPresetxHoverMenu();
            }));

            PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
            PresetsButton.IsChecked = false;
        }

        private void preset_p2_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_p2.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                app.m_newControlPanel.DiscardAllPresetxHoverMenu();
            }));

            PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
            PresetsButton.IsChecked = false;
        }

        private void preset_p1_Click(object sender, RoutedEventArgs e)
        {
            
            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_p1.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                app.m_newControlPanel.DiscardAllPresetxHoverMenu();
                
            }));

            PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
            PresetsButton.IsChecked = false;
        }

        private void BorderGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Close any open dialogs when a local auth dialog appears
            if ((bool)e.NewValue == false)
            {
                if (PresetsButton.IsChecked.HasValue && PresetsButton.IsChecked.Value)
                {
                    PresetsButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }

                if (PositionButton.IsChecked.HasValue && PositionButton.IsChecked.Value)
                {
                    PositionButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }

                if (ShowQuickAccess)
                {
                    QuickAccessButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            }
        }

        private void UEslider_GotFocus(object sender, RoutedEventArgs e)
        {
            if (PresetsButton.IsChecked.HasValue && PresetsButton.IsChecked.Value)
            {
                PresetsButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }

            if (PositionButton.IsChecked.HasValue && PositionButton.IsChecked.Value)
            {
                PositionButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void CloseResolutionButton_Click(object sender, RoutedEventArgs e)
        {
            changeResolutionMsg.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void VideoNotifyToggleButton_Click(object sender, RoutedEventArgs e)
        {
            //Close the video hint once they switch Videos off.
            if (this.timer != null)
            {
                this.timer.Tick -= this.TimerTickHintPopup;
                this.timer.Stop();
            }

            App app = (App)System.Windows.Application.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.toggle_ue_btn.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }));

            VideosOffHint.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void CloseHintButton_Click(object sender, RoutedEventArgs e)
        {
            //Close the video hint dialog.
            if (this.timer != null)
            {
                this.timer.Tick -= this.TimerTickHintPopup;
                this.timer.Stop();
            }

            VideosOffHint.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void VideosOffHint_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VideoNotifyToggleButton.IsChecked = false;
        }
    }
}
