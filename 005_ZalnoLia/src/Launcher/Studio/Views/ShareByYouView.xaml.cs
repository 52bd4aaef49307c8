/*
 * Code-behind for the shared-by-you view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Launcher.Studio.ViewModels;

namespace Launcher.Studio.Views
{
    public partial class ShareByYouView : UserControl
    {
        public ShareByYouView()
        {
            InitializeComponent();
        }
    }
}
