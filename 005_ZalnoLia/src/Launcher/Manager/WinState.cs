namespace Launcher.Manager
{
    public enum WinState
    {
        Stop,
        Start
    }
}
