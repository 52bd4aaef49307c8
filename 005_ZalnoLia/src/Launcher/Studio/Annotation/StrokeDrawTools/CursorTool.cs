using Launcher.Studio.Annotation.ShapeStrokes;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;

namespace Launcher.Studio.Annotation.StrokeDrawTools
{
    /// <summary>
    /// Draws the dashed selection rectangle; reports the rectangle (or the click) when the mouse is released.
    /// </summary>
    public class CursorTool : DrawTool
    {
        protected override ShapeStroke CreateStroke(StylusPointCollection points, DrawingAttributes attributes)
        {
            CursorStroke stroke = new CursorStroke(points, attributes);
            stroke.DashStyle = DashStyle;
            return stroke;
        }

        public override void OnMouseMove(InkPadCanvas canvas, Point point)
        {
            if (canvas.InkPadEditingMode == InkPadEditingMode.Sticky)
            {
                EndPoint = point;
                StylusPointCollection points = new StylusPointCollection();
                points.Add(new StylusPoint(StartPoint.X, StartPoint.Y));
                points.Add(new StylusPoint(EndPoint.X, EndPoint.Y));
                canvas.UpdateSelectableViewContainer(points);
                return;
            }
            base.OnMouseMove(canvas, point);
        }

        public override void OnMouseUp(InkPadCanvas canvas, Point point)
        {
            EndPoint = point;
            RemoveTempStroke(canvas);
            RaiseShapeStrokeCreated(NewStroke());
        }
    }
}
