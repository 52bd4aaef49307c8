using Launcher.Studio.Models;
using Xunit;

namespace Program.Tests.LauncherTests.Studio
{
    public class ProjectEntityModelTests
    {
        [Fact]
        public void Project_data_is_valid_only_with_a_name_and_a_4_3_16_9_or_no_layout()
        {
            Assert.True(new ProjectEntityModel { ProjectName = "Pitch", State = "16:9" }.IsValidData());
            Assert.True(new ProjectEntityModel { ProjectName = "Pitch", State = "None" }.IsValidData());
            Assert.True(new ProjectEntityModel { ProjectName = "Pitch" }.IsValidData());
            Assert.False(new ProjectEntityModel { ProjectName = "Pitch", State = "21:9" }.IsValidData());
            Assert.False(new ProjectEntityModel { ProjectName = "", State = "16:9" }.IsValidData());
        }
    }
}
