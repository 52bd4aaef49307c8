using System.Collections.Generic;
using PresenterAvatar.ViewModels;
using Xunit;

namespace Program.Tests.PresenterAvatarTests
{
    public class AvatarAdjustmentTests
    {
        [Fact]
        public void Saved_adjustments_are_applied_and_an_unknown_mic_falls_back_to_the_first_entry()
        {
            var viewModel = new AvatarAdjustmentViewModel();
            var changes = new List<AvatarAdjustment>();
            viewModel.AvatarAdjustmentChanged += (sender, e) => changes.Add(e);
            var saved = new AvatarAdjustment()
            {
                AdjustType = AvatarAdjustmentType.All,
                CameraPosition = new AvatarCameraPosition() { CameraWidth = 3, CameraHeight = -10, CameraZoom = 15 },
                MouthSensitivity = 0.7,
                EnableHandTracking = true,
                LipSyncMicIndex = 5
            };

            viewModel.SetAdjustmentValues(saved, new[] { "Disable lip sync", "Microphone A" });

            Assert.Equal(0, viewModel.LipSyncMicSelectedIndex);
            Assert.Equal("Disable lip sync", viewModel.LipSyncMicSelectedItem);
            Assert.Contains(changes, c => c.AdjustType == AvatarAdjustmentType.MouthSensitivity && c.MouthSensitivity == 0.7);
            var current = viewModel.GetCurrentAdjustment();
            Assert.Equal(AvatarAdjustmentType.All, current.AdjustType);
            Assert.Equal(-10, current.CameraPosition.CameraHeight);
            Assert.Equal(15, current.CameraPosition.CameraZoom);
            Assert.True(current.EnableHandTracking);
        }

        [Fact]
        public void An_adjustment_value_of_the_wrong_kind_makes_no_adjustment()
        {
            var adjustment = AvatarAdjustment.CreateObject(AvatarAdjustmentType.MouthSensitivity, "loud");

            Assert.Equal(AvatarAdjustmentType.None, adjustment.AdjustType);
        }
    }
}
