namespace Launcher.Studio.Annotation.Utility
{
    public delegate void StrokeAddingOrRemovingEventHandler(object sender, StrokeAddingOrRemovingEventArgs e);

    public delegate void StrokeSelectionChangedEventHandler(object sender, bool hasSelection);

    public delegate void StickyAddingOrRemovingEventHandler();

    public delegate void LowerThirdAddingOrRemovingEventHandler();

    public delegate void ShareViewAddingOrRemovingEventHandler(object sender, OneElementAddingOrRemovingEventArgs e);

    public delegate void VideoAddingOrRemovingEventHandler(object sender, OneElementAddingOrRemovingEventArgs e);

    public delegate void ShareViewTransformEventHandler(object sender, OneElementTransformEventArgs e);

    public delegate void VideoTransformEventHandler(object sender, OneElementTransformEventArgs e);
}
