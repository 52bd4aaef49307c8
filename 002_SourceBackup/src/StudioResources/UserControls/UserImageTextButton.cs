/*
 * A Button that carries image data for its default style: normal, hover and pressed image sources,
 * plus an image width and height. This class never switches images itself, so any change on hover
 * or press comes from the style found through the default style key set in the static constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StudioResources.UserControls
{
    public class UserImageTextButton:Button
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(UserImageTextButton));

        /// <summary>
        /// Registered without metadata, so the width, like the height below, is 0.0 until set.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(UserImageTextButton));

        public static readonly DependencyProperty ImageHeightProperty =
           DependencyProperty.Register("ImageHeight", typeof(double), typeof(UserImageTextButton));

        public static readonly DependencyProperty ImageSourceHoverProperty =
            DependencyProperty.Register("ImageSourceHover", typeof(ImageSource), typeof(UserImageTextButton));

        /// <summary>
        /// Image for the pressed state; like the other image properties it reads null until
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ImageSourcePressedProperty =
            DependencyProperty.Register("ImageSourcePressed", typeof(ImageSource), typeof(UserImageTextButton));

        static UserImageTextButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserImageTextButton), new FrameworkPropertyMetadata(typeof(UserImageTextButton)));
        }

        public ImageSource ImageSourcePressed
        {
            get { return GetValue(ImageSourcePressedProperty) as ImageSource; }

            set { SetValue(ImageSourcePressedProperty, value); }
        }

        public ImageSource ImageSourceHover
        {
            get { return GetValue(ImageSourceHoverProperty) as ImageSource; }

            set { SetValue(ImageSourceHoverProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return GetValue(ImageSourceProperty) as ImageSource; }

            set { SetValue(ImageSourceProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty) ; }

            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }

            set { SetValue(ImageHeightProperty, value); }
        }



    }
}
