/*
 * Builds the window by loading its markup-defined layout through InitializeComponent; the code
 * here holds no state or handlers.
 */
using Launcher.Studio.Common;
using System.Windows;
using System.Windows.Interop;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for ShareBorderWindow.xaml
    /// </summary>
    public partial class ShareBorderWindow : Window
    {
        #region Construtor
        public ShareBorderWindow()
        {
            InitializeComponent();
        }
        #endregion
    }
}
