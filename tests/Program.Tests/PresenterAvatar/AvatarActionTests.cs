using System;
using PresenterAvatar.Models;
using Xunit;

namespace Program.Tests.PresenterAvatarTests
{
    public class AvatarActionTests
    {
        [Fact]
        public void An_action_plays_for_its_animation_length_and_an_unknown_one_not_at_all()
        {
            Assert.Equal(TimeSpan.FromSeconds(4.433), AvatarAction.GetAnimatioDuration("Sit Down"));
            Assert.Equal(new[] { "animation_sitting" }, AvatarAction.GetAnimationCategories("Sit Down"));

            Assert.Equal(TimeSpan.Zero, AvatarAction.GetAnimatioDuration("Moonwalk"));
            Assert.Equal("", AvatarAction.GetAnimationResxId("Moonwalk"));
        }
    }
}
