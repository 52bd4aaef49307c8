using System.Windows;
using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class MiniMessageBox : Control
    {
        public static readonly DependencyProperty MessageTextProperty =
            DependencyProperty.Register("MessageText", typeof(string), typeof(MiniMessageBox));

        static MiniMessageBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MiniMessageBox), new FrameworkPropertyMetadata(typeof(MiniMessageBox)));
        }

        public string MessageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }
    }
}
