/*
 * Draws a selection frame over an ink canvas and lets the user move it, resize it from its corners
 * or rotate it from a thumb. Each change is applied to the selected strokes or to one selected
 * view (sticky, text, lower-third, video and others). Mouse handling comes from preview events on
 * the center panel window. A press records its point and decides between making a new selection
 * and starting a move or resize. Pointer moves drive DoMove, DoResizing and the cursor, and a
 * release resets the drag state and may pick a view. Show and ShowView build the frame around
 * strokes or a view, while Hide raises the transform event, saves the view geometry and restores
 * hit testing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using Launcher.Studio.Annotation.ShapeStrokes;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Views;
using Launcher.Studio.Views.HomePage;
using Launcher.Studio.Views.Interface;
using StudioResources.UserControls;

namespace Launcher.Studio.Annotation.Adorners
{
    /// <summary>
    /// A Grid placed over the ink canvas. It holds an inner grid, sized to the canvas, with the
    /// frame and the rotate thumb, plus a separate add-sticky button. It starts collapsed and
    /// becomes visible only through Show or ShowView.
    /// </summary>
    public class CursorAdorner : Grid
    {        
        /// <summary>
        /// The frame drawn around the selection. Its Margin.Left/Top is its position on the canvas,
        /// and its Width/Height include TotalMargin padding on every side. The stroke bounds or
        /// view rectangle therefore sit inside it, inset by TotalMarginLeft and TotalMarginTop.
        /// </summary>
        private CursorSelectionBox selectionBox;
        /// <summary>
        /// Transparent grid that fills the canvas and hosts the frame and rotate thumb, so their
        /// margins are canvas coordinates. ShowView turns its hit testing off for editable views.
        /// </summary>
        private Grid boxContainer;
        /// <summary>
        /// Shown only while the pointer is in a RotateAreaSize square just past the frame's
        /// top-right corner and no view is selected, or while a rotate drag is running.
        /// </summary>
        private ImageThumb rotateThumb;

        /// <summary>
        /// Set when a rotate drag starts, in the frame's own coordinates. centerPoint is the frame
        /// centre, and each drag step measures the angle from startVector to the current pointer
        /// vector.
        /// </summary>
        private Vector startVector;
        private Point centerPoint;
        /// <summary>
        /// Rotations for the frame and the thumb during one rotate drag. DragCompleted, Show and
        /// ShowView drop them by clearing RenderTransform.
        /// </summary>
        private RotateTransform boxRotateTransform;
        private RotateTransform thumbRotateTransform;
        /// <summary>
        /// True from rotate drag start until drag completion. It keeps the thumb visible after the
        /// pointer leaves its hover square and stops PreviewMouseMove from moving or resizing.
        /// </summary>
        internal bool isRotating = false;
        /// <summary>
        /// Set on the first pointer move with the button held. It stops cursor changes until the
        /// release resets it.
        /// </summary>
        private bool isMoving = false;
        /// <summary>
        /// Captured once per press from CanMoveSelectableView. DoMove checks this stored value, so
        /// whether an editable view can be dragged is fixed for the whole press even if the pointer
        /// later leaves the grab band.
        /// </summary>
        private bool canMoveSelectableView = false;

        /// <summary>
        /// Makes RaiseStrokesTransformEvent fire at most once per selection. Show and ShowView
        /// reset it to false.
        /// </summary>
        private bool hasTriggerTransformEvent = false;

        /// <summary>
        /// Set by InitBeforeResizing and cleared on release. While true, PreviewMouseMove routes
        /// pointer moves to DoResizing instead of DoMove.
        /// </summary>
        private bool isResizing = false;
        /// <summary>
        /// Frame size that resize ratios are measured against. Without Shift it advances every
        /// step; with Shift it stays at the size when the resize began.
        /// </summary>
        private Size previousBoxSize;
        /// <summary>
        /// Only its CenterX/CenterY are used, as the fixed anchor that stroke scaling grows from.
        /// </summary>
        private ScaleTransform scaleTransform;

        /// <summary>
        /// With Shift held, the total ratio already applied to the strokes since the resize began.
        /// Each step then scales by commonRatio / totalResizeScale. Example: a step at ratio 1.2
        /// followed by one at 1.5 scales the strokes by 1.2 and then by 1.25.
        /// </summary>
        private double totalResizeScale = 1.0;

        private object locker = new object();

        public const double ClickErrorDistance = 6.0;
        /// <summary>
        /// Side length of the rotate thumb and of its hover square beyond the top-right corner.
        /// </summary>
        private const double RotateAreaSize = 28.0;

        /// <summary>
        /// Pointer position in canvas coordinates at the press. The release compares against it for
        /// an exact click, and DoResizing measures from it; a resize without Shift moves it forward
        /// each step.
        /// </summary>
        private Point downPosition;

        /// <summary>
        /// Raised from Hide through RaiseStrokesTransformEvent with the current strokes and the
        /// snapshot taken by Show.
        /// </summary>
        public event StrokesHasTransformEventHandler StrokesTransformEvent;

        /// <summary>
        /// The adorned element cast to InkPadCanvas. Most handlers use it without a null check, so
        /// the adorned element is expected to be an InkPadCanvas.
        /// </summary>
        private InkPadCanvas inkCanvas = null;
        /// <summary>
        /// Button that duplicates the selected sticky. RefreshNewStickyButtonPosition places it
        /// beside the frame.
        /// </summary>
        private ImageBrushTextButton btnAddNewSticky;

        /// <summary>
        /// Smallest content width DoResizing allows for a selected view: 224 for a lower-third
        /// view, otherwise 60. Frame padding is added on top by the caller.
        /// </summary>
        public double MinSelectableViewWidth
        {
            get
            {
                if (this.SelectableViewContainer != null && this.SelectableViewContainer.TypeOfView == ViewType.LowerThirdView)
                {
                    return 224.0;
                }
                return 60.0;
            }
        }
        /// <summary>
        /// Smallest content height for a selected view: 72 for lower-third views, the text view
        /// default height for text views, otherwise 60. DoResizing uses 1.0 instead when strokes
        /// are selected.
        /// </summary>
        public double MinSelectableViewHeight
        {
            get
            {
                if (this.SelectableViewContainer != null)
                {
                    if (this.SelectableViewContainer.TypeOfView == ViewType.LowerThirdView)
                    {
                        return 72.0;
                    }
                    else if (this.SelectableViewContainer.TypeOfView == ViewType.TextView)
                    {
                        return Global.TextViewDefaultSize.Height;
                    }
                }
                return 60.0;
            }
        }


        /// <summary>
        /// Loaded on first read and then shared by every instance for the rest of the process.
        /// </summary>
        private static Cursor dragCursor = null;

        public static Cursor DragCursor
        {
            get
            {
                if (dragCursor == null)
                {
                    var path = MouseManager.GetAbsolutePath(@"Images\Cursors\Drag.png");
                    dragCursor = MouseManager.CreateCursor(path, 14, 14);
                }
                return dragCursor;
            }
        }

        /// <summary>
        /// Same lazy, shared loading as the drag cursor, for the normal cursor-mode pointer.
        /// </summary>
        private static Cursor cursorModeCursor = null;
        public static Cursor CursorModeCursor
        {
            get
            {
                if (cursorModeCursor == null)
                {
                    var path = MouseManager.GetAbsolutePath(@"Images\Cursors\cursor.png");
                    cursorModeCursor = MouseManager.CreateCursor(path, 20, 20);
                }
                return cursorModeCursor;
            }
        }

        /// <summary>
        /// Reports whether the pointer is in the grab area of the selected view, measured relative
        /// to the view element. Sticky, text and lower-third views use a band around the view.
        /// Video views use the whole view rectangle. Any other type, no selection, or an exception
        /// gives false.
        /// </summary>
        public bool CanMoveSelectableView()
        {
            try
            {
                if (this.SelectableViewContainer != null)
                {
                    Point mousePosition = Mouse.GetPosition(this.SelectableViewContainer as UIElement);

                    // A visible view whose CanEdit is false is never draggable here, whatever its
                    // type.
                    if (!this.SelectableViewContainer.CanEdit && this.SelectableViewContainer.IsVisable)
                    {
                        return false;
                    }
                    else if (!(this.SelectableViewContainer.TypeOfView != ViewType.StickyNoteView && this.SelectableViewContainer.TypeOfView != ViewType.TextView)
                        || this.SelectableViewContainer.TypeOfView == ViewType.LowerThirdView)
                    {
                        //check position
                        const double extendArea = 30.0;
                        // Band outer edge: the view bounds grown by 30 on each side. Example: a
                        // 200x100 view gives the rectangle (-30,-30) sized 260x160 in view
                        // coordinates.
                        Rect viewRect = new Rect(-extendArea, -extendArea, this.SelectableViewContainer.ViewSize.Width + extendArea * 2.0, this.SelectableViewContainer.ViewSize.Height + extendArea * 2.0);
                        // Inner rectangle excluded from the band, starting at the frame's top-left
                        // padding and sized to the frame minus its padding. The size is clamped at
                        // zero so a frame smaller than its padding doesn't produce a negative
                        // rectangle.
                        Rect selectionRect = new Rect(this.selectionBox.TotalMarginLeft, this.selectionBox.TotalMarginTop, Math.Max(this.selectionBox.ActualWidth - selectionBox.TotalMarginHorizontal, 0), Math.Max(this.selectionBox.ActualHeight - selectionBox.TotalMarginVertical, 0));

                        // Four rectangles tied to the corners are also removed from the band, so a
                        // press inside any of them doesn't count as a move grab.
                        Rect topLeftRect = new Rect(-extendArea, -extendArea, this.selectionBox.TotalMarginLeft + extendArea, this.selectionBox.TotalMarginTop + extendArea);
                        Rect topRightRect = new Rect(-extendArea, this.SelectableViewContainer.ViewSize.Height, this.selectionBox.TotalMarginLeft + extendArea, this.SelectableViewContainer.ViewSize.Height +this.selectionBox.TotalMarginTop +extendArea);
                        Rect bottomLeftRect = new Rect(this.SelectableViewContainer.ViewSize.Width, -extendArea, this.SelectableViewContainer.ViewSize.Width  + this.selectionBox.TotalMarginLeft + extendArea, this.selectionBox.TotalMarginTop + extendArea);
                        Rect bottomRightRect = new Rect(this.SelectableViewContainer.ViewSize.Width, this.SelectableViewContainer.ViewSize.Height, this.SelectableViewContainer.ViewSize.Width + this.selectionBox.TotalMarginLeft + extendArea, this.SelectableViewContainer.ViewSize.Height + this.selectionBox.TotalMarginTop + extendArea);

                        // True only inside the outer rectangle and outside the inner rectangle and
                        // all four corner rectangles.
                        return viewRect.Contains(mousePosition) && !selectionRect.Contains(mousePosition) 
                            && !topLeftRect.Contains(mousePosition) && !topRightRect.Contains(mousePosition) 
                            && !bottomLeftRect.Contains(mousePosition) && !bottomRightRect.Contains(mousePosition);
                    }
                    else if (this.SelectableViewContainer.TypeOfView == ViewType.VideoView)
                    {
                        // Video views can be grabbed anywhere within their own bounds; there is no
                        // outer band.
                        Rect viewRect = new Rect(0, 0, this.SelectableViewContainer.ViewSize.Width, this.SelectableViewContainer.ViewSize.Height);
                        return viewRect.Contains(mousePosition);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and control falls through to return false.
                Global.LogError("CanMoveSelectableView error: " + ex);
            }
            return false;
        }
        /// <summary>
        /// The selected view, or null while strokes or nothing are selected. ShowView sets it and
        /// Hide clears it.
        /// </summary>
        public IView SelectableViewContainer { get; private set; }

        /// <summary>
        /// Set by EnterEditMode and ExitEditMode. While true the corner handles are hidden and
        /// CheckInResizingArea always returns false.
        /// </summary>
        public bool InEditMode { get; private set; }

        /// <summary>
        /// The same object as SelectableViewContainer when it implements IEditableView, otherwise
        /// null.
        /// </summary>
        public IEditableView EditableViewContainer
        {
            get
            {
                return this.SelectableViewContainer as IEditableView;
            }
        }

        /// <summary>
        /// The order of setup steps matters. The style dictionary is merged first because the
        /// FindResource calls below depend on it, the adorner starts collapsed, and the inner grid
        /// is sized from the canvas before the handlers are hooked up.
        /// </summary>
        public CursorAdorner(UIElement adornedElement)
        {
            this.addResource();
            this.Visibility = Visibility.Collapsed;

            // The transparent background lets this grid receive hit tests over its whole area, not
            // only where it has children.
            this.boxContainer = new Grid()
            {
                Background = new SolidColorBrush(Colors.Transparent),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            this.inkCanvas = adornedElement as InkPadCanvas;
            // Must follow the inkCanvas assignment, since UpdateSize does nothing while inkCanvas
            // is null.
            this.UpdateSize();

            // The handlers are attached to the window's preview events, so they see every press in
            // that window. Each one returns early when the canvas isn't visible. No code in this
            // class removes these subscriptions.
            CenterPanelWindow.Instance.PreviewMouseLeftButtonDown += boxContainer_PreviewMouseLeftButtonDown;
            CenterPanelWindow.Instance.PreviewMouseMove += boxContainer_PreviewMouseMove;
            CenterPanelWindow.Instance.PreviewMouseLeftButtonUp += boxContainer_PreviewMouseLeftButtonUp;
            CenterPanelWindow.Instance.MouseLeave += boxContainer_MouseLeave;

            // Anchored top-left so its Margin acts as a canvas position. Its move thumb stays
            // hidden until Show or ShowView sets it.
            this.selectionBox = new CursorSelectionBox()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                MoveThumbVisibility = Visibility.Collapsed
            };
            
            this.rotateThumb = new ImageThumb()
            {
                Background = null,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Width = RotateAreaSize,
                Height = RotateAreaSize,
                Visibility = Visibility.Collapsed
            };
            // An arrow cursor on the thumb overrides the drag or custom cursor that SetMouseCursor
            // puts on the canvas and adorner.
            this.rotateThumb.Cursor = Cursors.Arrow;

            this.rotateThumb.Style = this.FindResource("RotateThumbStyle") as System.Windows.Style;
            this.rotateThumb.DragStarted += rotateThumb_DragStarted;
            this.rotateThumb.DragDelta += rotateThumb_DragDelta;
            this.rotateThumb.DragCompleted += rotateThumb_DragCompleted;

            // The command is created before DataContext is set because the property raises no
            // change notice. Anything bound to it must find the value already present.
            this.btnAddNewSticky = new ImageBrushTextButton();
            this.NewStickyNoteCommand = new DelegateCommand(OnNewStickyNoteCommand, null);
            this.btnAddNewSticky.DataContext = this;
            this.btnAddNewSticky.Style = this.FindResource("AddNewStickyNoteButtonStyle") as Style;
            // Initial placement only; RefreshNewStickyButtonPosition overwrites this margin
            // whenever it shows the button.
            this.btnAddNewSticky.Margin = new Thickness(200, 0, 0, 0);
            
            // Children added later draw on top in a Grid. Where the rotate thumb and the frame
            // overlap, the frame is above the thumb.
            this.boxContainer.Children.Add(this.rotateThumb);
            this.boxContainer.Children.Add(this.selectionBox);

            // The button lives in the outer grid, not in boxContainer. Turning off the container's
            // hit testing therefore doesn't affect it.
            this.Children.Add(this.boxContainer);
            this.Children.Add(this.btnAddNewSticky);

        }

        /// <summary>
        /// Hides the add-sticky button when the pointer leaves the window, as long as the canvas is
        /// showing.
        /// </summary>
        void boxContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.inkCanvas.IsVisible)
            {
                return;
            }
            this.ShowOrHideAddNewStickyButton(false);
        }
        public ICommand NewStickyNoteCommand { get; private set; }
        /// <summary>
        /// Duplicates only a sticky: for any other view the cast yields null, and
        /// DuplicatedStickyView then does nothing.
        /// </summary>
        private void OnNewStickyNoteCommand()
        {
            if (this.SelectableViewContainer != null)
            {
                StickyView stickyView = this.SelectableViewContainer as StickyView;
                this.DuplicatedStickyView(stickyView);
            }
        }
        /// <summary>
        /// Has the canvas create a copy of the sticky's entity and copies the rich text content
        /// into the copy's file. It then adds the new view after a delay. The try covers only the
        /// synchronous steps, so an exception in the delayed work isn't logged here.
        /// </summary>
        public void DuplicatedStickyView(StickyView stickyView, bool isPasteView = false)
        {
            try
            {
                if (stickyView != null)
                {
                    StickyEntityModel entity = stickyView.GetEntityModel();

                    StickyEntityModel newStickyEntity = this.inkCanvas.DuplicatedSticky(entity);
                    string newRichTextBoxPath = newStickyEntity.GetRichTextBoxFilePath();
                    stickyView.CopyRichTextBoxContent(newRichTextBoxPath);

                    Task.Factory.StartNew(new Action(() =>
                    {
                        // The 200 ms wait runs on a pool thread, so this method returns before the
                        // new sticky exists. The view is then created on the UI thread through
                        // Dispatcher.Invoke.
                        System.Threading.Thread.Sleep(200);

                        this.Dispatcher.Invoke(new Action(() => {
                            StickyView newStickyView = this.inkCanvas.AddNewSticky(newStickyEntity, true, true, true);
                            if (isPasteView)
                            {
                                // For a paste, the new view is also stored in
                                // Global.DuplicateStickyView so other code can reach it.
                                Global.DuplicateStickyView = newStickyView;
                            }
                            // Selecting the new view and hiding the add button happen after the
                            // add, inside the same dispatcher call.
                            newStickyView.StartSelect();
                            this.ShowOrHideAddNewStickyButton(false);
                        }));
                    }));
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnNewStickyNoteCommand error: " + ex);
            }
        }

        /// <summary>
        /// UpdateLayout forces a layout pass first, so ActualWidth and ActualHeight are current
        /// before the inner grid copies them.
        /// </summary>
        public void UpdateSize()
        {
            if (this.inkCanvas != null)
            {
                this.inkCanvas.UpdateLayout();
                this.boxContainer.Width = this.inkCanvas.ActualWidth;
                this.boxContainer.Height = this.inkCanvas.ActualHeight;
                this.InvalidateVisual();
            }
        }
        /// <summary>
        /// Merges the CursorSelectionBox style dictionary into this element's resources. If loading
        /// fails the error is only logged, and the constructor's style lookups depend on this
        /// dictionary.
        /// </summary>
        private void addResource()
        {
            try
            {
                ResourceDictionary dict = new ResourceDictionary();
                dict.Source = new Uri("pack://application:,,,/StudioResources;component/Styles/UserControls/CursorSelectionBox.xaml");
                this.Resources.MergedDictionaries.Add(dict);
            }
            catch (Exception ex)
            {
                Global.LogError("addResource error: " + ex);
            }
        }

        /// <summary>
        /// On release, an exact click not in a resize may select a view. Every release then resets
        /// the whole drag state and restarts the thumbnail timer.
        /// </summary>
        private void boxContainer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!this.inkCanvas.IsVisible)
                {
                    return;
                }

                if (this.isResizing == false)
                {
                    Point upPos = Mouse.GetPosition(this.inkCanvas);
                    Point boxUpPos = Mouse.GetPosition(this.selectionBox);

                    // Exact equality with the press point, so any pointer movement at all makes
                    // this a drag and no view is picked. The release must also lie inside the
                    // canvas.
                    if (upPos == this.downPosition && Global.IsDownInControl(this.inkCanvas, upPos))
                    {
                        if (this.inkCanvas.CanSelectViewElement())
                        {
                            // While the frame is visible, a click on its corners or interior
                            // leaves the current selection alone.
                            if (this.Visibility == Visibility.Visible)
                            {
                                if (this.IsDownInSelectionBox(boxUpPos))
                                {
                                    return;
                                }
                            }
                            this.UpInSelectableView(upPos);
                        }
                    }
                }

                // These resets run after every release in the try block, including after a resize
                // or rotate, so the next press starts from a clean state.
                isMoving = false;
                isResizing = false;
                isMouseDown = false;
                tolMoveX = 0.0;
                tolMoveY = 0.0;

                dragMode = DragMode.None;

                // Stopping before starting means the timer's interval counts again from this
                // release.
                Launcher.Studio.Common.Global.StopGetThumbnailTimer();
                Launcher.Studio.Common.Global.StartGetThumbnailTimer();
            }
            catch (Exception ex)
            {
                Global.LogError("boxContainer_PreviewMouseLeftButtonUp error: " + ex);
            }
        }

        /// <summary>
        /// Applies a click to the stroke selection using the strokes the canvas reports under the
        /// pointer. With no hit and no Shift, the press goes to the canvas select tool and the
        /// frame hides when the press is in the canvas. With no hit but Shift held, nothing
        /// changes.
        /// </summary>
        private void DoShiftClickSelect(Point clickPoint)
        {
            try
            {
                var hitTestStrokes = this.inkCanvas.GetHitTestStrokesByPoint();

                if (hitTestStrokes.Count == 0)
                {
                    if (!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                    {
                        this.inkCanvas.TriggerCursorSelectToolMouseDown(clickPoint);

                        if (this.Visibility == Visibility.Visible)
                        {
                            if (Global.IsDownInControl(this.inkCanvas))
                            {
                                this.Hide();
                            }
                        }
                    }
                }
                else
                {
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        if (this.StrokeCollection != null)
                        {
                            // This is the same collection object that is already selected, so the
                            // hit strokes are added to it in place. If a hit stroke is already in
                            // it, Add throws, and the exception is caught and logged below.
                            var newSelectedStrokes = this.StrokeCollection;
                            //Append strokes in shift key
                            newSelectedStrokes.Add(hitTestStrokes);

                            // Calling Show again rebuilds the frame around the enlarged set and
                            // takes a fresh snapshot into OriginalStrokeCollection.
                            this.Show(newSelectedStrokes);
                        }
                    }
                    else
                    {
                        //overwrite by currently hit strokes.
                        this.Show(hitTestStrokes);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("boxContainer_PreviewMouseLeftButtonDown error: " + ex);
            }
        }

        /// <summary>
        /// Walks the canvas children from last to first, so later children are checked first. The
        /// first view whose rectangle holds the press decides the outcome and ends the scan. An
        /// unlocked StickyView hides the frame, and an unlocked lower-third shows its board. Any
        /// other hit view just stops the scan.
        /// </summary>
        private void DownInSelectableView(Point downPoint)
        {
            int count = this.inkCanvas.Children.Count;
            var centerPanelView = CenterPanelWindow.Instance;
            // A click on the persona ends the method before any view is checked.
            if (centerPanelView.IsClickOnPersona())
            {
                return;
            }
            for (int index = count - 1; index >= 0; index--)
            {
                IView view = this.inkCanvas.Children[index] as IView;

                if (view != null)
                {
                    Rect viewRect = new Rect(view.Position, view.ViewSize);
                    if (viewRect.Contains(downPoint))
                    {
                        if ((view.TypeOfView == ViewType.StickyNoteView || view.TypeOfView == ViewType.TextView) && !view.IsLocked)
                        {
                            StickyView stickyView = view as StickyView;
                            if (stickyView != null)
                            {
                                this.Hide();
                            }
                        }
                        else if (view.TypeOfView == ViewType.LowerThirdView && !view.IsLocked)
                        {
                            LowerThirdView lowerThirdView = view as LowerThirdView;
                            if (lowerThirdView != null)
                            {
                                lowerThirdView.ShowSeletcedBoard();
                            }
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same last-to-first scan on release, but locked views are skipped. Sticky, text and
        /// lower-third views don't end the scan, so a view of another type beneath them can still
        /// be selected. The first such view containing the point is selected with ShowView.
        /// </summary>
        private void UpInSelectableView(Point downPoint)
        {
            int count = this.inkCanvas.Children.Count;
            var centerPanelView = CenterPanelWindow.Instance;
            if (centerPanelView.IsClickOnPersona())
            {
                return;
            }
            for (int index = count - 1; index >= 0; index--)
            {
                IView view = this.inkCanvas.Children[index] as IView;

                if (view != null && !view.IsLocked)
                {
                    Rect viewRect = new Rect(view.Position, view.ViewSize);
                    if (viewRect.Contains(downPoint))
                    {
                        if (view.TypeOfView != ViewType.StickyNoteView && view.TypeOfView != ViewType.TextView
                            && !(view.TypeOfView == ViewType.LowerThirdView))
                        {
                            // A release on the visible add-sticky button doesn't select the view
                            // under it; the scan moves on to lower views.
                            if (this.btnAddNewSticky.IsVisible && Global.IsDownInControl(this.btnAddNewSticky))
                            {
                                continue;
                            }
                            this.ShowView(view);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests the current pointer, in frame coordinates, against four corner squares of side
        /// CornerThumbWidthValue. It stores the matching handle in ReSizeType and returns true.
        /// Checks run NW, SW, NE, SE, so in a tiny frame where squares overlap the first match
        /// wins. Example: a 100x80 frame with corner size 10 has its SE square spanning x 90 to 100
        /// and y 70 to 80.
        /// </summary>
        private bool CheckInResizingArea()
        {
            if (this.InEditMode)
            {
                return false;
            }

            Point boxDownPoint = Mouse.GetPosition(this.selectionBox);

            double hitWidth = CursorSelectionBox.CornerThumbWidthValue / 2.0;

            //check in top left area
            if (boxDownPoint.X >= 0.0 && boxDownPoint.Y >= 0.0
                && boxDownPoint.X <= CursorSelectionBox.CornerThumbWidthValue && boxDownPoint.Y <= CursorSelectionBox.CornerThumbWidthValue)
            {
                this.selectionBox.ReSizeType = EnumResizeType.NorthWest;
                return true;
            }
            //check in bottom left point
            else if (boxDownPoint.X >= 0.0 && boxDownPoint.Y >= (this.selectionBox.ActualHeight - CursorSelectionBox.CornerThumbWidthValue)
                && boxDownPoint.X <= CursorSelectionBox.CornerThumbWidthValue && boxDownPoint.Y <= this.selectionBox.ActualHeight)
            {
                this.selectionBox.ReSizeType = EnumResizeType.SouthWest;
                return true;
            }
            //check in top right area
            else if (boxDownPoint.X >= (this.selectionBox.ActualWidth - CursorSelectionBox.CornerThumbWidthValue) && boxDownPoint.Y >= 0.0
                && boxDownPoint.X <= this.selectionBox.ActualWidth && boxDownPoint.Y <= CursorSelectionBox.CornerThumbWidthValue)
            {
                this.selectionBox.ReSizeType = EnumResizeType.NorthEast;
                return true;
            }
            //check in bottom right area
            else if (boxDownPoint.X >= (this.selectionBox.ActualWidth - CursorSelectionBox.CornerThumbWidthValue) && boxDownPoint.Y >= (this.selectionBox.ActualHeight - CursorSelectionBox.CornerThumbWidthValue)
                && boxDownPoint.X <= this.selectionBox.ActualWidth && boxDownPoint.Y <= this.selectionBox.ActualHeight)
            {
                this.selectionBox.ReSizeType = EnumResizeType.SouthEast;
                return true;
            }
            return false;
        }
        /// <summary>
        /// While a view is selected, turns off hit testing on every other view that holds the
        /// pointer and whose point also falls inside the frame area, so a press there reaches the
        /// frame. All other views get hit testing back. Hide restores it on every child.
        /// </summary>
        private void PreventEventsWhenOverlap(Point downPoint)
        {
            if (this.SelectableViewContainer != null)
            {
                Rect selectionBoxRect = new Rect(this.selectionBox.Margin.Left, this.selectionBox.Margin.Top, this.selectionBox.ActualWidth, this.selectionBox.ActualHeight);
                // For sticky and text views the area is grown by 30 on each side of the view size,
                // starting 30 before the frame margin. Example: a frame margin of (100,50) with a
                // 200x100 view gives (70,20) sized 260x160.
                if (SelectableViewContainer.TypeOfView == ViewType.StickyNoteView || SelectableViewContainer.TypeOfView == ViewType.TextView)
                {
                    selectionBoxRect = new Rect(this.selectionBox.Margin.Left - 30, this.selectionBox.Margin.Top - 30, SelectableViewContainer.ViewSize.Width + 30 * 2, SelectableViewContainer.ViewSize.Height + 30 * 2);
                }
                for (int i = 0; i < this.inkCanvas.Children.Count; i++)
                {
                    var view = this.inkCanvas.Children[i] as IView;
                    if (view != null)
                    {
                        var downRect = new Rect(view.Position, view.ViewSize);
                        if (downRect.Contains(downPoint) && view.ViewID != SelectableViewContainer.ViewID)
                        {
                            this.inkCanvas.Children[i].IsHitTestVisible = !selectionBoxRect.Contains(downPoint);
                        }
                        else
                        {
                            this.inkCanvas.Children[i].IsHitTestVisible = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the press point and the move permission, then branches. A press outside the
        /// frame, the rotate thumb, the add button and the grab band is treated as a new selection.
        /// Otherwise a move is armed from the frame's current margin, and Shift inside the frame
        /// also extends the selection. A corner press finally switches to resizing.
        /// </summary>
        private void boxContainer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!this.inkCanvas.IsVisible)
                {
                    return;
                }

                this.downPosition = Mouse.GetPosition(this.inkCanvas);

                this.isMoving = false;

                // Computed once per press and stored; DoMove later reads this value instead of
                // checking again.
                this.canMoveSelectableView = this.CanMoveSelectableView();

                Point boxDownPoint = Mouse.GetPosition(this.selectionBox);
                if (!this.IsDownInSelectionBox(boxDownPoint) && !Global.IsDownInControl(this.rotateThumb) && !Global.IsDownInControl(this.btnAddNewSticky) && !this.canMoveSelectableView)
                {
                    this.DoShiftClickSelect(this.downPosition);
                    this.DownInSelectableView(this.downPosition);
                }
                else
                {
                    if (this.selectionBox != null && this.selectionBox.Visibility == Visibility.Visible)
                    {
                        this.dragMode = DragMode.Move;
                        this.isMouseDown = true;

                        // Pointer positions for the move are taken in this adorner's coordinates,
                        // matching how DoMove reads them.
                        this.currentX = Mouse.GetPosition(this).X;
                        this.currentY = Mouse.GetPosition(this).Y;

                        orgSelectBoxLeft = this.selectionBox.Margin.Left;
                        orgSelectBoxTop = this.selectionBox.Margin.Top;
                    }
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        if (this.IsDownInSelectionBox(boxDownPoint))
                        {
                            this.DoShiftClickSelect(this.downPosition);
                            this.DownInSelectableView(this.downPosition);
                        }
                    }
                }
                // This runs after the branch above, so a corner press first arms the move state
                // and then sets isResizing. PreviewMouseMove checks isResizing to skip moving.
                if (this.CheckInResizingArea())
                {
                    this.InitBeforeResizing();
                }
            }
            catch (Exception ex)
            {
                Global.LogError("boxContainer_PreviewMouseLeftButtonDown" + ex.ToString());
            }
        }

        /// <summary>
        /// Last pointer position in adorner coordinates. DoMove measures each step's delta from it
        /// and updates it after every step.
        /// </summary>
        private double currentX;
        private double currentY;
        /// <summary>
        /// Set on a press that arms a drag and cleared on release. Both moving and resizing need it
        /// while the button is held.
        /// </summary>
        private bool isMouseDown = false;
        /// <summary>
        /// Total clamped movement during the current drag, reset on release.
        /// </summary>
        private double tolMoveX = 0;
        private double tolMoveY = 0;
        /// <summary>
        /// Frame margin at the press that armed the move.
        /// </summary>
        private double orgSelectBoxLeft = 0;
        private double orgSelectBoxTop = 0;
        /// <summary>
        /// Move or Resize for the current press; the release sets None. DoMove acts only in Move.
        /// </summary>
        private DragMode dragMode = DragMode.Move;

        private const double ExtendMoveArea = 30;

        /// <summary>
        /// Updates the rotate thumb and the pointer shape from the pointer's frame coordinates. The
        /// hover square for rotation lies just above and right of the top-right corner: x between
        /// the frame width and the width plus 28, y between -28 and 0.
        /// </summary>
        private void SetMouseCursor()
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            Point boxMouseMovingPoint = Mouse.GetPosition(this.selectionBox);

            //rotateThumb Visibility
            if (boxMouseMovingPoint.X > this.selectionBox.ActualWidth && boxMouseMovingPoint.X < this.selectionBox.ActualWidth + RotateAreaSize 
                && boxMouseMovingPoint.Y > - RotateAreaSize && boxMouseMovingPoint.Y < 0)
            {
                // Places the thumb so its lower-left corner overlaps the frame's top-right corner
                // by CornerThumbWidth. Example: a margin of (100,50), width 200 and corner 10 give
                // a thumb margin of (290,32).
                this.rotateThumb.Margin = new Thickness(
                    this.selectionBox.Margin.Left + this.selectionBox.Width - selectionBox.CornerThumbWidth,
                     this.selectionBox.Margin.Top - this.rotateThumb.Width + selectionBox.CornerThumbWidth, 0, 0);
                // The thumb is shown only for stroke selections; with a view selected it is
                // positioned but stays hidden.
                if (this.SelectableViewContainer == null)
                {
                    this.rotateThumb.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (!this.isRotating) this.rotateThumb.Visibility = Visibility.Collapsed;
            }

            // The cursor is left as it is during a move or resize, so it doesn't flicker while the
            // frame changes under the pointer.
            if (this.isResizing || this.isMoving) return;

            //Change Cursor
            if (this.CheckInResizingArea())
            {
                // NW and SE share one diagonal cursor, and NE and SW the other. UseCustomCursor is
                // set only for these resize cursors.
                switch (this.selectionBox.ReSizeType)
                {
                    case EnumResizeType.NorthWest:
                    case EnumResizeType.SouthEast:
                        this.inkCanvas.UseCustomCursor = true;
                        this.inkCanvas.Cursor = Cursors.SizeNWSE;
                        break;
                    case EnumResizeType.NorthEast:
                    case EnumResizeType.SouthWest:
                        this.inkCanvas.UseCustomCursor = true;
                        this.inkCanvas.Cursor = Cursors.SizeNESW;
                        break;
                }
            }
            else if (this.CanMoveSelectableView() || (this.SelectableViewContainer == null && Global.IsDownInControl(this.selectionBox, boxMouseMovingPoint)))
            {
                this.inkCanvas.Cursor = DragCursor;
                this.Cursor = DragCursor;
            }
            else
            {
                this.inkCanvas.Cursor = CursorModeCursor;
                this.Cursor = CursorModeCursor;
            }
        }

        /// <summary>
        /// Reports whether a point in frame coordinates hits the frame. It checks the four corner
        /// squares, then the interior inset by half a corner width. Points in the thin strips along
        /// each edge between the corners return false. Example: a 100x80 frame with corner 10 gives
        /// hitWidth 5, so (50,3) is false and (50,10) is true. It is always false while the adorner
        /// is hidden.
        /// </summary>
        internal bool IsDownInSelectionBox(Point downPoint)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return false;
            }

            double hitWidth = CursorSelectionBox.CornerThumbWidthValue / 2.0;
            //check in top left area
            if (downPoint.X >= 0.0 && downPoint.Y >= 0.0
                && downPoint.X <= CursorSelectionBox.CornerThumbWidthValue && downPoint.Y <= CursorSelectionBox.CornerThumbWidthValue)
            {
                return true;
            }
            //check in bottom left point
            else if (downPoint.X >= 0.0 && downPoint.Y >= (this.selectionBox.ActualHeight - CursorSelectionBox.CornerThumbWidthValue)
                && downPoint.X <= CursorSelectionBox.CornerThumbWidthValue && downPoint.Y <= this.selectionBox.ActualHeight)
            {
                return true;
            }
            //check in top right area
            else if (downPoint.X >= (this.selectionBox.ActualWidth - CursorSelectionBox.CornerThumbWidthValue) && downPoint.Y >= 0.0
                && downPoint.X <= this.selectionBox.ActualWidth && downPoint.Y <= CursorSelectionBox.CornerThumbWidthValue)
            {
                return true;
            }
            //check in bottom right area
            else if (downPoint.X >= (this.selectionBox.ActualWidth - CursorSelectionBox.CornerThumbWidthValue) && downPoint.Y >= (this.selectionBox.ActualHeight - CursorSelectionBox.CornerThumbWidthValue)
                && downPoint.X <= this.selectionBox.ActualWidth && downPoint.Y <= this.selectionBox.ActualHeight)
            {
                return true;
            }
            else if (downPoint.X >= hitWidth && downPoint.Y >= hitWidth
                && downPoint.X <= (this.selectionBox.ActualWidth - hitWidth) && downPoint.Y <= (this.selectionBox.ActualHeight - hitWidth))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The strokes were already rotated step by step during the drag. Here the frame is rebuilt
        /// as the unrotated bounding box of the rotated strokes, padded by TotalMargins, and both
        /// render transforms are cleared.
        /// </summary>
        private void rotateThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                if (this.StrokeCollection != null)
                {
                    this.rotateThumb.Visibility = Visibility.Collapsed;
                    this.isRotating = false;

                    Rect rect = this.StrokeCollection.GetBounds();
                    Rect expandRect = new Rect(rect.Left - selectionBox.TotalMarginLeft, rect.Top - selectionBox.TotalMarginTop,
                        rect.Width + selectionBox.TotalMarginHorizontal, rect.Height + selectionBox.TotalMarginVertical);
                    this.rotateThumb.RenderTransform = null;
                    this.selectionBox.RenderTransform = null;

                    this.selectionBox.Width = expandRect.Width;
                    this.selectionBox.Height = expandRect.Height;
                    this.selectionBox.Margin = new Thickness(expandRect.Left, expandRect.Top, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Global.LogError("rotateThumb_DragCompleted error: " + ex);
            }
        }

        /// <summary>
        /// Sets up a rotate drag around the frame centre, both in the frame's own coordinates. Each
        /// drag gets a new RotateTransform added to the existing group, or to a new group if
        /// RenderTransform was cleared.
        /// </summary>
        private void rotateThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                this.centerPoint = new Point(this.selectionBox.Width / 2, this.selectionBox.Height / 2);

                Point startPoint = Mouse.GetPosition(this.selectionBox);

                this.startVector = Point.Subtract(startPoint, centerPoint);

                this.boxRotateTransform = new RotateTransform(0, centerPoint.X, centerPoint.Y);
                var boxTransform = this.selectionBox.RenderTransform as TransformGroup;
                if (boxTransform == null)
                {
                    boxTransform = new TransformGroup();
                }
                boxTransform.Children.Add(this.boxRotateTransform);
                this.selectionBox.RenderTransform = boxTransform;

                // The thumb's rotation centre is the frame centre expressed relative to the thumb.
                // With frame size W x H, the thumb's top-left is (W - c, c - 28) from the frame
                // origin. The centre therefore lies at (-W/2 + c, H/2 + 28 - c) from the thumb,
                // which is what is passed here.
                this.thumbRotateTransform = new RotateTransform(0,
               -centerPoint.X + selectionBox.CornerThumbWidth,
                centerPoint.Y + RotateAreaSize - selectionBox.CornerThumbWidth);

                TransformGroup thumbTransform = this.rotateThumb.RenderTransform as TransformGroup;
                if (thumbTransform == null)
                {
                    thumbTransform = new TransformGroup();
                }
                thumbTransform.Children.Add(this.thumbRotateTransform);
                this.rotateThumb.RenderTransform = thumbTransform;
                // Set last, so an exception above leaves isRotating false and SetMouseCursor free
                // to hide the thumb.
                this.isRotating = true;
            }
            catch (Exception ex)
            {
                Global.LogError("rotateThumb_DragStarted error: " + ex);
            }
        }

        private void rotateThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // In shape mode, every rotate step stops and restarts the canvas hover timer.
                if (this.inkCanvas.currentToolMode == InkPadEditingMode.Shape)//Bug12111,12113
                {
                    this.inkCanvas.mouseHoverTimer.Stop();
                    this.inkCanvas.mouseHoverTimer.Start();
                }
                // The pointer is read in the frame's own coordinates, which already include the
                // rotation applied so far. The angle from startVector is therefore only the
                // rotation added since the last step. Example: with 10 degrees applied and the
                // pointer now at 15 degrees in canvas terms, angle is 5.
                Point movingPoint = Mouse.GetPosition(this.selectionBox);

                Vector endVector = Point.Subtract(movingPoint, this.centerPoint);

                double angle = Vector.AngleBetween(startVector, endVector);

                TransformGroup boxTransform = this.selectionBox.RenderTransform as TransformGroup;
                // The transform is taken out and added back after its angle changes, so it ends up
                // as the last child of the group.
                boxTransform.Children.Remove(this.boxRotateTransform);

                this.boxRotateTransform.Angle += angle;

                boxTransform.Children.Add(this.boxRotateTransform);
                this.selectionBox.RenderTransform = boxTransform;

                TransformGroup thumbTransform = this.rotateThumb.RenderTransform as TransformGroup;

                thumbTransform.Children.Remove(this.thumbRotateTransform);
                this.thumbRotateTransform.Angle += angle;

                thumbTransform.Children.Add(this.thumbRotateTransform);
                this.rotateThumb.RenderTransform = thumbTransform;


                // The strokes get the same step angle around the frame centre in canvas
                // coordinates, which is the margin plus centerPoint. Passing false leaves stylus
                // tip shapes untransformed.
                RotateTransform rotateTransform = new RotateTransform(angle,
                    this.selectionBox.Margin.Left + centerPoint.X, this.selectionBox.Margin.Top + centerPoint.Y);
                this.StrokeCollection.Transform(rotateTransform.Value, false);
            }
            catch (Exception ex)
            {
                Global.LogError("rotateThumb_DragDelta error: " + ex);
            }
        }

        /// <summary>
        /// Runs for every pointer move in the window while the adorner is visible. It first updates
        /// overlap hit testing, the cursor, the add button and the canvas hover point. Moving and
        /// resizing happen only while the left button is held after a press that set isMouseDown.
        /// </summary>
        private void boxContainer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            try
            {
                Point inkCanvasPoint = Mouse.GetPosition(this.inkCanvas);
                this.PreventEventsWhenOverlap(inkCanvasPoint);

                this.SetMouseCursor();

                this.RefreshNewStickyButtonPosition();

                if (this.inkCanvas != null)
                {
                    this.inkCanvas.mouseHoverPoint = inkCanvasPoint;
                    if (this.inkCanvas.currentToolMode == InkPadEditingMode.Shape) //Bug12111,12113
                    {
                        this.inkCanvas.mouseHoverTimer.Stop();
                        this.inkCanvas.mouseHoverTimer.Start();
                    }

                    // This return also comes before DoResizing, so a resize step needs the button
                    // held and isMouseDown as well.
                    if (Mouse.LeftButton != MouseButtonState.Pressed || !this.isMouseDown) return;

                    // A move is skipped while rotating or resizing, so one press never both moves
                    // and resizes the frame.
                    if (this.selectionBox != null && !this.isRotating && !this.isResizing)
                    {
                        this.isMoving = true;
                        this.DoMove(sender);
                    }
                }

                if (this.isResizing)
                {
                    this.DoResizing();
                }

                this.InvalidateVisual();
            }
            catch (Exception ex)
            {
                Global.LogError("boxContainer_PreviewMouseMove error: " + ex);
            }
        }

        /// <summary>
        /// Grows or shrinks the frame from the dragged corner while the opposite corner stays
        /// fixed. It scales the strokes or rewrites the view's position and size to match. Sizes
        /// are clamped between a minimum and what fits on the canvas, and Shift or a sticky view
        /// forces uniform scaling.
        /// </summary>
        private void DoResizing()
        {
            try
            {
                Point movingPoint = Mouse.GetPosition(this.inkCanvas);

                // Pointer travel since the last reference point, in canvas coordinates.
                double horizontalDiff = movingPoint.X - this.downPosition.X;
                double verticalDiff = movingPoint.Y - this.downPosition.Y;
                // Signs are flipped for west and north handles, so dragging outward always grows
                // the frame. Example: an NW drag from (100,100) to (90,95) gives raw (-10,-5),
                // which becomes (10,5).
                if (this.selectionBox.ReSizeType == EnumResizeType.SouthWest || this.selectionBox.ReSizeType == EnumResizeType.NorthWest)
                {
                    horizontalDiff = -horizontalDiff;
                }
                if (this.selectionBox.ReSizeType == EnumResizeType.NorthEast || this.selectionBox.ReSizeType == EnumResizeType.NorthWest)
                {
                    verticalDiff = -verticalDiff;
                }

                // No change since the reference point: nothing to do.
                if (horizontalDiff == 0 && verticalDiff == 0)
                {
                    return;
                }

                // A step that would shrink past zero is dropped entirely, not clamped.
                if (this.previousBoxSize.Width + horizontalDiff < 0 || this.previousBoxSize.Height + verticalDiff < 0)
                {
                    return;
                }
                // Lower-third views keep their height; only width follows the pointer.
                if (this.EditableViewContainer != null && this.EditableViewContainer.TypeOfView == ViewType.LowerThirdView)
                {
                    verticalDiff = 0;
                }
                Size newSize = new Size(this.previousBoxSize.Width + horizontalDiff, this.previousBoxSize.Height + verticalDiff);

                Size maxSize = new Size(this.inkCanvas.ActualWidth, this.inkCanvas.ActualHeight);

                // The largest size keeps the frame on the canvas from its fixed edges. Example:
                // dragging SE with margin (100,50) on an 800x600 canvas limits the size to
                // 700x550.
                switch (this.selectionBox.ReSizeType)
                {
                    case EnumResizeType.SouthEast:
                        maxSize = new Size(this.inkCanvas.ActualWidth - this.selectionBox.Margin.Left, this.inkCanvas.ActualHeight - this.selectionBox.Margin.Top);
                        break;
                    case EnumResizeType.SouthWest:
                        maxSize = new Size(this.selectionBox.Margin.Left + this.selectionBox.ActualWidth, this.inkCanvas.ActualHeight - this.selectionBox.Margin.Top);
                        break;
                    case EnumResizeType.NorthWest:
                        maxSize = new Size(this.selectionBox.Margin.Left + this.selectionBox.ActualWidth, this.selectionBox.Margin.Top + this.selectionBox.ActualHeight);
                        break;
                    case EnumResizeType.NorthEast:
                        maxSize = new Size(this.inkCanvas.ActualWidth - this.selectionBox.Margin.Left, this.selectionBox.Margin.Top + this.selectionBox.ActualHeight);
                        break;
                }
                // Lower-third width is capped at 554.
                if (this.EditableViewContainer != null && this.EditableViewContainer.TypeOfView == ViewType.LowerThirdView)
                {
                    if (maxSize.Width > 554.0)
                    {
                        maxSize.Width = 554.0;
                    }
                }

                // Minimum is the padding plus the view's minimum content size, or padding plus 1
                // for strokes. The canvas maximum below is applied last, so it wins when the two
                // conflict.
                if (this.SelectableViewContainer != null)
                {
                    newSize = new Size(Math.Max(newSize.Width, this.selectionBox.TotalMarginHorizontal + this.MinSelectableViewWidth), Math.Max(newSize.Height, this.selectionBox.TotalMarginVertical + this.MinSelectableViewHeight));
                }
                else
                {
                    newSize = new Size(Math.Max(newSize.Width, this.selectionBox.TotalMarginHorizontal + 1.0), Math.Max(newSize.Height, this.selectionBox.TotalMarginVertical + 1.0));
                }

                newSize = new Size(Math.Min(newSize.Width, maxSize.Width), Math.Min(newSize.Height, maxSize.Height));

                double horizontalRatio = 1.0;
                double verticalRatio = 1.0;

                // Ratios compare content sizes without padding. Example: a previous frame of 120
                // with 20 horizontal padding has content 100, so a new frame of 140 gives a ratio
                // of 1.2.
                if (this.selectionBox.Width != 0.0)
                {
                    horizontalRatio = (newSize.Width - this.selectionBox.TotalMarginHorizontal) / (this.previousBoxSize.Width - this.selectionBox.TotalMarginHorizontal);
                }
                if (this.selectionBox.Height != 0.0)
                {
                    verticalRatio = (newSize.Height - this.selectionBox.TotalMarginVertical) / (this.previousBoxSize.Height - this.selectionBox.TotalMarginVertical);
                }

                // The smaller ratio, used when the aspect ratio must be kept.
                double commonRatio = Math.Min(horizontalRatio, verticalRatio);

                if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    || (this.SelectableViewContainer != null && this.SelectableViewContainer.TypeOfView == ViewType.StickyNoteView))
                {
                    // Uniform resize: both sides are rebuilt from the previous content size times
                    // commonRatio, plus padding.
                    newSize = new Size(commonRatio * (this.previousBoxSize.Width - this.selectionBox.TotalMarginHorizontal) + this.selectionBox.TotalMarginHorizontal,
                        commonRatio * (this.previousBoxSize.Height - this.selectionBox.TotalMarginVertical) + this.selectionBox.TotalMarginVertical);
                }

                //Adjust margin
                double horizontalOverlapOffset = horizontalDiff;
                double verticalOverlapOffset = verticalDiff;
                // For west or north handles the margin moves back by the growth, keeping the
                // opposite edge fixed. Example: an SW drag growing the width from 120 to 140 moves
                // the left margin 20 to the left. This must happen before Width/Height are
                // assigned, since it reads the old size.
                switch (this.selectionBox.ReSizeType)
                {
                    case EnumResizeType.SouthEast:
                        horizontalOverlapOffset = 0;
                        verticalOverlapOffset = 0;
                        break;
                    case EnumResizeType.SouthWest:
                        horizontalOverlapOffset = -horizontalDiff;
                        verticalOverlapOffset = 0;
                        this.selectionBox.Margin = new Thickness(this.selectionBox.Margin.Left - (newSize.Width - this.selectionBox.Width), this.selectionBox.Margin.Top, 0, 0);
                        break;
                    case EnumResizeType.NorthWest:
                        horizontalOverlapOffset = -horizontalDiff;
                        verticalOverlapOffset = -verticalDiff;
                        this.selectionBox.Margin = new Thickness(this.selectionBox.Margin.Left - (newSize.Width - this.selectionBox.Width),
                            this.selectionBox.Margin.Top - (newSize.Height - this.selectionBox.Height), 0, 0);
                        break;
                    case EnumResizeType.NorthEast:
                        horizontalOverlapOffset = 0;
                        verticalOverlapOffset = -verticalDiff;
                        this.selectionBox.Margin = new Thickness(this.selectionBox.Margin.Left, this.selectionBox.Margin.Top - (newSize.Height - this.selectionBox.Height), 0, 0);
                        break;
                }


                this.selectionBox.Width = newSize.Width;
                this.selectionBox.Height = newSize.Height;

                // By default the strokes scale by this step's own ratios around the anchor corner
                // chosen in InitBeforeResizing.
                ScaleTransform relativeScaleTransform = new ScaleTransform(horizontalRatio, verticalRatio, this.scaleTransform.CenterX, this.scaleTransform.CenterY);

                // With Shift, previousBoxSize and downPosition stay at their starting values, so
                // commonRatio is the total since the resize began. Dividing by totalResizeScale
                // turns that total into the step still to apply.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    relativeScaleTransform = new ScaleTransform(commonRatio / this.totalResizeScale, commonRatio / this.totalResizeScale, this.scaleTransform.CenterX, this.scaleTransform.CenterY);
                    this.totalResizeScale = commonRatio;
                }
                else
                {
                    // Without Shift the reference moves forward, so the next step's ratios are
                    // relative to this one.
                    this.previousBoxSize = newSize;
                    this.downPosition = movingPoint;
                }

                if (this.StrokeCollection != null)
                {
                    this.StrokeCollection.Transform(relativeScaleTransform.Value, false);
                }

                // Places the view inside the frame's padding and sets its size to the frame minus
                // padding, keeping the view's canvas position in step.
                if (this.SelectableViewContainer != null)
                {
                    UIElement se = this.SelectableViewContainer as UIElement;
                    double left = InkCanvas.GetLeft(se);
                    double top = InkCanvas.GetTop(se);

                    this.SelectableViewContainer.Position = new Point(this.selectionBox.Margin.Left + this.selectionBox.TotalMarginLeft, this.selectionBox.Margin.Top + this.selectionBox.TotalMarginTop);
                    InkCanvas.SetLeft(se, SelectableViewContainer.Position.X);
                    InkCanvas.SetTop(se, SelectableViewContainer.Position.Y);
                    this.SelectableViewContainer.ViewSize = new Size(this.selectionBox.Width - this.selectionBox.TotalMarginHorizontal, this.selectionBox.Height - this.selectionBox.TotalMarginVertical);
                    this.SelectableViewContainer.Position = new Point(this.selectionBox.Margin.Left + this.selectionBox.TotalMarginLeft, this.selectionBox.Margin.Top + this.selectionBox.TotalMarginTop);
                }
            }
            catch (Exception ex)
            {
                Global.LogError("selectionBox_ResizeThumbDragDelta error: " + ex);
            }

            this.InvalidateVisual();
        }

        /// <summary>
        /// Copies the selected view's position and size into the sticky entity with the same ID and
        /// asks the canvas to save. Views with no matching entity in StickyEntityList aren't saved
        /// here.
        /// </summary>
        private void SaveSelectableViewContainer()
        {
            if (this.SelectableViewContainer != null && this.inkCanvas.StickyEntityList != null)
            {
                var entity = this.inkCanvas.StickyEntityList.FirstOrDefault(p => p.EntityID == this.SelectableViewContainer.ViewID);
                if (entity != null)
                {
                    entity.Position = this.SelectableViewContainer.Position;
                    entity.Width = this.SelectableViewContainer.ViewSize.Width;
                    entity.Height = this.SelectableViewContainer.ViewSize.Height;
                    this.inkCanvas.TriggerSavingSticky();
                }
            }
        }

        #region method which operate on StrokeCollection Property

        /// <summary>
        /// Set to Normal by Show and ShowView.
        /// </summary>
        public CursorSelectMode SelectMode { get; private set; }

        /// <summary>
        /// The same collection object passed to Show. Moves, resizes and rotations transform these
        /// strokes in place.
        /// </summary>
        public StrokeCollection StrokeCollection { get; private set; }

        /// <summary>
        /// Clone of the strokes taken by Show before any transform, sent with the current strokes
        /// in the transform event.
        /// </summary>
        public StrokeCollection OriginalStrokeCollection { get; private set; }

        #endregion

        /// <summary>
        /// Shifts the frame by the pointer delta since the last step. It keeps the frame on the
        /// canvas and applies the actual shift to the strokes or to the view's canvas position. A
        /// visible view refuses the move when it can't move while editing, or while a focused text
        /// box under the pointer has focus. An editable view moves only when the press began in its
        /// grab band.
        /// </summary>
        private void DoMove(object sender)
        {
            if (this.SelectableViewContainer != null && this.SelectableViewContainer.IsVisable)
            {
                if (!this.SelectableViewContainer.CanMovingWhenEdit)
                {
                    return;
                }

                if (Keyboard.FocusedElement is TextBoxBase && Global.IsDownInControl(Keyboard.FocusedElement as FrameworkElement))
                {
                    return;
                }
            }
            try
            {
                if (this.SelectableViewContainer != null && this.SelectableViewContainer.CanEdit && !this.canMoveSelectableView)
                {
                    return;
                }

                if (this.isMouseDown && this.selectionBox.Visibility == Visibility.Visible && this.dragMode == DragMode.Move)
                {
                    double x = Mouse.GetPosition(this).X;
                    double y = Mouse.GetPosition(this).Y;

                    double dx = x - this.currentX;
                    double dy = y - this.currentY;

                    double newMarginLeft = this.selectionBox.Margin.Left + dx;
                    double newMarginTop = this.selectionBox.Margin.Top + dy;
                    //Set Margin
                    if (this.selectionBox.ActualWidth <= this.inkCanvas.ActualWidth)
                    {
                        if (newMarginLeft <= 0)
                        {
                            newMarginLeft = 0;
                            dx = -this.selectionBox.Margin.Left;
                        }
                        else if (newMarginLeft + this.selectionBox.ActualWidth >= this.inkCanvas.ActualWidth)
                        {
                            newMarginLeft = this.inkCanvas.ActualWidth - this.selectionBox.ActualWidth;
                            dx = (this.inkCanvas.ActualWidth - this.selectionBox.ActualWidth) - this.selectionBox.Margin.Left;
                        }
                    }
                    if (this.selectionBox.ActualHeight <= this.inkCanvas.ActualHeight)
                    {
                        if (newMarginTop <= 0)
                        {
                            newMarginTop = 0;
                            dy = -this.selectionBox.Margin.Top;
                        }
                        else if (newMarginTop + this.selectionBox.ActualHeight >= this.inkCanvas.ActualHeight)
                        {
                            newMarginTop = this.inkCanvas.ActualHeight - this.selectionBox.ActualHeight;
                            dy = (this.inkCanvas.ActualHeight - this.selectionBox.ActualHeight) - this.selectionBox.Margin.Top;
                        }
                    }
                    // When both deltas clamp to zero, the last pointer position still advances.
                    // Pushing against an edge and coming back then doesn't carry any hidden
                    // offset.
                    if (dx == 0.0 && dy == 0.0)
                    {
                        this.currentX = x;
                        this.currentY = y;
                        return;
                    }

                    this.selectionBox.Margin = new Thickness(newMarginLeft, newMarginTop, 0, 0);

                    TranslateTransform translateTransform = new TranslateTransform(dx, dy);

                    this.tolMoveX += dx;
                    this.tolMoveY += dy;

                    if (this.StrokeCollection != null)
                    {
                        this.StrokeCollection.Transform(translateTransform.Value, false);
                    }
                    if (this.SelectableViewContainer != null)
                    {
                        UIElement se = this.SelectableViewContainer as UIElement;
                        double left = InkCanvas.GetLeft(se);
                        double top = InkCanvas.GetTop(se);

                        // The view's position is updated from its current canvas position plus the
                        // clamped delta.
                        this.SelectableViewContainer.Position = new Point(left + dx, top + dy);
                        InkCanvas.SetLeft(se, SelectableViewContainer.Position.X);
                        InkCanvas.SetTop(se, SelectableViewContainer.Position.Y);
                    }

                    this.currentX = x;
                    this.currentY = y;
                }
            }
            catch (Exception ex)
            {
                Global.LogError("selectionBox_MoveThumbDragDelta error: " + ex);
            }

            this.InvalidateVisual();
        }

        /// <summary>
        /// Reports whether the pointer is in the band around the selected view. This is the same
        /// shape as the move band, but without the corner exclusions. A reading of exactly (0,0)
        /// counts as not in the band. The caller must check that a view is selected first.
        /// </summary>
        private bool CanShowNewStickyButton()
        {
            var mousePosition = Mouse.GetPosition(SelectableViewContainer as UIElement);
            if(mousePosition.X == 0 && mousePosition.Y == 0)
            {
                return false;
            }
            const double extendArea = 30.0;
            Rect viewRect = new Rect(-extendArea, -extendArea, this.SelectableViewContainer.ViewSize.Width + extendArea * 2.0, this.SelectableViewContainer.ViewSize.Height + extendArea * 2.0);
            Rect selectionRect = new Rect(this.selectionBox.TotalMarginLeft, this.selectionBox.TotalMarginTop, Math.Max(this.selectionBox.ActualWidth - selectionBox.TotalMarginHorizontal, 0), Math.Max(this.selectionBox.ActualHeight - selectionBox.TotalMarginVertical, 0));
            return viewRect.Contains(mousePosition) && !selectionRect.Contains(mousePosition);
        }

        /// <summary>
        /// Shows the add button only for a selected sticky while the pointer is in its band. It
        /// tries, in order, the right, left, bottom and top of the frame, centred on that side, and
        /// hides the button when none fits. Example: a frame with left 100 and width 200, a 40-wide
        /// button and a 400-wide canvas go on the right at x 300.
        /// </summary>
        private void RefreshNewStickyButtonPosition()
        {
            if (this.SelectableViewContainer != null && this.SelectableViewContainer.TypeOfView == ViewType.StickyNoteView && CanShowNewStickyButton())
            {
                this.ShowOrHideAddNewStickyButton(true);

                if (this.selectionBox.Margin.Left + this.selectionBox.ActualWidth + this.btnAddNewSticky.ActualWidth < this.inkCanvas.ActualWidth)//rightside
                {
                    this.btnAddNewSticky.Margin =
                        new Thickness(this.selectionBox.Margin.Left + this.selectionBox.ActualWidth,
                        this.selectionBox.Margin.Top + this.selectionBox.ActualHeight / 2.0 - this.btnAddNewSticky.ActualHeight / 2.0,
                        0, 0);
                }
                else if (this.selectionBox.Margin.Left - this.btnAddNewSticky.ActualWidth >= 0)//leftSide
                {
                    this.btnAddNewSticky.Margin =
                        new Thickness(this.selectionBox.Margin.Left - this.btnAddNewSticky.ActualWidth,
                        this.selectionBox.Margin.Top + this.selectionBox.ActualHeight / 2.0 - this.btnAddNewSticky.ActualHeight / 2.0,
                        0, 0);
                }
                else if (this.selectionBox.Margin.Top + this.selectionBox.ActualHeight + this.btnAddNewSticky.ActualHeight < this.inkCanvas.ActualHeight)//bottom
                {
                    this.btnAddNewSticky.Margin =
                        new Thickness(this.selectionBox.Margin.Left + this.selectionBox.ActualWidth / 2.0 - this.btnAddNewSticky.ActualWidth / 2.0,
                        this.selectionBox.Margin.Top + this.selectionBox.ActualHeight,
                        0, 0);
                }
                else if (this.selectionBox.Margin.Top - this.btnAddNewSticky.ActualHeight >= 0)//top
                {
                    this.btnAddNewSticky.Margin =
                        new Thickness(this.selectionBox.Margin.Left + this.selectionBox.ActualWidth / 2.0 - this.btnAddNewSticky.ActualWidth / 2.0,
                        this.selectionBox.Margin.Top - this.btnAddNewSticky.ActualHeight,
                        0, 0);
                }
                else
                {
                    this.ShowOrHideAddNewStickyButton(false);
                }
            }
            else
            {
                this.ShowOrHideAddNewStickyButton(false);
            }
        }

        private void ShowOrHideAddNewStickyButton(bool isShow = true)
        {
            this.btnAddNewSticky.Visibility = isShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Prepares a corner resize. The scaling anchor is the content corner opposite the dragged
        /// handle. For example, SE anchors at the frame margin plus the top-left padding. It then
        /// stores the starting size and resets the Shift total. It is only called after
        /// CheckInResizingArea has set one of the four handles.
        /// </summary>
        private void InitBeforeResizing()
        {
            try
            {
                double centerX = 0;
                double centerY = 0;
                switch (this.selectionBox.ReSizeType)
                {
                    case EnumResizeType.SouthEast:
                        this.dragMode = DragMode.Resize;
                        centerX = this.selectionBox.Margin.Left + this.selectionBox.TotalMarginLeft;
                        centerY = this.selectionBox.Margin.Top + this.selectionBox.TotalMarginTop;
                        break;
                    case EnumResizeType.SouthWest:
                        this.dragMode = DragMode.Resize;
                        centerX = this.selectionBox.Margin.Left + this.selectionBox.Width - this.selectionBox.TotalMarginRight;
                        centerY = this.selectionBox.Margin.Top + this.selectionBox.TotalMarginBottom;
                        break;
                    case EnumResizeType.NorthWest:
                        this.dragMode = DragMode.Resize;
                        centerX = this.selectionBox.Margin.Left + this.selectionBox.Width - this.selectionBox.TotalMarginRight;
                        centerY = this.selectionBox.Margin.Top + this.selectionBox.Height - this.selectionBox.TotalMarginBottom;
                        break;
                    case EnumResizeType.NorthEast:
                        this.dragMode = DragMode.Resize;
                        centerX = this.selectionBox.Margin.Left + this.selectionBox.TotalMarginLeft;
                        centerY = this.selectionBox.Margin.Top + this.selectionBox.Height - this.selectionBox.TotalMarginBottom;
                        break;
                }

                this.previousBoxSize = new Size(this.selectionBox.Width, this.selectionBox.Height);
                this.scaleTransform = new ScaleTransform(1.0, 1.0, centerX, centerY);
                this.isResizing = true;
                this.totalResizeScale = 1.0;
            }
            catch (Exception ex)
            {
                Global.LogError("selectionBox_ResizeThumbDragStarted error: " + ex);
            }
        }

        /// <summary>
        /// Fires once per selection; the flag is set before the handlers run. Hide calls it before
        /// StrokeCollection is cleared, so handlers receive the strokes as they stand after all
        /// edits.
        /// </summary>
        private void RaiseStrokesTransformEvent()
        {
            if (!this.hasTriggerTransformEvent)
            {
                if (this.StrokesTransformEvent != null)
                {
                    this.hasTriggerTransformEvent = true;

                    StrokesHasTransformEventArgs args = new StrokesHasTransformEventArgs(this.StrokeCollection,
                        this.OriginalStrokeCollection);

                    this.StrokesTransformEvent(args);
                }
            }
        }

        /// <summary>
        /// Selects a stroke collection and fits the frame around it. A selected view is hidden
        /// first, which saves it. A non-empty selection unchecks the sticky button. An empty
        /// collection leaves the adorner collapsed but still publishes the selection events.
        /// </summary>
        internal void Show(StrokeCollection strokeCollection)
        {
            try
            {
                if (strokeCollection != null && strokeCollection.Count != 0)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.UnCheckStickyButton, null));
                }

                if (this.SelectableViewContainer != null)
                {
                    this.Hide();
                }

                this.hasTriggerTransformEvent = false;
                this.SelectMode = CursorSelectMode.Normal;
                this.boxContainer.IsHitTestVisible = true;
                this.selectionBox.MoveThumbVisibility = Visibility.Visible;
                this.selectionBox.CornerThumbVisibility = Visibility.Visible;
                // A null collection throws here and is only logged, after any previous view was
                // already hidden.
                this.Visibility = strokeCollection.Count == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

                this.StrokeCollection = strokeCollection;
                // Snapshot of the strokes before editing, later sent with the transform event.
                this.OriginalStrokeCollection = strokeCollection.Clone();

                if (this.StrokeCollection.Count != 0)
                {
                    Rect rect = this.StrokeCollection.GetBounds();
                    // Frame = stroke bounds padded by TotalMargins. Example: bounds at (50,40)
                    // sized 100x60 with margins of 10 on every side give a frame margin of (40,30)
                    // and a size of 120x80.
                    Rect expandRect = new Rect(rect.Left - selectionBox.TotalMarginLeft, rect.Top - selectionBox.TotalMarginTop,
                        rect.Width + selectionBox.TotalMarginHorizontal, rect.Height + selectionBox.TotalMarginVertical);

                    this.rotateThumb.RenderTransform = null;
                    this.selectionBox.RenderTransform = null;

                    this.selectionBox.Width = expandRect.Width;
                    this.selectionBox.Height = expandRect.Height;
                    this.selectionBox.Margin = new Thickness(expandRect.Left, expandRect.Top, 0, 0);
                    this.selectionBox.Visibility = System.Windows.Visibility.Visible;

                    // Focus returns to the canvas only when there are strokes to show.
                    this.inkCanvas.SetFocusToCanvas();
                }

                Global.Publish(new GlobalEventArgs(EnumCommandType.ShowAnnotationPanel, null));
                Global.Publish(new GlobalEventArgs(EnumCommandType.StrokesSelected, this.StrokeCollection));

                this.InvalidateVisual();

                if (this.inkCanvas != null)
                {
                    this.inkCanvas.OnStrokeSelectionChanged(null, true);
                }
            }
            catch (Exception ex)
            {
                Global.LogError("Show error: " + ex);
            }
        }

        /// <summary>
        /// Selects a view and fits the frame around it. A null view just collapses the adorner.
        /// Views are ignored outside cursor-select mode, and reselecting the current view does
        /// nothing unless forceShow is set.
        /// </summary>
        internal void ShowView(IView view, bool forceShow = false)
        {
            try
            {
                if (view == null)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }
                if (this.inkCanvas != null)
                {
                    if (this.inkCanvas.InkPadEditingMode != InkPadEditingMode.CursorSelect)
                    {
                        return;
                    }
                }
                if (view != null)
                {
                    if (this.SelectableViewContainer != null)
                    {
                        if (view.ViewID == this.SelectableViewContainer.ViewID && !forceShow)
                        {
                            return;
                        }
                    }
                }

                double x = view.Position.X;
                double y = view.Position.Y;

                this.SelectableViewContainer = view;

                this.hasTriggerTransformEvent = false;
                this.SelectMode = CursorSelectMode.Normal;
                // Selecting a view drops any stroke selection; transforms then go only to the
                // view.
                this.StrokeCollection = null;
                this.Visibility = System.Windows.Visibility.Visible;

                if (this.SelectableViewContainer != null)
                {
                    Point viewTopLeftPoint = this.SelectableViewContainer.Position;

                    // The view is moved down or right if needed so the frame's padding stays on
                    // the canvas. The new position is written back only when it changed.
                    if (viewTopLeftPoint.X < this.selectionBox.TotalMarginLeft)
                    {
                        viewTopLeftPoint.X = this.selectionBox.TotalMarginLeft;
                    }
                    if (viewTopLeftPoint.Y < this.selectionBox.TotalMarginTop)
                    {
                        viewTopLeftPoint.Y = this.selectionBox.TotalMarginTop;
                    }
                    if (this.SelectableViewContainer.Position != viewTopLeftPoint)
                    {
                        this.SelectableViewContainer.Position = viewTopLeftPoint;
                    }

                    Size viewSize = this.SelectableViewContainer.ViewSize;
                    // The view size is capped so the view plus padding fits the canvas, and
                    // written back only when it changed.
                    if (viewSize.Width > this.inkCanvas.ActualWidth - this.selectionBox.TotalMarginHorizontal)
                    {
                        viewSize.Width = this.inkCanvas.ActualWidth - this.selectionBox.TotalMarginHorizontal;
                    }
                    if (viewSize.Height > this.inkCanvas.ActualHeight - this.selectionBox.TotalMarginVertical)
                    {
                        viewSize.Height = this.inkCanvas.ActualHeight - this.selectionBox.TotalMarginVertical;
                    }

                    if (this.SelectableViewContainer.ViewSize != viewSize)
                    {
                        this.SelectableViewContainer.ViewSize = viewSize;
                    }

                    Rect viewRect = new Rect(viewTopLeftPoint, viewSize);

                    Rect expandRect = new Rect(viewRect.Left - selectionBox.TotalMarginLeft, viewRect.Top - selectionBox.TotalMarginTop,
                        viewRect.Width + selectionBox.TotalMarginHorizontal, viewRect.Height + selectionBox.TotalMarginVertical);

                    this.rotateThumb.RenderTransform = null;
                    this.selectionBox.RenderTransform = null;

                    this.selectionBox.Width = expandRect.Width;
                    this.selectionBox.Height = expandRect.Height;
                    this.selectionBox.Margin = new Thickness(expandRect.Left, expandRect.Top, 0, 0);

                    // The move thumb shows only for views that can't edit, and corner handles hide
                    // in edit mode. A locked view keeps the selection but hides the frame. For
                    // editable views the container stops taking hit tests, so presses reach the
                    // view.
                    this.selectionBox.MoveThumbVisibility = view.CanEdit ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    this.selectionBox.CornerThumbVisibility = this.InEditMode ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    this.selectionBox.Visibility = view.IsLocked ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    this.boxContainer.IsHitTestVisible = !view.CanEdit;
                    if (this.EditableViewContainer != null)
                    {
                        this.EditableViewContainer.EnableEditMode();
                    }

                    Global.Publish(new GlobalEventArgs(EnumCommandType.SelectedViewChanged, view.ViewID));
                    Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshDeleteState));
                }

                this.InvalidateVisual();
            }
            catch (Exception ex)
            {
                Global.LogError("ShowView error: " + ex);
            }
        }

        /// <summary>
        /// Switches every editable child view on the canvas into edit mode, not only the selected
        /// one, and hides the corner handles.
        /// </summary>
        internal void EnterEditMode()
        {
            InEditMode = true;
            this.selectionBox.CornerThumbVisibility = System.Windows.Visibility.Collapsed;

            int count = this.inkCanvas.Children.Count;
            for (int index = count - 1; index >= 0; index--)
            {
                IEditableView view = this.inkCanvas.Children[index] as IEditableView;

                if (view != null)
                {
                    view.EnableEditMode();
                }
            }
            Global.Publish(new GlobalEventArgs(EnumCommandType.EnterWidgetsEditMode));
        }

        /// <summary>
        /// Turns edit mode off on every editable child. With excludeCurrentEditView set, the
        /// selected view keeps its edit mode.
        /// </summary>
        internal void ExitEditMode(bool excludeCurrentEditView = false)
        {
            InEditMode = false;
            this.selectionBox.CornerThumbVisibility = System.Windows.Visibility.Visible;

            int count = this.inkCanvas.Children.Count;
            for (int index = count - 1; index >= 0; index--)
            {
                IEditableView view = this.inkCanvas.Children[index] as IEditableView;

                if (view != null)
                {
                    if (excludeCurrentEditView && this.EditableViewContainer != null && this.EditableViewContainer.ViewID == view.ViewID)
                    {
                        continue;
                    }
                    view.DisableEditMode();
                }
            }
            Global.Publish(new GlobalEventArgs(EnumCommandType.ExitWidgetsEditMode));
        }

        /// <summary>
        /// Refits the frame to a selected lower-third view's current position and size. Other
        /// selections are left alone, and the rotate thumb's transform isn't touched.
        /// </summary>
        internal void RefreshSelectionBox()
        {
            if (this.Visibility == Visibility.Visible)
            {
                if (this.SelectableViewContainer != null && this.SelectableViewContainer is LowerThirdView)
                {
                    Rect viewRect = new Rect(this.SelectableViewContainer.Position, this.SelectableViewContainer.ViewSize);
                    Rect expandRect = new Rect(viewRect.Left - selectionBox.TotalMarginLeft, viewRect.Top - selectionBox.TotalMarginTop,
                        viewRect.Width + selectionBox.TotalMarginHorizontal, viewRect.Height + selectionBox.TotalMarginVertical);

                    this.selectionBox.RenderTransform = null;

                    this.selectionBox.Width = expandRect.Width;
                    this.selectionBox.Height = expandRect.Height;
                    this.selectionBox.Margin = new Thickness(expandRect.Left, expandRect.Top, 0, 0);
                }
            }
        }


        /// <summary>
        /// Clears the selection, but only while the adorner is visible. The transform event is
        /// raised before the strokes are cleared. The view is saved and leaves edit mode before its
        /// reference is dropped. Hit testing is then restored on every child.
        /// </summary>
        internal void Hide(bool selectedViewChanged = true)
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = System.Windows.Visibility.Collapsed;

                this.RaiseStrokesTransformEvent();

                this.StrokeCollection = null;

                if (this.SelectableViewContainer != null)
                {
                    this.SaveSelectableViewContainer();

                    this.inkCanvas.SetFocusToCanvas();
                    if (this.EditableViewContainer != null)
                    {
                        this.ExitEditMode(false);
                    }
                    this.SelectableViewContainer = null;
                    Global.isStickySelected = false;

                    // Passing false skips the SelectedViewChanged notice for callers that publish
                    // their own.
                    if (selectedViewChanged)
                    {
                        Global.Publish(new GlobalEventArgs(EnumCommandType.SelectedViewChanged));
                    }
                }

                for (int i = 0; i < this.inkCanvas.Children.Count; i++)
                {
                    this.inkCanvas.Children[i].IsHitTestVisible = true;
                }

                Global.Publish(new GlobalEventArgs(EnumCommandType.StrokesSelected, null));
                this.inkCanvas.SetCustomCursor(false);

                this.InvalidateVisual();

                if (this.inkCanvas != null)
                {
                    this.inkCanvas.OnStrokeSelectionChanged(null, false);
                }
            }
        }

        /// <summary>
        /// Recolours one selected stroke that isn't an ellipse or rectangle by changing its
        /// DrawingAttributes in place. Multiple or no strokes are ignored, and an unparsable colour
        /// string throws to the caller.
        /// </summary>
        internal void ChangeStrokeColor(string colorString)
        {
            if (this.StrokeCollection != null && this.StrokeCollection.Count == 1)
            {
                Stroke stroke = this.StrokeCollection[0];

                if (stroke is EllipseStroke || stroke is RectangleStroke)
                {
                    return;
                }
                DrawingAttributes attribute = stroke.DrawingAttributes;
                attribute.Color = (Color)ColorConverter.ConvertFromString(colorString);
            }
        }

        /// <summary>
        /// The reverse of ChangeStrokeColor: it recolours the outline only when the single selected
        /// stroke is an ellipse or rectangle.
        /// </summary>
        internal void ChangeShapeStrokeColor(string colorString)
        {
            if (this.StrokeCollection != null && this.StrokeCollection.Count == 1)
            {
                Stroke stroke = this.StrokeCollection[0];

                if (!(stroke is EllipseStroke || stroke is RectangleStroke))
                {
                    return;
                }
                DrawingAttributes attribute = stroke.DrawingAttributes;
                attribute.Color = (Color)ColorConverter.ConvertFromString(colorString);
            }
        }

        /// <summary>
        /// Sets the fill of a single selected ellipse or rectangle. The colour string is also
        /// stored in the stroke's drawing attributes under Global.FillColorId.
        /// </summary>
        internal void ChangeShapeFillColor(string colorString)
        {
            if (this.StrokeCollection != null && this.StrokeCollection.Count == 1)
            {
                ShapeStroke shapeStroke = this.StrokeCollection[0] as ShapeStroke;

                if (shapeStroke != null)
                {
                    if (shapeStroke is EllipseStroke || shapeStroke is RectangleStroke)
                    {
                        shapeStroke.FillColor = (Color)ColorConverter.ConvertFromString(colorString);
                        DrawingAttributes attribute = shapeStroke.DrawingAttributes;
                        attribute.AddPropertyData(Global.FillColorId, colorString);
                        shapeStroke.DrawingAttributes = attribute;
                    }
                }
            }
        }
    }
}
