/*
 * Holds one annotation page: its ink strokes, the views and layer descriptions on it, a transform
 * matrix, and undo and redo stacks of UndoRedoItems. Recording a new action clears redo history.
 * Undo moves an item from the undo stack to the redo stack, and redo moves it back without
 * clearing redo. Change events tell listeners when the matrix or either stack changes. Clone
 * copies the strokes and turns each live view into a LayerInfo description, and Dispose clears
 * everything and releases the stroke collection.
 */
using Launcher.Studio.Models;
using Launcher.Studio.Views;
using Launcher.Studio.Views.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace Launcher.Studio.ViewModels.Annotation
{
    /// <summary>
    /// This class represents a "page" of annotation strokes and all the shapes and video overlays
    /// that can accompany a presentation slide.
    /// </summary>
    public class Clip: IDisposable,ICloneable
    {
        /// <summary>
        /// Capacity passed to both UndoRedoStack instances when they are created.
        /// </summary>
        private int undoCount = 100;

        #region Events 

        /// <summary>
        /// Event triggered when matrix has been changed
        /// </summary>
        internal event EventHandler MatrixChanged;

        /// <summary>
        /// Event triggered when Undo list is changed
        /// </summary>
        internal event EventHandler UndoListChanged;

        /// <summary>
        /// Event triggered when Redo list is changed
        /// </summary>
        internal event EventHandler RedoListChanged;
       
        #endregion

        #region Properties

        #region List properties

        private List<StickyEntityModel> _stickyEntityList = null;

        /// <summary>
        /// Annotation Stickies list
        /// </summary>
        internal List<StickyEntityModel> StickyEntityList
        {
            // Created on first read, so this getter never returns null, even after null is
            // assigned.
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

        private LowerThirdView _lowerThird = null;

        internal LowerThirdView LowerThird
        {
            get { return _lowerThird; }
            set { _lowerThird = value; }
        }

        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing these live view lists; like StickyEntityList,
        /// it is created on first read.
        /// </summary>
        [NonSerialized()]
        private List<ShareView> _sharelist = null;
        /// <summary>
        /// Share List
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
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

        /// <summary>
        /// Created lazily, like ShareList, so callers can add to it without a null check.
        /// </summary>
        [NonSerialized()]
        private List<VideoView> _videolist = null;

        /// <summary>
        /// Video List
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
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
        /// View List
        /// </summary>
        [NonSerialized()]
        private List<IView> _Viewlist = new List<IView>();
        /// <summary>
        /// Holds the live views of the page. Clone reads this list to build LayerInfo entries, but
        /// unlike the lazy lists it can become null if null is assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<IView> Viewlist
        {
            get { return _Viewlist; }
            set { _Viewlist = value; }
        }

        private List<LayerInfo> _LayerList = new List<LayerInfo>();

        public List<LayerInfo> LayerList
        {
            get { return _LayerList; }
            set { _LayerList = value; }
        }
        #endregion

        #region Strokes and Surface Related Properties

        private StrokeCollection _Strokes = null;

        /// <summary>
        /// Gets the strokes contained in this page.
        /// </summary>
        internal StrokeCollection Strokes
        {
            get { return _Strokes; }
            set { _Strokes = value; }
        }

        private List<string> _strokesIdList;
        /// <summary>
        /// Id list of strokes that belong to this clip
        /// </summary>
        public List<string> StrokesIdList
        {
            // Created on first read, so the getter never returns null.
            get
            {
                if (_strokesIdList == null)
                {
                    _strokesIdList = new List<string>();
                }
                return _strokesIdList;
            }
            set { _strokesIdList = value; }
        }

        /// <summary>
        /// Gets or sets the unique identifier of the page.
        /// </summary>
        public Guid ID { get; set; }

        private Matrix _Matrix = System.Windows.Media.Matrix.Identity;

        /// <summary>
        /// Gets or sets the matrix index for this page. The matrix controls the annotation surface rotation, 
        /// panning offset and zooming.
        /// </summary>
        public Matrix Matrix
        {
            get { return _Matrix; }
            set 
            { 
                // Raised with this clip as the sender, unlike the undo and redo events, which pass
                // null for both arguments.
                _Matrix = value;
                if (MatrixChanged != null)
                {
                    MatrixChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Strokes Rect
        /// </summary>
        public string Rect { get; set; }

        /// <summary>
        /// Gets the number of annotations in this page.
        /// </summary>
        public int Count
        {
            // Valid only before Dispose, which sets the stroke collection to null.
            get { return _Strokes.Count; }
        }

        #endregion

        #endregion

        #region Undo and Redo
        private UndoRedoStack<UndoRedoItems> UndoList;
        private UndoRedoStack<UndoRedoItems> RedoList;

        private bool disposed = false;
        #endregion

        /// <summary>
        /// Constructs a clip/page.
        /// </summary>
        public Clip(bool sync = true)
        {
            // Each clip gets a fresh Guid; the sync argument is not used here.
            this.ID = Guid.NewGuid();
            _Strokes = new StrokeCollection();
            UndoList = new UndoRedoStack<UndoRedoItems>(undoCount);
            RedoList = new UndoRedoStack<UndoRedoItems>(undoCount);
        }

        public Clip()
        {
            // Sets up the same state as the other constructor. `new Clip()` resolves to this
            // overload.
            this.ID = Guid.NewGuid();
            _Strokes = new StrokeCollection();
            UndoList = new UndoRedoStack<UndoRedoItems>(undoCount);
            RedoList = new UndoRedoStack<UndoRedoItems>(undoCount);
        }

        /// <summary>
        /// Clears the strokes and the undo/redo history of the page.
        /// </summary>
        public void Clear()
        {
            // Clears strokes and both stacks, then raises both change events so that bound undo
            // and redo buttons refresh.
            this._Strokes.Clear();
            this.UndoList.Clear();
            this.RedoList.Clear();
            if (this.RedoListChanged != null) RedoListChanged(null, null);
            if (this.UndoListChanged != null) UndoListChanged(null, null);
        }

        public void ClearUndoRedo()
        {
            this.UndoList.Clear();
            this.RedoList.Clear();
            if (this.RedoListChanged != null) RedoListChanged(null, null);
            if (this.UndoListChanged != null) UndoListChanged(null, null);
        }

        #region AddToUndolist
        /// <summary>
        /// A normal action (isUndoAdd false) clears the redo stack first, because redoing after a
        /// new edit would replay outdated state. RedoExecute passes true so the remaining redo
        /// items survive.
        /// </summary>
        public void AddToUndolist(UndoRedoItems strokes, bool isUndoAdd = false)
        {
            if (!isUndoAdd)
            {
                this.RedoList.Clear();
                if (this.RedoListChanged != null) RedoListChanged(null, null);
            }
            this.UndoList.Push(strokes);
            if (this.UndoListChanged != null) UndoListChanged(null, null);
        }

        public void AddToRedolist(UndoRedoItems strokes)
        {
            this.RedoList.Push(strokes);
            if (this.RedoListChanged != null) RedoListChanged(null, null);
        }
        #endregion

        #region UndoExecute

        /// <summary>
        /// Pops the newest undo item and pushes it onto the redo stack. It returns that item for
        /// the caller to reverse, or null when nothing is left to undo.
        /// </summary>
        public UndoRedoItems UndoExecute()
        {
            if (this.CanUndo)
            {
                UndoRedoItems strokes = this.UndoList.Pop();
                this.AddToRedolist(strokes);
                return strokes;
            }
            else
                return null;
        }

        /// <summary>
        /// Pops the newest redo item back onto the undo stack and returns it for reapplying, or
        /// null when the redo stack is empty.
        /// </summary>
        public UndoRedoItems RedoExecute()
        {
            if (this.CanRedo)
            {
                UndoRedoItems strokes = this.RedoList.Pop();
                this.AddToUndolist(strokes, true);
                return strokes;
            }
            else
                return null;
        }

        /// <summary>
        /// Reflects whether the undo stack holds any item.
        /// </summary>
        public bool CanUndo
        {
            get
            {
                if (this.UndoList.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        public bool CanRedo
        {
            get
            {
                if (this.RedoList.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Dispose all Strokes
        /// </summary>
        public void Dispose()
        {
            // The disposed flag makes a second call a no-op. Clear runs before the strokes are set
            // to null, so listeners still get the stack change events.
            if (disposed)
            {
                return;
            }

            disposed = true;

            this.Clear();

            _Strokes = null;
        }

        #region ICloneable Members

        public object Clone()
        {
            // StrokeCollection.Clone makes a deep copy of the strokes, so ink changes in the copy
            // do not touch this page.
            Clip clip = new Clip();
            clip.Strokes = this.Strokes.Clone();

            //unobstructedlive 共用的layout控件列表 clone后与之前对象必须保持同一对象，不用另外再复制一个；

            if (Viewlist.Count!=0)
            {
                // Each live view becomes a LayerInfo with a fresh ViewID and its type, lock state,
                // visibility, description and model object. The views themselves stay out of the
                // clone's Viewlist. Sticky notes and text views share one case, and unhandled view
                // types leave ViewObject unset.
                foreach (var item in Viewlist)
                {
                    LayerInfo layerinfo = new LayerInfo();
                    layerinfo.ViewID = Guid.NewGuid();
                    layerinfo.TypeOfLayer = item.TypeOfView.ToString();
                    layerinfo.IsLock = item.IsLocked;
                    layerinfo.IsVisable = item.IsVisable;

                    layerinfo.Description = item.Description;
                    switch (item.TypeOfView)
                    {
                        case ViewType.StickyNoteView:
                        case ViewType.TextView:
                            StickyView stickyview = item as StickyView;
                            layerinfo.ViewObject = stickyview.GetEntityModel();
                            break;
                        case ViewType.VideoView:
                            VideoView videoview = item as VideoView;
                            layerinfo.ViewObject = videoview.VideoInfo;
                            break;
                        case ViewType.LowerThirdView:
                            LowerThirdView lowerthirdview = item as LowerThirdView;
                            layerinfo.ViewObject = lowerthirdview.GetEntityModel();
                            break;
                        case ViewType.ShareView:
                            ShareView sharev = item as ShareView;
                            layerinfo.ViewObject = sharev.ShareInfo;
                            if (sharev.ShareInfo != null)
                                layerinfo.IsShareScreen = sharev.ShareInfo.IsShareScreen;
                            break;
                        case ViewType.ImageView:
                            ImageView image = item as ImageView;
                            layerinfo.ViewObject = image.ImageInfo;
                            break;
                        case ViewType.BackgroundView:
                            ImageView bgView = item as ImageView;
                            layerinfo.ViewObject = bgView.ImageInfo;
                            break;
                        default:
                            break;
                    }
                    clip.LayerList.Add(layerinfo);
                }
            }
            else if (LayerList.Count != 0)
            {
                // When there are no live views, the clone gets this clip's LayerList object itself
                // rather than a copy, so later changes to it show up in both clips.
                clip.LayerList = LayerList;
                
            }
         
            return clip;
        }
        #endregion
    }
}
