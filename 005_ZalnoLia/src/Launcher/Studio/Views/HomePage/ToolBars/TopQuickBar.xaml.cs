using Launcher.Studio.ViewModels.Annotation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// The tool bar shown over the presentation: notes, persona, preview and annotation windows, record, exit.
    /// The toggle events carry the new checked state as their OriginalSource.
    /// </summary>
    public partial class TopQuickBar : UserControl
    {
        public event RoutedEventHandler NotesButtonClicked;
        public event RoutedEventHandler PersonalButtonClicked;
        public event RoutedEventHandler PreviewButtonClicked;
        public event RoutedEventHandler AnnotationButtonClicked;
        public event RoutedEventHandler RecordButtonClicked;
        public event RoutedEventHandler StopRecordButtonClicked;
        public event RoutedEventHandler CloseButtonClicked;

        public TopQuickBar()
        {
            InitializeComponent();
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            RoutedEventHandler handler = null;
            if (button == btnNotes) handler = NotesButtonClicked;
            else if (button == btnPersona) handler = PersonalButtonClicked;
            else if (button == btnPreview) handler = PreviewButtonClicked;
            else if (button == btnAnnotation) handler = AnnotationButtonClicked;
            if (handler != null)
            {
                handler(this, new RoutedEventArgs(null, button.IsChecked == true));
            }
        }

        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            if (RecordButtonClicked != null)
            {
                RecordButtonClicked(this, e);
            }
            RefreshRecordState();
        }

        private void btnStopRecord_Click(object sender, RoutedEventArgs e)
        {
            if (StopRecordButtonClicked != null)
            {
                StopRecordButtonClicked(this, e);
            }
            RefreshRecordState();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this, e);
            }
        }

        private void RefreshRecordState()
        {
            AnnotationViewModel viewModel = DataContext as AnnotationViewModel;
            bool isRecording = viewModel != null && viewModel.IsRecording;
            stopRecordPanel.Visibility = isRecording ? Visibility.Visible : Visibility.Collapsed;
            btnRecord.Visibility = isRecording ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
