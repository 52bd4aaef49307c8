/*
 * Base class for bindable objects. It raises PropertyChanged either directly or through
 * SetProperty, which updates a backing field and notifies only when the value differs. It also
 * provides a dispose pattern with an empty override point.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TestAnn.Common {
    public class ObservableObject : INotifyPropertyChanged, IDisposable {

        protected bool Disposed = false;


        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "Def") {

            if (PropertyChanged != null) {
                PropertyChanged(this,
                    new PropertyChangedEventArgs(prop));
            }

        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
        }
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]String propertyName = null) {
            // A null storage always counts as changed, so setting null over null still notifies.
            // Otherwise Equals decides whether the value differs.
            if (storage != null && storage.Equals(value))
                return false;

            storage = value;
            if (PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            return true;
        }
    }
}
