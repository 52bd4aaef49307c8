namespace Launcher.Studio.Annotation
{
    public enum EnumDrawTool
    {
        cursor,
        pen,
        highlight,
        rectangle,
        circle,
        line,
        eraser
    }
}
