namespace Launcher.Studio.ViewModels
{
    public interface ITabContentViewModel
    {
    }
}
