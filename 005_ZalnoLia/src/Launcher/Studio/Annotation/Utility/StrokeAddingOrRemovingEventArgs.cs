using System;
using System.Windows.Ink;

namespace Launcher.Studio.Annotation.Utility
{
    /// <summary>
    /// Strokes about to be added to or removed from the canvas; a handler may set Cancel.
    /// </summary>
    public class StrokeAddingOrRemovingEventArgs : EventArgs
    {
        public StrokeAddingOrRemovingEventArgs(StrokeCollection addedStrokes, StrokeCollection removedStrokes)
        {
            AddedStrokes = addedStrokes;
            RemovedStrokes = removedStrokes;
        }

        public StrokeCollection AddedStrokes { get; private set; }
        public StrokeCollection RemovedStrokes { get; private set; }
        public bool Cancel { get; set; }
    }
}
