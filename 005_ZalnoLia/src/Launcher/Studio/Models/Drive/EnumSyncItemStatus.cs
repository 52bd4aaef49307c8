namespace Launcher.Studio.Models.Drive
{
    public enum EnumSyncItemStatus
    {
        None,
        Sync,
        Upload,
        Download,
        Sync_Upload,
        Sync_Download,
        Sync_Upload_Download,
        Ignore
    }
}
