using Launcher.Studio.Annotation.ShapeStrokes;
using System.Windows.Ink;
using System.Windows.Input;

namespace Launcher.Studio.Annotation.StrokeDrawTools
{
    public class EllipseTool : DrawTool
    {
        protected override ShapeStroke CreateStroke(StylusPointCollection points, DrawingAttributes attributes)
        {
            EllipseStroke stroke = new EllipseStroke(points, attributes);
            return stroke;
        }
    }
}
