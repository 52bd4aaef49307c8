using System.Windows;
using System.Windows.Media;

namespace Launcher.Studio.Annotation
{
    public static class Extensions
    {
        /// <summary>
        /// The matrix that maps the start rectangle onto the end rectangle.
        /// </summary>
        public static Matrix GetTransformFromRectToRect(Rect start, Rect end)
        {
            Matrix matrix = Matrix.Identity;
            matrix.Translate(-start.X, -start.Y);
            matrix.Scale(end.Width / start.Width, end.Height / start.Height);
            matrix.Translate(end.X, end.Y);
            return matrix;
        }
    }
}
