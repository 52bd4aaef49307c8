/*
 * Audio-only playback bar: the play and pause buttons swap visibility and enable playerSlider only
 * while playing. Unlike ProgressBar, it raises no events and has no methods for driving it from
 * code.
 */
using System.Windows;
using System.Windows.Controls;

namespace StudioResources.VidePlayer {
    
    
    /// <summary>
    /// ProgressBarAudio
    /// </summary>
    public partial class ProgressBarAudio : UserControl {
        
        public ProgressBarAudio() {
            InitializeComponent();
        }
        
        private void btnPlay_Click(object sender, RoutedEventArgs e) {
            btnPaused.Visibility = Visibility.Visible;
            btnPlay.Visibility = Visibility.Collapsed;
            playerSlider.IsEnabled = true;
        }
        
        private void btnPaused_Click(object sender, RoutedEventArgs e) {
            btnPaused.Visibility = Visibility.Collapsed;
            btnPlay.Visibility = Visibility.Visible;
            playerSlider.IsEnabled = false;
        }
    }
}
