using Launcher.Studio.Annotation.ShapeStrokes;
using System.Windows.Ink;
using System.Windows.Input;

namespace Launcher.Studio.Annotation.StrokeDrawTools
{
    public class RectangleTool : DrawTool
    {
        protected override ShapeStroke CreateStroke(StylusPointCollection points, DrawingAttributes attributes)
        {
            RectangleStroke stroke = new RectangleStroke(points, attributes);
            stroke.DashStyle = DashStyle;
            return stroke;
        }
    }
}
