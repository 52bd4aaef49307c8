/*
 * Hosts the drive-share dialog. The supplied view model becomes its data context, and once the
 * window has loaded it runs the model's window-loaded command, passing the window itself. A static
 * field remembers the open window so that Show opens at most one at a time.
 */
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for DriveShareWindow.xaml
    /// </summary>
    public partial class DriveShareWindow : Window
    {
        private static DriveShareWindow Instance;
        public DriveShareWindow(DriveShareViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            Loaded += (sender, e) => viewModel.WindowLoadedCommand.Execute(this);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Instance = null;
            this.Close();
        }

        new public void Show()
        {
            // Show is hidden with new rather than overridden, so this single-instance check only
            // applies when the call goes through a DriveShareWindow reference; a call through a
            // plain Window reference reaches base.Show directly.
            if (Instance == null)
            {
                Instance = this;
                // Clears the slot when this window closes by any route, so a later Show call can
                // open a fresh window.
                Closed += (sender, e) => { if (Instance == this) Instance = null; };
                base.Show();
            }
        }

    }
}
