// Stand-in for Infralution.Localization.Wpf's CultureManager: sets the UI culture of the application and raises UICultureChanged.
using System;
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    public static class CultureManager
    {
        private static CultureInfo m_uiCulture;

        public static event EventHandler UICultureChanged;

        public static CultureInfo UICulture
        {
            get { return m_uiCulture ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                if (value == null || value.Equals(m_uiCulture))
                {
                    return;
                }
                m_uiCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
