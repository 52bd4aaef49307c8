/*
 * Builds a rectangle or square annotation stroke from two dragged points. Only when exactly two
 * points arrive does the constructor trace an outline through GetShapeStylusPointCollection; any
 * other count, such as an already traced outline passed in by Clone, is kept as given. The shared
 * Global.CanDrawingProportionShape flag chooses between a square centred on the first point and an
 * axis-aligned box between the two points. GetGeometry reads that flag again for two-point
 * strokes, and for longer strokes it draws an open filled path through the outline. HitTest treats
 * a filled shape as its whole bounding box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Launcher.Studio.Common;

namespace Launcher.Studio.Annotation.ShapeStrokes
{
    public class RectangleStroke : ShapeStroke
    {
        /// <summary>
        /// A stroke given fewer than two points never reaches the tracing step and keeps them. A
        /// two-point input is replaced by its outline only when the outline has at least two
        /// points; equal corners yield an empty outline and so stay as two points.
        /// </summary>
        public RectangleStroke(StylusPointCollection pts, DrawingAttributes da)
            : base(pts, da)
        {
            if (pts.Count == 2)
            {
                StylusPointCollection lstPts = GetShapeStylusPointCollection(pts[0].ToPoint(), pts[1].ToPoint());
                if (lstPts.Count < 2)
                {
                    StylusPoints = pts;
                }
                else
                {
                    StylusPoints = lstPts;
                }
            }
            else
            {
                StylusPoints = pts;
            }
            DrawingAttributes = da;
        }

        /// <summary>
        /// Applied to the pen only when set. Clone shares the same instance instead of copying it.
        /// </summary>
        public DashStyle DashStyle { get; set; }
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
                Pen pen = new Pen();
                // Square caps, on line ends and on dash ends alike, keep the corners of the
                // rectangle sharp, unlike the round caps the ellipse uses.
                pen.StartLineCap = PenLineCap.Square;
                pen.EndLineCap = PenLineCap.Square;
                pen.DashCap = PenLineCap.Square;
                pen.Brush = new SolidColorBrush(drawingAttributes.Color);
                pen.Thickness = drawingAttributes.Width;

                if (DashStyle != null)
                    pen.DashStyle = DashStyle;

                drawingContext.DrawGeometry(new SolidColorBrush(this.FillColor), pen, GetGeometry(DrawingAttributes));
            }
        }

        public override Geometry GetGeometry(DrawingAttributes drawingAttributes)
        {
            if (StylusPoints.Count < 2)
            {
                return Geometry.Empty;
            }
            if (StylusPoints.Count == 2)
            {
                // Square mode: the first point is the centre and the second point lies on the
                // square's diagonal. For example, (0,0) and (3,4) are 5 apart, so the half-side is
                // 5/√2 ≈ 3.54 and the corners sit 5 units from the centre.
                if (Global.CanDrawingProportionShape)
                {
                    Point center = StylusPoints[0].ToPoint();
                    Point end = StylusPoints[1].ToPoint();
                    Vector vector = new Vector(end.X - center.X, end.Y - center.Y);
                    double length = vector.Length / Math.Sqrt(2);
                    Point lp1 = new Point(center.X - length, center.Y - length);
                    Point lp2 = new Point(center.X + length, center.Y + length);
                    RectangleGeometry rectangleGeometry = new RectangleGeometry(new Rect(lp1, lp2));
                    return rectangleGeometry;
                }
                else
                {
                    StylusPoint start = StylusPoints[0];
                    StylusPoint end = StylusPoints[1];
                    // Free mode: the smaller coordinates become the top-left corner and the
                    // absolute differences become the size, so the order of the drag does not
                    // matter.
                    Rect rect = new Rect(
                        end.X <= start.X ? end.X : start.X,
                        end.Y <= start.Y ? end.Y : start.Y,
                        Math.Abs(end.X - start.X),
                        Math.Abs(end.Y - start.Y)
                        );
                    RectangleGeometry rectangleGeometry = new RectangleGeometry(rect);
                    return rectangleGeometry;
                }
            }
            else
            {
                PathGeometry geometry = new PathGeometry();


                PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
                foreach (StylusPoint stylusPoint in StylusPoints)
                {
                    pathSegmentCollection.Add(new LineSegment(new Point(stylusPoint.X, stylusPoint.Y), true));
                }

                PathFigure pathFigure = new PathFigure();
                pathFigure.IsFilled = true;
                // The figure is left open but filled. Traced outlines repeat their first corner at
                // the end, so the border still meets itself.
                pathFigure.IsClosed = false;

                pathFigure.StartPoint = StylusPoints[0].ToPoint();
                pathFigure.Segments = pathSegmentCollection;
                PathFigureCollection figCollection = new PathFigureCollection();
                figCollection.Add(pathFigure);
                geometry.Figures = figCollection;
                return geometry;

            }
        }


        public override ImageSource ImgSource
        {
            get;
            set;
        }

        public override Stroke Clone()
        {
            // FillColor and the shared DashStyle are set on the clone. Its traced outline has more
            // than two points, so the constructor keeps it unchanged.
            return new RectangleStroke(StylusPoints.Clone(), DrawingAttributes.Clone()) { FillColor = this.FillColor, DashStyle = this.DashStyle };
        }

        /// <summary>
        /// 获取正方形的路径点集
        /// </summary>
        /// <param name="pCenter"></param>
        /// <param name="pEnd"></param>
        /// <returns></returns>
        private StylusPointCollection GetProportionStylusPointCollection(Point pCenter, Point pEnd)
        {
            StylusPointCollection col = new StylusPointCollection();
            col.Clear();
            try
            {
                if (pCenter == pEnd)
                {
                    return col;
                }

                Vector vector = new Vector(pEnd.X - pCenter.X, pEnd.Y - pCenter.Y);
                double length2 = vector.Length / Math.Sqrt(2);
                Point p1 = new Point(pCenter.X - length2, pCenter.Y - length2);
                Point p2 = new Point(pCenter.X + length2, pCenter.Y - length2);
                Point p3 = new Point(pCenter.X - length2, pCenter.Y + length2);
                Point p4 = new Point(pCenter.X + length2, pCenter.Y + length2);

                // The perimeter is walked top, right, bottom, then left, starting and ending at
                // p1, with a point every 5 units between corners. The strict comparisons keep
                // corners from being added twice. For example, centre (0,0) and end (10,10) give a
                // half-side of 10, three points per edge and 17 points in total.
                double step = 5;
                col.Add(new StylusPoint(p1.X, p1.Y));
                for (double i = p1.X + step; i < p2.X; i += step)
                {
                    col.Add(new StylusPoint(i, p1.Y));
                }
                col.Add(new StylusPoint(p2.X, p2.Y));
                for (double i = p2.Y + step; i < p4.Y; i += step)
                {
                    col.Add(new StylusPoint(p2.X, i));
                }
                col.Add(new StylusPoint(p4.X, p4.Y));
                for (double i = p4.X - step; i > p3.X; i -= step)
                {
                    col.Add(new StylusPoint(i, p4.Y));
                }
                col.Add(new StylusPoint(p3.X, p3.Y));
                for (double i = p3.Y - step; i > p1.Y; i -= step)
                {
                    col.Add(new StylusPoint(p3.X, i));
                }
                col.Add(new StylusPoint(p1.X, p1.Y));
                return col;
            }
            catch (Exception)
            {
                col.Clear();
                return col;
            }
        }

        /// <summary>
        /// 获取长方形的路径点集
        /// </summary>
        /// <param name="pStart"></param>
        /// <param name="pEnd"></param>
        /// <returns></returns>
        private StylusPointCollection GetShapeStylusPointCollection(Point pStart, Point pEnd)
        {
            if (Global.CanDrawingProportionShape)
            {
                return GetProportionStylusPointCollection(pStart, pEnd);
            }
            else
            {
                StylusPointCollection col = new StylusPointCollection();
                col.Clear();
                try
                {
                    if (pStart == pEnd)
                    {
                        return col;
                    }
                    if (pStart.X == pEnd.X || pStart.Y == pEnd.Y)
                    {
                        StylusPointCollection linePoints = GetLinePoints(pStart, pEnd);
                        if (linePoints.Count == 0)
                            return col;
                        // GetLinePoints is called a second time here, and its whole result is
                        // appended to the empty collection.
                        col.Add(GetLinePoints(pStart, pEnd));
                        return col;
                    }
                    Point p1 = new Point();
                    Point p2;
                    Point p3;
                    Point p4 = new Point();
                    //处理点的位置，使得矩形长轴和短轴平行X和Y轴,P1左上角的点，p4即右下角的点
                    if (pStart.X < pEnd.X && pStart.Y < pEnd.Y)
                    {
                        p1 = pStart;
                        p4 = pEnd;
                    }
                    else if (pStart.X > pEnd.X && pStart.Y > pEnd.Y)
                    {
                        p1 = pEnd;
                        p4 = pStart;
                    }
                    else if (pStart.X < pEnd.X && pStart.Y > pEnd.Y)
                    {
                        p1 = new Point();
                        p1.X = pStart.X;
                        p1.Y = pEnd.Y;

                        p4 = new Point();
                        p4.X = pEnd.X;
                        p4.Y = pStart.Y;
                    }
                    else if (pEnd.X < pStart.X && pStart.Y < pEnd.Y)
                    {
                        p1 = new Point();
                        p1.X = pEnd.X;
                        p1.Y = pStart.Y;

                        p4 = new Point();
                        p4.X = pStart.X;
                        p4.Y = pEnd.Y;
                    }
                    // The remaining two corners are derived from the normalised pair: p2 is the
                    // top-right corner and p3 is the bottom-left corner.
                    p2 = new Point();
                    p2.X = p4.X;
                    p2.Y = p1.Y;

                    p3 = new Point();
                    p3.X = p1.X;
                    p3.Y = p4.Y;
                    // For corners (0,0) and (12,10) the walk adds X 5 and 10 along the top, Y 5
                    // down the right, X 7 and 2 along the bottom and Y 5 up the left, which comes
                    // to 11 points with p1 repeated.
                    double step = 5;
                    col.Add(new StylusPoint(p1.X, p1.Y));
                    for (double i = p1.X + step; i < p2.X; i += step)
                    {
                        col.Add(new StylusPoint(i, p1.Y));
                    }
                    col.Add(new StylusPoint(p2.X, p2.Y));
                    for (double i = p2.Y + step; i < p4.Y; i += step)
                    {
                        col.Add(new StylusPoint(p2.X, i));
                    }
                    col.Add(new StylusPoint(p4.X, p4.Y));
                    for (double i = p4.X - step; i > p3.X; i -= step)
                    {
                        col.Add(new StylusPoint(i, p4.Y));
                    }
                    col.Add(new StylusPoint(p3.X, p3.Y));
                    for (double i = p3.Y - step; i > p1.Y; i -= step)
                    {
                        col.Add(new StylusPoint(p3.X, i));
                    }
                    col.Add(new StylusPoint(p1.X, p1.Y));
                    return col;
                }
                catch
                {
                    col.Clear();
                    return col;
                }
            }
        }

        /// <summary>
        /// Samples a line one unit at a time from the smaller to the larger coordinate. The bounds
        /// are truncated to integers first, so (2.7,5) to (6.2,5) yields X = 2 through 6, five
        /// points.
        /// </summary>
        private StylusPointCollection GetLinePoints(Point pStart, Point pEnd)
        {
            StylusPointCollection col = new StylusPointCollection();
            col.Clear();
            try
            {
                if (pStart == pEnd) return col;
                int step = 1;

                if (pStart.Y == pEnd.Y)
                {
                    int startx = (int)Math.Min(pStart.X, pEnd.X);
                    int endx = (int)Math.Max(pStart.X, pEnd.X);
                    for (int i = startx; i <= endx; i += step)
                    {
                        col.Add(new StylusPoint(i, pStart.Y));
                    }
                    return col;
                }
                if (pStart.X == pEnd.X)
                {
                    int starty = (int)Math.Min(pStart.Y, pEnd.Y);
                    int endy = (int)Math.Max(pStart.Y, pEnd.Y);
                    for (int i = starty; i <= endy; i += step)
                    {
                        col.Add(new StylusPoint(pStart.X, i));
                    }
                    return col;
                }

                double k = (pStart.Y - pEnd.Y) / (pStart.X - pEnd.X);
                int min = (int)Math.Min(pStart.X, pEnd.X);
                int max = (int)Math.Max(pStart.X, pEnd.X);
                double y = 0;
                for (int x = min; x <= max; x += step)
                {
                    y = k * (x - pStart.X) + pStart.Y;
                    col.Add(new StylusPoint(x, y));
                }
                return col;
            }
            catch
            {
                col.Clear();
                return col;
            }
        }

        /// <summary>
        /// 判断点是否在图形内
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool HitTest(Point point)
        {
            if (FillColor.A == 0)
            {
                return base.HitTest(point);
            }
            else
            {
                Rect bounds = GetBounds();
                if (DrawingAttributes.Color.A == 0)
                {
                    double offset = DrawingAttributes.Width / 2;
                    // With an invisible outline, half the pen width is trimmed from each side so
                    // only the filled area is hit.
                    bounds = new Rect(bounds.X + offset, bounds.Y + offset, bounds.Width - 2 * offset, bounds.Height - 2 * offset);
                }
                return bounds.Contains(point);
            }
        }
    }
}
