/*
 * Defines a button that carries two sets of image settings, a main one and an End one, each with
 * its own normal, hover and disabled image sources, size, stretch and margin. It also carries two
 * text strings, a layout orientation, and background and hover brushes. All of it is plain
 * dependency-property storage with defaults. The class runs no code beyond pointing its default
 * style at its own type, so how images, text and brushes are arranged and switched depends
 * entirely on that style's template. Several properties reuse names that Control already declares
 * and register new properties on ImageButton under those names.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PresenterAvatar.Styles
{
    public class ImageButton : Button
    {
        /// <summary>
        /// Uses the same AffectsMeasure, AffectsRender and Inherits flags as FontSize below, so a
        /// change re-runs layout as well as redrawing. Normal is the starting weight.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty =
          DependencyProperty.Register(nameof(FontWeight), typeof(FontWeight),
              typeof(ImageButton),
              new FrameworkPropertyMetadata(FontWeights.Normal,
                  FrameworkPropertyMetadataOptions.AffectsMeasure |
                  FrameworkPropertyMetadataOptions.AffectsRender |
                  FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Registered with empty metadata, so it reads null until a style or caller sets a brush.
        /// It is separate from Background below.
        /// </summary>
        public static readonly DependencyProperty MainGridBackgroundProperty =
            DependencyProperty.Register(nameof(MainGridBackground), typeof(Brush),
                typeof(ImageButton), new PropertyMetadata());

        /// <summary>
        /// Both margins default to a zero Thickness because the metadata supplies no value.
        /// ImageEndMargin is the End counterpart of ImageMargin.
        /// </summary>
        public static readonly DependencyProperty ImageEndMarginProperty =
            DependencyProperty.Register(nameof(ImageEndMargin), typeof(Thickness),
                typeof(ImageButton), new PropertyMetadata());

        public static readonly DependencyProperty ImageMarginProperty =
            DependencyProperty.Register(nameof(ImageMargin), typeof(Thickness),
                typeof(ImageButton), new PropertyMetadata());

        /// <summary>
        /// Uniform scaling is the default for the main image, and AffectsRender makes a change
        /// redraw without a new measure pass.
        /// </summary>
        public static readonly DependencyProperty ImageStretchProperty =
            DependencyProperty.Register(nameof(ImageStretch), typeof(Stretch),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// NaN is WPF's marker for an unset size, so an Image bound to these values sizes itself
        /// from its source and Stretch until a number is given.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(ImageButton),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register(nameof(ImageWidth), typeof(double), typeof(ImageButton),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The three main image sources default to null, and AffectsRender requests a redraw
        /// whenever one is swapped.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register(nameof(NormalImage), typeof(ImageSource),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(default(ImageSource),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.Register(nameof(HoverImage), typeof(ImageSource),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(default(ImageSource),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DisabledImageProperty =
            DependencyProperty.Register(nameof(DisabledImage), typeof(ImageSource),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(default(ImageSource),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The End settings mirror the main ones one for one, with the same defaults: Uniform
        /// stretch, NaN height and width, and null images.
        /// </summary>
        public static readonly DependencyProperty ImageStretchEndProperty =
            DependencyProperty.Register(nameof(ImageStretchEnd), typeof(Stretch),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImageHeightEndProperty =
            DependencyProperty.Register(nameof(ImageHeightEnd), typeof(double), typeof(ImageButton),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImageWidthEndProperty =
            DependencyProperty.Register(nameof(ImageWidthEnd), typeof(double), typeof(ImageButton),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty NormalImageEndProperty =
            DependencyProperty.Register(nameof(NormalImageEnd), typeof(ImageSource),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(default(ImageSource),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HoverImageEndProperty =
            DependencyProperty.Register(nameof(HoverImageEnd), typeof(ImageSource),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(default(ImageSource),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DisabledImageEndProperty =
            DependencyProperty.Register(nameof(DisabledImageEnd), typeof(ImageSource),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(default(ImageSource),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registered with no metadata, so ImageText reads null. ImageText2 below defaults to an
        /// empty string and ImageText2Visibility to Collapsed, which keeps the second text hidden
        /// until it is made Visible.
        /// </summary>
        public static readonly DependencyProperty ImageTextProperty = DependencyProperty.Register(nameof(ImageText),
            typeof(string),
            typeof(ImageButton));

        public static readonly DependencyProperty ImageText2Property =
            DependencyProperty.Register(nameof(ImageText2), typeof(string), typeof(ImageButton),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImageText2VisibilityProperty =
           DependencyProperty.Register(nameof(ImageText2Visibility), typeof(Visibility), typeof(ImageButton),
               new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register(nameof(ToolTip),
            typeof(string),
            typeof(CustomToggleButton));

        /// <summary>
        /// The registered name is ImageOrientation, matching the CLR property, even though the
        /// field is called OrientationProperty, so XAML setters and bindings must use
        /// ImageOrientation. With no metadata the default is Horizontal, the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(ImageOrientation), typeof(Orientation),
                typeof(ImageButton));

        /// <summary>
        /// Defaults to false because no metadata is given.
        /// </summary>
        public static readonly DependencyProperty ChangeBackgroundProperty =
            DependencyProperty.Register(nameof(ChangeBackground), typeof(bool),
                typeof(ImageButton));

        /// <summary>
        /// With no metadata this defaults to VerticalAlignment.Top, the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty VerticalContentAlignmentProperty =
            DependencyProperty.Register(nameof(VerticalContentAlignment), typeof(VerticalAlignment),
                typeof(ImageButton));

        /// <summary>
        /// One black SolidColorBrush is created here and serves as the default for every
        /// ImageButton that does not set its own Foreground. Background below does the same with a
        /// separate black brush.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register(nameof(Foreground), typeof(Brush),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Explicitly zero on all four corners, which matches a CornerRadius left at its default.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius),
                typeof(ImageButton),
                new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register(nameof(Background), typeof(Brush),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 0.83 is the starting hover opacity. HoverBackground itself defaults to a transparent
        /// brush.
        /// </summary>
        public static readonly DependencyProperty HoverBackgroundOpacityProperty =
            DependencyProperty.Register(nameof(HoverBackgroundOpacity), typeof(double),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(0.83, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.Register(nameof(HoverBackground), typeof(Brush),
                typeof(ImageButton),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registered by the literal name "FontSize" rather than nameof, so the string must stay in
        /// step with the property below. The default is 12.0, and Inherits marks the value as
        /// inheritable down the element tree.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register(
                "FontSize", typeof(double), typeof(ImageButton),
                new FrameworkPropertyMetadata(12.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Makes WPF fetch the default template from a style keyed to ImageButton rather than from
        /// Button's style.
        /// </summary>
        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        /// <summary>
        /// Each wrapper only casts the stored value and forwards it to GetValue or SetValue. XAML
        /// and bindings set the dependency property directly, so any check or side effect belongs
        /// in metadata callbacks, not here.
        /// </summary>
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public Brush MainGridBackground
        {
            get { return (Brush)GetValue(MainGridBackgroundProperty); }
            set { SetValue(MainGridBackgroundProperty, value); }
        }

        public Thickness ImageEndMargin
        {
            get => (Thickness)GetValue(ImageEndMarginProperty);
            set => SetValue(ImageEndMarginProperty, value);
        }

        public Thickness ImageMargin
        {
            get => (Thickness)GetValue(ImageMarginProperty);
            set => SetValue(ImageMarginProperty, value);
        }

        public Stretch ImageStretch
        {
            get => (Stretch)GetValue(ImageStretchProperty);
            set => SetValue(ImageStretchProperty, value);
        }

        /// <summary>
        /// ImageHeight and ImageWidth hold NaN by default, so code reading them gets NaN until they
        /// are set. Test with double.IsNaN, since NaN never equals itself.
        /// </summary>
        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public double ImageWidth
        {
            get => (double)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public ImageSource NormalImage
        {
            get => (ImageSource)GetValue(NormalImageProperty);
            set => SetValue(NormalImageProperty, value);
        }

        public ImageSource HoverImage
        {
            get => (ImageSource)GetValue(HoverImageProperty);
            set => SetValue(HoverImageProperty, value);
        }

        public ImageSource DisabledImage
        {
            get => (ImageSource)GetValue(DisabledImageProperty);
            set => SetValue(DisabledImageProperty, value);
        }

        public Stretch ImageStretchEnd
        {
            get => (Stretch)GetValue(ImageStretchEndProperty);
            set => SetValue(ImageStretchEndProperty, value);
        }

        public double ImageHeightEnd
        {
            get => (double)GetValue(ImageHeightEndProperty);
            set => SetValue(ImageHeightEndProperty, value);
        }

        public double ImageWidthEnd
        {
            get => (double)GetValue(ImageWidthEndProperty);
            set => SetValue(ImageWidthEndProperty, value);
        }

        public ImageSource NormalImageEnd
        {
            get => (ImageSource)GetValue(NormalImageEndProperty);
            set => SetValue(NormalImageEndProperty, value);
        }

        public ImageSource HoverImageEnd
        {
            get => (ImageSource)GetValue(HoverImageEndProperty);
            set => SetValue(HoverImageEndProperty, value);
        }

        public ImageSource DisabledImageEnd
        {
            get => (ImageSource)GetValue(DisabledImageEndProperty);
            set => SetValue(DisabledImageEndProperty, value);
        }

        public string ImageText
        {
            get { return (string)GetValue(ImageTextProperty); }
            set { SetValue(ImageTextProperty, value); }
        }

        public string ImageText2
        {
            get { return (string)GetValue(ImageText2Property); }
            set { SetValue(ImageText2Property, value); }
        }

        public Visibility ImageText2Visibility
        {
            get { return (Visibility)GetValue(ImageText2VisibilityProperty); }
            set { SetValue(ImageText2VisibilityProperty, value); }
        }

        /// <summary>
        /// Typed as string, this hides FrameworkElement's object-typed ToolTip for code that refers
        /// to an ImageButton.
        /// </summary>
        public string ToolTip
        {
            get { return (string)GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }

        public Orientation ImageOrientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public bool ChangeBackground
        {
            get { return (bool)GetValue(ChangeBackgroundProperty); }
            set { SetValue(ChangeBackgroundProperty, value); }
        }

        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// Foreground, Background, FontSize, FontWeight and VerticalContentAlignment hide the
        /// same-named Control members. A setter written against ImageButton stores into this
        /// class's registration, while code typed as Control reaches the inherited one.
        /// </summary>
        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// Stored as given with no range check, so a value outside 0 to 1 is kept unchanged.
        /// </summary>
        public double HoverBackgroundOpacity
        {
            get { return (double)GetValue(HoverBackgroundOpacityProperty); }
            set { SetValue(HoverBackgroundOpacityProperty, value); }
        }

        public Brush HoverBackground
        {
            get { return (Brush)GetValue(HoverBackgroundProperty); }
            set { SetValue(HoverBackgroundProperty, value); }
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
    }
}
