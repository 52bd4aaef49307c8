/*
 * Carries one avatar setting change, or a full snapshot of all settings, between the adjustment
 * view model and the handlers of its events. CreateObject turns a loosely typed value into the
 * single field named by the adjustment type and falls back to None when it cannot, while Clone
 * copies every field into a new instance.
 */
namespace PresenterAvatar.ViewModels
{
    using PresenterAvatar.Helpers;
    using System;

    public class AvatarAdjustment
    {
        /// <summary>
        /// Names which field holds the meaningful value. None means creation failed or the type had
        /// no case, and All is used when every field is filled together.
        /// </summary>
        public AvatarAdjustmentType AdjustType;
        public AvatarCameraPosition CameraPosition;
        public double MouthSensitivity;
        public bool EnableHandTracking;
        public int LipSyncMicIndex;
        public bool AutoAdjustHeightZoom;
        public bool EnableEyeTracking;

        /// <summary>
        /// Only the field that matches type is set, and the others keep their defaults.
        /// Convert.ChangeType accepts any convertible input, so the int 3 becomes 3.0 for
        /// MouthSensitivity and the int 1 becomes true for the boolean types.
        /// </summary>
        public static AvatarAdjustment CreateObject(AvatarAdjustmentType type, object value)
        {
            AvatarAdjustment adjustment = new AvatarAdjustment();
            try
            {
                adjustment.AdjustType = type;
                switch (adjustment.AdjustType)
                {
                    case AvatarAdjustmentType.CameraPosition:
                        adjustment.CameraPosition = (AvatarCameraPosition)Convert.ChangeType(value, typeof(AvatarCameraPosition));
                        break;

                    case AvatarAdjustmentType.MouthSensitivity:
                        adjustment.MouthSensitivity = (double)Convert.ChangeType(value, typeof(double));
                        break;

                    case AvatarAdjustmentType.EnableHandTracking:
                        adjustment.EnableHandTracking = (bool)Convert.ChangeType(value, typeof(bool));
                        break;

                    case AvatarAdjustmentType.LipSyncMicIndex:
                        adjustment.LipSyncMicIndex = (int)Convert.ChangeType(value, typeof(int));
                        break;

                    case AvatarAdjustmentType.EnableEyeTracking:
                        adjustment.EnableEyeTracking = (bool)Convert.ChangeType(value, typeof(bool));
                        break;
                    case AvatarAdjustmentType.AutoAdjustHeightZoom:
                        adjustment.AutoAdjustHeightZoom = (bool)Convert.ChangeType(value, typeof(bool));
                        break;
                    // Types without a case, such as None and All, are downgraded to None.
                    default:
                        adjustment.AdjustType = AvatarAdjustmentType.None;
                        break;
                }
            }
            catch(Exception ex)
            {
                // A value that cannot be converted, such as "abc" for a boolean or null for the
                // double, throws. The error is logged and AdjustType becomes None, so the returned
                // object is never null but signals the failure.
                Global.Logger?.Log(psy.Severity.Error, "Exception from create avatar adjustment item: " + ex.Message);
                adjustment.AdjustType = AvatarAdjustmentType.None;
            }
            return adjustment;
        }

        /// <summary>
        /// Copies all seven fields whatever AdjustType is, so a single-field adjustment is cloned
        /// along with its unused defaults.
        /// </summary>
        public AvatarAdjustment Clone()
        {
            AvatarAdjustment cloneItem = new AvatarAdjustment()
            {
                AdjustType = this.AdjustType,
                CameraPosition = this.CameraPosition,
                MouthSensitivity = this.MouthSensitivity,
                EnableHandTracking = this.EnableHandTracking,
                LipSyncMicIndex = this.LipSyncMicIndex,
                AutoAdjustHeightZoom = this.AutoAdjustHeightZoom,
                EnableEyeTracking = this.EnableEyeTracking,
            };
            return cloneItem;
        }
    }
}
