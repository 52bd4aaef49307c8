namespace Launcher.Studio.Models.Project
{
    public enum EnumAspectRatio
    {
        None,
        Ratio16_9,
        Ratio4_3
    }
}
