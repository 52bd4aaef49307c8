/*
 * Picks a cursor for the window that matches its DPI scale, taking it from the window's resources.
 * On load the device transform is read from the presentation source. ChangeCursor uses the
 * transform's horizontal scale M11 to choose a suffix for the resource key. Until load has run,
 * the initial matrix has M11 of 1, which selects the unsuffixed key.
 */
using RenlaVik.AlviLin.Conversation.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for AnnoCanvas.xaml
    /// </summary>
    public partial class AnnoCanvas : Window
    {
        #region Private Properties
        Matrix m_m = new Matrix(1, 1, 1, 1, 0, 0);
        #endregion

        #region Constructor
        public AnnoCanvas()
        {
            InitializeComponent();

        }
        #endregion

        #region Public Methods
        public void ChangeCursor(ContentControl aControl)
        {
            // A null control, or one with no name, clears the application-wide cursor override and
            // returns without changing this window's cursor.
            if (aControl == null || string.IsNullOrEmpty(aControl.Name))
            {
                Mouse.OverrideCursor = null;
                return;
            }

            String key = string.Format("Cursor_{0}", aControl.Name);
            // For example, at 175% scaling M11 is 1.75, which fails the 2.2 test and passes the
            // 1.7 test. A control named Pen then gets key Cursor_Pen_175, while at 100% the plain
            // Cursor_Pen key stays.
            if (m_m.M11 >= 2.2)
            {
                key = string.Format("Cursor_{0}_64", aControl.Name);
            }
            else if (m_m.M11 >= 1.7)
            {
                key = string.Format("Cursor_{0}_175", aControl.Name);
            }
            else if (m_m.M11 >= 1.5)
            {
                key = string.Format("Cursor_{0}_150", aControl.Name);
            }
            // A missing key leaves the current cursor as it is. The resource found must be a
            // FrameworkElement, or the cast throws.
            if (this.Resources.Contains(key))
            {
                this.Cursor = ((FrameworkElement)this.Resources[key]).Cursor;
            }
        }
        #endregion

        #region EventHandlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            // When there is no presentation source, m_m keeps its previous matrix.
            if (source != null)
            {
                m_m = source.CompositionTarget.TransformToDevice;
            }
        }
        #endregion
    }
}
