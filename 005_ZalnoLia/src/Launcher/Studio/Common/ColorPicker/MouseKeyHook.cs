using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Launcher.Studio.Common.ColorPicker
{
    /// <summary>
    /// A global low-level mouse hook: reports every mouse move and left click on the desktop while started.
    /// </summary>
    public class MouseKeyHook
    {
        public delegate void MouseMoveHandler(object sender, MouseEventArgs e);
        public delegate void MouseClickHandler(object sender, MouseEventArgs e);

        public event MouseMoveHandler MouseMoveEvent;
        public event MouseClickHandler MouseClickEvent;

        private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        private const int WH_MOUSE_LL = 14;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public int X;
            public int Y;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        private readonly LowLevelMouseProc m_proc;
        private IntPtr m_hookID = IntPtr.Zero;

        public MouseKeyHook()
        {
            m_proc = HookCallback;
        }

        public void Hook_Start()
        {
            if (m_hookID == IntPtr.Zero)
            {
                using (Process process = Process.GetCurrentProcess())
                using (ProcessModule module = process.MainModule)
                {
                    m_hookID = SetWindowsHookEx(WH_MOUSE_LL, m_proc, GetModuleHandle(module.ModuleName), 0);
                }
                if (m_hookID == IntPtr.Zero)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }
        }

        public void Hook_Clear()
        {
            if (m_hookID != IntPtr.Zero)
            {
                UnhookWindowsHookEx(m_hookID);
                m_hookID = IntPtr.Zero;
            }
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                MSLLHOOKSTRUCT info = (MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(MSLLHOOKSTRUCT));
                int message = wParam.ToInt32();
                if (message == WM_MOUSEMOVE)
                {
                    MouseMoveEvent?.Invoke(this, new MouseEventArgs(MouseButtons.None, 0, info.X, info.Y, 0));
                }
                else if (message == WM_LBUTTONDOWN)
                {
                    MouseClickEvent?.Invoke(this, new MouseEventArgs(MouseButtons.Left, 1, info.X, info.Y, 0));
                }
            }
            return CallNextHookEx(m_hookID, nCode, wParam, lParam);
        }
    }
}
