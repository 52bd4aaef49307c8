namespace Launcher.Studio.Annotation.Adorners
{
    public delegate void StrokesHasTransformEventHandler(StrokesHasTransformEventArgs args);
}
