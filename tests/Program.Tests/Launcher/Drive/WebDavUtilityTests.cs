using System;
using Launcher.Studio.Common.WebDavClient.Helpers;
using Xunit;

namespace Program.Tests.LauncherTests.Drive
{
    public class WebDavUtilityTests
    {
        [Fact]
        public void Only_an_address_with_one_at_sign_and_a_dotted_domain_can_be_invited_to_a_share()
        {
            Assert.True(WebDavUtility.IsValidEmail("guest@example.com"));
            Assert.True(WebDavUtility.IsValidEmail("gast@bücher.de"));
            Assert.False(WebDavUtility.IsValidEmail("guest@example"));
            Assert.False(WebDavUtility.IsValidEmail("guest@home@example.com"));
            Assert.False(WebDavUtility.IsValidEmail("guest@example..com"));
            Assert.False(WebDavUtility.IsValidEmail(" "));
        }

        [Fact]
        public void Drive_times_are_read_as_seconds_from_text_and_as_milliseconds_from_numbers()
        {
            DateTime fromSeconds = WebDavUtility.GetTime("1700000000");

            Assert.Equal(TimeSpan.FromMilliseconds(500), WebDavUtility.GetTime(1700000000500L) - fromSeconds);
            Assert.Equal(TimeSpan.FromDays(1), WebDavUtility.GetTime("1700086400") - fromSeconds);
            Assert.Equal(2023, fromSeconds.Year);
        }
    }
}
