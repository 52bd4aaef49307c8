namespace Launcher.Studio.Annotation
{
    public enum ShapeMode
    {
        None,
        Line,
        Rectangle,
        Ellipse
    }
}
