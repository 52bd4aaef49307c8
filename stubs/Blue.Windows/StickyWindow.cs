// Stand-in for Blue.Windows.StickyWindow (the "Sticky Windows" library): a NativeWindow on a WPF window's handle that snaps it to the screen edges while it is moved.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Interop;
using Blue.Private.Win32Imports;

namespace Blue.Windows
{
    public class StickyWindow : NativeWindow
    {
        private const int WM_MOVING = 0x0216;

        public StickyWindow(System.Windows.Window window)
        {
            AssignHandle(new WindowInteropHelper(window).EnsureHandle());
            StickGap = 20;
        }

        // the callers stick to the screen on move only (StickToOther and StickOnResize are always false)
        public bool StickToScreen { get; set; }
        public bool StickToOther { get; set; }
        public bool StickOnResize { get; set; }
        public bool StickOnMove { get; set; }
        public int StickGap { get; set; }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_MOVING && StickOnMove && StickToScreen)
            {
                Win32.RECT rect = Marshal.PtrToStructure<Win32.RECT>(m.LParam);
                var area = Screen.FromRectangle(System.Drawing.Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom)).WorkingArea;
                int dx = Nearest(Offset(rect.left, area.Left, area.Right), Offset(rect.right, area.Left, area.Right));
                int dy = Nearest(Offset(rect.top, area.Top, area.Bottom), Offset(rect.bottom, area.Top, area.Bottom));
                rect.left += dx;
                rect.right += dx;
                rect.top += dy;
                rect.bottom += dy;
                Marshal.StructureToPtr(rect, m.LParam, false);
                base.WndProc(ref m);
                m.Result = new IntPtr(1);
                return;
            }
            base.WndProc(ref m);
        }

        // the move to the nearer of the two screen edges when it is within StickGap of the window's edge, or 0
        private int Offset(int edge, int first, int second)
        {
            int best = Math.Abs(first - edge) <= Math.Abs(second - edge) ? first - edge : second - edge;
            return Math.Abs(best) <= StickGap ? best : 0;
        }

        private static int Nearest(int a, int b)
        {
            if (a == 0)
            {
                return b;
            }
            if (b == 0)
            {
                return a;
            }
            return Math.Abs(a) <= Math.Abs(b) ? a : b;
        }
    }
}
