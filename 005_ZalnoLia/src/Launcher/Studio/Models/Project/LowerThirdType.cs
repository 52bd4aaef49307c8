namespace Launcher.Studio.Models.Project
{
    public enum LowerThirdType
    {
        None,
        LogoHeaderText,
        LogoHeader,
        LogoText,
        HeaderText,
        Header,
        Text
    }
}
