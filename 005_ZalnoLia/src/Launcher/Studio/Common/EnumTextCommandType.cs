namespace Launcher.Studio.Common
{
    public enum EnumTextCommandType
    {
        Bold,
        Italic,
        UnderLine,
        CrossOut,
        AlignLeft,
        AlignCenter,
        AlignRight,
        BulletsNumbers,
        BulletsPoint
    }
}
