/*
 * A Thumb with a bool IsActived dependency property that defaults to false. Each change of the
 * value goes through a static callback to OnIsActived, which raises ActivedChanged with the new
 * value.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace LiveResources
{
    public class PreviewThumb : Thumb
    {
        public event EventHandler<Boolean> ActivedChanged;

        public Boolean IsActived
        {
            get { return (Boolean)GetValue(IsActivedProperty); }
            set { SetValue(IsActivedProperty, value); }
        }

        public static readonly DependencyProperty IsActivedProperty =
            DependencyProperty.Register("IsActived", typeof(Boolean), typeof(PreviewThumb), new PropertyMetadata(false, OnIsActivedProperty));

        /// <summary>
        /// One static callback serves every instance, and the type check routes it to the control
        /// whose value changed.
        /// </summary>
        private static void OnIsActivedProperty(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is PreviewThumb sender)
                sender.OnIsActived();
        }

        private void OnIsActived()
        {
            ActivedChanged?.Invoke(this, IsActived);
        }
    }
}
