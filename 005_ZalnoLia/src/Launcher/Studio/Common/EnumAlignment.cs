namespace Launcher.Studio.Common
{
    public enum EnumAlignment
    {
        Left,
        Center,
        Right
    }
}
