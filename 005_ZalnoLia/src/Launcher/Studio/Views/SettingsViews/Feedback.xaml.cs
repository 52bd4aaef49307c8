/*
 * Code-behind for the feedback view. Each construction re-initializes the shared FeedbackViewModel
 * with a new entity model and the caller's window name, then listens for its close event. A true
 * close result closes the Settings window that hosts the view.
 */
using Launcher.Studio.ViewModels.SettingsViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Launcher.Studio.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for Feedback.xaml
    /// </summary>
    public partial class Feedback : UserControl
    {
        public FeedbackViewModel FeedbackViewModel;

        public Feedback(string windowName)
        {
            InitializeComponent();
            FeedbackViewModel = FeedbackViewModel.Instance;
            // The shared instance is reset with a new empty entity, so earlier input does not
            // carry over to the new view.
            FeedbackViewModel.InitViewModel(new Models.Project.FeedbackEntityModel(), windowName);
            // Each new view adds its own handler to the shared view model's CloseEvent.
            FeedbackViewModel.CloseEvent += FeedbackViewModel_CloseEvent;
            this.DataContext = FeedbackViewModel;            
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void FeedbackViewModel_CloseEvent(object sender, bool e)
        {
            // Only a true result acts, and only when the host window is a Settings window;
            // otherwise nothing is closed.
            if (e)
            {
                Settings setting = Window.GetWindow(this) as Settings;
                if (setting != null)
                {
                    setting.CloseSetting();
                }
            }
        }
    }
}
