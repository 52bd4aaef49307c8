// Stand-in for CaptureSampleCore (the Windows.Graphics.Capture sample library): its support check and whether a window can be captured.
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace CaptureSampleCore
{
    public class BasicSampleApplication
    {
        // Windows.Graphics.Capture came with Windows 10 version 1803 (build 17134)
        public static bool IsSupportedGraphicsCapture()
        {
            object build = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", null);
            int number;
            return build != null && int.TryParse(build.ToString(), out number) && number >= 17134;
        }

        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        // a capture item can be made of an existing visible window
        public bool CanCaptureFromHwnd(IntPtr hwnd)
        {
            return hwnd != IntPtr.Zero && IsWindow(hwnd) && IsWindowVisible(hwnd);
        }
    }
}
