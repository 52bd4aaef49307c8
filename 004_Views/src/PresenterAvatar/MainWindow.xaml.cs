/*
 * Code-behind for the main window. The constructor hands the window to its view model and makes it
 * the data context. A left-button press drags the window, and closing calls the view model's close
 * handler.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using PresenterAvatar.ViewModels;

namespace PresenterAvatar
{
    public partial class MainWindow : Window
    {
        public MainWindow(MainWindowViewModel vm)
        {
            this.InitializeComponent();
            // WindowOwner is set before DataContext, so the view model already holds its window
            // when bindings first read from it.
            vm.WindowOwner = this;
            this.DataContext = vm;
        }

        private void MainWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
             this.DragMove();
        }
        
        private void PresenterAvatar_Closing(object sender, CancelEventArgs e)
        {
            // OnCloseWindow gets null as its argument, and the close is never cancelled here.
            if (this.DataContext != null)
            {
                (this.DataContext as MainWindowViewModel).OnCloseWindow(null);
            }
        }
    }
}
