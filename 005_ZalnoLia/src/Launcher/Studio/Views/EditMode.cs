namespace Launcher.Studio.Views
{
    public enum EditMode
    {
        View,
        Edit
    }
}
