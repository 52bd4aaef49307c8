using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public class LTRadioButton : RadioButton
    {
    }
}
