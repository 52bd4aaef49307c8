namespace Launcher.Studio.Models.Project
{
    public enum PERSONA_POSITION
    {
        TOP_LEFT,
        TOP_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_RIGHT,
        CENTER,
        CUSTOM
    }
}
