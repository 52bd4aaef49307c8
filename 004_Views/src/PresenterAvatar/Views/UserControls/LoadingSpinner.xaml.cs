/*
 * Code-behind for a loading spinner control; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace PresenterAvatar.Views.UserControls
{
    public partial class LoadingSpinner : UserControl
    {
        public LoadingSpinner()
        {
            this.InitializeComponent();
        }
    }
}
