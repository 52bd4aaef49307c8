using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class CustomMenuItem : MenuItem
    {
    }
}
