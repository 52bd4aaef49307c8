/*
 * Bindable state of one tab. Header, visibility and selection raise change notifications; the
 * project ID, project, tag name, content view model and home view are plain properties with no
 * notification.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels;
using Launcher.Studio.Views;

namespace Launcher.Studio.Models
{
    public class TabItemModel : ObservableObject
    {
        private string _header;
        /// <summary>
        /// A null header is replaced by an empty string and stored, so bindings never receive null.
        /// </summary>
        public string Header { get { if (_header == null) { _header = string.Empty; } return _header; } set { SetProperty(ref _header, value); } }
        private bool _visible = true;
        public bool Visible { get { return _visible; } set { SetProperty(ref _visible, value); } }
        private bool _selected = false;
        public bool Selected { get { return _selected; } set { SetProperty(ref _selected, value); } }

        public string ProjectID { get; set; }
        public ITabContentViewModel CurrentTabContentViewModel { get; set; }
        public HomePageView HomeView { get; set; }

        public string TagName { get; set; }

        public ProjectEntityModel Project { get; set; }

    }
}
