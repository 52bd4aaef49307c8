/*
 * A toggle button paired with a volume slider: checking or unchecking the button sets audioBar's
 * IsOpen to match, and every slider change swaps the button's checked image between a muted and a
 * normal icon before being passed on to VolumeChanged subscribers. BarType only alters the
 * button's unchecked image. SetVolume lets code on any thread move the slider, which runs the same
 * handler as a user drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace StudioResources.VidePlayer {
    
    
    /// <summary>
    /// AudioBar
    /// </summary>
    public partial class AudioBar : UserControl {
        
        public delegate void VolumeChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<double> e);
        
        /// <summary>
        /// Defaults to 1, and the change callback runs only when the value actually changes, so the
        /// default never swaps the image.
        /// </summary>
        public static readonly DependencyProperty BarTypeProperty = DependencyProperty.Register("BarType", typeof(int), typeof(AudioBar), new PropertyMetadata(1, new PropertyChangedCallback(OnBarTypeChanged)));
        
        public event VolumeChangedEventHandler VolumeChanged;
        
        public int BarType {
            get {
                return (int)GetValue(BarTypeProperty);
            }
            set {
                SetValue(BarTypeProperty, value);
            }
        }
        
        public AudioBar() {
            InitializeComponent();
        }
        
        private void btnAudio_Checked(object sender, RoutedEventArgs e) {
            // IsChecked is nullable; an indeterminate null state counts as closed.
            audioBar.IsOpen = btnAudio.IsChecked.HasValue && btnAudio.IsChecked.Value;
        }
        
        private void btnAudio_Unchecked(object sender, RoutedEventArgs e) {
            audioBar.IsOpen = btnAudio.IsChecked.HasValue && btnAudio.IsChecked.Value;
        }
        
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Only exactly zero shows the muted icon; any other value, such as 0.01, restores the
            // normal one.
            if (e.NewValue == 0d) {
                btnAudio.CheckedImageSource = new BitmapImage(new Uri("pack://application:,,,/StudioResources;component/Images/AudioChecked_off.png"));
            } else {
                btnAudio.CheckedImageSource = new BitmapImage(new Uri("pack://application:,,,/StudioResources;component/Images/AudioChecked.png"));
            }
            // Subscribers receive the slider's own event args, so they see its old and new values
            // unchanged.
            if (VolumeChanged != null) {
                VolumeChanged(this, e);
            }
        }
        
        private static void OnBarTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            AudioBar bar = d as AudioBar;
            // Compared as text, so only the value 2 matches; any other value leaves the current
            // image as it is rather than restoring one.
            if (e.NewValue.ToString() == "2") {
                bar.btnAudio.ImageSource = new BitmapImage(new Uri("pack://application:,,,/StudioResources;component/Images/sound.png"));
            }
        }
        
        public void SetVolume(double value) {
            // Invoke is synchronous: the caller waits until the UI thread sets the value, and the
            // resulting ValueChanged raises VolumeChanged as a drag would.
            Dispatcher.Invoke(new Action(() => {
                slider.Value = value;
            }));
        }
    }
}
