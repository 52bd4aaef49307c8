/*
 * A TextBox that clears any selection on a left click or double click. It has an IsActived
 * dependency property, and each change of that value is reported through ActivedChanged with the
 * new value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LiveResources
{
    public class PreviewText : TextBox
    {
        public event EventHandler<Boolean> ActivedChanged;

        public Boolean IsActived
        {
            get { return (Boolean)GetValue(IsActivedProperty); }
            set { SetValue(IsActivedProperty, value); }
        }

        public PreviewText()
        {
            MouseLeftButtonDown += Click;
            // Both handlers set the selection length to zero, which drops any selected text but
            // keeps the caret.
            MouseDoubleClick += Click;
        }

        /// <summary>
        /// The default is false, and WPF runs the callback only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsActivedProperty =
            DependencyProperty.Register("IsActived", typeof(Boolean), typeof(PreviewText), new PropertyMetadata(false, OnIsActivedProperty));

        private static void OnIsActivedProperty(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is PreviewText sender)
                sender.OnIsActived();
        }

        private void OnIsActived()
        {
            ActivedChanged?.Invoke(this, IsActived);
        }

        private void MouseEvent()
        {
            SelectionLength = 0;
        }

        private void Click(object sender, EventArgs e)
        {
            MouseEvent();
        }
    }
}
