namespace Launcher.Studio.Common
{
    public enum EnumWidgetsMode
    {
        None,
        Sticky,
        LowerThird
    }
}
