/*
 * Turns a group of radio buttons into a single pen-size choice, reported outward through the
 * bubbling PenSizeChanged event. The constructor gives every radio button in buttonGroup the same
 * new GUID group name. Each panel instance therefore keeps its own exclusive selection, separate
 * from radio buttons elsewhere in the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// Interaction logic for PenPointPanel.xaml
    /// </summary>
    public partial class PenPointPanel : UserControl
    {
        public PenPointPanel()
        {
            InitializeComponent();

            setGroupName(Guid.NewGuid().ToString());
        }
        /// <summary>
        /// Bubbling lets ancestors listen for the change without holding a reference to this panel.
        /// </summary>
        public static readonly RoutedEvent PenSizeChangedEvent = EventManager.RegisterRoutedEvent("PenSizeChangedEvent",
            RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventArgs<object>), typeof(TopQuickBar));

        public event RoutedEventHandler PenSizeChanged
        {
            add
            {
                this.AddHandler(PenSizeChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(PenSizeChangedEvent, value);
            }
        }

        #region Private Method
        private void setGroupName(string groupname)
        {
            try
            {
                foreach (var child in this.buttonGroup.Children)
                {
                    RadioButton button = child as RadioButton;
                    if (button != null)
                    {
                        button.GroupName = groupname;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Selected Annotation tool is invalid: " + ex);
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                // The checked button's Tag is passed as the event source, so handlers read the
                // chosen size from the event's Source.
                RoutedEventArgs args = new RoutedEventArgs(PenSizeChangedEvent, (sender as RadioButton).Tag);

                this.RaiseEvent(args);
            }
        }
        #endregion
    }
}
