using Launcher.Studio.ViewModels;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// The preview window of the presentation tool bar.
    /// </summary>
    public partial class PreviewWindow : ToolBarWindow
    {
        public PreviewWindow(SceneListViewModel sceneListViewModel) : base(sceneListViewModel)
        {
            InitializeComponent();
        }
    }
}
