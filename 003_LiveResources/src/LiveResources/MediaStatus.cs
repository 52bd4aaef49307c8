namespace LiveResources
{
    public enum MediaStatus
    {
        Stopped,
        Playing,
        Pause,
        Play
    }
}
