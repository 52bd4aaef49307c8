using Launcher.Studio.ViewModels;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// The persona window of the presentation tool bar.
    /// </summary>
    public partial class PersonaWindow : ToolBarWindow
    {
        public PersonaWindow(SceneListViewModel sceneListViewModel) : base(sceneListViewModel)
        {
            InitializeComponent();
        }
    }
}
