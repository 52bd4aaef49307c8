/*
 * Code-behind for a user control whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace PresenterAvatar.Views.UserControls
{
    public partial class ActionView : UserControl
    {
        public ActionView()
        {
            this.InitializeComponent();
        }
    }
}
