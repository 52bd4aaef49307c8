namespace Launcher.Studio.Models
{
    public enum BackgroundType
    {
        BgImage,
        Blur,
        Canvas
    }
}
