namespace Launcher.Manager
{
    public enum WindowStatus
    {
        Normal,
        Maxmize
    }
}
