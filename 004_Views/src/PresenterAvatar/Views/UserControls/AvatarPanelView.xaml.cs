/*
 * Code-behind for a panel of three buttons that act as one choice. Clicking any of them checks
 * that button and unchecks the other two.
 */
using System.Windows;
using System.Windows.Controls;

namespace PresenterAvatar.Views.UserControls
{
    /// <summary>
    /// Interaction logic for AvatarPanelView.xaml
    /// </summary>
    public partial class AvatarPanelView : UserControl
    {
        public AvatarPanelView()
        {
            this.InitializeComponent();
        }

        private void PanelButton_Click(object sender, RoutedEventArgs e)
        {
            // Each flag comes from a reference comparison with sender, so only the clicked button
            // ends up true; a sender that is none of the three clears all of them.
            atatar_btn.IsChecked = sender == atatar_btn;
            action_btn.IsChecked = sender == action_btn;
            adjust_btn.IsChecked = sender == adjust_btn;
        }
    }
}
