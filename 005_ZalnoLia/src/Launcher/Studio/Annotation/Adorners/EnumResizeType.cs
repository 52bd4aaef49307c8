namespace Launcher.Studio.Annotation.Adorners
{
    public enum EnumResizeType
    {
        NorthWest,
        NorthEast,
        SouthWest,
        SouthEast
    }
}
