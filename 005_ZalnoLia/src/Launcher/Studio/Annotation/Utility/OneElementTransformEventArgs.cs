using System;

namespace Launcher.Studio.Annotation.Utility
{
    public class OneElementTransformEventArgs : EventArgs
    {
    }
}
