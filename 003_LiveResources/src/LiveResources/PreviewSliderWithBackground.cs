/*
 * A slider whose template may hold a grid of extra, non-interactive range bars, and whose
 * IsActived flag follows playback status and focus. Changing IsSliderFocused recomputes IsActived
 * from Status and from whether keyboard focus lies inside any control in FocusedControls, so both
 * should be set before IsSliderFocused changes. The range grid is looked up when the template is
 * applied. Until then, or if the template has no part of that name, the range methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LiveResources
{
    public class PreviewSliderWithBackground : Slider
    {
        /// <summary>
        /// Name of the template part looked up in OnApplyTemplate; it must be a Grid, or the lookup
        /// yields null.
        /// </summary>
        private const string PART_SubSelectionRanges = "PART_SubSelectionRanges";

        /// <summary>
        /// only if the slider is actived can it react to keyboard event.
        /// </summary>
        public bool IsActived
        {
            get { return (bool)GetValue(IsActivedProperty); }
            set { SetValue(IsActivedProperty, value); }
        }

        public bool IsSliderFocused
        {
            get { return (bool)GetValue(IsSliderFocusedProperty); }
            set { SetValue(IsSliderFocusedProperty, value); }
        }

        /// <summary>
        /// Do not use this property directly, that can only update UI but not update data!!
        /// </summary>
        public bool IsThumbDisplayAsFocused
        {
            get { return (bool)GetValue(IsThumbDisplayAsFocusedProperty); }
            set { SetValue(IsThumbDisplayAsFocusedProperty, value); }
        }

        public double ThumbCircleRadius
        {
            get { return (double)GetValue(ThumbCircleRadiusProperty); }
            set { SetValue(ThumbCircleRadiusProperty, value); }
        }

        /// <summary>
        /// Read only when IsSliderFocused changes, so changing Status alone does not update
        /// IsActived.
        /// </summary>
        public MediaStatus Status = MediaStatus.Pause;
        /// <summary>
        /// Controls whose keyboard focus keeps the slider active; null entries are skipped.
        /// </summary>
        public readonly List<Control> FocusedControls = new List<Control>();

        private Grid _subSelectionRangesGrid = null;

        public static readonly DependencyProperty IsActivedProperty = DependencyProperty.Register("IsActived",
            typeof(bool), typeof(PreviewSliderWithBackground), new UIPropertyMetadata(false));
        /// <summary>
        /// The only property here with a change callback; it drives OnIsSliderFocused.
        /// </summary>
        public static readonly DependencyProperty IsSliderFocusedProperty = DependencyProperty.Register("IsSliderFocused",
            typeof(bool), typeof(PreviewSliderWithBackground), new PropertyMetadata(false, OnIsSliderFocusedProperty));
        public static readonly DependencyProperty IsThumbDisplayAsFocusedProperty = DependencyProperty.Register("IsThumbDisplayAsFocused",
            typeof(bool), typeof(PreviewSliderWithBackground), new UIPropertyMetadata(false));
        public static readonly DependencyProperty ThumbCircleRadiusProperty = DependencyProperty.Register("ThumbCircleRadius",
            typeof(double), typeof(PreviewSliderWithBackground), new UIPropertyMetadata(15.0));

        static PreviewSliderWithBackground()
        {
            // Points the default style key at this type, so a style keyed on
            // PreviewSliderWithBackground supplies its template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviewSliderWithBackground), new FrameworkPropertyMetadata(typeof(PreviewSliderWithBackground)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as cast leaves the field null when the part is missing or is of another type.
            _subSelectionRangesGrid = Template.FindName(PART_SubSelectionRanges, this) as Grid;
        }

        private static void OnIsSliderFocusedProperty(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PreviewSliderWithBackground me = obj as PreviewSliderWithBackground;
            if (me != null)
            {
                me.OnIsSliderFocused();
            }
        }

        private void OnIsSliderFocused()
        {
            bool isKeyboardFocusWithin = false;
            foreach (Control control in FocusedControls)
            {
                if (control != null && control.IsKeyboardFocusWithin)
                {
                    isKeyboardFocusWithin = true;
                    break;
                }
            }

            // Worked cases: playing, or focus inside a listed control, gives true; paused and not
            // focused gives false; paused and focused, or any other status, copies
            // IsSliderFocused.
            if (Status == MediaStatus.Play || isKeyboardFocusWithin)
            {
                IsActived = true;
            }
            else if (Status == MediaStatus.Pause && !IsSliderFocused)
            {
                IsActived = false;
            }
            else
            {
                IsActived = IsSliderFocused;
            }
        }

        /// <summary>
        /// Rebuilds the range bars, removing existing children first, so a null or empty list just
        /// clears them. Each range becomes a PreviewRangeSlider with hidden thumbs and the slider's
        /// own Minimum and Maximum, so the bars line up with the main track. Entries must not be
        /// null.
        /// </summary>
        public void InitSubSelectionRanges(List<Tuple<double, double>> ranges)
        {
            if (_subSelectionRangesGrid != null)
            {
                _subSelectionRangesGrid.Children.Clear();

                if (ranges != null && ranges.Count > 0)
                {
                    foreach (Tuple<double, double> rangeData in ranges)
                    {
                        double marginLeft = 3.0;
                        double marginTop = 3.0; 
                        double marginRight = 3.0; 
                        double marginBottom = 3.0;
                        // Exact comparisons: a range starting at Minimum loses its left inset, and
                        // one ending at Maximum loses its top, right and bottom insets. With
                        // Minimum 0 and Maximum 10, range (0, 4) gets (0,3,3,3), (4, 10) gets
                        // (3,0,0,0) and (0, 10) gets (0,0,0,0).
                        if (rangeData.Item1 == Minimum)
                        {
                            marginLeft = 0.0;
                        }
                        if (rangeData.Item2 == Maximum)
                        {
                            marginTop = 0.0;
                            marginRight = 0.0;
                            marginBottom = 0.0;
                        }
                        Thickness mergin = new Thickness(marginLeft, marginTop, marginRight, marginBottom);

                        PreviewRangeSlider rangeSlider = new PreviewRangeSlider()
                        {
                            ThumbVisibility = false,
                            SelectionRangeVisibility = true,
                            ThumbType = THUMB_TYPE.TRIANGLE_DOWN,

                            Minimum = Minimum,
                            Maximum = Maximum,
                            LowerValue = rangeData.Item1,
                            HigherValue = rangeData.Item2,
                            SelectionRangeThickness = mergin
                        };

                        _subSelectionRangesGrid.Children.Add(rangeSlider);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the template has not supplied the range grid.
        /// </summary>
        public void ClearSubSelectionRanges()
        {
            if (_subSelectionRangesGrid != null)
            {
                _subSelectionRangesGrid.Children.Clear();
            }
        }
    }
}
