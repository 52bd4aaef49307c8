/*
 * Wraps the user32 window-long calls so one SetWindowLong works in both 32- and 64-bit processes,
 * and exposes the extended-style index and tool-window flag that callers pass to it. SetWindowLong
 * picks the export by pointer size and turns a failure into a Win32Exception.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Launcher.Studio.Common
{
    public class WindowStyleAPI
    {
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = (-20)
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);

        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // A pointer size of 4 means a 32-bit process, where user32 exports only SetWindowLong,
            // so the new value is narrowed to 32 bits before the call.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                int tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            // A zero result can also be a legitimate previous value, so it only counts as failure
            // when the last error, reset to 0 beforehand, is now non-zero.
            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new Win32Exception(error);
            }

            return result;
        }

        private static int IntPtrToInt32(IntPtr intPtr)
        {
            // unchecked keeps only the low 32 bits without an overflow exception; for example
            // 0x100000005 becomes 5, and values above Int32.MaxValue wrap to negative.
            return unchecked((int)intPtr.ToInt64());
        }
    }
}
