using Launcher.Studio.Common;
using System.Windows.Input;

namespace Launcher.Studio.Views
{
    public delegate void StartShareItemEventHandler(ShareItemEntity shareItem);

    public delegate bool BlockingTextInputEventHander(Key key);
}
