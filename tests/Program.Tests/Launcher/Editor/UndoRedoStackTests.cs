using System;
using Launcher.Studio.ViewModels.Annotation;
using Xunit;

namespace Program.Tests.LauncherTests.Editor
{
    public class UndoRedoStackTests
    {
        [Fact]
        public void A_page_keeps_only_its_newest_steps_and_gives_them_back_newest_first()
        {
            var history = new UndoRedoStack<string>(2);

            history.Push("line");
            history.Push("rectangle");
            history.Push("sticky");

            Assert.Equal(2, history.Count);
            Assert.Equal("sticky", history.Pop());
            Assert.Equal("rectangle", history.Peek());
            Assert.Equal("rectangle", history.Pop());
            Assert.Null(history.Peek());
        }

        [Fact]
        public void Shrinking_the_history_drops_the_oldest_steps_and_a_size_of_zero_is_refused()
        {
            var history = new UndoRedoStack<int>(5);
            for (int step = 1; step <= 5; step++)
            {
                history.Push(step);
            }

            history.MaxSize = 3;

            Assert.Equal(new[] { 5, 4, 3 }, history);
            Assert.Throws<InvalidOperationException>(() => history.MaxSize = 0);
        }
    }
}
