using System.Reflection;
using System.Windows;

namespace Launcher.Studio.Common
{
    /// <summary>
    /// Makes menus and popups open left-aligned even where Windows is set to right-handed (tablet) menus.
    /// </summary>
    public static class MenuDropAlignmentHelper
    {
        private static readonly FieldInfo m_menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

        public static void DisableSystemMenuAlignment()
        {
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
        }

        private static void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            EnsureStandardPopupAlignment();
        }

        private static void EnsureStandardPopupAlignment()
        {
            if (SystemParameters.MenuDropAlignment && m_menuDropAlignmentField != null)
            {
                m_menuDropAlignmentField.SetValue(null, false);
            }
        }
    }
}
