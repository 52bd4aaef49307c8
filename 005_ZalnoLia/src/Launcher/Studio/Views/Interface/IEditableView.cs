namespace Launcher.Studio.Views.Interface
{
    public interface IEditableView : IView
    {
        void EnableEditMode();
        void DisableEditMode();
    }
}
