/*
 * Records a text edit as an undoable action. It is built after the edit, taking the new text from
 * the element and the old text from the caller. Do and UnDo assign one text or the other.
 */
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;

namespace RenlaVik.AlviLin.Infrastructure.Annotation
{
    public class AnnotationActionTextEdit : AnnotationAction
    {
        private TextElementViewModel _element;
        private string _oldText;
        private string _newText;

        public AnnotationActionTextEdit(TextElementViewModel element, string oldText)
        {
            _element = element;
            _newText = element.Text;
            _oldText = oldText;
        }

        public override void Do()
        {
            _element.Text = _newText;
        }

        public override void UnDo()
        {
            _element.Text = _oldText;
        }
    }
}
