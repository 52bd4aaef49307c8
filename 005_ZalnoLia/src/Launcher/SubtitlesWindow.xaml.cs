using System;
using System.Windows;
using Winforms = System.Windows.Forms;

namespace Launcher
{
    /// <summary>
    /// Shows the live subtitles of the microphone at the bottom of the persona's screen
    /// </summary>
    public partial class SubtitlesWindow : Window
    {
        private Winforms.Screen m_screen;

        public SubtitlesWindow()
        {
            InitializeComponent();
            App app = (App)Application.Current;
            m_screen = app.m_desktopUe != null ? App.GetScreen(app.m_desktopUe) : Winforms.Screen.PrimaryScreen;
            SizeChanged += (s, e) => PlaceOnScreen();
        }

        public void UpdateSubtitles(string subtitles)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateSubtitles(subtitles)));
                return;
            }

            SubtitlesUIElement.Text = subtitles;
            MainSubBorder.Width = double.NaN;
            MainSubBorder.Height = double.NaN;
            MainSubBorder.MaxHeight = App.MAX_SUBTITLES_BOX_HEIGHT_2_LINE;
            Visibility = string.IsNullOrEmpty(subtitles) ? Visibility.Collapsed : Visibility.Visible;
            PlaceOnScreen();
        }

        public void OnUeWorkingScreenChanged(Winforms.Screen oldScreen, Winforms.Screen newScreen)
        {
            m_screen = newScreen;
            PlaceOnScreen();
        }

        public void ReTop()
        {
            Topmost = false;
            Topmost = true;
        }

        private void PlaceOnScreen()
        {
            double scale = ((App)Application.Current).GetDPIScale(m_screen);
            System.Drawing.Rectangle area = m_screen.WorkingArea;
            Left = area.Left / scale + (area.Width / scale - ActualWidth) / 2;
            Top = area.Bottom / scale - ActualHeight - 20;
        }
    }
}
