/*
 * Adds or removes one annotation element in the shared collection as an undoable action. The
 * isAdding flag picks whether Do adds or removes, and UnDo runs the opposite operation.
 */
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Collections.ObjectModel;

namespace RenlaVik.AlviLin.Infrastructure.Annotation
{
    public sealed class AnnotationActionElement<T> : AnnotationAction where T : AnnotationElementViewModel
    {
        private bool _isAdding;

        public T _element { get; set; }

        public AnnotationActionElement(ref ObservableCollection<AnnotationElementViewModel> elements, T element, bool isAdding = true)
            : base(ref elements)
        {
            _element = element;
            _isAdding = isAdding;
        }

        public override void Do()
        {
            if (_isAdding)
                Add();
            else
                Remove();
        }

        public override void UnDo()
        {
            if (_isAdding)
                Remove();
            else
                Add();
        }

        private void Add()
        {
            _elements.Add(_element);
        }

        private void Remove()
        {
            // Collection Remove takes out only the first matching item and does nothing if the
            // element is absent.
            _elements.Remove(_element);
        }
    }
}
