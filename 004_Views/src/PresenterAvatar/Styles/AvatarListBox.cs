/*
 * A look-only control whose appearance comes entirely from a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace PresenterAvatar.Styles
{
    public class AvatarListBox : Control
    {
        static AvatarListBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AvatarListBox), new FrameworkPropertyMetadata(typeof(AvatarListBox)));
        }
    }
}
