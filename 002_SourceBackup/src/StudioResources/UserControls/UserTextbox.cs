/*
 * A TextBox with two extra properties for its default style: a DefaultText string, and a
 * CornerRadius that defaults to 6 on every corner.
 */
using System.Windows;
using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class UserTextbox:TextBox
    {
        public static readonly DependencyProperty TextboxTypeProperty;


        public static readonly DependencyProperty DefaultTextProperty =
           DependencyProperty.Register("DefaultText", typeof(string), typeof(UserTextbox));

        /// <summary>
        /// Unlike DefaultText, which starts null, the radius has explicit metadata, so it is 6 even
        /// when never set.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
          DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(UserTextbox),
          new PropertyMetadata(new CornerRadius(6)));

        static UserTextbox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserTextbox), new FrameworkPropertyMetadata(typeof(UserTextbox)));
        }

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

    }

}
