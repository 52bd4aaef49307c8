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
        }

        public ShowMessageBoxEventArgs(nxUserNotificationKind kind, string description)
        {
        }

        public bool? Result { get; set; }
        public bool WasCanceled { get; set; }
    }
}
