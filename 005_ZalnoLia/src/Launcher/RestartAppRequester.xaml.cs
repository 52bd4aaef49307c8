using System.Windows;

namespace Launcher
{
    /// <summary>
    /// Asks to restart the app when the persona engine stops responding
    /// </summary>
    public partial class RestartAppRequester : Window
    {
        public RestartAppRequester()
        {
            InitializeComponent();
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
