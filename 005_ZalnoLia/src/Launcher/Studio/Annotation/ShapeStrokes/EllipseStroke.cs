/*
 * Builds an ellipse or circle annotation stroke from two dragged points and draws it with a filled
 * brush and an outline pen. The constructor turns the first two points into a sampled outline
 * through GetShapeStylusPointCollection. That helper follows the shared
 * Global.CanDrawingProportionShape flag: when the flag is set it makes a circle around the first
 * point, and otherwise an ellipse inside the box the two points span. GetGeometry reads the same
 * flag again at draw time, so a stroke with exactly two points renders as a true EllipseGeometry.
 * A stroke with more points renders as a closed polygon through all of them. HitTest fills in the
 * interior only when the fill is not transparent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Launcher.Studio.Common;

namespace Launcher.Studio.Annotation.ShapeStrokes
{
    public class EllipseStroke : ShapeStroke
    {
        /// <summary>
        /// Spacing along X between samples of the generated outline, so one unit of width yields
        /// about ten samples per half.
        /// </summary>
        protected const double StylusPointStep = 0.1;
        /// <summary>
        /// Needs at least two points, because pts[0] and pts[1] are read directly. The generated
        /// collection replaces pts only when it has exactly two points; that happens in
        /// non-proportional mode when both points share an X or a Y. An empty result, from equal
        /// points or a caught exception, and any longer outline leave the stroke with the points
        /// that were passed in.
        /// </summary>
        public EllipseStroke(StylusPointCollection pts, DrawingAttributes da)
            : base(pts, da)
        {
            StylusPointCollection lstPts = GetShapeStylusPointCollection(pts[0].ToPoint(), pts[1].ToPoint());
            if (lstPts.Count != 2)
            {
                StylusPoints = pts;
            }
            else
            {
                StylusPoints = lstPts;
            }
            DrawingAttributes = da;
        }

        /// <summary>
        /// The pen takes its colour and width from the drawingAttributes argument, but the geometry
        /// is built from the stroke's own DrawingAttributes. A stroke with fewer than two points
        /// draws nothing, and in that case the null checks are skipped.
        /// </summary>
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
                pen.StartLineCap = PenLineCap.Round;
                pen.EndLineCap = PenLineCap.Round;
                pen.Brush = new SolidColorBrush(drawingAttributes.Color);
                pen.Thickness = drawingAttributes.Width;
                drawingContext.DrawGeometry(new SolidColorBrush(this.FillColor), pen, GetGeometry(DrawingAttributes));
            }
        }

        /// <summary>
        /// The drawingAttributes argument is not used. The shape depends only on the point count
        /// and on the proportion flag at the moment of the call, so switching the flag changes how
        /// an existing two-point stroke renders.
        /// </summary>
        public override Geometry GetGeometry(DrawingAttributes drawingAttributes)
        {
            if (StylusPoints.Count < 2)
            {
                return Geometry.Empty;
            }

            double xc;
            double yc;
            if (StylusPoints.Count == 2)
            {

                if (Global.CanDrawingProportionShape)
                {
                    // Circle mode: the first point is the centre and the distance to the second
                    // point is the radius, so (0,0) and (3,4) give a circle of radius 5 around the
                    // origin.
                    Point center = (StylusPoints[0]).ToPoint();
                    Point end = (StylusPoints[1]).ToPoint();
                    Vector vector = new Vector(end.X - center.X, end.Y - center.Y);
                    EllipseGeometry ellipseGeometry = new EllipseGeometry(center, vector.Length, vector.Length);
                    return ellipseGeometry;
                }
                else
                {
                    // Free mode: the ellipse is inscribed in the box of the two points, so (10,20)
                    // and (30,60) give centre (20,40) with radii 10 and 20, whichever corner was
                    // dragged first.
                    Rect bounds = new Rect(new Point(StylusPoints[0].X, StylusPoints[0].Y), new Point(StylusPoints[1].X, StylusPoints[1].Y));
                    xc = (bounds.Left + bounds.Right) / 2;
                    yc = (bounds.Top + bounds.Bottom) / 2;
                    double xr = (bounds.Right - bounds.Left) / 2;
                    double yr = (bounds.Bottom - bounds.Top) / 2;
                    return new EllipseGeometry(new Point(xc, yc), xr, yr);
                }
            }
            else//画笔不是一步完成，就没法确定圆心或者椭圆中心了
            {
                PathGeometry geometry = new PathGeometry();


                PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
                foreach (StylusPoint stylusPoint in StylusPoints)
                {
                    // Every point becomes a segment, the first one included, so the figure opens
                    // with a zero-length segment back onto its own start.
                    pathSegmentCollection.Add(new LineSegment(new Point(stylusPoint.X, stylusPoint.Y), true));
                }

                PathFigure pathFigure = new PathFigure();
                pathFigure.IsFilled = true;
                // Closing and filling the figure joins the last sample back to the first and lets
                // FillColor paint the interior.
                pathFigure.IsClosed = true;

                pathFigure.StartPoint = new Point(StylusPoints[0].X, StylusPoints[0].Y);
                pathFigure.Segments = pathSegmentCollection;
                PathFigureCollection figCollection = new PathFigureCollection();
                figCollection.Add(pathFigure);
                geometry.Figures = figCollection;
                return geometry;
            }
        }

        /// <summary>
        /// Plain storage for the abstract image property of ShapeStroke; nothing in this class
        /// reads or sets it.
        /// </summary>
        public override ImageSource ImgSource
        {
            get;
            set;
        }

        public override Stroke Clone()
        {
            // FillColor is copied explicitly after construction, and this overwrites whatever the
            // base constructor read from the cloned attributes. The cloned points go back through
            // the constructor, so their first two points are resampled under the rule described
            // there.
            return new EllipseStroke(StylusPoints.Clone(), DrawingAttributes.Clone()) { FillColor = this.FillColor };
        }

        /// <summary>
        /// Samples a full circle whose radius is the distance from pCenter to pEnd. It first walks
        /// X from left to right, storing pCenter.Y plus the half-chord, and then walks back from
        /// right to left through the pCenter.Y minus half-chord values it saved. The outline ends
        /// next to where it began. Equal points or any exception give an empty collection.
        /// </summary>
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
                Point p1 = new Point(pCenter.X - vector.Length, pCenter.Y - vector.Length);
                Point p2 = new Point(pCenter.X + vector.Length, pCenter.Y + vector.Length);
                if (vector.Length > 10)
                {
                    Console.WriteLine("");
                }

                double y = 0;
                double dist = 0;
                List<double> list = new List<double>();
                // The loop spans the diameter, so a radius of 1 gives roughly 21 X samples and
                // about twice that many points once the return pass is added.
                for (double x = p1.X; x <= p2.X; x += StylusPointStep)
                {
                    dist = Math.Sqrt(vector.LengthSquared - Math.Pow(x - pCenter.X, 2));
                    // At the edges of the diameter, rounding can make the radicand slightly
                    // negative, and the square root then returns NaN; the half-chord is clamped to
                    // 0 there.
                    if (double.IsNaN(dist))
                    {
                        dist = 0;
                    }
                    y = dist + pCenter.Y;
                    col.Add(new StylusPoint(x, y));
                    list.Add(pCenter.Y - dist);

                }
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    // On the return pass X is recomputed from the index and not read back from the
                    // first loop, so each lower sample pairs with the upper sample at the same
                    // index.
                    col.Add(new StylusPoint(p1.X + i * StylusPointStep, list[i]));
                }
                return col;
            }
            catch (Exception)
            {
                col.Clear();
                return col;
            }
        }
        /// <summary>
        /// In non-proportional mode the two points are treated as opposite corners of an
        /// axis-aligned box. Equal points give an empty collection, and points on a shared
        /// horizontal or vertical line give just those two points. Otherwise the inscribed ellipse
        /// is sampled as an upper half from left to right, followed by the mirrored lower half from
        /// right to left.
        /// </summary>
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
                    Point pRealStart = new Point();
                    Point pRealEnd = new Point();
                    //点处于直线上 则返回两点
                    if (pStart.X == pEnd.X || pStart.Y == pEnd.Y)
                    {
                        col.Add(new StylusPoint(pStart.X, pStart.Y));
                        col.Add(new StylusPoint(pEnd.X, pEnd.Y));
                        return col;
                    }
                    //处理点的位置，使得椭圆长轴和短轴平行X和Y轴,且pRealStart即椭圆左上角的点，pRealEnd即椭圆右下角的点
                    if (pStart.X < pEnd.X && pStart.Y < pEnd.Y)
                    {
                        pRealStart = pStart;
                        pRealEnd = pEnd;
                    }
                    else if (pStart.X > pEnd.X && pStart.Y > pEnd.Y)
                    {
                        pRealStart = pEnd;
                        pRealEnd = pStart;
                    }
                    else if (pStart.X < pEnd.X && pStart.Y > pEnd.Y)
                    {
                        pRealStart = new Point();
                        pRealStart.X = pStart.X;
                        pRealStart.Y = pEnd.Y;

                        pRealEnd = new Point();
                        pRealEnd.X = pEnd.X;
                        pRealEnd.Y = pStart.Y;
                    }
                    else if (pEnd.X < pStart.X && pEnd.Y > pStart.Y)
                    {
                        pRealStart = new Point();
                        pRealStart.X = pEnd.X;
                        pRealStart.Y = pStart.Y;

                        pRealEnd = new Point();
                        pRealEnd.X = pStart.X;
                        pRealEnd.Y = pEnd.Y;
                    }
                    // a and b are the half-width and half-height. For corners (0,0) and (4,2), a =
                    // 2, b = 1 and the centre is (2,1).
                    double a = (pRealEnd.X - pRealStart.X) / 2;
                    double b = (pRealEnd.Y - pRealStart.Y) / 2;
                    Point pCenter = new Point(pRealStart.X + a, pRealStart.Y + b);
                    double lDashesSquare = 0;
                    double yUp = 0;
                    double yDown = 0;
                    List<double> ls = new List<double>();
                    for (double x = pRealStart.X; x <= pRealEnd.X; x += StylusPointStep)
                    {
                        if (x != pCenter.X)
                        {
                            // This is the ellipse equation solved for the vertical offset at x.
                            // With the example above, x = 0 gives an offset of 0 and so yUp = 1,
                            // the middle of the left edge.
                            lDashesSquare = (1 - (((x - pCenter.X) * (x - pCenter.X)) / (double)(a * a))) * b * b;
                            double temp = Math.Sqrt(lDashesSquare);
                            if (temp.ToString() == "NaN")
                            {
                                // A NaN root, from a radicand pushed below zero by rounding, is
                                // replaced by the root of its absolute value instead of failing
                                // the sample.
                                temp = Math.Sqrt(Math.Abs(lDashesSquare));
                            }
                            yUp = pCenter.Y - temp;
                        }
                        else
                        {
                            // Exactly at the centre column the top of the box is used directly;
                            // that is the point where the offset equals b.
                            yUp = pRealStart.Y;
                        }
                        // yDown mirrors yUp across the centre line. It is saved for the return
                        // pass so the lower half is emitted from right to left.
                        yDown = 2 * pCenter.Y - yUp;
                        ls.Add(yDown);
                        col.Add(new StylusPoint(x, yUp));

                    }
                    for (int i = ls.Count - 1; i >= 0; i--)
                        col.Add(new StylusPoint(pRealStart.X + i * StylusPointStep, ls[i]));
                    return col;
                }
                catch (Exception)
                {
                    col.Clear();
                    return col;
                }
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
                    // When the outline is invisible, half the pen width is removed from each side
                    // so the test uses the ellipse the fill actually covers. For example, bounds
                    // (0,0,20,10) with width 2 become (1,1,18,8), which gives radii 9 and 4 around
                    // (10,5).
                    bounds = new Rect(bounds.X + offset, bounds.Y + offset, bounds.Width - 2 * offset, bounds.Height - 2 * offset);

                    double xr = bounds.Width / 2;
                    double yr = bounds.Height / 2;
                    // This is the normalised ellipse equation, with a strict less-than, so points
                    // exactly on the shrunken edge do not count.
                    return Math.Pow(point.X - xr - bounds.X, 2) / Math.Pow(xr, 2) + Math.Pow(point.Y - yr - bounds.Y, 2) / Math.Pow(yr, 2) < 1;
                }
                else
                {
                    Point midPoint = new Point((bounds.Left + bounds.Right) / 2, (bounds.Top + bounds.Bottom) / 2);
                    // With a visible outline the full bounds are used and the edge is included,
                    // because of the less-than-or-equal test.
                    return Math.Pow(point.X - midPoint.X, 2) / Math.Pow(bounds.Width / 2, 2) + Math.Pow(point.Y - midPoint.Y, 2) / Math.Pow(bounds.Height / 2, 2) <= 1;
                }
            }
        }
    }
}
