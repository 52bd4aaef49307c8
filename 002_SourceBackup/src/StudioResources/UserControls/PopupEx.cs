using System.Windows.Controls.Primitives;

namespace StudioResources.UserControls
{
    public class PopupEx : Popup
    {
    }
}
