/*
 * Base for bindable models. It raises PropertyChanged either directly or through SetProperty,
 * which skips unchanged values, and supplies an overridable Dispose(bool) hook.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PresenterAvatar.Models
{
    public class ObservableObject : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName]string prop = "Def")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        protected bool Disposed;

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string propertyName = null)
        {
            // A null current value always counts as changed, so setting null over null still
            // raises the event. A non-null value equal to the new one returns false without
            // notifying.
            if (storage != null && storage.Equals(value)) return false;
            storage = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
