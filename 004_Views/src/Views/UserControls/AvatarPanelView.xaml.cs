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
    }
}
