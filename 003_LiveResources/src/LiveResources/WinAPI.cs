using System;
using System.Runtime.InteropServices;

namespace LiveResources
{
    public enum DpiType
    {
        MDT_EFFECTIVE_DPI = 0,
        MDT_RAW_DPI = 2
    }

    public static class WinAPI
    {
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TRANSPARENT = 0x00000020;

        public enum CompositionAction : uint
        {
            DWM_EC_DISABLECOMPOSITION = 0,
            DWM_EC_ENABLECOMPOSITION = 1
        }

        // The annotation tool bar registers these on the control panel's window: the values of the
        // Launcher's ProSDK.HotkeyType cases (Cursor, Undo, Redo) that ControlPanel.HwndHook handles.
        public enum HotkeyId
        {
            ResColorPage = 23, // Esc: cursor tool, main panel back on top
            ResAnnotationUndo = 14,
            ResAnnotationRedo = 15
        }

        [Flags]
        public enum EventModifierKeys : uint
        {
            MOD_CONTROL = 0x0002,
            MOD_SHIFT = 0x0004
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINTSTRUCT
        {
            public int x;
            public int y;

            public POINTSTRUCT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool enabled);

        [DllImport("dwmapi.dll")]
        public static extern int DwmEnableComposition(CompositionAction action);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(POINTSTRUCT pt, uint flags);

        [DllImport("shcore.dll")]
        public static extern int GetDpiForMonitor(IntPtr hmonitor, DpiType dpiType, out uint dpiX, out uint dpiY);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
