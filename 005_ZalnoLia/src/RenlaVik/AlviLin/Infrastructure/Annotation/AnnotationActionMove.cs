/*
 * Moves an annotation element between two positions as an undoable action. Do sets Left and Top
 * from the new point and UnDo sets them from the old one. Repeated calls toggle between the same
 * two positions.
 */
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Windows;

namespace RenlaVik.AlviLin.Infrastructure.Annotation
{
    public sealed class AnnotationActionMove : AnnotationAction
    {
        private Point _oldPoint;
        private Point _newPoint;

        public AnnotationElementViewModel Element { get; set; }

        public AnnotationActionMove(AnnotationElementViewModel element, Point oldPoint, Point newPoint)
        {
            Element = element;
            _oldPoint = oldPoint;
            _newPoint = newPoint;
        }

        public override void Do()
        {
            Element.Left = _newPoint.X;
            Element.Top = _newPoint.Y;
        }

        public override void UnDo()
        {
            Element.Left = _oldPoint.X;
            Element.Top = _oldPoint.Y;
        }
    }
}
