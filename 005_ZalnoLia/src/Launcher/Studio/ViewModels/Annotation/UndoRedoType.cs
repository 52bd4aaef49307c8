namespace Launcher.Studio.ViewModels.Annotation
{
    public enum UndoRedoType
    {
        AddOrRemove,
        Transformed,
        AddOrRemovedItem,
        AddOrRemoveImage
    }
}
