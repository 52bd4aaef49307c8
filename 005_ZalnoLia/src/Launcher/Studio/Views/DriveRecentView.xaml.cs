/*
 * Code-behind for the drive recent view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

using Launcher.Studio.ViewModels;

namespace Launcher.Studio.Views
{
    public partial class DriveRecentView : UserControl
    {
        public DriveRecentView()
        {
            InitializeComponent();
        }
    }
}
