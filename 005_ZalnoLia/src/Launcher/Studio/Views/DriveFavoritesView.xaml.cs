/*
 * Code-behind for the drive favorites view, which only loads its XAML layout and sets no
 * DataContext here.
 */
using System.Windows;
using System.Windows.Controls;

using Launcher.Studio.ViewModels;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for DriveFavoritesView.xaml
    /// </summary>
    public partial class DriveFavoritesView : UserControl
    {
        public DriveFavoritesView()
        {
            InitializeComponent();
        }
    }
}
