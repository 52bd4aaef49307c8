using System;
using System.Runtime.InteropServices;

namespace Launcher.Studio.Common
{
    public static class User32Api
    {
        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);
    }
}
