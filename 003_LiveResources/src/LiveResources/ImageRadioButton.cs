using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveResources
{
    /// <summary>
    /// A radio button drawn as an image: NormalImage, CheckedImage when checked, HoverImageUnChecked when the mouse is (still) over it unchecked.
    /// </summary>
    public class ImageRadioButton : RadioButton
    {
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register(nameof(NormalImage), typeof(ImageSource), typeof(ImageRadioButton));
        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.Register(nameof(CheckedImage), typeof(ImageSource), typeof(ImageRadioButton));
        public static readonly DependencyProperty HoverImageUnCheckedProperty =
            DependencyProperty.Register(nameof(HoverImageUnChecked), typeof(ImageSource), typeof(ImageRadioButton));
        public static readonly DependencyProperty ImageMarginProperty =
            DependencyProperty.Register(nameof(ImageMargin), typeof(Thickness), typeof(ImageRadioButton));
        public static readonly DependencyProperty IsStillMouseOverProperty =
            DependencyProperty.Register(nameof(IsStillMouseOver), typeof(bool), typeof(ImageRadioButton), new PropertyMetadata(false));

        static ImageRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
        }

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource CheckedImage
        {
            get { return (ImageSource)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        public ImageSource HoverImageUnChecked
        {
            get { return (ImageSource)GetValue(HoverImageUnCheckedProperty); }
            set { SetValue(HoverImageUnCheckedProperty, value); }
        }

        public Thickness ImageMargin
        {
            get { return (Thickness)GetValue(ImageMarginProperty); }
            set { SetValue(ImageMarginProperty, value); }
        }

        public bool IsStillMouseOver
        {
            get { return (bool)GetValue(IsStillMouseOverProperty); }
            set { SetValue(IsStillMouseOverProperty, value); }
        }
    }
}
