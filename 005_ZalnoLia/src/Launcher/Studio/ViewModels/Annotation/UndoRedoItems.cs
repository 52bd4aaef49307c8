/*
 * Describes one undoable annotation change: strokes added or removed, a stroke selection
 * transform, UI elements added or removed, an element transform, or an added image. Each
 * constructor fills only the fields for its kind and sets ItemType, so consumers read the matching
 * fields while the rest stay null or default. ImageEntity and TransformProperty are plain data
 * holders, one for an image's placement and path and one for an element's size and margin.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Ink;

namespace Launcher.Studio.ViewModels.Annotation
{
    public class ImageEntity
    {
        public double height;
        public double width;
        public double top;
        public double left;
        public string path;
    }
    public class TransformProperty
    {
        public double height;
        public double width;
        public Thickness marginLoc;
    }
    public class UndoRedoItems
    {
        public StrokeCollection AddedStrokes { get; set; }
        public StrokeCollection RemovedStrokes { get; set; }

        public ImageEntity AddedImage { get; set; }
        public ImageEntity RemovedImage { get; set; }

        public UIElement AddedItem { get; set; }
        public UIElement RemovedItem { get; set; }
        public TransformProperty AddedProp { get; set; }
        public TransformProperty RemoveProp { get; set; }
        public UndoRedoType ItemType { get; set; }
        internal StrokeCollection SelectionStrokes 
        { 
            get 
            { 
                return _selectionStrokes; 
            } 
            set 
            { 
                _selectionStrokes = value; 
            } 
        }
        internal Rect NewRect 
        { 
            get 
            { 
                return _newRect; 
            } 
            set 
            { 
                _newRect = value; 
            } 
        }
        internal Rect OldRect 
        { 
            get 
            { 
                return _oldRect; 
            } 
            set 
            { 
                _oldRect = value;
            } 
        }
        internal Matrix DeltaMatrix 
        { 
            get 
            { 
                return _deltaMatrix; 
            } 
            set 
            { 
                _deltaMatrix = value; 
            } 
        }

        private StrokeCollection _selectionStrokes;
        private Rect _newRect;
        private Rect _oldRect;
        /// <summary>
        /// Defaults to identity, so entries not built by the selection-transform constructor carry
        /// a transform that changes nothing.
        /// </summary>
        private Matrix _deltaMatrix = Matrix.Identity;  

        public UndoRedoItems(StrokeCollection added, StrokeCollection removed)
        {
            AddedStrokes = added;
            RemovedStrokes = removed;
            ItemType = UndoRedoType.AddOrRemove;
        }

        /// <summary>
        /// Records a stroke selection together with its new and old bounds and the matrix applied
        /// between them.
        /// </summary>
        public UndoRedoItems(StrokeCollection selection, Rect newrect, Rect oldrect, Matrix delta)
        {
            _selectionStrokes = selection;
            _newRect = newrect;
            _oldRect = oldrect;
            _deltaMatrix = delta;
            ItemType = UndoRedoType.Transformed;
        }

        public UndoRedoItems(UIElement added, UIElement removed)
        {
            AddedItem = added;
            RemovedItem = removed;
            ItemType = UndoRedoType.AddOrRemovedItem;
        }

        /// <summary>
        /// Also tagged Transformed, like the stroke selection constructor. Here AddedProp and
        /// RemoveProp hold two size-and-margin states of AddedItem while the selection fields stay
        /// null, so the filled fields tell the two kinds apart.
        /// </summary>
        public UndoRedoItems(UIElement added, TransformProperty addedProp, TransformProperty removedProp)
        {
            AddedItem = added;
            AddedProp = addedProp;
            RemoveProp = removedProp;
            ItemType = UndoRedoType.Transformed;
        }

        /// <summary>
        /// Only AddedImage is set; RemovedImage stays null for this kind.
        /// </summary>
        public UndoRedoItems(ImageEntity image)
        {
            AddedImage = image;
            ItemType = UndoRedoType.AddOrRemoveImage;
        }
    }
}
