using System.Windows.Input;

namespace Launcher.Studio.Common.Events
{
    public static class KeyCodeChangedEvent
    {
        // nothing here listens for a changed shortcut key
        public static void KeyChanged(Key oldKey, Key newKey, string shortcutName)
        {
        }
    }
}
