using Launcher.Manager;
using Xunit;

namespace Program.Tests.LauncherTests.Recording
{
    public class RecordingDataTests
    {
        [Fact]
        public void A_recording_renamed_to_nothing_is_untitled_again_and_its_drive_folder_follows_the_title()
        {
            var recording = new RecordingData { Id = 1700000000, Title = "Weekly demo" };
            Assert.Equal("Weekly demo_1700000000", recording.GetDriveFolderName());

            recording.Title = "";

            Assert.Equal("Untitled", recording.Title);
            Assert.Equal("Untitled_1700000000", recording.GetDriveFolderName());
        }
    }
}
