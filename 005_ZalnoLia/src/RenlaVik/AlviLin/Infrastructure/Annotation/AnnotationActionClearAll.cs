/*
 * Clears every annotation element as one undoable step and restores them on undo.
 */
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Collections.ObjectModel;

namespace RenlaVik.AlviLin.Infrastructure.Annotation
{
    public sealed class AnnotationActionClearAll : AnnotationAction
    {
        public ObservableCollection<AnnotationElementViewModel> ActionViewModelsCollection { get; set; }

        public AnnotationActionClearAll(ref ObservableCollection<AnnotationElementViewModel> elements)
            : base(ref elements)
        {
            // The snapshot is taken at construction, so UnDo restores exactly the elements present
            // then. It appends them in their original order after whatever the collection holds at
            // that moment.
            ActionViewModelsCollection = new ObservableCollection<AnnotationElementViewModel>();
            foreach (var element in elements)
                ActionViewModelsCollection.Add(element);
        }

        public override void Do()
        {
            _elements.Clear();
        }

        public override void UnDo()
        {
            foreach (var element in ActionViewModelsCollection)
                _elements.Add(element);
        }
    }
}
