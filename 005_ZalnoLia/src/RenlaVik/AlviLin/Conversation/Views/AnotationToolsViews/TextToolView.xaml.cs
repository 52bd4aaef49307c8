/*
 * Gives each text tool view its own new TextToolViewModel and calls OnDisappearing on it when the
 * control unloads. The private ViewModel property reads it back from DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels;

namespace RenlaVik.AlviLin.Conversation.Views.AnotationToolsViews
{
    public partial class TextToolView : UserControl
    {
        public TextToolView()
        {
            InitializeComponent();
            DataContext = new TextToolViewModel();
            Unloaded += TextToolView_Unloaded;
        }

        private void TextToolView_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.OnDisappearing();
        }

        private TextToolViewModel ViewModel
        {
            get {
                return DataContext as TextToolViewModel;
            }
        }
    }
}
