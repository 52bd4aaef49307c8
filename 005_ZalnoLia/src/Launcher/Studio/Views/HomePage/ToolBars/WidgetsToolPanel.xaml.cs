/*
 * Handles the home-page widgets toolbar. The sticky-note button publishes a global command to
 * enter sticky mode. The lower-third button opens a modal style picker. If the picker reports an
 * addition, the button stores the picked logo and publishes the lower-third entry whose type
 * matches. Selection and unselection calls restyle the button named by the event parameter and
 * show or hide the text tool.
 */
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels.HomePage;
using Launcher.Studio.Views.HomePage.ToolBars;
using StudioResources;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// Interaction logic for WidgetsToolPanel.xaml
    /// </summary>
    public partial class WidgetsToolPanel : UserControl
    {
        public WidgetsToolPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Compares the parameter's string form against the names of the two modes. A null
        /// parameter, or any other value, leaves both buttons untouched. If the style key is not
        /// found, TryFindResource returns null and the button reverts to its default style.
        /// </summary>
        private void ChangeWidgetsButtonStyles(GlobalEventArgs arg, string buttonStyle)
        {
            if (arg.Parameters != null)
            {
                if(arg.Parameters.ToString() == EnumWidgetsMode.Sticky.ToString())
                {
                    this.btnStickyNote.Style = TryFindResource(buttonStyle) as Style;
                }
                else if (arg.Parameters.ToString() == EnumWidgetsMode.LowerThird.ToString())
                {
                    this.btnLowerThird.Style = TryFindResource(buttonStyle) as Style;
                }
            }
        }

        private void btnStickyNote_Click(object sender, RoutedEventArgs e)
        {
            Global.Publish(new GlobalEventArgs(EnumCommandType.EnterStickyMode));
        }

        /// <summary>
        /// The chosen style is drawn on the canvas next (InkPadCanvas adds it where it is dragged).
        /// </summary>
        private void btnLowerThird_Click(object sender, RoutedEventArgs e)
        {
            LowerThirdStyleSelection selection = new LowerThirdStyleSelection();
            selection.Owner = Window.GetWindow(this);
            selection.ShowDialog();
            // ShowDialog blocks until the picker closes, so isAddNew and the chosen values are
            // final here. Cancelling publishes nothing.
            if (selection.isAddNew)
            {
                Launcher.Studio.ViewModels.Annotation.ClipManager.NewLowerThirdLogo = selection.logoStr64;
                // First throws if no entry in LowerThirdList has the picked type. That exception
                // is not caught in this handler.
                Global.Publish(new GlobalEventArgs(EnumCommandType.EnterLowerThirdMode, widgetsPanelView.LowerThirdList.First(m => m.Type == selection.ltType)));
            }
        }

        public void WidgetsViewUnselected(GlobalEventArgs arg)
        {
            try
            {
                // Failures are logged rather than rethrown, so one bad event does not break the
                // caller.
                this.ChangeWidgetsButtonStyles(arg, "BlackBrushButtonStyle");
                wigetsTextTool.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Global.LogError("WidgetsViewUnselected error: " + ex);
            }
        }

        public void WidgetsViewSelected(GlobalEventArgs arg)
        {
            try
            {
                this.ChangeWidgetsButtonStyles(arg, "BlueBrushButtonStyle");
                wigetsTextTool.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Global.LogError("WidgetsViewSelected error: " + ex);
            }
        }
    }
}
