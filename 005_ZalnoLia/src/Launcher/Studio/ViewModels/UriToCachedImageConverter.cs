using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Launcher.Studio.ViewModels
{
    using Launcher.Studio.Common;

    /// <summary>
    /// Cache the image so the file is not locked. Useful when changing images in the layout e.g. updating a gif
    /// </summary>
    public class UriToCachedImageConverter : IValueConverter
    {
        /// <summary>
        /// Convert value to image source
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                // value.ToString() is called again at each step, so every check uses the same
                // string form of the bound object.
                if (!string.IsNullOrEmpty(value.ToString()))
                {
                    BitmapImage image = null;

                    if (File.Exists(value.ToString()))
                    {
                        // The bytes are copied into memory, so the file is closed before decoding
                        // and stays free to be replaced.
                        using (var memStream = new MemoryStream(File.ReadAllBytes(value.ToString())))
                        {
                            image = new BitmapImage();
                            image.BeginInit();
                            image.StreamSource = memStream;
                            // OnLoad decodes all pixels during EndInit, which is what allows the
                            // stream to be disposed right after.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.EndInit();
                            // Freezing makes the bitmap read-only and usable from threads other
                            // than the one that created it.
                            image.Freeze();
                            memStream.Close();
                        }
                    }
                    else if (value.ToString().StartsWith("pack://application:"))
                    {
                        image = new BitmapImage();
                        image.BeginInit();
                        image.UriSource = new Uri(value.ToString());
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        return image;
                    }

                    // A string that is neither an existing file nor a pack URI leaves image null.
                    return image;
                }
            }
            catch (Exception ex)
            {
                // Read, decode and URI-format errors are logged with the path, and the method then
                // returns null.
                Global.LogError(string.Format("UriToCachedImageConverter failed, path:{0}, error:{1} ", value.ToString(), ex));
            }

            return null;
        }

        /// <summary>
        /// convert back image source to an image url
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }
}
