using System.Windows;
using Launcher.Studio.Models;
using Xunit;

namespace Program.Tests.LauncherTests.Editor
{
    public class StickyEntityModelTests
    {
        [Fact]
        public void A_duplicated_sticky_is_a_new_note_with_the_same_look_and_text()
        {
            var sticky = new StickyEntityModel()
            {
                Name = "Sticky note",
                ThumbColor = "#FFF9C4",
                BackgroundColor = "#FFF59D",
                Content = "Agenda",
                Position = new Point(40, 80),
                Width = 120,
                Height = 90,
                StickyNo = 3,
                IsTextView = true
            };

            StickyEntityModel copy = sticky.DeepCopy();
            copy.Content = "Changed in the copy";

            Assert.NotEqual(sticky.EntityID, copy.EntityID);
            Assert.Equal("Agenda", sticky.Content);
            Assert.Equal("Sticky note", copy.Name);
            Assert.Equal("#FFF59D", copy.ShowBackgroundColor);
            Assert.Equal(new Point(40, 80), copy.Position);
            Assert.Equal(120, copy.Width);
            Assert.Equal(90, copy.Height);
            Assert.Equal(3, copy.StickyNo);
            Assert.True(copy.IsTextView);
        }
    }
}
