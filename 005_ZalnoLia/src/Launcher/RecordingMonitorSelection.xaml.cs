using System.Windows;
using Winforms = System.Windows.Forms;

namespace Launcher
{
    /// <summary>
    /// Lets the user pick the screen to record when there are several
    /// </summary>
    public partial class RecordingMonitorSelection : Window
    {
        public RecordingMonitorSelection()
        {
            InitializeComponent();
            SelectMonitorControl.ItemsSource = Winforms.Screen.AllScreens;
            SelectMonitorControl.SelectedItem = Winforms.Screen.PrimaryScreen;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = SelectMonitorControl.Screen != null;
        }
    }
}
