/*
 * Moves keyboard focus into the text box once InEditMode turns true, waiting about 100 ms on a
 * pool thread before focusing through the dispatcher.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class RenameTextBox : TextBox
    {
        /// <summary>
        /// Registered under the name "InEditMode" with a default of false, so the binding and XAML
        /// name differ from this field's name.
        /// </summary>
        public static readonly DependencyProperty OnInEditModeProperty =
                   DependencyProperty.Register
                   (
                      "InEditMode",
                      typeof(bool),
                      typeof(RenameTextBox),
                      new UIPropertyMetadata(false, new PropertyChangedCallback(OnInEditModePropertyChanged))
                   );

        public bool InEditMode
        {
            get { return (bool)GetValue(OnInEditModeProperty); }
            set { SetValue(OnInEditModeProperty, value); }
        }

        private static void OnInEditModePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = obj as RenameTextBox;
            // Only a change to true acts; switching back to false leaves focus where it is.
            if (control != null && (bool)e.NewValue)
            {

                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(100);
                    // Focus must run on the UI thread, so the pool thread marshals the call and
                    // blocks until it finishes.
                    control.Dispatcher.Invoke(() =>
                    {
                        control.Focus();
                    });
                });
            }
        }
    }
}
