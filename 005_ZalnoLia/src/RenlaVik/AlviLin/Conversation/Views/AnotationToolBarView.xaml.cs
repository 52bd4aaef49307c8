/*
 * Code-behind for a toolbar window. It gets its own new AnotationToolBarViewModel, calls
 * OnDisappearing on it when unloaded, and lets the user drag the window with the left mouse
 * button.
 */
using System.Windows.Input;
using RenlaVik.AlviLin.Conversation.ViewModels;

namespace RenlaVik.AlviLin.Conversation.Views
{
    using System.Windows;

    public partial class AnotationToolBarView : Window
    {
        public AnotationToolBarView()
        {
            InitializeComponent();
            DataContext = new AnotationToolBarViewModel();
            Unloaded += AnotationToolBarView_Unloaded;
        }


        private void AnotationToolBarView_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.OnDisappearing();
        }

        private AnotationToolBarViewModel ViewModel
        {
            get {
                return DataContext as AnotationToolBarViewModel;
            }
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove is called while the left button is down, and the window then follows the
            // mouse until the button is released.
            DragMove();
        }

        private void Toolbar_OnKeyDown(object sender, KeyEventArgs e)
        {
            //check if user is pressed "z" or "y" key
            if ((e.Key == Key.Z || e.Key == Key.Y) &&
                (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
            }
        }
    }
}
