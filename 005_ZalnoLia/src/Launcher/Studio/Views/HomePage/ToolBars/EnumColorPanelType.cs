namespace Launcher.Studio.Views.HomePage.ToolBars
{
    public enum EnumColorPanelType
    {
        Normal,
        Multitude,
        OnlyPalette
    }
}
