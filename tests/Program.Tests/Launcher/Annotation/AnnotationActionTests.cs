using System.Collections.ObjectModel;
using System.Windows;
using RenlaVik.AlviLin.Infrastructure.Annotation;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using Xunit;

namespace Program.Tests.LauncherTests.Annotation
{
    // The desktop annotation's history steps, each done, undone and redone on the canvas's element list.
    public class AnnotationActionTests
    {
        [Fact]
        public void Drawing_and_deleting_an_element_are_undone_and_redone_on_the_canvas_list()
        {
            var elements = new ObservableCollection<AnnotationElementViewModel>();
            var stroke = new AnnotationElementViewModel { ElementType = "Pencil" };
            var text = new AnnotationElementViewModel { ElementType = "Text" };
            var drawStroke = new AnnotationActionElement<AnnotationElementViewModel>(ref elements, stroke);
            var typeText = new AnnotationActionElement<AnnotationElementViewModel>(ref elements, text);
            var deleteStroke = new AnnotationActionElement<AnnotationElementViewModel>(ref elements, stroke, false);

            drawStroke.Do();
            typeText.Do();
            deleteStroke.Do();
            Assert.Equal(new[] { text }, elements);

            deleteStroke.UnDo();
            typeText.UnDo();
            Assert.Equal(new[] { stroke }, elements);

            typeText.Do();
            Assert.Equal(new[] { stroke, text }, elements);
        }

        [Fact]
        public void Moving_an_element_is_undone_to_where_it_was_and_redone_to_where_it_was_dropped()
        {
            var emoji = new AnnotationElementViewModel { Left = 10, Top = 20 };
            var move = new AnnotationActionMove(emoji, new Point(10, 20), new Point(110, 70));

            move.Do();
            move.UnDo();
            Assert.Equal(new[] { 10.0, 20.0 }, new[] { emoji.Left, emoji.Top });

            move.Do();
            Assert.Equal(new[] { 110.0, 70.0 }, new[] { emoji.Left, emoji.Top });
        }
    }
}
