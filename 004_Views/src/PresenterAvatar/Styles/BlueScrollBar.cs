/*
 * A scroll bar that adds thumb width and two thumb brushes as dependency properties, so a default
 * style keyed to this type can bind them in its template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PresenterAvatar.Styles
{
    public class BlueScrollBar : ScrollBar
    {
        public static readonly DependencyProperty WidthThumbProperty;
        public static readonly DependencyProperty ForegroundThumbProperty;
        public static readonly DependencyProperty BackgroundThumbProperty;
        static BlueScrollBar()
        {

            // Width defaults to 0; the default is cast to double because metadata defaults must
            // match the registered type or registration throws.
            WidthThumbProperty = DependencyProperty.Register("WidthThumb", typeof(Double), typeof(BlueScrollBar), new PropertyMetadata((double)0));
            // Both brushes default to opaque white; for a color string the converter yields a
            // SolidColorBrush, matching the registered type.
            ForegroundThumbProperty = DependencyProperty.Register("ForegroundThumb", typeof(SolidColorBrush), typeof(BlueScrollBar), new PropertyMetadata(new BrushConverter().ConvertFromString("#FFFFFF")));
            BackgroundThumbProperty = DependencyProperty.Register("BackgroundThumb", typeof(SolidColorBrush), typeof(BlueScrollBar), new PropertyMetadata(new BrushConverter().ConvertFromString("#FFFFFF")));
            // Redirects style lookup to this type, so its own theme style replaces the inherited
            // ScrollBar one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BlueScrollBar), new FrameworkPropertyMetadata(typeof(BlueScrollBar)));
        }
        public Double WidthThumb { get => (double)GetValue(WidthThumbProperty); set => SetValue(WidthThumbProperty, value); }
        public SolidColorBrush ForegroundThumb { get => (SolidColorBrush)GetValue(ForegroundThumbProperty); set => SetValue(ForegroundThumbProperty, value); }
        public SolidColorBrush BackgroundThumb { get => (SolidColorBrush)GetValue(BackgroundThumbProperty); set => SetValue(BackgroundThumbProperty, value); }
    }
}
