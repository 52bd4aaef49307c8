using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class ImageBrushRadioButton : RadioButton
    {
    }
}
