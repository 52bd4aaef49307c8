/*
 * Code-behind for the studio's main project window that turns window, tab-list and view-model
 * events into calls on the singleton ProjectMainViewModel and on shared static state in
 * WindowManager and Global. Resizing, minimizing and the maximize and normal buttons write a start
 * or stop state and a StopIndex derived from WindowManager.PageIndex. The two buttons size the
 * window themselves through a native MoveWindow call and then publish a layout refresh. Tab
 * changes are refused while studio recording runs, and projectmain_Closing either shuts the
 * application down or disposes data and closes only this window, guarded by isOnlyClose.
 */
using Launcher.Manager;
using Launcher.Studio.Annotation.Utility;
using Launcher.Studio.Common;
using Launcher.Studio.Common.Hotkeys;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.SettingsViewModels;
using Launcher.Studio.Views.HomePage;
using Launcher.Studio.Views.HomePage.ToolBars;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for ProjectMainView.xaml
    /// </summary>
    public partial class ProjectMainView : Window
    {
        #region private members

        /// <summary>
        /// Normal-mode window size in device-independent units; btnNormal_Click scales it by the
        /// monitor DPI, and OnRenderSizeChanged compares the rendered width with W_WIDTH to set
        /// Global.isNormalMode.
        /// </summary>
        private const int W_WIDTH = 1092;
        private const int W_HEIGHT = 672;
        /// <summary>
        /// Shared singleton that is also the DataContext; its property-change notifications drive
        /// showing and closing this window.
        /// </summary>
        private ProjectMainViewModel _viewModel = ProjectMainViewModel.Instance;
        /// <summary>
        /// Set once projectmain_Closing has disposed data and begun closing the window, so any
        /// later call to projectmain_Closing returns at once without disposing again or shutting
        /// down.
        /// </summary>
        private bool isOnlyClose = false;
        /// <summary>
        /// Offset added to WindowManager.PageIndex when a resize or restore stops playback; for
        /// PageIndex 5 the StopIndex becomes 7.
        /// </summary>
        private const int SKIP_RECORDING = 2;
        #endregion

        public ProjectMainView()
        {
            // Binding and the property-change subscription are set up right after
            // InitializeComponent, before any other handler is attached.
            this.InitializeComponent();
            this.DataContext = _viewModel;
            _viewModel.PropertyChanged += new PropertyChangedEventHandler(_viewModel_PropertyChanged);

            // Work that needs the window to exist runs on Loaded: it registers this window as
            // WindowManager.MainWindow, applies the title style, runs the project file cleaner and
            // shows the welcome content.
            this.Loaded += (s, arg) =>
            {
                WindowManager.MainWindow = this;
                Global.SetTitleWindowStyle();
                ProjectFilesCleaner.Instance.CleanProjectFiles();
                _viewModel.ShowProjectWelcome();
            };
            TabList.PreviewKeyDown += new KeyEventHandler(TabList_PreviewKeyDown);
            TabList.MouseLeftButtonUp += TabList_MouseLeftButtonUp;
            StateChanged += new EventHandler(ProjectMainWindow_StateChanged);
            Closing += new CancelEventHandler(ProjectMainView_Closing);
            MenuDropAlignmentHelper.DisableSystemMenuAlignment();
            // Hooking CurrentChanging on the tab items view lets Items_CurrentChanging cancel a
            // tab switch before the new tab becomes current.
            TabList.Items.CurrentChanging += Items_CurrentChanging;

            // A left press anywhere in the window and losing activation both end scene-name
            // editing through MoveFocusAfterEditingSceneName.
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ProjectMainView_PreviewMouseLeftButtonDown);
            Deactivated += ProjectMainView_Deactivated;
            SizeChanged += ProjectMainView_SizeChanged;
        }
        /// <summary>
        /// Each size change asks the view model to update its more-tab items.
        /// </summary>
        private void ProjectMainView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _viewModel?.UpdateMoreTabItems();
        }
        private void ProjectMainView_Deactivated(object sender, EventArgs e)
        {
            MoveFocusAfterEditingSceneName();
        }

        /// <summary>
        /// Only the text box named txtSceneName is affected: when it holds keyboard focus and
        /// Global.IsDownInControl does not report it, focus moves to the next element so the edit
        /// loses focus. Errors are logged and swallowed because this runs from window-level mouse
        /// and deactivate handlers.
        /// </summary>
        private void MoveFocusAfterEditingSceneName()
        {
            try
            {
                var txtBox = Keyboard.FocusedElement as TextBoxBase;
                if (txtBox != null && !Global.IsDownInControl(txtBox))
                {
                    if (txtBox.Name == "txtSceneName")
                    {
                        txtBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("MoveFocusAfterEditingSceneName error: " + ex);
            }
        }

        private void ProjectMainView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MoveFocusAfterEditingSceneName();
        }

        /// <summary>
        /// Unless a TextBox holds focus, a worker task waits 500 ms and then, on the UI dispatcher,
        /// looks up the studio window by its title and focuses and activates it; the wait runs off
        /// the UI thread, so the click handler returns at once.
        /// </summary>
        private void TabList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(Keyboard.FocusedElement is TextBox))
            {
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(500);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var wnd = Global.GetWindow("Milerel Presenter Studio");
                        if (wnd != null)
                        {
                            wnd.Focus();
                            wnd.Activate();
                        }
                    });
                });
            }
        }
        /// <summary>
        /// A height change marks playback stopped with StopIndex two pages past the current one.
        /// Global.isNormalMode is true only when the new width truncates to exactly W_WIDTH: a
        /// width of 1092.6 gives true, and 1093 gives false.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (sizeInfo.HeightChanged)
            {
                // stop video playing because of size chaning
                WindowManager.CurrentState = WinState.Stop;
                WindowManager.StopIndex = WindowManager.PageIndex + SKIP_RECORDING;
            }
            Global.isNormalMode = (int)sizeInfo.NewSize.Width == W_WIDTH;
        }

        /// <summary>
        /// The native driver is disposed on close only when no studio recording is in progress.
        /// </summary>
        void ProjectMainView_Closing(object sender, CancelEventArgs e)
        {
           App app = Application.Current as App;
            if (!app.recordingManager.IsStudioRecording)
                PPDriverManager.Dispose();
        }

        /// <summary>
        /// Maximized stretches root to the window's size; Minimized records Start with StopIndex at
        /// the current page; Normal records Stop with StopIndex offset by SKIP_RECORDING.
        /// </summary>
        void ProjectMainWindow_StateChanged(object sender, EventArgs e)
        {

            if (this.WindowState == WindowState.Maximized)
            {
                this.root.Width = this.Width;
                this.root.Height = this.Height;
            }
                

            if (this.WindowState == WindowState.Minimized)
            {
                // stop video playing because of size chaning
                WindowManager.CurrentState = WinState.Start;
                WindowManager.StopIndex = WindowManager.PageIndex;
            }

            if (this.WindowState == WindowState.Normal)
            {
                // stop video playing because of size chaning
                WindowManager.CurrentState = WinState.Stop;
                WindowManager.StopIndex = WindowManager.PageIndex + SKIP_RECORDING;
            }
        }

        /// <summary>
        /// Property names act as commands: OpenStudioMode shows the window, and CloseStudioMode
        /// runs projectmain_Closing with a null sender, which takes the dispose-and-close-only
        /// path.
        /// </summary>
        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OpenStudioMode")
            {
                ShowWindow();
            }
            else if (e.PropertyName == "CloseStudioMode")
            {
                projectmain_Closing(null, null);
            }
        }

        /// <summary>
        /// For each tab that has a home view, clears its scenes and unregisters its view model's
        /// events; tabs without a home view are skipped. Every item in TabList must be a
        /// TabItemModel for the foreach cast to succeed.
        /// </summary>
        void ClearViewAllScene()
        {
            foreach (TabItemModel tabItemModel in this.TabList.Items)
            {
                var homePageView = tabItemModel.HomeView;
                if (homePageView != null)
                {
                    homePageView.ClearViewAllScene();
                    var homePageViewModel = homePageView.GetViewModel();
                    if (homePageViewModel != null)
                    {
                        homePageViewModel.UnregisterEvent();
                    }                   
                }
            }
        }



        private void OnboardingFinished(object sender, EventArgs e)
        {
            Global.Publish(new GlobalEventArgs(EnumCommandType.ExitPresentMode));
        }

        /// <summary>
        /// Every left press hides the selection adorner first; dragging happens only while
        /// Global.canMoveWindow is true, which btnMaxmize_Click clears and btnNormal_Click sets.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner));
            if (Global.canMoveWindow)
                this.DragMove();
        }

        /// <summary>
        /// Maximizes by moving the window onto its monitor's work area rather than by changing
        /// WindowState, so this resize step does not raise ProjectMainWindow_StateChanged.
        /// </summary>
        private void btnMaxmize_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.StopIndex = WindowManager.PageIndex;
            WindowManager.CurrentState = WinState.Start;
            WindowManager.CurrentStatus = WindowStatus.Maxmize;

            // During onboarding step 10, the first project in the first tab's manage view stops
            // showing its onboarding marker.
            if (Global.currentOnOnBoardingSteps != null && Global.currentOnOnBoardingSteps.Name == "popupOnBoardingstep10")
            {
                if (TabList.Items.Count > 0)
                {
                    var tabItem = this.TabList.Items[0] as TabItemModel;
                    if (tabItem != null)
                    {
                        var manageVM = tabItem.CurrentTabContentViewModel as ProjectManageViewModel;
                        if (manageVM != null && manageVM.ProjectList != null && manageVM.ProjectList.Count > 0)
                        {
                            if (manageVM.ProjectList[0].ShowOnboarding)
                            {
                                manageVM.ProjectList[0].ShowOnboarding = false;
                            }
                        }
                    }
                }
            }

            // The current onboarding popup is closed before the resize and reopened afterwards,
            // except for step 10.
            Global.canMoveWindow = false;
            if (Global.currentOnOnBoardingSteps!=null) Global.currentOnOnBoardingSteps.IsOpen = false;
            this.btnNormal.Visibility = Visibility.Visible;
            this.btnMaxmize.Visibility = Visibility.Collapsed;

            var dpi = VisualTreeHelper.GetDpi(this);

            //work area is resolution exclude taskbar
            //get current target monitor work area
            var screen = System.Windows.Forms.Screen.FromHandle(
                 new System.Windows.Interop.WindowInteropHelper(this).Handle);
            var workAreaOrigon_x = screen.WorkingArea.Left;
            var workAreaOrigon_y = screen.WorkingArea.Top;
            var workAreaWidth = screen.WorkingArea.Width;
            var workAreaHeight = screen.WorkingArea.Height;

            // For example, a work area at (0,0) that is 1920 by 1040 gives the window exactly that
            // rectangle.
            User32Api.MoveWindow(
                new System.Windows.Interop.WindowInteropHelper(this).Handle,
                workAreaOrigon_x,
                workAreaOrigon_y,
                workAreaWidth,
                workAreaHeight,
                true);

            // The layout refresh and the popup reopening run on this window's dispatcher after a
            // 100 ms wait on a worker thread, not straight after the native move.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.Invoke(() =>
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshCenterPanelViewLayout));
                    if (Global.currentOnOnBoardingSteps!=null && Global.currentOnOnBoardingSteps.Name != "popupOnBoardingstep10")
                        Global.currentOnOnBoardingSteps.IsOpen = true;
                });
            });
        }

        /// <summary>
        /// Restores the fixed-size layout, centred in the work area of the monitor the window is
        /// on, also through MoveWindow rather than WindowState.
        /// </summary>
        private void btnNormal_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.StopIndex = WindowManager.PageIndex;
            WindowManager.CurrentState = WinState.Start;
            WindowManager.CurrentStatus = WindowStatus.Normal;
            Global.canMoveWindow = true;

            var dpi = VisualTreeHelper.GetDpi(this);

            var screen = System.Windows.Forms.Screen.FromHandle(
                 new System.Windows.Interop.WindowInteropHelper(this).Handle);

            //full width/height are device independent wpf size(dip)
            //PPS layout must base on dip, so use dpiscale to assign size.
            var setWidth = (int)(W_WIDTH * dpi.DpiScaleX);
            // Worked example at 150% scaling: 1092 × 1.5 = 1638 and 672 × 1.5 = 1008 pixels.
            var setHeigt = (int)(W_HEIGHT * dpi.DpiScaleY);

            // Centring margins are clamped at zero, so a work area smaller than the scaled window
            // puts it at the work area's top-left; with a 1920-wide work area and a width of 1638,
            // the left margin is 141.
            var marginLeftRigt = Math.Max((screen.WorkingArea.Width - W_WIDTH * dpi.DpiScaleX) / 2, 0);
            var marginTopBottom = Math.Max((screen.WorkingArea.Height - W_HEIGHT * dpi.DpiScaleY) / 2, 0);

            // Adding WorkingArea.Left and Top positions the window relative to its own monitor
            // rather than the primary one.
            var left = (int)marginLeftRigt + screen.WorkingArea.Left;
            var top = (int)marginTopBottom + screen.WorkingArea.Top;

            User32Api.MoveWindow(
                new System.Windows.Interop.WindowInteropHelper(this).Handle,
                left, top,
               setWidth,
                setHeigt,
                true);
            this.btnNormal.Visibility = Visibility.Collapsed;
            this.btnMaxmize.Visibility = Visibility.Visible;

            // The layout refresh is published on this window's dispatcher after a 20 ms wait on a
            // worker thread.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(20);
                this.Dispatcher.Invoke(() =>
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshCenterPanelViewLayout));
                });
            });
        }

        public void ShowWindow()
        {
            this.Show();
        }

        /// <summary>
        /// DoMaxmize and DoNormal let other code run the button handlers; the handlers do not read
        /// their arguments, so null is accepted.
        /// </summary>
        public void DoMaxmize()
        {
            btnMaxmize_Click(null, null);
        }

        public void DoNormal()
        {
            btnNormal_Click(null, null);
        }

        public ProjectMainViewModel GetViewModel()
        {
            return _viewModel;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        public void SetColorPanelType(EnumColorPanelType colorPanelType)
        {
        }

        private void Step6(object sender, RoutedEventArgs e)
        {

        }

        private void Step5(object sender, RoutedEventArgs e)
        {

        }

        private void Step4(object sender, RoutedEventArgs e)
        {

        }

        private void Step3(object sender, RoutedEventArgs e)
        {

        }

        private void Step2(object sender, RoutedEventArgs e)
        {

        }

        private void Step1(object sender, RoutedEventArgs e)
        {

        }

        public void ShowProjectManageView()
        {

        }

        public void ShowWidgets()
        {

        }

        public void ShowShareDemo()
        {

        }

        public void NewLowerThird()
        {

        }
        public void ShowLowerThirdMaxHeightError()
        {

        }
        public void ShowLowerThirdNewLogo()
        {

        }

        public void ShowLowerThirdErrorWeigh()
        {

        }

        public void ShowLowerThirdErrorFormat()
        {

        }

        public void ShowEmptySticky()
        {

        }

        public void ShowFilledSticky()
        {

        }

        public void ShowMaxSizeError()
        {

        }

        public void ShowMorethanOneSticky()
        {

        }

        public void ShowAnnoationNormalToolBar()
        {

        }

        /// <summary>
        /// Does nothing while a TextBox has focus. Escape publishes ExitPresentMode. Outside
        /// widgets mode, Up and Left raise the previous-scene event and Down and Right raise the
        /// next-scene event, passing the key name as sender, while Ctrl+Shift with an arrow returns
        /// without raising either event.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.FocusedElement is TextBox)
                return;

            if (e.Key == Key.Escape)
                Global.Publish(new GlobalEventArgs(EnumCommandType.ExitPresentMode));

            if (!Global.isInWidgetsMode)
            {
                if (e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.Up)
                    return;
                if (e.Key == Key.Up)
                    Global.ShowPreviousSceneEvent?.Invoke(Key.Up.ToString(), null);

                if (e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.Down)
                    return;
                if (e.Key == Key.Down)
                    Global.ShowNextSceneEvent?.Invoke(Key.Down.ToString(), null);

                if (e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.Left)
                    return;
                if (e.Key == Key.Left)
                    Global.ShowPreviousSceneEvent?.Invoke(Key.Left.ToString(), null);

                if (e.KeyboardDevice.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == Key.Right)
                    return;
                if (e.Key == Key.Right)
                    Global.ShowNextSceneEvent?.Invoke(Key.Right.ToString(), null);
            }
        }

        /// <summary>
        /// isSwitchingProject is set before any check and is cleared here only when the switch is
        /// refused because of recording.
        /// </summary>
        private void Items_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
            Global.isSwitchingProject = true;

            App app = Application.Current as App;
            // While studio recording runs, a cancelable change is refused: the selection is set
            // back to the view's current item, and the recording message is shown over the center
            // panel window if it is visible, otherwise over the studio window.
            if (app.recordingManager != null &&
                app.recordingManager.IsStudioRecording &&
                e.IsCancelable)
            {
                var changingItem = ((System.ComponentModel.ICollectionView)sender).CurrentItem as TabItemModel;
                var selectedItem = this.TabList.SelectedItem as TabItemModel;
                if (changingItem != null && selectedItem != null)
                {
                    e.Cancel = true;
                    this.TabList.SelectedItem = changingItem;

                    Window wnd = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                    Global.LogInfo("Show msg -> Items_CurrentChanging");
                    RecordingManager.ShowRecordingMsg(wnd);

                    Global.isSwitchingProject = false;
                }
            }



            else
            {
                // Without recording, a view-model SelectedIndex of 0 or -1 clears the global scene
                // list and hides the center panel window; index 1 and above leave both alone.
                if (_viewModel.SelectedIndex < 1)
                {
                    Global.currentSceneList = null;
                    Global.Publish(new GlobalEventArgs(EnumCommandType.HideCenterPanelWindow));
                }
            }

        }

        /// <summary>
        /// Left and Right are marked handled so the tab list does not change selection with them,
        /// except when a TextBox has focus and needs the caret keys; Window_KeyUp still receives
        /// them for scene navigation.
        /// </summary>
        private void TabList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.FocusedElement is TextBox)
                return;

            if (e.Key == Key.Left || e.Key == Key.Right)
                e.Handled = true;
        }

        /// <summary>
        /// After isOnlyClose is set, the call does nothing. With a sender, it either refuses to
        /// close while recording, or closes the project, disposes data and shuts down the
        /// application. With a null sender (from CloseStudioMode), it disposes data, sets
        /// isOnlyClose and closes only this window without reading e.
        /// </summary>
        private void projectmain_Closing(object sender, CancelEventArgs e)
        {
            if (isOnlyClose)
            {
                return;
            }
            if (sender != null)
            {
                App app = Application.Current as App;

                if (app.recordingManager.IsStudioRecording)
                {
                    Window win = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                    Global.LogInfo("Show msg -> projectmain_Closing");
                    RecordingManager.ShowRecordingMsg(win);
                    e.Cancel = true;

                    // After the recording message, a worker waits 200 ms and then refocuses and
                    // activates the studio window on the UI dispatcher.
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(200);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var wnd = Global.GetWindow("Milerel Presenter Studio");
                            if (wnd != null)
                            {
                                wnd.Focus();
                                wnd.Activate();
                            }
                        });
                    });
                }
                else
                {
                    // The project is closed through the view model before data disposal and
                    // application shutdown.
                    _viewModel?.CloseProjectMain(true);
                    DisposeData();
                    app.Shutdown();
                }
            }
            else
            {
                DisposeData();
                isOnlyClose = true;
                this.Close();
            }
        }

        /// <summary>
        /// Both closing paths use this to release the system keyboard hook, clear every tab's
        /// scenes and event registrations, and dispose the shared audio/video view model instance.
        /// </summary>
        private void DisposeData()
        {
            HotkeysManager.ShutdownSystemHook();
            ClearViewAllScene();
            AudioVideoViewModel.DisposeInstance();
        }

        /// <summary>
        /// Tab buttons and borders carry a TabItemModel as DataContext; a click selects that
        /// project, and any other DataContext is ignored.
        /// </summary>
        private void PageItem_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button).DataContext as TabItemModel;
            if (item != null)
            {
                _viewModel.SelectProjectItem(item);
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = (sender as Border).DataContext as TabItemModel;
            if (item != null)
            {
                _viewModel.SelectProjectItem(item);
            }
        }
    }
}
