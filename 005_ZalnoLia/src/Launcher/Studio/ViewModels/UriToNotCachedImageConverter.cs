/*
 * Decodes an existing image file into a frozen in-memory BitmapImage, so the file is not held
 * open. Unlike the cached converter, a string that is not an existing file is returned unchanged.
 * After a logged failure, the original value is returned too.
 */
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System;

namespace Launcher.Studio.ViewModels
{
    using Launcher.Studio.Common;

    public class UriToNotCachedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                if (!string.IsNullOrEmpty(value.ToString()) && File.Exists(value.ToString()))
                {
                    BitmapImage image = null;
                    // Reading all bytes and using OnLoad together release the file before EndInit
                    // returns. The stream can then close inside the using block.
                    using (var memStream = new MemoryStream(File.ReadAllBytes(value.ToString())))
                    {
                        image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = memStream;
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.EndInit();
                        image.Freeze();
                        memStream.Close();
                    }
                    return image;
                }
            }
            catch (Exception ex)
            {
                Global.LogError(string.Format("UriToNotCachedImageConverter failed, path:{0}, error:{1} ", value.ToString(), ex));
            }

            // Empty strings, missing files and failed loads all come back as the original bound
            // value.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Writing back is not supported, so bindings must be OneWay.
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }
}
