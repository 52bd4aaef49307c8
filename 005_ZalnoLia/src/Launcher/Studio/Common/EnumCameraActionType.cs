namespace Launcher.Studio.Common
{
    public enum EnumCameraActionType
    {
        None,
        StartCameraByNone,
        StartCameraByName,
        StartCameraByNameAndSize,
        StopCamera
    }
}
