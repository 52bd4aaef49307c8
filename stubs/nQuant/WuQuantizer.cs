// Stand-in for nQuant's WuQuantizer: reduces a 32-bit bitmap to an 8-bit palette image (median cut over a 15-bit colour histogram).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace nQuant
{
    public class WuQuantizer
    {
        private const int MaxColors = 256;

        public Image QuantizeImage(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            int[] pixels = new int[width * height];
            BitmapData source = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(source.Scan0 + y * source.Stride, pixels, y * width, width);
                }
            }
            finally
            {
                image.UnlockBits(source);
            }

            // histogram of 5-bit-per-channel colours, with sums for the exact averages
            int[] count = new int[32768];
            long[] sumR = new long[32768], sumG = new long[32768], sumB = new long[32768];
            foreach (int argb in pixels)
            {
                int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
                int bin = ((r >> 3) << 10) | ((g >> 3) << 5) | (b >> 3);
                count[bin]++;
                sumR[bin] += r;
                sumG[bin] += g;
                sumB[bin] += b;
            }
            List<int> used = new List<int>();
            for (int bin = 0; bin < count.Length; bin++)
            {
                if (count[bin] > 0)
                {
                    used.Add(bin);
                }
            }

            // median cut: split the box holding most pixels along its widest channel
            List<List<int>> boxes = new List<List<int>> { used };
            while (boxes.Count < MaxColors)
            {
                List<int> box = null;
                long most = 0;
                foreach (List<int> candidate in boxes)
                {
                    long pixelsInBox = 0;
                    foreach (int bin in candidate)
                    {
                        pixelsInBox += count[bin];
                    }
                    if (candidate.Count > 1 && pixelsInBox > most)
                    {
                        most = pixelsInBox;
                        box = candidate;
                    }
                }
                if (box == null)
                {
                    break;
                }
                int shift = WidestChannelShift(box);
                box.Sort((a, b) => ((a >> shift) & 31).CompareTo((b >> shift) & 31));
                long half = 0;
                int split = 0;
                while (split < box.Count - 1 && (half += count[box[split]]) < most / 2)
                {
                    split++;
                }
                split = Math.Max(1, Math.Min(split + 1, box.Count - 1));
                boxes.Remove(box);
                boxes.Add(box.GetRange(0, split));
                boxes.Add(box.GetRange(split, box.Count - split));
            }

            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = result.Palette;
            byte[] indexOfBin = new byte[32768];
            for (int i = 0; i < boxes.Count; i++)
            {
                long n = 0, r = 0, g = 0, b = 0;
                foreach (int bin in boxes[i])
                {
                    n += count[bin];
                    r += sumR[bin];
                    g += sumG[bin];
                    b += sumB[bin];
                    indexOfBin[bin] = (byte)i;
                }
                palette.Entries[i] = n == 0 ? Color.Black : Color.FromArgb(255, (int)(r / n), (int)(g / n), (int)(b / n));
            }
            for (int i = boxes.Count; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.Black;
            }
            result.Palette = palette;

            BitmapData target = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                byte[] row = new byte[width];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int argb = pixels[y * width + x];
                        row[x] = indexOfBin[((((argb >> 16) & 0xFF) >> 3) << 10) | ((((argb >> 8) & 0xFF) >> 3) << 5) | ((argb & 0xFF) >> 3)];
                    }
                    Marshal.Copy(row, 0, target.Scan0 + y * target.Stride, width);
                }
            }
            finally
            {
                result.UnlockBits(target);
            }
            return result;
        }

        private static int WidestChannelShift(List<int> box)
        {
            int bestShift = 0, bestRange = -1;
            foreach (int shift in new[] { 10, 5, 0 })
            {
                int min = 31, max = 0;
                foreach (int bin in box)
                {
                    int value = (bin >> shift) & 31;
                    min = Math.Min(min, value);
                    max = Math.Max(max, value);
                }
                if (max - min > bestRange)
                {
                    bestRange = max - min;
                    bestShift = shift;
                }
            }
            return bestShift;
        }
    }
}
