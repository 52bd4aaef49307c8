/*
 * Declares a class whose only member is an empty parameterless constructor, so instances hold no
 * state.
 */
using System.Windows.Forms;

namespace Launcher.Studio.ViewModels
{
    public class ShareViewManager
    {
        public ShareViewManager()
        {
        }
    }
}
