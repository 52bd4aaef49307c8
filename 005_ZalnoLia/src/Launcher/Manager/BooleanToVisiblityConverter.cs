using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Launcher.Manager
{
    /// <summary>
    /// Implements the <see cref="IValueConverter" /> interface to define the Bool to Visibility converter.
    /// </summary>
    /// 
    /// <example> Setup Bool to Visibility converter in XAML resource file. 
    /// <code><![CDATA[
    /// <Common:BooleanToVisiblityConverter x:Key='BoolToVisiblityConverter' />
    /// ]]></code></example>
    public class BooleanToVisiblityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact, case-sensitive parameter "reverse" inverts the mapping. Any other
            // parameter is ignored.
            bool isReverseValue = parameter != null && parameter.ToString() == "reverse";

            // Goes through the string form, so a bool or the text "True"/"False" in any case
            // works. A null value throws NullReferenceException, and any other text throws
            // FormatException.
            var boolValue = System.Convert.ToBoolean(value.ToString());

            if (boolValue)
            {
                return isReverseValue ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                // False maps to Collapsed rather than Hidden, so the element takes no layout
                // space.
                return isReverseValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Converts a value back; not supported by this converter.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// Never returns.
        /// </returns>
        /// <exception cref="NotSupportedException">Always thrown.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
