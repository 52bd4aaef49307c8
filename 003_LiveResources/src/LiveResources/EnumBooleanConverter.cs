/*
 * Converts an enum binding source to a bool telling whether it equals the member named in the
 * converter parameter. In the back direction, a true target becomes that member.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LiveResources
{
    /// <summary>
    /// 列挙型とboolを相互に変換するコンバータ
    /// </summary>
    public class EnumBooleanConverter : IValueConverter
    {
        /// <summary>
        /// 値のコンバート
        /// </summary>
        /// <param name="value">列挙型の値</param>
        /// <param name="targetType">コンバート先の型</param>
        /// <param name="parameter">比較する列挙型のメンバ名</param>
        /// <param name="culture">文字列表現に使われているカルチャ</param>
        /// <returns>値がパラメータと一致するか否か</returns>
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            string parameterString = parameter as string;

            if (parameterString == null) {
                return DependencyProperty.UnsetValue;
            }

            // Undefined values, such as a flags combination or a cast number, yield UnsetValue
            // rather than false.
            if (Enum.IsDefined(value.GetType(), value) == false) {
                return DependencyProperty.UnsetValue;
            }

            object parameterValue = Enum.Parse(value.GetType(), parameterString);

            // Example: value Color.Red with parameter "Red" parses to Red and returns true; with
            // parameter "Blue" it returns false.
            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            string parameterString = parameter as string;
            bool useValue = (bool)value;

            if (parameterString == null) {
                try
                {
                    // Enum.Parse accepts numeric strings, so this yields enum value 0 when no
                    // member name was given.
                    return Enum.Parse(targetType, "0");
                }
                catch (Exception) {
                    return DependencyProperty.UnsetValue;
                }
            }
           
            // A target turning false writes nothing back, which leaves the source on the member
            // another target set.
            if (useValue == false) {
               return DependencyProperty.UnsetValue;
            }

            return Enum.Parse(targetType, parameterString);
        }
    }
}
