/*
 * Selects a trim range with two overlaid sliders on a 0–100 scale, slider1 for the start and
 * slider2 for the end. Each value handler clamps its thumb so the start never passes the end, then
 * recomputes StartRect and EndRect, which split the control's width at the start position.
 * slider2's value is stored shifted by EndSliderOffset, the thumb width in slider units, which is
 * recomputed on every resize. Moving either slider off its resting edge raises TrimAreaSelected
 * once.
 */
using System.Windows;
using System.Windows.Controls;

namespace StudioResources.VidePlayer {
    
    
    /// <summary>
    /// DualSlider
    /// </summary>
    public partial class DualSlider : UserControl {
        
        public static readonly DependencyProperty StartRectProperty = DependencyProperty.Register("StartRect", typeof(Rect), typeof(DualSlider));
        
        private static readonly DependencyProperty EndRectProperty = DependencyProperty.Register("EndRect", typeof(Rect), typeof(DualSlider));
        
        /// <summary>
        /// Stays 0 until the first resize to a non-zero width; slider2.Value is kept equal to
        /// endValue plus this offset.
        /// </summary>
        private double EndSliderOffset = 0d;
        
        private double startValue;
        
        private double endValue;
        
        private double thumbWidth = 10d;
        
        private readonly double Maximum = 100d;
        
        private readonly double Minimum = 0d;
        
        /// <summary>
        /// Set on the first raise and never cleared in this class, so TrimAreaSelected fires at
        /// most once per instance.
        /// </summary>
        private bool triggerTrimAreaSelectedEvent = false;
        
        public event TrimAreaSelectedEventHandler TrimAreaSelected;
        
        public DualSlider() {
            InitializeComponent();
            DataContext = this;
            SizeChanged += new SizeChangedEventHandler(DualSlider_SizeChanged);
        }
        
        public double StartPercentRatio {
            get {
                // With an offset of 2, a startValue of 49 gives 100 * 49 / 98 = 50.
                return 100d * startValue / (Maximum - EndSliderOffset);
            }
        }
        
        public double EndPercentRatio {
            get {
                return 100d * endValue / (Maximum - EndSliderOffset);
            }
        }
        
        private Rect StartRect {
            get {
                return (Rect)GetValue(StartRectProperty);
            }
            set {
                SetValue(StartRectProperty, value);
            }
        }
        
        private Rect EndRect {
            get {
                return (Rect)GetValue(EndRectProperty);
            }
            set {
                SetValue(EndRectProperty, value);
            }
        }
        
        private void DualSlider_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (ActualWidth != 0d) {
                // With a width of 200 and a 10-unit thumb: 100 * 10 / 200 = 5 slider units.
                EndSliderOffset = (Maximum - Minimum) * thumbWidth / ActualWidth;
                // Setting slider2 reruns slider2_ValueChanged, which subtracts the new offset, so
                // endValue is preserved across resizes.
                slider2.Value = endValue + EndSliderOffset;
                ClipSlider(true);
            }
        }
        
        private void ClipSlider(bool fromLeftSlider = true) {
            double offset = thumbWidth;
            // While endValue is 0 the full thumb width is added. Otherwise the added width shrinks
            // as the start moves right; a start of 50 adds half a thumb, 5.
            if (endValue != 0d) {
                offset = (1d - startValue / (Maximum - Minimum)) * thumbWidth;
            }
            // Width 200, start 50, offset 5: 200 * 50 / 100 + 5 = 105 pixels.
            double split = ActualWidth * (startValue - Minimum) / (Maximum - Minimum) + offset;
            StartRect = new Rect(0d, 0d, split, ActualHeight);
            EndRect = new Rect(split, 0d, ActualWidth, ActualHeight);
        }
        
        private void TriggerTrimAreaSelectedEvent(double newValue, double checkValue) {
            // Raised only when the value leaves the slider's resting edge, Minimum for the start
            // and Maximum for the end.
            if (TrimAreaSelected != null && newValue != checkValue && !triggerTrimAreaSelectedEvent) {
                triggerTrimAreaSelectedEvent = true;
                TrimAreaSelected();
            }
        }
        
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            TriggerTrimAreaSelectedEvent(e.NewValue, Minimum);
            // Writing slider1.Value re-enters this handler with the clamped value, which takes the
            // else branch and redraws the rectangles.
            if (e.NewValue > endValue) {
                startValue = endValue;
                slider1.Value = startValue;
            } else {
                startValue = e.NewValue;
                ClipSlider(true);
            }
        }
        
        private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            TriggerTrimAreaSelectedEvent(e.NewValue, Maximum);
            // Compared in unshifted units, so the end can meet the start but not cross it.
            if (e.NewValue - EndSliderOffset < startValue) {
                endValue = startValue;
                slider2.Value = endValue + EndSliderOffset;
            } else {
                endValue = e.NewValue - EndSliderOffset;
                ClipSlider(false);
            }
        }
    }
}
