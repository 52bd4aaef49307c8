namespace Launcher.Properties
{


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string ActiveMode
        {
            get
            {
                return ((string)(this["ActiveMode"]));
            }
            set
            {
                this["ActiveMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AnimateQuestionMark
        {
            get
            {
                return ((bool)(this["AnimateQuestionMark"]));
            }
            set
            {
                this["AnimateQuestionMark"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppPassword
        {
            get
            {
                return ((string)(this["AppPassword"]));
            }
            set
            {
                this["AppPassword"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AskFeedback
        {
            get
            {
                return ((bool)(this["AskFeedback"]));
            }
            set
            {
                this["AskFeedback"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AudioName
        {
            get
            {
                return ((string)(this["AudioName"]));
            }
            set
            {
                this["AudioName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoAvatarHeightZoomPro
        {
            get
            {
                return ((bool)(this["AutoAvatarHeightZoomPro"]));
            }
            set
            {
                this["AutoAvatarHeightZoomPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoAvatarHeightZoomStudioDefault
        {
            get
            {
                return ((bool)(this["AutoAvatarHeightZoomStudioDefault"]));
            }
            set
            {
                this["AutoAvatarHeightZoomStudioDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoUpdate
        {
            get
            {
                return ((bool)(this["AutoUpdate"]));
            }
            set
            {
                this["AutoUpdate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AvatarCameraHeightPro
        {
            get
            {
                return ((double)(this["AvatarCameraHeightPro"]));
            }
            set
            {
                this["AvatarCameraHeightPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AvatarCameraHeightStudioDefault
        {
            get
            {
                return ((double)(this["AvatarCameraHeightStudioDefault"]));
            }
            set
            {
                this["AvatarCameraHeightStudioDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AvatarCameraWidthPro
        {
            get
            {
                return ((double)(this["AvatarCameraWidthPro"]));
            }
            set
            {
                this["AvatarCameraWidthPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AvatarCameraWidthStudioDefault
        {
            get
            {
                return ((double)(this["AvatarCameraWidthStudioDefault"]));
            }
            set
            {
                this["AvatarCameraWidthStudioDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AvatarCameraZoomPro
        {
            get
            {
                return ((double)(this["AvatarCameraZoomPro"]));
            }
            set
            {
                this["AvatarCameraZoomPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AvatarCameraZoomStudioDefault
        {
            get
            {
                return ((double)(this["AvatarCameraZoomStudioDefault"]));
            }
            set
            {
                this["AvatarCameraZoomStudioDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AvatarDownloadUrl
        {
            get
            {
                return ((string)(this["AvatarDownloadUrl"]));
            }
            set
            {
                this["AvatarDownloadUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AvatarEnableEyeTrackingPro
        {
            get
            {
                return ((bool)(this["AvatarEnableEyeTrackingPro"]));
            }
            set
            {
                this["AvatarEnableEyeTrackingPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AvatarEnableEyeTrackingStudioDefault
        {
            get
            {
                return ((bool)(this["AvatarEnableEyeTrackingStudioDefault"]));
            }
            set
            {
                this["AvatarEnableEyeTrackingStudioDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AvatarEnableHandTrackingPro
        {
            get
            {
                return ((bool)(this["AvatarEnableHandTrackingPro"]));
            }
            set
            {
                this["AvatarEnableHandTrackingPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AvatarEnableHandTrackingStudioDefault
        {
            get
            {
                return ((bool)(this["AvatarEnableHandTrackingStudioDefault"]));
            }
            set
            {
                this["AvatarEnableHandTrackingStudioDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AvatarLipSyncMicIndexPro
        {
            get
            {
                return ((int)(this["AvatarLipSyncMicIndexPro"]));
            }
            set
            {
                this["AvatarLipSyncMicIndexPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AvatarLipSyncMicIndexStudioDefault
        {
            get
            {
                return ((int)(this["AvatarLipSyncMicIndexStudioDefault"]));
            }
            set
            {
                this["AvatarLipSyncMicIndexStudioDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AvatarLipSyncMicShowWarning
        {
            get
            {
                return ((bool)(this["AvatarLipSyncMicShowWarning"]));
            }
            set
            {
                this["AvatarLipSyncMicShowWarning"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AvatarModelPathPro
        {
            get
            {
                return ((string)(this["AvatarModelPathPro"]));
            }
            set
            {
                this["AvatarModelPathPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double AvatarMouthSensitivityPro
        {
            get
            {
                return ((double)(this["AvatarMouthSensitivityPro"]));
            }
            set
            {
                this["AvatarMouthSensitivityPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double AvatarMouthSensitivityStudioDefault
        {
            get
            {
                return ((double)(this["AvatarMouthSensitivityStudioDefault"]));
            }
            set
            {
                this["AvatarMouthSensitivityStudioDefault"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AzureAccrssToken
        {
            get
            {
                return ((string)(this["AzureAccrssToken"]));
            }
            set
            {
                this["AzureAccrssToken"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AzureAuthToken
        {
            get
            {
                return ((string)(this["AzureAuthToken"]));
            }
            set
            {
                this["AzureAuthToken"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AzureEmail
        {
            get
            {
                return ((string)(this["AzureEmail"]));
            }
            set
            {
                this["AzureEmail"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AzureFamilyName
        {
            get
            {
                return ((string)(this["AzureFamilyName"]));
            }
            set
            {
                this["AzureFamilyName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AzureGivenName
        {
            get
            {
                return ((string)(this["AzureGivenName"]));
            }
            set
            {
                this["AzureGivenName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AzureUserName
        {
            get
            {
                return ((string)(this["AzureUserName"]));
            }
            set
            {
                this["AzureUserName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BackgroundImg
        {
            get
            {
                return ((string)(this["BackgroundImg"]));
            }
            set
            {
                this["BackgroundImg"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ChoosenLauncherMode
        {
            get
            {
                return ((string)(this["ChoosenLauncherMode"]));
            }
            set
            {
                this["ChoosenLauncherMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8080/")]
        public string CloudServerPrefix
        {
            get
            {
                return ((string)(this["CloudServerPrefix"]));
            }
            set
            {
                this["CloudServerPrefix"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentAnimationStatePro
        {
            get
            {
                return ((string)(this["CurrentAnimationStatePro"]));
            }
            set
            {
                this["CurrentAnimationStatePro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Launcher.UeLayout CurrentUeLayout
        {
            get
            {
                return ((global::Launcher.UeLayout)(this["CurrentUeLayout"]));
            }
            set
            {
                this["CurrentUeLayout"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Launcher.CustomLayouts CustomLayouts
        {
            get
            {
                return ((global::Launcher.CustomLayouts)(this["CustomLayouts"]));
            }
            set
            {
                this["CustomLayouts"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultIdleAnimationPro
        {
            get
            {
                return ((string)(this["DefaultIdleAnimationPro"]));
            }
            set
            {
                this["DefaultIdleAnimationPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowHelp
        {
            get
            {
                return ((bool)(this["DontShowHelp"]));
            }
            set
            {
                this["DontShowHelp"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowMessageMoveToTrash
        {
            get
            {
                return ((bool)(this["DontShowMessageMoveToTrash"]));
            }
            set
            {
                this["DontShowMessageMoveToTrash"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowMessageProjectHasExist
        {
            get
            {
                return ((bool)(this["DontShowMessageProjectHasExist"]));
            }
            set
            {
                this["DontShowMessageProjectHasExist"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowMessageSwitchToPro
        {
            get
            {
                return ((bool)(this["DontShowMessageSwitchToPro"]));
            }
            set
            {
                this["DontShowMessageSwitchToPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontShowQuitAnnoAlert
        {
            get
            {
                return ((bool)(this["DontShowQuitAnnoAlert"]));
            }
            set
            {
                this["DontShowQuitAnnoAlert"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("file:///C:/ProgramData/Milerel/Drive/")]
        public string DriveHostServer
        {
            get
            {
                return ((string)(this["DriveHostServer"]));
            }
            set
            {
                this["DriveHostServer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public string DriveSyncTriggerSeconds
        {
            get
            {
                return ((string)(this["DriveSyncTriggerSeconds"]));
            }
            set
            {
                this["DriveSyncTriggerSeconds"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Drive_RefreshToken
        {
            get
            {
                return ((string)(this["Drive_RefreshToken"]));
            }
            set
            {
                this["Drive_RefreshToken"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8080/pricing")]
        public string Drive_SubscribeUrl
        {
            get
            {
                return ((string)(this["Drive_SubscribeUrl"]));
            }
            set
            {
                this["Drive_SubscribeUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableAutoGain
        {
            get
            {
                return ((bool)(this["EnableAutoGain"]));
            }
            set
            {
                this["EnableAutoGain"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableMiniTool
        {
            get
            {
                return ((bool)(this["EnableMiniTool"]));
            }
            set
            {
                this["EnableMiniTool"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableMirroring
        {
            get
            {
                return ((bool)(this["EnableMirroring"]));
            }
            set
            {
                this["EnableMirroring"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableMultiUser
        {
            get
            {
                return ((bool)(this["EnableMultiUser"]));
            }
            set
            {
                this["EnableMultiUser"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableUeHints
        {
            get
            {
                return ((bool)(this["EnableUeHints"]));
            }
            set
            {
                this["EnableUeHints"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public uint FPS
        {
            get
            {
                return ((uint)(this["FPS"]));
            }
            set
            {
                this["FPS"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GoogleLogin
        {
            get
            {
                return ((bool)(this["GoogleLogin"]));
            }
            set
            {
                this["GoogleLogin"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GoogleOAuthRefreshToken
        {
            get
            {
                return ((string)(this["GoogleOAuthRefreshToken"]));
            }
            set
            {
                this["GoogleOAuthRefreshToken"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GoogleUsername
        {
            get
            {
                return ((string)(this["GoogleUsername"]));
            }
            set
            {
                this["GoogleUsername"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAutoGE
        {
            get
            {
                return ((bool)(this["IsAutoGE"]));
            }
            set
            {
                this["IsAutoGE"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAzureLogin
        {
            get
            {
                return ((bool)(this["IsAzureLogin"]));
            }
            set
            {
                this["IsAzureLogin"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsDisableChair
        {
            get
            {
                return ((bool)(this["IsDisableChair"]));
            }
            set
            {
                this["IsDisableChair"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsFirstStart
        {
            get
            {
                return ((bool)(this["IsFirstStart"]));
            }
            set
            {
                this["IsFirstStart"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsModeSwitch
        {
            get
            {
                return ((bool)(this["IsModeSwitch"]));
            }
            set
            {
                this["IsModeSwitch"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRestarting
        {
            get
            {
                return ((bool)(this["IsRestarting"]));
            }
            set
            {
                this["IsRestarting"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsShowAvatarPro
        {
            get
            {
                return ((bool)(this["IsShowAvatarPro"]));
            }
            set
            {
                this["IsShowAvatarPro"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public string Language
        {
            get
            {
                return ((string)(this["Language"]));
            }
            set
            {
                this["Language"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get
            {
                return ((string)(this["Password"]));
            }
            set
            {
                this["Password"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public uint PersonaResolution
        {
            get
            {
                return ((uint)(this["PersonaResolution"]));
            }
            set
            {
                this["PersonaResolution"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProjectsLocation
        {
            get
            {
                return ((string)(this["ProjectsLocation"]));
            }
            set
            {
                this["ProjectsLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string ProPosition
        {
            get
            {
                return ((string)(this["ProPosition"]));
            }
            set
            {
                this["ProPosition"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string ProPreset
        {
            get
            {
                return ((string)(this["ProPreset"]));
            }
            set
            {
                this["ProPreset"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ProScale
        {
            get
            {
                return ((bool)(this["ProScale"]));
            }
            set
            {
                this["ProScale"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ProSepia
        {
            get
            {
                return ((bool)(this["ProSepia"]));
            }
            set
            {
                this["ProSepia"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ProShowBackground
        {
            get
            {
                return ((bool)(this["ProShowBackground"]));
            }
            set
            {
                this["ProShowBackground"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ProTransparency
        {
            get
            {
                return ((int)(this["ProTransparency"]));
            }
            set
            {
                this["ProTransparency"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public double ProWinLeft
        {
            get
            {
                return ((double)(this["ProWinLeft"]));
            }
            set
            {
                this["ProWinLeft"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public double ProWinTop
        {
            get
            {
                return ((double)(this["ProWinTop"]));
            }
            set
            {
                this["ProWinTop"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public uint RecommendFPS
        {
            get
            {
                return ((uint)(this["RecommendFPS"]));
            }
            set
            {
                this["RecommendFPS"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecordCodes
        {
            get
            {
                return ((string)(this["RecordCodes"]));
            }
            set
            {
                this["RecordCodes"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecordedFileLocation
        {
            get
            {
                return ((string)(this["RecordedFileLocation"]));
            }
            set
            {
                this["RecordedFileLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecordEnableLog
        {
            get
            {
                return ((bool)(this["RecordEnableLog"]));
            }
            set
            {
                this["RecordEnableLog"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public uint RecordFPS
        {
            get
            {
                return ((uint)(this["RecordFPS"]));
            }
            set
            {
                this["RecordFPS"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecordHigh
        {
            get
            {
                return ((bool)(this["RecordHigh"]));
            }
            set
            {
                this["RecordHigh"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double RecordOffset
        {
            get
            {
                return ((double)(this["RecordOffset"]));
            }
            set
            {
                this["RecordOffset"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("720")]
        public uint RecordResolution
        {
            get
            {
                return ((uint)(this["RecordResolution"]));
            }
            set
            {
                this["RecordResolution"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("900")]
        public double Recordings_SaveTimeouts
        {
            get
            {
                return ((double)(this["Recordings_SaveTimeouts"]));
            }
            set
            {
                this["Recordings_SaveTimeouts"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RememberLauncherMode
        {
            get
            {
                return ((bool)(this["RememberLauncherMode"]));
            }
            set
            {
                this["RememberLauncherMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RememberPassword
        {
            get
            {
                return ((bool)(this["RememberPassword"]));
            }
            set
            {
                this["RememberPassword"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveProjectsToDrive
        {
            get
            {
                return ((bool)(this["SaveProjectsToDrive"]));
            }
            set
            {
                this["SaveProjectsToDrive"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelectedCameraName
        {
            get
            {
                return ((string)(this["SelectedCameraName"]));
            }
            set
            {
                this["SelectedCameraName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SendCrashInfo
        {
            get
            {
                return ((bool)(this["SendCrashInfo"]));
            }
            set
            {
                this["SendCrashInfo"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SendUserInfo
        {
            get
            {
                return ((bool)(this["SendUserInfo"]));
            }
            set
            {
                this["SendUserInfo"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Launcher.Studio.ViewModels.SettingsViewModels.ShortcutViewModel Shortcuts
        {
            get
            {
                return ((global::Launcher.Studio.ViewModels.SettingsViewModels.ShortcutViewModel)(this["Shortcuts"]));
            }
            set
            {
                this["Shortcuts"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UeDumpFilename
        {
            get
            {
                return ((string)(this["UeDumpFilename"]));
            }
            set
            {
                this["UeDumpFilename"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UpdateStreamUrl
        {
            get
            {
                return ((string)(this["UpdateStreamUrl"]));
            }
            set
            {
                this["UpdateStreamUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserName
        {
            get
            {
                return ((string)(this["UserName"]));
            }
            set
            {
                this["UserName"] = value;
            }
        }
    }
}
