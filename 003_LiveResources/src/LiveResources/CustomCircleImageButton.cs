/*
 * Button subclass that exposes an image path, a content height and a content width as dependency
 * properties, so a template found through the overridden default style key can bind to them. The
 * CLR properties only wrap GetValue and SetValue. XAML and bindings set the values through the
 * property system directly, so logic added to these wrappers would be bypassed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LiveResources
{
    public class CustomCircleImageButton : Button
    {
        /// <summary>
        /// 画像のパスの依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty ImageSourcePathProperty = DependencyProperty.Register(
            "ImageSourcePath",
            typeof(string),
            typeof(CustomCircleImageButton));

        /// <summary>
        /// Defaults to NaN, which WPF layout treats as automatic size; AffectsRender makes any
        /// change trigger a redraw, and ContentWidth below behaves the same way.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register(
            "ContentHeight",
            typeof(double),
            typeof(CustomCircleImageButton),
            new FrameworkPropertyMetadata(
                double.NaN,
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register(
            "ContentWidth",
            typeof(double),
            typeof(CustomCircleImageButton),
            new FrameworkPropertyMetadata(
                double.NaN,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// スタティックコンストラクタ
        /// </summary>
        static CustomCircleImageButton()
        {
            // Makes WPF look up a style keyed by this type instead of reusing the Button style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomCircleImageButton),
                new FrameworkPropertyMetadata(typeof(CustomCircleImageButton)));
        }

        public string ImageSourcePath
        {
            get
            {
                // ImageSourcePath was registered without metadata, so it reads null until set.
                return (string)(base.GetValue(ImageSourcePathProperty));
            }

            set
            {
                base.SetValue(ImageSourcePathProperty, value);
            }
        }

        public double ContentHeight
        {
            get
            {
                return (double)base.GetValue(ContentHeightProperty);
            }
            set
            {
                base.SetValue(ContentHeightProperty, value);
            }
        }

        public double ContentWidth
        {
            get
            {
                return (double)base.GetValue(ContentWidthProperty);
            }

            set
            {
                base.SetValue(ContentWidthProperty, value);
            }
        }
    }
}
