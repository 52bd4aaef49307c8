namespace ProSDK
{
    // Hotkey ids ControlPanel.HwndHook handles (Launcher.HotKeySetting and LiveResources.WinAPI.HotkeyId use these values).
    public enum HotkeyType
    {
        Zoomin,
        Zoomin2,
        Zoomout,
        Zoomout2,
        Left,
        Center,
        Right,
        P1,
        P2,
        P3,
        P4,
        AlphaAdd,
        AlphaMinus,
        HintsMode,
        Undo,
        Redo,
        Delete,
        Pencil,
        Highlight,
        Text,
        Color,
        ClearScreen,
        ShowScreen,
        Cursor
    }
}
