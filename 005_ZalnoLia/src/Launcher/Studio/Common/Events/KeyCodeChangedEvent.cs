using System;
using System.Windows.Input;

namespace Launcher.Studio.Common.Events
{
    public static class KeyCodeChangedEvent
    {
        public static event Action<Key, Key, string> KeyCodeChanged;

        public static void KeyChanged(Key oldKey, Key newKey, string shortcutName)
        {
            KeyCodeChanged?.Invoke(oldKey, newKey, shortcutName);
        }
    }
}
