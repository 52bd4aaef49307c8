using System.Windows.Controls;

namespace LiveResources
{
    public class ImageButton : Button
    {
    }
}
