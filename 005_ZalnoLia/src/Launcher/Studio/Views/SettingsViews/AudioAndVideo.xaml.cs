/*
 * Code-behind for the audio and video settings view, bound to the shared AudioVideoViewModel
 * instance. On each load it enables or disables the audio checkbox depending on whether the
 * application is recording, then runs the view model's open command. Two checkbox handlers hide or
 * show related panels. The file also defines a converter that inverts a boolean.
 */
using Launcher.Studio.ViewModels.SettingsViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Launcher.Studio.Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for AudioAndVideo.xaml
    /// </summary>
    public partial class AudioAndVideo : UserControl
    {
        public AudioAndVideo()
        {
            // The data context is assigned before InitializeComponent, so bindings already have
            // their source when the markup is loaded.
            this.DataContext = AudioVideoViewModel.Instance;
            InitializeComponent();
            this.Loaded += AudioAndVideo_Loaded;
        }

        private void AudioAndVideo_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                App app = Application.Current as App;
                // A missing App or recording manager counts as not recording, so the audio
                // checkbox stays enabled.
                if ((app != null) && (app.recordingManager != null) && (app.recordingManager.IsStudioRecording))
                {
                    cbxAudio.IsEnabled = false;
                }
                else
                {
                    cbxAudio.IsEnabled = true;
                }
                // The view itself is passed as the command parameter.
                AudioVideoViewModel.Instance.OpenAudioVideosSettingCommand.Execute(this);
            }
            catch (Exception)
            {

            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback as handled stops the host window from shifting when touch
            // scrolling reaches the end of the content.
            e.Handled = true;
        }

        private void cbxPersona_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked (indeterminate) counts as unchecked, so the persona panel is shown.
            if (cbxPersona.IsChecked.HasValue && cbxPersona.IsChecked.Value)
                stpPersona.Visibility = Visibility.Collapsed;
            else
                stpPersona.Visibility = Visibility.Visible;
        }

        private void cbxRecord_Click(object sender, RoutedEventArgs e)
        {
            if (cbxRecord.IsChecked.HasValue && cbxRecord.IsChecked.Value)
                stpRecord.Visibility = Visibility.Collapsed;
            else
                stpRecord.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Inverts a boolean, for example checked auto FPS gives false and disables the slider; the
    /// value is parsed from its string form.
    /// </summary>
    public class AutoFPSToSliderEnable : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool IsChecked = bool.Parse(value.ToString());
            return !IsChecked;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always yields null.
            return null;
        }        
    }
}
