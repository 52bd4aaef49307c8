using System.Windows;

namespace PresenterAvatar.Views.Dialogs
{
    public partial class UnsupportedFormatAvatarDialogView : Window
    {
        public UnsupportedFormatAvatarDialogView()
        {
            this.InitializeComponent();
        }
    }
}
