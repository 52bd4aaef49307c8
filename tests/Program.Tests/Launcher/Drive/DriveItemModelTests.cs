using System;
using Launcher.Studio.Models.Drive;
using Xunit;

namespace Program.Tests.LauncherTests.Drive
{
    public class DriveItemModelTests
    {
        private static string Modified(DateTime time)
        {
            return new DriveItemModel { LastModified = time }.LastModifiedString;
        }

        [Fact]
        public void A_drive_item_shows_how_long_ago_it_changed_and_its_date_after_four_days()
        {
            DateTime now = DateTime.Now;

            Assert.Equal("seconds ago", Modified(now.AddSeconds(-20)));
            Assert.Equal("a minute ago", Modified(now.AddSeconds(-90)));
            Assert.Equal("10 minutes ago", Modified(now.AddMinutes(-10)));
            Assert.Equal("an hour ago", Modified(now.AddMinutes(-90)));
            Assert.Equal("5 hours ago", Modified(now.AddHours(-5)));
            Assert.Equal("a day ago", Modified(now.AddHours(-30)));
            Assert.Equal("3 days ago", Modified(now.AddDays(-3)));
            Assert.Equal("Jan 02, 2020", Modified(new DateTime(2020, 1, 2, 10, 0, 0)));
        }
    }
}
