namespace Launcher.Studio.Views.HomePage.ToolBars
{
    public enum MiniIconType
    {
        None,
        LeftRightTop,
        LeftTopBottom,
        RightTopBottom
    }
}
