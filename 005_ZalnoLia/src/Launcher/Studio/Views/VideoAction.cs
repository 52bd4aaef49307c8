namespace Launcher.Studio.Views
{
    public enum VideoAction
    {
        Play,
        Pause,
        Stop
    }
}
