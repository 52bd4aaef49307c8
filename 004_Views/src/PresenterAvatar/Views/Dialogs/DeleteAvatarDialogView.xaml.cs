using System.Windows;

namespace PresenterAvatar.Views.Dialogs
{
    public partial class DeleteAvatarDialogView : Window
    {
        public DeleteAvatarDialogView()
        {
            this.InitializeComponent();
        }
    }
}
