/*
 * Code-behind for a WPF desktop overlay that reacts to feedback from a live controller by showing
 * a localized status message, a silhouette, a shiftable user image, fading glass and watermark
 * layers, and two quick-access menus for positions and presets. The constructor subscribes
 * UEFeedback to the controller's OnUeFeedback event. UEFeedback moves each call onto the UI
 * thread, maps the flags to a message key and looks it up in the "Launcher.Lang" resources. Menu
 * and hint buttons do not act themselves: they raise Click on matching controls of the app's
 * m_newControlPanel through the dispatcher. One DispatcherTimer field is shared by the video-hint
 * handlers, which stop it and hook or unhook each other's mouse events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using psy;
using LiveResources;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for DesktopUeWpf.xaml
    /// </summary>
    public partial class DesktopUeWpf : DesktopUe
    {
        /// <summary>
        /// Created anew each time the video hint is shown. Every handler that hides the hint stops
        /// it and detaches its Tick, so only this latest timer is ever stopped.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;

        private System.Windows.Media.Imaging.BitmapSource _displayedImage;

        private string _displayedMessage;

        /// <summary>
        /// True while the pointer is over the video hint. It stops the timer tick from collapsing
        /// the hint under the pointer.
        /// </summary>
        private bool isMouseEnter = false;
        
        private Storyboard UEanimation = new Storyboard();

        private static BitmapImage silhouette_female = new BitmapImage(new Uri("pack://application:,,,/Resources/Silhouette_female.png"));

        private static BitmapImage silhouette_male = new BitmapImage(new Uri("pack://application:,,,/Resources/Silhouette_male.png"));

        /// <summary>
        /// Loaded once per type from the LiveResources assembly. The constructor assigns it as the
        /// default silhouette.
        /// </summary>
        private static BitmapImage silhouette_neutral = new BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/UeFeedback/silhouette.png"));

        public DesktopUeWpf(WLiveController liveController)
        {
            InitializeComponent();

            // Gives the inherited field the grid declared in XAML, so members outside this file
            // can reach it.
            _FeedbackMessageGrid = FeedbackMessageGrid;

            //allows data binding with the Live Desktop UI
            this.DataContext = this;

            //we want to be notified of messages that UE gives us
            _liveController = liveController;
            // The event may be raised from a non-UI thread; UEFeedback marshals itself back to the
            // dispatcher.
            _liveController.OnUeFeedback += UEFeedback;

            // default behavior is to display the neutral silhouette
            SilhouetteSource = silhouette_neutral;

            // Keys are enum names, so the Connecting member's name must exist as a string in the
            // Launcher.Lang resources.
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", Assembly.GetExecutingAssembly());

            //we want to start by displaying 'Connecting...'
            DisplayedMessage = resourceManager.GetString(FeedbackMessages.Messages.Connecting.ToString());

            //initialize the presets MULTI-SELECT list (toggle buttons)
            lstPresets = new List<ImageRadioButton>();
            // The four preset buttons are stored in order p1 to p4.
            lstPresets.Add(preset_p1);
            lstPresets.Add(preset_p2);
            lstPresets.Add(preset_p3);
            lstPresets.Add(preset_p4);
        }

        /// <summary>
        /// The base class handles its part first, then the XAML message box is shown or collapsed
        /// to match.
        /// </summary>
        public override void ShowResolutionChangeDialog(bool isShow)
        {
            base.ShowResolutionChangeDialog(isShow);

            changeResolutionMsg.Visibility = isShow ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public override Visibility GetResolutionDialogState()
        {
            return changeResolutionMsg.Visibility;
        }

        /// <summary>
        /// Shows the hint for five seconds and arms the mouse-enter handler, unless the
        /// early-return rule below applies. Hiding only stops the timer and collapses the hint.
        /// </summary>
        public override void ShowVideoHintDialog(bool isShow)
        {
            App app = Application.Current as App;

            // Compares the resolution message's visibility with this control's own Visibility
            // property. When they match and a show is requested, nothing changes, so the two
            // popups are not visible together.
            if(GetResolutionDialogState() == Visibility && isShow == true)
            {
                // hiding the video hint popup
                // due to the new ue box popup to change resolution.  Make it the only one visible at a time
                return;
            }
            if (isShow)
            {
                // A fresh timer replaces the field each time. The tick handler stops it after the
                // first tick, so it acts as a one-shot five-second delay.
                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(5);
                timer.Tick += TimerTickHintPopup;
                timer.Start();
            }
            else if (timer != null)
            {
                timer.Tick -= TimerTickHintPopup;
                timer.Stop();
            }

            VideosOffHint.Visibility = isShow
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;
            // Subscribed on every show. VideosOffHint_MouseEnter unsubscribes itself on first
            // entry, so it fires at most once per show.
            if(isShow == true)
            this.VideosOffHint.MouseEnter += VideosOffHint_MouseEnter;
        }

        /// <summary>
        /// Attached only by the mouse-enter handler. Leaving the hint hides it at once instead of
        /// waiting for the timer, then detaches itself and clears the hover flag.
        /// </summary>
        private void VideosOffHint_MouseLeave(object sender, MouseEventArgs e)
        {
            if (timer != null)
            {
                timer.Tick -= TimerTickHintPopup;
                timer.Stop();
            }
            this.VideosOffHint.Visibility = Visibility.Collapsed;
            this.VideosOffHint.MouseLeave -= VideosOffHint_MouseLeave;
            this.isMouseEnter = false;
        }

        /// <summary>
        /// Stops the countdown so the hint stays while hovered. The leave handler is hooked only
        /// when a timer exists, so the hint then closes on leave.
        /// </summary>
        private void VideosOffHint_MouseEnter(object sender, MouseEventArgs e)
        {
            if (timer != null)
            {
                timer.Tick -= TimerTickHintPopup;
                timer.Stop();
                this.VideosOffHint.MouseLeave += VideosOffHint_MouseLeave;
            }
            this.VideosOffHint.MouseEnter -= VideosOffHint_MouseEnter;
            this.isMouseEnter = true;
        }

        /// <summary>
        /// Stops and detaches the timer that raised the tick, which makes it fire once. The hint
        /// collapses only if the pointer is not over it.
        /// </summary>
        private void TimerTickHintPopup(object sender, System.EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer timer = (System.Windows.Threading.DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= TimerTickHintPopup;
            if (!isMouseEnter)
            {
                this.VideosOffHint.Visibility = Visibility.Collapsed;
            }
            
        }

        /// <summary>
        /// Reports Hidden under the same visibility match used in ShowVideoHintDialog, even if the
        /// hint element itself is visible.
        /// </summary>
        public override Visibility GetVideoHintDialogState()
        {
            if (GetResolutionDialogState() == Visibility)
            {
                // hiding the video hint popup
                // due to the new ue box popup to change resolution.  Make it the only one visible at a time
                return Visibility.Hidden;
            }
            return this.VideosOffHint.Visibility;
        }

        #region IDesktopUe

        /// <summary>
        /// Backed by the ShowUeProperty dependency property, so bindings and styles can observe it.
        /// </summary>
        public override bool ShowingUE
        {
            get { return (bool)GetValue(ShowUeProperty); }
            set { SetValue(ShowUeProperty, value); }
        }

        public override System.Windows.FrameworkElement UEImage
        {
            get { return UserImage; }
        }

        public override System.Windows.Controls.Grid UEContainer
        {
            get { return UEcontainer; }
        }

        /// <summary>
        /// Keeps an image only while _connectState is true; otherwise it stores null. It raises
        /// change notification in both cases, so a bound image clears when disconnected.
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapSource DisplayedImage
        {
            get { return _displayedImage; }
            set
            {
                if (_connectState == true)
                {
                    _displayedImage = value;
                    OnPropertyChanged("DisplayedImage");
                }
                else
                {
                    _displayedImage = null;
                    OnPropertyChanged("DisplayedImage");
                }
            }
        }
        
        /// <summary>
        /// Raises PropertyChanged so the bound text updates.
        /// </summary>
        public override String DisplayedMessage
        {
            get { return _displayedMessage; }
            set
            {
                _displayedMessage = value;
                OnPropertyChanged("DisplayedMessage");
            }
        }

        /// <summary>
        /// Reads and writes the container's Opacity directly; no separate value is stored.
        /// </summary>
        public double GlassOpacity
        {
            get { return UEContainer.Opacity; }
            set { UEContainer.Opacity = value; }
        }

        public override void HideSilhouette()
        {
            ShowSilhouette = false;
        }

        /// <summary>
        /// Picks the displayed message, whether it is shown, and the silhouette. The message hides
        /// only for GoodToGo and shows only if the control panel's hint toggle is checked;
        /// otherwise ShowFeedbackMessage is unchanged. The silhouette shows only when the message's
        /// numeric value is 0 and ShowBackground is false.
        /// </summary>
        protected override void UEFeedback(int flags, float lightGauge, float positionGauge)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Re-queues the same call on the UI thread because it sets bound properties.
                // BeginInvoke does not block the caller.
                this.Dispatcher.BeginInvoke(new Action(() => UEFeedback(flags, lightGauge, positionGauge)));
                return;
            }

            FeedbackMessages.Messages message = FeedbackMessages.GetFeedbackEnumFromFeedbackMessage(flags);
            // The resource key here is the enum's description, not its name as in the constructor.
            DisplayedMessage = (new ResourceManager("Launcher.Lang", Assembly.GetExecutingAssembly())).GetString(FeedbackMessages.GetEnumDescription(message));

            if (message == FeedbackMessages.Messages.GoodToGo)
            {
                // clear any text
                ShowFeedbackMessage = false;
                
            }
            else
            {
                // The cast gives null if the current application is not App.
                App app = (Application.Current as App);
                if (app.m_newControlPanel.ToggleHintBtnChecked == true)
                {
                    ShowFeedbackMessage = true;
                }
                
            }

            // Set the Silhouette when the IF is inactive...
            if (((int) message) == 0 && ShowBackground == false)
                ShowSilhouette = true;
            else
                ShowSilhouette = false;
        }

        /// <summary>
        /// Moves the user image sideways in proportion to the controller's offset within the camera
        /// frame. Example: ActualHeight 720, CameraImageHeight 480 gives ratio 1.5. Width 640
        /// scales to 960. ActualWidth 1280 leaves 320 margin. Offset 440 gives (440-120)/(640-240)
        /// = 0.8, so the left margin is 256.
        /// </summary>
        public override void ShiftUserImage(double ue_offset)
        {
            double ratio = ActualHeight / CameraImageHeight;
            double adjusted_image_width = CameraImageWidth * ratio;

            // Clamped at zero, so an image wider than the control gets no shift.
            double total_margin = Math.Max(0.0d, ActualWidth - adjusted_image_width);
            // An offset of 120 maps to 0 and CameraImageWidth-120 maps to 1. The result is not
            // clamped, so offsets outside that band give negative or larger-than-full shifts.
            double percent = ((ue_offset - 120) / (CameraImageWidth - 240));
            double shift_left = total_margin * percent;

          
            // The fixed -300 right margin is set on every call; only the left margin varies.
            UserImage.Margin = new Thickness(shift_left, 0, -300, 0);
        }
        
        #endregion IDesktopUe

        /// <summary>
        /// Fades GlassBackground from its current opacity to 0.25 over speed milliseconds. With
        /// autoHide, completion chains into HideGlass, which waits delay milliseconds before fading
        /// out.
        /// </summary>
        protected override void ShowGlass(int speed, bool autoHide, int delay)
        {
            DoubleAnimation animate_opacity = new DoubleAnimation(GlassBackground.Opacity, 0.25, new TimeSpan(0, 0, 0, 0, speed));

            Storyboard.SetTargetName(animate_opacity, "GlassBackground");
            Storyboard.SetTargetProperty(animate_opacity, new PropertyPath(OpacityProperty));

            if (autoHide == true)
            {
                animate_opacity.Completed += (sender, e) => { HideGlass(speed, delay); };
            }

            // The shared storyboard is emptied first so it holds only this animation when started.
            sb.Children.Clear();
            sb.Children.Add(animate_opacity);
            sb.Begin(GlassBackground);
        }

        /// <summary>
        /// Fades GlassBackground to fully transparent over speed milliseconds. BeginTime holds the
        /// fade back by delay milliseconds.
        /// </summary>
        protected override void HideGlass(int speed, int delay)
        {
            DoubleAnimation animate_opacity = new DoubleAnimation(GlassBackground.Opacity, 0, new TimeSpan(0, 0, 0, 0, speed));

            Storyboard.SetTargetName(animate_opacity, "GlassBackground");
            Storyboard.SetTargetProperty(animate_opacity, new PropertyPath(OpacityProperty));
            animate_opacity.BeginTime = new TimeSpan(0, 0, 0, 0, delay);

            sb.Children.Clear();
            sb.Children.Add(animate_opacity);
            sb.Begin(GlassBackground);
        }

        /// <summary>
        /// Same pattern as ShowGlass, but fades the watermark to full opacity. With autoHide,
        /// completion chains into HideWatermark.
        /// </summary>
        protected override void ShowWatermark(int speed, bool autoHide, int delay)
        {
            DoubleAnimation animate_opacity = new DoubleAnimation(UEDesktopWatermark.Opacity, 1, new TimeSpan(0, 0, 0, 0, speed));

            Storyboard.SetTargetName(animate_opacity, "UEDesktopWatermark");
            Storyboard.SetTargetProperty(animate_opacity, new PropertyPath(OpacityProperty));

            if (autoHide == true)
            {
                animate_opacity.Completed += (sender, e) => { HideWatermark(speed, delay); };
            }

            sb.Children.Clear();
            sb.Children.Add(animate_opacity);
            sb.Begin(UEDesktopWatermark);
        }

        /// <summary>
        /// Fades the watermark to 0 after a delay of delay milliseconds, reusing the shared
        /// storyboard.
        /// </summary>
        protected override void HideWatermark(int speed, int delay)
        {
            DoubleAnimation animate_opacity = new DoubleAnimation(UEDesktopWatermark.Opacity, 0, new TimeSpan(0, 0, 0, 0, speed));

            Storyboard.SetTargetName(animate_opacity, "UEDesktopWatermark");
            Storyboard.SetTargetProperty(animate_opacity, new PropertyPath(OpacityProperty));
            animate_opacity.BeginTime = new TimeSpan(0, 0, 0, 0, delay);

            sb.Children.Clear();
            sb.Children.Add(animate_opacity);
            sb.Begin(UEDesktopWatermark);
        }

        /// <summary>
        /// Closes the presets menu first, so at most one quick-access menu is open. It then flips
        /// the sender's checked state itself and shows the position menu to match.
        /// </summary>
        protected void PositionButton_Click(object sender, RoutedEventArgs e)
        {
            if (PresetsButton.IsChecked == true)
            {
                PresetMenu.Visibility = System.Windows.Visibility.Collapsed;
                PresetsButton.IsChecked = false;
            }

            CustomToggleButton sender_button = sender as CustomToggleButton;

            sender_button.IsChecked = !sender_button.IsChecked;
            if (sender_button.IsChecked == true)
            {
               
                PositionMenu.Visibility = Visibility.Visible;
            }
            else
            {
                PositionMenu.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Mirror of PositionButton_Click: closes the position menu, then toggles the presets menu.
        /// </summary>
        protected void PresetsButton_Click(object sender, RoutedEventArgs e)
        {
            if (PositionButton.IsChecked == true)
            {
                PositionMenu.Visibility = System.Windows.Visibility.Collapsed;
                PositionButton.IsChecked = false;
            }

            CustomToggleButton sender_button = sender as CustomToggleButton;

            sender_button.IsChecked = !sender_button.IsChecked;
            if (sender_button.IsChecked == true)
            {

                PresetMenu.Visibility = Visibility.Visible;
            }
            else
            {
                PresetMenu.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Choosing background or video closes any open quick-access menu.
        /// </summary>
        protected void ShowBackgroundButton_Click(object sender, RoutedEventArgs e)
        {
            ResetQuickAccessMenu();
        }

        protected void ShowVideoButton_Click(object sender, RoutedEventArgs e)
        {
            ResetQuickAccessMenu();
        }

        /// <summary>
        /// IsChecked is nullable; only an explicit true counts as open.
        /// </summary>
        private void ResetQuickAccessMenu()
        {
            if (PresetsButton.IsChecked.HasValue && PresetsButton.IsChecked.Value)
            {
                PresetMenu.Visibility = Visibility.Collapsed;
                PresetsButton.IsChecked = false;
            }
            if (PositionButton.IsChecked.HasValue && PositionButton.IsChecked.Value)
            {
                PositionMenu.Visibility = Visibility.Collapsed;
                PositionButton.IsChecked = false;
            }
        }

        /// <summary>
        /// BeginInvoke queues the forwarded click to run after this handler returns, so the menu
        /// here is closed first. The control panel's button does the actual positioning.
        /// </summary>
        private void preset_position_left_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_position_left.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            }));
            PositionMenu.Visibility = Visibility.Collapsed;
            PositionButton.IsChecked = false;
        }

        /// <summary>
        /// Same as the left position: forwards to the panel's middle button and closes the menu.
        /// </summary>
        private void preset_position_middle_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_position_middle.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            }));
            PositionMenu.Visibility = Visibility.Collapsed;
            PositionButton.IsChecked = false;
        }

        /// <summary>
        /// Same as the left position: forwards to the panel's right button and closes the menu.
        /// </summary>
        private void preset_position_right_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_position_right.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            }));
            PositionMenu.Visibility = Visibility.Collapsed;
            PositionButton.IsChecked = false;
        }

        /// <summary>
        /// Collapses both menus without changing the Presets or Position checked states.
        /// </summary>
        private void QuickAccessButton_Unchecked(object sender, RoutedEventArgs e)
        {
            PositionMenu.Visibility = Visibility.Collapsed;
            PresetMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Besides forwarding the click, it asks the control panel to discard its preset hover
        /// menus in the same queued call.
        /// </summary>
        private void preset_p4_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_p4.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                app.m_newControlPanel.DiscardAllPresetxHoverMenu();
            }));
            PresetMenu.Visibility = Visibility.Collapsed;
            PresetsButton.IsChecked = false ;
        }

        /// <summary>
        /// Same forwarding as preset_p4_Click, for the third preset.
        /// </summary>
        private void preset_p3_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_p3.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                app.m_newControlPanel.DiscardAllPresetxHoverMenu();
            }));
            PresetMenu.Visibility = Visibility.Collapsed;
            PresetsButton.IsChecked = false;
        }

        /// <summary>
        /// Same forwarding as preset_p4_Click, for the second preset.
        /// </summary>
        private void preset_p2_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_p2.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                app.m_newControlPanel.DiscardAllPresetxHoverMenu();
            }));
            PresetMenu.Visibility = Visibility.Collapsed;
            PresetsButton.IsChecked = false;
        }

        /// <summary>
        /// Same forwarding as preset_p4_Click, for the first preset.
        /// </summary>
        private void preset_p1_Click(object sender, RoutedEventArgs e)
        {
            App app = (App)App.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.preset_p1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                app.m_newControlPanel.DiscardAllPresetxHoverMenu();
            }));
            PresetMenu.Visibility = Visibility.Collapsed;
            PresetsButton.IsChecked = false;
        }

        /// <summary>
        /// When the border grid becomes hidden, it raises Click on each checked menu button, so
        /// their own handlers close the menu and uncheck. The quick-access button is clicked too if
        /// ShowQuickAccess is true.
        /// </summary>
        private void BorderGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                if (PresetsButton.IsChecked.HasValue && PresetsButton.IsChecked.Value)
                {
                    PresetsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                if (PositionButton.IsChecked.HasValue && PositionButton.IsChecked.Value)
                {
                    PositionButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                if (ShowQuickAccess == true)
                {
                    QuickAccessButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }

        /// <summary>
        /// Focusing the slider closes any open menu through the same raised-click path.
        /// </summary>
        private void UEslider_GotFocus(object sender, RoutedEventArgs e)
        {
            if (PresetsButton.IsChecked.HasValue && PresetsButton.IsChecked.Value)
            {
                PresetsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            if (PositionButton.IsChecked.HasValue && PositionButton.IsChecked.Value)
            {
                PositionButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Collapses the message directly, without calling ShowResolutionChangeDialog, so the base
        /// class's part is not run.
        /// </summary>
        private void CloseResolutionButton_Click(object sender, RoutedEventArgs e)
        {
            changeResolutionMsg.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Stops the hint countdown, then forwards the click to the control panel's toggle_ue_btn
        /// through the dispatcher and hides the hint.
        /// </summary>
        private void VideoNotifyToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Tick -= TimerTickHintPopup;
                timer.Stop();
            }

            App app = (App)App.Current;
            app.Dispatcher.BeginInvoke((Action)(() =>
            {
                app.m_newControlPanel.toggle_ue_btn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }));
            this.VideosOffHint.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes the hint at once and cancels any pending timer tick.
        /// </summary>
        private void CloseHintButton_Click(object sender, RoutedEventArgs e)
        {
            if(timer != null)
            {
                timer.Tick -= TimerTickHintPopup;
                timer.Stop();
            }
            this.VideosOffHint.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on every visibility change, showing or hiding, and always leaves the toggle
        /// unchecked.
        /// </summary>
        private void VideosOffHint_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VideoNotifyToggleButton.IsChecked = false;
        }
    }
}
