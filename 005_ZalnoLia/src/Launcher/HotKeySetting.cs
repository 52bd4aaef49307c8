namespace Launcher
{
    /// <summary>
    /// IDs of the hotkeys ControlPanel registers; ControlPanel.HwndHook switches on these values.
    /// Each key gets the id of the HwndHook case that does its job (the key and the Shortcuts list tell which).
    /// </summary>
    public enum HotKeySetting
    {
        WEBCAM_TOGGLE_HOT_KEY = 9000,
        ADJUST_HOT_KEY = 9001,
        TRANSPARENT_BG_HOT_KEY = 9002,
        AVATAR_PANEL = 9034,
        BLC_ENABLE_DISABLE = 90031, // Ctrl+Shift+G: gray scale
        DISCHAIR_ENABLE_DISABLE = (int)ProSDK.HotkeyType.AlphaAdd, // Ctrl+Shift+>: persona transparency higher
        SILHOUETTE_SHOW_HIDE = 9000, // Ctrl+Shift+V: video
        BACKGROUND_SHOW_HIDE = 9002, // Ctrl+Shift+B: show background
        SHORTCUTLIST_SHOW_HIDE = 9003, // Ctrl+Shift+M: mirror persona
        RECORDWINDOW_SHOW_HIDE = 9004, // Ctrl+Shift+R: multiple persona
        BRIGHTNESS_SUBTRACTION = (int)ProSDK.HotkeyType.Zoomout2, // Ctrl+Shift+numpad -: persona size smaller
        BRIGHTNESS_ADDITION = (int)ProSDK.HotkeyType.Zoomin2, // Ctrl+Shift+numpad +: persona size bigger
        AVATAR_PANEL_RIGHT = (int)ProSDK.HotkeyType.Zoomout, // Ctrl+Shift+-: persona size smaller
        AVATAR_PANEL_LEFT = (int)ProSDK.HotkeyType.Zoomin, // Ctrl+Shift++: persona size bigger
        AVATAR_MODELS_UP = (int)ProSDK.HotkeyType.Left, // Ctrl+Shift+Left: position bottom left
        AVATAR_MODELS_DOWN = (int)ProSDK.HotkeyType.Center, // Ctrl+Shift+Down: position center
        AVATAR_MODELS_LEFT = (int)ProSDK.HotkeyType.Right, // Ctrl+Shift+Right: position bottom right
        AVATAR_MODELS_RIGHT = (int)ProSDK.HotkeyType.P1, // Ctrl+Shift+1: preset 1
        TOGGLE_UE_INDICATORS_LOW = (int)ProSDK.HotkeyType.P2, // Ctrl+Shift+2: preset 2
        TOGGLE_UE_INDICATORS_MID = (int)ProSDK.HotkeyType.P3, // Ctrl+Shift+3: preset 3
        TOGGLE_UE_INDICATORS_HIGH = (int)ProSDK.HotkeyType.P4, // Ctrl+Shift+4: preset 4
        CENTER_PERSONA = (int)ProSDK.HotkeyType.AlphaMinus, // Ctrl+Shift+<: persona transparency lower
        SUBTITLES_TOGGLE = (int)ProSDK.HotkeyType.HintsMode, // Ctrl+Shift+T: mini persona toolbar (settings_mini_toolbar)
        CHANGE_MAIN_SCREEN = 9022,
        CHANGE_PRIMARY_SCREEN = 9023,
        COPY_PRESENTER = 90032, // Ctrl+Shift+C: backlight correction
        COPY_DISCHAIR = 90033 // Ctrl+Shift+D: disable chair
    }
}
