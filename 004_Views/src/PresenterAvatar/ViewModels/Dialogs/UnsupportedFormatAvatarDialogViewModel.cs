/*
 * Backs a notice dialog with one OK action that records true and closes the window opened by
 * ShowDialog.
 */
using RelayCommand = LiveResources.RelayCommand;

namespace PresenterAvatar.ViewModels.Dialogs
{
    public class UnsupportedFormatAvatarDialogViewModel : AvatarDialogViewModelBase
    {
        public RelayCommand OkCommand { get; set; }

        public UnsupportedFormatAvatarDialogViewModel()
        {
            OkCommand = new RelayCommand((parameter) => OnOkay(parameter));
        }

        private void OnOkay(object parameter)
        {
            DialogResult = true;
            Window.Close();
        }
    }
}
