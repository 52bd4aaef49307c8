using System;
using System.Windows;

namespace Launcher.Studio.Annotation.Utility
{
    /// <summary>
    /// One view added to or removed from the canvas (both null when the change is not to be recorded).
    /// </summary>
    public class OneElementAddingOrRemovingEventArgs : EventArgs
    {
        public OneElementAddingOrRemovingEventArgs(UIElement addedItem, UIElement removedItem)
        {
            AddedItem = addedItem;
            RemovedItem = removedItem;
        }

        public UIElement AddedItem { get; private set; }
        public UIElement RemovedItem { get; private set; }
    }
}
