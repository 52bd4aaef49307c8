/*
 * Closes a combo box's drop-down shortly after any mouse button is released inside the template's
 * item host. OnApplyTemplate looks up the template parts named "Popup" and "hostStackPanel" and
 * hooks the release handler only when both are found. The handler then closes the popup about 50
 * ms later on the UI thread.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace StudioResources.UserControls
{
    public class WidgetComboBox : ComboBox
    {
        private Popup dropDownPopup;

        static WidgetComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WidgetComboBox), new FrameworkPropertyMetadata(typeof(WidgetComboBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Kept in a field because the delayed handler reads it later; it becomes null if a new
            // template lacks a part named "Popup".
            dropDownPopup = Template.FindName("Popup", this) as Popup;
            var hostStackPanel = Template.FindName("hostStackPanel", this) as StackPanel;
            if (dropDownPopup != null && hostStackPanel != null)
            {
                // Each applied template hooks its own panel instance, so every template that has
                // both parts wires the handler again.
                hostStackPanel.PreviewMouseUp += HostStackPanel_PreviewMouseUp;
            }
        }

        /// <summary>
        /// Whenever an item is selected close the dropdown popup
        /// </summary>
        void HostStackPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Fires for any button release within the panel, not only on an item, and defers the
            // close by roughly 50 ms off the UI thread.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(50);
                this.Dispatcher.Invoke(() =>
                {
                    // Rechecks on the UI thread because the popup may have closed or the template
                    // changed during the delay.
                    if (dropDownPopup != null && dropDownPopup.IsOpen)
                    {
                        dropDownPopup.IsOpen = false;
                    }
                });
            });
        }
    }
}
