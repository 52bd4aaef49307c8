/*
 * Code-behind for the drive all-files view; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

using Launcher.Studio.ViewModels;

namespace Launcher.Studio.Views
{
    public partial class DriveAllFilesView : UserControl
    {
        public DriveAllFilesView()
        {
            InitializeComponent();
        }
    }
}
