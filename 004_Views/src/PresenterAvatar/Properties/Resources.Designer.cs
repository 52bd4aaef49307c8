namespace PresenterAvatar.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PresenterAvatar.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string ActionTabHeaderLabel
        {
            get
            {
                return ResourceManager.GetString("ActionTabHeaderLabel", resourceCulture);
            }
        }

        public static string Add_avatar_hint_link_text
        {
            get
            {
                return ResourceManager.GetString("Add_avatar_hint_link_text", resourceCulture);
            }
        }

        public static string Add_avatar_hint_text
        {
            get
            {
                return ResourceManager.GetString("Add_avatar_hint_text", resourceCulture);
            }
        }

        public static string AdjustAvatarHeightZoom_PP {
            get {
                return ResourceManager.GetString("AdjustAvatarHeightZoom_PP", resourceCulture);
            }
        }

        public static string animation_all
        {
            get
            {
                return ResourceManager.GetString("animation_all", resourceCulture);
            }
        }

        public static string animation_dancing
        {
            get
            {
                return ResourceManager.GetString("animation_dancing", resourceCulture);
            }
        }

        public static string animation_favorites
        {
            get
            {
                return ResourceManager.GetString("animation_favorites", resourceCulture);
            }
        }

        public static string animation_fun
        {
            get
            {
                return ResourceManager.GetString("animation_fun", resourceCulture);
            }
        }

        public static string animation_idle
        {
            get
            {
                return ResourceManager.GetString("animation_idle", resourceCulture);
            }
        }

        public static string animation_sitting
        {
            get
            {
                return ResourceManager.GetString("animation_sitting", resourceCulture);
            }
        }

        public static string animation_standing
        {
            get
            {
                return ResourceManager.GetString("animation_standing", resourceCulture);
            }
        }

        public static string animation_talking
        {
            get
            {
                return ResourceManager.GetString("animation_talking", resourceCulture);
            }
        }

        public static string Apply
        {
            get
            {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }

        public static string Avatar_description
        {
            get
            {
                return ResourceManager.GetString("Avatar_description", resourceCulture);
            }
        }

        public static string Avatar_note
        {
            get
            {
                return ResourceManager.GetString("Avatar_note", resourceCulture);
            }
        }

        public static string AvatarAdjustmentTabHeaderLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarAdjustmentTabHeaderLabel", resourceCulture);
            }
        }

        public static string AvatarDisableLipsyncItemText
        {
            get
            {
                return ResourceManager.GetString("AvatarDisableLipsyncItemText", resourceCulture);
            }
        }

        public static string AvatarEnableHandTrackingToggleLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarEnableHandTrackingToggleLabel", resourceCulture);
            }
        }

        public static string AvatarHeightSliderDownLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarHeightSliderDownLabel", resourceCulture);
            }
        }

        public static string AvatarHeightSliderLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarHeightSliderLabel", resourceCulture);
            }
        }

        public static string AvatarHeightSliderUpLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarHeightSliderUpLabel", resourceCulture);
            }
        }

        public static string AvatarLipSyncMicComboBoxLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarLipSyncMicComboBoxLabel", resourceCulture);
            }
        }

        public static string AvatarLipSyncQualityWarningDialogContent
        {
            get
            {
                return ResourceManager.GetString("AvatarLipSyncQualityWarningDialogContent", resourceCulture);
            }
        }

        public static string AvatarMouthSensitivitySliderHighLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarMouthSensitivitySliderHighLabel", resourceCulture);
            }
        }

        public static string AvatarMouthSensitivitySliderLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarMouthSensitivitySliderLabel", resourceCulture);
            }
        }

        public static string AvatarMouthSensitivitySliderLowLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarMouthSensitivitySliderLowLabel", resourceCulture);
            }
        }

        public static string AvatarTabHeaderLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarTabHeaderLabel", resourceCulture);
            }
        }

        public static string AvatarZoomSliderInLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarZoomSliderInLabel", resourceCulture);
            }
        }

        public static string AvatarZoomSliderLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarZoomSliderLabel", resourceCulture);
            }
        }

        public static string AvatarZoomSliderOutLabel
        {
            get
            {
                return ResourceManager.GetString("AvatarZoomSliderOutLabel", resourceCulture);
            }
        }

        public static string bye_bye
        {
            get
            {
                return ResourceManager.GetString("bye_bye", resourceCulture);
            }
        }

        public static string cabbage_patch
        {
            get
            {
                return ResourceManager.GetString("cabbage_patch", resourceCulture);
            }
        }

        public static string Cancel
        {
            get
            {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string cartwheel
        {
            get
            {
                return ResourceManager.GetString("cartwheel", resourceCulture);
            }
        }

        public static string clapping
        {
            get
            {
                return ResourceManager.GetString("clapping", resourceCulture);
            }
        }

        public static string cloud_avatar_delete_confirm
        {
            get
            {
                return ResourceManager.GetString("cloud_avatar_delete_confirm", resourceCulture);
            }
        }

        public static string cloud_avatar_error_msg
        {
            get
            {
                return ResourceManager.GetString("cloud_avatar_error_msg", resourceCulture);
            }
        }

        public static string cloud_avatar_sync_popup
        {
            get
            {
                return ResourceManager.GetString("cloud_avatar_sync_popup", resourceCulture);
            }
        }

        public static string DefaultIdle
        {
            get
            {
                return ResourceManager.GetString("DefaultIdle", resourceCulture);
            }
        }

        public static string Delete
        {
            get
            {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }

        public static string Delete_avatar_confirm
        {
            get
            {
                return ResourceManager.GetString("Delete_avatar_confirm", resourceCulture);
            }
        }

        public static string DontShowAgainText
        {
            get
            {
                return ResourceManager.GetString("DontShowAgainText", resourceCulture);
            }
        }

        public static string Download_avatar_discription
        {
            get
            {
                return ResourceManager.GetString("Download_avatar_discription", resourceCulture);
            }
        }

        public static string EnableEyeTracking
        {
            get
            {
                return ResourceManager.GetString("EnableEyeTracking", resourceCulture);
            }
        }

        public static string EnableHandTracking
        {
            get
            {
                return ResourceManager.GetString("EnableHandTracking", resourceCulture);
            }
        }

        public static string explaining_1
        {
            get
            {
                return ResourceManager.GetString("explaining_1", resourceCulture);
            }
        }

        public static string explaining_2
        {
            get
            {
                return ResourceManager.GetString("explaining_2", resourceCulture);
            }
        }

        public static string explaining_3
        {
            get
            {
                return ResourceManager.GetString("explaining_3", resourceCulture);
            }
        }

        public static string first_action
        {
            get
            {
                return ResourceManager.GetString("first_action", resourceCulture);
            }
        }

        public static string fishing
        {
            get
            {
                return ResourceManager.GetString("fishing", resourceCulture);
            }
        }

        public static string fist_pump
        {
            get
            {
                return ResourceManager.GetString("fist_pump", resourceCulture);
            }
        }

        public static string ForYourInformationText
        {
            get
            {
                return ResourceManager.GetString("ForYourInformationText", resourceCulture);
            }
        }

        public static string having_a_meeting
        {
            get
            {
                return ResourceManager.GetString("having_a_meeting", resourceCulture);
            }
        }

        public static string head_bang
        {
            get
            {
                return ResourceManager.GetString("head_bang", resourceCulture);
            }
        }

        public static string head_nod_yes
        {
            get
            {
                return ResourceManager.GetString("head_nod_yes", resourceCulture);
            }
        }

        public static string hip_hop_wave
        {
            get
            {
                return ResourceManager.GetString("hip_hop_wave", resourceCulture);
            }
        }

        public static string listening_to_music
        {
            get
            {
                return ResourceManager.GetString("listening_to_music", resourceCulture);
            }
        }

        public static string lol
        {
            get
            {
                return ResourceManager.GetString("lol", resourceCulture);
            }
        }

        public static string mouse_and_keyboard
        {
            get
            {
                return ResourceManager.GetString("mouse_and_keyboard", resourceCulture);
            }
        }

        public static string No
        {
            get
            {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }

        public static string Ok
        {
            get
            {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }

        public static string quick_formal_bow
        {
            get
            {
                return ResourceManager.GetString("quick_formal_bow", resourceCulture);
            }
        }

        public static string raise_hand
        {
            get
            {
                return ResourceManager.GetString("raise_hand", resourceCulture);
            }
        }

        public static string salute
        {
            get
            {
                return ResourceManager.GetString("salute", resourceCulture);
            }
        }

        public static string sit_down
        {
            get
            {
                return ResourceManager.GetString("sit_down", resourceCulture);
            }
        }

        public static string sit_to_stand
        {
            get
            {
                return ResourceManager.GetString("sit_to_stand", resourceCulture);
            }
        }

        public static string sitting_clap
        {
            get
            {
                return ResourceManager.GetString("sitting_clap", resourceCulture);
            }
        }

        public static string sitting_idle
        {
            get
            {
                return ResourceManager.GetString("sitting_idle", resourceCulture);
            }
        }

        public static string stand_up
        {
            get
            {
                return ResourceManager.GetString("stand_up", resourceCulture);
            }
        }

        public static string standing_clap
        {
            get
            {
                return ResourceManager.GetString("standing_clap", resourceCulture);
            }
        }

        public static string standing_idle_1
        {
            get
            {
                return ResourceManager.GetString("standing_idle_1", resourceCulture);
            }
        }

        public static string standing_idle_2
        {
            get
            {
                return ResourceManager.GetString("standing_idle_2", resourceCulture);
            }
        }

        public static string standing_idle_3
        {
            get
            {
                return ResourceManager.GetString("standing_idle_3", resourceCulture);
            }
        }

        public static string telling_secrets
        {
            get
            {
                return ResourceManager.GetString("telling_secrets", resourceCulture);
            }
        }

        public static string thinking
        {
            get
            {
                return ResourceManager.GetString("thinking", resourceCulture);
            }
        }

        public static string thoughtful_head_nod
        {
            get
            {
                return ResourceManager.GetString("thoughtful_head_nod", resourceCulture);
            }
        }

        public static string Try_new_3D_avatar
        {
            get
            {
                return ResourceManager.GetString("Try_new_3D_avatar", resourceCulture);
            }
        }

        public static string typing_preset_hint
        {
            get
            {
                return ResourceManager.GetString("typing_preset_hint", resourceCulture);
            }
        }

        public static string Unsupported_format
        {
            get
            {
                return ResourceManager.GetString("Unsupported_format", resourceCulture);
            }
        }

        public static string Unsupported_format_Title
        {
            get
            {
                return ResourceManager.GetString("Unsupported_format_Title", resourceCulture);
            }
        }

        public static string using_phone
        {
            get
            {
                return ResourceManager.GetString("using_phone", resourceCulture);
            }
        }

        public static string using_tablet
        {
            get
            {
                return ResourceManager.GetString("using_tablet", resourceCulture);
            }
        }

        public static string waiting_idle
        {
            get
            {
                return ResourceManager.GetString("waiting_idle", resourceCulture);
            }
        }

        public static string walking
        {
            get
            {
                return ResourceManager.GetString("walking", resourceCulture);
            }
        }

        public static string wave_hand
        {
            get
            {
                return ResourceManager.GetString("wave_hand", resourceCulture);
            }
        }

        public static string waving
        {
            get
            {
                return ResourceManager.GetString("waving", resourceCulture);
            }
        }

        public static string Yes
        {
            get
            {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
