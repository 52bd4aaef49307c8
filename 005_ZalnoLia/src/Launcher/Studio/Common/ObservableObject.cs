namespace Launcher.Studio.Common
{
    public class ObservableObject : TestAnn.Common.ObservableObject
    {
    }
}
