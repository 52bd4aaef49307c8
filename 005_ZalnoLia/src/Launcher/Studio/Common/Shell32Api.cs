using System;
using System.Runtime.InteropServices;

namespace Launcher.Studio.Common
{
    public static class Shell32Api
    {
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        public static string GetDownloadFolder()
        {
            IntPtr path;
            Marshal.ThrowExceptionForHR(SHGetKnownFolderPath(KnownFolder.Downloads, 0, IntPtr.Zero, out path));
            try
            {
                return Marshal.PtrToStringUni(path);
            }
            finally
            {
                Marshal.FreeCoTaskMem(path);
            }
        }
    }
}
