/*
 * Playback bar code-behind that toggles between the play and pause buttons, enables playerSlider
 * only while playing, and raises PlayClicked or PauseClicked on user clicks. Play, Pause and Stop
 * drive the same visuals from any thread through Dispatcher.Invoke without raising those events.
 * The trim buttons swap gridMainMode for gridTrim, and the dual slider's first trim selection
 * enables btnDoneTrim. TimeSpan and TotalTime read as "00:00" until they are given text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace StudioResources.VidePlayer {
    
    
    /// <summary>
    /// ProgressBar
    /// </summary>
    public partial class ProgressBar : UserControl {
        
        private string _timeSpan;
        
        private string _totalTime;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        public event EventHandler PlayClicked;
        
        public event EventHandler PauseClicked;
        
        public ProgressBar() {
            InitializeComponent();
            // DualSlider raises this at most once, so after that the button stays enabled, even
            // across trim-mode exits.
            dualSlider.TrimAreaSelected += new TrimAreaSelectedEventHandler(() => {
                btnDoneTrim.IsEnabled = true;
            });
        }
        
        /// <summary>
        /// The TimeSpan and TotalTime setters do not call this; callers must pass the property name
        /// themselves.
        /// </summary>
        public void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        public string TimeSpan {
            get {
                // A null or empty value becomes "00:00" and is stored back into the field, so
                // later reads return it directly.
                if (string.IsNullOrEmpty(_timeSpan)) {
                    _timeSpan = "00:00";
                }
                return _timeSpan;
            }
            set {
                _timeSpan = value;
            }
        }
        
        public string TotalTime {
            get {
                if (string.IsNullOrEmpty(_totalTime)) {
                    _totalTime = "00:00";
                }
                return _totalTime;
            }
            set {
                _totalTime = value;
            }
        }
        
        private void btnPlay_Click(object sender, RoutedEventArgs e) {
            btnPaused.Visibility = Visibility.Visible;
            btnPlay.Visibility = Visibility.Collapsed;
            // Seeking is allowed only while playing; pausing and stopping disable the slider
            // again.
            playerSlider.IsEnabled = true;
            if (PlayClicked != null) {
                PlayClicked(this, EventArgs.Empty);
            }
        }
        
        private void btnPaused_Click(object sender, RoutedEventArgs e) {
            btnPaused.Visibility = Visibility.Collapsed;
            btnPlay.Visibility = Visibility.Visible;
            playerSlider.IsEnabled = false;
            if (PauseClicked != null) {
                PauseClicked(this, EventArgs.Empty);
            }
        }
        
        private void btnTrim_Click(object sender, RoutedEventArgs e) {
            gridMainMode.Visibility = Visibility.Collapsed;
            gridTrim.Visibility = Visibility.Visible;
        }
        
        private void btnExitTrim_Click(object sender, RoutedEventArgs e) {
            // The dual slider's positions and btnDoneTrim's state are left as they were.
            gridMainMode.Visibility = Visibility.Visible;
            gridTrim.Visibility = Visibility.Collapsed;
        }
        
        private void btnDoneTrim_Click(object sender, RoutedEventArgs e) {
        }
        
        public void Stop() {
            // Blocks the caller until the UI thread has applied the change. This differs from
            // Pause only by rewinding the slider to 0.
            Dispatcher.Invoke(new Action(() => {
                btnPlay.Visibility = Visibility.Visible;
                btnPaused.Visibility = Visibility.Collapsed;
                playerSlider.IsEnabled = false;
                playerSlider.Value = 0d;
            }));
        }
        
        public void Pause() {
            Dispatcher.Invoke(new Action(() => {
                btnPlay.Visibility = Visibility.Visible;
                btnPaused.Visibility = Visibility.Collapsed;
                playerSlider.IsEnabled = false;
            }));
        }
        
        public void Play() {
            Dispatcher.Invoke(new Action(() => {
                btnPlay.Visibility = Visibility.Collapsed;
                btnPaused.Visibility = Visibility.Visible;
                playerSlider.IsEnabled = true;
            }));
        }
    }
}
