using System.Windows;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// The count down shown before a recording starts.
    /// </summary>
    public partial class RecordCountDownWindow : Window
    {
        public RecordCountDownWindow()
        {
            InitializeComponent();
        }
    }
}
