/*
 * Draws a radio button whose coloured ellipse comes from a colour string: setting ColorString
 * triggers a callback that parses it into a solid brush for SelectedColor and decides whether the
 * CustomBrush area is shown. SelectedColor and CustomBrushVisibility are meant to be derived this
 * way, though both stay publicly settable. The look itself comes from a default style keyed to
 * this type, which reads the diameters and brushes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StudioResources.UserControls
{
    /// <summary>
    /// This control represents a RadioButton with a 2D content (an ellipse) whose color is given by the SelectedColor
    /// property, which is set from the ColorString property. The ellipse sizes are given by the SmallDiameter
    /// (default 14) and BigDiameter (default 20) properties.
    /// </summary>
    public class EllipseColorRadioButton : RadioButton
    {
        /// <summary>
        /// Holds the brush built from ColorString; it stays null until a non-null colour string is
        /// first assigned.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Brush), typeof(EllipseColorRadioButton));

        public static readonly DependencyProperty ColorStringProperty =
            DependencyProperty.Register("ColorString", typeof(string), typeof(EllipseColorRadioButton),
            new PropertyMetadata(OnColorStringPropertyChanged));

        public static readonly DependencyProperty SmallDiameterProperty =
            DependencyProperty.Register("SmallDiameter", typeof(double), typeof(EllipseColorRadioButton),
            new PropertyMetadata(14.0));

        public static readonly DependencyProperty BigDiameterProperty =
            DependencyProperty.Register("BigDiameter", typeof(double), typeof(EllipseColorRadioButton),
            new PropertyMetadata(20.0));

        /// <summary>
        /// Has no default and is never set here, so it is null unless a caller or style supplies
        /// it.
        /// </summary>
        public static readonly DependencyProperty CustomBrushProperty =
           DependencyProperty.Register("CustomBrush", typeof(Brush), typeof(EllipseColorRadioButton));

        /// <summary>
        /// Registered without metadata, so its default is the enum's zero value,
        /// Visibility.Visible, until a colour string arrives.
        /// </summary>
        public static readonly DependencyProperty CustomBrushVisibilityProperty =
           DependencyProperty.Register("CustomBrushVisibility", typeof(Visibility), typeof(EllipseColorRadioButton));

        /// <summary>
        /// Points DefaultStyleKey at this type so WPF looks up a style keyed to
        /// EllipseColorRadioButton instead of the plain RadioButton style.
        /// </summary>
        static EllipseColorRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EllipseColorRadioButton),
                                                     new FrameworkPropertyMetadata(typeof(EllipseColorRadioButton)));
        }

        /// <summary>
        /// Keeps SelectedColor and CustomBrushVisibility in step with ColorString; a null new value
        /// leaves both as they were.
        /// </summary>
        private static void OnColorStringPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EllipseColorRadioButton control = d as EllipseColorRadioButton;
            if (control != null && e.NewValue != null)
            {
                // An unparsable string makes ColorConverter throw from inside this callback; "Red"
                // or "#FF0000" both become opaque red brushes.
                control.SelectedColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(e.NewValue.ToString()));
                // Exact, case-sensitive text match: "#00FFFFFF" shows the custom brush, while
                // "#00ffffff" or "Transparent" parse to the same colour but collapse it.
                control.CustomBrushVisibility = e.NewValue.ToString() == "#00FFFFFF" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #region Properties

        public Brush SelectedColor
        {
            get { return GetValue(SelectedColorProperty) as Brush; }
            set { SetValue(SelectedColorProperty, value); }
        }

        public Brush CustomBrush
        {
            get { return GetValue(CustomBrushProperty) as Brush; }
            set { SetValue(CustomBrushProperty, value); }
        }

        public Visibility CustomBrushVisibility
        {
            get { return (Visibility)GetValue(CustomBrushVisibilityProperty); }
            set { SetValue(CustomBrushVisibilityProperty, value); }
        }

        public string ColorString
        {
            get { return (string)GetValue(ColorStringProperty); }
            set { SetValue(ColorStringProperty, value); }
        }

        public double SmallDiameter
        {
            get { return (double)GetValue(SmallDiameterProperty); }
            set { SetValue(SmallDiameterProperty, value); }
        }

        public double BigDiameter
        {
            get { return (double)GetValue(BigDiameterProperty); }
            set { SetValue(BigDiameterProperty, value); }
        }
        #endregion Properties
    }
}
