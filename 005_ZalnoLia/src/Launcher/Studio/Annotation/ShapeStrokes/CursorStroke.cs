using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Annotation.ShapeStrokes
{
    /// <summary>
    /// The dashed rectangle of the cursor selection tool.
    /// </summary>
    public class CursorStroke : ShapeStroke
    {
        public CursorStroke(StylusPointCollection pts, DrawingAttributes da)
            : base(pts, da)
        {
        }

        public DashStyle DashStyle { get; set; }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            if (StylusPoints.Count >= 2)
            {
                Pen pen = new Pen(new SolidColorBrush(drawingAttributes.Color), drawingAttributes.Width);
                if (DashStyle != null)
                {
                    pen.DashStyle = DashStyle;
                }
                drawingContext.DrawGeometry(new SolidColorBrush(this.FillColor), pen, GetGeometry(drawingAttributes));
            }
        }

        public override Geometry GetGeometry(DrawingAttributes drawingAttributes)
        {
            if (StylusPoints.Count < 2)
            {
                return Geometry.Empty;
            }
            return new RectangleGeometry(new Rect(StylusPoints[0].ToPoint(), StylusPoints[1].ToPoint()));
        }

        public override ImageSource ImgSource
        {
            get;
            set;
        }

        public override Stroke Clone()
        {
            return new CursorStroke(StylusPoints.Clone(), DrawingAttributes.Clone()) { DashStyle = DashStyle == null ? null : DashStyle.Clone(), FillColor = this.FillColor };
        }
    }
}
