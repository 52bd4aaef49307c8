namespace Launcher.Studio.Models
{
    public interface ITrashEntityModel
    {
        string LocalItemID { get; }
        bool IsSelected { get; }
    }
}
