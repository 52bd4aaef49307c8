/*
 * Defines a content control that takes its look from a default style keyed by its own type. It
 * exposes an arrow margin plus background and border brushes as dependency properties for that
 * style's template to bind. The properties carry no logic of their own and only store values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;

namespace LiveResources
{
    public class CustomRoundedCornerWithArraw : ContentControl
    {
        #region Dependency properties

        public static readonly DependencyProperty ArrowMarginProperty;
        public static readonly DependencyProperty BackgroundProperty;
        public static readonly DependencyProperty BorderBrushProperty;

        #endregion //Dependency properties

        #region Constructors

        /// <summary>
        /// The three properties are registered without metadata, so ArrowMargin defaults to a zero
        /// Thickness and both brushes default to null.
        /// </summary>
        static CustomRoundedCornerWithArraw()
        {
            ArrowMarginProperty = DependencyProperty.Register(nameof(ArrowMargin), typeof(Thickness), typeof(CustomRoundedCornerWithArraw));
            BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(CustomRoundedCornerWithArraw));
            BorderBrushProperty = DependencyProperty.Register(nameof(BorderBrush), typeof(Brush), typeof(CustomRoundedCornerWithArraw));

            // Makes WPF look up the default style keyed by this type in the theme resources. If no
            // matching style exists, the control gets no template and shows nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomRoundedCornerWithArraw), new FrameworkPropertyMetadata(typeof(CustomRoundedCornerWithArraw)));
        }

        #endregion //Constructors

        #region Properties

        public Thickness ArrowMargin
        {
            get { return (Thickness)GetValue(ArrowMarginProperty); }
            set { SetValue(ArrowMarginProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        #endregion //Properties
    }
}
