using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveResources
{
    public class RoundCornerButton : Button
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(RoundCornerButton));
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(RoundCornerButton), new PropertyMetadata(false));
        public static readonly DependencyProperty ButtonBackgroundNormalProperty =
            DependencyProperty.Register(nameof(ButtonBackgroundNormal), typeof(Brush), typeof(RoundCornerButton), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.Register(nameof(HoverBackground), typeof(Brush), typeof(RoundCornerButton), new PropertyMetadata(Brushes.LightGray));
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(RoundCornerButton), new PropertyMetadata(new CornerRadius(4)));

        static RoundCornerButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RoundCornerButton), new FrameworkPropertyMetadata(typeof(RoundCornerButton)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public Brush ButtonBackgroundNormal
        {
            get { return (Brush)GetValue(ButtonBackgroundNormalProperty); }
            set { SetValue(ButtonBackgroundNormalProperty, value); }
        }

        public Brush HoverBackground
        {
            get { return (Brush)GetValue(HoverBackgroundProperty); }
            set { SetValue(HoverBackgroundProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
