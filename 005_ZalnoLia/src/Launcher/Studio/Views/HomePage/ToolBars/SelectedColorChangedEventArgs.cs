/*
 * Carries a newly chosen color string, and the type of color panel it came from, to handlers
 * through the delegate declared below.
 */
namespace Launcher.Studio.Views.HomePage.ToolBars
{
    public class SelectedColorChangedEventArgs
    {
        public SelectedColorChangedEventArgs(string color, EnumColorPanelType panelType)
        {
            this.NewColor = color;
            this.ColorPanelType = panelType;
        }

        /// <summary>
        /// Only the constructor sets these values, so handlers can read them but not change them.
        /// </summary>
        public string NewColor { get; private set; }
        public EnumColorPanelType ColorPanelType { get; private set; }
    }

    public delegate void SelectedColorChangedEventHandler(object sender, SelectedColorChangedEventArgs e);
}
