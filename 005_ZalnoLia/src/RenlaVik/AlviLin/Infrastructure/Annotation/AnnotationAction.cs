/*
 * Base for undoable annotation operations: each subclass supplies Do and UnDo, and may keep the
 * element collection given to the first constructor in _elements.
 */
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Collections.ObjectModel;

namespace RenlaVik.AlviLin.Infrastructure.Annotation
{
    public abstract class AnnotationAction
    {
        protected ObservableCollection<AnnotationElementViewModel> _elements;
        protected AnnotationAction(ref ObservableCollection<AnnotationElementViewModel> elements)
        {
            _elements = elements;
        }

        protected AnnotationAction()
        {
        }

        public abstract void Do();
        public abstract void UnDo();
    }
}
