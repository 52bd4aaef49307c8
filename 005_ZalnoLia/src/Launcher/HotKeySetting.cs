namespace Launcher
{
    /// <summary>
    /// IDs of the hotkeys ControlPanel registers; ControlPanel.HwndHook switches on these values.
    /// </summary>
    public enum HotKeySetting
    {
        WEBCAM_TOGGLE_HOT_KEY = 9000,
        ADJUST_HOT_KEY = 9001,
        TRANSPARENT_BG_HOT_KEY = 9002,
        AVATAR_PANEL = 9034,
        BLC_ENABLE_DISABLE = 90032,
        DISCHAIR_ENABLE_DISABLE = 90033,
        SILHOUETTE_SHOW_HIDE = 9005,
        BACKGROUND_SHOW_HIDE,
        SHORTCUTLIST_SHOW_HIDE,
        RECORDWINDOW_SHOW_HIDE,
        BRIGHTNESS_SUBTRACTION,
        BRIGHTNESS_ADDITION,
        AVATAR_PANEL_RIGHT,
        AVATAR_PANEL_LEFT,
        AVATAR_MODELS_UP,
        AVATAR_MODELS_DOWN,
        AVATAR_MODELS_LEFT,
        AVATAR_MODELS_RIGHT,
        TOGGLE_UE_INDICATORS_LOW,
        TOGGLE_UE_INDICATORS_MID,
        TOGGLE_UE_INDICATORS_HIGH,
        CENTER_PERSONA,
        SUBTITLES_TOGGLE,
        CHANGE_MAIN_SCREEN,
        CHANGE_PRIMARY_SCREEN,
        COPY_PRESENTER,
        COPY_DISCHAIR
    }
}
