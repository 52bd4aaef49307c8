namespace Launcher.Studio.Annotation.Adorners
{
    public enum DragMode
    {
        None,
        Move,
        Resize
    }
}
