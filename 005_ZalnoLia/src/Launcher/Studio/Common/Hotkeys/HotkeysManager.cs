using System;
using System.Runtime.InteropServices;

namespace Launcher.Studio.Common.Hotkeys
{
    public static class HotkeysManager
    {
        private static IntPtr m_hookID = IntPtr.Zero;

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        public static void ShutdownSystemHook()
        {
            if (m_hookID != IntPtr.Zero)
            {
                UnhookWindowsHookEx(m_hookID);
                m_hookID = IntPtr.Zero;
            }
        }
    }
}
