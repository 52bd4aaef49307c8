namespace Launcher.Studio.Views
{
    public enum EnumDriveView
    {
        AllFiles,
        Recent,
        Favorites,
        Shares,
        Trash
    }
}
