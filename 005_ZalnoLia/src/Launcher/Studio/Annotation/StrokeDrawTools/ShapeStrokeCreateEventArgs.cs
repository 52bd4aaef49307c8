using System;
using System.Windows.Ink;

namespace Launcher.Studio.Annotation.StrokeDrawTools
{
    /// <summary>
    /// The stroke a draw tool has just finished.
    /// </summary>
    public class ShapeStrokeCreateEventArgs : EventArgs
    {
        public ShapeStrokeCreateEventArgs(Stroke stroke)
        {
            Stroke = stroke;
        }

        public Stroke Stroke { get; private set; }
    }
}
