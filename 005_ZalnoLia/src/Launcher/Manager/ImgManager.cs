/*
 * Moves images between GDI+ bitmaps, WPF bitmap sources, PNG-encoded byte arrays and raw pixel
 * buffers, and captures window contents. Captures use either a screen copy at the window's
 * position or PrintWindow into a memory device context. They are built from the Win32 calls
 * declared at the top, and the DC and bitmap handles are released after the pixels are copied out.
 * PNG encoding is the common route for turning either bitmap kind into bytes or a BitmapSource
 * back into a Bitmap. GetStride supplies the row padding used when wrapping an external pixel
 * buffer.
 */
using Launcher.Studio.Common;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Launcher.Manager
{
    public class ImgManager
    {
        /// <summary>
        /// Handles from the Create calls must be released with DeleteDC or DeleteObject, and a DC
        /// from GetWindowDC with ReleaseDC.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        public static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern int DeleteDC(IntPtr hdc);

        [DllImport("gdi32")]
        static extern int DeleteObject(IntPtr o);

        [DllImport("user32.dll")]
        public static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, UInt32 nFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Declared with Rectangle where Win32 fills a RECT: the four ints land in order, so X and
        /// Y receive left and top while Width and Height receive the right and bottom screen
        /// coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int GetWindowRect(IntPtr hwnd, out System.Drawing.Rectangle lpRect);

        public static System.Drawing.Bitmap ImageFromHandle(IntPtr handle)
        {
            Rectangle rect = new Rectangle();
            int rectangle = GetWindowRect(handle, out rect);
            // Copies a fixed 1280 by 720 block of the screen starting at the window's top-left
            // corner, whatever the window's real size, so anything drawn over the window is
            // captured too.
            Bitmap returnImg = new Bitmap(1280, 720);

            using (Graphics g = Graphics.FromImage(returnImg))
            {
                g.CopyFromScreen(rect.Location, System.Drawing.Point.Empty, new System.Drawing.Size(1280, 720), System.Drawing.CopyPixelOperation.SourceCopy);
                g.DrawImage(returnImg, 0, 0, returnImg.Width,   returnImg.Height);
            }

            return returnImg;
        }

        public static byte[] ByteFromSource(BitmapSource bitmapsource)
        {
            byte[] data =null;
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                // The result is a complete PNG file for a single frame, not raw pixels.
                encoder.Frames.Add(BitmapFrame.Create(bitmapsource));
                encoder.Save(stream);
                data = stream.ToArray();
            }
            return data;
        }

        public static BitmapSource BitmapSourceFromBitmap(System.Drawing.Bitmap bitmap)
        {
            // The locked bytes are described to WPF as Bgra32 whatever the bitmap's own format, so
            // the input is expected to be 32 bits per pixel; other layouts would be read with the
            // wrong stride and channel order.
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            BitmapSource returnbitmap = BitmapSource.Create(bitmapData.Width, bitmapData.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution, PixelFormats.Bgra32, null, bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);
            // BitmapSource.Create copies the pixels, so unlocking afterwards leaves the returned
            // source valid.
            bitmap.UnlockBits(bitmapData);
            return returnbitmap;
        }

        public static byte[] BitmapToBytes(Bitmap Bitmap)
        {
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                // Produces PNG file bytes; the stream is closed in the finally block whether or
                // not Save throws.
                Bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                byte[] byteImage = new Byte[ms.Length];
                byteImage = ms.ToArray();
                return byteImage;
            }
            catch (ArgumentNullException ex)
            {
                throw ex;
            }
            finally
            {
                ms.Close();
            }
        }

        public static BitmapSource BitmapSourceFromBytes(int width, int height, byte[] imageData)
        {
            try
            {
                var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                // imageData is expected to hold rows of 4-byte pixels with no padding, width times
                // height times 4 bytes long, for example 921,600 for 640 by 360; the bytes are
                // copied unchanged and then labelled Bgra32.
                System.Runtime.InteropServices.Marshal.Copy(imageData, 0, data.Scan0, imageData.Length);
                var returnMap = BitmapSource.Create(data.Width, data.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution,
                PixelFormats.Bgra32, null, data.Scan0, data.Stride * data.Height, data.Stride);
                bitmap.UnlockBits(data);
                bitmap.Dispose();

                return returnMap;
            }

            catch (Exception ex)
            {
                // Any failure returns null instead of throwing.
                return null;
            }

        }

        public static System.Drawing.Bitmap GetWindow(IntPtr hWnd)
        {
            try
            {
                var hdcSrc = GetWindowDC(hWnd);

                //Create a bitmap we can copy it to 
                //grab a bit map of the current window                          
                System.Drawing.Rectangle windowRect = new System.Drawing.Rectangle();
                GetWindowRect(hWnd, out windowRect);
                // With the Rectangle layout above, Width minus X is right minus left and Height
                // minus Y is bottom minus top, giving the window's true size; a window spanning
                // 100 to 740 horizontally gives 640.
                var hBitmap = CreateCompatibleBitmap(hdcSrc, windowRect.Width - windowRect.X, windowRect.Height - windowRect.Y);
                var hdcDest = CreateCompatibleDC(hdcSrc);

                //Select the compatible bitmap into the compatiblgzae DC
                SelectObject(hdcDest, hBitmap);

                //Print into this bitmap
                PrintWindow(hWnd, hdcDest, 0);
                // PrintWindow has the window draw itself into the memory DC, so covered windows
                // are still captured; FromHbitmap makes its own GDI+ copy, which is why the
                // HBITMAP can be deleted right after.
                var bitmap = System.Drawing.Image.FromHbitmap(hBitmap);
                //Clean up 

                ReleaseDC(hWnd, hdcSrc);
                DeleteDC(hdcDest);
                DeleteObject(hBitmap);
                return bitmap;
            }
            catch
            {

            }
            // Reached only when an exception was thrown above.
            return null;
        }

        /// <summary>
        /// Captures the part of a window given by rect, in window-relative pixels, by printing the
        /// whole window into one bitmap and copying that part into a second bitmap of rect's size.
        /// </summary>
        public static System.Drawing.Bitmap CaptureWindow(IntPtr hWnd, System.Drawing.Rectangle rect)
        {
            //get the hDC of the target window
            var hdcSrc = GetWindowDC(hWnd);

            //create a device context we can copy to
            var hdcDest = CreateCompatibleDC(hdcSrc);
            var hdcDest2 = CreateCompatibleDC(hdcSrc);

            //Create a bitmap we can copy it to 
            //grab a bit map of the current window                          
            Rectangle rect1 = new Rectangle();
            GetWindowRect(hWnd, out rect1);
            var hBitmap = CreateCompatibleBitmap(hdcSrc, rect1.Right - rect1.Left, rect1.Bottom - rect1.Top);
            var hBitmap2 = CreateCompatibleBitmap(hdcSrc, rect.Right - rect.Left, rect.Bottom - rect.Top);

            //Select the compatible bitmap into the compatiblgetze DC
            SelectObject(hdcDest, hBitmap);
            SelectObject(hdcDest2, hBitmap2);

            //Print into this bitmap
            PrintWindow(hWnd, hdcDest, 0);

            // The source offset is rect.Left and rect.Top inside the printed window; rect (100,
            // 50, 200, 100) yields a 200 by 100 image starting 100 pixels in and 50 down.
            BitBlt(hdcDest2, 0, 0, rect.Right - rect.Left, rect.Bottom - rect.Top, hdcDest, rect.Left, rect.Top, 0x40cc0020);

            var bitmap = System.Drawing.Image.FromHbitmap(hBitmap2);
            ReleaseDC(hWnd, hdcSrc);
            DeleteDC(hdcDest);
            DeleteDC(hdcDest2);
            DeleteObject(hBitmap);
            DeleteObject(hBitmap2);
            //Return the image

            return bitmap;
        }


        /// <summary>
        /// Produces a PNG-backed BitmapImage of exactly width by height pixels, 64 by 88 by
        /// default, stretched if the source aspect ratio differs; the abort callback is required by
        /// GetThumbnailImage and always answers no.
        /// </summary>
        public static BitmapImage GetImageThumbnail(String fileName, Int32 width = 64, Int32 height = 88)
        {
            BitmapImage bitmap = null;
            try
            {
                var image = System.Drawing.Image.FromFile(fileName);
                var thumb = image.GetThumbnailImage(width, height, () => false, IntPtr.Zero);

                image.Dispose();

                if (thumb != null)
                {
                    bitmap = new BitmapImage();
                    bitmap.BeginInit();

                    // The stream is left open because a BitmapImage with the default cache option
                    // may read its StreamSource after EndInit.
                    var ms = new System.IO.MemoryStream();
                    thumb.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    // Rewinds so decoding starts at the PNG header just written.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);

                    bitmap.StreamSource = ms;
                    bitmap.EndInit();

                    thumb.Dispose();
                }
            }
            catch (Exception ex)
            {
            }

            // Null when the file cannot be loaded or no thumbnail is produced; exceptions are
            // swallowed.
            return bitmap;
        }

        /// <summary>
        /// Treats imgAddress as a pointer to height rows of 32-bit premultiplied ARGB pixels,
        /// padded to GetStride's row size, and returns them as PNG bytes. The Bitmap wraps that
        /// memory rather than copying it, so the buffer must stay valid until the method returns.
        /// With the 640 by 360 defaults the stride is 2,560 and 921,600 bytes are read.
        /// </summary>
        public static byte[] ByteFromInt64(Int64 imgAddress, int width = 640, int height = 360)
        {
            byte[] bytes = null;
            int stride = 0;
            int bytesPerPixel = 0;
            GetStride(width, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, ref stride, ref bytesPerPixel);
            var ptr = new IntPtr(imgAddress);

            //We can convert a pointer to a buffer into a Bitmap:
            Bitmap TheBitmap = new System.Drawing.Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, ptr);

            MemoryStream ms = new MemoryStream();
            TheBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            bytes = ms.ToArray();

            ms.Close();
            ms.Dispose();
            TheBitmap.Dispose();

            return bytes;
        }

        public static void GetStride(int width, System.Drawing.Imaging.PixelFormat format, ref int stride, ref int bytesPerPixel)
        {
            var bitsPerPixel = System.Drawing.Image.GetPixelFormatSize(format);
            bytesPerPixel = (bitsPerPixel + 7) / 8;
            // Rows are rounded up to a multiple of 4 bytes: width 641 at 24 bits gives 3 bytes per
            // pixel and 1,923 bytes, padded to 1,924.
            stride = 4 * ((width * bytesPerPixel + 3) / 4);
        }

        public static byte[] BytesFromRenderTargetBitmap(System.Windows.Media.Imaging.RenderTargetBitmap renderTarget)
        {
            //There has to be a pixel height and width, otherwise there is nothing to capture and we receive an exception.
            if (renderTarget != null && renderTarget.PixelHeight != 0 && renderTarget.PixelWidth != 0)
            {
                // Allocate the bytes for the screen shot.
                int stride = renderTarget.PixelWidth * renderTarget.Format.BitsPerPixel / 8;
                // This stride has no padding; 1280 by 720 at 32 bits gives 5,120 bytes per row and
                // 3,686,400 in total, in the render target's own pixel format.
                int bytesPerAllocate = stride * renderTarget.PixelHeight;
                byte[] imageData = new byte[bytesPerAllocate];

                // Copy them to bytes
                renderTarget.CopyPixels(imageData, stride, 0);
                return imageData;
            }

            return null;
        }

        public static byte[] BytesFromMemoryStream(System.IO.MemoryStream stream, Int32 skip)
        {
            // Copies everything after the first skip bytes and leaves the stream position at its
            // end; a 1,000-byte stream with skip 54 gives 946 bytes.
            byte[] imageData = new byte[stream.Length - skip];
            stream.Seek(skip, System.IO.SeekOrigin.Begin);
            stream.Read(imageData, 0, Convert.ToInt32(stream.Length - skip));

            return imageData;
        }

        public static MemoryStream MemoryStreamFromBitmapSource(System.Windows.Media.Imaging.BitmapSource bitmapSource)
        {
            // The returned stream belongs to the caller and sits at its end after Save; rewind it
            // before reading, or pass it to BytesFromMemoryStream, which seeks by itself.
            MemoryStream ms = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(ms);

            return ms;
        }

        public static System.Drawing.Bitmap BitmapFromBitmapSource(BitmapSource bitmapsource)
        {
            Bitmap returnbitmap;
            using(MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapsource));
                encoder.Save(stream);
                using (Bitmap temp = new Bitmap(stream))
                {
                    // new Bitmap(temp) copies the image so the result no longer depends on the
                    // stream, which GDI+ otherwise needs open for the bitmap's lifetime.
                    returnbitmap = new Bitmap(temp);
                }
            }

            return returnbitmap;
        }
    }
}
