/*
 * Backs the annotation and recording screen: it holds the current project, the selected scene and
 * the drawing-tool settings, and forwards tool changes to the ClipManager's InkPad. Recording
 * starts and stops through StartStopRecordingCommand, which drives the recording manager. A
 * one-second WinForms timer counts elapsed seconds into RecordedTimer and checks disk space on
 * every tick. Several paths can end a recording: the user, the timer on a full disk, the
 * application's EndRecordWithErrorEvent and live-controller error signals. Each of them unhooks
 * and stops the timer, zeroes the counter, restores the idle label and clears IsRecording. load
 * and Unload must be called in pairs so that the global event subscription is removed.
 */
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Studio.Annotation;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels.Drive;
using Launcher.Studio.Views;
using Launcher.Studio.Views.HomePage;
using StudioResources.UserControls;
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Media;

namespace Launcher.Studio.ViewModels.Annotation
{
    /// <summary>
    /// Notification Object
    /// </summary>
    public class NotificationObject : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by RaisePropertyChanged, which checks it for null first, so raising with no
        /// listeners does nothing.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Eventhrown when properties changes
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class AnnotationViewModel : NotificationObject
    {
        /// <summary>
        /// The ink surface passed to the constructor; the ClipManager is built on the same canvas.
        /// </summary>
        public InkPadCanvas inkCanvas { get; set; }
        ClipManager _clipManager = null;
        public ClipManager clipManager
        {
            get { return _clipManager; }
            set { _clipManager = value; }
        }
        private ProjectEntityModel _projectModel;
        /// <summary>
        /// Starts as 4:3, but the constructor replaces it with the project's own aspect ratio.
        /// </summary>
        private Launcher.Studio.Models.Project.EnumAspectRatio _ScreenProportion = Launcher.Studio.Models.Project.EnumAspectRatio.Ratio4_3;
        private bool _IsNewProject=false;

        private SceneListViewModel _sceneListViewModelControl;

        public Launcher.Studio.Models.Project.EnumAspectRatio ScreenProportion
        {
            get { return _ScreenProportion; }
            set { _ScreenProportion = value; }
        }

        public bool IsNewProject
        {
            get {
                return _IsNewProject;
            }
            set {
                _IsNewProject = value;
                // IsEnableAnnotation has no backing field, so the setters that can affect it raise
                // its change notice by hand.
                RaisePropertyChanged("IsEnableAnnotation");
            }
        }

        /// <summary>
        /// Gets a value indicating whether… (IsEnableAnnotation).
        /// 是否激活录制按钮
        /// </summary>
        public bool IsEnableAnnotation
        {
            get
            {
                // Derived on each read: true only while the project has at least one scene, for
                // example 0 scenes gives false. A null ProjectModel is not handled here.
                return this.ProjectModel.SceneLst.Count > 0;
            }
        }

        private int sceneType = 0;
        /// <summary>
        /// Gets or sets the SceneType
        /// </summary>
        public int SceneType
        {
            get
            {
                return sceneType;
            }
            set
            {
                sceneType = value;
                RaisePropertyChanged("SceneType");
            }
        }

        private bool showSplashBg = true;
        public bool ShowSplashBg
        {
            get
            {
                return showSplashBg;
            }
            set
            {
                showSplashBg = value;
                // Turning the splash on loads the global company image into DefaultImageSource,
                // and turning it off clears it. The field starts as true, but DefaultImageSource
                // stays null until this setter runs.
                DefaultImageSource = showSplashBg ? Common.Global.DefaultCompanyImage : null;
                this.RaisePropertyChanged("ShowSplashBg");
            }
        }
        private System.Windows.Media.ImageSource defaultImageSource = null;
        public System.Windows.Media.ImageSource DefaultImageSource
        {
            get { return defaultImageSource; }
            set{defaultImageSource=value;RaisePropertyChanged("DefaultImageSource");}
        }

        private System.Windows.Media.ImageSource visualBackgroundImage = null;
        public System.Windows.Media.ImageSource VisualBackgroundImage
        {
            get{return visualBackgroundImage;}
            set{visualBackgroundImage=value;RaisePropertyChanged("VisualBackgroundImage");}
        }

        private bool closeAlert = false;
        public bool CloseAlert{
            get {return closeAlert;}
            set{closeAlert=value;RaisePropertyChanged("CloseAlert");}
        }

        /// <summary>
        /// Gets or sets the ProjectModel
        /// </summary>
        public ProjectEntityModel ProjectModel
        {
            get
            {
                return _projectModel;
            }
            set
            {
                _projectModel = value;
                RaisePropertyChanged("ProjectModel");
            }
        }

        public SceneListViewModel SceneListViewModelControl
        {
            get
            {
                return _sceneListViewModelControl;
            }
            set
            {
                _sceneListViewModelControl = value;
                RaisePropertyChanged("SceneListViewModelControl");
            }
        }

        /// <summary>
        /// Idle text of the record button. The timer overwrites it with elapsed time, and every
        /// stop path restores it.
        /// </summary>
        private string _recordedTimer = Lang.Mp_Record;
        /// <summary>
        /// 录制时间
        /// </summary> 
        public string RecordedTimer
        {
            get { return _recordedTimer; }
            set
            {
                _recordedTimer = value;
                RaisePropertyChanged("RecordedTimer");
            }
        }

        private bool _isRecording = false;
        /// <summary>
        /// 是否录制中
        /// </summary>
        public bool IsRecording
        {
            get { return _isRecording; }
            // Raises no change notice; the bound text comes from RecordedTimer instead.
            set { _isRecording = value; }
        }

        // 全局计时器
        System.Windows.Forms.Timer dispatcherTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Whole seconds since recording started, incremented once per timer tick. The timer is a
        /// WinForms timer, so Tick runs on the UI thread that created it.
        /// </summary>
        private int totalRecordingTime = 0;

        /// <summary>
        /// Gets or sets a value indicating whether… (StartStopRecordingCommand)
        /// 开始/停止录制
        /// </summary>
        public DelegateCommand<object> StartStopRecordingCommand { get; set; }

        public DelegateCommand<object> CheckTextToolCommand { get; set; }

        /// <summary>
        /// Tool names are stored as EnumDrawTool names in text form; the cursor tool is the
        /// default.
        /// </summary>
        private string _SelectedShapeTool=EnumDrawTool.cursor.ToString();
        private SceneEntityModel _SelectedScene = null;
        private string _SelectedPenSize = "4";
        private string _PanelSelectedColor = "#000000";
        /// <summary>
        /// 形状工具的边框颜色
        /// </summary>
        private string _ShapeStrokeColor = "#62B2A5";
        /// <summary>
        /// 形状工具的填充颜色
        /// </summary>
        private string _ShapeFillColor = "#62B2A5";
        /// <summary>
        /// 隐藏人物
        /// </summary>
        private bool _isHidePersona = false;

        /// <summary>
        /// Creates a new instance of the AnnotationViewModel class.  Set up the initial values.
        /// </summary>
        /// <param name="inkCanvas"></param>
        /// <param name="projectModel"></param>
        public AnnotationViewModel(InkPadCanvas inkCanvas, ProjectEntityModel projectModel,SceneListViewModel scenceListViewModel)
        {
            // The order matters: clipManager is created before SelectedScene is set, and the
            // SelectedScene setter also publishes the scene to Global.currentScene.
            this.inkCanvas = inkCanvas;
            this.ProjectModel = projectModel;
            this.ScreenProportion = projectModel.AspectRatio;
            this.SceneListViewModelControl = scenceListViewModel;
            //新项目默认选中第一页
            this.clipManager = new ClipManager(this.inkCanvas,projectModel);
            // Only a project with scenes gets its first scene preselected; an empty project leaves
            // SelectedScene null.
            if (projectModel.SceneLst.Count > 0)
            {
                this.SelectedScene = projectModel.SceneLst[0];
            }
            StartStopRecordingCommand = new DelegateCommand<object>(OnCommand_StartStopRecording);
            CheckTextToolCommand = new DelegateCommand<object>(OnCheckTextToolCommand);

            //录制出错
            var app = (App.Current as App);
            // Lets an application-level recording failure reset this view model's timer and
            // recording state.
            app.EndRecordWithErrorEvent += app_EndRecordWithErrorEvent;
        }

        /// <summary>
        ///  Page Start to Set up the visual background graphic and monitoring 
        /// </summary>
        public void load()
        {
            // Maps the scene type to the global driving type: SceneType 1 gives 2, and any other
            // value, including the default 0, gives 1.
            Global.DriveringType = this.SceneType == 1 ? 2 : 1;
            Global.Subscribe(OnSubscribeGlobalEvent);
        }

        /// <summary>
        /// Stop page monitoring 
        /// </summary>
        public void Unload()
        {
            // Must be paired with load; otherwise the global notifier keeps calling back into this
            // instance.
            Global.UnSubscribe(OnSubscribeGlobalEvent);
        }
        
        /// <summary>
        /// 方法功能描述：接受全局通知消息后执行的方法
        /// </summary>
        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            // Only two command types are handled, and null arguments are ignored.
            if (args != null)
            {
                if (args.CommandType == EnumCommandType.LanguageChanged)
                {
                    // While recording, the label shows the running time, so a language switch only
                    // refreshes the idle text.
                    if (!IsRecording)
                        this.RecordedTimer = Lang.Mp_Record;
                }
                else if (args.CommandType == EnumCommandType.UpdateVisualDriverImage)
                {
                    BackgroundModel model = args.Parameters as BackgroundModel;
                    // A background named "bg0_canvas.png" clears the visual background; any other
                    // background is loaded as a 780 x 438 thumbnail from its file.
                    if (model.Name == "bg0_canvas.png")
                    {
                        VisualBackgroundImage = null;
                    }
                    else {
                        VisualBackgroundImage = Manager.ImgManager.GetImageThumbnail(model.File,780,438);
                    }
                }
            }
        }

        private void app_EndRecordWithErrorEvent(object sender, EventArgs e)
        {
            // Tears down a failed recording. The timer handler is removed before the timer stops,
            // so the next start attaches exactly one handler.
            var app = (App.Current as App);

            if (dispatcherTimer != null)
            {
                dispatcherTimer.Tick -= dispatcherTimer_Tick;
                dispatcherTimer.Stop();
            }

            app.StopStudioRecording(true);
            app.m_nxLiveController.Stop(true);

            totalRecordingTime = 0;
            this.RecordedTimer = Lang.Mp_Record;
            IsRecording = false;
            // Also drops the live-controller error handlers, so later controller signals no longer
            // reach this instance.
            RemoveRecordEventHandler();
        }

        /// <summary>
        /// Starts or Stops recording
        /// </summary>
        /// <param name="obj"></param>
        public void OnCommand_StartStopRecording(object obj)
        {
            // The same command toggles between starting and stopping, depending on IsRecording.
            var app = (App.Current as App);
            
            if (!IsRecording)
            {

                // Checks disk space before starting. If there is too little, it keeps the idle
                // label, shows the full-disk dialog and returns without touching the timer.
                if (!app.recordingManager.CanRecord())
                {
                    this.RecordedTimer = Lang.Mp_Record;

                    //提示磁盘空间不够
                    var noDiskSapcemessagebox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.notEnoughDiskSpaceForRecordingMsgDetail, true);
                    noDiskSapcemessagebox.yesBtn.Text = Lang.OKTest;
                    noDiskSapcemessagebox.ShowDialog();
                    return;
                }
                var result = PresenterMessageBoxResult.Yes;
               
                if (result == PresenterMessageBoxResult.Yes)
                {
                    // 开启全局计时器
                    dispatcherTimer.Interval = 1000;
                    // Ticks every 1000 ms. The handler is added on each start and removed on every
                    // stop path, which keeps a single subscription and one count per second.
                    dispatcherTimer.Tick += dispatcherTimer_Tick;
                    dispatcherTimer.Start();

                    IsRecording = true;

                    // One timestamp names both files, so the .mp4 under the recordings folder and
                    // the one under the command path share the same file name.
                    string stampstr = TimerHelper.GetTimeStamp();

                    string temppath = Path.Combine(RecordingDatasManager.RecordingsPath, string.Format("{0}.mp4", stampstr));
                    string commandpath = Path.Combine(RecordingDatasManager.CmdVarRecordingsPath, string.Format("{0}.mp4", stampstr));
                    System.Console.WriteLine(commandpath);
                    app.recordingManager.StartImageRecord(commandpath, temppath);
                }
                else
                {
                    totalRecordingTime = 0;
                    this.RecordedTimer = Lang.Mp_Record;
                    IsRecording = false;
                }
            }
            else
            {
                // A recording longer than 10 seconds (11 or more ticks) is stopped without asking.
                // A shorter one asks the user first.
                if (totalRecordingTime > 10)
                {
                    // 停止全局计时器
                    dispatcherTimer.Tick -= dispatcherTimer_Tick;
                    dispatcherTimer.Stop();

                    totalRecordingTime = 0;
                    this.RecordedTimer = Lang.Mp_Record;
                    IsRecording = false;

                    app.recordingManager.StopImageRecord();
                }
                else
                {
                    //是否取消录制
                    CommonErrorMessageBox cancelRecordingMessageBox = new CommonErrorMessageBox(Lang.Recording_Recordings, Lang.RecordingCancelTip, false);
                    // ShowDialog returns a nullable bool. Only an explicit true cancels; a closed
                    // or declined dialog leaves recording and the timer running.
                    var rs = cancelRecordingMessageBox.ShowDialog();
                    if (rs.HasValue && rs.Value)
                    {

                        // 停止全局计时器
                        dispatcherTimer.Tick -= dispatcherTimer_Tick;
                        dispatcherTimer.Stop();

                        totalRecordingTime = 0;
                        this.RecordedTimer = Lang.Mp_Record;
                        IsRecording = false;

                        app.recordingManager.StopImageRecord(true);
                    }
                }
            }
        }
        
        /// <summary>
        /// AddTextStickyCommand
        /// </summary>
        /// <param name="obj"></param>
        private void OnCheckTextToolCommand(object obj)
        {
            // Switches the active tool to the cursor first, so the new text box can be selected
            // instead of drawn over.
            try
            {
                this.SelectedShapeTool = EnumDrawTool.cursor.ToString();
                
                // "#00FFFFFF" is ARGB with alpha 00, so the text sticky has a fully transparent
                // background.
                var notemodel = new StickyEntityModel() { Name = Lang.Text, BackgroundColor = "#00FFFFFF", IsTextView = true };
                notemodel.SetRelatedProject(this.clipManager.projectMode);

                // The new sticky is tied to the clip manager's project and then selected at once,
                // so the user can type into it. Any failure is logged, not thrown.
                var sticky = this.clipManager.InkPad.AddNewSticky(notemodel, true, false, true);
                sticky.StartSelect();
            }
            catch (Exception ex)
            {
                Global.LogError("OnCheckWidgetsModeCommand error: " + ex);
            }
        }
        
        /// <summary>
        /// Scans every open application window. If several share the title, the last one found is
        /// returned; if none match, the result is null.
        /// </summary>
        public Window GetWindow(string title)
        {
            Window wind = null;
            foreach (Window item in Application.Current.Windows)
            {
                if (item.Title == title)
                {
                    wind = item;
                }
            }
            return wind;
        }

        /// <summary>
        /// Add event control to stop screen recording when no hard disk space is available during screen recording
        /// </summary>
        private void AddRecordEventHandler()
        {
            // Subscribes to the three live-controller recording signals; RemoveRecordEventHandler
            // detaches the same three handlers.
            var app = (App.Current as App);
            app.m_nxLiveController.SignalRecordError += m_nxLiveController_SignalRecordError;
            app.m_nxLiveController.SignalNoDiskSpaceError += m_nxLiveController_SignalNoDiskSpaceError;
            app.m_nxLiveController.SignalLowDiskWarning += m_nxLiveController_SignalLowDiskWarning;
        }

        /// <summary>
        /// Removes event control to stop screen recording when no hard disk space is available during screen recording
        /// </summary>
        private void RemoveRecordEventHandler()
        {
            var app = (App.Current as App);
            app.m_nxLiveController.SignalRecordError -= m_nxLiveController_SignalRecordError;
            app.m_nxLiveController.SignalNoDiskSpaceError -= m_nxLiveController_SignalNoDiskSpaceError;
            app.m_nxLiveController.SignalLowDiskWarning -= m_nxLiveController_SignalLowDiskWarning;
        }

        /// <summary>
        /// 方法功能描述：处理录制出错通知
        /// </summary>
        private void HandleUserNotification(nxUserNotification notification)
        {
            // Only record-error notifications act here; notifications of any other kind pass
            // through without effect.
            if (notification.kind == nxUserNotificationKind.kRecordError)
            {
                var app = (App.Current as App);
                
                // 停止全局计时器
                if (dispatcherTimer != null)
                {
                    dispatcherTimer.Tick -= dispatcherTimer_Tick;
                    dispatcherTimer.Stop();
                }

                // Stops both the studio recording and the live controller, then resets the same
                // timer, label and flag state as a user stop.
                app.StopStudioRecording(false);
                app.m_nxLiveController.Stop(true);

                totalRecordingTime = 0;
                this.RecordedTimer = Lang.Mp_Record;
                IsRecording = false;
                RemoveRecordEventHandler();

                bool tryagain = false;
                // The error box is owned by the centre panel window when it is visible, and by the
                // main window otherwise.
                var win = (CenterPanelWindow.Instance.IsVisible) ? CenterPanelWindow.Instance : Application.Current.MainWindow;
                PresenterMessageBox.Show(win, Lang.PresenterStudio, notification.description, Lang.OKTest, 1, Visibility.Collapsed, Lang.DontShowAgain, ref tryagain);
            }
        }

        /// <summary>
        /// 方法功能描述：账户硬盘空间低提示
        /// </summary>
        private void m_nxLiveController_SignalLowDiskWarning()
        {
            // Builds a low-disk notice with priority 0. BeginInvoke queues the handling on the UI
            // dispatcher, because HandleUserNotification updates bound properties and may show UI.
            nxUserNotification notification = new nxUserNotification(nxUserNotificationKind.kLowDisk);
            notification.priority = 0;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new System.Action(() => HandleUserNotification(notification)), null);
        }

        /// <summary>
        /// 方法功能描述：账户硬盘空间不足提示
        /// </summary>
        /// <param name="discardTake">discardTake</param>
        private void m_nxLiveController_SignalNoDiskSpaceError(bool discardTake)
        {
            // Carries the controller's discardTake flag into the notice and queues it on the UI
            // dispatcher.
            nxUserNotification notification = new nxUserNotification(nxUserNotificationKind.kNoDiskSpaceError);
            notification.priority = 2;
            notification.needYesNoAnswer = false;
            notification.discardTake = discardTake;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                   new System.Action(() => HandleUserNotification(notification)), null);
        }

        /// <summary>
        /// 方法功能描述：录制出错提示
        /// </summary>
        /// <param name="err">err</param>
        private void m_nxLiveController_SignalRecordError(string err)
        {
            // Puts the controller's error text into the notice, so the error box shows that text
            // as its message.
            nxUserNotification notification = new nxUserNotification(nxUserNotificationKind.kRecordError);
            notification.description = err;
            notification.needYesNoAnswer = false;
            notification.priority = 2;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                   new System.Action(() => HandleUserNotification(notification)), null);
        }

        /// <summary>
        /// Each tick adds one second and formats hours, minutes and seconds as two digits each. For
        /// example, 3725 seconds gives 01:02:05.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            var app = (App.Current as App);
            totalRecordingTime++;

            TimeSpan t = TimeSpan.FromSeconds(totalRecordingTime);
            string answer = string.Format("{0:D2}:{1:D2}:{2:D2}",
                            t.Hours,
                            t.Minutes,
                            t.Seconds);
            this.RecordedTimer = answer;

            // Rechecks disk space every second. When it runs out, the recording stops through the
            // normal stop path and the full-disk dialog is shown.
            if (app.recordingManager != null && !app.recordingManager.CanRecord())
            {
                // 停止全局计时器
                dispatcherTimer.Tick -= dispatcherTimer_Tick;
                dispatcherTimer.Stop();

                totalRecordingTime = 0;
                this.RecordedTimer = Lang.Mp_Record;
                IsRecording = false;

                app.recordingManager.StopImageRecord();

                //提示
                var noDiskSapcemessagebox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.notEnoughDiskSpaceForRecordingMsgDetail, true);
                noDiskSapcemessagebox.yesBtn.Text = "OK";
                noDiskSapcemessagebox.ShowDialog();
            }
        }

        /// <summary>
        /// 方法功能描述：Home_ToolTip_Color
        /// </summary>
        public string Home_ToolTip_Color
        {
            get
            {
                return Lang.Home_ToolTip_Color;
            }
        }

        public string SelectedShapeTool
        {
            get
            {
                return _SelectedShapeTool;
            }
            set
            {
                // The change notice is raised only when the tool name actually changes.
                if (_SelectedShapeTool != value)
                {
                    _SelectedShapeTool = value;
                    this.RaisePropertyChanged("SelectedShapeTool");
                }
            }
        }

        /// <summary>
        /// Gets or sets the SelectedScene
        /// </summary>
        public SceneEntityModel SelectedScene
        {

            get
            {
                return _SelectedScene;
            }
            set
            {
                // Also written to Global.currentScene, so other code sees the same scene. The
                // setter raises IsEnableAnnotation as well.
                _SelectedScene = value;
                Global.currentScene = value;
                RaisePropertyChanged("SelectedScene");
                RaisePropertyChanged("IsEnableAnnotation");
            }
        }

        /// <summary>
        /// Gets or sets the SelectedPenSize
        /// </summary>
        public string SelectedPenSize
        {
            get
            {
                return _SelectedPenSize;
            }
            set
            {
                if (_SelectedPenSize != value)
                {
                    _SelectedPenSize = value;
                    RaisePropertyChanged("SelectedPenSize");

                    double penSize;
                    // The text is parsed as a double, for example "4" gives 4.0 thickness.
                    // Unparseable text still updates the property but leaves the InkPad thickness
                    // as it was.
                    if (double.TryParse(value, out penSize))
                    {
                        this.clipManager.InkPad.SelectedThickness = penSize;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the PanelSelectedColor
        /// </summary>
        public string PanelSelectedColor
        {
            get
            {
                return _PanelSelectedColor;
            }
            set
            {
                if (_PanelSelectedColor != value)
                {
                    _PanelSelectedColor = value;
                    RaisePropertyChanged("PanelSelectedColor");

                    // The same colour string goes to the InkPad as the stroke colour for pen
                    // drawing.
                    this.clipManager.InkPad.StrokeColor = value;
                }
            }
        }

        /// <summary>
        /// 设置形状工具的颜色
        /// </summary>
        public string ShapeStrokeColor
        {
            get
            {
                return _ShapeStrokeColor;
            }
            set
            {
                if (_ShapeStrokeColor != value)
                {
                    _ShapeStrokeColor = value;
                    RaisePropertyChanged("ShapeStrokeColor");

                    // Shape outline colour is kept apart from the pen colour and pushed to the
                    // InkPad only when it changes.
                    this.clipManager.InkPad.ShapeStrokeColor = value;
                }
            }
        }

        /// <summary>
        /// 设置形状工具的填充颜色
        /// </summary>
        public string ShapeFillColor
        {
            get
            {
                return _ShapeFillColor;
            }
            set
            {
                if (_ShapeFillColor != value)
                {
                    _ShapeFillColor = value;
                    RaisePropertyChanged("ShapeFillColor");

                    // Shape fill colour is pushed to the InkPad only when the value changes.
                    this.clipManager.InkPad.ShapeFillColor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the IsHidePersona
        /// </summary>
        public bool IsHidePersona
        {
            get
            {
                return _isHidePersona;
            }
            set
            {
                _isHidePersona = value;
                RaisePropertyChanged("IsHidePersona");
            }
        }
    }
}
