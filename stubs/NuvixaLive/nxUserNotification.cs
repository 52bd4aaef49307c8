// Stand-in for the NuvixaLive engine's nxUserNotification and its kinds (global namespace, as all callers reach it without a using).
using System;

public enum nxUserNotificationKind
{
    kLowFrameRate_DummyError,
    kBadAudio_DummyWarning,
    kBadAudio_Warning,
    kLowFrameRate_Warning,
    kLowDisk,
    kNoDiskSpaceError,
    kRecordError,
    kAudioInputError
}

public class nxUserNotification : IComparable<nxUserNotification>
{
    public nxUserNotificationKind kind;
    public int priority;
    public string description = "";
    public bool needYesNoAnswer;
    public bool discardTake;

    public nxUserNotification(nxUserNotificationKind kind)
    {
        this.kind = kind;
    }

    public int CompareTo(nxUserNotification other)
    {
        return priority.CompareTo(other.priority);
    }
}
