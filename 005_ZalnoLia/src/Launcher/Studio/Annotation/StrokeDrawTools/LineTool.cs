using Launcher.Studio.Annotation.ShapeStrokes;
using System.Windows.Ink;
using System.Windows.Input;

namespace Launcher.Studio.Annotation.StrokeDrawTools
{
    public class LineTool : DrawTool
    {
        protected override ShapeStroke CreateStroke(StylusPointCollection points, DrawingAttributes attributes)
        {
            LineStroke stroke = new LineStroke(points, attributes);
            stroke.DashStyle = DashStyle;
            return stroke;
        }
    }
}
