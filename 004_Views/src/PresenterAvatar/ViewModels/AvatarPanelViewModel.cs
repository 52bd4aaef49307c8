/*
 * Groups the avatar, action and adjustment view models for one panel, and tracks which section is
 * selected and whether adjustment is enabled. The constructor stores the three child view models
 * and starts with the avatar section selected and adjustment disabled.
 */
namespace PresenterAvatar.ViewModels
{
    using PresenterAvatar.Helpers;
    public class AvatarPanelViewModel : ViewModelBase
    {
        #region Public properties
        public AvatarPanelViewModel(AvatarViewModel avatarViewModel,
            AvatarActionViewModel avatarActionViewModel,
            AvatarAdjustmentViewModel avatarAdjustmentViewModel)
        {
            this.AvatarViewModel = avatarViewModel;
            this.AvatarActionViewModel = avatarActionViewModel;
            this.AvatarAdjustmentViewModel = avatarAdjustmentViewModel;

            // Both values go through the setters. IsAvatarSelected raises PropertyChanged because
            // its field starts false, and IsAdjustmentEnabled raises it unconditionally.
            this.IsAvatarSelected = true;
            this.IsAdjustmentEnabled = false;
        }

        public AvatarViewModel AvatarViewModel { get; set; }

        public AvatarActionViewModel AvatarActionViewModel { get; set; }

        public AvatarAdjustmentViewModel AvatarAdjustmentViewModel { get; set; }

        private bool _isAvatarSelected;
        public bool IsAvatarSelected
        {
            get
            {
                return _isAvatarSelected;
            }
            set
            {
                // The three selection setters return early when the value is unchanged, so
                // PropertyChanged fires only on real changes. Nothing here clears the other
                // selections when one is set.
                if (IsAvatarSelected == value)
                {
                    return;
                }
                _isAvatarSelected = value;
                OnPropertyChanged(nameof(IsAvatarSelected));
            }
        }


        private bool _isActionSelected;
        public bool IsActionSelected
        {
            get
            {
                return _isActionSelected;
            }
            set
            {
                if (IsActionSelected == value)
                {
                    return;
                }
                _isActionSelected = value;
                OnPropertyChanged(nameof(IsActionSelected));
            }
        }


        private bool _isAdjustmentSelected;
        public bool IsAdjustmentSelected
        {
            get
            {
                return _isAdjustmentSelected;
            }
            set
            {
                if (IsAdjustmentSelected == value)
                {
                    return;
                }
                _isAdjustmentSelected = value;
                OnPropertyChanged(nameof(IsAdjustmentSelected));
            }
        }

        private bool _isAdjustmentEnabled;
        public bool IsAdjustmentEnabled
        {
            get
            {
                return _isAdjustmentEnabled;
            }
            set
            {
                // Unlike the selection flags, this setter raises PropertyChanged even when the
                // value is the same.
                _isAdjustmentEnabled = value;
                OnPropertyChanged(nameof(IsAdjustmentEnabled));
            }
        }
        #endregion

    }
}
