/*
 * Gives ListBox its own default style key, so WPF applies a theme style keyed by CustomListBox
 * instead of the standard ListBox style.
 */
using System.Windows;
using System.Windows.Controls;

namespace LiveResources
{
    public class CustomListBox : ListBox
    {
        #region メソッド

        /// <summary>
        /// スタティックコンストラクタ
        /// </summary>
        static CustomListBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomListBox),
                new FrameworkPropertyMetadata(typeof(CustomListBox)));
        }

        #endregion

    }
}
