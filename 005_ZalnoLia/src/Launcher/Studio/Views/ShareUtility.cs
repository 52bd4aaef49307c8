using CaptureSampleCore;
using Launcher.Studio.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Which windows can be shared, and the capture of a shared window.
    /// </summary>
    public static class ShareUtility
    {
        private const int GWL_STYLE = -16;
        private const long WS_CHILD = 0x40000000L;
        private const int GW_OWNER = 4;
        private const int DWMWA_CLOAKED = 14;
        private const uint PW_RENDERFULLCONTENT = 2;

        public static IntPtr _handleForSkip = IntPtr.Zero;

        public static BasicSampleApplication sampleApplication = null;

        public static List<string> _ignoreProcesses = new List<string>() { "ShellExperienceHost", "TextInputHost", "SearchUI", "LockApp" };

        public static List<string> _ignoreWindowTitles = new List<string>() { "Program Manager" };

        public static bool IsSupportWindowsVersion { get; private set; }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINRECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int count);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out WINRECT rect);

        [DllImport("user32.dll")]
        private static extern bool PrintWindow(IntPtr hWnd, IntPtr hdc, uint flags);

        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hWnd, int attribute, out int value, int size);

        /// <summary>
        /// Window capture needs Windows 10 1803 or later; the capture application is made once it is known.
        /// </summary>
        public static void CheckSupportCursorCapture()
        {
            IsSupportWindowsVersion = BasicSampleApplication.IsSupportedGraphicsCapture();
            if (IsSupportWindowsVersion && sampleApplication == null)
            {
                sampleApplication = new BasicSampleApplication();
            }
        }

        /// <summary>
        /// A visible top-level window with a title that is not cloaked, like the ones Alt+Tab shows.
        /// </summary>
        public static bool IsWindowShareable(IntPtr hWnd)
        {
            if (!Win32API.IsWindowVisible(hWnd) || GetWindow(hWnd, GW_OWNER) != IntPtr.Zero)
            {
                return false;
            }
            if ((WindowStyleAPI.GetWindowLong(hWnd, GWL_STYLE).ToInt64() & WS_CHILD) != 0)
            {
                return false;
            }
            long exStyle = WindowStyleAPI.GetWindowLong(hWnd, (int)WindowStyleAPI.GetWindowLongFields.GWL_EXSTYLE).ToInt64();
            if ((exStyle & (long)WindowStyleAPI.ExtendedWindowStyles.WS_EX_TOOLWINDOW) != 0)
            {
                return false;
            }
            int cloaked;
            if (DwmGetWindowAttribute(hWnd, DWMWA_CLOAKED, out cloaked, sizeof(int)) == 0 && cloaked != 0)
            {
                return false;
            }
            return GetWindowTextLength(hWnd) > 0;
        }

        public static bool IsMetroStyleWindow(IntPtr hWnd)
        {
            StringBuilder className = new StringBuilder(256);
            GetClassName(hWnd, className, className.Capacity);
            string name = className.ToString();
            return name == "ApplicationFrameWindow" || name == "Windows.UI.Core.CoreWindow";
        }

        public static string AppNameFromHWND(IntPtr hWnd)
        {
            int length = GetWindowTextLength(hWnd);
            if (length <= 0)
            {
                return string.Empty;
            }
            StringBuilder title = new StringBuilder(length + 1);
            GetWindowText(hWnd, title, title.Capacity);
            return title.ToString();
        }

        /// <summary>
        /// One frame of the window, or null when it cannot be captured (closed or minimized).
        /// </summary>
        public static Bitmap CaptureWindowImage(IntPtr hWnd)
        {
            WINRECT rect;
            if (sampleApplication == null || !sampleApplication.CanCaptureFromHwnd(hWnd) || Win32API.IsIconic(hWnd) || !GetWindowRect(hWnd, out rect))
            {
                return null;
            }
            int width = rect.Right - rect.Left;
            int height = rect.Bottom - rect.Top;
            if (width <= 0 || height <= 0)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                IntPtr hdc = graphics.GetHdc();
                PrintWindow(hWnd, hdc, PW_RENDERFULLCONTENT);
                graphics.ReleaseHdc(hdc);
            }
            return bitmap;
        }
    }
}
