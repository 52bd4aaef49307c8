namespace Launcher.Studio.Annotation.Adorners
{
    public enum CursorSelectMode
    {
        None,
        Normal,
        Move
    }
}
