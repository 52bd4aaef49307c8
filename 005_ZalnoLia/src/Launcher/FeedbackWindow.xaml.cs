using System;
using System.Windows;

namespace Launcher
{
    /// <summary>
    /// The settings' feedback form in its own window; CloseEvent tells the owner when it is closed
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        private readonly Launcher.Studio.Views.SettingsViews.Feedback m_feedback;

        public event EventHandler<bool> CloseEvent;

        public FeedbackWindow()
        {
            InitializeComponent();
            m_feedback = new Launcher.Studio.Views.SettingsViews.Feedback(Title);
            m_feedback.FeedbackViewModel.CloseEvent += FeedbackViewModel_CloseEvent;
            FeedbackHost.Content = m_feedback;
        }

        private void FeedbackViewModel_CloseEvent(object sender, bool sent)
        {
            if (sent)
            {
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            m_feedback.FeedbackViewModel.CloseEvent -= FeedbackViewModel_CloseEvent;
            base.OnClosed(e);
            if (CloseEvent != null)
            {
                CloseEvent(this, true);
            }
        }
    }
}
