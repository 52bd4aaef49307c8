/*
 * A window whose content comes from its XAML; its second button's click handler only closes it,
 * without setting any result for the caller.
 */
using StudioResources.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage
{
    /// <summary>
    /// Interaction logic for RecordingUsingMsg.xaml
    /// </summary>
    public partial class RecordingUsingMsg : Window
    {
        public RecordingUsingMsg()
        {
            InitializeComponent();
        }
        private void BtnSecond_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
