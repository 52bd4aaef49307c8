namespace Launcher.Studio.Models.Drive
{
    public enum EnumShareToRoles
    {
        Viewer
    }
}
