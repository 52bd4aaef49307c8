/*
 * Gives each pencil tool view its own new PencilToolViewModel and calls OnDisappearing on it when
 * the control unloads. The private ViewModel property reads it back from DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels;

namespace RenlaVik.AlviLin.Conversation.Views.AnotationToolsViews
{
    public partial class PencilToolView : UserControl
    {
        public PencilToolView()
        {
            InitializeComponent();
            DataContext = new PencilToolViewModel();
            Unloaded += PencilToolView_Unloaded;
        }

        private void PencilToolView_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.OnDisappearing();
        }

        private PencilToolViewModel ViewModel
        {
            get {
                return DataContext as PencilToolViewModel;
            }
        }
    }
}
