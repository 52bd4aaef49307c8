/*
 * Extends RadioButton with brushes for normal, checked and disabled text, backgrounds for the
 * checked and highlighted states, and a Highlighted flag. All rendering is left to the style keyed
 * to this type. None of the properties carries metadata, so every brush starts null and
 * Highlighted starts false, and a style or the caller must supply them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PresenterAvatar.Styles
{
    public class TextRadioButton : RadioButton
    {
        /// <summary>
        /// The CLR wrappers below only forward to GetValue and SetValue, so styles and bindings
        /// that set these dependency properties directly skip no logic.
        /// </summary>
        public static DependencyProperty NormalTextForegroundProperty =
            DependencyProperty.Register(nameof(NormalTextForeground), typeof(Brush), typeof(TextRadioButton));

        public static DependencyProperty CheckedTextForegroundProperty =
            DependencyProperty.Register(nameof(CheckedTextForeground), typeof(Brush), typeof(TextRadioButton));

        public static DependencyProperty DisabledTextForegroundProperty =
            DependencyProperty.Register(nameof(DisabledTextForeground), typeof(Brush), typeof(TextRadioButton));

        public static DependencyProperty CheckedBackgroundProperty =
            DependencyProperty.Register(nameof(CheckedBackground), typeof(Brush), typeof(TextRadioButton));

        public static DependencyProperty HighlightedBackgroundProperty =
            DependencyProperty.Register(nameof(HighlightedBackground), typeof(Brush), typeof(TextRadioButton));

        /// <summary>
        /// Highlighted is independent of IsChecked, so a button can be highlighted without being
        /// checked. The class does not relate the two.
        /// </summary>
        public static DependencyProperty HighlightedProperty =
            DependencyProperty.Register(nameof(Highlighted), typeof(bool), typeof(TextRadioButton));

        /// <summary>
        /// Redirects the default style lookup to TextRadioButton so the standard RadioButton
        /// template is not used.
        /// </summary>
        static TextRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TextRadioButton), new FrameworkPropertyMetadata(typeof(TextRadioButton)));
        }

        public Brush NormalTextForeground
        {
            get => (Brush)GetValue(NormalTextForegroundProperty);
            set => SetValue(NormalTextForegroundProperty, value);
        }

        public Brush CheckedTextForeground
        {
            get => (Brush)GetValue(CheckedTextForegroundProperty);
            set => SetValue(CheckedTextForegroundProperty, value);
        }

        public Brush DisabledTextForeground
        {
            get => (Brush)GetValue(DisabledTextForegroundProperty);
            set => SetValue(DisabledTextForegroundProperty, value);
        }

        public Brush CheckedBackground
        {
            get => (Brush)GetValue(CheckedBackgroundProperty);
            set => SetValue(CheckedBackgroundProperty, value);
        }

        public Brush HighlightedBackground
        {
            get => (Brush)GetValue(HighlightedBackgroundProperty);
            set => SetValue(HighlightedBackgroundProperty, value);
        }

        public bool Highlighted
        {
            get => (bool)GetValue(HighlightedProperty);
            set => SetValue(HighlightedProperty, value);
        }
    }
}
