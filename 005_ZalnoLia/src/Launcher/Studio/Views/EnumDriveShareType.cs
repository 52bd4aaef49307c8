namespace Launcher.Studio.Views
{
    public enum EnumDriveShareType
    {
        ShareWithYou,
        ShareByYou
    }
}
