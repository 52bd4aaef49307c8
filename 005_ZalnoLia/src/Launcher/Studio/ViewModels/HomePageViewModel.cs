using Launcher.Manager;
using Launcher.Studio.Common;
using Launcher.Studio.Common.Events;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.Views;
using Launcher.Studio.ViewModels.Annotation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace Launcher.Studio.ViewModels
{
    /// <summary>
    /// The editor page of one project (a Studio tab).
    /// </summary>
    public class HomePageViewModel : ObservableObject, ITabContentViewModel
    {
        private const int WM_KEYDOWN = 0x0100;

        public ProjectEntityModel _projectModel;

        public SceneListViewModel _sceneVM;

        private ClipManager m_clipManager;

        public HomePageViewModel(ProjectEntityModel projectModel, SceneListViewModel sceneVM)
        {
            _projectModel = projectModel;
            _sceneVM = sceneVM;
            DeleteCommand = new DelegateCommand(OnDeleteCommand);

            DuplicateSceneEvent.SceneDuplicated += OnSceneDuplicated;
            SaveProjectChangedEvent.ProjectChanged += OnProjectChanged;
        }

        /// <summary>
        /// Sender is the new EnumAspectRatio.
        /// </summary>
        public event EventHandler ScreenProportionChanged;

        public event EventHandler<double> VolumeChanged;

        public ClipManager clipManager
        {
            get { return m_clipManager; }
            set
            {
                if (m_clipManager != null)
                {
                    m_clipManager.ViewListChanged -= ClipManager_ViewListChanged;
                }
                m_clipManager = value;
                if (m_clipManager != null)
                {
                    m_clipManager.ViewListChanged += ClipManager_ViewListChanged;
                }
            }
        }

        public AnnotationViewModel AnnotationVM { get; set; }

        public DelegateCommand DeleteCommand { get; private set; }

        public bool CanDelete
        {
            get
            {
                return clipManager != null && clipManager.InkPad.IsCursorAdornerInit
                    && clipManager.InkPad.CursorAdorner.Visibility == Visibility.Visible;
            }
        }

        public bool IsEnabledShowAvatars { get; set; }

        private bool IsCurrentProject
        {
            get { return _projectModel.ProjectID == Global.CurrentProjectID; }
        }

        private void OnSceneDuplicated(SceneEntityModel scene)
        {
            if (clipManager != null && _projectModel.SceneLst.Contains(scene))
            {
                clipManager.ReloadActiveClip();
            }
        }

        private void OnProjectChanged()
        {
            if (IsCurrentProject)
            {
                SaveProject();
            }
        }

        private void ClipManager_ViewListChanged(object sender, EventArgs e)
        {
            _sceneVM.RefreshViewList();
        }

        private void OnDeleteCommand()
        {
            if (clipManager != null)
            {
                clipManager.InkPad.Trash();
            }
        }

        /// <summary>
        /// Keeps the canvas in its scene and writes the project (scenes, strokes, layers) to its folder.
        /// </summary>
        public void SaveProject()
        {
            if (clipManager != null)
            {
                if (clipManager.IsSwitching)
                {
                    return;
                }
                clipManager.KeepActiveClip();
            }
            _projectModel.Serialize();
        }

        public void SaveToXml()
        {
            if (Global.CanUseProjectLocation())
            {
                _projectModel.SaveProjectToXml(_projectModel.GetProjectPath());
            }
        }

        /// <summary>
        /// Stops the shares and videos of the scene; when disposing, its views are let go too.
        /// </summary>
        public void ClearViewsInScene(SceneEntityModel scene, bool dispose)
        {
            Clip clip = _projectModel.ClipLst.FirstOrDefault(c => c.ID == scene.ID);
            if (clip == null)
            {
                return;
            }
            foreach (ShareView share in clip.Viewlist.OfType<ShareView>())
            {
                share.StopScreeShare();
            }
            foreach (VideoView video in clip.Viewlist.OfType<VideoView>())
            {
                video.ReleaseMediaResources();
            }
            if (dispose)
            {
                clip.Viewlist.Clear();
                clip.ShareList.Clear();
                clip.VideoList.Clear();
            }
        }

        public void InkPad_StickyAddingOrRemoving()
        {
            SaveProject();
        }

        public void InkPad_LowerThirdAddingOrRemoving()
        {
            SaveProject();
        }

        public void InkPad_ShareViewAddingOrRemoving()
        {
            RefreshHasShareOrVideo();
            SaveProject();
        }

        public void InkPad_VideoAddingOrRemoving()
        {
            RefreshHasShareOrVideo();
            SaveProject();
        }

        private void RefreshHasShareOrVideo()
        {
            RecordingDatasManager.HasShareOrVideo = clipManager.InkPad.VideoList.Count > 0 || clipManager.InkPad.ShareList.Count > 0;
        }

        // no view here shows the delete or undo/redo state
        public void RefreshDeleteState()
        {
        }

        public void RefreshUndoRedoState()
        {
        }

        public void OnSwitchTo16X9(object obj)
        {
            SwitchScreenProportion(EnumAspectRatio.Ratio16_9);
        }

        public void OnSwitchTo4X3(object obj)
        {
            SwitchScreenProportion(EnumAspectRatio.Ratio4_3);
        }

        private void SwitchScreenProportion(EnumAspectRatio ratio)
        {
            if (AnnotationVM != null)
            {
                AnnotationVM.ScreenProportion = ratio;
            }
            if (ScreenProportionChanged != null)
            {
                ScreenProportionChanged(ratio, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Undo, redo (Ctrl and the keys set in the shortcuts) and Delete work on the canvas while this project is shown;
        /// Delete takes the selected scene away when the scene was the last thing clicked.
        /// </summary>
        public void AddGlobalKey()
        {
            ComponentDispatcher.ThreadPreprocessMessage -= OnThreadPreprocessMessage;
            ComponentDispatcher.ThreadPreprocessMessage += OnThreadPreprocessMessage;
            Global.IsHook = true;
        }

        public void RemoveGlobalKey()
        {
            ComponentDispatcher.ThreadPreprocessMessage -= OnThreadPreprocessMessage;
            Global.IsHook = false;
        }

        private void OnThreadPreprocessMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message != WM_KEYDOWN || !Global.IsHook || !IsCurrentProject || clipManager == null)
            {
                return;
            }
            if (Keyboard.FocusedElement is TextBoxBase)
            {
                return;
            }
            Key key = KeyInterop.KeyFromVirtualKey(msg.wParam.ToInt32());
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (key == GetShortcutKey("Undo", Key.Z))
                {
                    clipManager.Undo();
                    handled = true;
                }
                else if (key == GetShortcutKey("Redo", Key.Y))
                {
                    clipManager.Redo();
                    handled = true;
                }
            }
            else if (key == Key.Delete && CanDelete)
            {
                clipManager.InkPad.Trash(true);
                handled = true;
            }
            else if (key == Key.Delete && _sceneVM.SelectedScene != null && _sceneVM.SelectedScene.CanDeleteByKey)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.DeleteSceneByKeyboard));
                handled = true;
            }
        }

        private static Key GetShortcutKey(string name, Key defaultKey)
        {
            var shortcuts = Properties.Settings.Default.Shortcuts;
            if (shortcuts != null && shortcuts.Shortcuts != null)
            {
                ShortcutEntityModel shortcut = shortcuts.Shortcuts.FirstOrDefault(s => s.Name == name);
                if (shortcut != null)
                {
                    return shortcut.KeyCode;
                }
            }
            return defaultKey;
        }

        public void UnregisterEvent()
        {
            RemoveGlobalKey();
            DuplicateSceneEvent.SceneDuplicated -= OnSceneDuplicated;
            SaveProjectChangedEvent.ProjectChanged -= OnProjectChanged;
            // the clip manager stays: the view's Unloaded, which follows, still lets go of its canvas' events
            m_clipManager.ViewListChanged -= ClipManager_ViewListChanged;
        }
    }
}
