using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace PresenterAvatar.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false and raises no change when EqualityComparer&lt;T&gt;.Default says the value
        /// is unchanged.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>Executes the specified Action on the main UI thread. Very convenient so that this can be called on any thread.</summary>
        protected void Dispatch(System.Action f)
        {
            // Invoke is synchronous, so the caller waits until the UI thread has run f. It needs
            // Application.Current to exist.
            Application.Current.Dispatcher.Invoke(f);
        }

        /// <summary>Executes the specified Func on the main UI thread, and get the output. Very convenient so that this can be called on any thread.</summary>
        protected TResult Dispatch<TResult>(System.Func<TResult> f)
        {
            return Application.Current.Dispatcher.Invoke(f);
        }
    }
}
