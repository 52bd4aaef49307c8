/*
 * Converts between an EnumAlignment value and a bool for a per-option toggle. Convert returns true
 * when the value's text matches the parameter. ConvertBack turns a true back into the enum member
 * that the parameter names. Errors are logged and give false or Left.
 */
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels.HomePage;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Launcher.Studio.Views.HomePage.Converter
{
    public class WidgetsTextAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The match is by text, so value EnumAlignment.Center with parameter "Center"
                // gives true. A null, a mismatch or an exception gives false.
                if (value != null && parameter != null && value.ToString() == parameter.ToString())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Global.LogError("Convert error: " + ex);
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The cast throws for a null or non-bool value, which is caught and gives Left. A
                // false value, or a parameter that names no EnumAlignment member, also gives Left.
                if ((bool)value && parameter != null)
                {
                    EnumAlignment enumAlignment;
                    if (Enum.TryParse<EnumAlignment>(parameter.ToString(), out enumAlignment))
                    {
                        return enumAlignment;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("ConvertBack error: " + ex);
            }
            return EnumAlignment.Left;
        }
    }
}
