using System.Windows;

namespace PresenterAvatar.Views.Dialogs
{
    public partial class DeleteCloudAvatarDialogView : Window
    {
        public DeleteCloudAvatarDialogView()
        {
            this.InitializeComponent();
        }
    }
}
