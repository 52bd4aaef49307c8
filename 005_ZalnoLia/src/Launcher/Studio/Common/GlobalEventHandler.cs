namespace Launcher.Studio.Common
{
    public delegate void GlobalEventHandler<T>(T args);
}
