/*
 * Hosts the widget text toolbar and gives each instance its own new WidgetsTextToolViewModel as
 * data context when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Launcher.Studio.ViewModels.HomePage;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// WidgetsTextTool.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetsTextTool : UserControl
    {
        public WidgetsTextTool()
        {
            InitializeComponent();
            this.DataContext = new WidgetsTextToolViewModel();
        }
    }
}
