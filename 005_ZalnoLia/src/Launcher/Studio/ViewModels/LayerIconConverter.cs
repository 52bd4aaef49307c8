/*
 * Maps a LayerInfo bound to a layer list to the icon bitmap for its kind of layer. The layer's
 * TypeOfLayer string is compared with ViewType member names in turn, and the first match picks a
 * packed resource image. Sticky note, text and lower-third layers share one icon. Background and
 * image layers share another. Conversion is one way only.
 */
using System;
using System.Windows.Data;

namespace Launcher.Studio.ViewModels
{
    using Launcher.Studio.Views.Interface;
    using System.Windows.Media.Imaging;

    public class LayerIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LayerInfo layerInfo;
            // The `as` cast yields null for any value that is not a LayerInfo, so such values skip
            // every branch and end at the null return.
            if (value != null && (layerInfo = value as LayerInfo) != null)
            {
                // ToString on an enum gives the member name, so TypeOfLayer must hold that exact
                // name; the string comparison is case-sensitive and ordinal.
                if (layerInfo.TypeOfLayer == ViewType.StickyNoteView.ToString())
                {
                    return new BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/project/stickyLayer.png"));
                }
                else if (layerInfo.TypeOfLayer == ViewType.TextView.ToString())
                {
                    return new BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/project/stickyLayer.png"));
                }
                else if (layerInfo.TypeOfLayer == ViewType.LowerThirdView.ToString())
                {
                    return new BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/project/stickyLayer.png"));
                }
                else if (layerInfo.TypeOfLayer == ViewType.VideoView.ToString())
                {
                    // A video layer flagged IsGif takes the image icon rather than the video icon.
                    if (layerInfo.IsGif)
                        return new BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/project/imgLayer.png"));
                    else
                        return new BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/project/videoLayer.png"));
                }
                else if (layerInfo.TypeOfLayer == ViewType.ImageView.ToString())
                {
                    return new BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/project/imgLayer.png"));
                }
                else if (layerInfo.TypeOfLayer == ViewType.ShareView.ToString())
                {
                    return new BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/project/shareLayer.png"));
                }
                else if (layerInfo.TypeOfLayer == ViewType.BackgroundView.ToString())
                {
                    return new BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/project/imgLayer.png"));
                }
            }
            // A layer whose TypeOfLayer matches none of the names gets null, so the bound image
            // shows nothing.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only OneWay bindings can use this converter, since writing back throws.
            throw new NotImplementedException();
        }
    }
}
