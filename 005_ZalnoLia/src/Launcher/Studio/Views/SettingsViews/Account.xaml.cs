/*
 * Code-behind for a settings view whose data context is the shared AccountViewModel instance; its
 * Loaded handler is empty, so loading does no extra work.
 */
using Launcher.Studio.ViewModels.SettingsViewModels;
using System.Windows.Controls;

namespace Launcher.Studio.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for Account.xaml
    /// </summary>
    public partial class Account : UserControl
    {
        public Account()
        {
            InitializeComponent();
            this.DataContext = AccountViewModel.Instance;
        }

        private void AccountControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
