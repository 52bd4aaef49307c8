/*
 * Holds a window whose code only wires two handlers: one minimizes the window and one lets the
 * user drag it with the left mouse button.
 */
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Launcher.Studio.Common;
namespace Launcher.Studio.Views
{
    /// <summary>
    /// InitializePsySegCacheView.xaml 的交互逻辑
    /// </summary>
    public partial class InitializePsySegCacheView : Window
    {
        public InitializePsySegCacheView()
        {
            InitializeComponent();
        }
        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is held, so this handler has to stay
            // attached to a left-button-down event.
            this.DragMove();
        }
    }
}
