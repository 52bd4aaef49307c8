namespace Launcher.Studio.Models.Drive
{
    public enum EnumSyncItemType
    {
        Project,
        Recording
    }
}
