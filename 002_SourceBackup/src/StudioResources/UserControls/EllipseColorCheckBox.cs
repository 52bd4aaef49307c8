using System.Windows;
using System.Windows.Controls;

namespace StudioResources.UserControls
{
    /// <summary>
    /// A CheckBox drawn as an ellipse filled with the color given by ColorString.
    /// </summary>
    public class EllipseColorCheckBox : CheckBox
    {
        public static readonly DependencyProperty ColorStringProperty =
            DependencyProperty.Register("ColorString", typeof(string), typeof(EllipseColorCheckBox));

        static EllipseColorCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EllipseColorCheckBox), new FrameworkPropertyMetadata(typeof(EllipseColorCheckBox)));
        }

        public string ColorString
        {
            get { return (string)GetValue(ColorStringProperty); }
            set { SetValue(ColorStringProperty, value); }
        }
    }
}
