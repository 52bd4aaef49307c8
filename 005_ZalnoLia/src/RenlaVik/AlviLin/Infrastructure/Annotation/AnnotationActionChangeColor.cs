/*
 * Records a colour change on an annotation element as an undoable action. It keeps one brush for
 * the old colour and one for the new colour, and applies either of them to a pencil's stroke or to
 * a text element's foreground. Elements of other types are left unchanged.
 */
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Windows.Media;

namespace RenlaVik.AlviLin.Infrastructure.Annotation
{
    public class AnnotationActionChangeColor : AnnotationAction
    {
        private AnnotationElementViewModel _element;
        private Brush _oldColor;
        private Brush _newColor;

        public AnnotationActionChangeColor(AnnotationElementViewModel element, Color oldColor, Color newColor)
        {
            float alpha = 1f;
            var pencil = element as PencilElementViewModel;
            if (pencil != null)
            {
                alpha = (pencil.Stroke as SolidColorBrush).Color.ScA;
            }
            _element = element;
            // Both colours take the pencil's current stroke alpha, or full opacity for other
            // elements, so undo and redo keep a pencil's transparency. Color is a value type, so
            // only the local copies change.
            oldColor.ScA = newColor.ScA = alpha;
            _oldColor = new SolidColorBrush(oldColor);
            _newColor = new SolidColorBrush(newColor);
        }

        public override void Do()
        {
            ApplyColor(_newColor);
        }

        public override void UnDo()
        {
            ApplyColor(_oldColor);
        }

        private void ApplyColor(Brush brush)
        {
            var pencil = _element as PencilElementViewModel;
            if (pencil != null)
            {
                pencil.Stroke = brush;
                return;
            }
            var text = _element as TextElementViewModel;
            if (text != null)
            {
                text.Foreground = brush;
            }
        }
    }
}
