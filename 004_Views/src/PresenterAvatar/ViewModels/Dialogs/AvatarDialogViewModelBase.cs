/*
 * Base for dialog view models that create their matching window, bind it to themselves, block
 * until it closes and return the nullable result their subclasses set.
 */
using System;
using System.Windows;

namespace PresenterAvatar.ViewModels.Dialogs
{
    public abstract class AvatarDialogViewModelBase : ViewModelBase
    {
        protected Window Window;

        bool? _dialogResult;
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                OnPropertyChanged(nameof(DialogResult));
            }
        }

        public bool? ShowDialog()
        {
            // Every occurrence is replaced, so
            // PresenterAvatar.ViewModels.Dialogs.DeleteAvatarDialogViewModel maps to
            // PresenterAvatar.Views.Dialogs.DeleteAvatarDialogView.
            Type windowType = Type.GetType(GetType().FullName.Replace("ViewModel", "View"));

            Window = (Window)Activator.CreateInstance(windowType);
            Window.DataContext = this;

            Window.ShowDialog();

            return DialogResult;
        }


    }
}
