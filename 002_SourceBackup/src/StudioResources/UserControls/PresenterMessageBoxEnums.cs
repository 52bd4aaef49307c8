namespace StudioResources.UserControls
{
    public enum PresenterMessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum PresenterMessageBoxImage
    {
        None,
        Question,
        Information,
        Warning
    }

    public enum PresenterMessageBoxType
    {
        OK
    }

    public enum MessageBoxIcon
    {
        Warning
    }
}
