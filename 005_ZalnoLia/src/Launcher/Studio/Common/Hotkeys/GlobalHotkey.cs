/*
 * Holds one hotkey binding as plain settable data: a modifier and key pair, a name, the action to
 * run, and a flag that the constructor sets to true unless the caller passes otherwise.
 */
using System;
using System.Windows.Input;

namespace Launcher.Studio.Common.Hotkeys
{
    public class GlobalHotkey
    {
        public ModifierKeys Modifier { get; set; }
        public Key Key { get; set; }
        public string Name { get; set; }
        public Action Callback { get; set; }
        public bool CanExecute { get; set; }

        public GlobalHotkey(ModifierKeys modifier, Key key, string name, Action callbackMethod, bool canExecute = true)
        {
            Modifier = modifier;
            Key = key;
            Name = name;
            Callback = callbackMethod;
            CanExecute = canExecute;
        }
    }
}
