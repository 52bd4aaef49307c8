using System;
#if DEBUG
#endif
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using StudioResources.UserControls;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for ProjectManageView.xaml
    /// </summary>
    public partial class ProjectManageView : UserControl
    {
        private ProjectManageViewModel _viewModel;

        public ProjectManageView()
        {
            InitializeComponent();
            _viewModel = ProjectManageViewModel.Instance;
            DataContext = _viewModel;
            Global.ShowOnboardingStep10Event += OnShowOnboardingStep10;
        }

        private void CustomMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                foreach (var child in mnFormat.Items)
                {
                    if (child is MenuItem)
                    {
                        (child as MenuItem).IsChecked = false;
                    }
                }
                item.IsChecked = true;
            }
        }
        void List_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void btnNextStep_Click(object sender, RoutedEventArgs e)
        {
            Global.currentOnOnBoardingSteps = null;
            popupOnBoardingstep10.IsOpen = false;
        }

        private void OnShowOnboardingStep10(object sender, EventArgs e)
        {
            Global.currentOnOnBoardingSteps = this.popupOnBoardingstep10;
            popupOnBoardingstep10.IsOpen = true;
        }

        private void BtnProjectMoreOperations_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BtnProjectMoreOperations_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
                _viewModel.ProjectItemMoreCommand.Execute(null);
        }
        private void LstProject_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ListBoxItem item = ItemsControl.ContainerFromElement(lstProject, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null)
            {
                e.Handled = true;
                return;
            }
            _viewModel.ProjectItemMoreCommand.Execute(item.DataContext);
        }

        private void ManageView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_viewModel != null)
            {
                if (e.Key == Key.Delete)
                {
                    _viewModel.DeleteFromProject();
                }
            }
        }
    }
}
