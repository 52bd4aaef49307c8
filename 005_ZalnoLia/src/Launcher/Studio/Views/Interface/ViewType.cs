namespace Launcher.Studio.Views.Interface
{
    public enum ViewType
    {
        BackgroundView,
        ImageView,
        LowerThirdView,
        ShareView,
        StickyNoteView,
        TextView,
        VideoView
    }
}
