using System.Windows.Controls.Primitives;

namespace PresenterAvatar.Styles
{
    public class CustomToggleButton : ToggleButton
    {
    }
}
