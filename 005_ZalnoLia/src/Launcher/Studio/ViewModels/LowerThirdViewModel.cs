/*
 * Wraps a lower-third entity model for data binding, raising a change notification only when a
 * different model is assigned, and exposes fixed header and text length limits of 100 and 200.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using System;

namespace Launcher.Studio.ViewModels
{
    public class LowerThirdViewModel : ObservableObject
    {
        private LowerThridEntityModel _lowerThrid = new LowerThridEntityModel() { Logo = "pack://application:,,,/StudioResources;component/Images/Home/LowerThird.png" };
        public LowerThridEntityModel LowerThrid
        {
            get { return _lowerThrid; }
            set
            {
                if (_lowerThrid != value)
                {
                    _lowerThrid = value;
                    OnPropertyChanged("LowerThrid");
                }
            }
        }
        public Int32 MaxHeaderLength { get { return 100; } }
        public Int32 MaxTextLength { get { return 200; } }
        public LowerThirdViewModel(LowerThridEntityModel model)
        {
            // Assigns the field directly, so no change notification is raised and the field
            // initializer's default logo model is replaced by the passed model.
            this._lowerThrid = model;
        }
    }
}
