using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class BGTextButton : Button
    {
    }
}
