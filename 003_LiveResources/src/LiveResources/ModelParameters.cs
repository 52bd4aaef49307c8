/*
 * Carries preview slider settings: minimum trim and cut durations, the controls that count as its
 * focus, an error-logging callback, an optional trim range, optional cut ranges and a flag for
 * adding an initial cut slider. Clone gives a copy that can be edited without touching the
 * source's range and control lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace LiveResources
{
    public class InitPreviewSliderInfo
    {
        public double minTrimDuration = 0.0;
        public double minCutDuration = 0.0;
        public List<Control> FocusedPreviewControls = new List<Control>();
        public Action<string> errorLogAction;

        public Tuple<double, double> trimRange = null;
        public List<Tuple<double, double>> cutRanges = null;
        public bool addInitCutSlider = true;

        /// <summary>
        /// Returns a copy whose trim range, cut range list and control list are new objects, so
        /// changes to them on the copy leave the source alone. The controls and errorLogAction
        /// themselves are shared, and null cut entries stay null in the copy.
        /// </summary>
        public InitPreviewSliderInfo Clone()
        {
            Tuple<double, double> clonedTrimRange = null;
            if (trimRange != null)
            {
                clonedTrimRange = new Tuple<double, double>(trimRange.Item1, trimRange.Item2);
            }
            List<Tuple<double, double>> clonedCutRanges = null;
            if (cutRanges != null)
            {
                clonedCutRanges  = new List<Tuple<double,double>>();
                foreach (Tuple<double, double> range in cutRanges)
                {
                    Tuple<double, double> clonedRange = null;
                    if (range != null)
                    {
                        clonedRange = new Tuple<double, double>(range.Item1, range.Item2);
                    }
                    clonedCutRanges.Add(clonedRange);
                }
            }

            return new InitPreviewSliderInfo()
            {
                minTrimDuration = minTrimDuration,
                minCutDuration = minCutDuration,
                FocusedPreviewControls = FocusedPreviewControls.ToList(),
                errorLogAction = errorLogAction,
                trimRange = clonedTrimRange,
                cutRanges = clonedCutRanges,
                addInitCutSlider = addInitCutSlider,
            };
        }
    }
}
