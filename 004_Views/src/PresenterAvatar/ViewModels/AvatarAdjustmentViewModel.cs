/*
 * Holds the avatar adjustment settings bound to the UI and turns most edits into an
 * AvatarAdjustmentChanged event. Each setting setter stores the value, raises PropertyChanged,
 * then raises the event with an AvatarAdjustment built by CreateObject for just that setting. The
 * three camera properties send the whole current camera position instead of a single value.
 * SetAdjustmentValues loads a saved adjustment and microphone list through those same setters, and
 * GetCurrentAdjustment builds the reverse, a full snapshot.
 */
namespace PresenterAvatar.ViewModels
{
    using System;
    using System.Collections.ObjectModel;

    public class AvatarAdjustmentViewModel : ViewModelBase
    {
        #region Private properties
        private double _cameraWidth;
        private double _cameraHeight;
        private double _cameraZoom;
        private double _mouthSensitivity;
        private bool _enableHandTracking;
        private bool _enableEyeTracking;
        private ObservableCollection<string> _lipSyncMicList;
        private int _lipSyncMicSelectedIndex = 0;
        private bool _isLipSyncMicListEnabled;
        private bool _autoAdjustHeightZoom;
        #endregion
        /// <summary>
        /// Raised on every set of a setting property, even when the value is unchanged, because no
        /// setter compares the old and new values.
        /// </summary>
        public event EventHandler<AvatarAdjustment> AvatarAdjustmentChanged;

        public double CameraWidth
        {
            get
            {
                return _cameraWidth;
            }
            set
            {
                _cameraWidth = value;
                OnPropertyChanged(nameof(CameraWidth));

                // The position is rebuilt from all three camera fields, so changing the width
                // alone still sends the current height and zoom with it.
                AvatarAdjustmentChanged?.Invoke(this, AvatarAdjustment.CreateObject(AvatarAdjustmentType.CameraPosition, GetCurrentCameraPosition()));
            }
        }

        public double CameraHeight
        {
            get
            {
                return _cameraHeight;
            }
            set
            {
                _cameraHeight = value;
                OnPropertyChanged(nameof(CameraHeight));

                AvatarAdjustmentChanged?.Invoke(this, AvatarAdjustment.CreateObject(AvatarAdjustmentType.CameraPosition, GetCurrentCameraPosition()));
            }
        }

        public double CameraZoom
        {
            get
            {
                return _cameraZoom;
            }
            set
            {
                _cameraZoom = value;
                OnPropertyChanged(nameof(CameraZoom));

                AvatarAdjustmentChanged?.Invoke(this, AvatarAdjustment.CreateObject(AvatarAdjustmentType.CameraPosition, GetCurrentCameraPosition()));
            }
        }

        public double MouthSensitivity
        {
            get
            {
                return _mouthSensitivity;
            }
            set
            {
                _mouthSensitivity = value;
                OnPropertyChanged(nameof(MouthSensitivity));
                AvatarAdjustmentChanged?.Invoke(this, AvatarAdjustment.CreateObject(AvatarAdjustmentType.MouthSensitivity, MouthSensitivity));
            }
        }

        public bool EnableHandTracking
        {
            get
            {
                return _enableHandTracking;
            }
            set
            {
                _enableHandTracking = value;
                OnPropertyChanged(nameof(EnableHandTracking));
                AvatarAdjustmentChanged?.Invoke(this, AvatarAdjustment.CreateObject(AvatarAdjustmentType.EnableHandTracking, EnableHandTracking));
            }
        }

        public bool EnableEyeTracking
        {
            get
            {
                return _enableEyeTracking;
            }
            set
            {
                _enableEyeTracking = value;
                OnPropertyChanged(nameof(EnableEyeTracking));
                AvatarAdjustmentChanged?.Invoke(this, AvatarAdjustment.CreateObject(AvatarAdjustmentType.EnableEyeTracking, EnableEyeTracking));
            }
        }
        public ObservableCollection<string> LipSyncMicList
        {
            get
            {
                return _lipSyncMicList;
            }
            set
            {
                _lipSyncMicList = value;
                OnPropertyChanged(nameof(LipSyncMicList));
            }
        }

        public int LipSyncMicSelectedIndex
        {
            get
            {
                return _lipSyncMicSelectedIndex;
            }

            set
            {
                // There is no range check here. Out-of-range indexes are clamped only by
                // SetAdjustmentLipSyncMicList, and LipSyncMicSelectedItem returns null for them.
                _lipSyncMicSelectedIndex = value;
                OnPropertyChanged(nameof(LipSyncMicSelectedIndex));

                AvatarAdjustmentChanged?.Invoke(this, AvatarAdjustment.CreateObject(AvatarAdjustmentType.LipSyncMicIndex, LipSyncMicSelectedIndex));
            }
        }

        public bool IsLipSyncMicListEnabled
        {
            get
            {
                return _isLipSyncMicListEnabled;
            }
            set
            {
                _isLipSyncMicListEnabled = value;
                OnPropertyChanged(nameof(IsLipSyncMicListEnabled));
            }
        }

        public String LipSyncMicSelectedItem
        {
            get
            {
                // Returns null instead of throwing when the list is missing or the index is
                // outside 0..Count-1, for example index 3 with three microphones.
                if (LipSyncMicList == null || LipSyncMicSelectedIndex < 0 || LipSyncMicSelectedIndex >= LipSyncMicList.Count)
                {
                    return null;
                }

                return LipSyncMicList[LipSyncMicSelectedIndex];
            }
        }

        public bool AutoAdjustHeightZoom
        {
            get
            {
                return _autoAdjustHeightZoom;
            }
            set
            {
                _autoAdjustHeightZoom = value;
                OnPropertyChanged(nameof(AutoAdjustHeightZoom));
                AvatarAdjustmentChanged?.Invoke(this, AvatarAdjustment.CreateObject(AvatarAdjustmentType.AutoAdjustHeightZoom, AutoAdjustHeightZoom));
            }
        }

        #region Public methods
        /// <summary>
        /// Values are assigned through the public setters, so each one raises its own
        /// AvatarAdjustmentChanged. With a non-null adjustment and handlers attached, eight events
        /// fire, and the first camera event carries the new width with the old height and zoom. A
        /// null adjustment leaves the other settings untouched and only reloads the microphone
        /// list.
        /// </summary>
        public void SetAdjustmentValues(AvatarAdjustment adjustment, string[] lipSyncMicList)
        {
            if (adjustment != null)
            {
                CameraWidth = adjustment.CameraPosition.CameraWidth;
                CameraHeight = adjustment.CameraPosition.CameraHeight;
                CameraZoom = adjustment.CameraPosition.CameraZoom;
                MouthSensitivity = adjustment.MouthSensitivity;
                EnableHandTracking = adjustment.EnableHandTracking;
                AutoAdjustHeightZoom = adjustment.AutoAdjustHeightZoom;
                EnableEyeTracking = adjustment.EnableEyeTracking;
            }
            // An index of -1 forces the fallback to the first microphone below.
            var lipSyncMicIndex = adjustment == null ? -1 : adjustment.LipSyncMicIndex;
            SetAdjustmentLipSyncMicList(lipSyncMicList, lipSyncMicIndex);
        }

        /// <summary>
        /// The list is replaced first so that the bounds check uses the new count. Any invalid
        /// index, for example 5 with three entries, or -1, selects index 0. With an empty list,
        /// index 0 is still set, and LipSyncMicSelectedItem then returns null.
        /// </summary>
        public void SetAdjustmentLipSyncMicList(string[] lipSyncMicList, int micIndex)
        {
            UpdateLipSyncMicList(lipSyncMicList);
            if (micIndex < 0 || micIndex >= LipSyncMicList.Count)
            {
                LipSyncMicSelectedIndex = 0;
                return;
            }
            LipSyncMicSelectedIndex = micIndex;
        }

        public void UpdateLipSyncMicList(string[] lipSyncMicList)
        {
            // A new collection is created rather than editing the old one, so bindings learn of it
            // through PropertyChanged. A null array throws from the ObservableCollection
            // constructor.
            LipSyncMicList = new ObservableCollection<string>(lipSyncMicList);
        }

        /// <summary>
        /// Snapshot of every setting with AdjustType All, in the shape SetAdjustmentValues takes
        /// back.
        /// </summary>
        public AvatarAdjustment GetCurrentAdjustment()
        {
            AvatarAdjustment current = new AvatarAdjustment()
            {
                AdjustType = AvatarAdjustmentType.All,
                CameraPosition = GetCurrentCameraPosition(),
                MouthSensitivity = MouthSensitivity,
                EnableHandTracking = EnableHandTracking,
                LipSyncMicIndex = LipSyncMicSelectedIndex,
                AutoAdjustHeightZoom = AutoAdjustHeightZoom,
                EnableEyeTracking = EnableEyeTracking,
            };

            return current;
        }

        /// <summary>
        /// Builds a new position on each call from the current width, height and zoom.
        /// </summary>
        public AvatarCameraPosition GetCurrentCameraPosition()
        {
            AvatarCameraPosition position = new AvatarCameraPosition()
            {
                CameraWidth = CameraWidth,
                CameraHeight = CameraHeight,
                CameraZoom = CameraZoom
            };
            return position;
        }

        #endregion
    }
}
