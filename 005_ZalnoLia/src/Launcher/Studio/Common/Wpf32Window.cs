using System;
using System.Windows;
using System.Windows.Interop;

namespace Launcher.Studio.Common
{
    public class Wpf32Window : System.Windows.Forms.IWin32Window
    {
        public Wpf32Window(Window window)
        {
            Handle = new WindowInteropHelper(window).Handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
