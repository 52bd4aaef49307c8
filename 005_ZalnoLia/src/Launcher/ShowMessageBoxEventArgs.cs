using System;

namespace Launcher
{
    /// <summary>
    /// A notification ControlPanel asks its owner to show; the handler answers through Result and WasCanceled.
    /// </summary>
    public class ShowMessageBoxEventArgs : EventArgs
    {
        public ShowMessageBoxEventArgs(nxUserNotificationKind kind, bool needYesNoAnswer, string description, bool discardTake)
        {
            Kind = kind;
            NeedYesNoAnswer = needYesNoAnswer;
            Description = description;
            DiscardTake = discardTake;
        }

        public ShowMessageBoxEventArgs(nxUserNotificationKind kind, string description)
        {
            Kind = kind;
            Description = description;
        }

        public nxUserNotificationKind Kind { get; private set; }
        public bool NeedYesNoAnswer { get; private set; }
        public string Description { get; private set; }
        public bool DiscardTake { get; private set; }
        public bool? Result { get; set; }
        public bool WasCanceled { get; set; }
    }
}
