using System.Windows;
using System.Windows.Media;

namespace LiveResources
{
    /// <summary>
    /// Darkens the screen behind a received content image; while it is shown, content mode is on.
    /// </summary>
    public class DarkBackground : Window
    {
        public bool ContentModeEnabled { get; private set; }

        public DarkBackground()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowState = WindowState.Maximized;
            Background = new SolidColorBrush(Color.FromArgb(0xB0, 0, 0, 0));
        }

        public void fadeWindow(string fade, int milliseconds)
        {
            ContentModeEnabled = fade == "fadeIn";
            ReceivedImageWindow.Fade(this, ContentModeEnabled, milliseconds);
        }
    }
}
