/*
 * Resizes an annotation element as an undoable action. It stores the old and new left, top, width
 * and height, plus old and new point lists for pencil elements, and Apply writes one complete set
 * back. The first constructor reads the new values from the element, so it must be called after
 * the resize has already been applied. The second constructor takes only the horizontal change
 * explicitly and keeps top and height fixed.
 */
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Windows;
using System.Windows.Media;

namespace RenlaVik.AlviLin.Infrastructure.Annotation
{
    public sealed class AnnotationActionResize : AnnotationAction
    {
        private AnnotationElementViewModel _element;
        private double _oldLeft;
        private double _newLeft;
        private double _oldTop;
        private double _newTop;
        private PointCollection _oldPoints;
        private PointCollection _newPoints;
        private double _oldWidth;
        private double _newWidth;
        private double _oldHeight;
        private double _newHeight;

        /// <summary>
        /// The element already holds the new geometry when this runs. For non-pencil elements both
        /// point lists stay null.
        /// </summary>
        public AnnotationActionResize(AnnotationElementViewModel element, Point oldLeftTopPoint, PointCollection oldPoints, double oldWidth, double oldHeight)
        {
            _element = element;
            _oldLeft = oldLeftTopPoint.X;
            _oldTop = oldLeftTopPoint.Y;
            _newLeft = element.Left;
            _newTop = element.Top;
            _oldWidth = oldWidth;
            _newWidth = element.Width;
            _oldHeight = oldHeight;
            _newHeight = element.Height;

            var pencil = element as PencilElementViewModel;
            if (pencil != null)
            {
                _oldPoints = oldPoints;
                _newPoints = pencil.Points;
            }
        }

        public AnnotationActionResize(AnnotationElementViewModel element, double oldLeft, double newLeft, double oldWidth, double newWidth)
        {
            _element = element;
            _oldLeft = oldLeft;
            _newLeft = newLeft;
            _oldWidth = oldWidth;
            _newWidth = newWidth;
            // Only horizontal geometry changes here, so top and height are copied from the element
            // into both the old and the new state.
            _oldTop = _newTop = element.Top;
            _oldHeight = _newHeight = element.Height;
        }

        public override void Do()
        {
            Apply(_newLeft, _newTop, _newWidth, _newHeight, _newPoints);
        }

        public override void UnDo()
        {
            Apply(_oldLeft, _oldTop, _oldWidth, _oldHeight, _oldPoints);
        }

        private void Apply(double left, double top, double width, double height, PointCollection points)
        {
            _element.Left = left;
            _element.Top = top;
            _element.Width = width;
            _element.Height = height;

            // For a pencil, the stored collection reference itself is assigned, so the element and
            // this action share that collection.
            var pencil = _element as PencilElementViewModel;
            if (pencil != null)
            {
                pencil.Points = points;
            }
        }
    }
}
