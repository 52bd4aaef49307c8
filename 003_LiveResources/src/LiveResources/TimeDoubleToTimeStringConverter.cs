/*
 * Formats two second counts, the current position and the total duration, as a clock string;
 * ConvertBack always throws, so only one-way bindings work.
 */
using System;
using System.Windows.Data;

namespace LiveResources
{
    public class TimeDoubleToTimeStringConverter : IMultiValueConverter
    {

        #region IMultiValueConverter メンバ

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 2) {
                return string.Empty;
            }

            double currentTime = (double)values[0];
            double duration = (double)values[1];


            // Negative inputs are clamped to zero, so -3 shows as 00:00.
            TimeSpan timeSpan = TimeSpan.FromSeconds(Math.Max(currentTime, 0));

            TimeSpan durationTimeSpan = TimeSpan.FromSeconds(Math.Max(duration, 0));

            string currentTimeString = string.Empty;

            // Hours is the hour component, not total hours: a 4000 s duration gives 1, so 75.4 s
            // shows as 00:01:15, while with a 300 s duration it shows as 01:15.
            if (durationTimeSpan.Hours > 0) {
                currentTimeString = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            }
            else {
                currentTimeString = string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
            }

            return currentTimeString;
                

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
