/*
 * Manages Desktop Window Manager live thumbnails, keeping at most one registered thumbnail per
 * source window in a static map keyed by the source handle. CreateThumbnail registers a thumbnail
 * the first time a source is seen and, on later calls, only resends its properties with the new
 * destination rectangle. CloseThumbnail and CloseThumbnails unregister thumbnails and drop their
 * entries, so a source closed this way gets a fresh registration on its next CreateThumbnail. The
 * map is static, so every caller in the process shares the same set of thumbnails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Launcher.Studio.Common
{
    public class DWMUtils
    {
        /// <summary>
        /// Bit flags for dwFlags that tell DwmUpdateThumbnailProperties which fields of the
        /// properties struct to apply; fields whose flag is not set are ignored.
        /// </summary>
        public static readonly int DWM_TNP_RECTDESTINATION = 0x00000001;
        public static readonly int DWM_TNP_RECTSOURCE = 0x00000002;
        public static readonly int DWM_TNP_OPACITY = 0x00000004;
        public static readonly int DWM_TNP_VISIBLE = 0x00000008;
        public static readonly int DWM_TNP_SOURCECLIENTAREAONLY = 0x00000010;

        private static readonly int GWL_STYLE = (-16);
        private static readonly ulong WS_VISIBLE = 0x10000000L;
        private static readonly ulong WS_BORDER = 0x00800000L;
        private static readonly ulong TARGETWINDOW = WS_BORDER | WS_VISIBLE;
        /// <summary>
        /// Maps each source window handle to its thumbnail handle; an entry can hold IntPtr.Zero,
        /// which the close methods skip.
        /// </summary>
        private static Dictionary<IntPtr, IntPtr> dicShowThumbnails = new Dictionary<IntPtr, IntPtr>();

        [DllImport("dwmapi.dll")]
        private static extern int DwmRegisterThumbnail(IntPtr dest, IntPtr src, out IntPtr thumb);

        [DllImport("dwmapi.dll")]
        private static extern int DwmUnregisterThumbnail(IntPtr thumb);

        [DllImport("dwmapi.dll")]
        private static extern int DwmUpdateThumbnailProperties(
                        IntPtr hThumb,
                        ref DWM_THUMBNAIL_PROPERTIES props);

        [DllImport("user32.dll")]
        private static extern ulong GetWindowLongA(IntPtr hWnd, int nIndex);

        private delegate bool EnumWindowsCallback(IntPtr hwnd, int lParam);

        [DllImport("user32.dll")]
        private static extern int EnumWindows(EnumWindowsCallback lpEnumFunc, int lParam);

        [DllImport("user32.dll")]
        public static extern void GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void CreateThumbnail(IntPtr destination, IntPtr source, RECT dest)
        {
            if (!dicShowThumbnails.ContainsKey(source))
            {
                CloseThumbnail(source);
                IntPtr pNewThumbnail;
                // The result is an HRESULT, and 0 (S_OK) is the only value treated as success.
                int hr = DwmRegisterThumbnail(destination, source, out pNewThumbnail);
                if (hr == 0)
                {
                    DWM_THUMBNAIL_PROPERTIES props = new DWM_THUMBNAIL_PROPERTIES();
                    // Without DWM_TNP_RECTSOURCE the rcSource field is not applied;
                    // fSourceClientAreaOnly false includes the source window's frame, and opacity
                    // 255 is fully opaque.
                    props.dwFlags = DWM_TNP_SOURCECLIENTAREAONLY | DWM_TNP_VISIBLE | DWM_TNP_OPACITY | DWM_TNP_RECTDESTINATION;
                    props.fSourceClientAreaOnly = false;
                    props.fVisible = true;
                    props.opacity = 255;
                    props.rcDestination = dest;
                    hr = DwmUpdateThumbnailProperties(pNewThumbnail, ref props);
                }
                // The entry is added whether or not registration succeeded, so every later call
                // for this source takes the update branch instead of registering again.
                dicShowThumbnails.Add(source, pNewThumbnail);
            }
            else
            {
                //Update again since the source windows size may change
                DWM_THUMBNAIL_PROPERTIES props = new DWM_THUMBNAIL_PROPERTIES();
                props.dwFlags = DWM_TNP_SOURCECLIENTAREAONLY | DWM_TNP_VISIBLE | DWM_TNP_OPACITY | DWM_TNP_RECTDESTINATION;
                props.fSourceClientAreaOnly = false;
                props.fVisible = true;
                props.opacity = 255;
                props.rcDestination = dest;
                // The stored handle is reused; only the flags, visibility, opacity and destination
                // rectangle are sent again.
                DwmUpdateThumbnailProperties(dicShowThumbnails[source], ref props);
            }
        }

        public static void CloseThumbnail(IntPtr source)
        {
            try
            {
                // Unknown sources are ignored, so calling this twice or for a never-shown window
                // does nothing.
                if (dicShowThumbnails.ContainsKey(source))
                {
                    if (dicShowThumbnails[source] != IntPtr.Zero)
                        DwmUnregisterThumbnail(dicShowThumbnails[source]);
                    dicShowThumbnails.Remove(source);
                }
            } catch(Exception ex)
            {
                // Errors are logged and swallowed, so callers never see an exception from closing.
                Global.LogError("CloseThumbnail error: " + ex);
            }
        }

        public static void CloseThumbnails()
        {
            try
            {
                List<IntPtr> keys = dicShowThumbnails.Keys.ToList<IntPtr>();
                // Every stored non-zero thumbnail is unregistered first, then the whole map is
                // emptied in one step.
                foreach (IntPtr key in keys)
                {
                    if (dicShowThumbnails[key] != IntPtr.Zero)
                        DwmUnregisterThumbnail(dicShowThumbnails[key]);
                }
                dicShowThumbnails.Clear();
                keys.Clear();
                keys = null;
            }
            catch (Exception ex)
            {
                Global.LogError("CloseThumbnails error: " + ex);
            }


        }

        /// <summary>
        /// Works on a raw thumbnail handle and leaves the map untouched; assigning Zero below
        /// changes only this method's copy of the parameter, not the caller's variable.
        /// </summary>
        public static void UnregisterThumbnail(IntPtr oldHandle)
        {
            if (oldHandle != IntPtr.Zero)
            {
                int hr = DwmUnregisterThumbnail(oldHandle);
                oldHandle = IntPtr.Zero;
            }
        }
    }

}
