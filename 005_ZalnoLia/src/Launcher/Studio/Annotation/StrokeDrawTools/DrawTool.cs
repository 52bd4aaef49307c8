using Launcher.Studio.Annotation.ShapeStrokes;
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Annotation.StrokeDrawTools
{
    /// <summary>
    /// Draws one shape stroke on the canvas between the mouse down and up points.
    /// </summary>
    public abstract class DrawTool
    {
        public event EventHandler<ShapeStrokeCreateEventArgs> ShapeStrokeCreated;

        public DrawingAttributes DrawingAttributes { get; set; }

        public Color Fill { get; set; }

        public DashStyle DashStyle { get; set; }

        public Point StartPoint { get; protected set; }

        public Point EndPoint { get; protected set; }

        /// <summary>
        /// The stroke shown while the mouse moves.
        /// </summary>
        public ShapeStroke TempShapeStroke { get; protected set; }

        public ShapeStroke PersonaShapeStroke { get; protected set; }

        protected abstract ShapeStroke CreateStroke(StylusPointCollection points, DrawingAttributes attributes);

        public virtual void OnMouseDown(InkPadCanvas canvas, Point point)
        {
            RemoveTempStroke(canvas);
            StartPoint = point;
            EndPoint = point;
        }

        public virtual void OnMouseMove(InkPadCanvas canvas, Point point)
        {
            EndPoint = point;
            if (StartPoint == EndPoint)
            {
                return;
            }
            RemoveTempStroke(canvas);
            TempShapeStroke = NewStroke();
            canvas.Strokes.Add(TempShapeStroke);
        }

        public virtual void OnMouseUp(InkPadCanvas canvas, Point point)
        {
            EndPoint = point;
            RemoveTempStroke(canvas);
            if (StartPoint != EndPoint)
            {
                RaiseShapeStrokeCreated(NewStroke());
            }
        }

        public virtual void CloseSelection(InkPadCanvas canvas)
        {
            RemoveTempStroke(canvas);
        }

        public void UpdateSource(ImageSource source, ShapeStroke stroke)
        {
            if (stroke != null)
            {
                stroke.ImgSource = source;
            }
        }

        protected ShapeStroke NewStroke()
        {
            StylusPointCollection points = new StylusPointCollection();
            points.Add(new StylusPoint(StartPoint.X, StartPoint.Y));
            points.Add(new StylusPoint(EndPoint.X, EndPoint.Y));
            ShapeStroke stroke = CreateStroke(points, DrawingAttributes.Clone());
            stroke.FillColor = Fill;
            return stroke;
        }

        protected void RaiseShapeStrokeCreated(ShapeStroke stroke)
        {
            if (ShapeStrokeCreated != null)
            {
                ShapeStrokeCreated(this, new ShapeStrokeCreateEventArgs(stroke));
            }
        }

        protected void RemoveTempStroke(InkPadCanvas canvas)
        {
            if (TempShapeStroke != null && canvas.Strokes.Contains(TempShapeStroke))
            {
                canvas.Strokes.Remove(TempShapeStroke);
            }
            TempShapeStroke = null;
        }
    }
}
