/*
 * A ToggleButton that carries image data for its default style: normal, hover, selected and
 * disabled image sources, plus an image width and height. None of them has a registered default,
 * so images are null and sizes 0.0 until assigned. This class only holds the values; showing a
 * different image as the check or enabled state changes is left to the style keyed by this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace StudioResources.UserControls
{
    public class UserToggleButton:ToggleButton
    {
        public static readonly DependencyProperty ImageSourceProperty =
           DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(UserToggleButton));

        /// <summary>
        /// No metadata, so ImageWidth and ImageHeight are 0.0 until a caller or style sets them.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(UserToggleButton));

        public static readonly DependencyProperty ImageHeightProperty =
           DependencyProperty.Register("ImageHeight", typeof(double), typeof(UserToggleButton));

        public static readonly DependencyProperty ImageSourceHoverProperty =
            DependencyProperty.Register("ImageSourceHover", typeof(ImageSource), typeof(UserToggleButton));

        public static readonly DependencyProperty ImageSourceSelectedProperty =
            DependencyProperty.Register("ImageSourceSelected", typeof(ImageSource), typeof(UserToggleButton));

        /// <summary>
        /// Disabled-state image; reads null until set, since the getter uses an as-cast.
        /// </summary>
        public static readonly DependencyProperty ImageSourceDisabledProperty =
          DependencyProperty.Register("ImageSourceDisabled", typeof(ImageSource), typeof(UserToggleButton));

        static UserToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserToggleButton), new FrameworkPropertyMetadata(typeof(UserToggleButton)));
        }

        public ImageSource ImageSourceDisabled
        {
            get { return GetValue(ImageSourceDisabledProperty) as ImageSource; }

            set { SetValue(ImageSourceDisabledProperty, value); }
        }

        public ImageSource ImageSourceSelected
        {
            get { return GetValue(ImageSourceSelectedProperty) as ImageSource; }

            set { SetValue(ImageSourceSelectedProperty, value); }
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
            get { return (double)GetValue(ImageWidthProperty); }

            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }

            set { SetValue(ImageHeightProperty, value); }
        }

    }
}
