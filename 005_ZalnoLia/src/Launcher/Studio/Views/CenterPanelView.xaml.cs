/*
 * Drives the studio's center editing area. It sizes a viewbox to a 16:9 or 4:3 frame inside root,
 * lets the user drag a persona image and scale it on request, and gives the recording code the
 * frame's on-screen rectangle and the mouse position. The persona's offset is held in a
 * TranslateTransform and its size in a ScaleTransform, both inside personaImg's TransformGroup.
 * The selected scene's PersonaMarginLoc and PersonaResizeDelta mirror those two transforms.
 * Dragging, SetPersonaPosition and most ResizePersona requests finish by restarting a 100 ms
 * timer, whose tick copies the persona's scaled bounds and the canvas size into Global's static
 * fields. OnSubscribeGlobalEvent is subscribed to Global on Loaded and unsubscribed on Unloaded.
 */
using Launcher.Manager;
using Launcher.Studio.Annotation;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.Annotation;
using LiveResources;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using Color = System.Drawing.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// CenterPanelView.xaml 的交互逻辑
    /// </summary>
    public partial class CenterPanelView : UserControl
    {
        /// <summary>
        /// These caps limit the ink canvas size set on first load. 676 * 9 / 16 = 380.25, so the
        /// two caps form a 16:9 box.
        /// </summary>
        const double DEFAULT_MAX_WIDTH = 676;
        const double DEFAULT_MAX_HEIGHT = 380.25;
        /// <summary>
        /// -1 in both fields marks the canvas as not yet sized; Loaded sizes it only while both are
        /// still -1, so later loads keep the first size.
        /// </summary>
        double canvasOrgHeight = -1;
        double canvasOrgWidth = -1;

        Point mousePointInElement;
        Point firstPoint;
        DispatcherTimer timer;
        Point personaCenter;
        Point currentpersonaCenter;

        /// <summary>
        /// Top edge of the recording rectangle used while the window state is Stop: (851 - 380.25)
        /// / 2 - 63 = 172.375 for 16:9, and with the 4:3 height 380.25 / 0.75 = 507 it gives (851 -
        /// 507) / 2 - 63 = 109.
        /// </summary>
        double normalTop16_9 = (851 - DEFAULT_MAX_HEIGHT) / 2 - 63;
        double normalTop4_3 = (851 - DEFAULT_MAX_HEIGHT / 0.75) / 2 - 63;

        bool isDragging; //用于表示是否已经开始拖动控件
        Point clickPosition; //记录鼠标左键点击控件的位置
        /// <summary>
        /// Loaded can fire more than once; this flag keeps Global.Subscribe from running twice
        /// until Unloaded clears it.
        /// </summary>
        bool hasLoaded = false;
        int currentPersonaSize = 0;
        /// <summary>
        /// Translation of the persona at the end of the last drag or position change; each drag
        /// adds its mouse delta to these values.
        /// </summary>
        double currentX = 0;
        double currentY = 0;

        TranslateTransform ttf = null;
        ScaleTransform stf = null;
        /// <summary>
        /// Ratio of viewbox width to cavPersona width, used to turn screen-space mouse deltas into
        /// canvas units. For example, 1352 / 676 = 2, so a 20 px mouse move shifts the persona by
        /// 10.
        /// </summary>
        double Zoomintimes = 1;
        DispatcherTimer resizePersonaTimer;
        App app;
        /// <summary>
        /// Wires the mouse, size and timer handlers. No Global subscription happens here; that
        /// waits for Loaded.
        /// </summary>
        public CenterPanelView()
        {
            InitializeComponent();

            inkCanvas.InitSelectionLayer(selectionLayerRoot);


            this.Loaded += CenterPanelView_Loaded;
            this.Unloaded += CenterPanelView_Unloaded;
            root.SizeChanged += root_SizeChanged;
            personaImgInner.DataContext = ProjectMainViewModel.Instance;
            personaImg.MouseLeftButtonDown += PersonaImg_MouseLeftButtonDown;
            personaImg.MouseMove += PersonaImg_MouseMove;
            personaImg.MouseLeftButtonUp += PersonaImg_MouseLeftButtonUp;
            cavPersona.MouseMove += CavPersona_MouseMove;
            inkCanvas.MouseMove += InkCanvas_MouseMove;
            inkCanvas.MouseLeave += InkCanvas_MouseLeave;
            // The ink canvas zoom ratio is thumb width over root width. It is recomputed when
            // either element resizes, and skipped while root has zero width to avoid dividing by
            // zero.
            thumb.SizeChanged += (s, e) =>
            {
                if (root.ActualWidth != 0)
                {
                    inkCanvas.ZoomRatio = thumb.ActualWidth / root.ActualWidth;
                }
            };
            root.SizeChanged += (s, e) =>
            {
                if (root.ActualWidth != 0)
                {
                    inkCanvas.ZoomRatio = thumb.ActualWidth / root.ActualWidth;
                }
            };

            // One-shot 2 second timer: each press on the persona restarts it, so b1 is hidden 2 s
            // after the last press.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Tick += new EventHandler(timer_Tick);

            // 100 ms debounce for publishing the persona's bounds; see GetPersonaPosition.
            resizePersonaTimer = new DispatcherTimer();
            resizePersonaTimer.Interval = TimeSpan.FromMilliseconds(100);
            resizePersonaTimer.Tick += ResizePersonaTimer_Tick;
            app = (App)Application.Current;

        }

        /// <summary>
        /// While the studio is recording, (-1, -1) is stored when the mouse leaves, in place of a
        /// real recording coordinate.
        /// </summary>
        private void InkCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            if (app.recordingManager.IsStudioRecording)
            {
                Global.CurrentMousePoint = new PointF(-1, -1);
            }
        }

        /// <summary>
        /// Maps the mouse position relative to Parent into recording pixels, always using a 16:9
        /// frame of RecordResolution height. For example, with RecordResolution 1080 the frame is
        /// 1920 wide, and X 338 in a 676-wide parent becomes 960. Nothing is written when not
        /// recording.
        /// </summary>
        private void SetMousePoint(MouseEventArgs e)
        {
            if (app.recordingManager.IsStudioRecording)
            {
                Point point = e.GetPosition(Parent as UIElement);
                int width = (int)(Launcher.Properties.Settings.Default.RecordResolution * 16 / 9);
                int height = (int)Launcher.Properties.Settings.Default.RecordResolution;
                float x = (float)(width * point.X / (Parent as FrameworkElement).ActualWidth);
                float y = (float)(height * point.Y / (Parent as FrameworkElement).ActualHeight);
                Global.CurrentMousePoint = new PointF(x, y);
            }
        }

        private void InkCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            SetMousePoint(e);
        }

        private void CavPersona_MouseMove(object sender, MouseEventArgs e)
        {
            SetMousePoint(e);
        }

        /// <summary>
        /// Sets this control as the focused element within its focus scope.
        /// </summary>
        public void SetFocusToCanvas()
        {
            var scope = FocusManager.GetFocusScope(this);
            FocusManager.SetFocusedElement(scope, this);
        }

        /// <summary>
        /// Clearing hasLoaded lets the next Loaded subscribe again after this unsubscribe.
        /// </summary>
        void CenterPanelView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.hasLoaded = false;
            Global.UnSubscribe(OnSubscribeGlobalEvent);
        }

        /// <summary>
        /// Runs once per start: it stops itself, hides b1, and restarts Global's thumbnail timer.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            this.timer.Stop();
            this.b1.Visibility = System.Windows.Visibility.Hidden;
            Global.StopGetThumbnailTimer();
            Global.StartGetThumbnailTimer();
        }

        /// <summary>
        /// Marks the release as handled, ends mouse capture on cavPersona, and stores the release
        /// point in firstPoint.
        /// </summary>
        private void cavPersona_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.cavPersona.ReleaseMouseCapture();
            firstPoint = e.GetPosition(this.cavPersona);
        }

        /// <summary>
        /// Only runs with an AnnotationViewModel as DataContext. 16:9 always fills root's width.
        /// 4:3 fills the width unless that would be taller than root, then fills the height
        /// instead. Example for root 800x400: 16:9 gives 800x450; 4:3 would need 600, so it gives
        /// 533.3x400. Afterwards the cursor adorner and recording rectangle are updated to match.
        /// </summary>
        void root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.DataContext != null && this.DataContext is AnnotationViewModel)
            {
                var viewModel = this.DataContext as AnnotationViewModel;
                if (viewModel.ScreenProportion == EnumAspectRatio.Ratio16_9)
                {
                    this.viewbox.Height = root.ActualWidth * 9 / 16;
                    this.viewbox.Width = root.ActualWidth;
                }
                else
                {
                    var height = root.ActualWidth * 3 / 4;
                    if (height <= root.ActualHeight)
                    {
                        this.viewbox.Height = height;
                        this.viewbox.Width = root.ActualWidth;
                    }
                    else
                    {
                        this.viewbox.Height = root.ActualHeight;
                        this.viewbox.Width = root.ActualHeight * 4 / 3;
                    }
                }
                inkCanvas.UpdateCursorAdonerSize();
                this.SetRecordPanle();

            }
        }

        /// <summary>
        /// Subscribes once, sizes the ink canvas and thumb once, then on every load resets the
        /// editing mode and registers the recording containers.
        /// </summary>
        void CenterPanelView_Loaded(object sender, RoutedEventArgs e)
        {

            if (!hasLoaded)
            {
                this.hasLoaded = true;

                Global.Subscribe(OnSubscribeGlobalEvent);
            }
            if (canvasOrgHeight == -1 && canvasOrgWidth == -1)
            {
                if (this.DataContext != null && this.DataContext is AnnotationViewModel)
                {
                    var viewModel = this.DataContext as AnnotationViewModel;
                    if (viewModel.ScreenProportion == EnumAspectRatio.Ratio4_3)
                    {
                        // The first size is capped by the 16:9 defaults even in 4:3. For example,
                        // root 1000 wide in 16:9 gives min(562.5, 380.25) x min(1000, 676) =
                        // 380.25 x 676.
                        this.inkCanvas.Height = canvasOrgHeight = Math.Min(root.ActualWidth * 3 / 4, DEFAULT_MAX_HEIGHT);
                        this.inkCanvas.Width = canvasOrgWidth = Math.Min(root.ActualWidth, DEFAULT_MAX_WIDTH);
                    }
                    else
                    {
                        this.inkCanvas.Height = canvasOrgHeight = Math.Min(root.ActualWidth * 9 / 16, DEFAULT_MAX_HEIGHT);
                        this.inkCanvas.Width = canvasOrgWidth = Math.Min(root.ActualWidth, DEFAULT_MAX_WIDTH);
                    }

                    thumb.Height = canvasOrgHeight;
                    thumb.Width = canvasOrgWidth;
                    inkCanvas.UpdateCursorAdonerSize();
                }
            }
            SetRecordPanle();
            inkCanvas.InkPadEditingMode = InkPadEditingMode.CursorSelect;

            RecordingDatasManager.container = thumb;
            RecordingDatasManager.canvasRoot = canvasRegion;

            // Assumes DataContext is an AnnotationViewModel here. Position is published before
            // size, the same command types OnSubscribeGlobalEvent handles, so a selected scene's
            // persona is re-placed and re-scaled on load.
            var sce = (DataContext as AnnotationViewModel).SelectedScene;
            if (sce != null)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.SetPersonaPosition, null));
                Global.Publish(new GlobalEventArgs(EnumCommandType.ResizePersona, sce.PersonaSize));
            }
        }

        /// <summary>
        /// Starts a drag. The click point is taken relative to this control, and capturing the
        /// mouse keeps MouseMove and MouseLeftButtonUp arriving outside the image. Zoomintimes
        /// keeps its previous value while cavPersona has zero width.
        /// </summary>
        private void PersonaImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner, null));
            isDragging = true;
            var draggableControl = sender as UIElement;
            clickPosition = e.GetPosition(this);
            draggableControl.CaptureMouse();
            if (cavPersona.ActualWidth != 0)
                Zoomintimes = viewbox.ActualWidth / cavPersona.ActualWidth;
            b1.Visibility = Visibility.Visible;
            if (timer != null)
            {
                this.timer.Stop();
                this.timer.Start();
            }
        }

        /// <summary>
        /// Moves the persona while a drag is active. The move is measured from the press point and
        /// applied on top of currentX/currentY.
        /// </summary>
        private void PersonaImg_MouseMove(object sender, MouseEventArgs e)
        {
            var draggableControl = sender as UIElement;
            if (isDragging && draggableControl != null)
            {
                Point currentPosition = e.GetPosition(this);

                // A move is skipped when either axis is unchanged from the press point, so purely
                // horizontal or vertical drags leave the persona where it is.
                if (currentPosition.X - clickPosition.X == 0 || currentPosition.Y - clickPosition.Y == 0)
                    return;
                TransformGroup tg = this.personaImg.RenderTransform as TransformGroup;
                if (tg == null) return;

                var sce = (this.DataContext as AnnotationViewModel).SelectedScene;
                // For scenes marked "4.4", the scale center is reset once to the middle of the
                // persona and the marker is cleared, so later scaling is centered.
                if (sce != null && sce.PersonaResizeVersion == "4.4")
                {
                    foreach (Transform t in tg.Children)
                    {
                        ScaleTransform st = t as ScaleTransform;
                        if (st != null)
                        {
                            st.CenterX = sce.PersonaWidth / 2;
                            st.CenterY = sce.PersonaHeight / 2;
                            if (sce != null)
                            {
                                sce.PersonaResizeVersion = string.Empty;
                            }
                            break;
                        }
                    }
                }

                foreach (Transform t in tg.Children)
                {
                    TranslateTransform tt = t as TranslateTransform;
                    if (tt != null)
                    {
                        // For example, currentX 40, a 30 px mouse move and Zoomintimes 1.5 give X
                        // = 40 + 20 = 60.
                        tt.X = currentX + (currentPosition.X - clickPosition.X) / Zoomintimes;
                        tt.Y = currentY + (currentPosition.Y - clickPosition.Y) / Zoomintimes;
                        if (sce != null)
                        {
                            // Right and Bottom of the stored margin are kept; only Left and Top
                            // follow the drag.
                            sce.PersonaMarginLoc = new Thickness(tt.X, tt.Y, sce.PersonaMarginLoc.Right, sce.PersonaMarginLoc.Bottom);
                        }
                        this.GetPersonaPosition();

                        // CUSTOM falls to the default case in SetPersonaPosition, so a dragged
                        // persona keeps its margin there.
                        if (sce != null)
                            sce.Position = PERSONA_POSITION.CUSTOM;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Ends the drag and commits the current translation as the base for the next drag. The
        /// thumbnail timer is then restarted.
        /// </summary>
        private void PersonaImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;
            var draggableControl = sender as UIElement;
            TransformGroup tg = this.personaImg.RenderTransform as TransformGroup;
            if (tg == null) return;
            foreach (Transform t in tg.Children)
            {
                TranslateTransform tt = t as TranslateTransform;
                if (tt != null)
                {
                    currentX = tt.X;
                    currentY = tt.Y;
                    break;
                }
            }
            draggableControl.ReleaseMouseCapture();
            Global.StopGetThumbnailTimer();
            Global.StartGetThumbnailTimer();
        }

        /// <summary>
        /// Publishes the recording frame to RecordingDatasManager. It does nothing until the
        /// viewbox height has been set, since it stays NaN until a resize sets it. RecordParentUI
        /// is assigned only for 16:9.
        /// </summary>
        private void SetRecordPanle()
        {
            if (!double.IsNaN(this.viewbox.Height))
            {
                var dd = this.DataContext as AnnotationViewModel;
                if (dd.ScreenProportion == EnumAspectRatio.Ratio16_9)
                    RecordingDatasManager.RecordParentUI = this;

                RecordingDatasManager.RecordChildUI = this.thumb;
                RecordingDatasManager.RecordViewbox = this.viewbox;
                var rootGt = this.thumb.TransformToAncestor(Window.GetWindow(this));
                var rootPosition = rootGt.Transform(new Point(0, 0));
                // X is the thumb's left edge in window coordinates. Y is the fixed normalTop value
                // while the window state is Stop, otherwise the thumb's top. The size is the
                // viewbox's.
                RecordingDatasManager.RecordingRec = new Rect(new Point(rootPosition.X, WindowManager.CurrentState == WinState.Stop ? dd.ScreenProportion == EnumAspectRatio.Ratio16_9 ? normalTop16_9 : normalTop4_3 : rootPosition.Y), new System.Windows.Size(this.viewbox.Width, this.viewbox.Height));
            }
        }
        public bool IsClickOnPersona()
        {
            return Global.IsDownInControl(this.personaImg);
        }

        /// <summary>
        /// Repeats the viewbox sizing of root_SizeChanged, but without updating the recording
        /// rectangle.
        /// </summary>
        public void RefreshUI()
        {
            if (this.DataContext != null && this.DataContext is AnnotationViewModel)
            {
                var viewModel = this.DataContext as AnnotationViewModel;
                if (viewModel.ScreenProportion == EnumAspectRatio.Ratio16_9)
                {
                    this.viewbox.Height = root.ActualWidth * 9 / 16;
                    this.viewbox.Width = root.ActualWidth;
                }
                else
                {
                    var height = root.ActualWidth * 3 / 4;
                    if (height <= root.ActualHeight)
                    {
                        this.viewbox.Height = height;
                        this.viewbox.Width = root.ActualWidth;
                    }
                    else
                    {
                        this.viewbox.Height = root.ActualHeight;
                        this.viewbox.Width = root.ActualHeight * 4 / 3;
                    }
                }
                inkCanvas.UpdateCursorAdonerSize();
            }
        }
        /// <summary>
        /// Restarting the timer on every call means a burst of calls yields a single tick, 100 ms
        /// after the last one.
        /// </summary>
        private void GetPersonaPosition()
        {
            if (this.resizePersonaTimer != null)
            {
                this.resizePersonaTimer.Stop();
                this.resizePersonaTimer.Start();
            }
        }

        /// <summary>
        /// Scaling happens about the persona's center, so each side moves by (width * delta -
        /// width) / 2. For example, width 200 and delta 1.5 give offset 50, so margin left 100 puts
        /// the visible left edge at 50. With delta below 1 the offset is negative and the edge
        /// moves right; both branches equal margin minus offset.
        /// </summary>
        private void ResizePersonaTimer_Tick(object sender, EventArgs e)
        {
            this.resizePersonaTimer.Stop();
            var sce = (this.DataContext as AnnotationViewModel).SelectedScene;
            if (sce != null)
            {
                double offsetX = (sce.PersonaWidth * sce.PersonaResizeDelta - sce.PersonaWidth) / 2;
                double offsetY = (sce.PersonaHeight * sce.PersonaResizeDelta - sce.PersonaHeight) / 2;
                double personaLeft = 0;
                double personaTop = 0;
                if (sce.PersonaResizeDelta > 1)
                {
                    personaLeft = sce.PersonaMarginLoc.Left - Math.Abs(offsetX);
                    personaTop = sce.PersonaMarginLoc.Top - Math.Abs(offsetY);
                }
                else if (sce.PersonaResizeDelta < 1)
                {
                    personaLeft = sce.PersonaMarginLoc.Left + Math.Abs(offsetX);
                    personaTop = sce.PersonaMarginLoc.Top + Math.Abs(offsetY);
                }
                else
                {
                    personaLeft = sce.PersonaMarginLoc.Left;
                    personaTop = sce.PersonaMarginLoc.Top;
                }
                Global.personaSizeLeft = personaLeft;
                Global.personaSizeTop = personaTop;
                Global.personaSizeWidth = personaImg.Width * sce.PersonaResizeDelta;
                Global.personaSizeHeight = personaImg.Height * sce.PersonaResizeDelta;
                Global.canvasWidth = thumb.ActualWidth;
                Global.canvasHeight = thumb.ActualHeight;
            }
        }

        /// <summary>
        /// Handles ResizePersona and SetPersonaPosition. Other command types fall through both
        /// checks without effect.
        /// </summary>
        private void OnSubscribeGlobalEvent(GlobalEventArgs arg)
        {
            if (arg.CommandType == EnumCommandType.ResizePersona)
            {
                if (arg.Parameters != null && arg.Parameters is int)
                {
                    if (!personaImg.IsVisible)
                        return;
                    int value = (int)arg.Parameters;
                    double scalex = 0;
                    // The size value is turned into a scale of value * 0.02 with a floor of 0.5.
                    // For example, 50 gives 1.0, 100 gives 2.0, and 20 gives 0.4, raised to 0.5.
                    scalex = value * 0.02;
                    if (scalex < 0.5)
                        scalex = 0.5;
                    var sce = (this.DataContext as AnnotationViewModel).SelectedScene;
                    if (sce != null)
                    {
                        var tg = personaImg.RenderTransform as TransformGroup;

                        foreach (Transform t in tg.Children)
                        {
                            ScaleTransform st = t as ScaleTransform;
                            if (st != null)
                            {
                                if (sce.PersonaResizeVersion == "4.4")
                                {
                                    // For "4.4" scenes the scale center is the persona's left
                                    // offset as a fraction of the free width, times its width. For
                                    // example, canvas 676, persona 176, left 250: 250 / 500 * 176
                                    // = 88.
                                    st.CenterX = sce.PersonaMarginLoc.Left / (cavPersona.ActualWidth - sce.PersonaWidth) * sce.PersonaWidth;
                                    st.CenterY = sce.PersonaMarginLoc.Top / (cavPersona.ActualWidth - sce.PersonaWidth) * sce.PersonaWidth;
                                }
                                else
                                {
                                    st.CenterX = sce.PersonaWidth / 2;
                                    st.CenterY = sce.PersonaHeight / 2;
                                }
                                currentpersonaCenter = new Point(personaCenter.X, personaCenter.Y);
                                st.ScaleX = scalex;
                                st.ScaleY = scalex;
                                // The stored delta feeds the margin formulas in SetPersonaPosition
                                // and the bounds computed by the resize timer.
                                sce.PersonaResizeDelta = scalex;
                                Global.Publish(new GlobalEventArgs(EnumCommandType.SetPersonaPosition, null));
                                if (sce.PersonaResizeVersion == "4.4")
                                {
                                    // "4.4" scenes compute bounds at once from the scale matrix:
                                    // its offset shifts the margin, and M11 scales the width and
                                    // height.
                                    Global.personaSizeLeft = personaImg.Margin.Left + st.Value.OffsetX;
                                    Global.personaSizeTop = personaImg.Margin.Top + st.Value.OffsetY;
                                    Global.personaSizeWidth = personaImg.Width * st.Value.M11;
                                    Global.personaSizeHeight = personaImg.Height * st.Value.M11;
                                    Global.canvasWidth = thumb.ActualWidth;
                                    Global.canvasHeight = thumb.ActualHeight;
                                }
                                else
                                {
                                    this.GetPersonaPosition();
                                }
                                break;
                            }
                        }
                    }
                }
            }
            if (arg.CommandType == EnumCommandType.SetPersonaPosition)
            {
                // Invoke runs the placement synchronously on the UI thread, so the transforms are
                // updated before the publish call returns.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!personaImg.IsVisible)
                    {
                        return;
                    }
                    var sce = (this.DataContext as AnnotationViewModel).SelectedScene;
                    if (sce != null)
                    {
                        switch (sce.Position)
                        {
                            // The corner formulas assume scaling about the image center, so "4.4"
                            // scenes reset the center first. Each margin is pushed in by half the
                            // growth so the scaled edge meets the corner. For example, width 200
                            // and delta 1.5 give margin 50, and the scaled left edge is 50 - 50 =
                            // 0.
                            case PERSONA_POSITION.TOP_LEFT:
                                if (sce.PersonaResizeVersion == "4.4")
                                {
                                    ResetCenterPoint();
                                    sce.PersonaResizeVersion = string.Empty;
                                }
                                var offsetWidth = (sce.PersonaWidth * sce.PersonaResizeDelta - sce.PersonaWidth) / 2;
                                var offsetHeight = (sce.PersonaHeight * sce.PersonaResizeDelta - sce.PersonaHeight) / 2;
                                sce.PersonaMarginLoc = new Thickness(offsetWidth, offsetHeight, 0, 0);
                                break;
                            case PERSONA_POSITION.TOP_RIGHT:
                                if (sce.PersonaResizeVersion == "4.4")
                                {
                                    ResetCenterPoint();
                                    sce.PersonaResizeVersion = string.Empty;
                                }
                                var offsetWidth1 = (sce.PersonaWidth * sce.PersonaResizeDelta - sce.PersonaWidth) / 2;
                                var offsetHeight1 = (sce.PersonaHeight * sce.PersonaResizeDelta - sce.PersonaHeight) / 2;
                                // The scaled right edge is margin + width + offset, which makes it
                                // equal the canvas width.
                                var width1 = cavPersona.ActualWidth - sce.PersonaWidth - offsetWidth1;
                                sce.PersonaMarginLoc = new Thickness(width1, offsetHeight1, 0, 0);
                                break;
                            case PERSONA_POSITION.BOTTOM_LEFT:
                                if (sce.PersonaResizeVersion == "4.4")
                                {
                                    ResetCenterPoint();
                                    sce.PersonaResizeVersion = string.Empty;
                                }
                                var offsetWidth2 = (sce.PersonaWidth * sce.PersonaResizeDelta - sce.PersonaWidth) / 2;
                                var offsetHeight2 = (sce.PersonaHeight * sce.PersonaResizeDelta - sce.PersonaHeight) / 2;
                                var height2 = cavPersona.ActualHeight - sce.PersonaHeight - offsetHeight2;
                                sce.PersonaMarginLoc = new Thickness(offsetWidth2, height2, 0, 0);
                                break;
                            case PERSONA_POSITION.BOTTOM_RIGHT:
                                if (sce.PersonaResizeVersion == "4.4")
                                {
                                    ResetCenterPoint();
                                    sce.PersonaResizeVersion = string.Empty;
                                }
                                var offsetWidth3 = (sce.PersonaWidth * sce.PersonaResizeDelta - sce.PersonaWidth) / 2;
                                var offsetHeight3 = (sce.PersonaHeight * sce.PersonaResizeDelta - sce.PersonaHeight) / 2;
                                var width3 = cavPersona.ActualWidth - sce.PersonaWidth - offsetWidth3;
                                var height3 = cavPersona.ActualHeight - sce.PersonaHeight - offsetHeight3;
                                sce.PersonaMarginLoc = new Thickness(width3, height3, 0, 0);
                                break;
                            case PERSONA_POSITION.CENTER:
                                if (sce.PersonaResizeVersion == "4.4")
                                {
                                    ResetCenterPoint();
                                    sce.PersonaResizeVersion = string.Empty;
                                }
                                // Centering ignores the scale, because scaling about the center
                                // leaves the center fixed.
                                var width4 = (cavPersona.ActualWidth - sce.PersonaWidth) / 2;
                                var height4 = (cavPersona.ActualHeight - sce.PersonaHeight) / 2;
                                sce.PersonaMarginLoc = new Thickness(width4, height4, 0, 0);
                                break;
                            default:
                                break;
                        }
                        // The new margin becomes the translation and the base for the next drag,
                        // followed by a debounced bounds update.
                        var tg = personaImg.RenderTransform as TransformGroup;
                        if (tg != null)
                        {
                            foreach (Transform t in tg.Children)
                            {
                                TranslateTransform tt = t as TranslateTransform;
                                if (tt != null)
                                {
                                    tt.X = sce.PersonaMarginLoc.Left;
                                    tt.Y = sce.PersonaMarginLoc.Top;
                                    currentX = tt.X;
                                    currentY = tt.Y;
                                    break;
                                }
                            }
                        }
                        this.GetPersonaPosition();

                    }
                }));
            }
        }
        /// <summary>
        /// Moves the center of every ScaleTransform in the group to the middle of the image's
        /// rendered size.
        /// </summary>
        private void ResetCenterPoint()
        {
            var tg = personaImg.RenderTransform as TransformGroup;
            if (tg != null)
            {
                foreach (Transform t in tg.Children)
                {
                    ScaleTransform st = t as ScaleTransform;
                    if (st != null)
                    {
                        st.CenterX = personaImg.ActualWidth / 2;
                        st.CenterY = personaImg.ActualHeight / 2;
                    }
                }
            }
        }

        /// <summary>
        /// Assumes an AnnotationViewModel DataContext; the only effect is setting CloseAlert to
        /// true.
        /// </summary>
        private void CloseAlert_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var annotationViewModel = this.DataContext as AnnotationViewModel;
            annotationViewModel.CloseAlert = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click1(object sender, RoutedEventArgs e)
        {
        }
    }
}
