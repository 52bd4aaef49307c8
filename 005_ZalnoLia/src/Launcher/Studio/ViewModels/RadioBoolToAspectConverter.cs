/*
 * Lets radio buttons bind to one enum property, with each button naming its own member in the
 * converter parameter. Convert reports whether the bound value is that member. ConvertBack turns a
 * checked button back into its member.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Launcher.Studio.ViewModels
{
    public class RadioBoolToAspectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string checkAgainst = parameter as string;

            if (checkAgainst == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // value.GetType() serves as the enum type, so value must be a non-null enum value.
            if (!Enum.IsDefined(value.GetType(), value))
            {
                return DependencyProperty.UnsetValue;
            }

            object parameterValue = Enum.Parse(value.GetType(), checkAgainst);

            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string desiredValue = parameter as string;
            // An unchecked button returns UnsetValue, so it does not overwrite the value set by
            // the newly checked button.
            if (desiredValue == null || value.Equals(false))
            {
                return DependencyProperty.UnsetValue;
            }

            return Enum.Parse(targetType, desiredValue);
        }
    }
}
