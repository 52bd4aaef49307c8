using System.Windows;
using System.Windows.Controls.Primitives;

namespace LiveResources
{
    /// <summary>
    /// A toggle button whose owner sets IsChecked in its Click handler (a click does not toggle it by itself).
    /// </summary>
    public class CustomToggleButton : ToggleButton
    {
        public static readonly DependencyProperty OnTextProperty =
            DependencyProperty.Register(nameof(OnText), typeof(string), typeof(CustomToggleButton));

        static CustomToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomToggleButton), new FrameworkPropertyMetadata(typeof(CustomToggleButton)));
        }

        public string OnText
        {
            get { return (string)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }

        protected override void OnToggle()
        {
        }
    }
}
