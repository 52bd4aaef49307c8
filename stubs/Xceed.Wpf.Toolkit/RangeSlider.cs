// Stand-in for Xceed.Wpf.Toolkit.RangeSlider (Extended.Wpf.Toolkit, not served): a lower and a higher value on one range, shown by a template's two sliders.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    [TemplatePart(Name = "PART_LowerSlider", Type = typeof(Slider))]
    [TemplatePart(Name = "PART_HigherSlider", Type = typeof(Slider))]
    [TemplatePart(Name = "PART_LowerRange", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_HigherRange", Type = typeof(RepeatButton))]
    public class RangeSlider : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, OnLimitChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(100.0, OnLimitChanged));
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(25.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLowerValueChanged, CoerceLowerValue));
        public static readonly DependencyProperty HigherValueProperty = DependencyProperty.Register("HigherValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(75.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHigherValueChanged, CoerceHigherValue));

        public static readonly RoutedEvent LowerValueChangedEvent = EventManager.RegisterRoutedEvent("LowerValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RangeSlider));
        public static readonly RoutedEvent HigherValueChangedEvent = EventManager.RegisterRoutedEvent("HigherValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RangeSlider));

        private Slider _lowerSlider;
        private Slider _higherSlider;
        private RepeatButton _lowerRange;
        private RepeatButton _higherRange;
        private bool _updatingParts;

        static RangeSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RangeSlider), new FrameworkPropertyMetadata(typeof(RangeSlider)));
        }

        public RangeSlider()
        {
            SizeChanged += (s, e) => UpdateParts();
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double LowerValue
        {
            get { return (double)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        public double HigherValue
        {
            get { return (double)GetValue(HigherValueProperty); }
            set { SetValue(HigherValueProperty, value); }
        }

        public event RoutedEventHandler LowerValueChanged
        {
            add { AddHandler(LowerValueChangedEvent, value); }
            remove { RemoveHandler(LowerValueChangedEvent, value); }
        }

        public event RoutedEventHandler HigherValueChanged
        {
            add { AddHandler(HigherValueChangedEvent, value); }
            remove { RemoveHandler(HigherValueChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_lowerSlider != null)
            {
                _lowerSlider.ValueChanged -= LowerSlider_ValueChanged;
            }
            if (_higherSlider != null)
            {
                _higherSlider.ValueChanged -= HigherSlider_ValueChanged;
            }
            _lowerSlider = GetTemplateChild("PART_LowerSlider") as Slider;
            _higherSlider = GetTemplateChild("PART_HigherSlider") as Slider;
            _lowerRange = GetTemplateChild("PART_LowerRange") as RepeatButton;
            _higherRange = GetTemplateChild("PART_HigherRange") as RepeatButton;
            if (_lowerSlider != null)
            {
                _lowerSlider.ValueChanged += LowerSlider_ValueChanged;
            }
            if (_higherSlider != null)
            {
                _higherSlider.ValueChanged += HigherSlider_ValueChanged;
            }
            UpdateParts();
        }

        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_updatingParts)
            {
                LowerValue = e.NewValue;
            }
        }

        private void HigherSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_updatingParts)
            {
                HigherValue = e.NewValue;
            }
        }

        private static object CoerceLowerValue(DependencyObject d, object value)
        {
            RangeSlider slider = (RangeSlider)d;
            return System.Math.Max(slider.Minimum, System.Math.Min((double)value, System.Math.Min(slider.HigherValue, slider.Maximum)));
        }

        private static object CoerceHigherValue(DependencyObject d, object value)
        {
            RangeSlider slider = (RangeSlider)d;
            return System.Math.Min(slider.Maximum, System.Math.Max((double)value, System.Math.Max(slider.LowerValue, slider.Minimum)));
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(LowerValueProperty);
            d.CoerceValue(HigherValueProperty);
            ((RangeSlider)d).UpdateParts();
        }

        private static void OnLowerValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider slider = (RangeSlider)d;
            d.CoerceValue(HigherValueProperty);
            slider.UpdateParts();
            slider.RaiseEvent(new RoutedEventArgs(LowerValueChangedEvent, slider));
        }

        private static void OnHigherValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider slider = (RangeSlider)d;
            d.CoerceValue(LowerValueProperty);
            slider.UpdateParts();
            slider.RaiseEvent(new RoutedEventArgs(HigherValueChangedEvent, slider));
        }

        // The two sliders show LowerValue and HigherValue; the range buttons cover the track below and above them.
        private void UpdateParts()
        {
            _updatingParts = true;
            UpdateSlider(_lowerSlider, LowerValue);
            UpdateSlider(_higherSlider, HigherValue);
            _updatingParts = false;

            double length = Maximum - Minimum;
            if (length <= 0 || ActualWidth <= 0)
            {
                return;
            }
            if (_lowerRange != null)
            {
                _lowerRange.Width = ActualWidth * (LowerValue - Minimum) / length;
            }
            if (_higherRange != null)
            {
                _higherRange.Width = ActualWidth * (Maximum - HigherValue) / length;
            }
        }

        private void UpdateSlider(Slider slider, double value)
        {
            if (slider != null)
            {
                slider.Maximum = Maximum;
                slider.Minimum = Minimum;
                slider.Value = value;
            }
        }
    }
}
