namespace Launcher.Studio.Models.Drive
{
    public enum EnumShareToType
    {
    }
}
