using System.Windows.Controls;

namespace Launcher
{
    /// <summary>
    /// A list of the screens; Screen is the one selected
    /// </summary>
    public class MonitorSelectControl : ListBox
    {
        public System.Windows.Forms.Screen Screen
        {
            get { return SelectedItem as System.Windows.Forms.Screen; }
        }
    }
}
