/*
 * Code-behind for a settings view that binds to the shared AboutViewModel instance and asks it to
 * check activation every time the control is loaded.
 */
using Launcher.Studio.ViewModels.SettingsViewModels;
using System.Windows.Controls;

namespace Launcher.Studio.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>

    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
            this.DataContext = AboutViewModel.Instance;
        }
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            AboutViewModel.Instance.CheckActivation();
        }
    }
}
