/*
 * Binds the control to the shared ColorSelectorViewModel instance; unlike the tool views, it
 * registers no unload handler.
 */
using System.Windows.Controls;
using RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels;

namespace RenlaVik.AlviLin.Conversation.Views.AnotationToolsViews
{
    public partial class ColorSelectorView : Control
    {
        public ColorSelectorView()
        {
            InitializeComponent();
            DataContext = ColorSelectorViewModel.Instance;

        }
    }
}
