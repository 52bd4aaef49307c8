using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class ImageButton : Button
    {
    }
}
