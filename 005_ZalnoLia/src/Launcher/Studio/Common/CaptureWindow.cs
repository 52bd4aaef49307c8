/*
 * Captures the full pixel area of one screen and returns it as a WPF ImageSource. The pixels are
 * copied into a GDI+ bitmap, turned into a GDI HBITMAP, wrapped as a BitmapSource, and then the
 * HBITMAP and bitmap are released.
 */
using System;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Launcher.Studio.Common
{
    public static class CaptureWindow
    {
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        public static System.Windows.Media.ImageSource GetImageSourceFromScreen(Screen screen, double dpi)
        {
            Bitmap bitmap = new Bitmap(screen.Bounds.Width, screen.Bounds.Height);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // The source point is the screen's own top-left in virtual-desktop coordinates,
                // which can be negative on secondary monitors, while the destination is always the
                // bitmap origin.
                g.CopyFromScreen(screen.Bounds.Left, screen.Bounds.Top, 0, 0, new System.Drawing.Size(screen.Bounds.Width, screen.Bounds.Height));
                if (bitmap != null)
                {
                    IntPtr HBitmap = bitmap.GetHbitmap();
                    System.Windows.Media.Imaging.BitmapSource bitmapSource;
                    bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        HBitmap,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    // The handle from GetHbitmap is a separate GDI object that Dispose on the
                    // bitmap does not free, so it is deleted here once the BitmapSource exists.
                    DeleteObject(HBitmap);
                    bitmap.Dispose(); bitmap = null;
                    return bitmapSource;
                }
            }
            return null;
        }
    }
}
