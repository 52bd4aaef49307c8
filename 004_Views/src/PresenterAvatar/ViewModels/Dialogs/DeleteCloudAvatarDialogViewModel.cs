/*
 * Backs a confirmation dialog for deleting a cloud avatar: Delete records true and Cancel false,
 * then both close the window created by ShowDialog.
 */
using RelayCommand = LiveResources.RelayCommand;

namespace PresenterAvatar.ViewModels.Dialogs
{
    public class DeleteCloudAvatarDialogViewModel : AvatarDialogViewModelBase
    {
        public RelayCommand DeleteCommand { get; set; }
        public RelayCommand CancelCommand { get; set; }

        public DeleteCloudAvatarDialogViewModel()
        {
            DeleteCommand = new RelayCommand((parameter) => OnDelete(parameter));
            CancelCommand = new RelayCommand((parameter) => OnCancel(parameter));
        }

        private void OnDelete(object parameter)
        {
            // The result must be stored before Close, because ShowDialog reads it once the window
            // is gone.
            DialogResult = true;
            Window.Close();
        }

        private void OnCancel(object parameter)
        {
            DialogResult = false;
            Window.Close();
        }
    }
}
