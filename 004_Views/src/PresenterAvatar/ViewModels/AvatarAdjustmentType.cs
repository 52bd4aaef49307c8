namespace PresenterAvatar.ViewModels
{
    public enum AvatarAdjustmentType
    {
        None,
        All,
        CameraPosition,
        MouthSensitivity,
        EnableHandTracking,
        LipSyncMicIndex,
        EnableEyeTracking,
        AutoAdjustHeightZoom
    }
}
