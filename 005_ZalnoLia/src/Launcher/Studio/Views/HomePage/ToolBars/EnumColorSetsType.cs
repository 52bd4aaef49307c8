namespace Launcher.Studio.Views.HomePage.ToolBars
{
    public enum EnumColorSetsType
    {
        Others,
        Sticky
    }
}
