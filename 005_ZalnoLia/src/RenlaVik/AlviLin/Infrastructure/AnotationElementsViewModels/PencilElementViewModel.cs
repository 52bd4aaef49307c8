/*
 * Freehand stroke element: the points of the line plus its brush and thickness, tagged Pencil.
 */
using System.Windows;
using System.Windows.Media;

namespace RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels
{
    public class PencilElementViewModel : AnnotationElementViewModel
    {
        PointCollection _points = new PointCollection();

        private Brush _stroke;
        private double _strokeThickness;

        /// <summary>
        /// ResizeThumb replaces this whole collection on each rescale and hands the pre-drag
        /// instance to the resize action, so it never edits points inside one instance.
        /// </summary>
        public PointCollection Points
        {
            get { return _points; }
            set
            {
                SetProperty(ref _points, value);
            }
        }

        public Brush Stroke
        {
            get { return _stroke; }
            set
            {
                SetProperty(ref _stroke, value);
            }
        }

        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set
            {
                SetProperty(ref _strokeThickness, value);
            }
        }


        public PencilElementViewModel()
        {
            ElementType = "Pencil";
        }
    }
}
