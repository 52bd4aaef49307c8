/*
 * Serves as the shared base for the shape strokes. It reads the fill colour from the drawing
 * attributes and keeps curve fitting switched off on them. Subclasses must supply Clone,
 * GetGeometry and the image property, and callers can read selection state through IsSelected.
 */
using System;
using System.Linq;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Reflection;
using Launcher.Studio.Common;

namespace Launcher.Studio.Annotation.ShapeStrokes
{
    public abstract class ShapeStroke : Stroke
    {
        public ShapeStroke(StylusPointCollection pts, DrawingAttributes da) : base(pts, da)
        {
            StylusPoints = pts;
            DrawingAttributes = da;
            Guid[] guids = da.GetPropertyDataIds();
            if (guids.Contains(Global.FillColorId))
            {
                var v = da.GetPropertyData(Global.FillColorId);
                // A fill colour, stored as a string under Global.FillColorId, is parsed with
                // ColorConverter; attributes without that entry give a transparent fill.
                this.FillColor = (Color)ColorConverter.ConvertFromString(v as string);
            }
            else
            {
                this.FillColor = Colors.Transparent;
            }

        }

        protected override void OnDrawingAttributesChanged(PropertyDataChangedEventArgs e)
        {
            base.OnDrawingAttributesChanged(e);
            // FitToCurve is forced off after every attribute change, so the points are handled as
            // straight segments and not smoothed into curves.
            DrawingAttributes.FitToCurve = false;
        }
        protected override void OnDrawingAttributesReplaced(DrawingAttributesReplacedEventArgs e)
        {
            base.OnDrawingAttributesReplaced(e);
            DrawingAttributes.FitToCurve = false;
        }

        /// <summary>
        /// Stroke needs a non-empty point list, so this constructor supplies a single point at the
        /// origin along with default attributes.
        /// </summary>
        public ShapeStroke() : base(new StylusPointCollection(new Point[] { new Point() }), new DrawingAttributes())
        {

        }

        public abstract ImageSource ImgSource { get; set; }

        public bool IsSelected
        {
            get
            {
                // IsSelected is not public on Stroke, so its value is read through reflection on
                // each access.
                PropertyInfo p = typeof(System.Windows.Ink.Stroke).GetProperty("IsSelected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty);
                return (bool)p.GetValue(this, null);
            }
        }

        public Color FillColor { get; set; }

        public string Uid { get; set; }

        public abstract Stroke Clone();

        public abstract Geometry GetGeometry(DrawingAttributes drawingAttributes);
    }
}
