using System;

namespace Launcher.Studio.Common.Events
{
    public static class SaveProjectChangedEvent
    {
        public static event Action ProjectChanged;

        public static void SaveProjectChanged()
        {
            ProjectChanged?.Invoke();
        }
    }
}
