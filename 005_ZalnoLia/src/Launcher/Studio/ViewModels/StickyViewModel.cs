/*
 * Wraps one sticky entity model in a bindable view model that raises a change notification when
 * the entity is replaced, and can be shallow-copied.
 */
using System;
using Launcher.Studio.Common;
using Launcher.Studio.Models;

namespace Launcher.Studio.ViewModels
{
    public class StickyViewModel : ObservableObject, ICloneable
    {
        private Models.StickyEntityModel _Sticky ;
        public StickyEntityModel Sticky
        {
            get { return _Sticky; }
            set
            {
                _Sticky = value;
                OnPropertyChanged("Sticky");
            }
        }

        public StickyViewModel(Models.StickyEntityModel entity)
        {
            // Assigns the field directly, so construction raises no change notification.
            _Sticky = entity;
        }

        public object Clone()
        {
            // MemberwiseClone copies only the reference, so the clone and the original share one
            // entity object until either has Sticky reassigned.
            return this.MemberwiseClone();
        }

    }


}
