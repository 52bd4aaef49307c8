/*
 * Code-behind for a user control whose constructor only loads its XAML; it declares the same
 * canvas size caps and -1 "not yet sized" fields as the center panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Launcher.Studio.Views
{
    /// <summary>
    /// CenterSharePanelView.xaml 的交互逻辑
    /// </summary>
    public partial class CenterSharePanelView : UserControl
    {

        const double DEFAULT_MAX_WIDTH = 676;
        const double DEFAULT_MAX_HEIGHT = 380.25;
        double canvasOrgHeight = -1.0;
        double canvasOrgWidth = -1.0;

        public CenterSharePanelView()
        {
            InitializeComponent();

        }

    }
}
