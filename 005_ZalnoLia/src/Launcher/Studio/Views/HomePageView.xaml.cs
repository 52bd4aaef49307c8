/*
 * Builds and runs the main editing page for one project, creating the scene-list, annotation and
 * home-page view models, binding them to child controls and relaying events between them and the
 * global message bus. The constructor creates the three view models and makes them share one clip
 * manager taken from the annotation view model. Loaded subscribes to global events and ink-pad
 * events, loads annotation and clip state and places the separate center-panel window over the
 * page, while Unloaded removes those subscriptions and unloads the same state. Selecting a scene
 * switches the active clip, aspect ratio and button enablement. The Present button hides the host
 * window, turns the center-panel window full screen and opens a topmost quick toolbar, and an
 * ExitPresentMode message later reverses that.
 */
using Launcher.Manager;
using Launcher.Studio.Annotation.Utility;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.Annotation;
using Launcher.Studio.Views.HomePage;
using Launcher.Studio.Views.HomePage.ToolBars;
using Newtonsoft.Json;
using psy;
using StudioResources;
using StudioResources.UserControls;
using StudioResources.VidePlayer;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AnnotationEllipseStroke = Launcher.Studio.Annotation.ShapeStrokes.EllipseStroke;
using AnnotationRectangleStroke = Launcher.Studio.Annotation.ShapeStrokes.RectangleStroke;
using AnnotationShapeStroke = Launcher.Studio.Annotation.ShapeStrokes.ShapeStroke;
using CommonType = Launcher.Studio.Common.EnumCommandType;
namespace Launcher.Studio.Views
{
    /// <summary>
    /// HomePageView.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageView : UserControl, INotifyPropertyChanged
    {
        #region "属性定义"
        /// <summary>
        /// Handlers attached here receive the bubbling routed event that btnStep4Next_Click raises
        /// after closing the fourth onboarding popup; Step5 and Step6 below work the same way for
        /// their steps.
        /// </summary>
        public event RoutedEventHandler Step4
        {
            add { AddHandler(Step4ToNextStepEvent, value); }
            remove { RemoveHandler(Step4ToNextStepEvent, value); }
        }
        public event RoutedEventHandler Step5
        {
            add { AddHandler(Step5ToNextStepEvent, value); }
            remove { RemoveHandler(Step5ToNextStepEvent, value); }
        }
        public event RoutedEventHandler Step6
        {
            add { AddHandler(Step6ToNextStepEvent, value); }
            remove { RemoveHandler(Step6ToNextStepEvent, value); }
        }
        /// <summary>
        /// Registered with the Bubble strategy, so an ancestor element can handle the step
        /// transitions; the raising code passes plain RoutedEventArgs with this control as source.
        /// </summary>
        public static readonly RoutedEvent Step4ToNextStepEvent = EventManager.RegisterRoutedEvent("Step4ToNextStepEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventArgs<object>), typeof(SceneListView));
        public static readonly RoutedEvent Step5ToNextStepEvent = EventManager.RegisterRoutedEvent("Step5ToNextStepEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventArgs<object>), typeof(SceneListView));
        public static readonly RoutedEvent Step6ToNextStepEvent = EventManager.RegisterRoutedEvent("Step6ToNextStepEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventArgs<object>), typeof(SceneListView));
        /// <summary>
        /// Created in the constructor over the center panel's ink canvas; its clipManager is the
        /// single instance that _viewModel and sceneListViewModel also hold.
        /// </summary>
        public Launcher.Studio.ViewModels.Annotation.AnnotationViewModel AnnotationViewModel { get; private set; }
        /// <summary>
        /// Built from the project passed to the constructor and used as DataContext for both the
        /// scene list and the right panel.
        /// </summary>
        public Launcher.Studio.ViewModels.SceneListViewModel sceneListViewModel { get; private set; }
        /// <summary>
        /// The page's own DataContext; it receives the shared clip manager and the annotation view
        /// model right after construction.
        /// </summary>
        public Launcher.Studio.ViewModels.HomePageViewModel _viewModel { get; private set; }

        /// <summary>
        /// Static, so it is shared by every instance of this page; the background tasks that clear
        /// inSceneSwitch lock on it, which makes their one-second waits run one after another.
        /// </summary>
        private static readonly object lockobj = new object();
        private object _object = new object();
        /// <summary>
        /// Last scene selected in the list; Loaded uses it to choose between showing
        /// centerPanelView or empty content in the center-panel window.
        /// </summary>
        private Launcher.Studio.Models.Project.SceneEntityModel currentScene = null;

        //slidepanel宽高原始值
        private double bgOrgHeight = -1;
        /// <summary>
        /// A value of -1 for both sizes means the background border has not been measured yet;
        /// Loaded sets them on its first run only.
        /// </summary>
        private double bgOrgWidth = -1;

        /// <summary>
        /// Cached for the recording manager and logger used by the thumbnail handlers.
        /// </summary>
        private App app = Application.Current as App;

        /// <summary>
        /// Created in code rather than markup; its ink canvas feeds AnnotationViewModel, and
        /// CenterPanelWindow.ShowOnUIElement places it over the centerPanel element.
        /// </summary>
        private Launcher.Studio.Views.CenterPanelView centerPanelView = new CenterPanelView();
        #endregion

        /// <summary>
        /// Order matters: the scene list view model must exist before the annotation and home view
        /// models, which take it as an argument, and the annotation view model must exist before
        /// its clipManager is copied into the others.
        /// </summary>
        public HomePageView(Launcher.Studio.Models.ProjectEntityModel projectModel)
        {
            InitializeComponent();

            #region "页面初始化"

            //初始化场景界面
            sceneListViewModel = new Launcher.Studio.ViewModels.SceneListViewModel(projectModel);
            this.SceneListView.DataContext = sceneListViewModel;
            this.rightPanelView.DataContext = sceneListViewModel;

            if (sceneListViewModel != null)
            {
                sceneListViewModel.SelectedSceneChanged += sceneListViewMode_SelectedSceneChanged;
                sceneListViewModel.IsEmptySceneListPropertyChanged += sceneListViewMode_IsEmptySceneListPropertyChanged;
                sceneListViewModel.SceneAdded += sceneListViewModel_SceneAdded;
                sceneListViewModel.AddFileHandler += sceneListViewModel_AddFileHandler;
            }
            // The annotation view model gets the center panel's ink canvas, so drawing commands
            // act on the canvas shown in the center-panel window.
            AnnotationViewModel = new AnnotationViewModel(centerPanelView.inkCanvas, projectModel, sceneListViewModel);

            //初始化CenterPanel中inkcanvas容器
            this.centerPanelView.DataContext = AnnotationViewModel;
            this.driverContainer.DataContext = AnnotationViewModel;
            this.annotationNormalPanel.DataContext = AnnotationViewModel;

            //从服务器获取模式
            Global.ShowSplashBg = ServerOperation.getCameraMode();
            this.AnnotationViewModel.ShowSplashBg = Global.ShowSplashBg;
            _viewModel = new HomePageViewModel(projectModel, sceneListViewModel);
            this.DataContext = _viewModel;

            // Copying the reference makes all three view models operate on the same clip manager,
            // so clip changes made through any one are visible to the others.
            _viewModel.clipManager = AnnotationViewModel.clipManager;
            this.sceneListViewModel.clipManager = _viewModel.clipManager;

            _viewModel.AnnotationVM = AnnotationViewModel;

            _viewModel.ScreenProportionChanged += homepageViewModel_ScreenProportionChanged;

            this.centerPanelView.inkCanvas.TrashChanged += inkCanvas_TrashChanged;
            this.widgetsToolPanel.widgetsPanelView.NewStickyEvent += widgetsPanelView_NewStickyEvent;

            // A click inside the main container but outside the right panel, the right container
            // and the widgets panel, whose source is neither a widgets panel nor an annotation
            // panel, publishes HideSelectionAdorner; OnReceiveGlobalMessage answers it by
            // unselecting strokes.
            this.mainContainer.MouseDown += (s, args) =>
            {
                if (!Global.IsDownInControl(this.rightPanelView)
                    && !Global.IsDownInControl(this.rightContainer)
                    && !Global.IsDownInControl(this.widgetsToolPanel))
                {
                    if (!(args.Source is WidgetsToolPanel) && !(args.Source is AnnotationNormalPanel))
                    {
                        Global.Publish(new GlobalEventArgs(CommonType.HideSelectionAdorner));
                    }
                }
            };
            // Global and ink-pad subscriptions are made in Loaded and removed in Unloaded, so
            // repeated load and unload pairs do not stack handlers.
            this.Loaded += HomePageView_Loaded;

            // Two-way volume sync: moving the audio bar sets the clip manager's video volume, and
            // the view model's VolumeChanged pushes its value back into the bar.
            this.audioBar.VolumeChanged += delegate (object s, RoutedPropertyChangedEventArgs<double> e)
            {
                _viewModel.clipManager.SetVideoVolum(e.NewValue);
            };
            _viewModel.VolumeChanged += (s, e) =>
            {
                audioBar.SetVolume(e);
            };
            this.Unloaded += HomePageView_Unloaded;
            #endregion
        }

        /// <summary>
        /// SaveThumbnailEvent is fired with a null sender before OnSaveThumbnail is unsubscribed,
        /// so this page still saves the selected scene's thumbnail on its way out.
        /// </summary>
        private void HomePageView_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnReceiveGlobalMessage);
            if (Global.SaveThumbnailEvent != null)
                Global.SaveThumbnailEvent(null, null);
            Global.ShowNextSceneEvent -= OnShowNextScene;
            Global.ShowPreviousSceneEvent -= OnShowPreviousScene;
            _viewModel.clipManager.InkPad.StickyAddingOrRemoving -= InkPad_StickyAddingOrRemoving;
            _viewModel.clipManager.InkPad.LowerThirdAddingOrRemoving -= InkPad_LowerThirdAddingOrRemoving;
            _viewModel.clipManager.InkPad.ShareViewAddingOrRemoving -= InkPad_ShareViewAddingOrRemoving;
            _viewModel.clipManager.InkPad.VideoAddingOrRemoving -= InkPad_VideoAddingOrRemoving;
            Global.RefreshThumbnailEvent -= OnRefreshThumbnail;
            Global.SaveThumbnailEvent -= OnSaveThumbnail;
            // Unloads only when both objects exist, matching the same guard Loaded uses before
            // calling load.
            if (AnnotationViewModel != null && AnnotationViewModel.clipManager != null)
            {
                AnnotationViewModel.Unload();
                this.AnnotationViewModel.clipManager.Unload();
            }
        }

        /// <summary>
        /// The scene list view model passes the new scene as sender; the list scrolls so the added
        /// scene becomes visible.
        /// </summary>
        private void sceneListViewModel_SceneAdded(object sender, EventArgs e)
        {
            if (sender != null && sender is SceneEntityModel)
                SceneListView.lstScene.ScrollIntoView(sender);
        }

        /// <summary>
        /// Debounce flag for scene navigation: while it is set, next and previous requests are
        /// ignored, and a background task clears it about 1000 ms after a switch. Two next events
        /// 300 ms apart therefore advance only one scene.
        /// </summary>
        private bool inSceneSwitch = false;
        private void OnShowNextScene(object sender, EventArgs e)
        {
            if (SceneListView.DataContext != null)
            {
                if (inSceneSwitch)
                    return;
                inSceneSwitch = true;
                var vm = SceneListView.DataContext as Launcher.Studio.ViewModels.SceneListViewModel;
                var curScene = vm.GotoNextScene();
                if (curScene != null)
                    SceneListView.lstScene.ScrollIntoView(curScene);
                // The flag is set on the UI thread and cleared on a thread-pool thread after the
                // sleep.
                Task.Factory.StartNew(() =>
                {
                    lock (lockobj)
                    {
                        Thread.Sleep(1000);
                        inSceneSwitch = false;
                    }
                });
            }
        }

        /// <summary>
        /// Mirror of OnShowNextScene using GotoPreviousScene; it shares the same flag, so a
        /// previous request within a second of a next one is dropped too.
        /// </summary>
        private void OnShowPreviousScene(object sender, EventArgs e)
        {
            if (SceneListView.DataContext != null)
            {
                if (inSceneSwitch)
                    return;
                inSceneSwitch = true;
                var vm = SceneListView.DataContext as Launcher.Studio.ViewModels.SceneListViewModel;
                var curScene = vm.GotoPreviousScene();
                if (curScene != null)
                    SceneListView.lstScene.ScrollIntoView(curScene);
                Task.Factory.StartNew(() =>
                {
                    lock (lockobj)
                    {
                        Thread.Sleep(1000);
                        inSceneSwitch = false;
                    }
                });
            }
        }

        /// <summary>
        /// Any change to the canvas trash saves the project immediately; exceptions from
        /// SaveProject are caught and discarded, so the canvas event handler does not fail.
        /// </summary>
        private void inkCanvas_TrashChanged(object sender, EventArgs e)
        {
            try
            {
                _viewModel.SaveProject();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the views in every scene, disposes the scene list resources, then empties the
        /// canvas share list and removes all views from the canvas children.
        /// </summary>
        public void ClearViewAllScene()
        {
            foreach (var scene in sceneListViewModel.SceneList)
            {
                _viewModel.ClearViewsInScene(scene, true);
            }
            sceneListViewModel.DisposeResources();
            centerPanelView.inkCanvas.ClearShareList();
            //清空inkCanvas.children中存在的stickies和lowerthirds视图,否则会imports原先工程中存在stickies和lowerthirds视图上去
            centerPanelView.inkCanvas.ClearAllViews();
        }

        public HomePageViewModel GetViewModel()
        {
            return _viewModel;
        }

        #region "属性定义"
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; does nothing when no handler is attached.
        /// </summary>
        public void OnProertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Power requests held during a presentation; btnPresent_Click creates them with
        /// DisplayRequired and SystemRequired set, and ExitFullScreen clears those flags, disposes
        /// them and nulls the fields.
        /// </summary>
        PowerRequest displaypowerrequest;
        PowerRequest systempowerrequest;
        /// <summary>
        /// Raised with null arguments when the quick toolbar window reports that onboarding
        /// finished.
        /// </summary>
        public EventHandler OnboardingFinishedEvent;
        /// <summary>
        /// Starts a presentation in this order: power requests, share views flagged as entering
        /// full screen, global and view-model flags, tool toggles unchecked, EnterPresentMode
        /// published, host window hidden, then the center-panel window goes full screen and a new
        /// topmost quick toolbar is shown.
        /// </summary>
        private void btnPresent_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.CurrentState = WinState.Start;
            displaypowerrequest = new PowerRequest("PP4 powerrequest...");
            displaypowerrequest.DisplayRequired = true;

            systempowerrequest = new PowerRequest("PP4 powerrequest...");
            systempowerrequest.SystemRequired = true;


            // Global.isPresenting is true only while EnterPresentMode is published and the host
            // window is hidden; Loaded skips placing the center-panel window when it sees the flag
            // set.
            Global.isPresenting = true;
            foreach (var item in centerPanelView.inkCanvas.Children)
            {
                if (item is ShareView)
                {
                    ShareView sv = item as ShareView;
                    sv.IsEnterFullScreen = true;
                }
            }
            Global.IsinFullscreen = true;

            sceneListViewModel.IsFullScreenMode = true;
            // Both tool toggles are cleared, so neither the annotation nor the widgets panel stays
            // checked in presentation mode.
            btnAnnotation.IsChecked = false;
            btnWidgets.IsChecked = false;

            Global.Publish(new GlobalEventArgs(CommonType.EnterPresentMode));

            var window = Window.GetWindow(this);
            window.Hide();
            Global.isPresenting = false;

            Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.FullScreenMode();
            // A new quick toolbar is created for each presentation; with no owner and Topmost set
            // it stays above the full-screen center-panel window while the host window is hidden.
            tqw = new Launcher.Studio.Views.HomePage.ToolBars.TopQuickWindow(AnnotationViewModel, sceneListViewModel);
            tqw.Owner = null;
            tqw.Topmost = true;
            tqw.OnboardingFinishedEvent += OboardingFinished;
            tqw.Show();

            // After a 500 ms delay the center-panel window is focused and activated on the UI
            // dispatcher, following the quick toolbar's Show call.
            Task.Factory.StartNew(() => {
                Thread.Sleep(500);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.Focus();
                    Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.Activate();
                });
            });

            
        }

        //exit fullscreen mode
        private void ExitFullScreen()
        {
            // Power requests are released first; each field is nulled, so a second call skips this
            // part.
            if (displaypowerrequest != null)
            {
                displaypowerrequest.DisplayRequired = false;
                displaypowerrequest.Dispose();
                displaypowerrequest = null;
            }
            if (systempowerrequest != null)
            {
                systempowerrequest.SystemRequired = false;
                systempowerrequest.Dispose();
                systempowerrequest = null;
            }

            // Each share view on the canvas is flagged as leaving full screen, the counterpart of
            // IsEnterFullScreen in btnPresent_Click.
            foreach (var item in centerPanelView.inkCanvas.Children)
            {
                if (item is ShareView)
                {
                    ShareView sv = item as ShareView;
                    sv.IsExitFullScreen = true;
                }
            }

            sceneListViewModel.IsFullScreenMode = false;
            
            var window = Window.GetWindow(this);
            DpiScale dpi = VisualTreeHelper.GetDpi(Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance);
            var screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance).Handle);
            // When moving is allowed, the host window is centred on the screen that holds the
            // center-panel window. Device pixels are divided by the DPI scale to get WPF units: a
            // 1920-pixel working area at scale 1.5 is 1280 units, so a 1000-unit window gets left
            // (1280 - 1000) / 2 = 140 plus the screen's left edge / 1.5. Math.Max keeps the offset
            // at 0 when the window is larger than the area.
            if (Global.canMoveWindow)
            {
                window.Left = Math.Max((((screen.WorkingArea.Width / dpi.DpiScaleX) - window.ActualWidth) / 2), 0) + (screen.Bounds.Left / dpi.DpiScaleX);
                window.Top = Math.Max(((screen.WorkingArea.Height / dpi.DpiScaleY) - window.ActualHeight) / 2, 0) + (screen.Bounds.Top / dpi.DpiScaleY);
            }
            // The host window is shown again before the center-panel window leaves present mode
            // with that window as its target, and the quick toolbar from btnPresent_Click is
            // closed.
            window.Show();
            Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.ExitPresentMode(window);
            if (tqw != null)
                tqw.Close();
        }

        /// <summary>
        /// Selects scene type 0 and stores it as the project's scene mode with driver type 1; if
        /// the driver is running, its visual image is refreshed. Stopping the thumbnail timer
        /// before starting it keeps only one timer running.
        /// </summary>
        private void btnPresentation_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.driverContainer.DataContext as AnnotationViewModel;
            viewModel.SceneType = 0;
            this._viewModel._projectModel.SceneMode = viewModel.SceneType;

            Global.DriveringType = 1;
            if (PPDriverManager.Started)
            {
                PPCanvasHelper.UpdateVisualImage();
            }
            Global.StopGetThumbnailTimer();
            Global.StartGetThumbnailTimer();
        }

        /// <summary>
        /// Selects scene type 1 with driver type 2; when the project has no scenes yet,
        /// AddSceneFromHomepage is published so one gets created. OnRefreshThumbnail does nothing
        /// while scene type 1 is active.
        /// </summary>
        private void btnSpearker_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnWidgets.IsChecked = false;

                var viewModel = this.driverContainer.DataContext as AnnotationViewModel;
                viewModel.SceneType = 1;
                this._viewModel._projectModel.SceneMode = viewModel.SceneType;

                Global.DriveringType = 2;
                if (viewModel.SceneListViewModelControl.SceneList.Count == 0)
                {
                    Global.Publish(new GlobalEventArgs(CommonType.AddSceneFromHomepage));
                }
            }
            catch (Exception ex)
            {
                Global.LogError("Background Mode Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Without an initialized driver this only shows a message box. Otherwise it toggles
        /// IsPresentating and starts or stops the driver canvas; stopping also resets FlipMode to
        /// 0. The result is mirrored into Global.IsPresentating, which scene selection reads to
        /// restart the canvas.
        /// </summary>
        private void btnAway_Click(object sender, RoutedEventArgs e)
        {
            if (PPDriverManager.Inited == false)
            {
                PresenterMessageBox.Show(CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio"), "", LocalText.Lang.Driver_InitFails, LocalText.Lang.OKTest, 1);
                return;
            }

            var viewModel = this.driverContainer.DataContext as AnnotationViewModel;
            viewModel.SceneListViewModelControl.IsPresentating = !viewModel.SceneListViewModelControl.IsPresentating;

            if (viewModel.SceneListViewModelControl.IsPresentating)
            {
                PPDriverManager.StartCanvas();
            }
            else
            {
                PPDriverManager.FlipMode = 0;
                PPDriverManager.StopCanvas();
            }

            Global.IsPresentating = viewModel.SceneListViewModelControl.IsPresentating;

        }

        //显示黑色背景图
        private void btnShowSplashScreen_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the splash background, persists it through the server, mirrors it globally
            // and sends a message to the driver.
            var viewModel = this.driverContainer.DataContext as Launcher.Studio.ViewModels.Annotation.AnnotationViewModel;
            viewModel.ShowSplashBg = !viewModel.ShowSplashBg;
            ServerOperation.SetMode(viewModel.ShowSplashBg);
            Global.ShowSplashBg = viewModel.ShowSplashBg;
            PPDriverManager.SendMessage();
        }

        //镜像和翻转切换按钮
        private void btnRotate_Click(object sender, RoutedEventArgs e)
        {
            // Cycles FlipMode through 0, 1 and -1: from 0 it becomes 1, from 1 it becomes 2 and
            // wraps to -1, and from -1 it becomes 0.
            int mode = PPDriverManager.FlipMode + 1;
            if (mode >= 2)
            {
                mode = -1;
            }
            PPDriverManager.FlipMode = mode;
        }

        /// <summary>
        /// The sender carries the new EnumAspectRatio as a boxed value. The work area and center
        /// panel are resized first, the ratio is written onto the selected scene when one exists,
        /// and then the project is saved to XML.
        /// </summary>
        private void homepageViewModel_ScreenProportionChanged(object sender, EventArgs e)
        {
            //刷新画布大小
            RefreshWorkArea();
            centerPanelView.RefreshUI();

            // 刷新当前场景的显示比例
            if (sceneListViewModel != null && sceneListViewModel.SelectedScene != null)
            {
                if (sender != null)
                {
                    sceneListViewModel.SelectedScene.AspectRatio = (EnumAspectRatio)sender;
                }
            }
            _viewModel.SaveToXml();
        }
        private void HomePageView_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on the first load only. The border takes the work area's full width and a
            // height from the ratio: a width of 1200 gives 900 for 4:3 and 675 for anything else.
            // Unlike RefreshWorkArea, the height is not limited here.
            if (bgOrgHeight == -1 && bgOrgWidth == -1)
            {
                if (AnnotationViewModel != null)
                {
                    var viewModel = AnnotationViewModel;
                    if (viewModel.ScreenProportion == EnumAspectRatio.Ratio4_3)
                    {
                        bgOrgHeight = bgBorder.Height = workArea.ActualWidth * 3 / 4;
                        bgOrgWidth = bgBorder.Width = workArea.ActualWidth;
                    }
                    else
                    {
                        bgOrgHeight = bgBorder.Height = workArea.ActualWidth * 9 / 16;
                        bgOrgWidth = bgBorder.Width = workArea.ActualWidth;
                    }
                }
            }
            // These ink-pad subscriptions are removed in Unloaded.
            _viewModel.clipManager.InkPad.StickyAddingOrRemoving += InkPad_StickyAddingOrRemoving;
            _viewModel.clipManager.InkPad.LowerThirdAddingOrRemoving += InkPad_LowerThirdAddingOrRemoving;
            _viewModel.clipManager.InkPad.ShareViewAddingOrRemoving += InkPad_ShareViewAddingOrRemoving;
            _viewModel.clipManager.InkPad.VideoAddingOrRemoving += InkPad_VideoAddingOrRemoving;

            // The recording manager is told whether the active ink pad already holds any video or
            // shared view.
            if (_viewModel.clipManager.InkPad.VideoList.Count == 0 && _viewModel.clipManager.InkPad.ShareList.Count == 0)
            {
                RecordingDatasManager.HasShareOrVideo = false;
            }
            else
            {
                RecordingDatasManager.HasShareOrVideo = true;
            }

            // Global subscriptions matching the removals in Unloaded.
            Global.RefreshThumbnailEvent += OnRefreshThumbnail;
            Global.SaveThumbnailEvent += OnSaveThumbnail;
            Global.ShowNextSceneEvent += OnShowNextScene;
            Global.ShowPreviousSceneEvent += OnShowPreviousScene;
            Global.Subscribe(OnReceiveGlobalMessage);
            
            if (AnnotationViewModel != null && AnnotationViewModel.clipManager != null)
            {
                this.AnnotationViewModel.load();
                this.AnnotationViewModel.clipManager.load();

                // The center-panel window is not placed during the present transition or while the
                // host is minimized; it shows centerPanelView only if a scene has already been
                // selected, otherwise empty content over centerPanel.
                if (!Global.isPresenting)
                {
                    Window window = Window.GetWindow(this);
                    if(window.WindowState != WindowState.Minimized)
                    {
                        if(currentScene != null)
                        {
                            Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.ShowOnUIElement(centerPanelView, centerPanel, window);
                        }
                        else
                        {
                            Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.ShowOnUIElement(null, centerPanel, window);
                        }
                    }
                }

                // After the background is applied from the project, the driver is messaged so its
                // cached whiteboard image is refreshed.
                this.BackgroundView.SetBackground(AnnotationViewModel.ProjectModel);

                //强制刷新白板本地缓存
                PPDriverManager.SendMessage();
            }
            // Hides the cursor adorner, announces a selected-view change and gives the canvas
            // keyboard focus.
            _viewModel.clipManager.InkPad.CursorAdorner.Hide(true);
            Global.Publish(new GlobalEventArgs(CommonType.SelectedViewChanged));
            // 确保能接收到键盘快捷键事件
            _viewModel.clipManager.InkPad.SetFocusToCanvas();
        }

        /// <summary>
        /// Quick toolbar of the current presentation; null until Present is first clicked and
        /// closed by ExitFullScreen.
        /// </summary>
        private Launcher.Studio.Views.HomePage.ToolBars.TopQuickWindow tqw;

        /// <summary>
        /// Recreated on each StickyLimitText message to hide the error text after a delay.
        /// </summary>
        private System.Timers.Timer stickyTimer = null;
        // 监听命令
        private void OnReceiveGlobalMessage(Launcher.Studio.Common.GlobalEventArgs args)
        {
            // Dispatches on the command type; any exception from a branch is logged and does not
            // leave this handler.
            try
            {
                if (args.CommandType == CommonType.HideSelectionAdorner)
                {
                    if (AnnotationViewModel != null && AnnotationViewModel.inkCanvas != null)
                    {
                        AnnotationViewModel.inkCanvas.UnSelectedStrokes();
                    }
                }
                else if (args.CommandType == CommonType.StickyLimitText)
                {
                    miniErrorMessage.MessageText = LocalText.Lang.StickyLimitText;
                    miniErrorMessage.Visibility = Visibility.Visible;

                    // Shows the sticky limit message for 3000 ms. Elapsed runs on a thread-pool
                    // thread, so the hide is marshalled through the dispatcher, and stopping the
                    // timer on its first tick makes it fire once.
                    stickyTimer = new System.Timers.Timer(3000);
                    stickyTimer.Elapsed += (y, z) =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            miniErrorMessage.Visibility = Visibility.Collapsed;
                        }));
                        stickyTimer.Stop();
                    };
                    stickyTimer.Start();
                }
                else if (args.CommandType == CommonType.UnCheckStickyButton)
                {
                    _viewModel.RefreshDeleteState();
                }
                else if (args.CommandType == CommonType.InitDragStickyView)
                {
                    if (args != null)
                    {
                        _viewModel.clipManager.InkPad.InitDragStickyView(args.Parameters as Launcher.Studio.Models.StickyEntityModel);
                    }
                }
                else if (args.CommandType == CommonType.ResetAnnotationPenMode)
                {
                    if (AnnotationViewModel != null)
                    {
                        AnnotationViewModel.SelectedShapeTool = Launcher.Studio.Annotation.EnumDrawTool.cursor.ToString();
                    }
                }
                else if (args.CommandType == CommonType.ProjectClosed)
                {
                    _viewModel.clipManager.ClearrUndoRedo();
                }
                else if (args.CommandType == CommonType.SelectScene)
                {
                    if (args.Parameters != null)
                    {
                        var model = args.Parameters as Launcher.Studio.Models.Project.SceneEntityModel;
                        if (model != null)
                            SceneListView.lstScene.ScrollIntoView(model);
                    }
                }
                else if (args.CommandType == CommonType.ExitPresentMode)
                {
                    // Several pages may receive this message; only the page whose project is
                    // current and which is in full screen acts. Clearing IsinFullscreen first
                    // makes a repeated message do nothing.
                    if (_viewModel._projectModel.ProjectID == Global.CurrentProjectID)
                    {
                        if (Global.IsinFullscreen)
                        {
                            Global.IsinFullscreen = false;
                            ExitFullScreen();
                            if (AnnotationViewModel != null)
                            {
                                AnnotationViewModel.SelectedShapeTool = Launcher.Studio.Annotation.EnumDrawTool.cursor.ToString();
                            }
                        }
                    }
                }
                else if (args.CommandType == CommonType.WidgetsViewSelected)
                {
                    // Widget selection checks the widgets toggle, whose Checked handler unchecks
                    // annotation, and forwards the arguments to the widgets panel.
                    btnWidgets.IsChecked = true;

                    this.widgetsToolPanel.WidgetsViewSelected(args);
                }
                else if (args.CommandType == CommonType.WidgetsViewUnselected)
                {
                    btnWidgets.IsChecked = false;

                    this.widgetsToolPanel.WidgetsViewUnselected(args);
                }
                else if (args.CommandType == CommonType.TextViewSelected)
                {
                    btnAnnotation.IsChecked = true;
                    this.annotationNormalPanel.TextViewSelected();
                }
                else if (args.CommandType == CommonType.TextViewUnselected)
                {
                    this.annotationNormalPanel.TextViewUnselected();
                }
                else if (args.CommandType == CommonType.StrokesSelected)
                {
                    // With exactly one selected stroke, an ellipse or rectangle loads its fill and
                    // outline colors and the color container is shown in shape form (flag true);
                    // any other single stroke loads its pen color. Zero strokes, several strokes
                    // or a non-collection parameter refresh the color and pen-size panel instead.
                    System.Windows.Ink.StrokeCollection allSelectedStrokes = args.Parameters as System.Windows.Ink.StrokeCollection;
                    if (allSelectedStrokes != null && allSelectedStrokes.Count == 1)
                    {
                        bool flag = allSelectedStrokes[0] is AnnotationEllipseStroke
                                    || allSelectedStrokes[0] is AnnotationRectangleStroke;
                        if (flag)
                        {
                            AnnotationShapeStroke shapeStroke = allSelectedStrokes[0] as AnnotationShapeStroke;
                            if (shapeStroke != null)
                            {
                                AnnotationViewModel.ShapeFillColor = shapeStroke.FillColor.ToString();
                                AnnotationViewModel.ShapeStrokeColor = shapeStroke.DrawingAttributes.Color.ToString();
                            }
                        }
                        else
                        {
                            AnnotationViewModel.PanelSelectedColor = allSelectedStrokes[0].DrawingAttributes.Color.ToString();
                        }
                        this.annotationNormalPanel.ShowColorContainer(flag);
                    }
                    else
                    {
                        annotationNormalPanel.RefreshColorAndPenSizePanel();
                    }
                }
                else if (args.CommandType == CommonType.ShowAnnotationPanel)
                {
                    btnAnnotation.IsChecked = true;
                }
                else if (args.CommandType == CommonType.Logout)
                {
                    // On logout an active studio recording is stopped through the same toggle
                    // command as the record button.
                    var app = Application.Current as App;
                    if (app != null && app.recordingManager != null && app.recordingManager.IsStudioRecording)
                    {
                        AnnotationViewModel.OnCommand_StartStopRecording(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnReceiveGlobalMessage error: " + ex);
            }
        }
        /// <summary>
        /// These four forwards are attached in Loaded and passed to the view model, which tracks
        /// element counts on the ink pad.
        /// </summary>
        private void InkPad_StickyAddingOrRemoving()
        {
            _viewModel.InkPad_StickyAddingOrRemoving();
        }

        private void InkPad_LowerThirdAddingOrRemoving()
        {
            _viewModel.InkPad_LowerThirdAddingOrRemoving();
        }

        private void InkPad_ShareViewAddingOrRemoving(object sender, OneElementAddingOrRemovingEventArgs e)
        {
            _viewModel.InkPad_ShareViewAddingOrRemoving();
        }

        private void InkPad_VideoAddingOrRemoving(object sender, OneElementAddingOrRemovingEventArgs e)
        {
            _viewModel.InkPad_VideoAddingOrRemoving();
        }

        // a sticky note drawn on the canvas in sticky mode
        private void widgetsPanelView_NewStickyEvent(NewStickyEventArgs args)
        {
            // The sticky is tied to the clip manager's project before it is added, and the drag
            // flag is passed through to AddNewSticky.
            args.Entity.SetRelatedProject(_viewModel.clipManager.projectMode);
            _viewModel.clipManager.InkPad.AddNewSticky(args.Entity, true, args.IsDragToAdd);
        }

        /// <summary>
        /// The sender carries the new empty-list state as a boxed bool.
        /// </summary>
        private void sceneListViewMode_IsEmptySceneListPropertyChanged(object sender, EventArgs e)
        {
            if (AnnotationViewModel != null && sender != null)
                AnnotationViewModel.IsNewProject = (bool)sender;
        }

        private void sceneListViewMode_SelectedSceneChanged(object sender, SelectedSceneChangedEventArgs e)
        {
            // IsHidePersona stays true while the scene switches and is set back to false near the
            // end.
            AnnotationViewModel.IsHidePersona = true;

            // 按钮是否可用
            if (sceneListViewModel != null)
            {
                // Editing buttons are enabled only when a scene is selected. The record button
                // stays enabled while recording, so a running recording can still be stopped after
                // its scene is deselected.
                this.toolContainer.IsEnabled = sceneListViewModel.SelectedScene != null;
                this.btnWidgets.IsEnabled = sceneListViewModel.SelectedScene != null;
                this.btnPresent.IsEnabled = sceneListViewModel.SelectedScene != null;
                this.btnAddScreen.IsEnabled = sceneListViewModel.SelectedScene != null;
                if (AnnotationViewModel.IsRecording)
                {
                    this.btnRecord.IsEnabled = true;
                }
                else
                {
                    this.btnRecord.IsEnabled = sceneListViewModel.SelectedScene != null;
                }

                if (sceneListViewModel.SelectedScene == null)
                {
                    btnAnnotation.IsChecked = false;
                }
                this.btnAnnotation.IsEnabled = sceneListViewModel.SelectedScene != null;
                // While presenting through the driver, selecting a scene restarts the driver
                // canvas.
                if (Global.IsPresentating)
                {
                    if (sceneListViewModel.SelectedScene != null)
                    {
                        PPDriverManager.StartCanvas();
                    }
                }

                _viewModel.IsEnabledShowAvatars = sceneListViewModel.SelectedScene != null;
            }
            // For a real scene, its ID becomes the active clip, the recording targets point at the
            // center panel, and the aspect ratio is applied: 16:9 calls OnSwitchTo16X9 and any
            // other ratio OnSwitchTo4X3.
            if (sender != null && sender is SceneEntityModel)
            {
                // 选中当前场景时，切换inkcanvas数据
                SceneEntityModel scene = sender as SceneEntityModel;

                currentScene = scene;

                if (AnnotationViewModel != null)
                {
                    AnnotationViewModel.clipManager.SetActiveClip(scene.ID);
                    AnnotationViewModel.SelectedScene = scene;
                    RecordingDatasManager.RecordParentUI = this.centerPanelView;
                    RecordingDatasManager.RecordChildUI = this.centerPanelView.thumb;
                    RecordingDatasManager.RecordViewbox = this.centerPanelView.viewbox;
                }

                if (_viewModel != null)
                {
                    if (scene.AspectRatio == EnumAspectRatio.Ratio16_9)
                    {
                        _viewModel.OnSwitchTo16X9(null);
                    }
                    else
                    {
                        _viewModel.OnSwitchTo4X3(null);
                    }
                }
            }
            else
            {
                // With no scene selected, only the undo, redo and delete states are refreshed.
                if (_viewModel != null)
                {
                    _viewModel.RefreshUndoRedoState();
                    _viewModel.RefreshDeleteState();
                }
            }

            Action a = () => { AnnotationViewModel.IsHidePersona = false; };
            // Without a view model or a selected scene, the center-panel window shows empty
            // content; otherwise it shows centerPanelView, unless full screen is active.
            if (AnnotationViewModel == null)
            {
                Window window = Window.GetWindow(this);
                Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.ShowOnUIElement(null, centerPanel, window);
            }
            else if (AnnotationViewModel.SelectedScene == null)
            {
                Window window = Window.GetWindow(this);
                Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.ShowOnUIElement(null, centerPanel, window);
            }
            else
            {
                if (!Global.IsinFullscreen)
                {
                    Window window = Window.GetWindow(this);
                    if (window != null)
                    {
                        Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance.ShowOnUIElement(this.centerPanelView, this.centerPanel, window);
                    }
                }
            }

            AnnotationViewModel.IsHidePersona = false;
            // Sticky notes added later start from the selected scene's stored default position.
            if (sceneListViewModel.SelectedScene != null)
            {
                _viewModel.clipManager.InkPad.InitStickyDefaultPosition(sceneListViewModel.SelectedScene.stickyDefaultPosition);
            }
        }

        #region "Studio 切换场景"
        /// <summary>
        /// The widgets and annotation toggles exclude each other: checking one unchecks the other.
        /// </summary>
        private void btnWidgets_Checked(object sender, RoutedEventArgs e)
        {
            Global.isInWidgetsMode = true;
            btnAnnotation.IsChecked = false;
        }

        private void btnAnnotation_Checked(object sender, RoutedEventArgs e)
        {
            AnnotationViewModel.IsNewProject = false;
            btnWidgets.IsChecked = false;
        }

        /// <summary>
        /// Outside full screen the annotation panel is hidden again, as in HideAnnotation, and the
        /// drawing tool always returns to the cursor.
        /// </summary>
        private void btnAnnotation_Unchecked(object sender, RoutedEventArgs e)
        {
            if (AnnotationViewModel != null)
            {
                if (!Global.IsinFullscreen)
                {
                    AnnotationViewModel.IsNewProject = true;
                }
                AnnotationViewModel.SelectedShapeTool = Launcher.Studio.Annotation.EnumDrawTool.cursor.ToString();
            }
        }

        public void ShowpopupOnBoardingStep4()
        {
            // Each onboarding popup is opened and recorded as the current step; the BGTextButton
            // handlers clear that record.
            this.popupOnBoardingStep4.IsOpen = true;
            Launcher.Studio.Common.Global.currentOnOnBoardingSteps = this.popupOnBoardingStep4;
        }

        public void ShowpopupOnBoardingStep5()
        {
            this.popupOnBoardingStep5.IsOpen = true;
            Launcher.Studio.Common.Global.currentOnOnBoardingSteps = this.popupOnBoardingStep5;
        }
        public void ShowpopupOnBoardingStep6()
        {
            this.popupOnBoardingStep6.IsOpen = true;
            Launcher.Studio.Common.Global.currentOnOnBoardingSteps = this.popupOnBoardingStep6;
        }
        /// <summary>
        /// Relays the quick toolbar's onboarding-finished event to this page's subscribers.
        /// </summary>
        public void OboardingFinished(object sender, EventArgs e)
        {
            if (OnboardingFinishedEvent != null)
                OnboardingFinishedEvent(null, null);
        }
        private void btnStep4Next_Click(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep4.IsOpen = false;

            // The popup is closed before the bubbling step event is raised with this control as
            // source.
            RoutedEventArgs args = new RoutedEventArgs(Step4ToNextStepEvent, this);
            this.RaiseEvent(args);
        }
        private void btnStep5Next_Click(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep5.IsOpen = false;
            // Step 5 also unchecks the fill toggle before moving on.
            btnFill.IsChecked = false;

            RoutedEventArgs args = new RoutedEventArgs(Step5ToNextStepEvent, this);
            this.RaiseEvent(args);
        }

        private void btnStep6Next_Click(object sender, RoutedEventArgs e)
        {
            // Step 6 starts a presentation, which creates tqw synchronously; after 200 ms the
            // quick toolbar is asked on the UI thread to show the step 7 popup.
            btnPresent_Click(null, null);
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(200);
                this.Dispatcher.Invoke(() =>
                {
                    if (this.tqw != null)
                        this.tqw.ShowpopupOnBoardingStep7();
                });
            });
            this.popupOnBoardingStep6.IsOpen = false;

            RoutedEventArgs args = new RoutedEventArgs(Step6ToNextStepEvent, this);
            this.RaiseEvent(args);
        }

        private void HomePageViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the initial scene once the page element has loaded.
            sceneListViewModel.InitFirstScene();
        }
        #endregion

        #region "Studio 录制"
        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            // Stopping a recording while no scene is selected leaves the record button disabled,
            // matching the enablement rule in scene selection.
            if (AnnotationViewModel.IsRecording && sceneListViewModel.SelectedScene == null)
            {
                this.btnRecord.IsEnabled = false;
            }
            if (!AnnotationViewModel.IsRecording)
            {
                // Before a new recording starts, the timer text is reset to zero.
                AnnotationViewModel.RecordedTimer = "00:00:00";
            }
            AnnotationViewModel.OnCommand_StartStopRecording(sender);
            
        }
        #endregion

        private void BGTextButton_Click(object sender, RoutedEventArgs e)
        {
            // These skip buttons close their popup, clear the current onboarding step and ask for
            // the onboarding project to be renamed.
            this.popupOnBoardingStep6.IsOpen = false;
            Launcher.Studio.Common.Global.currentOnOnBoardingSteps = null;
            if(Global.RenameOnboardingProjectEvent != null)
                Global.RenameOnboardingProjectEvent(null, null);
        }

        private void BGTextButton_Click_2(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep4.IsOpen = false;
            Launcher.Studio.Common.Global.currentOnOnBoardingSteps = null;
            if(Global.RenameOnboardingProjectEvent != null)
                Global.RenameOnboardingProjectEvent(null, null);
        }

        private void BGTextButton_Click_1(object sender, RoutedEventArgs e)
        {
            this.popupOnBoardingStep5.IsOpen = false;
            Launcher.Studio.Common.Global.currentOnOnBoardingSteps = null;
            btnFill.IsChecked = false;
            if(Global.RenameOnboardingProjectEvent != null)
                Global.RenameOnboardingProjectEvent(null, null);
        }

        public void HideAnnotation()
        {
            AnnotationViewModel.IsNewProject = true;
        }
        /// <summary>
        /// The modal share picker; null when closed.
        /// </summary>
        private ShareScreenWindow screenShareWindow = null;

        private void btnAddScreen_Click(object sender, RoutedEventArgs e)
        {
            // The picker is modal and owned by the center-panel window; on close the field is
            // cleared and a full garbage collection is forced.
            screenShareWindow = new ShareScreenWindow(_viewModel.clipManager.InkPad);
            screenShareWindow.Owner = Launcher.Studio.Views.HomePage.CenterPanelWindow.Instance;
            screenShareWindow.Closed += (s, arg) =>
            {
                screenShareWindow = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            };
            screenShareWindow.StartShareItemEvent += (s) =>
            {
                if (s != null)
                {
                    var shareinfo = s;
                    // A screen already shared in the active clip is ignored, so the same display
                    // is not added twice.
                    if (shareinfo.IsShareScreen)
                    {
                        if (this._viewModel.clipManager.IsScreenExistInActiveClip(shareinfo.DeviceName))
                        {
                            return;
                        }
                    }
                    if (!shareinfo.IsShareScreen)
                    {
                        // A minimized application window is restored first; a zero result from
                        // ShowWindow is treated as still minimized, which closes the picker and
                        // reports the app as unshareable.
                        bool isIconic = Win32API.IsIconic(shareinfo.Handle);
                        if (isIconic)
                        {
                            int b = Win32API.ShowWindow(shareinfo.Handle, (int)Win32API.ShowWindowConst.Restore);
                            isIconic = (b == 0) ? true : false;
                        }
                        if (isIconic)
                        {
                            screenShareWindow.Close();
                            PresenterMessageBox.Show(CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio"), LocalText.Lang.UnableShareAppTitle, LocalText.Lang.UnableShareAppMsg, LocalText.Lang.OkayText, 1);
                              
                            return;
                        }
                    }
                    ShareView sv = new ShareView(centerPanelView.inkCanvas, shareinfo);

                    if (shareinfo.IsShareScreen)
                    {

                    }
                    else
                    {
                        // Application sharing needs graphics capture support; without it a message
                        // box is shown and nothing is added.
                        if (!CaptureSampleCore.BasicSampleApplication.IsSupportedGraphicsCapture())
                        {
                            bool dontshowAgain = false;
                            Window dlg = Global.GetWindow("Milerel Presenter Studio");
                            PresenterMessageBox.Show(dlg, LocalText.Lang.NotSupported, LocalText.Lang.CaptureNotSupportedMsg, LocalText.Lang.OKTest, 1, Visibility.Collapsed, LocalText.Lang.DontShowAgain, ref dontshowAgain);

                            return;
                        }
                        // When the captured app closes, the share view shows an error naming the
                        // app's path, or its name when the path is blank, and retries the share.
                        sv.CaptureItemClosedEvent += (item, args) =>
                        {
                            string path = string.IsNullOrWhiteSpace(shareinfo.Path) ? shareinfo.Name : shareinfo.Path;

                            string message = string.Format(LocalText.Lang.CanntOpenError, path);
                            sv.ShowErrorMessage(message);

                            sv.RetryShareApp();
                        };
                    }
                    // Screens and apps that pass the checks end up as share views in the active
                    // clip.
                    this._viewModel.clipManager.AddShareView(sv);
                }
            };
            screenShareWindow.ShowDialog();
        }


        private void btnWidgets_Unchecked(object sender, RoutedEventArgs e)
        {
            // Leaving widgets mode ends sticky mode and unchecks the sticky button; the second
            // message also makes this page refresh the delete state.
            Global.isInWidgetsMode = false;
            Global.Publish(new GlobalEventArgs(CommonType.ExitStickyMode));
            //取消sticky的check状态
            Global.Publish(new GlobalEventArgs(CommonType.UnCheckStickyButton));
        }

        private void workArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshWorkArea();
        }
        /// <summary>
        /// 16:9 always fills the width. 4:3 fits inside the work area: 1000 by 800 gives height
        /// 750, which fits; 1200 by 800 would need 900, so the height becomes 800 and the width 800
        /// * 4 / 3 ≈ 1066.7.
        /// </summary>
        private void RefreshWorkArea()
        {
            if (AnnotationViewModel != null)
            {
                var viewModel = AnnotationViewModel;
                if (viewModel.ScreenProportion == EnumAspectRatio.Ratio16_9)
                {
                    bgBorder.Height = workArea.ActualWidth * 9 / 16;
                    bgBorder.Width = workArea.ActualWidth;
                }
                else
                {
                    double tempHeight = workArea.ActualWidth * 3 / 4;
                    if (tempHeight <= workArea.ActualHeight)
                    {
                        bgBorder.Height = tempHeight;
                        bgBorder.Width = workArea.ActualWidth;
                    }
                    else
                    {
                        bgBorder.Height = workArea.ActualHeight;
                        bgBorder.Width = bgBorder.Height * 4 / 3;
                    }

                }
            }
        }

        private void OnRefreshThumbnail(object sender, EventArgs e)
        {
            try
            {
                // No thumbnail is taken in scene type 1.
                if (this.AnnotationViewModel.SceneType == 1)
                    return;

                if (_viewModel != null && _viewModel._sceneVM != null
                    && _viewModel._sceneVM.SelectedScene != null
                    && this.centerPanelView != null
                    && this.centerPanelView.thumb != null)
                {
                    // The center panel thumb is rendered into the selected scene's thumbnail; the
                    // driver image is refreshed only while recording or while the driver runs.
                    // Exceptions are logged.
                    _viewModel._sceneVM.SelectedScene.ThumbImageSource = Global.GetThumbnail(
                            this.centerPanelView.thumb, 0, 0, 0, 0);

                    if(app.recordingManager.IsStudioRecording || Launcher.Manager.PPDriverManager.Started)
                    {
                        PPCanvasHelper.UpdateVisualImage();
                    }
                }
            }
            catch (Exception ex)
            {
                app.m_logger.Log(Severity.Error, string.Format("Exception in OnRefreshThumbnail with detail {0}", ex));
            }
        }

        private void OnSaveThumbnail(object sender, EventArgs e)
        {
            // Nothing is saved while the onboarding window is active.
            if (Global.IsOnboardingWindow)
                return;
            
            // Auto-save is requested for this project before the thumbnail is written; a scene
            // passed as sender is saved, otherwise the selected scene.
            Global.Publish(new GlobalEventArgs(CommonType.AutoSaveProject, _viewModel._projectModel.ProjectID));

            if (sender != null && sender is SceneEntityModel)
            {

                SceneEntityModel scene = sender as SceneEntityModel;
                DoSave(scene);
            }
            else
            {
                if (_viewModel._sceneVM.SelectedScene != null && _viewModel._sceneVM.SelectedScene != null)
                {
                    SceneEntityModel scene = _viewModel._sceneVM.SelectedScene;
                    DoSave(scene);
                }
            }
        }

        private void DoSave(SceneEntityModel scene)
        {
            try
            {
                // Saves only when the project location is usable and the scene has both a
                // thumbnail and a small-thumbnail path.
                if (Global.CanUseProjectLocation())
                {
                    if (scene.ThumbImageSource != null && scene.SmallThumbPath != null)
                    {
                        System.Drawing.Bitmap bitmap = Global.BitmapSourceToBitmap(scene.ThumbImageSource);
                        if (bitmap != null)
                        {
                            // Dispatcher.Invoke runs the save synchronously on the UI thread
                            // before the method continues.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                bitmap.Save(scene.SmallThumbPath);
                            });

                            // The first scene in the list also provides the project thumbnail;
                            // raising ThumbnailPath makes bindings reload the file.
                            if (_viewModel._sceneVM.SceneList.Count != 0 && scene.ID == _viewModel._sceneVM.SceneList[0].ID)
                            {
                                bitmap.Save(_viewModel._projectModel.ThumbnailPath);
                                _viewModel._projectModel.OnPropertyChanged("ThumbnailPath");
                            }

                            bitmap.Dispose();
                            bitmap = null;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                app.m_logger.Log(Severity.Error, string.Format("Exception in DoSave with detail {0}", ex));
            }
        }

        private void Menu_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys pressed in the menu are marked handled, so they are not routed further.
            e.Handled = true;
        }

        private void MainContainer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A preview event, so any mouse down in the main container resets the delete-scene
            // flag before child controls see the click.
            Global.Publish(new GlobalEventArgs(CommonType.ResetDeleteSceneFlag));
        }

        // menu Image: the chosen picture is added to the scene's canvas
        private void sceneListViewModel_AddFileHandler(object sender, EventArgs e)
        {
            // A null result means the dialog was cancelled, and nothing is published.
            string file = ChooseImageFile();
            if (file != null)
            {
                // The image model carries the full path and the bare file name.
                Global.Publish(new GlobalEventArgs(CommonType.AddImageFile, new ImageEntityModel() { SourcePath = file, OriginalFileName = Path.GetFileName(file) }));
            }
        }

        // menu Background: the chosen picture becomes the scene's background layer
        private void menuBackground_Click(object sender, RoutedEventArgs e)
        {
            string file = ChooseImageFile();
            if (file != null)
            {
                // The file path alone is published for the background layer.
                Global.Publish(new GlobalEventArgs(CommonType.AddBackgroundLayer, file));
            }
        }

        /// <summary>
        /// Shows an open-file dialog limited to jpg, png, jpeg and bmp; ShowDialog returns a
        /// nullable bool, so only an explicit true yields the path, and anything else gives null.
        /// </summary>
        private static string ChooseImageFile()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "(*.jpg,*.png,*.jpeg,*.bmp)|*.jpg;*.png;*.jpeg;*.bmp";
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
