using Launcher.Studio.Annotation.Adorners;
using Launcher.Studio.Annotation.ShapeStrokes;
using Launcher.Studio.Annotation.StrokeDrawTools;
using Launcher.Studio.Annotation.Utility;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.Annotation;
using Launcher.Studio.Views;
using Launcher.Studio.Views.HomePage;
using Launcher.Studio.Views.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Threading;
using StudioResources.UserControls;

namespace Launcher.Studio.Annotation
{
    /// <summary>
    /// Wrapper around System.Windows.Controls.InkCanvas
    /// Which has bindable properties
    /// Since System.Windows.Controls.InkCanvas doesn't have bindable properties out of the box
    /// </summary>
    public class InkPadCanvas : InkCanvas
    {
        /// <summary>
        /// One-shot hover timer with a 500 ms interval. OnPreviewMouseMove restarts it on each move
        /// while the shape tool is chosen and no button is held, so it fires once the pointer has
        /// rested for half a second. mouseHoverTimer_Tick stops it first and then checks for a
        /// shape under mouseHoverPoint.
        /// </summary>
        public DispatcherTimer mouseHoverTimer;
        /// <summary>
        /// Last pointer position recorded by OnPreviewMouseMove while the shape tool is chosen. The
        /// hover tick hit-tests this point as it stands; unlike GetHitTestStrokesByPoint, it
        /// applies no cursor offset.
        /// </summary>
        public Point mouseHoverPoint;

        /// <summary>
        /// Builds a copy of a sticky that sits one StickyOffset step diagonally from the source.
        /// The default position is first moved onto the source and advanced once, which gives the
        /// copy's spot. It is then advanced again so the next new sticky does not land on the copy.
        /// For example, a source at (100,100) on a large canvas yields a copy at (140,140) and
        /// leaves the default at (180,180). On any exception the error is logged and null is
        /// returned, but StickyDefaultPosition may already have moved.
        /// </summary>
        public Launcher.Studio.Models.StickyEntityModel DuplicatedSticky(Launcher.Studio.Models.StickyEntityModel entityModel)
        {
            try
            {
                this.StickyDefaultPosition = entityModel.Position;
                // Each RefreshDefaultPosition call also publishes RefreshStickyDefaultPosition, so
                // a successful duplication publishes twice.
                RefreshDefaultPosition(entityModel.IsTextView);
                Launcher.Studio.Models.StickyEntityModel newEntityModel = entityModel.DeepCopy();
                // The related project is set again on the copy, because DeepCopy is not relied on
                // to carry that link across.
                newEntityModel.SetRelatedProject(entityModel.RelatedProject);
                newEntityModel.Position = this.StickyDefaultPosition;
                RefreshDefaultPosition(entityModel.IsTextView);
                return newEntityModel;
            }
            catch (Exception ex)
            {
                Launcher.Studio.Common.Global.LogError("DuplicatedSticky error: " + ex);
            }
            return null;
        }

        /// <summary>
        /// Holds the settings of the last tool chosen in SetDrawTool: a DrawingAttributes for pen
        /// and highlight, or an object[] of {ShapeMode, stroke Color, fill Color} for the shape
        /// tools. OnPreviewMouseLeftButtonDown and OnTouchDown cast it to object[] and index it
        /// whenever currentToolMode is Shape, so any code that sets Shape as the tool mode must
        /// also store a matching array here.
        /// </summary>
        private object currentToolParameter;
        /// <summary>
        /// currentToolMode = InkPadEditingMode.Ink is an annotation mode
        /// currentToolMode = InkPadEditingMode.Shape is an annotation mode
        /// </summary>
        public InkPadEditingMode currentToolMode = InkPadEditingMode.CursorSelect;



        #region Properties

        /// <summary>
        /// Callers set this flag, and the share and video flags below, while dragging those views.
        /// While any of them is true, OnPreviewMouseMove returns before hover, ink, shape or
        /// marquee tracking.
        /// </summary>
        public bool IsPersonaDragging = false;

        public bool IsShareScreenDragging = false;

        public bool IsVideoScreenDragging = false;

        /// <summary>
        /// Where the next auto-placed sticky goes. AddNewSticky and DuplicatedSticky read it and
        /// advance it through RefreshDefaultPosition. InitStickyDefaultPosition seeds it without
        /// publishing.
        /// </summary>
        public Point StickyDefaultPosition { get; private set; }

        /// <summary>
        /// Read only by GetCursorPoint, where it scales the offset applied to the pointer before
        /// stroke hit tests; a value of 0 removes that offset.
        /// </summary>
        public double ZoomRatio { get; set; }


        /// <summary>
        /// Holds the RenderTransform matrix captured just before the magnifier applies a zoom, and
        /// again when a drag starts.
        /// </summary>
        private Matrix _PreviewMatrix = Matrix.Identity;
        /// <summary>
        /// The canvas bounds inset by 3 on every side; for example, an 800x600 canvas gives
        /// (3,3,794,594). ResetViewRect caps view sizes with this rectangle. The Rect constructor
        /// throws on a negative size, so reading this before layout has made the canvas at least
        /// 6x6 fails.
        /// </summary>
        public Rect MaxElementRect
        {
            get
            {
                return new Rect(3, 3, ActualWidth - 3 - 3, ActualHeight - 3 - 3);

            }
        }

        /// <summary>
        /// Set on a left press, both in the preview handler (unless the adorner is showing) and in
        /// MouseForTouchDown. Each preview move recomputes it from the left or right button state,
        /// and lost capture clears it. While it is true, the hover timer stays stopped and
        /// OnStrokesChanged reports erased strokes.
        /// </summary>
        private bool _isMouseLeftButtonDown = false;
        /// <summary>
        /// The following property is for inking
        /// </summary>
        private Point _mouseLeftButtonPressedStartPoint = new Point();

        /// <summary>
        /// The temporary stroke the shape tool exposes during a drag. It is refreshed on each shape
        /// move and cleared on touch up and at the start of each shape press.
        /// </summary>
        private ShapeStrokes.ShapeStroke shapeStroke = null;
        /// <summary>
        /// Exposed so other code can install a persona tool. When both this tool and its
        /// PersonaShapeStroke exist, each ImageNewSource change pushes the image into that stroke,
        /// and RemovePersona clears and removes it.
        /// </summary>
        public Launcher.Studio.Annotation.StrokeDrawTools.DrawTool _personaDrawTool = null;

        /// <summary>
        /// Replaced by a new instance on every ChangeToShapeMode call via CreateShapeTool. It stays
        /// null until the first shape tool is chosen, and the Shape branches check for null before
        /// using it.
        /// </summary>
        private Launcher.Studio.Annotation.StrokeDrawTools.DrawTool _shapeTool;
        public DrawTool CurrentTool
        {
            get { return _shapeTool; }
        }

        /// <summary>
        /// Dashed rectangle tool for magnifier mode. It is created once, on the first
        /// ChangeToMagnifierMode call, and then reused.
        /// </summary>
        private Launcher.Studio.Annotation.StrokeDrawTools.DrawTool _rectangleTool;

        /// <summary>
        /// Marquee tool shared by CursorSelect, Sticky and LowerThird modes. OnShapeStrokeCreated
        /// reads its StartPoint and EndPoint to find out what rectangle the user dragged, so those
        /// points must still describe the finished drag when the tool raises ShapeStrokeCreated.
        /// </summary>
        private Launcher.Studio.Annotation.StrokeDrawTools.DrawTool _cursorSelectTool;



        /// <summary>
        /// Diagonal step, in DIPs along both X and Y, by which RefreshDefaultPosition moves the
        /// next sticky's default spot.
        /// </summary>
        public const double StickyOffset = 40;//Sticky start distance


        /// <summary>
        /// Style received with the last EnterLowerThirdMode command that carried one. A lower third
        /// drawn later copies its Type. A later command without a style leaves the previous one in
        /// place.
        /// </summary>
        private Launcher.Studio.Models.Project.LowerThridStyleMode newLowerThirdStyle;
        /// <summary>
        /// Temporary sticky preview shown while a sticky is being dragged out. InitDragStickyView
        /// adds it, UpdateSelectableViewContainer resizes it, and OnShapeStrokeCreated removes it
        /// when the drag ends.
        /// </summary>
        private Launcher.Studio.Views.Interface.IView dragSelectableViewContainer;
        private LowerThirdView _lowerThird;
        /// <summary>
        /// Setting this removes any previous lower third from Children, adds and wires the new one,
        /// and publishes ExitLowerThirdMode. It then raises LowerThirdAddingOrRemoving in every
        /// case, including when null is assigned, and refreshes the thumbnail after 300 ms.
        /// Assigning null therefore removes the current view and still notifies listeners.
        /// </summary>
        public LowerThirdView LowerThird
        {
            get
            {
                return _lowerThird;
            }
            set
            {
                if (_lowerThird != null && Children.Contains(_lowerThird))
                {
                    Children.Remove(_lowerThird);
                }
                _lowerThird = value;
                if (_lowerThird != null)
                {
                    Children.Add(_lowerThird);
                    _lowerThird.canvas = this;
                    // The published exit command comes back to OnGlobalSubscribe, which returns to
                    // cursor select only when the canvas is loaded and still in LowerThird mode.
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ExitLowerThirdMode));//after adding lowerthird exit it
                }
                if (LowerThirdAddingOrRemoving != null)
                {
                    LowerThirdAddingOrRemoving();
                }
                refreshThumb(300);
            }
        }

        /// <summary>
        /// Raises AddNewLowerThirdEvent again with the current lower third, which may be null, so
        /// subscribers can register it once more; the canvas itself is not changed.
        /// </summary>
        public void RefreshLayerForLowerThird()
        {
            if (AddNewLowerThirdEvent != null) AddNewLowerThirdEvent(null, _lowerThird);
        }


        /// <summary>
        /// Grid that hosts the lazily created CursorAdorner. InitSelectionLayer must set it before
        /// CursorAdorner is first read; otherwise the adorner getter fails when it adds itself to
        /// this grid.
        /// </summary>
        public Grid SelectionLayerRoot { get; private set; }

        /// <summary>
        /// ShareList
        /// </summary>
        public List<ShareView> ShareList
        {
            get
            {
                if (_sharelist == null)
                {
                    _sharelist = new List<ShareView>();
                }
                return _sharelist;
            }
            set
            {
                _sharelist = value;
            }
        }
        List<ShareView> _sharelist;

        private List<StickyEntityModel> _stickyEntityList=null;
        /// <summary>
        /// Models of the stickies on this canvas. AddNewSticky appends new ones.
        /// TrashSelectableView removes a model whose EntityID equals the trashed view's ViewID, so
        /// that removal relies on a sticky view's ViewID matching its model's EntityID.
        /// </summary>
        public List<StickyEntityModel> StickyEntityList
        {
            get
            {
                if (_stickyEntityList == null)
                {
                    _stickyEntityList = new List<StickyEntityModel>();
                }
                return _stickyEntityList;
            }
            set
            {
                _stickyEntityList = value;
            }
        }



        /// <summary>
        /// Scans Children in layer order and returns the first LowerThirdView it meets, which is
        /// the lowest one. Returns null when there is none, or after logging an exception. The scan
        /// does not read the LowerThird field, so it also finds views added by other means.
        /// </summary>
        public LowerThirdView GetLowerThirdView()
        {
            try
            {
                foreach (object o in Children)
                {
                    if (o is LowerThirdView)
                    {
                        return o as LowerThirdView;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("GetLowerThirdView error: " + ex);
            }

            return null;
        }

        public bool HasLowerThirdView()
        {
            return GetLowerThirdView() != null;
        }

        /// <summary>
        /// True only when a lower third exists in Children and is unlocked; false both when none
        /// exists and when the first one found is locked.
        /// </summary>
        public bool HasNoLockedLowerThirdView()
        {
            LowerThirdView lowerThirdView = GetLowerThirdView();
            if (lowerThirdView != null && lowerThirdView.IsLocked == false)
            {
                return true;
            }
            return false;
        }

        #region Stroke operation

        /// <summary>
        /// Moves a point up and left by 8 × ZoomRatio ÷ the DPI scale of each axis. For example,
        /// with ZoomRatio 1 and a 150% DPI scale, 8 ÷ 1.5 ≈ 5.33 is subtracted from both X and Y;
        /// with ZoomRatio 0 the point is unchanged.
        /// </summary>
        private Point GetCursorPoint(Point p)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            double ratio = 8;
            Point pp = new Point(p.X - ratio * ZoomRatio / dpi.DpiScaleX, p.Y - ratio * ZoomRatio / dpi.DpiScaleY);

            return pp;
        }
        /// <summary>
        /// Collects every stroke under the current mouse position, read now rather than taken from
        /// an event, after the GetCursorPoint offset. Each shape type is cast so its own
        /// HitTest(Point) runs. CursorStroke instances are skipped, and anything else uses the ink
        /// Stroke.HitTest(Point). Overlapping strokes are all returned, in collection order.
        /// </summary>
        public StrokeCollection GetHitTestStrokesByPoint()
        {
            StrokeCollection ss = new StrokeCollection();
            Point p = Mouse.GetPosition(this);
            p = GetCursorPoint(p);
            foreach (var x in Strokes)
            {
                if (x is RectangleStroke)
                {
                    RectangleStroke xx = x as RectangleStroke;
                    if (xx.HitTest(p))
                    {
                        ss.Add(x);
                    }
                }
                else if (x is EllipseStroke)
                {
                    EllipseStroke xx = x as EllipseStroke;
                    if (xx.HitTest(p))
                    {
                        ss.Add(x);
                    }
                }
                else if (x is LineStroke)
                {
                    LineStroke xx = x as LineStroke;
                    if (xx.HitTest(p))
                    {
                        ss.Add(x);
                    }
                }
                else if (x is CursorStroke)
                {
                    continue;
                }
                else
                {
                    if (x.HitTest(p))
                    {
                        ss.Add(x);
                    }
                }

            }
            return ss;
        }

        /// <summary>
        /// True only in CursorSelect mode when no stroke lies under the pointer, so a stroke drawn
        /// over a view is picked before the view. Any other mode, or an exception (which is
        /// logged), gives false.
        /// </summary>
        public bool CanSelectViewElement()
        {
            try
            {
                if (InkPadEditingMode == InkPadEditingMode.CursorSelect)
                {
                    return GetHitTestStrokesByPoint().Count == 0;

                }
            }
            catch (Exception ex)
            {
                Global.LogError("ClickOnAnnotationStrokes error: " + ex);
            }
            return false;

        }

        public void InitStickyDefaultPosition(Point position)
        {
            StickyDefaultPosition = position;

        }
        /// <summary>
        /// Moves the default sticky spot by StickyOffset on each axis and sends any axis that would
        /// push a default-sized sticky or text view past the canvas edge back to 0. For example, on
        /// an 800x600 canvas with a 200x150 size, (100,420) becomes (140,460); 460+150 ≥ 600, so
        /// the result is (140,0). The new spot is then published.
        /// </summary>
        private void RefreshDefaultPosition(bool isTextView = false)
        {
            Point p = new Point(StickyDefaultPosition.X + StickyOffset, StickyDefaultPosition.Y + StickyOffset);
            var size = isTextView ?  Launcher.Studio.Common.Global.TextViewDefaultSize : Launcher.Studio.Common.Global.StickyDefaultSize;
            if (p.X + size.Width >= this.ActualWidth)
            {
                p.X = 0;
            }
            if (p.Y + size.Height >= this.ActualHeight)
            {
                p.Y = 0;
            }
            this.StickyDefaultPosition = p;
            Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshStickyDefaultPosition, this.StickyDefaultPosition));
        }

        /// <summary>
        /// Returns one more than the highest StickyNo among StickyView children whose type is
        /// sticky or text, or 1 when there are none; numbers 1, 4 and 2 give 5. Gaps left by
        /// deleted stickies are not filled, and a view whose number is 0 does not affect the
        /// result.
        /// </summary>
        private int GetNewStickyNo()
        {
            int no = 0;
            try
            {
                foreach (var item in Children)
                {
                    if (item is IView)
                    {
                        IView v = item as IView;
                        if (v.TypeOfView == ViewType.StickyNoteView || v.TypeOfView == ViewType.TextView)
                        {
                            StickyView stick = item as StickyView;
                            if (stick != null)
                            {
                                no = Math.Max(stick.StickyNo, no);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("GetNewStickyNo error: " + ex);
            }

            return no + 1;
        }

        /// <summary>
        /// Creates and hosts a StickyView for a model. A new entity placed by default takes
        /// StickyDefaultPosition, which then advances; an auto-positioned one keeps its own
        /// position. In both cases, an axis that would overflow the canvas is reset to 0. The
        /// entity then gets a number and joins StickyEntityList. A loaded entity (isNew false)
        /// keeps its stored data and gets a number only if it has none.
        /// </summary>
        public StickyView AddNewSticky(StickyEntityModel entity, bool isNew = true, bool autoPosition = false,bool isNeedRefresh = true)
        {
            if (isNew)
            {
                if (!autoPosition)
                {
                    entity.Position = StickyDefaultPosition;
                    RefreshDefaultPosition(entity.IsTextView);
                }
                // The overflow check uses the entity's own size; for example, x = 700 with width
                // 200 on an 800-wide canvas resets x to 0. An auto-positioned sticky gets the same
                // check.
                if (entity.Position.X + entity.Width >= this.ActualWidth)
                {
                    entity.Position = new Point(0, entity.Position.Y);
                }
                if (entity.Position.Y + entity.Height >= this.ActualHeight)
                {
                    entity.Position = new Point(entity.Position.X, 0);
                }
                entity.StickyNo = GetNewStickyNo();
                StickyEntityList.Add(entity);
            }
            // Entities restored from storage keep their stored number; only a number of 0 is
            // replaced with the next free one.
            if (entity.StickyNo == 0)
            {
                entity.StickyNo = GetNewStickyNo();
            }
            StickyView viewContainer = new StickyView(this, entity, isNew && !autoPosition);
            // When the sticky is selected: if the adorner has no view selected yet,
            // HideSelectionAdorner is published first, and then the adorner shows this view.
            // UnCheckStickyButton is published only on the first sticky selection, since the
            // Global.isStickySelected flag stays set until something clears it.
            viewContainer.Selected += (s, e) =>
            {
                if (CursorAdorner.SelectableViewContainer == null)
                {
                    Launcher.Studio.Common.Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner));
                }
                CursorAdorner.ShowView(viewContainer);
                if (!Global.isStickySelected)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.UnCheckStickyButton));
                    Global.isStickySelected = true;
                }
            };
            // The view joins Children before AddNewStickyEvent and the save trigger run, so
            // listeners already find it on the canvas. The save trigger runs even when
            // isNeedRefresh is false.
            Children.Add(viewContainer);
            if (isNeedRefresh)
            {
                if (AddNewStickyEvent != null) AddNewStickyEvent(null, viewContainer);
            }
            TriggerSavingSticky();
            // An auto-positioned sticky ends the sticky placing gesture, so both the effective
            // mode and the chosen tool go back to cursor select.
            if (autoPosition)
            {
                this.ChangeToCursorSelectMode();
                currentToolMode = InkPadEditingMode.CursorSelect;
            }
            if (isNew)
            {
                refreshThumb(300);
            }
            return viewContainer;
        }
        /// <summary>
        /// Stops the screen share only if the view is still a child, then removes it from Children
        /// and ShareList. Listeners get the removed item when notify is true, or an argument with
        /// both values null otherwise, so they are told something changed without learning what.
        /// The thumbnail timer restarts immediately.
        /// </summary>
        public void DeleteShareItem(ShareView item, bool notify = true)
        {
            if (Children.Contains(item))
            {
                item.StopScreeShare();
                Children.Remove(item);
            }
            if (ShareList.Contains(item))
            {
                ShareList.Remove(item);
            }
            if (ShareViewAddingOrRemoving != null)
            {
                OneElementAddingOrRemovingEventArgs args;
                if (notify)
                {
                    args = new OneElementAddingOrRemovingEventArgs(null, item);
                }
                else
                {
                    args = new OneElementAddingOrRemovingEventArgs(null, null);
                }
                ShareViewAddingOrRemoving.Invoke(this, args);
            }
            refreshThumb();
        }

        /// <summary>
        /// Keeps a view's top-left corner at 3 or more on each axis and caps its size at
        /// MaxElementRect. For example, position (-10,50) with size 900x200 on an 800x600 canvas
        /// becomes (3,50) with size 794x200. Each property is assigned only when the value changed.
        /// The right and bottom edges of a position are not clamped.
        /// </summary>
        public void ResetViewRect(IView element)
        {
            Point p = element.Position;
            if (p.X < 3)
            {
                p.X = 3;
            }
            if (p.Y < 3)
            {
                p.Y = 3;
            }
            if (element.Position != p)
            {
                element.Position = p;
            }
            Size s = element.ViewSize;
            if (s.Width > this.MaxElementRect.Width)
            {
                s.Width = this.MaxElementRect.Width;
            }
            if (s.Height > this.MaxElementRect.Height)
            {
                s.Height = this.MaxElementRect.Height;
            }
            if (element.ViewSize != s)
            {
                element.ViewSize = s;
            }
        }

        /// <summary>
        /// Positions a share view from its stored margin, then clamps it once it has loaded and its
        /// size is known. It then adds the view to Children, raises AddNewShareViewEvent (unless
        /// told to skip it), records it in ShareList, notifies as in DeleteShareItem, and refreshes
        /// the thumbnail after 1000 ms.
        /// </summary>
        public void AddShareItem(ShareView item, bool notify = true, bool ignoreAddNewEvent = false)
        {
            item.Position = new Point(item.ShareInfo.ShareMarginLoc.Left, item.ShareInfo.ShareMarginLoc.Top);
            item.Loaded += (s, e) =>
            {
                ResetViewRect(item);
            };
            Children.Add(item);
            if (!ignoreAddNewEvent)
            {
                if (AddNewShareViewEvent != null)
                {
                    AddNewShareViewEvent(null, item);
                }
            }
            ShareList.Add(item);
            if (ShareViewAddingOrRemoving != null)
            {
                OneElementAddingOrRemovingEventArgs args;
                if (notify)
                {
                    args = new OneElementAddingOrRemovingEventArgs(item, null);
                }
                else
                {
                    args = new OneElementAddingOrRemovingEventArgs(null, null);
                }
                ShareViewAddingOrRemoving.Invoke(this, args);
            }
            refreshThumb(1000);
        }

        public event ShareViewTransformEventHandler TransformEvent = null;
        /// <summary>
        /// Forwards a transform notification to TransformEvent, with the share view as the sender.
        /// </summary>
        public void RaiseShareItemTransform(ShareView item, OneElementTransformEventArgs e)
        {
            if (TransformEvent != null)
            {
                TransformEvent(item, e);
            }
        }

        /// <summary>
        /// Applies a transform only to a share view that is still a child, writing the same margin
        /// and size into both the ShareInfo model and the gridImg element so the two agree.
        /// </summary>
        public void SetShareItemProperty(ShareView item, TransformProperty prop)
        {
            if (Children.Contains(item))
            {
                item.ShareInfo.ShareMarginLoc = prop.marginLoc;
                item.ShareInfo.Width = prop.width;
                item.ShareInfo.Height = prop.height;
                item.gridImg.Width = prop.width;
                item.gridImg.Height = prop.height;
                InvalidateVisual();
                item.gridImg.Margin = item.ShareInfo.ShareMarginLoc;
            }
        }

        /// <summary>
        /// Removes every tracked share view from Children and empties ShareList. It does not stop
        /// any screen share, raise events or refresh the thumbnail, unlike DeleteShareItem.
        /// </summary>
        public void ClearShareList()
        {
            foreach (var item in ShareList)
            {
                if (Children.Contains(item))
                {
                    Children.Remove(item);
                }
            }
            ShareList.Clear();
        }

        /// <summary>
        /// Video views tracked apart from Children. The getter creates an empty list on first read,
        /// and after the setter assigns null.
        /// </summary>
        private List<VideoView> _videolist=null;
        /// <summary>
        /// VideoList
        /// </summary>
        public List<VideoView> VideoList
        {
            get
            {
                if (_videolist == null)
                {
                    _videolist = new List<VideoView>();
                }
                return _videolist;
            }
            set
            {
                _videolist = value;
            }
        }

        /// <summary>
        /// Removes a video view from Children and VideoList, notifies VideoAddingOrRemoving with
        /// the item or with both values null (according to notify), and restarts the thumbnail
        /// timer immediately.
        /// </summary>
        public void DeleteVideoItem(VideoView item, bool notify = true)
        {
            if (Children.Contains(item))
            {
                Children.Remove(item);
            }
            if (VideoList.Contains(item))
            {
                VideoList.Remove(item);
            }
            if (VideoAddingOrRemoving != null)
            {
                OneElementAddingOrRemovingEventArgs args;
                if (notify)
                {
                    args = new OneElementAddingOrRemovingEventArgs(null, item);
                }
                else
                {
                    args = new OneElementAddingOrRemovingEventArgs(null, null);
                }

                VideoAddingOrRemoving.Invoke(this, args);
            }
            refreshThumb();
        }

        /// <summary>
        /// First of two steps: positions the video from its stored margin, arranges clamping on
        /// load, and adds it to Children. The view joins VideoList and listeners hear about it only
        /// when AddVideoItemSuccess is called afterwards.
        /// </summary>
        public void AddVideoItem(VideoView item, bool notify = true, bool ignoreAddNewEvent = false)
        {
            item.Position = new Point(item.VideoInfo.MarginLoc.Left, item.VideoInfo.MarginLoc.Top);
            item.Loaded += (s, e) =>
            {
                ResetViewRect(item);
            };
            Children.Add(item);
        }
        /// <summary>
        /// Second step of adding a video: raises AddNewVideoEvent (unless told to skip it), records
        /// the view in VideoList, notifies listeners with the item or with both values null, and
        /// refreshes the thumbnail after 1000 ms.
        /// </summary>
        public void AddVideoItemSuccess(VideoView item, bool notify = true, bool ignoreAddNewEvent = false)
        {
            if (!ignoreAddNewEvent)
            {
                if (AddNewVideoEvent != null)
                {
                    AddNewVideoEvent(null, item);
                }
            }




            VideoList.Add(item);

            if (VideoAddingOrRemoving != null)
            {
                OneElementAddingOrRemovingEventArgs args;
                if (notify)
                {
                    args = new OneElementAddingOrRemovingEventArgs(item, null);
                }
                else
                {
                    args = new OneElementAddingOrRemovingEventArgs(null, null);
                }
                VideoAddingOrRemoving.Invoke(this, args);
            }
            refreshThumb(1000);
        }

        public event VideoTransformEventHandler VideoTransformEvent = null;
        /// <summary>
        /// Forwards a video transform notification to VideoTransformEvent, with the video view as
        /// the sender.
        /// </summary>
        public void RaiseVideoItemTransform(VideoView item, OneElementTransformEventArgs e)
        {
            if (VideoTransformEvent != null)
            {
                VideoTransformEvent(item, e);
            }
        }
        /// <summary>
        /// Applies a transform only to a video view that is still a child, keeping the VideoInfo
        /// margin and size equal to those of the gridVideo element.
        /// </summary>
        public void SetVideoItemProperty(VideoView item, TransformProperty prop)
        {
            if (Children.Contains(item))
            {
                item.VideoInfo.MarginLoc = prop.marginLoc;
                item.VideoInfo.VideoWidth = prop.width;
                item.VideoInfo.VideoHeight = prop.height;
                item.gridVideo.Width = prop.width;
                item.gridVideo.Height = prop.height;
                InvalidateVisual();
                item.gridVideo.Margin = item.VideoInfo.MarginLoc;
            }
        }

        /// <summary>
        /// Removes every tracked video from Children and empties VideoList without raising events
        /// or refreshing the thumbnail.
        /// </summary>
        public void ClearVideoList()
        {
            foreach (var item in VideoList)
            {
                if (Children.Contains(item))
                {
                    Children.Remove(item);
                }
            }
            VideoList.Clear();
        }
        /// <summary>
        /// Lets callers test whether the adorner exists without reading CursorAdorner, which would
        /// create it.
        /// </summary>
        public bool IsCursorAdornerInit
        {
            get { return _CursorAdorner != null; }
        }

        public void UpdateCursorAdonerSize()
        {
            if (IsCursorAdornerInit)
            {
                CursorAdorner.UpdateSize();
            }
        }
        private Launcher.Studio.Annotation.Adorners.CursorAdorner _CursorAdorner;
        /// <summary>
        /// Creates the adorner on first read and attaches a handler: when a transform has changed
        /// selected strokes, the handler reports the adorner's current strokes as added and its
        /// original strokes as removed. Listeners therefore see a move, resize or rotation as a
        /// replacement that they can cancel. The adorner is then sized and put in
        /// SelectionLayerRoot.
        /// </summary>
        public Launcher.Studio.Annotation.Adorners.CursorAdorner CursorAdorner
        {
            get
            {
                if (_CursorAdorner == null)
                {
                    _CursorAdorner = new Adorners.CursorAdorner(this);
                    _CursorAdorner.StrokesTransformEvent += (args) =>
                    {
                        if (args.TransformStrokes != null && args.TransformStrokes.Count > 0)
                        {
                            FireStrokeAddingOrRemoving(CursorAdorner.StrokeCollection, CursorAdorner.OriginalStrokeCollection);
                        }
                    };
                    // By this point _CursorAdorner is already assigned, so the size update inside
                    // this call runs.
                    UpdateCursorAdonerSize();
                    SelectionLayerRoot.Children.Add(_CursorAdorner);
                }
                return _CursorAdorner;
            }
        }

        /// <summary>
        /// The mode last applied by the InkPadEditingMode setter, compared there so that setting
        /// the same mode again does nothing besides SetValue.
        /// </summary>
        private InkPadEditingMode _InkPadEditingMode;

        /// <summary>
        /// Ink / Shape are annotation mode
        /// </summary>
        public InkPadEditingMode InkPadEditingMode
        {
            // In WPF, bindings and styles write InkPadEditingModeProperty directly without calling
            // this setter, and the property has no change callback. The mapping and adorner logic
            // below therefore runs only when code assigns the CLR property.
            get => (InkPadEditingMode)GetValue(InkPadEditingModeProperty);
            set
            {
                SetValue(InkPadEditingModeProperty, value);
                try
                {
                    if (_InkPadEditingMode == value) return;
                    // Raising this flag stops OnEditingModeChanged from copying the base
                    // EditingMode back into InkPadEditingMode while this setter is changing it.
                    ignore = true;
                    // Values 0 to 6 are cast straight to InkCanvasEditingMode (None, Ink,
                    // GestureOnly, InkAndGesture, Select, EraseByPoint, EraseByStroke), so the
                    // first seven InkPadEditingMode values must follow that order. Any higher,
                    // custom mode becomes 0 (None), which turns off built-in inking and erasing.
                    EditingMode = (InkCanvasEditingMode)((int)value <= 6 ? (int)value : 0);
                    // Once loaded, and when the adorner is idle or moving, a mode change hides the
                    // adorner only if it shows strokes rather than a view, so a selected view
                    // stays selected.
                    if (IsLoaded && (CursorAdorner.SelectMode == CursorSelectMode.None || CursorAdorner.SelectMode == CursorSelectMode.Move))
                    {
                        if (CursorAdorner.SelectableViewContainer == null)
                        {
                            CursorAdorner.Hide();
                        }
                    }
                    // Recorded only after the steps above succeed, so if one of them throws, the
                    // next assignment of the same value tries again; finally still clears ignore.
                    _InkPadEditingMode = value;
                }
                finally
                {
                    ignore = false;
                }

            }
        }

        /// <summary>
        /// Holds an EnumDrawTool name. Changing it runs SetDrawTool, and a name that does not parse
        /// leaves the tool unchanged.
        /// </summary>
        public string SelectedTool
        {
            get => GetValue(SelectedToolProperty) as string;
            set => SetValue(SelectedToolProperty, value);
        }

        /// <summary>
        /// Stroke and shape thickness in DIPs, 4 by default. Each change runs SetDrawTool.
        /// </summary>
        public double SelectedThickness
        {
            get => (double)GetValue(SelectedThicknessProperty);
            set => SetValue(SelectedThicknessProperty, value);
        }
        /// <summary>
        /// The setter posts SetValue to the dispatcher, so reading this property right after
        /// assigning it still returns the old image; the persona stroke is updated when the posted
        /// call runs.
        /// </summary>
        public ImageSource ImageNewSource
        {
            get => GetValue(ImageNewSourceProperty) as ImageSource;
            set
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetValue(ImageNewSourceProperty, value);
                }));
            }
        }

        /// <summary>
        /// Colours are stored as strings and parsed with ColorConverter inside SetDrawTool, so a
        /// string that cannot be parsed makes SetDrawTool throw.
        /// </summary>
        public string StrokeColor
        {
            get => GetValue(StrokeColorProperty) as string;
            set => SetValue(StrokeColorProperty, value);
        }

        public string ShapeStrokeColor
        {
            get => GetValue(ShapeStrokeColorProperty) as string;
            set => SetValue(ShapeStrokeColorProperty, value);
        }
        public string ShapeFillColor
        {
            get => GetValue(ShapeFillColorProperty) as string;
            set => SetValue(ShapeFillColorProperty, value);
        }


        public bool CanAdornerMove { get; set; }

        /// <summary>
        /// Hides the base RenderTransform and returns it as a MatrixTransform. The getter yields
        /// null for any other transform type, and the magnifier and drag code read .Matrix from it,
        /// so the transform must be a MatrixTransform before those modes are used.
        /// </summary>
        public new MatrixTransform RenderTransform
        {
            get => base.RenderTransform as MatrixTransform;
            private set => base.RenderTransform = value;
        }

        /// <summary>
        /// Defaults to CursorSelect. There is no change callback, so a value written directly to
        /// the dependency property has no effect beyond storing it.
        /// </summary>
        public static readonly DependencyProperty InkPadEditingModeProperty = DependencyProperty.Register(
          "InkPadEditingMode",
          typeof(InkPadEditingMode),
          typeof(InkPadCanvas),
          new UIPropertyMetadata(InkPadEditingMode.CursorSelect));

        /// <summary>
        /// No default value is given, so SelectedTool starts as null and the change callback does
        /// nothing until a non-null tool name arrives.
        /// </summary>
        public static readonly DependencyProperty SelectedToolProperty = DependencyProperty.Register(
            "SelectedTool",
            typeof(string),
            typeof(InkPadCanvas),
            new PropertyMetadata(OnSelectedToolChanged));

        public static readonly DependencyProperty StrokeColorProperty = DependencyProperty.Register(
            nameof(StrokeColor),
            typeof(string),
            typeof(InkPadCanvas),
            new PropertyMetadata("#000000", OnStrokeColorPropertyChanged));

        public static readonly DependencyProperty ShapeStrokeColorProperty = DependencyProperty.Register(
          nameof(ShapeStrokeColor),
          typeof(string),
          typeof(InkPadCanvas),
          new PropertyMetadata("#62B2A5", OnShapeStrokeColorPropertyChanged));

        public static readonly DependencyProperty ShapeFillColorProperty = DependencyProperty.Register(
            nameof(ShapeFillColor),
            typeof(string),
            typeof(InkPadCanvas),
            new PropertyMetadata("#62B2A5", OnShapeFillColorPropertyChanged));

        public static readonly DependencyProperty SelectedThicknessProperty = DependencyProperty.Register(
            nameof(SelectedThickness),
            typeof(double),
            typeof(InkPadCanvas),
            new PropertyMetadata(4.0, OnSelectedThicknessPropertyChanged));

        /// <summary>
        /// Registered with InkCanvas as the owner type. The change callback treats the target as an
        /// InkPadCanvas and reads its persona tool.
        /// </summary>
        public static readonly DependencyProperty ImageNewSourceProperty = DependencyProperty.Register(
            nameof(ImageNewSource),
            typeof(ImageSource),
            typeof(InkCanvas),
            new PropertyMetadata(OnImageNewSourceChanged));

        /// <summary>
        /// StrokeAddingOrRemoving is the cancelable hook for every stroke edit the canvas makes;
        /// handlers set Cancel on the arguments to veto an edit.
        /// </summary>
        public event Utility.StrokeAddingOrRemovingEventHandler StrokeAddingOrRemoving = null;
        public event Utility.StrokeSelectionChangedEventHandler StrokeSelectionChanged = null;
        public event Utility.StickyAddingOrRemovingEventHandler StickyAddingOrRemoving = null;
        public event LowerThirdAddingOrRemovingEventHandler LowerThirdAddingOrRemoving = null;
        public event ShareViewAddingOrRemovingEventHandler ShareViewAddingOrRemoving = null;
        public event VideoAddingOrRemovingEventHandler VideoAddingOrRemoving = null;
        /// <summary>
        /// Trash invokes this directly, so it needs at least one subscriber whenever Trash runs
        /// while the adorner is visible.
        /// </summary>
        public event EventHandler TrashChanged = null;

        /// <summary>
        /// The AddNew* and RemoveIView events are raised with a null sender; the affected view is
        /// passed as the argument.
        /// </summary>
        public event EventHandler<IView> AddNewImageEvent = null;
        public event EventHandler<IView> AddNewStickyEvent = null;
        public event EventHandler<IView> AddNewVideoEvent = null;
        public event EventHandler<IView> AddNewShareViewEvent = null;
        public event EventHandler<IView> AddNewLowerThirdEvent = null;
        public event EventHandler<IView> RemoveIViewEvent = null;
        public event EventHandler<string> OpenErrorEvent = null;

        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// The handler is attached to the initial Strokes collection here, and OnStrokesReplaced
        /// moves it whenever the collection is swapped. The SizeChanged handler reads
        /// CursorAdorner, which creates the adorner, so SelectionLayerRoot must be set before the
        /// first size change.
        /// </summary>
        public InkPadCanvas()
        {
            AllowDrop = true;
            Focusable = false;
            IsManipulationEnabled = false;
            Strokes.StrokesChanged += OnStrokesChanged;

            mouseHoverTimer = new DispatcherTimer();
            mouseHoverTimer.Interval = TimeSpan.FromMilliseconds(500);
            mouseHoverTimer.Tick += mouseHoverTimer_Tick;




            // Global commands are subscribed on Loaded and unsubscribed on Unloaded, so
            // OnGlobalSubscribe handles them only while the canvas is in the visual tree.
            Loaded += InkPadCanvas_Loaded;
            Unloaded += InkPadCanvas_Unloaded;
            SizeChanged += (s, e) => { CursorAdorner.UpdateSize(); };
            // Stores the current ShapeFillColor string (its default here) as custom property data
            // under Global.FillColorId, so strokes built from the default attributes carry a fill
            // colour.
            DefaultDrawingAttributes.AddPropertyData(Global.FillColorId, ShapeFillColor);

        }

        private void InkPadCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnGlobalSubscribe);
        }

        private void InkPadCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnGlobalSubscribe);
        }

        /// <summary>
        /// Must be called before anything reads CursorAdorner, because the adorner's getter adds it
        /// to this grid.
        /// </summary>
        public void InitSelectionLayer(Grid container)
        {
            SelectionLayerRoot = container;
        }
        #endregion

        /// <summary>
        /// Clears the persona stroke's image through its draw tool first, then removes the stroke
        /// from Strokes. The draw tool still refers to the stroke afterwards.
        /// </summary>
        public void RemovePersona()
        {
            if (_personaDrawTool != null && _personaDrawTool.PersonaShapeStroke != null)
            {
                _personaDrawTool.UpdateSource(null, _personaDrawTool.PersonaShapeStroke);
                Strokes.Remove(_personaDrawTool.PersonaShapeStroke);
            }
        }
        /// <summary>
        /// Raises StickyAddingOrRemoving with no arguments so listeners can save the sticky list.
        /// AddNewSticky calls it after each add, and TrashSelectableView after each removal.
        /// </summary>
        public void TriggerSavingSticky()
        {
            if (StickyAddingOrRemoving != null)
            {
                StickyAddingOrRemoving();
            }
        }
        /// <summary>
        /// Acts only while the adorner is visible, so with nothing selected, a trash request does
        /// nothing. Selected strokes are removed through the cancelable path. A selected view is
        /// removed by TrashSelectableView, which spares a sticky or lower third that is in edit
        /// mode when Delete is pressed. Both branches can run in one call.
        /// </summary>
        public void Trash(bool isfromDeleteKey = false)
        {
            if (CursorAdorner.Visibility == Visibility.Visible)
            {
                //stroke type
                if (CursorAdorner.StrokeCollection != null)
                {
                    FireStrokeAddingOrRemoving(null, CursorAdorner.StrokeCollection);
                    // Cleared only after the event has fired, because FireStrokeAddingOrRemoving
                    // removes the very collection passed in from Strokes; clearing it first would
                    // remove nothing.
                    CursorAdorner.StrokeCollection.Clear();
                    CursorAdorner.Hide(true);
                }
                //selectable view type:sticky/shareview/image/lowerthird
                if (CursorAdorner.SelectableViewContainer != null)
                {
                    if (!isfromDeleteKey)
                    {
                        TrashSelectableView(false);
                        CursorAdorner.Hide(true);
                    }
                    else
                    {
                        TrashSelectableView(true);
                    }
                }
                TrashChanged(null, null);
            }
        }

        /// <summary>
        /// Finds the child whose ViewID matches the adorner's selected view, removes it and updates
        /// the lower third and the sticky list. The ID and edit state are captured before the loop,
        /// which calls CursorAdorner.Hide, and only these local copies are read afterwards. Each
        /// removal ends the loop with break, since RemoveAt shifts the later indices.
        /// </summary>
        private void TrashSelectableView(bool isfromDeleteKey)
        {
            try
            {
                Guid trashID = CursorAdorner.SelectableViewContainer.ViewID;
                bool isUsing = CursorAdorner.InEditMode;
                for (int i = 0; i < Children.Count; i++)
                {
                    IView ss = Children[i] as IView;
                    if (ss != null)
                    {
                        if (!isfromDeleteKey)
                        {
                            // On the button path, the adorner is hidden at the first IView
                            // visited, before the target is found.
                            CursorAdorner.Hide(true);

                            if (trashID == ss.ViewID)
                            {
                                // RemoveIViewEvent is raised before RemoveAt, so listeners still
                                // find the view in Children.
                                if (RemoveIViewEvent != null) RemoveIViewEvent(null, Children[i] as IView);
                                Children.RemoveAt(i);
                                if (ss.TypeOfView == ViewType.LowerThirdView)
                                {
                                    // After RemoveAt, the LowerThird setter no longer finds the
                                    // view in Children and removes nothing, but it still raises
                                    // LowerThirdAddingOrRemoving and schedules a thumbnail
                                    // refresh.
                                    this.LowerThird = null;
                                }
                                if (this.StickyEntityList != null)
                                {
                                    Launcher.Studio.Models.StickyEntityModel stickyModel = this.StickyEntityList.FirstOrDefault(p => p.EntityID == trashID);
                                    if (stickyModel != null)
                                    {
                                        this.StickyEntityList.Remove(stickyModel);
                                        this.TriggerSavingSticky();
                                    }

                                }

                                break;
                            }
                        }
                        else if (trashID == ss.ViewID)
                        {
                            // Delete-key path: a sticky or lower third is removed only when the
                            // adorner is not in edit mode; otherwise the key leaves the view
                            // alone. The inner ID checks repeat a test already passed. Other view
                            // types are removed regardless of edit mode.
                            if (ss.TypeOfView == ViewType.LowerThirdView || ss.TypeOfView == ViewType.StickyNoteView)
                            {
                                if (!isUsing)
                                {
                                    CursorAdorner.Hide(true);

                                    if (trashID == ss.ViewID)
                                    {
                                        if (RemoveIViewEvent != null) RemoveIViewEvent(null, Children[i] as IView);
                                        Children.RemoveAt(i);
                                        if (ss.TypeOfView == ViewType.LowerThirdView)
                                        {
                                            this.LowerThird = null;
                                        }
                                    }
                                    if (ss.TypeOfView == ViewType.StickyNoteView)
                                    {
                                        if (this.StickyEntityList != null)
                                        {
                                            Launcher.Studio.Models.StickyEntityModel stickyModel = this.StickyEntityList.FirstOrDefault(p => p.EntityID == trashID);
                                            if (stickyModel != null)
                                            {
                                                this.StickyEntityList.Remove(stickyModel);
                                                this.TriggerSavingSticky();
                                            }
                                        }
                                    }
                                }
                                break;

                            }
                            else
                            {
                                if (trashID == ss.ViewID)
                                {
                                    CursorAdorner.Hide(true);
                                    if (RemoveIViewEvent != null) RemoveIViewEvent(null, Children[i] as IView);
                                    Children.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Global.LogError("TrashSelectableView error: " + ex);
            }

        }

        /// <summary>
        /// Applies a batch of stroke additions and removals after listeners get a chance to cancel
        /// them. A null argument counts as empty, and two empty batches do nothing. Listeners
        /// receive copies, so changing the event's collections does not change what is applied. For
        /// example, the adorner's transform handler passes the new strokes as added and the
        /// originals as removed, which replaces them in one step.
        /// </summary>
        public void FireStrokeAddingOrRemoving(StrokeCollection addedStrokes = null, StrokeCollection removedStrokes = null)
        {
            if (addedStrokes == null)
            {
                addedStrokes = new StrokeCollection();
            }
            if (removedStrokes == null)
            {
                removedStrokes = new StrokeCollection();
            }
            if (addedStrokes.Count > 0 || removedStrokes.Count > 0)
            {
                StrokeCollection clonedAddedStrokes = new StrokeCollection(addedStrokes);
                StrokeCollection clonedRemovedStrokes = new StrokeCollection(removedStrokes);
                StrokeAddingOrRemovingEventArgs args = new StrokeAddingOrRemovingEventArgs(clonedAddedStrokes, clonedRemovedStrokes);
                OnStrokeAddingOrRemoving(this, args);
                if (args.Cancel == false)
                {
                    // Detached so the edits below are not reported a second time through
                    // OnStrokesChanged.
                    Strokes.StrokesChanged -= OnStrokesChanged;
                    try
                    {
                        // StrokeCollection throws when asked to add a stroke it already holds or
                        // to remove one it lacks; the empty catch absorbs that. If Add throws,
                        // Remove is skipped, and the handler is attached again either way.
                        Strokes.Add(addedStrokes);
                        Strokes.Remove(removedStrokes);
                    }
                    catch
                    {
                    }
                    Strokes.StrokesChanged += OnStrokesChanged;
                }
            }
        }

        /// <summary>
        /// Hides the adorner only when it is visible; any exception is logged rather than thrown.
        /// </summary>
        public void UnSelectedStrokes()
        {
            try
            {
                if (CursorAdorner.Visibility == Visibility.Visible)
                {
                    CursorAdorner.Hide();
                }
            }
            catch (Exception ex)
            {
                Global.LogError("UnSelectedStrokes error: " + ex);
            }

        }

        /// <summary>
        /// A new thickness rebuilds the active tool through SetDrawTool, which reads all tool
        /// properties again.
        /// </summary>
        private static void OnSelectedThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkPadCanvas canvas && e.NewValue is double)
            {
                canvas.SetDrawTool();
            }
        }

        /// <summary>
        /// In LowerThird or Sticky mode a colour change is stored but not applied; it takes effect
        /// at the next SetDrawTool call. Otherwise the tool is rebuilt and the adorner recolours
        /// any strokes it has selected.
        /// </summary>
        private static void OnStrokeColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is InkPadCanvas && e.NewValue != null)
                {
                    if (((InkPadCanvas)d).InkPadEditingMode == InkPadEditingMode.LowerThird || ((InkPadCanvas)d).InkPadEditingMode == InkPadEditingMode.Sticky)
                    {
                        return;
                    }
                    ((InkPadCanvas)d).SetDrawTool();
                    ((InkPadCanvas)d).CursorAdorner.ChangeStrokeColor(e.NewValue.ToString());
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnSelectedShapeColorPropertyChanged error: " + ex);
            }



        }
        private static void OnShapeStrokeColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is InkPadCanvas && e.NewValue != null)
                {


                    if (((InkPadCanvas)d).InkPadEditingMode == InkPadEditingMode.LowerThird || ((InkPadCanvas)d).InkPadEditingMode == InkPadEditingMode.Sticky)
                    {
                        return;
                    }
                    ((InkPadCanvas)d).SetDrawTool();
                    ((InkPadCanvas)d).CursorAdorner.ChangeShapeStrokeColor(e.NewValue.ToString());
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnSelectedShapeColorPropertyChanged error: " + ex);
            }



        }
        /// <summary>
        /// Besides rebuilding the tool and recolouring the selection, the fill colour is written
        /// into the default attributes' property data, so new ink strokes carry it too.
        /// </summary>
        private static void OnShapeFillColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is InkPadCanvas && e.NewValue != null)
                {
                    if (((InkPadCanvas)d).InkPadEditingMode == InkPadEditingMode.LowerThird || ((InkPadCanvas)d).InkPadEditingMode == InkPadEditingMode.Sticky)
                    {
                        return;
                    }
                    ((InkPadCanvas)d).SetDrawTool();
                    ((InkPadCanvas)d).CursorAdorner.ChangeShapeFillColor(e.NewValue.ToString());
                    ((InkPadCanvas)d).DefaultDrawingAttributes.AddPropertyData(Global.FillColorId, e.NewValue.ToString());
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnShapeFillColorPropertyChanged error: " + ex);
            }



        }

        /// <summary>
        /// Any tool other than cursor publishes HideSelectionAdorner, so choosing a drawing tool
        /// drops the current selection.
        /// </summary>
        private static void OnSelectedToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkPadCanvas canvas && e.NewValue != null)
            {
                canvas.SetDrawTool();
                if (canvas.SelectedTool != EnumDrawTool.cursor.ToString())
                {
                    Launcher.Studio.Common.Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner));
                }
            }
        }

        /// <summary>
        /// Passes the new image, which may be null, to the persona stroke when both the persona
        /// tool and its stroke exist; otherwise the change has no effect here.
        /// </summary>
        private static void OnImageNewSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var inkPad = d as InkPadCanvas;
            if (inkPad._personaDrawTool != null && inkPad._personaDrawTool.PersonaShapeStroke != null)
            {

                ImageSource imgSrc = e.NewValue as ImageSource;
                inkPad._personaDrawTool.UpdateSource(imgSrc, inkPad._personaDrawTool.PersonaShapeStroke);


            };

        }

        /// <summary>
        /// Parses all three colour strings before looking at the tool, so an invalid colour throws
        /// before any mode changes. A tool name that does not parse case-sensitively to
        /// EnumDrawTool, null included, leaves everything unchanged. Each case sets both the
        /// effective mode and currentToolMode and stores the tool's settings in
        /// currentToolParameter.
        /// </summary>
        public void SetDrawTool()
        {
            string tool = SelectedTool;
            Color strokeColor = (Color)ColorConverter.ConvertFromString(StrokeColor);
            Color shapeColor = (Color)ColorConverter.ConvertFromString(ShapeFillColor);
            Color shapeStrokeColor = (Color)ColorConverter.ConvertFromString(ShapeStrokeColor);
            double thickness = SelectedThickness;
            if (Enum.TryParse(tool, out EnumDrawTool et))
            {
                switch (et)
                {
                    case EnumDrawTool.pen:
                        DrawingAttributes penAttributes = new DrawingAttributes
                        {
                            Color = strokeColor,
                            FitToCurve = false,
                            Width = thickness,
                            Height = thickness,
                            IgnorePressure = true
                        };

                        ChangeToInkMode(penAttributes);
                        currentToolParameter = penAttributes;
                        currentToolMode = InkPadEditingMode.Ink;
                        break;
                    case EnumDrawTool.highlight:
                        // The highlighter is ordinary translucent ink: IsHighlighter stays false,
                        // alpha is 80 of 255 over the stroke colour's RGB, and it is 2 DIPs
                        // thicker than the pen; a thickness of 4 gives a 6x6 tip.
                        DrawingAttributes highlightAttributes = new DrawingAttributes
                        {
                            IsHighlighter = false,
                            Color = new Color { A = 80, R = strokeColor.R, G = strokeColor.G, B = strokeColor.B },
                            FitToCurve = false,
                            Width = 2 + thickness,
                            Height = 2 + thickness,
                            IgnorePressure = true
                        };
                        ChangeToInkMode(highlightAttributes);
                        currentToolParameter = highlightAttributes;
                        currentToolMode = InkPadEditingMode.Ink;
                        break;
                    case EnumDrawTool.rectangle:
                        // ChangeThickness runs after ChangeToShapeMode because that call has just
                        // replaced _shapeTool, and the new tool has to receive the width.
                        ChangeToShapeMode(ShapeMode.Rectangle, shapeStrokeColor, shapeColor);
                        ChangeThickness(thickness, thickness);
                        currentToolParameter = new object[] { ShapeMode.Rectangle, shapeStrokeColor, shapeColor };
                        currentToolMode = InkPadEditingMode.Shape;
                        break;
                    case EnumDrawTool.circle:
                        ChangeToShapeMode(ShapeMode.Ellipse, shapeStrokeColor, shapeColor);
                        ChangeThickness(thickness, thickness);
                        currentToolParameter = new object[] { ShapeMode.Ellipse, shapeStrokeColor, shapeColor };
                        currentToolMode = InkPadEditingMode.Shape;
                        break;
                    case EnumDrawTool.line:
                        // A line uses the stroke colour for both its outline and its fill, so the
                        // shape fill colour does not affect lines.
                        ChangeToShapeMode(ShapeMode.Line, strokeColor, strokeColor);
                        ChangeThickness(thickness, thickness);
                        currentToolParameter = new object[] { ShapeMode.Line, strokeColor, strokeColor };
                        currentToolMode = InkPadEditingMode.Shape;
                        break;
                    case EnumDrawTool.cursor:
                        ChangeToCursorSelectMode();
                        currentToolMode = InkPadEditingMode.CursorSelect;
                        break;
                    case EnumDrawTool.eraser:
                        // Switching to cursor select first makes sure the marquee tool exists and
                        // sets the cursor; the mode is then changed to stroke erasing, which the
                        // InkPadEditingMode setter maps onto the built-in editing mode.
                        ChangeToCursorSelectMode();
                        currentToolMode = InkPadEditingMode.EraseByStroke;
                        this.InkPadEditingMode = InkPadEditingMode.EraseByStroke;
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Moves the change handler from the old collection to the new one. Removing it before
        /// adding keeps a single subscription even if the same collection is assigned again.
        /// </summary>
        protected override void OnStrokesReplaced(InkCanvasStrokesReplacedEventArgs e)
        {
            if (e.PreviousStrokes != null)
            {
                e.PreviousStrokes.StrokesChanged -= OnStrokesChanged;
            }
            e.NewStrokes.StrokesChanged -= OnStrokesChanged;
            e.NewStrokes.StrokesChanged += OnStrokesChanged;

            base.OnStrokesReplaced(e);
        }

        /// <summary>
        /// In stroke-erase mode with a button held, each erasure the built-in eraser makes is
        /// reported as a removal to StrokeAddingOrRemoving. The strokes are already gone from
        /// Strokes by then, and the result of the event is not used.
        /// </summary>
        internal void OnStrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            if (InkPadEditingMode == InkPadEditingMode.EraseByStroke)
            {
                if (_isMouseLeftButtonDown)
                {
                    StrokeCollection added = new StrokeCollection();
                    StrokeCollection removed = new StrokeCollection(e.Removed);

                    StrokeAddingOrRemovingEventArgs args = new StrokeAddingOrRemovingEventArgs(added, removed);
                    OnStrokeAddingOrRemoving(this, args);
                }
            }
        }

        /// <summary>
        /// Completion handler shared by the shape, rectangle and marquee tools; the current mode
        /// decides what the finished gesture means. A sticky drag preview, if present, is removed
        /// first, because the gesture that resized it has ended.
        /// </summary>
        private void OnShapeStrokeCreated(object sender, ShapeStrokeCreateEventArgs e)
        {
            try
            {
                if (dragSelectableViewContainer != null)
                {
                    UIElement element = dragSelectableViewContainer as UIElement;
                    if (element != null && Children.Contains(element))
                    {
                        Children.Remove(element);
                        dragSelectableViewContainer = null;
                    }
                }
                if (InkPadEditingMode == InkPadEditingMode.Shape)
                {
                    // The new shape passes through the cancelable event and is added with the
                    // change handler detached. It is then selected in the adorner.
                    StrokeAddingOrRemovingEventArgs args = new StrokeAddingOrRemovingEventArgs(new StrokeCollection(new[] { e.Stroke }), new StrokeCollection());
                    OnStrokeAddingOrRemoving(this, args);
                    if (!args.Cancel)
                    {
                        Strokes.StrokesChanged -= OnStrokesChanged;
                        Strokes.Add(e.Stroke);
                        Strokes.StrokesChanged += OnStrokesChanged;
                    }

                    if (e.Stroke != null)
                    {
                        StrokeCollection scl = new StrokeCollection();
                        scl.Add(e.Stroke);
                        CursorAdorner.Show(scl);
                    }
                }
                else if (InkPadEditingMode == InkPadEditingMode.Magnifier)
                {
                    // The first two stylus points are taken as opposite corners, and their
                    // rectangle is mapped onto the whole canvas only if the diagonal is over 100
                    // DIPs. For example, (100,100)-(200,180) has a diagonal of about 128 and zooms
                    // in, while (100,100)-(160,170), about 92, is ignored. The previous matrix is
                    // saved first.
                    var strokeCreated = e.Stroke;
                    if (strokeCreated.StylusPoints.Count >= 2)
                    {
                        Point point1 = (Point)strokeCreated.StylusPoints[0];
                        Point point2 = (Point)strokeCreated.StylusPoints[1];
                        if ((point1 - point2).Length > 100)
                        {
                            var start = new Rect(point1, point2);
                            var end = new Rect(0, 0, ActualWidth, ActualHeight);
                            var matrix = Extensions.GetTransformFromRectToRect(start, end);
                            _PreviewMatrix = RenderTransform.Matrix;
                            RenderTransform.Matrix = matrix;
                        }
                    }

                }
                else if (InkPadEditingMode == InkPadEditingMode.LowerThird)
                {
                    // A lower third needs more than 10 DIPs of horizontal drag; the height of the
                    // drag is not used. Rect orders the corners, so dragging from (300,200) to
                    // (100,250) gives width 200 and top-left (100,200). Exit is published before
                    // the add request.
                    if (_cursorSelectTool.StartPoint.X != _cursorSelectTool.EndPoint.X || _cursorSelectTool.StartPoint.Y != _cursorSelectTool.EndPoint.Y)
                    {
                        double width = Math.Abs(_cursorSelectTool.EndPoint.X - _cursorSelectTool.StartPoint.X);
                        if (width > 10)
                        {
                            Rect rect = new Rect(_cursorSelectTool.StartPoint, _cursorSelectTool.EndPoint);
                            Global.Publish(new GlobalEventArgs(EnumCommandType.ExitLowerThirdMode));
                            Launcher.Studio.Models.LowerThridEntityModel lModel = new LowerThridEntityModel();
                            lModel.Position = rect.TopLeft;
                            lModel.width = width;
                            if (newLowerThirdStyle != null) lModel.Type = newLowerThirdStyle.Type;
                            Global.Publish(new GlobalEventArgs(EnumCommandType.AddNewLowerThird, lModel));


                        }

                    }
                }
                else if (InkPadEditingMode == InkPadEditingMode.Sticky)
                {
                    // A dragged sticky rectangle is pulled in from each canvas edge it touches by
                    // CornerThumbWidthValue. At the right or bottom edge the size shrinks, and if
                    // it falls to the minimum, the origin moves back as well. At the left or top
                    // edge the origin moves in, and a small rectangle is widened (left edge) or
                    // moved in once more (top edge). The request is published only if the result
                    // still meets both minimum sizes.
                    if (_cursorSelectTool.StartPoint.X != _cursorSelectTool.EndPoint.X || _cursorSelectTool.StartPoint.Y != _cursorSelectTool.EndPoint.Y)
                    {
                        Rect rect = new Rect(_cursorSelectTool.StartPoint, _cursorSelectTool.EndPoint);

                        if (rect.X + rect.Width >= this.ActualWidth)
                        {
                            rect.Width = rect.Width - CursorSelectionBox.CornerThumbWidthValue;
                            if (rect.Width <= CursorAdorner.MinSelectableViewWidth)
                            {
                                rect.X = rect.X - CursorSelectionBox.CornerThumbWidthValue;
                            }
                        }
                        if (rect.X <= 0)
                        {
                            rect.X = rect.X + CursorSelectionBox.CornerThumbWidthValue;
                            if (rect.Width <= CursorAdorner.MinSelectableViewWidth)
                            {
                                rect.Width = rect.Width + CursorSelectionBox.CornerThumbWidthValue;
                            }
                        }
                        if (rect.Y + rect.Height >= this.ActualHeight)
                        {
                            rect.Height = rect.Height - CursorSelectionBox.CornerThumbWidthValue;
                            if (rect.Height <= CursorAdorner.MinSelectableViewHeight)
                            {
                                rect.Y = rect.Y - CursorSelectionBox.CornerThumbWidthValue;
                            }
                        }
                        if (rect.Y <= 0)
                        {
                            rect.Y = rect.Y + CursorSelectionBox.CornerThumbWidthValue;
                            if (rect.Height <= CursorAdorner.MinSelectableViewHeight)
                            {
                                rect.Y = rect.Y + CursorSelectionBox.CornerThumbWidthValue;
                            }
                        }
                        if (rect.Width >= CursorAdorner.MinSelectableViewWidth && rect.Height >= CursorAdorner.MinSelectableViewHeight)
                            Global.Publish(new GlobalEventArgs(EnumCommandType.DragToAddNewSticky, rect));
                    }
                }
                else if (InkPadEditingMode == InkPadEditingMode.CursorSelect)
                {
                    // A real drag selects strokes with at least 1 percent of their length inside
                    // the marquee; each shape type uses its own HitTest(Rect, int). A plain click
                    // falls back to the pointer hit test. The adorner is shown only when something
                    // was hit.
                    StrokeCollection strokesTouched = new StrokeCollection();
                    if (_cursorSelectTool.StartPoint.X != _cursorSelectTool.EndPoint.X || _cursorSelectTool.StartPoint.Y != _cursorSelectTool.EndPoint.Y)
                    {
                        Rect rect = new Rect(_cursorSelectTool.StartPoint, _cursorSelectTool.EndPoint);
                        foreach (var x in Strokes)
                        {
                            if (x is RectangleStroke)
                            {
                                RectangleStroke xx = x as RectangleStroke;
                                if (xx.HitTest(rect, 1))
                                {
                                    strokesTouched.Add(x);
                                }
                            }
                            else if (x is EllipseStroke)
                            {
                                EllipseStroke xx = x as EllipseStroke;
                                if (xx.HitTest(rect, 1))
                                {
                                    strokesTouched.Add(x);
                                }
                            }
                            else if (x is LineStroke)
                            {
                                LineStroke xx = x as LineStroke;
                                if (xx.HitTest(rect, 1))
                                {
                                    strokesTouched.Add(x);
                                }
                            }
                            else
                            {
                                if (x.HitTest(rect, 1))
                                {
                                    strokesTouched.Add(x);
                                }
                            }

                        }
                    }
                    else
                    {
                        strokesTouched = GetHitTestStrokesByPoint();
                    }
                    if (strokesTouched.Count > 0)
                        CursorAdorner.Show(strokesTouched);

                }

            }
            catch (Exception ex)
            {
                Global.LogError("OnShapeStrokeCreated error: " + ex);
            }

        }

        /// <summary>
        /// Creates the preview sticky used while dragging out a new sticky, places it at the
        /// entity's position and remembers it so that later drag updates resize it.
        /// </summary>
        public void InitDragStickyView(Launcher.Studio.Models.StickyEntityModel entity)
        {
            var stickView = new Launcher.Studio.Views.StickyView(this, entity, false);

            InkCanvas.SetLeft(stickView, stickView.Position.X);
            InkCanvas.SetTop(stickView, stickView.Position.Y);
            dragSelectableViewContainer = stickView;
            Children.Add(stickView);
        }

        /// <summary>
        /// Takes exactly two stylus points as the corners of the drag. With no preview yet,
        /// InitDragStickyEntity is published, and the null check that follows lets a preview
        /// created during that publish be sized in the same call. Inputs with any other number of
        /// points are ignored.
        /// </summary>
        public void UpdateSelectableViewContainer(StylusPointCollection pts)
        {
            try
            {
                if (pts != null && pts.Count == 2)
                {
                    Rect rect = new Rect(new Point(pts[0].X, pts[0].Y), new Point(pts[1].X, pts[1].Y));
                    if (dragSelectableViewContainer == null)
                    {
                        Launcher.Studio.Common.Global.Publish(new GlobalEventArgs(EnumCommandType.InitDragStickyEntity, rect));
                    }

                    if (dragSelectableViewContainer != null)
                    {

                        dragSelectableViewContainer.ViewSize = rect.Size;
                        UIElement uIElement = dragSelectableViewContainer as UIElement;
                        InkCanvas.SetLeft(uIElement, rect.X);
                        InkCanvas.SetTop(uIElement, rect.Y);
                    }

                }
            }
            catch (Exception ex)
            {
                Global.LogError("UpdateSelectableViewContainer error: " + ex);
            }

        }

        /// <summary>
        /// The built-in ink pipeline has already added the stroke when this runs, so cancelling
        /// removes it again with the change handler detached. The base method is not called, so
        /// this override does not raise the StrokeCollected event.
        /// </summary>
        protected override void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            StrokeAddingOrRemovingEventArgs args = new StrokeAddingOrRemovingEventArgs(new StrokeCollection(new[] { e.Stroke }), new StrokeCollection());

            OnStrokeAddingOrRemoving(this, args);
            if (args.Cancel == true)
            {
                Strokes.StrokesChanged -= OnStrokesChanged;
                Strokes.Remove(e.Stroke);
                Strokes.StrokesChanged += OnStrokesChanged;
                return;
            }
        }

        /// <summary>
        /// Records the largest distance from the touch begin point on each axis, but only when that
        /// point has positive X and Y. It does nothing more while the adorner is busy with a
        /// selection operation. Otherwise it forwards the move to the tool of the active mode, or
        /// releases capture if that tool is missing.
        /// </summary>
        private void MouseForTouchMove(Point point, bool isFormTouch = false)
        {
            Point p = point;
            if (touchBeginPoint.X > 0 && touchBeginPoint.Y > 0)
            {
                double touchXOffset = Math.Abs(p.X - touchBeginPoint.X);
                double touchYOffset = Math.Abs(p.Y - touchBeginPoint.Y);
                if (maxXOffset < touchXOffset)
                {
                    maxXOffset = touchXOffset;
                }
                if (maxYOffset < touchYOffset)
                {
                    maxYOffset = touchYOffset;
                }
            }
            if (CursorAdorner.SelectMode != CursorSelectMode.None)
            {
                return;
            }
            if (InkPadEditingMode == InkPadEditingMode.Shape)
            {
                if (_shapeTool != null)
                {
                    _shapeTool.OnMouseMove(this, point);
                    shapeStroke = _shapeTool.TempShapeStroke;
                }
                else
                {
                    ReleaseMouseCapture();
                }
            }
            else if (InkPadEditingMode == InkPadEditingMode.Magnifier || InkPadEditingMode == InkPadEditingMode.EraseByRect)
            {
                if (_rectangleTool != null)
                {
                    _rectangleTool.OnMouseMove(this, point);
                }
                else
                {
                    ReleaseMouseCapture();
                }
            }
            else if (InkPadEditingMode == InkPadEditingMode.CursorSelect || InkPadEditingMode == InkPadEditingMode.LowerThird || InkPadEditingMode == InkPadEditingMode.Sticky)
            {
                // Clamps the point to the canvas, so (-5,900) on an 800x600 canvas becomes (0,600)
                // before it reaches the marquee tool.
                point = new Point(Math.Min(point.X, this.ActualWidth), Math.Min(point.Y, this.ActualHeight));
                point = new Point(Math.Max(point.X, 0), Math.Max(point.Y, 0));

                //record start point and end point x,y,calculate offset
                Point currentPoint = Mouse.GetPosition(this);
                double xOffset = currentPoint.X - touchBeginPoint.X;
                double yOffset = currentPoint.Y - touchBeginPoint.Y;

                //check current  touch span
                if (Math.Abs(xOffset) > touchOffset || Math.Abs(yOffset) > touchOffset)
                {
                    ClearCursorSelectPointer();
                }

                if (_cursorSelectTool != null)
                {
                    _cursorSelectTool.OnMouseMove(this, point);
                }
                else
                {
                    ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// Ends the gesture of the active mode: releases capture, resets the press point and lets
        /// the tool finish. In CursorSelect, FinishDrawCursorSelect closes the marquee. When the
        /// needed tool is missing, the method returns early and the cursor reset and thumbnail
        /// refresh are skipped.
        /// </summary>
        private void MouseForTouchUp(Point point, bool isFormTouch = false)
        {
            CursorAdorner.isRotating = false;
            //remove cursor pointer
            ClearCursorSelectPointer();
            if (InkPadEditingMode == InkPadEditingMode.Ink)
            {
                ReleaseMouseCapture();
            }
            else if (InkPadEditingMode == InkPadEditingMode.Shape)
            {
                if (_shapeTool != null)
                {
                    _shapeTool.OnMouseUp(this, point);
                    ReleaseMouseCapture();
                    _mouseLeftButtonPressedStartPoint = new Point();
                }
                else
                {
                    ReleaseMouseCapture();
                    _mouseLeftButtonPressedStartPoint = new Point();
                    return;
                }
            }
            else if (InkPadEditingMode == InkPadEditingMode.CursorSelect)
            {
                if (_cursorSelectTool != null)
                {
                    _cursorSelectTool.OnMouseUp(this, point);
                    ReleaseMouseCapture();
                    _mouseLeftButtonPressedStartPoint = new Point();
                    this.ReleaseAllTouchCaptures();
                    FinishDrawCursorSelect(point);
                }
                else
                {
                    ReleaseMouseCapture();
                    _mouseLeftButtonPressedStartPoint = new Point();
                    return;
                }
            }
            else if (InkPadEditingMode == InkPadEditingMode.LowerThird || InkPadEditingMode == InkPadEditingMode.Sticky)
            {
                if (_cursorSelectTool != null)
                {
                    _cursorSelectTool.OnMouseUp(this, point);
                    ReleaseMouseCapture();
                    _mouseLeftButtonPressedStartPoint = new Point();
                    this.ReleaseAllTouchCaptures();
                }
                else
                {
                    ReleaseMouseCapture();
                    _mouseLeftButtonPressedStartPoint = new Point();
                    return;
                }
            }



            SetCustomCursor(false);
            refreshThumb();
        }

        /// <summary>
        /// Runs once, 500 ms after the pointer stops with the shape tool chosen. Only rectangle,
        /// ellipse and line strokes are tested, at the raw hover point. If one is hit and the
        /// adorner is hidden, the effective mode becomes CursorSelect while currentToolMode stays
        /// Shape, and the shapes are selected.
        /// </summary>
        private void mouseHoverTimer_Tick(object sender, EventArgs e)
        {
            mouseHoverTimer.Stop();
            if (currentToolMode == InkPadEditingMode.Shape)
            {
                StrokeCollection scl = new StrokeCollection();
                foreach (var x in Strokes)
                {
                    if (x is RectangleStroke)
                    {
                        RectangleStroke rs = x as RectangleStroke;
                        if (rs.HitTest(mouseHoverPoint))
                        {
                            scl.Add(x);
                        }
                    }
                    else if (x is EllipseStroke)
                    {
                        EllipseStroke rs = x as EllipseStroke;
                        if (rs.HitTest(mouseHoverPoint))
                        {
                            scl.Add(x);
                        }
                    }
                    else if (x is LineStroke)
                    {
                        LineStroke rs = x as LineStroke;
                        if (rs.HitTest(mouseHoverPoint))
                        {
                            scl.Add(x);
                        }
                    }
                }
                if (scl.Count > 0)
                {
                    if (CursorAdorner.Visibility == Visibility.Visible)
                    {
                        return;
                    }
                    this.InkPadEditingMode = InkPadEditingMode.CursorSelect;
                    CursorAdorner.Show(scl);

                }
            }
        }

        /// <summary>
        /// For ink and shape work the visible arrow cursor comes back. The temporary shape stroke
        /// and this touch device's capture and IDs are released.
        /// </summary>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            if (this.InkPadEditingMode == InkPadEditingMode.Ink || InkPadEditingMode == InkPadEditingMode.Shape)
            {
                UseCustomCursor = true;
                this.Cursor = Cursors.Arrow;
            }
            shapeStroke = null;
            base.OnTouchUp(e);
            this.ReleaseTouchCapture(e.TouchDevice);
            if (touchIdList.Contains(e.TouchDevice.Id))
            {
                touchIdList.Remove(e.TouchDevice.Id);
            }
            touchIdCollection.Remove(e.TouchDevice.Id);
        }

        /// <summary>
        /// Losing mouse capture ends the press, so later moves are not treated as drags until the
        /// next press.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            loged = false;
            base.OnLostMouseCapture(e);
            _isMouseLeftButtonDown = false;
        }

        #region Events handlers

        /// <summary>
        /// When the base EditingMode changes from outside the InkPadEditingMode setter, the new
        /// value is copied back into InkPadEditingMode by a direct cast. HideSelectionAdorner is
        /// published on every change, including those the setter makes.
        /// </summary>
        protected override void OnEditingModeChanged(RoutedEventArgs e)
        {
            base.OnEditingModeChanged(e);
            if (!ignore) this.InkPadEditingMode = (InkPadEditingMode)EditingMode;
            Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner));
        }
        private bool ignore = false;
        private bool loged = false;


        /// <summary>
        /// Only presses that no child view has already handled start a gesture, so clicking a
        /// hosted view does not draw on the canvas.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!e.Handled)
            {
                MouseForTouchDown(e.GetPosition(this));
            }
        }
        /// <summary>
        /// In CursorSelect, the tunnelling preview starts the marquee for any mouse button, even if
        /// a child later handles the press. MouseForTouchDown may start it again at the same point.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (InkPadEditingMode == InkPadEditingMode.CursorSelect)
            {
                Point beginPoint = e.GetPosition(this);
                if (_cursorSelectTool == null)
                    CreateCursorSelectDrawTool();
                _cursorSelectTool.OnMouseDown(this, beginPoint);
            }
        }
        /// <summary>
        /// Presses are left to the adorner while it is visible. Otherwise the chosen tool is
        /// applied again: Ink reapplies the default attributes, and Shape rebuilds the shape tool
        /// from currentToolParameter, which undoes a hover switch to CursorSelect. The cursor then
        /// shows its pressed state.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (CursorAdorner.Visibility == Visibility.Visible)
            {
                return;
            }
            _isMouseLeftButtonDown = true;
            _mouseLeftButtonPressedStartPoint = e.GetPosition(this);
            //remove cursor pointer
            ClearCursorSelectPointer();
            switch (currentToolMode)
            {
                case InkPadEditingMode.Ink:
                    // Passing DefaultDrawingAttributes copies those values onto themselves; what
                    // the call changes is the cursor, pen mode (turned off) and the effective mode
                    // (set to Ink).
                    ChangeToInkMode(DefaultDrawingAttributes);
                    break;
                case InkPadEditingMode.Drag:
                    Cursor = Cursors.Hand;
                    break;
                case InkPadEditingMode.Shape:
                    var parameters = currentToolParameter as object[];
                    ChangeToShapeMode((ShapeMode)parameters[0], (Color)parameters[1], (Color)parameters[2]);
                    break;
                default:
                    break;
            }
            //change mouse form
            SetCustomCursor(true);
        }
        /// <summary>
        /// Sets logical focus to the canvas within its focus scope, then focuses and activates the
        /// CenterPanelWindow instance.
        /// </summary>
        public void SetFocusToCanvas()
        {
            DependencyObject scope = FocusManager.GetFocusScope(this);
            FocusManager.SetFocusedElement(scope, this);
            CenterPanelWindow.Instance.Focus();
            CenterPanelWindow.Instance.Activate();

        }
        /// <summary>
        /// Moves are ignored while the adorner is visible, a view is being dragged or a rotation is
        /// underway. In shape mode the hover timer is restarted with no button held and stopped
        /// while one is held. The button state is then recomputed, and only a move with the left
        /// button held goes to MouseForTouchMove. Marquee-type modes capture the mouse first, so a
        /// drag keeps tracking outside the canvas.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {




            base.OnMouseMove(e);
            if (CursorAdorner.Visibility == Visibility.Visible)
            {
                return;
            }
            if (InkPadEditingMode == InkPadEditingMode.CursorSelect && CursorAdorner.IsVisible)
            {
                return;
            }
            if (IsPersonaDragging)
            {
                return;
            }

            if (IsShareScreenDragging)
            {
                return;
            }
            if (IsVideoScreenDragging)
            {
                return;
            }
            if (CursorAdorner.isRotating)
            {
                return;
            }
            if (currentToolMode == InkPadEditingMode.Shape)
            {
                mouseHoverPoint = e.GetPosition(this);
                if (_isMouseLeftButtonDown)
                {
                    mouseHoverTimer.Stop();
                }
                else
                {
                    mouseHoverTimer.Stop();
                    mouseHoverTimer.Start();
                }
            }
            if (!e.Handled)
            {
                _isMouseLeftButtonDown = e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed;
                if (!_isMouseLeftButtonDown) return;

                if (!loged)
                {
                    loged = true;
                }
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (InkPadEditingMode == InkPadEditingMode.CursorSelect || InkPadEditingMode == InkPadEditingMode.LowerThird || InkPadEditingMode == InkPadEditingMode.Sticky)
                    {
                        this.CaptureMouse();
                    }
                    
                    MouseForTouchMove(e.GetPosition(this));
                }


            }
        }

        /// <summary>
        /// The release is processed in the preview stage unless an earlier handler marked it
        /// handled; the second argument is true when the event came from a stylus.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (!e.Handled)
            {
                MouseForTouchUp(e.GetPosition(this), e.StylusDevice != null);
            }
        }

        /// <summary>
        /// Per-device bookkeeping for touch. The first touch point of each device ID is stored
        /// here, and touchIdList keeps the same IDs in order. OnTouchUp removes both entries.
        /// </summary>
        private Dictionary<int, TouchPoint> touchIdCollection = new Dictionary<int, TouchPoint>();
        private List<int> touchIdList = new List<int>();
        /// <summary>
        /// When set, this is a stroke in Strokes that ClearCursorSelectPointer removes on press, on
        /// release and after moves beyond touchOffset.
        /// </summary>
        private Launcher.Studio.Annotation.ShapeStrokes.LineStroke touchCursorSelectPointer = null;
        /// <summary>
        /// Set by BeginDrawCurosrSelect on each press outside Drag mode. MouseForTouchMove compares
        /// pointer positions with it.
        /// </summary>
        private Point touchBeginPoint = new Point();
        int touchOffset = 5;
        /// <summary>
        /// Largest per-axis distance from touchBeginPoint seen during moves; these values only
        /// grow.
        /// </summary>
        double maxXOffset = 0;
        double maxYOffset = 0;
        /// <summary>
        /// Shape mode rebuilds its tool so a touch starts from fresh settings, and ink and shape
        /// hide the cursor during touch. The device ID is recorded once, and the default drawing
        /// attributes are copied into the draw scratch instance.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            if (currentToolMode == InkPadEditingMode.Shape)
            {
                var parameters = currentToolParameter as object[];
                ChangeToShapeMode((ShapeMode)parameters[0], (Color)parameters[1], (Color)parameters[2]);
            }
            if (this.InkPadEditingMode == InkPadEditingMode.Ink || InkPadEditingMode == InkPadEditingMode.Shape)
            {
                UseCustomCursor = true;
                this.Cursor = Cursors.None;
            }

            if (!touchIdList.Contains(e.TouchDevice.Id))
            {
                touchIdList.Add(e.TouchDevice.Id);
            }
            if (!touchIdCollection.Keys.Contains(e.TouchDevice.Id))
            {
                touchIdCollection.Add(e.TouchDevice.Id, e.TouchDevice.GetTouchPoint(this));
            }
            var touchPoint = e.GetTouchPoint(this);
            Rect rect = touchPoint.Bounds;



            draw.IsHighlighter = DefaultDrawingAttributes.IsHighlighter;
            draw.FitToCurve = DefaultDrawingAttributes.FitToCurve;
            draw.IgnorePressure = DefaultDrawingAttributes.IgnorePressure;
            draw.Width = DefaultDrawingAttributes.Width;
            draw.Height = DefaultDrawingAttributes.Height;
            draw.Color = DefaultDrawingAttributes.Color;
            draw.StylusTip = DefaultDrawingAttributes.StylusTip;
            draw.StylusTipTransform = DefaultDrawingAttributes.StylusTipTransform;
        }

        /// <summary>
        /// Marks manipulation as handled without calling the base method, and hides the cursor for
        /// ink and shape work.
        /// </summary>
        protected override void OnManipulationStarting(ManipulationStartingEventArgs e)
        {
            if (this.InkPadEditingMode == InkPadEditingMode.Ink || InkPadEditingMode == InkPadEditingMode.Shape)
            {
                UseCustomCursor = true;
                this.Cursor = Cursors.None;
            }

            e.Handled = true;
        }


        void ClearCursorSelectPointer()
        {
            if (touchCursorSelectPointer != null)
            {
                Strokes.Remove(touchCursorSelectPointer);
            }
        }

        /// <summary>
        /// Makes the chosen tool the effective mode at the start of every press, ending any
        /// temporary mode. It records the begin point except in Drag mode.
        /// </summary>
        void BeginDrawCurosrSelect(Point p)
        {
            this.InkPadEditingMode = currentToolMode;
            //remove cursor pointer
            ClearCursorSelectPointer();

            if (InkPadEditingMode != InkPadEditingMode.Drag)
                touchBeginPoint = p;
        }

        /// <summary>
        /// Releases capture, resets the press point and, if the marquee tool exists, asks it to
        /// close the selection.
        /// </summary>
        void FinishDrawCursorSelect(Point p)
        {
            this.ReleaseMouseCapture();
            _mouseLeftButtonPressedStartPoint = new Point();
            if (_cursorSelectTool == null)
            {
                return;
            }
            _cursorSelectTool.CloseSelection(this);

        }

        /// <summary>
        /// Reads a stroke's group ID stored as custom property data. Stroke.GetPropertyData throws
        /// when the stroke carries no data under that key, and the as cast yields null when the
        /// value isn't a string.
        /// </summary>
        private string GetStrokeGroupId(Stroke s)
        {
            return s.GetPropertyData(Launcher.Studio.ViewModels.Annotation.StrokeDataConvert.STROKE_GROUPID_GUID_KEY) as string;
        }
        /// <summary>
        /// get top left relation to parent
        /// </summary>
        public System.Windows.Point GetPosition(Visual element)
        {
            if (element == null)
            {
                return new Point(0, 0);
            }
            var transform = element.TransformToAncestor(this);
            var rootPoint = transform.Transform(new Point(0, 0));
            return rootPoint;
        }

        /// <summary>
        /// cursor for mouse/touch down
        /// </summary>
        private void MouseForTouchDown(Point point, bool isFormTouch = false)
        {
            _isMouseLeftButtonDown = true;
            _mouseLeftButtonPressedStartPoint = point;
            BeginDrawCurosrSelect(point);
            //ink
            if (InkPadEditingMode == InkPadEditingMode.Ink)
            {
                this.CaptureMouse();
                return;
            }

            //shape
            if (InkPadEditingMode == InkPadEditingMode.Shape)
            {
                if (_shapeTool == null)
                {
                    return;
                }
                shapeStroke = null;
                _shapeTool.OnMouseDown(this, point);
                this.CaptureMouse();
                return;
            }

            //select tool
            if (InkPadEditingMode == InkPadEditingMode.CursorSelect)
            {
                if (_cursorSelectTool == null)
                    CreateCursorSelectDrawTool();
                _cursorSelectTool.OnMouseDown(this, point);
                this.CaptureMouse();
                return;
            }

            if (InkPadEditingMode == InkPadEditingMode.Sticky || InkPadEditingMode == InkPadEditingMode.LowerThird)
            {
                if (_cursorSelectTool == null)
                    CreateCursorSelectDrawTool();
                _cursorSelectTool.OnMouseDown(this, point);
                this.CaptureMouse();
                return;
            }


            if (InkPadEditingMode == InkPadEditingMode.Drag)
            {
                this.CaptureMouse();

                _PreviewMatrix = RenderTransform.Matrix;
                return;
            }
        }

        /// <summary>
        /// Lets other code start a marquee at a given point, creating the tool if needed, without
        /// capturing the mouse or changing the mode.
        /// </summary>
        public void TriggerCursorSelectToolMouseDown(Point point)
        {
            if (_cursorSelectTool == null)
                CreateCursorSelectDrawTool();
            _cursorSelectTool.OnMouseDown(this, point);
        }
        /// <summary>
        /// Creates the marquee tool once: a dashed outline (4 DIPs on, 4 off), 2 DIPs thick, with a
        /// transparent fill. It is subscribed to OnShapeStrokeCreated only at creation, so repeat
        /// calls add no handlers.
        /// </summary>
        private void CreateCursorSelectDrawTool()
        {
            if (_cursorSelectTool == null)
            {
                DoubleCollection myDoubleCollection = new DoubleCollection();
                //This collection consists of 2 values meaning how long the line will be then how long the space will be
                myDoubleCollection.Add(2);
                myDoubleCollection.Add(2);

                //This dash style is the collection above
                var customDashStyle = new DashStyle();
                customDashStyle.Dashes = myDoubleCollection;
                customDashStyle.Offset = 0; //This is where we change the speed of the "marching" lines
                _cursorSelectTool = new CursorTool
                {
                    DashStyle = new DashStyle((new[] { 4.0, 4.0 }), 0),
                    Fill = Colors.Transparent,
                    DrawingAttributes = new DrawingAttributes
                    {
                        Color = (Color)ColorConverter.ConvertFromString("#0C0C0C"),
                        FitToCurve = false,
                        Height = 2,
                        Width = 2,
                        IgnorePressure = true,
                        IsHighlighter = false
                    }
                };
                _cursorSelectTool.ShapeStrokeCreated += OnShapeStrokeCreated;
            }
        }

        /// <summary>
        /// Optional cursor per editing mode. The point-erase methods and RemoveCustomCursor look
        /// cursors up here and fall back to the default cursor when none is registered.
        /// </summary>
        private Dictionary<InkPadEditingMode, System.Windows.Input.Cursor> customCursors = new Dictionary<InkPadEditingMode, System.Windows.Input.Cursor>();
        /// <summary>
        /// Scratch attributes overwritten from DefaultDrawingAttributes on every touch down.
        /// </summary>
        private DrawingAttributes draw = new DrawingAttributes();
        /// <summary>
        /// Last shape mode and colours passed to ChangeToShapeMode.
        /// </summary>
        private ShapModeData shapData = default(ShapModeData);
        /// <summary>
        /// Stylus tip transform that SetPenMode applies together with a rectangular tip when pen
        /// mode is on.
        /// </summary>
        public static Matrix PenMatrix = new Matrix(0.7, 1.05, 1.54, 0.7, 0, 0);

        #endregion


        #region Public methods

        /// <summary>
        /// Pen mode uses pressure and a transformed rectangular tip; turning it off restores an
        /// elliptical, untransformed tip with pressure ignored. ChangeToInkMode always turns it
        /// off.
        /// </summary>
        public void SetPenMode(bool isPenMode)
        {
            if (isPenMode)
            {
                DefaultDrawingAttributes.IgnorePressure = false;
                DefaultDrawingAttributes.StylusTip = StylusTip.Rectangle;
                DefaultDrawingAttributes.StylusTipTransform = PenMatrix;
            }
            else
            {
                DefaultDrawingAttributes.IgnorePressure = true;
                DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;
                DefaultDrawingAttributes.StylusTipTransform = Matrix.Identity;
            }
        }

        /// <summary>
        /// Sets the ink colour, and in Shape mode also the shape tool's outline and, if asked, its
        /// fill. _shapeTool must exist whenever the mode is Shape.
        /// </summary>
        public void ChangeColor(Color color, bool changeShapeFillColor = true)
        {
            DefaultDrawingAttributes.Color = color;
            if (InkPadEditingMode == InkPadEditingMode.Shape)
            {
                if (changeShapeFillColor) _shapeTool.Fill = color;
                _shapeTool.DrawingAttributes.Color = color;
            }
        }

        /// <summary>
        /// When IsHighlighter is set, the HighlighterThickness config value is added to both sides:
        /// width 4 with "3" gives 7, and a missing or unparseable value adds 0. The result goes to
        /// the default attributes and to the shape tool if one exists. SetDrawTool's highlight
        /// leaves IsHighlighter false, so this increase applies only after ChangeToHighlighterMode.
        /// </summary>
        public void ChangeThickness(double width, double height)
        {
            if (DefaultDrawingAttributes.IsHighlighter)
            {
                double zoom = 0;
                string zoomStr = ConfigHelper.GetAppConfig("HighlighterThickness");
                if (Double.TryParse(zoomStr, out zoom))
                {

                }
                width += zoom;
                height += zoom;
            }
            DefaultDrawingAttributes.Width = width;
            DefaultDrawingAttributes.Height = height;

            if (_shapeTool != null)
            {
                _shapeTool.DrawingAttributes.Width = width;
                _shapeTool.DrawingAttributes.Height = height;
            }
        }

        /// <summary>
        /// Does nothing unless the mode has a registered cursor. After removing it, the canvas
        /// falls back to the Ink cursor if one is registered, or else turns the custom cursor off.
        /// </summary>
        public void RemoveCustomCursor(InkPadEditingMode mode)
        {
            if (customCursors.ContainsKey(mode))
            {
                customCursors.Remove(mode);

                if (customCursors.ContainsKey(InkPadEditingMode.Ink))
                {
                    UseCustomCursor = true;
                    this.Cursor = customCursors[InkPadEditingMode.Ink];
                }
                else
                {
                    UseCustomCursor = false;
                }
            }
        }

        /// <summary>
        /// Skipped in LowerThird and Sticky modes, which set their own cross cursor. The image
        /// comes from SelectedTool rather than from the mode. If the tool name does not parse,
        /// UseCustomCursor is still switched on but the cursor is left unchanged. The cursor tool
        /// shows its clicked image while pressed.
        /// </summary>
        internal void SetCustomCursor(bool ShowClickedState = false)
        {
            if (InkPadEditingMode == InkPadEditingMode.LowerThird || InkPadEditingMode == InkPadEditingMode.Sticky) return;
            UseCustomCursor = true;
            if (Enum.TryParse(SelectedTool, out EnumDrawTool et))
            {
                string cursorPath;
                switch (et)
                {
                    case EnumDrawTool.pen:
                        cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\pen.png");
                        this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 6, 22);
                        break;
                    case EnumDrawTool.highlight:
                        cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\highlight.png");
                        this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 6, 22);
                        break;
                    case EnumDrawTool.rectangle:
                        cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\cross.png");
                        this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 14, 14);
                        break;
                    case EnumDrawTool.circle:
                        cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\cross.png");
                        this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 14, 14);
                        break;
                    case EnumDrawTool.line:
                        cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\line.png");
                        this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 6, 22);
                        break;
                    case EnumDrawTool.cursor:
                        if (ShowClickedState)
                        {
                            cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\cursorClicked.png");
                            this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 28, 28);
                        }
                        else
                        {
                            cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\cursor.png");
                            this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 20, 20);
                        }

                        break;
                    case EnumDrawTool.eraser:
                        cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\eraser.png");
                        this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 28, 28);
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Copies colour, size, smoothing and highlighter flag from the given attributes, resets
        /// pen mode, then switches to Ink. The stylus tip is not copied.
        /// </summary>
        public void ChangeToInkMode(DrawingAttributes drawingAttributes)
        {
            SetCustomCursor();

            DefaultDrawingAttributes.IsHighlighter = drawingAttributes.IsHighlighter;
            DefaultDrawingAttributes.FitToCurve = drawingAttributes.FitToCurve;
            DefaultDrawingAttributes.Width = drawingAttributes.Width;
            DefaultDrawingAttributes.Height = drawingAttributes.Height;
            DefaultDrawingAttributes.Color = drawingAttributes.Color;
            SetPenMode(false);
            this.InkPadEditingMode = InkPadEditingMode.Ink;
        }

        /// <summary>
        /// Only sets IsHighlighter and switches to Ink; colour and size stay as they are.
        /// </summary>
        public void ChangeToHighlighterMode()
        {
            SetCustomCursor();
            DefaultDrawingAttributes.IsHighlighter = true;
            this.InkPadEditingMode = InkPadEditingMode.Ink;
        }

        /// <summary>
        /// The eraser shape is set first, then the mode passes through None before EraseByPoint.
        /// The double change gets past the setter's same-value check and makes the built-in eraser
        /// pick up the new shape, even if the canvas is already erasing by point.
        /// </summary>
        public void ChangeToPointEraseMode(StylusShape stylusShape)
        {
            if (customCursors.ContainsKey(InkPadEditingMode.EraseByPoint))
            {
                UseCustomCursor = true;
                this.Cursor = customCursors[InkPadEditingMode.EraseByPoint];
            }
            else
            {
                UseCustomCursor = false;
            }
            EraserShape = stylusShape;

            this.InkPadEditingMode = InkPadEditingMode.None;
            this.InkPadEditingMode = InkPadEditingMode.EraseByPoint;
        }

        /// <summary>
        /// Same as the other overload, but builds an elliptical eraser from the given width, height
        /// and rotation.
        /// </summary>
        public void ChangeToPointEraseMode(double width, double height, double rotation)
        {
            if (customCursors.ContainsKey(InkPadEditingMode.EraseByPoint))
            {
                UseCustomCursor = true;
                this.Cursor = customCursors[InkPadEditingMode.EraseByPoint];
            }
            else
            {
                UseCustomCursor = false;
            }

            EraserShape = new EllipseStylusShape(width, height, rotation);

            this.InkPadEditingMode = InkPadEditingMode.None;
            this.InkPadEditingMode = InkPadEditingMode.EraseByPoint;
        }

        /// <summary>
        /// Assigns the mode only when it differs, and makes sure the marquee tool exists, since the
        /// CursorSelect, Sticky and LowerThird modes all depend on it.
        /// </summary>
        public void ChangeToCursorSelectMode()
        {

            SetCustomCursor();
            if (!(this.InkPadEditingMode == InkPadEditingMode.CursorSelect))
            {
                this.InkPadEditingMode = InkPadEditingMode.CursorSelect;
            }
            CreateCursorSelectDrawTool();
        }

        public void ChangeToDragMode()
        {
            UseCustomCursor = true;
            this.Cursor = Cursors.Hand;
            this.InkPadEditingMode = InkPadEditingMode.Drag;
        }

        /// <summary>
        /// Creates the rectangle tool if needed and enters magnifier mode only if that tool exists.
        /// </summary>
        public void ChangeToMagnifierMode()
        {
            UseCustomCursor = false;
            CreateRectangleDrawTool();
            if (_rectangleTool == null) return;
            this.InkPadEditingMode = InkPadEditingMode.Magnifier;
        }

        /// <summary>
        /// ShapeMode.None is ignored entirely: the cursor, tool, saved data and mode all stay
        /// unchanged.
        /// </summary>
        public void ChangeToShapeMode(ShapeMode mode, Color strokeColor, Color fillColor)
        {
            if (mode != ShapeMode.None)
            {
                SetCustomCursor();
                CreateShapeTool(mode, strokeColor, fillColor);
                shapData.Mode = mode;
                shapData.StrokeColor = strokeColor;
                shapData.FillColor = fillColor;
                this.InkPadEditingMode = InkPadEditingMode.Shape;

            }
        }

        /// <summary>
        /// Unsubscribes the old tool before replacing it, so a discarded tool can no longer raise
        /// into the canvas. Width and height are copied crosswise from the defaults, which agree
        /// whenever ChangeThickness has set both to the same value. The fill property data is taken
        /// from the ShapeFillColor string, not from the fillColor argument.
        /// </summary>
        private void CreateShapeTool(ShapeMode mode, Color strokeColor, Color fillColor)
        {
            if (_shapeTool != null)
            {
                _shapeTool.ShapeStrokeCreated -= OnShapeStrokeCreated;
            }
            switch (mode)
            {
                case ShapeMode.None:
                    return;
                case ShapeMode.Line:
                    _shapeTool = new LineTool
                    {
                        Fill = fillColor
                    };
                    break;
                case ShapeMode.Rectangle:
                    _shapeTool = new RectangleTool
                    {
                        Fill = fillColor
                    };
                    break;
                case ShapeMode.Ellipse:
                    _shapeTool = new EllipseTool
                    {
                        Fill = fillColor
                    };
                    break;
            }
            _shapeTool.DrawingAttributes = new DrawingAttributes
            {
                FitToCurve = false,
                Color = strokeColor,
                IsHighlighter = false,
                Height = DefaultDrawingAttributes.Width,
                Width = DefaultDrawingAttributes.Height,
                IgnorePressure = true
            };
            _shapeTool.DrawingAttributes.AddPropertyData(Launcher.Studio.Common.Global.FillColorId, ShapeFillColor);
            _shapeTool.ShapeStrokeCreated += OnShapeStrokeCreated;
        }

        /// <summary>
        /// Creates the magnifier's rectangle tool once: black, 1 DIP, dashed 7 on and 5 off, with a
        /// transparent fill; it is subscribed at creation only.
        /// </summary>
        private void CreateRectangleDrawTool()
        {
            if (_rectangleTool == null)
            {
                DoubleCollection myDoubleCollection = new DoubleCollection();
                //This collection consists of 2 values meaning how long the line will be then how long the space will be
                myDoubleCollection.Add(2);
                myDoubleCollection.Add(2);

                //This dash style is the collection above
                var customDashStyle = new DashStyle();
                customDashStyle.Dashes = myDoubleCollection;
                customDashStyle.Offset = 0; //This is where we change the speed of the "marching" lines
                _rectangleTool = new RectangleTool
                {
                    DashStyle = new DashStyle((new[] { 7.0, 5.0 }), 0),
                    Fill = Colors.Transparent,
                    DrawingAttributes = new DrawingAttributes
                    {
                        Color = Colors.Black,
                        FitToCurve = false,
                        Height = 1,
                        Width = 1,
                        IgnorePressure = true,
                        IsHighlighter = false
                    }
                };
                _rectangleTool.ShapeStrokeCreated += OnShapeStrokeCreated;
            }
        }

        #endregion

        public struct ShapModeData
        {
            public ShapeMode Mode { get; set; }
            public Color StrokeColor { get; set; }
            public Color FillColor { get; set; }
        }

        /// <summary>
        /// Raises the cancelable event if anyone listens and returns the resulting Cancel flag;
        /// with no listeners it returns whatever Cancel the arguments started with.
        /// </summary>
        internal bool OnStrokeAddingOrRemoving(object sender, StrokeAddingOrRemovingEventArgs args)
        {
            if (StrokeAddingOrRemoving != null)
            {
                StrokeAddingOrRemoving(sender, args);
            }
            return args.Cancel;
        }

        public void OnStrokeSelectionChanged(object sender, Boolean args)
        {
            if (StrokeSelectionChanged != null)
            {
                StrokeSelectionChanged(sender, args);
            }
        }

        /// <summary>
        /// Restarts the thumbnail timer immediately on the calling thread.
        /// </summary>
        private void refreshThumb()
        {
            Global.StopGetThumbnailTimer();
            Global.StartGetThumbnailTimer();
        }

        /// <summary>
        /// Waits on a worker thread and then restarts the thumbnail timer on the application
        /// dispatcher, unless a scene switch is in progress. Each call schedules its own restart,
        /// so rapid calls produce several restarts.
        /// </summary>
        private void refreshThumb(int delay)
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(delay);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if(Global.IsSwitchingScene==false)
                    {
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                    }
                });
            });
        }
        /// <summary>
        /// Dispatches global commands by type. It runs only while the canvas is loaded, and
        /// exceptions are logged.
        /// </summary>
        private void OnGlobalSubscribe(GlobalEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    if (args.CommandType == EnumCommandType.EnterLowerThirdMode)
                    {
                        // EnterLowerThirdMode is ignored while a lower third is already set, so
                        // the property holds at most one.
                        if (LowerThird == null)
                        {

                            UseCustomCursor = true;
                            // Cursor select is entered first so the marquee tool exists; then both
                            // the chosen tool and the mode become LowerThird, and a cross cursor
                            // replaces the tool cursor.
                            ChangeToCursorSelectMode();
                            currentToolMode = InkPadEditingMode.LowerThird;
                            InkPadEditingMode = InkPadEditingMode.LowerThird;
                            string cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\cross.png");
                            this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 14, 14);
                            if (args.Parameters!=null && args.Parameters is LowerThridStyleMode)
                            {
                                newLowerThirdStyle = args.Parameters as LowerThridStyleMode;
                            }
                        }

                    }
                    else if (args.CommandType == EnumCommandType.EnterStickyMode)
                    {
                        UseCustomCursor = true;
                        ChangeToCursorSelectMode();
                        currentToolMode = InkPadEditingMode.Sticky;
                        InkPadEditingMode = InkPadEditingMode.Sticky;
                        string cursorPath = StudioResources.UserControls.MouseManager.GetAbsolutePath(@"Images\Cursors\cross.png");
                        this.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(cursorPath, 14, 14);
                    }
                    else if (args.CommandType == EnumCommandType.ExitLowerThirdMode)
                    {
                        // Leaving lower-third mode acts only if that mode is in effect, whereas
                        // ExitStickyMode below always returns to cursor select.
                        if (InkPadEditingMode == InkPadEditingMode.LowerThird)
                        {
                            currentToolMode = InkPadEditingMode.CursorSelect;
                            InkPadEditingMode = currentToolMode;
                            SetCustomCursor();
                        }
                    }
                    else if (args.CommandType == EnumCommandType.ExitStickyMode)
                    {
                        currentToolMode = InkPadEditingMode.CursorSelect;
                        InkPadEditingMode = currentToolMode;
                        SetCustomCursor();
                    }
                    else if (args.CommandType == EnumCommandType.AddBackgroundLayer)
                    {
                        // Existing background views are removed from the end backwards so the
                        // indices stay valid. The new background, if its file exists, is inserted
                        // at index 0 (the bottom layer) at (3,3). With a missing file, the old
                        // background is removed and none is added.
                        for (int i = Children.Count - 1; i >= 0; i--) // for safty
                        {
                            if (Children[i] as IView != null && (Children[i] as IView).TypeOfView == ViewType.BackgroundView)
                            {
                                Children.Remove(Children[i]);
                            }
                        }
                        if (args.Parameters != null)
                        {
                            var bgFile = args.Parameters.ToString();
                            if (File.Exists(bgFile))
                            {
                                ImageView view = new ImageView(this, bgFile);
                                view.TypeOfView = ViewType.BackgroundView;
                                view.Position = new Point(3, 3);
                                Children.Insert(0, view);
                                if (AddNewImageEvent != null)
                                {
                                    AddNewImageEvent(null, view);
                                }
                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.SetLockForLayer)
                    {
                        if (args.Parameters != null)
                        {
                            // Locking disables the view and hides the adorner if it shows that
                            // view. Unlocking enables the view and selects it again. Exceptions in
                            // this branch are swallowed.
                            try
                            {
                                if (args.Parameters is LayerInfo == true)
                                {
                                    LayerInfo layerinfo = args.Parameters as LayerInfo;
                                    IView child = FindChildrenByID(layerinfo.ViewID);
                                    if (child != null)
                                    {
                                        child.IsLocked = layerinfo.IsLock;
                                        if (child.IsLocked == true)
                                            (child as UIElement).IsEnabled = false;
                                        else
                                            (child as UIElement).IsEnabled = true;
                                        if (child.IsLocked)
                                        {
                                            if (CursorAdorner.Visibility == Visibility.Visible && CursorAdorner.SelectableViewContainer != null && CursorAdorner.SelectableViewContainer.ViewID == child.ViewID)
                                            {
                                                CursorAdorner.Hide(false);
                                            }
                                        }
                                        else
                                        {
                                            CursorAdorner.ShowView(child, true);
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }

                    }
                    else if (args.CommandType == EnumCommandType.SetVisableForLayer)
                    {
                        if (args.Parameters != null)
                        {
                            try
                            {
                                if (args.Parameters is LayerInfo == true)
                                {
                                    LayerInfo layerinfo = args.Parameters as LayerInfo;
                                    IView child = FindChildrenByID(layerinfo.ViewID);
                                    if (child != null)
                                    {
                                        // Hidden, rather than Collapsed, keeps the view's layout
                                        // space while it is invisible.
                                        child.IsVisable = layerinfo.IsVisable;
                                        if (child.IsVisable == true)
                                            (child as UIElement).Visibility = Visibility.Visible;
                                        else
                                            (child as UIElement).Visibility = Visibility.Hidden;
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }

                    }
                    else if (args.CommandType == EnumCommandType.SetLayerDescription)
                    {
                        if (args.Parameters != null)
                        {
                            try
                            {
                                if (args.Parameters is LayerInfo == true)
                                {
                                    LayerInfo layerinfo = args.Parameters as LayerInfo;
                                    IView child = FindChildrenByID(layerinfo.ViewID);
                                    if (child != null)
                                    {
                                        // An empty or null description is replaced by
                                        // Global.layerNUllName so the layer keeps a label.
                                        if (string.IsNullOrEmpty(layerinfo.Description))
                                            child.Description = Global.layerNUllName;
                                        else
                                            child.Description = layerinfo.Description;
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.AddImageFile)
                    {
                        // The image view joins Children at once, inset by the corner thumb width.
                        // AddNewImageEvent waits for ImageView_OpenCompletedEvent, which reports
                        // whether the file opened.
                        ImageEntityModel imgModel = args.Parameters as ImageEntityModel;
                        if (imgModel != null)
                        {
                            ImageView item = new ImageView(this, imgModel);
                            item.OpenCompletedEvent += ImageView_OpenCompletedEvent;
                            item.Position = new Point(CursorSelectionBox.CornerThumbWidthValue, CursorSelectionBox.CornerThumbWidthValue);
                            item.TypeOfView = ViewType.ImageView;

                            Children.Add(item);
                        }

                    }
                    else if (args.CommandType == EnumCommandType.MoveLayerUp)
                    {
                        if (args.Parameters != null)
                        {
                            try
                            {
                                if (args.Parameters is LayerInfo == true)
                                {
                                    LayerInfo layerinfo = args.Parameters as LayerInfo;
                                    MoveLayerUP(layerinfo.ViewID);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.MovewLayerDown)
                    {
                        if (args.Parameters != null)
                        {
                            try
                            {
                                if (args.Parameters is LayerInfo == true)
                                {
                                    LayerInfo layerinfo = args.Parameters as LayerInfo;
                                    MoveLayerDown(layerinfo.ViewID);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.SelectedLayerChanged)
                    {
                        // A null parameter clears the selection. Otherwise the parameter's text
                        // must parse as a Guid. If the view is found outside CursorSelect, setting
                        // SelectedTool switches to the cursor tool through OnSelectedToolChanged
                        // before the view is selected.
                        if (args.Parameters == null)
                        {
                            CursorAdorner.Hide(true);
                        }
                        else
                        {
                            Guid selectedID = Guid.Empty;
                            if (Guid.TryParse(args.Parameters.ToString(), out selectedID))
                            {
                                var selectedView = FindChildrenByID(selectedID);
                                if (selectedView != null)
                                {
                                    if (!(InkPadEditingMode == InkPadEditingMode.CursorSelect))
                                    {
                                        SelectedTool = EnumDrawTool.cursor.ToString();
                                    }
                                    CursorAdorner.ShowView(selectedView, false);
                                }
                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.MoveLayerToBottom)
                    {
                        if (args.Parameters != null)
                        {
                            try
                            {
                                if (args.Parameters is LayerInfo == true)
                                {
                                    LayerInfo layerinfo = args.Parameters as LayerInfo;
                                    MoveLayerToBottom(layerinfo.ViewID);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.MoveLayerToTop)
                    {
                        if (args.Parameters != null)
                        {
                            try
                            {
                                if (args.Parameters is LayerInfo == true)
                                {
                                    LayerInfo layerinfo = args.Parameters as LayerInfo;
                                    MoveLayerToTop(layerinfo.ViewID);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.DragLayerToIndex)
                    {
                        if (args.Parameters != null)
                        {
                            // The drop index is read before the dragged view is removed. With
                            // [A,B,C,D], dragging B onto D gives index 3, then [A,C,D], then
                            // [A,C,D,B], so B ends up above D. Dragging D onto B gives index 1,
                            // then [A,B,C], then [A,D,B,C], so D ends up below B.
                            DragLayerParameter layerParameter = args.Parameters as DragLayerParameter;
                            if (layerParameter != null)
                            {
                                var dragLayer = FindChildrenByID(layerParameter.DragLayerId);
                                var dropLayer = FindChildrenByID(layerParameter.DropLayerId);
                                if (dragLayer != null && dropLayer != null)
                                {
                                    int insI = Children.IndexOf(dropLayer as UIElement);

                                    Children.Remove(dragLayer as UIElement);
                                    Children.Insert(insI, dragLayer as UIElement);

                                }
                            }

                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnGlobalSubscribe error: " + ex);
            }

        }

        /// <summary>
        /// A non-null sender means the image opened: listeners hear about it and the thumbnail
        /// refreshes after 20 ms. A null sender means the file failed to open: the view is removed
        /// and OpenErrorEvent reports its source path.
        /// </summary>
        private void ImageView_OpenCompletedEvent(object sender, ImageView e)
        {
            if (sender != null)
            {
                if (AddNewImageEvent != null)
                {
                    AddNewImageEvent(null, e);
                }
                refreshThumb(20);
            }
            else
            {
                Children.Remove(e);
                //show null image file
                if (OpenErrorEvent != null)
                {
                    OpenErrorEvent(null, e.ImageInfo.SourcePath);
                }
            }
        }

        /// <summary>
        /// Adds an image view on top of the layers without positioning it or raising any event.
        /// </summary>
        public ImageView AddNewImage(ImageEntityModel entityModel)
        {
            ImageView viewContainer = new ImageView(this, entityModel);
            Children.Add(viewContainer);

            return viewContainer;
        }

        /// <summary>
        /// Appends a background-typed image at the top of Children, unlike the AddBackgroundLayer
        /// command, which inserts at index 0.
        /// </summary>
        public ImageView AddBgImage(ImageEntityModel entityModel)
        {
            ImageView viewContainer = new ImageView(this, entityModel);
            viewContainer.TypeOfView = ViewType.BackgroundView;
            Children.Add(viewContainer);

            return viewContainer;
        }

        /// <summary>
        /// Returns null when the file is missing. Otherwise it appends a background-typed view at
        /// (3,3) and records the original file name when the view has image info.
        /// </summary>
        public ImageView AddBgImage(string bgPath, string originalFileName)
        {
            if (File.Exists(bgPath))
            {
                ImageView viewContainer = new ImageView(this, bgPath);
                viewContainer.TypeOfView = ViewType.BackgroundView;
                if (viewContainer.ImageInfo != null)
                {
                    viewContainer.ImageInfo.OriginalFileName = originalFileName;
                }
                viewContainer.Position = new Point(3, 3);
                Children.Add(viewContainer);
                return viewContainer;
            }
            return null;
        }

        /// <summary>
        /// Later children are drawn above earlier ones, so moving up means index + 1: [A,B,C] with
        /// B becomes [A,C,B]. The top view stays in place.
        /// </summary>
        private void MoveLayerUP(Guid id)
        {
            IView child = FindChildrenByID(id);
            int index = Children.IndexOf(child as UIElement);
            if (index < Children.Count - 1)
            {
                Children.Remove(child as UIElement);
                Children.Insert(index + 1, child as UIElement);
            }
        }

        /// <summary>
        /// Moves a view one layer down: [A,B,C] with B becomes [B,A,C]. A view already at index 0
        /// stays in place.
        /// </summary>
        private void MoveLayerDown(Guid id)
        {
            IView child = FindChildrenByID(id);
            int index = Children.IndexOf(child as UIElement);
            if (index > 0)
            {
                Children.Remove(child as UIElement);
                Children.Insert(index - 1, child as UIElement);
            }
        }

        private void MoveLayerToBottom(Guid id)
        {
            IView child = FindChildrenByID(id);
            int index = Children.IndexOf(child as UIElement);
            if (index >= 0)
            {
                Children.Remove(child as UIElement);
                Children.Insert(0, child as UIElement);
            }
        }

        /// <summary>
        /// After the removal Count is one smaller, so inserting at Count appends the view as the
        /// top layer.
        /// </summary>
        private void MoveLayerToTop(Guid id)
        {
            IView child = FindChildrenByID(id);
            int index = Children.IndexOf(child as UIElement);
            if (index >= 0)
            {
                Children.Remove(child as UIElement);
                Children.Insert(Children.Count, child as UIElement);
            }
        }

        /// <summary>
        /// Returns the first IView child with the given ID, in layer order, or null.
        /// </summary>
        private IView FindChildrenByID(Guid id)
        {
            foreach (object o in Children)
            {
                if (o is IView)
                {
                    IView item = o as IView;
                    if (item.ViewID == id)
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every IView child from the end backwards, leaving any other children. ShareList,
        /// VideoList, StickyEntityList and the LowerThird field are not touched, and no events are
        /// raised.
        /// </summary>
        public void ClearAllViews()
        {
            for (int i = Children.Count - 1; i >= 0; i--) //clear from the end for removing items info
            {
                if (Children[i] as IView != null)
                {
                    Children.Remove(Children[i]);
                }
            }
        }
    }
}
