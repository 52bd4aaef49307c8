/*
 * Gives a ToggleButton three image properties for its default style to choose from: one for the
 * normal state, one for checked and one for disabled. None of them has a default, so each reads
 * null until set. The getters use as-casts, which yield null instead of throwing. The static
 * constructor points the default style key at this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace StudioResources.UserControls
{
    public class ToggleImageButton : ToggleButton
    {

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ToggleImageButton));

        /// <summary>
        /// Image for the checked state. The class itself never swaps images on IsChecked; that is
        /// left to the style.
        /// </summary>
        public static readonly DependencyProperty CheckedImageSourceProperty =
          DependencyProperty.Register("CheckedImageSource", typeof(ImageSource), typeof(ToggleImageButton));

        public static readonly DependencyProperty DisableImageSourceProperty =
            DependencyProperty.Register("DisableImageSource", typeof(ImageSource), typeof(ToggleImageButton));

        static ToggleImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleImageButton), new FrameworkPropertyMetadata(typeof(ToggleImageButton)));
        }

        public ImageSource ImageSource
        {
            get { return GetValue(ImageSourceProperty) as ImageSource; }

            set { SetValue(ImageSourceProperty, value); }
        }

        public ImageSource CheckedImageSource
        {
            get { return GetValue(CheckedImageSourceProperty) as ImageSource; }

            set { SetValue(CheckedImageSourceProperty, value); }
        }

        public ImageSource DisableImageSource
        {
            get { return GetValue(DisableImageSourceProperty) as ImageSource; }

            set { SetValue(DisableImageSourceProperty, value); }
        }


    }
}
