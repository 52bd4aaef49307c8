// Stand-in for Blue.Windows.StickyWindow (the "Sticky Windows" library): a NativeWindow on a WPF window's handle that snaps it to screen edges and to other sticky windows while it is moved or resized.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Interop;
using Blue.Private.Win32Imports;

namespace Blue.Windows
{
    public class StickyWindow : NativeWindow
    {
        private const int WM_SIZING = 0x0214;
        private const int WM_MOVING = 0x0216;
        private const int WM_NCDESTROY = 0x0082;

        private static readonly List<StickyWindow> s_windows = new List<StickyWindow>();

        public StickyWindow(System.Windows.Window window)
        {
            AssignHandle(new WindowInteropHelper(window).EnsureHandle());
            lock (s_windows)
            {
                s_windows.Add(this);
            }
            StickGap = 20;
            StickToScreen = true;
            StickToOther = true;
            StickOnMove = true;
            StickOnResize = true;
        }

        public bool StickToScreen { get; set; }
        public bool StickToOther { get; set; }
        public bool StickOnResize { get; set; }
        public bool StickOnMove { get; set; }
        public int StickGap { get; set; }

        protected override void WndProc(ref Message m)
        {
            if ((m.Msg == WM_MOVING && StickOnMove) || (m.Msg == WM_SIZING && StickOnResize))
            {
                Win32.RECT rect = Marshal.PtrToStructure<Win32.RECT>(m.LParam);
                int edge = m.WParam.ToInt32();
                bool moving = m.Msg == WM_MOVING;
                // WMSZ_*: 1 left, 2 right, 3 top, 4 top-left, 5 top-right, 6 bottom, 7 bottom-left, 8 bottom-right
                bool left = moving || edge == 1 || edge == 4 || edge == 7;
                bool right = moving || edge == 2 || edge == 5 || edge == 8;
                bool top = moving || edge == 3 || edge == 4 || edge == 5;
                bool bottom = moving || edge == 6 || edge == 7 || edge == 8;

                List<int> xLines = new List<int>();
                List<int> yLines = new List<int>();
                if (StickToScreen)
                {
                    var area = Screen.FromRectangle(System.Drawing.Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom)).WorkingArea;
                    xLines.Add(area.Left);
                    xLines.Add(area.Right);
                    yLines.Add(area.Top);
                    yLines.Add(area.Bottom);
                }
                if (StickToOther)
                {
                    lock (s_windows)
                    {
                        foreach (StickyWindow other in s_windows)
                        {
                            Win32.RECT o;
                            if (other == this || other.Handle == IntPtr.Zero || !Win32.GetWindowRect(other.Handle, out o))
                            {
                                continue;
                            }
                            if (o.top - StickGap <= rect.bottom && rect.top <= o.bottom + StickGap)
                            {
                                xLines.Add(o.left);
                                xLines.Add(o.right);
                            }
                            if (o.left - StickGap <= rect.right && rect.left <= o.right + StickGap)
                            {
                                yLines.Add(o.top);
                                yLines.Add(o.bottom);
                            }
                        }
                    }
                }

                int dLeft = left ? Offset(rect.left, xLines) : 0;
                int dRight = right ? Offset(rect.right, xLines) : 0;
                int dTop = top ? Offset(rect.top, yLines) : 0;
                int dBottom = bottom ? Offset(rect.bottom, yLines) : 0;
                if (moving)
                {
                    int dx = Nearest(dLeft, dRight);
                    int dy = Nearest(dTop, dBottom);
                    dLeft = dRight = dx;
                    dTop = dBottom = dy;
                }
                rect.left += dLeft;
                rect.right += dRight;
                rect.top += dTop;
                rect.bottom += dBottom;
                Marshal.StructureToPtr(rect, m.LParam, false);
                base.WndProc(ref m);
                m.Result = new IntPtr(1);
                return;
            }
            if (m.Msg == WM_NCDESTROY)
            {
                lock (s_windows)
                {
                    s_windows.Remove(this);
                }
                base.WndProc(ref m);
                ReleaseHandle();
                return;
            }
            base.WndProc(ref m);
        }

        // the move to the nearest line within StickGap of the edge, or 0
        private int Offset(int edge, List<int> lines)
        {
            int best = 0;
            int bestDistance = StickGap + 1;
            foreach (int line in lines)
            {
                int distance = Math.Abs(line - edge);
                if (distance <= StickGap && distance < bestDistance)
                {
                    bestDistance = distance;
                    best = line - edge;
                }
            }
            return best;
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
