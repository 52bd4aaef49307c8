/*
 * Builds a straight-line annotation stroke from two dragged points. The constructor resamples the
 * segment between them into dense points, and drawing renders those points as one open polyline
 * with an optional dash pattern. Clone carries over the dash pattern, and the fill colour returns
 * through the attributes handled by ShapeStroke.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Annotation.ShapeStrokes
{
    public class LineStroke : ShapeStroke
    {
        /// <summary>
        /// Applied to the pen as it stands, so null leaves the pen's default dash setting.
        /// </summary>
        public DashStyle DashStyle { get; set; }

        /// <summary>
        /// Needs at least two points. The resampled points replace pts only when more than two were
        /// produced; an empty result, from equal points or an exception, keeps the original points.
        /// </summary>
        public LineStroke(StylusPointCollection pts, DrawingAttributes da)
            : base(pts, da)
        {
            StylusPointCollection lstPts = GetLineStylusPoints(pts[0].ToPoint(), pts[1].ToPoint());
            if (lstPts.Count <= 2)
            {
                StylusPoints = pts;
            }
            else
            {
                StylusPoints = lstPts;
            }
            DrawingAttributes = da;
        }

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            if (StylusPoints.Count >= 2)
            {
                if (null == drawingContext)
                {
                    throw (new ArgumentNullException("drawingContext"));
                }
                if (null == drawingAttributes)
                {
                    throw (new ArgumentNullException("drawingAttributes"));
                }

                DrawPathGeomery(drawingContext);
            }
        }

        /// <summary>
        /// Both pen and geometry come from the stroke's own DrawingAttributes, not from the
        /// argument that DrawCore was given.
        /// </summary>
        internal void DrawPathGeomery(DrawingContext drawingContext)
        {
            Pen pen = new Pen();
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            pen.Brush = new SolidColorBrush(DrawingAttributes.Color);
            pen.Thickness = DrawingAttributes.Width;
            pen.DashStyle = DashStyle;
            Geometry geometry = GetGeometry(DrawingAttributes);
            drawingContext.DrawGeometry(new SolidColorBrush(this.FillColor), pen, geometry);
        }

        /// <summary>
        /// Produces an open polyline from the first point through every later one; the
        /// drawingAttributes argument is not read.
        /// </summary>
        public override Geometry GetGeometry(DrawingAttributes drawingAttributes)
        {
            PathGeometry geometry = new PathGeometry();

            PathFigure pathFigure = new PathFigure();
            geometry.Figures.Add(pathFigure);
            pathFigure.StartPoint = StylusPoints[0].ToPoint();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            pathFigure.Segments = pathSegmentCollection;
            for (int i = 1; i < StylusPoints.Count; i++)
            {
                StylusPoint stylusPoint = StylusPoints[i];
                pathSegmentCollection.Add(new LineSegment(new Point(stylusPoint.X, stylusPoint.Y), true));
            }
            return geometry;
        }

        public override ImageSource ImgSource
        {
            get;
            set;
        }

        public override Stroke Clone()
        {
            // The dash pattern is cloned when present. FillColor is not set here; it comes back
            // through the ShapeStroke constructor from the cloned attributes.
            return new LineStroke(StylusPoints.Clone(), DrawingAttributes.Clone()) { DashStyle = DashStyle == null ? null : DashStyle.Clone() };
        }

        /// <summary>
        /// 获取StylusPointCollection
        /// </summary>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <returns></returns>
        private StylusPointCollection GetLineStylusPoints(Point pStart, Point pEnd)
        {
            StylusPointCollection col = new StylusPointCollection();
            col.Clear();
            try
            {
                if (pStart == pEnd) return col;
                double step = 0.1;

                if (pStart.Y == pEnd.Y)
                {
                    double startx = Math.Min(pStart.X, pEnd.X);
                    double endx = Math.Max(pStart.X, pEnd.X);
                    for (double i = startx; i <= endx; i += step)
                    {
                        col.Add(new StylusPoint(i, pStart.Y));
                    }
                    return col;
                }
                if (pStart.X == pEnd.X)
                {
                    double starty = Math.Min(pStart.Y, pEnd.Y);
                    double endy = Math.Max(pStart.Y, pEnd.Y);
                    for (double i = starty; i <= endy; i += step)
                    {
                        col.Add(new StylusPoint(pStart.X, i));
                    }
                    return col;
                }

                // The slope is taken from the two points in either order, because swapping both
                // differences leaves the ratio unchanged.
                double k = (pStart.Y - pEnd.Y) / (pStart.X - pEnd.X);
                double min = Math.Min(pStart.X, pEnd.X);
                double max = Math.Max(pStart.X, pEnd.X);
                double y = 0;
                for (double x = min; x <= max; x += step)
                {
                    y = k * (x - pStart.X) + pStart.Y;
                    col.Add(new StylusPoint(x, y));
                }
                // Repeated additions of 0.1 drift, so the last sample is overwritten with the
                // exact right-hand endpoint. For example, (0,0) to (1,2) has k = 2 and always ends
                // on (1,2).
                col[col.Count - 1] = new StylusPoint(max, k * (max - pStart.X) + pStart.Y);
                return col;
            }
            catch
            {
                col.Clear();
                return col;
            }
        }
    }
}
