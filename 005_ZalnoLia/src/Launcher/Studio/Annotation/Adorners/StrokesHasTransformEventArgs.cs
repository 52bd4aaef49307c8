/*
 * Holds two stroke collections side by side, a transformed set and an original set; both are given
 * once in the constructor and cannot be reassigned from outside.
 */
using System.Windows.Ink;

namespace Launcher.Studio.Annotation.Adorners
{
    public class StrokesHasTransformEventArgs
    {
        public StrokesHasTransformEventArgs(StrokeCollection transformStrokes,StrokeCollection originalStrokes)
        {
            TransformStrokes = transformStrokes;
            OriginalStrokes = originalStrokes;
        }

        public StrokeCollection TransformStrokes { get; private set; }
        public StrokeCollection OriginalStrokes { get; private set; }
    }
}
