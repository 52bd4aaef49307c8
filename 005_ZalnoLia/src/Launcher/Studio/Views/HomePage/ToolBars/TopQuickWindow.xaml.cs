/*
 * Floating present-mode toolbar that sits over the center panel. The constructor wires the
 * quick-bar buttons and builds the notes, persona, annotation and preview windows once. The
 * toggles then show these windows on the center panel's screen or hide them. On load the window
 * subscribes to global events, places itself near the top of the center panel and hands focus back
 * to it; on unload it unsubscribes. On each mouse release, Window_MouseUp tests the four corners
 * against every monitor. If one side hangs off-screen, the bar collapses into pButton parked at a
 * screen edge, storing the size, edge and screen that PButton_Click uses to restore it.
 */
using StudioResources.UserControls;
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.Annotation;
using StudioResources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;
using Launcher.Studio.ViewModels.HomePage;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// Interaction logic for TopQuickWindow.xaml
    /// </summary>
    public partial class TopQuickWindow
    {
        private bool isClosed = false;
        private NotesWindow notesWindow;
        private PersonaWindow personaWindow;
        private AnnotationWindow annotationWindow;
        private PreviewWindow previewWindow;
        private RecordCountDownWindow recordCountDownWindow;

        public EventHandler OnboardingFinishedEvent;
        public EventHandler ExitFullViewEvent;

        /// <summary>
        /// Size of the collapsed pButton window in DIPs. When the icon is parked against a screen
        /// edge, a further 5 DIP gap is added.
        /// </summary>
        private double miniIconHeight = 42;
        private double miniIconWidth = 58;
        /// <summary>
        /// Full window size, saved on each non-mini mouse release so PButton_Click can restore it.
        /// It stays zero until the first release.
        /// </summary>
        private double quickBarHeight = 0;
        private double quickBarWidth = 0;
        /// <summary>
        /// Records which collapse branch of Window_MouseUp ran, so PButton_Click knows how to
        /// reposition the bar on restore.
        /// </summary>
        private MiniIconType miniIconType = MiniIconType.None;
        /// <summary>
        /// Screen the bar was parked on. It is kept between calls and read again when restoring.
        /// </summary>
        private Screen parkingScreen = null;

        public TopQuickWindow(AnnotationViewModel viewModel, SceneListViewModel sceneListViewModel)
        {
            InitializeComponent();
            this.Loaded += TopQuickWindow_Loaded;
            this.Unloaded += TopQuickWindow_Unloaded;
            this.KeyUp += TopQuickWindow_KeyUp;
            topQuickBar.PersonalButtonClicked += topQuickBar_PersonalButtonClicked;
            topQuickBar.NotesButtonClicked += topQuickBar_NotesButtonClicked;
            topQuickBar.PreviewButtonClicked += topQuickBar_PreviewButtonClicked;
            topQuickBar.AnnotationButtonClicked += topQuickBar_AnnotationButtonClicked;
            topQuickBar.RecordButtonClicked += topQuickBar_RecordButtonClicked;
            topQuickBar.StopRecordButtonClicked += topQuickBar_StopRecordButtonClicked;

            // The child windows are created once per toolbar and afterwards only shown or hidden,
            // so each keeps its state across toggles.
            notesWindow = new NotesWindow(sceneListViewModel);
            personaWindow = new PersonaWindow(sceneListViewModel);
            annotationWindow = new AnnotationWindow(viewModel);
            previewWindow = new PreviewWindow(sceneListViewModel);

            AnnotationViewModel = viewModel;

            this.DataContext = viewModel;
        }

        /// <summary>
        /// Every key release in this window is republished globally as KeyUpInPresentMode with the
        /// original event args, so subscribers do the handling.
        /// </summary>
        private void TopQuickWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Global.Publish(new GlobalEventArgs(EnumCommandType.KeyUpInPresentMode, e));
        }




        public AnnotationViewModel AnnotationViewModel { get; private set; }

        /// <summary>
        /// Returns the center panel's top-left. It is used to pick the screen for child windows and
        /// to compare screens in Window_MouseUp.
        /// </summary>
        private Point GetCenterPanelWindowTopLeft()
        {
            return new Point(CenterPanelWindow.Instance.Left, CenterPanelWindow.Instance.Top);
        }
        /// <summary>
        /// Record and stop both call the same toggle command, passing the clicked control as
        /// sender.
        /// </summary>
        private void topQuickBar_StopRecordButtonClicked(object sender, RoutedEventArgs e)
        {
            AnnotationViewModel.OnCommand_StartStopRecording(sender);
        }

        private void topQuickBar_RecordButtonClicked(object sender, RoutedEventArgs e)
        {
            AnnotationViewModel.OnCommand_StartStopRecording(sender);
        }

        /// <summary>
        /// The bar reports the toggle state through OriginalSource, whose text is parsed as a bool;
        /// text that is not a bool parses as false and hides the window. Checking shows the window,
        /// owned by this one, on the screen containing the center panel's top-left, using this
        /// window's DPI.
        /// </summary>
        private void topQuickBar_AnnotationButtonClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                var dpi = VisualTreeHelper.GetDpi(this);
                bool isChecked;
                bool.TryParse(e.OriginalSource.ToString(), out isChecked);
                if (isChecked)
                {
                    if (annotationWindow != null) annotationWindow.Owner = this;
                    var centerPointInScreen = GetCenterPanelWindowTopLeft();
                    var currentScreen = GetScreen(centerPointInScreen);
                    annotationWindow.Show(currentScreen, dpi);
                }
                else
                {
                    // Unchecking also publishes ResetAnnotationPenMode so subscribers can reset
                    // the pen mode.
                    if (annotationWindow != null) annotationWindow.Hide();
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ResetAnnotationPenMode, null));
                }
            }
        }

        /// <summary>
        /// Same toggle pattern as the annotation handler, applied to the preview window, with no
        /// extra event.
        /// </summary>
        private void topQuickBar_PreviewButtonClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                var dpi = VisualTreeHelper.GetDpi(this);
                bool isChecked;
                bool.TryParse(e.OriginalSource.ToString(), out isChecked);
                if (isChecked)
                {
                    if (previewWindow != null) previewWindow.Owner = this;
                    var centerPointInScreen = GetCenterPanelWindowTopLeft();
                    var currentScreen = GetScreen(centerPointInScreen);
                    previewWindow.Show(currentScreen, dpi);
                }
                else
                {
                    if (previewWindow != null) previewWindow.Hide();
                }
            }
        }
        /// <summary>
        /// Same toggle pattern, applied to the notes window.
        /// </summary>
        private void topQuickBar_NotesButtonClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                var dpi = VisualTreeHelper.GetDpi(this);
                bool isChecked;
                bool.TryParse(e.OriginalSource.ToString(), out isChecked);
                if (isChecked)
                {
                    if (notesWindow != null) notesWindow.Owner = this;
                    var centerPointInScreen = GetCenterPanelWindowTopLeft();
                    var currentScreen = GetScreen(centerPointInScreen);
                    notesWindow.Show(currentScreen, dpi);
                }
                else
                {
                    if (notesWindow != null) notesWindow.Hide();
                }
            }
        }
        /// <summary>
        /// Same toggle pattern, applied to the persona window.
        /// </summary>
        private void topQuickBar_PersonalButtonClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                var dpi = VisualTreeHelper.GetDpi(this);
                bool isChecked;
                bool.TryParse(e.OriginalSource.ToString(), out isChecked);
                if (isChecked)
                {
                    if (personaWindow != null) personaWindow.Owner = this;
                    var centerPointInScreen = GetCenterPanelWindowTopLeft();
                    var currentScreen = GetScreen(centerPointInScreen);
                    personaWindow.Show(currentScreen, dpi);
                }
                else
                {
                    if (personaWindow != null) personaWindow.Hide();
                }
            }
        }
        /// <summary>
        /// The window is hidden and the bar collapsed before ExitPresentMode is published, then the
        /// window closes. The last onboarding step also calls this with null arguments.
        /// </summary>
        private void topQuickBar_CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            Hide();
            topQuickBar.Visibility = Visibility.Collapsed;
            Global.Publish(new GlobalEventArgs(EnumCommandType.ExitPresentMode, null));
            Close();
        }

        /// <summary>
        /// Pairs with the subscribe in Loaded, so a closed toolbar stops receiving
        /// ResetToolbarPosition.
        /// </summary>
        private void TopQuickWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnReceiveGlobalEvent);
        }

        private void TopQuickWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnReceiveGlobalEvent);

            // While recording is already on, the stop panel replaces the record button and the bar
            // widens to 440. TopQuickBar_SizeChanged then sizes the window to 440 + 24.
            if (AnnotationViewModel.IsRecording)
            {
                topQuickBar.stopRecordPanel.Visibility = Visibility.Visible;
                topQuickBar.btnRecord.Visibility = Visibility.Collapsed;
                topQuickBar.Width = 440;
            }

            InitLocation();

            // After 500 ms on a pool thread, focus and activation return to the center panel. This
            // goes through the dispatcher because WPF windows may only be touched on their UI
            // thread.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(500);
                this.Dispatcher.Invoke(() =>
                {
                    CenterPanelWindow.Instance.Focus();
                    CenterPanelWindow.Instance.Activate();
                });

            });
        }

        /// <summary>
        /// Places the window 24 DIPs below the center panel's top, centered horizontally on it, and
        /// rescales by the ratio of the panel's DPI to this window's. Example with equal DPI, panel
        /// Left 100, panel ActualWidth 1200 and this ActualWidth 464: Left = 100 + (1200 - 464) / 2
        /// = 468.
        /// </summary>
        private void InitLocation()
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            var dpi2 = VisualTreeHelper.GetDpi(CenterPanelWindow.Instance);

            this.Top = ((CenterPanelWindow.Instance.Top + 24)) * dpi2.DpiScaleY / dpi.DpiScaleY;
            this.Left = ((CenterPanelWindow.Instance.Left + (CenterPanelWindow.Instance.ActualWidth - this.ActualWidth) / 2)) * dpi2.DpiScaleX / dpi.DpiScaleX;
        }

        /// <summary>
        /// Lets the whole window be dragged by the bar.
        /// </summary>
        private void TopQuickBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Keeps the window 24 DIPs larger than the bar in each dimension.
        /// </summary>
        private void TopQuickBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Width = topQuickBar.Width+24;
            this.Height = topQuickBar.Height + 24;
        }

        /// <summary>
        /// Onboarding runs through steps 7, 8 and 9 in these popups, tracking the open popup in
        /// Global.currentOnOnBoardingSteps.
        /// </summary>
        public void ShowpopupOnBoardingStep7()
        {
            this.popupOnBoardingStep7.IsOpen = true;
            Global.currentOnOnBoardingSteps = popupOnBoardingStep7;
        }

        private void btnStep7Next_Click(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep7.IsOpen = false;
            this.popupOnBoardingStep8.IsOpen = true;
            Global.currentOnOnBoardingSteps = popupOnBoardingStep8;
        }

        private void btnStep8Next_Click(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep8.IsOpen = false;
            this.popupOnBoardingStep9.IsOpen = true;
            Global.currentOnOnBoardingSteps = popupOnBoardingStep9;
        }

        /// <summary>
        /// The last step closes the toolbar through the close handler, which exits present mode,
        /// and then raises OnboardingFinishedEvent with null arguments.
        /// </summary>
        private void btnStep9Next_Click(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep9.IsOpen = false;
            this.topQuickBar_CloseButtonClicked(null, null);
            OnboardingFinishedEvent?.Invoke(null,null);
        }

        /// <summary>
        /// Closes step 7 without opening the next one, clears the tracked step and raises
        /// RenameOnboardingProjectEvent for the current tab. BGTextButton_Click_1 does the same for
        /// step 8.
        /// </summary>
        private void BGTextButton_Click(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep7.IsOpen = false;
            Global.currentOnOnBoardingSteps = null;
            Global.RenameOnboardingProjectEvent?.Invoke(Global.CurrentTab, null);
        }

        private void BGTextButton_Click_1(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep8.IsOpen = false;
            Global.currentOnOnBoardingSteps = null;
            Global.RenameOnboardingProjectEvent?.Invoke(Global.CurrentTab, null);
        }

        /// <summary>
        /// Does nothing in mini mode. Corners are in DIPs, and the full size is saved before any
        /// collapse. Three branches collapse the bar to the icon, tested in this order: the left
        /// side off every screen, the right side off, then the bottom edge off. Otherwise the bar
        /// stays full size and may only be lifted.
        /// </summary>
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isMiniMode) return;
            var dpi = VisualTreeHelper.GetDpi(this);
            double quickBarLeft = this.Left;
            double quickBarTop = this.Top;
            double quickBarRight = this.Left + this.ActualWidth;
            double quickBarBottom = this.Top + this.ActualHeight;
            quickBarHeight = this.ActualHeight;
            quickBarWidth = this.ActualWidth;
            bool isTopLeftInTheScreen = CheckPointIsInTheScreen(new Point(quickBarLeft, quickBarTop));
            bool isTopRightInTheScreen = CheckPointIsInTheScreen(new Point(quickBarRight, quickBarTop));
            bool isBottomLeftInTheScreen = CheckPointIsInTheScreen(new Point(quickBarLeft, quickBarBottom));
            bool isBottomRightInTheScreen = CheckPointIsInTheScreen(new Point(quickBarRight, quickBarBottom));
            // Both left corners are off every screen, so the icon parks on the screen holding a
            // right corner, at its left edge. If that is not the center panel's screen and the
            // working area is full height but starts right of the bounds, the icon goes 5 DIPs
            // inside the working area instead.
            if (!isTopLeftInTheScreen && !isBottomLeftInTheScreen)
            {
                if (isTopRightInTheScreen)
                    parkingScreen = GetScreen(new Point(quickBarRight, quickBarTop));
                else if (isBottomRightInTheScreen)
                    parkingScreen = GetScreen(new Point(quickBarRight, quickBarBottom));
                if (parkingScreen != null)
                {
                    topQuickBar.Visibility = Visibility.Collapsed;
                    pButton.Visibility = Visibility.Visible;
                    this.Width = miniIconWidth;
                    this.Height = miniIconHeight;
                    miniIconType = MiniIconType.RightTopBottom;
                    Screen centerPanelWindowScreen = null;
                    var centerPointInScreen = GetCenterPanelWindowTopLeft();
                    centerPanelWindowScreen = GetScreen(centerPointInScreen);
                    if (centerPanelWindowScreen != null && (parkingScreen.Bounds.Left != centerPanelWindowScreen.Bounds.Left || parkingScreen.Bounds.Top != centerPanelWindowScreen.Bounds.Top))
                    {
                        if (parkingScreen.Bounds.Height == parkingScreen.WorkingArea.Height && parkingScreen.WorkingArea.X > parkingScreen.Bounds.X)
                        {
                            Left = parkingScreen.WorkingArea.X / dpi.DpiScaleX + 5;
                        }
                        else
                        {
                            Left = parkingScreen.Bounds.Left / dpi.DpiScaleX;
                            // In this case a bar reaching below the working area is moved up so
                            // its bottom meets the working area's bottom.
                            if (quickBarBottom > parkingScreen.WorkingArea.Bottom / dpi.DpiScaleX)
                            {
                                Top = parkingScreen.WorkingArea.Bottom / dpi.DpiScaleX - this.ActualHeight;
                            }
                        }
                    }
                    else
                    {
                        Left = parkingScreen.Bounds.Left / dpi.DpiScaleX;
                    }
                    // This final clamp keeps the icon 5 DIPs above the screen's bottom bound.
                    if (Top >= parkingScreen.Bounds.Bottom / dpi.DpiScaleX - this.ActualHeight) Top = parkingScreen.Bounds.Bottom / dpi.DpiScaleX - this.ActualHeight - 5;
                    isMiniMode = true;
                }
            }
            else if (!isTopRightInTheScreen && !isBottomRightInTheScreen)
            {
                // Both right corners are off-screen, the mirror of the case above. The icon is
                // pinned 63 DIPs (58 wide plus 5) left of the screen's right bound.
                if (isTopLeftInTheScreen)
                    parkingScreen = GetScreen(new Point(quickBarLeft, quickBarTop));
                else if (isBottomLeftInTheScreen)
                    parkingScreen = GetScreen(new Point(quickBarLeft, quickBarBottom));
                if (parkingScreen != null)
                {
                    topQuickBar.Visibility = Visibility.Collapsed;
                    pButton.Visibility = Visibility.Visible;
                    this.Width = miniIconWidth;
                    this.Height = miniIconHeight;
                    miniIconType = MiniIconType.LeftTopBottom;
                    Screen centerPanelWindowScreen = null;
                    var centerPointInScreen = GetCenterPanelWindowTopLeft();
                    centerPanelWindowScreen = GetScreen(centerPointInScreen);
                    if (centerPanelWindowScreen != null && (parkingScreen.Bounds.Left != centerPanelWindowScreen.Bounds.Left || parkingScreen.Bounds.Top != centerPanelWindowScreen.Bounds.Top))
                    {
                        // A working area that is narrower but starts at the bounds' left has its
                        // missing width subtracted too. Example at scale 1: a 1920-pixel screen
                        // with a 1860-pixel working area gives dif = 60, so Left = 1920 - 63 - 60
                        // = 1797.
                        if (parkingScreen.Bounds.Width != parkingScreen.WorkingArea.Width && parkingScreen.WorkingArea.X == parkingScreen.Bounds.X)
                        {
                            int dif = parkingScreen.Bounds.Width - parkingScreen.WorkingArea.Width;
                            Left = parkingScreen.Bounds.Right / dpi.DpiScaleX - (miniIconWidth + 5)- dif;
                        }
                        else
                        {
                            Left = parkingScreen.Bounds.Right / dpi.DpiScaleX - (miniIconWidth + 5);
                            if (quickBarBottom > parkingScreen.WorkingArea.Bottom / dpi.DpiScaleX)
                            {
                                Top = parkingScreen.WorkingArea.Bottom / dpi.DpiScaleX - this.ActualHeight;
                            }
                        }
                    }
                    else
                    {
                        if (Top >= parkingScreen.Bounds.Bottom / dpi.DpiScaleX - this.ActualHeight) Top = parkingScreen.Bounds.Bottom / dpi.DpiScaleX - this.ActualHeight - 5;
                        Left = parkingScreen.Bounds.Right / dpi.DpiScaleX - (miniIconWidth + 5);
                    }
                    isMiniMode = true;
                }

            }
            // 左下と右下が表示されていない場合
            else if (!isBottomLeftInTheScreen && !isBottomRightInTheScreen)
            {
                // Both bottom corners are off-screen, so the icon parks on the screen of a top
                // corner and moves down toward that screen's bottom.
                if (isTopLeftInTheScreen)
                    parkingScreen = GetScreen(new Point(quickBarLeft, quickBarTop));
                else if (isTopRightInTheScreen)
                    parkingScreen = GetScreen(new Point(quickBarRight, quickBarTop));
                if (parkingScreen != null)
                {
                    topQuickBar.Visibility = Visibility.Collapsed;
                    pButton.Visibility = Visibility.Visible;
                    this.Width = miniIconWidth;
                    this.Height = miniIconHeight;
                    miniIconType = MiniIconType.LeftRightTop;
                    Screen centerPanelWindowScreen = null;
                    var centerPointInScreen = GetCenterPanelWindowTopLeft();
                    centerPanelWindowScreen = GetScreen(centerPointInScreen);
                    // On the center panel's screen the icon sits 47 DIPs (42 high plus 5) above
                    // the working area's bottom. On other screens it is placed against the bounds'
                    // bottom instead, less the height difference when the working area is shorter
                    // only at the bottom.
                    if (centerPanelWindowScreen != null && parkingScreen.Bounds.Left == centerPanelWindowScreen.Bounds.Left && parkingScreen.Bounds.Top == centerPanelWindowScreen.Bounds.Top)
                    {
                        Top = parkingScreen.WorkingArea.Bottom / dpi.DpiScaleX - (miniIconHeight + 5);
                    }
                    else
                    {
                        if (parkingScreen.Bounds.Width == parkingScreen.WorkingArea.Width && parkingScreen.WorkingArea.Y == parkingScreen.Bounds.Y)
                        {
                            // Example: bounds height 1080 and working height 1040 give dif = 40.
                            // If the bar is low enough, Top becomes 1080 - 47 - 40 = 993.
                            int dif = parkingScreen.Bounds.Height - parkingScreen.WorkingArea.Height;
                            if (Top >= parkingScreen.Bounds.Bottom / dpi.DpiScaleX - this.ActualHeight - dif) Top = parkingScreen.Bounds.Bottom / dpi.DpiScaleX - (miniIconHeight + 5) - dif;
                        }
                        else Top = parkingScreen.Bounds.Bottom / dpi.DpiScaleX - (miniIconHeight + 5);
                    }
                    isMiniMode = true;
                }


            }
            else
            {
                // No collapse happens in this branch. If the top-left alone is off-screen while
                // the top-right is on, nothing changes.
                if (!isTopLeftInTheScreen && isTopRightInTheScreen)
                {
                    return;
                }

                // Otherwise the screen under the top-left is recorded. On a screen other than the
                // center panel's, whose working area is shorter only at the bottom, a bar hanging
                // below the working area has Top moved by the same formula the bottom branch uses.
                parkingScreen = GetScreen(new Point(quickBarLeft, quickBarTop));

                if (parkingScreen != null && parkingScreen.Bounds.Width == parkingScreen.WorkingArea.Width && parkingScreen.WorkingArea.Y == parkingScreen.Bounds.Y)
                {
                    Screen centerPanelWindowScreen = null;
                    var centerPointInScreen = GetCenterPanelWindowTopLeft();
                    centerPanelWindowScreen = GetScreen(centerPointInScreen);
                    if (centerPanelWindowScreen != null && parkingScreen.Bounds.Left == centerPanelWindowScreen.Bounds.Left && parkingScreen.Bounds.Top == centerPanelWindowScreen.Bounds.Top)
                    {
                    }
                    else
                    {
                        if(quickBarBottom > parkingScreen.WorkingArea.Bottom / dpi.DpiScaleX)
                        {
                            int dif = parkingScreen.Bounds.Height - parkingScreen.WorkingArea.Height;
                            if (Top >= parkingScreen.Bounds.Bottom / dpi.DpiScaleX - this.ActualHeight - dif) Top = parkingScreen.Bounds.Bottom / dpi.DpiScaleX - (miniIconHeight + 5) - dif;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts each monitor's pixel bounds to DIPs using this window's horizontal scale,
        /// applied to Y as well, and tests the point against half-open ranges. Example at 150%: a
        /// 1920-pixel screen at 0 covers X from 0 up to, but not including, 1280.
        /// </summary>
        private bool CheckPointIsInTheScreen(Point p)
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            foreach (Screen s in Screen.AllScreens)
            {
                if (p.X >= (s.Bounds.Left / dpi.DpiScaleX) && p.X < (s.Bounds.Right / dpi.DpiScaleX) && p.Y >= (s.Bounds.Top / dpi.DpiScaleX) && p.Y < (s.Bounds.Bottom / dpi.DpiScaleX))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same test as CheckPointIsInTheScreen, but returns the first matching Screen, or null
        /// when the point lies on none.
        /// </summary>
        private Screen GetScreen(Point p)
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            foreach (Screen s in Screen.AllScreens)
            {
                if (p.X >= (s.Bounds.Left / dpi.DpiScaleX) && p.X < (s.Bounds.Right / dpi.DpiScaleX) && p.Y >= (s.Bounds.Top / dpi.DpiScaleX) && p.Y < (s.Bounds.Bottom / dpi.DpiScaleX))
                {
                    return s;
                }
            }
            return null;
        }

        private bool isMiniMode = false;
        /// <summary>
        /// Restores the bar at the size saved before collapsing, then repositions it by
        /// miniIconType. LeftRightTop keeps it inside the screen's right bound and raises it 5
        /// DIPs. LeftTopBottom aligns its right edge with the right bound, less any width missing
        /// from the working area. RightTopBottom moves it to the working area's left.
        /// </summary>
        private void PButton_Click(object sender, RoutedEventArgs e)
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            topQuickBar.Visibility = Visibility.Visible;
            pButton.Visibility = Visibility.Collapsed;
            this.Width = quickBarWidth;
            this.Height = quickBarHeight;
            isMiniMode = false;

            switch (miniIconType)
            {
                case MiniIconType.LeftRightTop:
                    if (parkingScreen != null)
                    {
                        if (Left + this.ActualWidth > parkingScreen.Bounds.Right / dpi.DpiScaleX) Left = parkingScreen.Bounds.Right / dpi.DpiScaleX - this.ActualWidth;
                        Top -= 5;
                    }
                    break;
                case MiniIconType.LeftTopBottom:
                    if (parkingScreen != null)
                    {
                        if (parkingScreen.Bounds.Width != parkingScreen.WorkingArea.Width && parkingScreen.WorkingArea.X == parkingScreen.Bounds.X)
                        {
                            int dif = parkingScreen.Bounds.Width - parkingScreen.WorkingArea.Width;
                            Left = parkingScreen.Bounds.Right / dpi.DpiScaleX - this.ActualWidth - dif;
                        }
                        else Left = parkingScreen.Bounds.Right / dpi.DpiScaleX - this.ActualWidth;
                    }
                    break;
                case MiniIconType.RightTopBottom:
                    if (parkingScreen != null)
                    {
                        Left = parkingScreen.WorkingArea.X / dpi.DpiScaleX;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only ResetToolbarPosition is handled, and it re-runs InitLocation.
        /// </summary>
        private void OnReceiveGlobalEvent(GlobalEventArgs ages)
        {
            if (ages != null)
            {
                if (ages.CommandType == EnumCommandType.ResetToolbarPosition)
                {
                    InitLocation();
                }
            }
        }
    }
}
