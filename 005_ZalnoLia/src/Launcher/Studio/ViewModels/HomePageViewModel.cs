using Launcher.Studio.Common;
using Launcher.Studio.Models;

namespace Launcher.Studio.ViewModels
{
    public class HomePageViewModel : ObservableObject, ITabContentViewModel
    {
        public ProjectEntityModel _projectModel;

        public SceneListViewModel _sceneVM;

        public HomePageViewModel(ProjectEntityModel projectModel, SceneListViewModel sceneVM)
        {
            _projectModel = projectModel;
            _sceneVM = sceneVM;
        }

        public void AddGlobalKey()
        {
            Global.IsHook = true;
        }

        public void UnregisterEvent()
        {
        }
    }
}
