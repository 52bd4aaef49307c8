/*
 * Backs one project's scene list for binding. It exposes the scenes, the selected scene and that
 * scene's layers, and carries out add, duplicate, delete and rename through commands. Every change
 * of scene goes through the SelectedScene setter, which notifies listeners, records the selection
 * on the project and starts delayed background work that applies the scene's persona settings and
 * refocuses the window. The constructor subscribes to the global event bus and DisposeResources
 * unsubscribes. While Global.IsOpening is set, SceneList reads a private staging collection
 * instead of the project's SceneLst.
 */
using Launcher.LocalText;
using Launcher.Studio.Common;
using Launcher.Studio.Common.Events;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels.Annotation;
using Launcher.Studio.ViewModels.SettingsViewModels;
using Launcher.Studio.Views;
using Launcher.Studio.Views.Interface;
using Launcher.Studio.Views.HomePage;
using Newtonsoft.Json;
using QlmLicenseLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Launcher.Studio.ViewModels
{
    /// <summary>
    /// Signature of SelectedSceneChanged; the arguments carry the previous and the new scene IDs,
    /// with Guid.Empty for a side that has no scene.
    /// </summary>
    public delegate void SelectedSceneChangedEventHandler(object sender, SelectedSceneChangedEventArgs e);

    public class SceneListViewModel : INotifyPropertyChanged
    {
        #region Event

        /// <summary>
        /// Raised with null sender and null arguments by the add-file command; the subscriber does
        /// the actual work, and the command then marks the project as changed.
        /// </summary>
        public event EventHandler AddFileHandler;

        /// <summary>
        /// Raised by the SelectedScene setter after the new scene is stored, with that scene
        /// (possibly null) as the sender.
        /// </summary>
        public event SelectedSceneChangedEventHandler SelectedSceneChanged;

        /// <summary>
        /// Raised only by the IsEmptySceneList setter when the stored flag actually changes; the
        /// sender is the new boolean value.
        /// </summary>
        public event EventHandler IsEmptySceneListPropertyChanged;

        public event EventHandler RenameSceneChanged;

        /// <summary>
        /// Raised at the end of AddScene with the newly created scene as the sender.
        /// </summary>
        public event EventHandler SceneAdded;

        #endregion Event

        #region Property

        /// <summary>
        /// The project instance held in ProjectSettingsModel.ProjectList whose ID matches the
        /// constructor argument, not the argument itself, so edits to SceneLst and ClipLst land in
        /// the shared settings; stays null when no project has that ID.
        /// </summary>
        private ProjectEntityModel _projectModel;

        public ProjectEntityModel ProjectModel
        {
            get { return _projectModel; }
        }

        /// <summary>
        /// Set to the shared ProjectSettingsModel.Instance in the constructor.
        /// </summary>
        public ProjectSettingsModel projectSetting;

        /// <summary>
        /// Holds only the last value given to the IsEmptySceneList setter; the getter ignores it
        /// and computes emptiness from the project.
        /// </summary>
        private bool _IsEmptySceneList;
        private bool _CanThumbMove = false;
        private bool _isOpenMoreOperationsMenu = false;

        /// <summary>
        /// Set to the shared AudioVideoViewModel.Instance in the constructor and exposed through
        /// CameraController.
        /// </summary>
        private AudioVideoViewModel _cameraController;

        public bool CanThumbMove
        {
            get
            {
                return _CanThumbMove;
            }
            set
            {
                _CanThumbMove = value;
                OnPropertyChanged("CanThumbMove");
            }
        }

        /// <summary>
        /// Raises a notification only on an actual change; the delete, rename and duplicate
        /// commands close the menu before they act, and OnCommand_MoreOperations opens it.
        /// </summary>
        public bool IsOpenMoreOperationsMenu
        {
            get
            {
                return _isOpenMoreOperationsMenu;
            }
            set
            {
                if (_isOpenMoreOperationsMenu != value)
                {
                    _isOpenMoreOperationsMenu = value;
                    OnPropertyChanged("IsOpenMoreOperationsMenu");
                }
            }
        }

        /// <summary>
        /// Starts from the current language text; the getter re-reads Lang.DeleteText if the field
        /// was set to null, and a LanguageChanged event reassigns it through the setter so bound
        /// menus refresh.
        /// </summary>
        private string _DeleteText = Lang.DeleteText;

        public string DeleteText
        {
            get
            {
                if (_DeleteText == null)
                {
                    _DeleteText = Lang.DeleteText;
                }
                return _DeleteText;
            }
            set
            {
                _DeleteText = value;
                OnPropertyChanged("DeleteText");
            }
        }

        private int currentTransparent = 0;

        /// <summary>
        /// Plain storage: setting it raises no change notification.
        /// </summary>
        public int CurrentTransparent
        {
            get
            {
                return currentTransparent;
            }

            set
            {
                currentTransparent = value;

            }
        }

        /// <summary>
        /// Same pattern as DeleteText: falls back to Lang.Rename when null and is refreshed on
        /// LanguageChanged.
        /// </summary>
        private string _Rename = Lang.Rename;

        public string Rename
        {
            get
            {
                if (_Rename == null)
                {
                    _Rename = Lang.Rename;
                }
                return _Rename;
            }
            set
            {
                _Rename = value;
                OnPropertyChanged("Rename");
            }
        }

        /// <summary>
        /// Same pattern as DeleteText, using Lang.Duplicate.
        /// </summary>
        private string _Duplicate = Lang.Duplicate;
        public string Duplicate
        {
            get
            {
                if (_Duplicate == null)
                {
                    _Duplicate = Lang.Duplicate;
                }
                return _Duplicate;
            }
            set
            {
                _Duplicate = value;
                OnPropertyChanged("Duplicate");
            }
        }


        private bool _isBackgroundMode = false;
        /// <summary>
        /// Read by InitFirstScene to choose the value of Global.DriveringType.
        /// </summary>
        public bool IsBackgroundMode
        {
            get
            {
                return _isBackgroundMode;
            }
            set
            {
                _isBackgroundMode = value;
                OnPropertyChanged("IsBackgroundMode");
            }
        }

        private bool _IsPresentating = true;
        /// <summary>
        /// Starts true and is overwritten from Global.IsPresentating in InitFirstScene.
        /// </summary>
        public bool IsPresentating
        {
            get
            {
                return _IsPresentating;
            }
            set
            {
                _IsPresentating = value;
                OnPropertyChanged("IsPresentating");
            }
        }

        #endregion Property

        /// <summary>
        /// Resolves the project, wires each command to its handler, takes the shared camera
        /// controller and subscribes to the global event bus; DisposeResources must be called to
        /// undo the subscription.
        /// </summary>
        public SceneListViewModel(ProjectEntityModel projectModel)
        {
            projectSetting = ProjectSettingsModel.Instance;
            // FirstOrDefault yields null when the settings hold no project with this ID.
            _projectModel = projectSetting.ProjectList.FirstOrDefault(item => item.ProjectID == projectModel.ProjectID);
            AddSceneCommand = new DelegateCommand(OnCommand_AddScene);
            AddFileCommand = new DelegateCommand(OnCommand_AddFile);
            DeleteCommand = new DelegateCommand(OnCommand_Delete);
            RenameCommand = new DelegateCommand(OnCommand_Rename);
            DuplicateCommand = new DelegateCommand(OnCommand_Duplicate);
            SetSceneCanBeDeleteCommand = new DelegateCommand(OnCommand_SetSceneCanBeDelete);
            MoreOperationsCommand = new DelegateCommand(OnCommand_MoreOperations);
            _cameraController = AudioVideoViewModel.Instance;

            //Register global event
            Global.Subscribe(OnSubscribeGlobalEvent);
        }

        /// <summary>
        /// Dispatches global bus events by command type. Only the add-from-homepage,
        /// sticky-position and keyboard-delete branches check that this project is
        /// Global.CurrentProjectID; the other branches act on any instance that is subscribed.
        /// </summary>
        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            // Any exception in a branch is logged here and not rethrown, so a bad parameter only
            // produces a log entry.
            try
            {
                if (args != null)
                {
                    if (args.CommandType == EnumCommandType.LanguageChanged)
                    {
                        // Reassigning through the setters raises PropertyChanged, so the menu
                        // captions pick up the new language.
                        Rename = Lang.Rename;
                        Duplicate = Lang.Duplicate;
                        DeleteText = Lang.DeleteText;
                    }
                    else if (args.CommandType == EnumCommandType.DelayLoadScenePage)
                    {
                        // A null parameter means there is no project to load, so only the loading
                        // indicator is hidden.
                        if (args.Parameters == null)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                Global.ShowLoading(false);
                            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                            return;
                        }
                        else
                        {
                            // The parameter is a project ID; only the view model whose project
                            // matches loads its scenes, and every other instance ignores the
                            // event.
                            if (_projectModel != null && _projectModel.ProjectID == args.Parameters.ToString())
                            {
                                // Loading runs on a worker task. Each UI change is marshalled with
                                // Dispatcher.Invoke at ApplicationIdle priority, with 20 ms pauses
                                // between items, so scenes are added one at a time and the UI
                                // thread can process other work between additions.
                                Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            // While Global.IsOpening is set, the SceneList setter
                                            // stores nothing and only raises a notification, so
                                            // the Adds below go to the staging _SceneList; when
                                            // the flag is clear, this replaces the project's
                                            // SceneLst with an empty collection before the loop
                                            // reads it.
                                            SceneList = new ObservableCollection<SceneEntityModel>();
                                        }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                                        System.Threading.Thread.Sleep(20);

                                        // Reads the project's own SceneLst and copies each scene
                                        // into SceneList, one dispatcher call per scene.
                                        foreach (var item in _projectModel.SceneLst)
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                SceneList.Add(item);
                                                OnPropertyChanged("SceneList");
                                                OnPropertyChanged("IsEmptySceneList");
                                            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                                            System.Threading.Thread.Sleep(20);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Global.LogError("OnSubscribeGlobalEvent error: " + ex);
                                    }
                                    finally
                                    {
                                        // The finally block runs even if copying fails: the
                                        // indicator is hidden, opening ends and a default
                                        // selection is made.
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            Global.ShowLoading(false);
                                        }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                                        // Once this flag is cleared, the SceneList getter returns
                                        // the project's SceneLst instead of the staging
                                        // collection.
                                        Global.IsOpening = false;

                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            // The default selection is the scene whose ID matches
                                            // the saved SelectSceneId, otherwise the first scene;
                                            // for example, a saved Guid.Empty string matches no
                                            // scene, so index 0 is chosen.
                                            if (SelectedScene == null && SceneList.Count > 0)
                                            {
                                                var scene = SceneList.SingleOrDefault(c => c.ID.ToString() == ProjectModel.SelectSceneId);
                                                SelectedScene = scene == null ? SceneList[0] : scene;
                                                OnPropertyChanged("SelectedScene");
                                            }
                                            OnPropertyChanged("SceneList");
                                        }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                                    }
                                });
                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.SelectedViewChanged)
                    {
                        // A null parameter clears the layer selection. The backing field is
                        // written directly, so the setter does not publish SelectedLayerChanged
                        // back onto the bus.
                        if (args.Parameters == null)
                        {
                            _SelectedViewIndex = -1;
                            OnPropertyChanged("SelectedViewIndex");
                        }
                        else
                        {
                            Guid selectedViewId;
                            if (Guid.TryParse(args.Parameters.ToString(), out selectedViewId))
                            {
                                if (ViewList != null)
                                {
                                    // FindIndex gives -1 when no layer in the freshly built
                                    // ViewList has the ID; a parameter that is not a GUID leaves
                                    // the index unchanged.
                                    _SelectedViewIndex = ViewList.FindIndex(p => p.ViewID == selectedViewId);
                                    OnPropertyChanged("SelectedViewIndex");
                                }
                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.RemoveBackgroundLayer)
                    {
                        // Clears the selected scene's Thumb when the background layer is removed.
                        if (SelectedScene != null)
                            SelectedScene.Thumb = null;
                    }
                    else if (args.CommandType == EnumCommandType.AddSceneFromHomepage)
                    {
                        // Only the view model of the current project adds the scene, so one
                        // homepage request creates exactly one scene.
                        if (ProjectModel.ProjectID == Global.CurrentProjectID)
                            AddScene();
                    }
                    else if (args.CommandType == EnumCommandType.RefreshStickyDefaultPosition)
                    {
                        if (ProjectModel.ProjectID == Global.CurrentProjectID)
                        {
                            if (SelectedScene != null)
                            {
                                // The parameter must be a boxed Point; anything else throws and is
                                // only logged by the outer catch.
                                var p = (Point)args.Parameters;
                                SelectedScene.stickyDefaultPosition = p;
                            }
                        }
                    }
                    else if (args.CommandType == EnumCommandType.DeleteSceneByKeyboard)
                    {
                        // Keyboard deletion takes the same path as the menu command: it closes the
                        // menu, deletes and marks the project as changed.
                        if (ProjectModel.ProjectID == Global.CurrentProjectID)
                            OnCommand_Delete();
                    }
                    else if (args.CommandType == EnumCommandType.ResetDeleteSceneFlag
                        || args.CommandType == EnumCommandType.HideSelectionAdorner)
                    {
                        // Both events clear CanDeleteByKey, which the SelectedScene setter and
                        // SetSceneCanBeDeleteCommand set back to true.
                        if (SelectedScene != null) SelectedScene.CanDeleteByKey = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnSubscribeGlobalEvent error: " + ex);
            }
        }

        /// <summary>
        /// For the current project only, copies the selected scene's ShowPersona to the App on the
        /// UI thread and raises StartPersonaEvent when the persona is shown; it does nothing when
        /// no scene is selected.
        /// </summary>
        public void InitWhenSwitchToProject()
        {
            if (ProjectModel.ProjectID == Global.CurrentProjectID)
            {
                if (SelectedScene != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Global.LogInfo("SwitchToProject: " + Global.CurrentProjectID);
                        ((App)Application.Current).StudioShowPersona = _SelectedScene.ShowPersona;
                        if (SelectedScene.ShowPersona)
                        {
                            Global.StartPersonaEvent?.Invoke(null, null);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Picks a default selection (the saved SelectSceneId, else the first scene), syncs the
        /// presentation and driving flags, pushes ShowPersona to the App and registers this
        /// instance as Global.currentSceneList, so the last caller becomes the global scene list.
        /// </summary>
        public void InitFirstScene()
        {
            if (SceneList.Count > 0 && SelectedScene == null)
            {
                var scene = SceneList.SingleOrDefault(c => c.ID.ToString() == ProjectModel.SelectSceneId);
                SelectedScene = scene == null ? SceneList[0] : scene;
            }

            IsPresentating = Global.IsPresentating;
            // 2 in background mode, otherwise 1.
            Global.DriveringType = IsBackgroundMode ? 2 : 1;

            if (SelectedScene != null)
            {
                ((App)Application.Current).StudioShowPersona = SelectedScene.ShowPersona;
            }
            Global.currentSceneList = this;
        }

        #region Scenes

        /// <summary>
        /// Staging collection that SceneList returns only while Global.IsOpening is set.
        /// </summary>
        private ObservableCollection<SceneEntityModel> _SceneList = new ObservableCollection<SceneEntityModel>();

        /// <summary>
        /// Backing field of SelectedScene; replaced only inside that property's setter, which also
        /// moves the PersonaEvent subscription.
        /// </summary>
        private SceneEntityModel _SelectedScene = null;

        /// <summary>
        /// Set at most once through the clipManager property.
        /// </summary>
        private ClipManager _clipManager = null;

        /// <summary>
        /// -1 means no layer is selected; otherwise it is an index into ViewList.
        /// </summary>
        private int _SelectedViewIndex = -1;

        private bool _IsFullScreenMode = false;

        /// <summary>
        /// Throttle flag for GotoPreviousScene and GotoNextScene; a worker clears it 100 ms after
        /// each accepted call.
        /// </summary>
        private bool isResponseKeyBoard = false;

        #region Command

        /// <summary>
        /// Each command is assigned in the constructor to its OnCommand_ handler.
        /// </summary>
        public DelegateCommand AddSceneCommand { get; set; }

        public DelegateCommand AddFileCommand { get; set; }

        public DelegateCommand DeleteCommand { get; set; }

        public DelegateCommand RenameCommand { get; set; }

        public DelegateCommand DuplicateCommand { get; set; }

        public DelegateCommand MoreOperationsCommand { get; set; }

        public DelegateCommand SetSceneCanBeDeleteCommand { get; set; }

        private void OnCommand_AddScene()
        {
            AddScene();
        }

        /// <summary>
        /// Creates a scene with the next free default name, optionally inherits avatar settings,
        /// appends it, selects it and raises SceneAdded.
        /// </summary>
        public void AddScene()
        {
            var entity = CreateSceneEntity(null);
            // Avatar settings are inherited only when the current scene has IsCopyAvatar set;
            // values are copied one by one into the new entity's own AvatarAdjustment and
            // AvatarActionInfo objects rather than sharing those objects.
            if (SelectedScene != null && SelectedScene.IsCopyAvatar)
            {
                entity.IsShowAvatar = SelectedScene.IsShowAvatar;
                entity.AvatarModelPath = SelectedScene.AvatarModelPath;
                entity.AvatarAdjustment.AdjustType = SelectedScene.AvatarAdjustment.AdjustType;
                entity.AvatarAdjustment.CameraPosition = SelectedScene.AvatarAdjustment.CameraPosition;
                entity.AvatarAdjustment.MouthSensitivity = SelectedScene.AvatarAdjustment.MouthSensitivity;
                entity.AvatarAdjustment.EnableHandTracking = SelectedScene.AvatarAdjustment.EnableHandTracking;
                entity.AvatarAdjustment.LipSyncMicIndex = SelectedScene.AvatarAdjustment.LipSyncMicIndex;
                entity.AvatarAdjustment.EnableEyeTracking = SelectedScene.AvatarAdjustment.EnableEyeTracking;
                entity.AvatarActionInfo.AvatarActionState = SelectedScene.AvatarActionInfo.AvatarActionState;
                entity.AvatarActionInfo.DefaultIdleAvatarActionState = SelectedScene.AvatarActionInfo.DefaultIdleAvatarActionState;
                entity.AvatarActionInfo.AvatarActionDuration = SelectedScene.AvatarActionInfo.AvatarActionDuration;
            }
            // When opening is not in progress, this appends to the project's SceneLst; the
            // selection then runs the full scene-switch sequence in the SelectedScene setter.
            SceneList.Add(entity);
            SelectedScene = entity;
            OnPropertyChanged("IsEmptySceneList");
            OnPropertyChanged("SceneList");
            SceneAdded?.Invoke(entity, null);
        }

        private void OnCommand_AddFile()
        {
            AddFileHandler?.Invoke(null, null);
            SaveProjectChangedEvent.SaveProjectChanged();
        }

        /// <summary>
        /// Closes the menu, deletes the selected scene and marks the project as changed.
        /// </summary>
        private void OnCommand_Delete()
        {
            IsOpenMoreOperationsMenu = false;
            DeleteScene();
            SaveProjectChangedEvent.SaveProjectChanged();
        }

        /// <summary>
        /// Clears every scene and publishes ResetSceneList with the project ID; ClipLst and
        /// SelectedScene are not touched here, and Global.isDeletingScene is left set.
        /// </summary>
        public void DeleteOnBoardingScene()
        {
            Global.isDeletingScene = true;
            SceneList.Clear();
            OnPropertyChanged("IsEmptySceneList");
            OnPropertyChanged("SceneList");
            Global.Publish(new GlobalEventArgs(EnumCommandType.ResetSceneList, ProjectModel.ProjectID));
        }

        /// <summary>
        /// Ends any in-place rename, then opens the menu from a worker task. If a scene switch is
        /// still in progress, it waits 500 ms first so the menu opens after the switch.
        /// </summary>
        private void OnCommand_MoreOperations()
        {
            if (SelectedScene != null)
            {
                if (SelectedScene.IsEditSceneName)
                {
                    SelectedScene.IsEditSceneName = false;
                    OnPropertyChanged("IsEditSceneName");
                }
            }
            Task.Factory.StartNew(() =>
            {
                if (Global.IsSwitchingScene)
                {
                    System.Threading.Thread.Sleep(500);
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsOpenMoreOperationsMenu = true;
                });
            });
        }

        /// <summary>
        /// Removes the selected scene. With more than one scene, it first moves the selection to a
        /// neighbour and removes the scene and its clips; with one or none, it clears everything
        /// and restores the default project thumbnail. In both cases it raises OnSceneDeleted,
        /// publishes ResetSceneList and runs the project file cleaner.
        /// </summary>
        private void DeleteScene()
        {
            // Set before the selection moves so the SelectedScene setter skips SaveThumbnailEvent
            // for the scene being removed; cleared again after ResetSceneList is published.
            Global.isDeletingScene = true;
            var deleteScene = SelectedScene;
            int index = SceneList.IndexOf(SelectedScene);
            if (SceneList.Count > 1)
            {
                // The neighbour is the next scene when the first one is deleted, otherwise the
                // previous one; for example, in [A, B, C] deleting A selects B, and deleting C
                // also selects B.
                if (index == 0)
                {
                    SelectedScene = SceneList[index + 1];
                }
                else
                    SelectedScene = SceneList[index - 1];

                SceneList.Remove(deleteScene);
                _projectModel.SceneLst.Remove(deleteScene);

                // Walks backwards so removing an entry does not shift the entries still to be
                // visited; clips are matched to the scene by sharing its ID.
                for (int i = _projectModel.ClipLst.Count - 1; i >= 0; i--)
                {
                    if (_projectModel.ClipLst[i].ID == deleteScene.ID)
                    {
                        _projectModel.ClipLst.Remove(_projectModel.ClipLst[i]);
                    }
                }
                // Recomputes the project's aspect ratio and notifies bindings.
                RefreshUI();
            }
            else
            {
                // The only scene (or none) is being removed: the scene and clip lists are both
                // cleared and the empty state is announced.
                SceneList.Clear();
                _projectModel.ClipLst.Clear();
                OnPropertyChanged("IsEmptySceneList");
                OnPropertyChanged("SceneList");

                // A bundled image written over the project's thumbnail once no scene is left.
                string sourceImage = @"pack://application:,,,/StudioResources;component/Images/TestImage/1.png";
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (object s, DoWorkEventArgs ee)
                => {
                    try
                    {
                        Global.CreateOrReplaceImage(sourceImage, _projectModel.ThumbnailPath);
                        _projectModel.OnPropertyChanged("ThumbnailPath");
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }
                };
                // The thumbnail is reset only when no scene selection is under way and the app is
                // not closing; otherwise it is left as it is.
                if (!worker.IsBusy && !Global.IsSelecting && !Global.IsClosing)
                    worker.RunWorkerAsync();
            }
            // Static hook on DeleteSceneEvent, invoked with the removed scene when it is set.
            if (DeleteSceneEvent.OnSceneDeleted != null)
            {
                DeleteSceneEvent.OnSceneDeleted(deleteScene);
            }
            Global.Publish(new GlobalEventArgs(EnumCommandType.ResetSceneList, ProjectModel.ProjectID));
            Global.isDeletingScene = false;
            ProjectFilesCleaner.Instance.CleanProjectFiles(ProjectModel.ProjectID);
        }

        /// <summary>
        /// Puts the selected scene into in-place name editing and marks the project as changed; it
        /// does nothing when no scene is selected.
        /// </summary>
        private void OnCommand_Rename()
        {
            IsOpenMoreOperationsMenu = false;
            if (SelectedScene != null)
            {
                SelectedScene.IsEditSceneName = true;
                OnPropertyChanged("IsEditSceneName");
                SaveProjectChangedEvent.SaveProjectChanged();
            }
        }

        /// <summary>
        /// Duplicates the selected scene right after it and marks the project as changed.
        /// </summary>
        private void OnCommand_Duplicate()
        {
            IsOpenMoreOperationsMenu = false;
            if (SelectedScene != null)
            {
                DuplicateScene(SelectedScene);
                SaveProjectChangedEvent.SaveProjectChanged();
            }
        }

        /// <summary>
        /// Re-enables deletion by keyboard for the selected scene after the global events have
        /// cleared it.
        /// </summary>
        private void OnCommand_SetSceneCanBeDelete()
        {
            if (SelectedScene != null)
            {
                SelectedScene.CanDeleteByKey = true;
            }
        }

        #endregion Command

        /// <summary>
        /// The parameter shadows the SelectedScene property and is the scene to copy. The copy gets
        /// a new ID, a " - Copy" name, new thumbnail file names and cloned avatar objects; it is
        /// inserted and selected right after the source, and a clone of the source's clip is
        /// inserted at the same index in ClipLst. For example, a source at index 2 gets its copy at
        /// index 3 in both lists.
        /// </summary>
        private void DuplicateScene(SceneEntityModel SelectedScene)
        {
            int indexCurrent = SceneList.IndexOf(SelectedScene);

            // A fresh ID and fresh Thumb and SmallThumb names keep the copy from sharing identity
            // or image files with the source; the avatar objects are cloned and the other values
            // are assigned directly.
            SceneEntityModel newEntity = new SceneEntityModel()
            {
                ID = Guid.NewGuid(),
                SceneName = SelectedScene.SceneName + " - Copy",
                AspectRatio = SelectedScene.AspectRatio,
                IsDisabled = SelectedScene.IsDisabled,
                IsEditSceneName = SelectedScene.IsEditSceneName,
                IsShowBackground = SelectedScene.IsShowBackground,
                IsGrayScale = SelectedScene.IsGrayScale,
                IsMirror = SelectedScene.IsMirror,
                IsMultiple = SelectedScene.IsMultiple,
                IsAutoGE = SelectedScene.IsAutoGE,
                IsDisableChair = SelectedScene.IsDisableChair,
                LastModifyTime = SelectedScene.LastModifyTime,
                PersonaMarginLoc = SelectedScene.PersonaMarginLoc,
                Notes = SelectedScene.Notes,
                PersonaSize = SelectedScene.PersonaSize,
                Position = SelectedScene.Position,
                SceneLocation = SelectedScene.SceneLocation,
                ShowPersona = SelectedScene.ShowPersona,
                Thumb = Guid.NewGuid().ToString() + ".png",
                TransparentLevel = SelectedScene.TransparentLevel,
                PersonaHeight = SelectedScene.PersonaHeight,
                PersonaWidth = SelectedScene.PersonaWidth,
                PersonaWidthDisplay = SelectedScene.PersonaWidthDisplay,
                PersonaHeightDisplay = SelectedScene.PersonaHeightDisplay,
                IsShareScene = SelectedScene.IsShareScene,
                SmallThumb = Guid.NewGuid().ToString() + ".png",
                IsShowAvatar = SelectedScene.IsShowAvatar,
                AvatarModelPath = SelectedScene.AvatarModelPath,
                AvatarAdjustment = SelectedScene.AvatarAdjustment.Clone(),
                AvatarActionInfo = SelectedScene.AvatarActionInfo.Clone(),
            };

            // Thumbnail images are copied only when the source files exist on disk.
            if (System.IO.File.Exists(SelectedScene.SmallThumbPath))
            {
                Global.CreateImageIfNotExist(SelectedScene.SmallThumbPath, newEntity.SmallThumbPath);
            }
            if (System.IO.File.Exists(SelectedScene.ThumbPath))
            {
                Global.CreateImageIfNotExist(SelectedScene.ThumbPath, newEntity.ThumbPath);
            }
            // this.SelectedScene is still the source scene here, because the selection changes two
            // lines later, so the copy first shows the source's image.
            newEntity.ThumbImageSource = this.SelectedScene.ThumbImageSource;
            SceneList.Insert(indexCurrent + 1, newEntity);
            // Selecting through the setter runs the full scene-switch sequence for the copy.
            SelectedScene = SceneList[indexCurrent + 1];

            // SceneList[indexCurrent] is still the source, since the copy was inserted after it;
            // inserting the cloned clip at the same index keeps ClipLst in step with SceneList
            // when both lists were aligned before.
            var clip = _projectModel.ClipLst.Where(x => x.ID == SceneList[indexCurrent].ID).FirstOrDefault();
            Clip tmpClip = (Clip)clip.Clone();
            tmpClip.ID = SceneList[indexCurrent + 1].ID;
            _projectModel.ClipLst.Insert(indexCurrent + 1, tmpClip);

            DuplicateSceneEvent.OnSceneDuplicated(newEntity);

            OnPropertyChanged("IsEmptySceneList");
            OnPropertyChanged("SceneList");
            newEntity.OnPropertyChanged("ThumbImageSource");
            Global.Publish(new GlobalEventArgs(EnumCommandType.ResetSceneList, ProjectModel.ProjectID));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when anything is subscribed; other classes
        /// call it too, since it is public.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Computed from the project's SceneLst rather than from SceneList: true when there is no
        /// project or it has no scenes, even while the staging list is in use. The setter cannot
        /// change what the getter returns; it only records the flag, notifies and raises
        /// IsEmptySceneListPropertyChanged when the flag changes.
        /// </summary>
        public bool IsEmptySceneList
        {
            get { return _projectModel == null || _projectModel.SceneLst.Count <= 0; }

            set
            {
                if (_IsEmptySceneList != value)
                {
                    _IsEmptySceneList = value;
                    OnPropertyChanged("IsEmptySceneList");
                    IsEmptySceneListPropertyChanged?.Invoke(_IsEmptySceneList, null);
                }
            }
        }

        /// <summary>
        /// While Global.IsOpening is set, reads return the staging collection and writes are
        /// dropped apart from the notification; otherwise both reads and writes go to the project's
        /// SceneLst.
        /// </summary>
        public ObservableCollection<SceneEntityModel> SceneList
        {
            get
            {
                if (Global.IsOpening)
                {
                    return _SceneList;
                }
                else
                    return _projectModel.SceneLst;
            }

            set
            {
                if (!Global.IsOpening)
                {
                    _projectModel.SceneLst = value;
                }
                OnPropertyChanged("SceneList");
            }
        }

        /// <summary>
        /// Central scene-switch path. Reselecting the same ID returns early. Otherwise it saves the
        /// outgoing thumbnail, stops the persona, moves the PersonaEvent subscription, records the
        /// choice, raises SelectedSceneChanged and, for a non-null scene, starts delayed persona
        /// work. In every case it refocuses the window 500 ms later.
        /// </summary>
        public SceneEntityModel SelectedScene
        {
            get { return _SelectedScene; }
            set
            {
                // Runs before the early return, so the recording flag reflects the value even when
                // the same scene is set again.
                Manager.RecordingDatasManager.hasScene = value != null;
                // Scenes are compared by ID, so a different instance with the same ID counts as
                // already selected and is ignored.
                if (_SelectedScene != null && value != null && _SelectedScene.ID == value.ID)
                {
                    return;
                }
                // Skipped during deletion; otherwise the outgoing scene, which is still the sender
                // here, gets its thumbnail saved.
                if (!Global.isDeletingScene)
                {
                    Global.SaveThumbnailEvent?.Invoke(SelectedScene, null);
                }
                if (_SelectedScene != null)
                {
                    Global.StopPersonaEvent?.Invoke(null, null);
                }
                Global.IsSelecting = true;
                Global.IsSwitchingScene = true;
                // Both IDs stay Guid.Empty for a side without a scene; for example, the first
                // selection from nothing reports (Guid.Empty, new ID).
                var preDrawingEntityId = Guid.Empty;
                var currentDrawingEntityId = Guid.Empty;
                if (_SelectedScene != null)
                {
                    preDrawingEntityId = _SelectedScene.ID;
                }

                if (value != null)
                {
                    currentDrawingEntityId = value.ID;
                }

                // Unsubscribing before the swap means only the current scene's PersonaEvent
                // reaches SelectedScene_PersonaEvent.
                if (_SelectedScene != null) _SelectedScene.PersonaEvent -= SelectedScene_PersonaEvent;
                _SelectedScene = value;
                if (_SelectedScene != null) _SelectedScene.CanDeleteByKey = true;
                if (_SelectedScene != null) _SelectedScene.PersonaEvent += SelectedScene_PersonaEvent;

                App app = Application.Current as App;
                if (_SelectedScene != null)
                {
                    app.StudioShowPersona = _SelectedScene.ShowPersona;
                    // The ID is stored on the project so reloads can reselect this scene; clearing
                    // the selection stores the Guid.Empty string.
                    ProjectModel.SelectSceneId = _SelectedScene.ID.ToString();
                }
                else
                {
                    app.StudioShowPersona = false;
                    ProjectModel.SelectSceneId = Guid.Empty.ToString();
                }
                if (SelectedSceneChanged != null)
                    SelectedSceneChanged(_SelectedScene, new SelectedSceneChangedEventArgs(preDrawingEntityId, currentDrawingEntityId));

                // Clearing the selection skips the rest: no SelectedScene notification and no
                // delayed persona work.
                if (value != null)
                {
                    OnPropertyChanged("SelectedScene");
                    if (SelectedScene != null)
                    {
                        // 1.2 in full-screen mode, otherwise 1.0, the same choice the
                        // IsFullScreenMode setter makes.
                        if (IsFullScreenMode)
                        {
                            SelectedScene.UpdateViewScale(1.2);
                        }
                        else
                        {
                            SelectedScene.UpdateViewScale(1.0);
                        }
                    }
                    // After 500 ms this thread applies the current scene's persona effects (off
                    // the UI thread) and a PresetPosition event. On the dispatcher it starts the
                    // persona if the captured value shows a persona or an avatar, restarts the
                    // thumbnail timer and clears IsSwitchingScene, which OnCommand_MoreOperations
                    // waits on.
                    new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.Sleep(500);

                        UpdatePersonaWhenChangeScence();
                        _SelectedScene?.OnPersonaEvent("PresetPosition");
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (value.ShowPersona || value.IsShowAvatar)
                            {
                                Global.StartPersonaEvent?.Invoke(null, null);
                            }
                            Global.StopGetThumbnailTimer();
                            Global.StartGetThumbnailTimer();
                            Global.IsSwitchingScene = false;
                        });
                    }).Start();
                }
                // Cleared synchronously, before the delayed work runs; DeleteScene checks this
                // flag before resetting the project thumbnail.
                Global.IsSelecting = false;
                // After 500 ms, focuses the full-screen panel when Global.IsinFullscreen is set,
                // otherwise the main window found by its title; nothing is focused if no window
                // has that title.
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(500);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Global.IsinFullscreen)
                        {
                            CenterPanelWindow.Instance.Focus();
                            CenterPanelWindow.Instance.Activate();
                        }
                        else
                        {
                            Window window = Global.GetWindow("Milerel Presenter Studio");
                            if (window != null)
                            {
                                window.Focus();
                                window.Activate();
                            }
                        }
                    });
                });
            }
        }

        /// <summary>
        /// The selected scene's persona was set to a preset position (or resized on the canvas): the canvas places it there.
        /// A dragged persona (CUSTOM) stays where the drag puts it.
        /// </summary>
        private void SelectedScene_PersonaEvent(object sender, string e)
        {
            // The sender is cast to SceneEntityModel, so any other sender throws; the
            // SetPersonaPosition event carries no parameter.
            if (e == "PresetPosition" && ((SceneEntityModel)sender).Position != PERSONA_POSITION.CUSTOM)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.SetPersonaPosition, null));
            }
        }

        /// <summary>
        /// Set-once: while a manager is held, later assignments are ignored, but assigning null
        /// first leaves it unset.
        /// </summary>
        public ClipManager clipManager
        {
            get
            {
                return _clipManager;
            }
            set
            {
                if (_clipManager == null)
                {
                    _clipManager = value;
                }
            }
        }

        /// <summary>
        /// The setter notifies and then publishes SelectedLayerChanged with the layer's ViewID when
        /// the index falls inside ViewList, or null otherwise, for example for -1. ViewList is
        /// rebuilt on each read, and when it is null the Count access throws and is only logged,
        /// after the notification has already gone out.
        /// </summary>
        public int SelectedViewIndex
        {
            get
            {
                return _SelectedViewIndex;
            }
            set
            {
                if (_SelectedViewIndex != value)
                {
                    _SelectedViewIndex = value;
                    OnPropertyChanged("SelectedViewIndex");

                    try
                    {
                        if (value >= 0 && value < ViewList.Count)
                        {
                            Global.Publish(new GlobalEventArgs(EnumCommandType.SelectedLayerChanged, ViewList[value].ViewID));
                        }
                        else
                        {
                            Global.Publish(new GlobalEventArgs(EnumCommandType.SelectedLayerChanged, null));
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LogError("Set SelectedViewIndex error: " + ex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read from the active clip's views and returns null when there
        /// is no selection, no clip manager or no active clip. When a view has no description, a
        /// default is computed and written back to item.Description, so later reads keep the same
        /// text; a description equal to Global.layerNUllName is shown as empty.
        /// </summary>
        public List<LayerInfo> ViewList
        {
            get
            {
                if (SelectedScene != null && clipManager != null && clipManager.ActiveClip != null)
                {
                    List<LayerInfo> viewInfos = new List<LayerInfo>();
                    foreach (IView item in clipManager.ActiveClip.Viewlist)
                    {
                        LayerInfo layerInfo = new LayerInfo();
                        layerInfo.ViewID = item.ViewID;
                        layerInfo.TypeOfLayer = item.TypeOfView.ToString();
                        layerInfo.IsLock = item.IsLocked;
                        layerInfo.IsVisable = item.IsVisable;
                        switch (item.TypeOfView)
                        {
                            case ViewType.BackgroundView:
                                // The label is picked from the scene whose ID equals the active
                                // clip's ID, using its IsFromGoogleSlides flag; without
                                // projectMode, LayerName stays unset.
                                if (clipManager.projectMode != null)
                                {
                                    var currentScene = clipManager.projectMode.SceneLst.FirstOrDefault(x => x.ID == clipManager.ActiveClip.ID);
                                    if (currentScene != null && currentScene.IsFromGoogleSlides)
                                    {
                                        layerInfo.IsGoogleSlide = currentScene.IsFromGoogleSlides;
                                        layerInfo.LayerName = Lang.Home_menu_GoogleSlides;
                                    }
                                    else
                                        layerInfo.LayerName = Lang.Layer_typePowerPoint;
                                }

                                // With no stored description, an ImageView background falls back
                                // to its image's OriginalFileName and stores it.
                                if (string.IsNullOrEmpty(item.Description))
                                {
                                    if (item is ImageView)
                                    {
                                        ImageView imageView = item as ImageView;
                                        if (imageView.ImageInfo != null)
                                        {
                                            layerInfo.Description = imageView.ImageInfo.OriginalFileName;
                                            item.Description = layerInfo.Description;
                                        }
                                    }
                                }
                                else
                                    layerInfo.Description = item.Description == Global.layerNUllName ? "" : item.Description;
                                break;
                            case ViewType.ImageView:
                                layerInfo.LayerName = Lang.Layer_typePicture;
                                if (string.IsNullOrEmpty(item.Description))
                                {
                                    if (item is ImageView)
                                    {
                                        ImageView imageView = item as ImageView;
                                        if (imageView.ImageInfo != null)
                                        {
                                            if (!string.IsNullOrEmpty(imageView.ImageInfo.SourcePath))
                                            {
                                                // Keeps the text after the last backslash: for
                                                // SourcePath "dir\cat.png" the description is
                                                // "cat.png"; with no backslash, LastIndexOf gives -1
                                                // and the whole path is kept.
                                                string findPicName = imageView.ImageInfo.SourcePath.Substring(imageView.ImageInfo.SourcePath.LastIndexOf('\\') + 1);
                                                layerInfo.Description = findPicName;
                                                item.Description = layerInfo.Description;
                                            }
                                            else
                                            {
                                                // This fallback is not written back to
                                                // item.Description, so it is computed again on each
                                                // read.
                                                layerInfo.Description = imageView.ImageInfo.OriginalFileName;
                                            }
                                        }
                                    }
                                }
                                else
                                    layerInfo.Description = item.Description == Global.layerNUllName ? "" : item.Description;
                                break;

                            case ViewType.LowerThirdView:
                                layerInfo.LayerName = Lang.Layer_typeLowerThird;
                                if (string.IsNullOrEmpty(item.Description))
                                {
                                    // A lower-third view without a description is named after its
                                    // layer type.
                                    layerInfo.Description = Lang.Layer_typeLowerThird;
                                    item.Description = layerInfo.Description;
                                }
                                else
                                    layerInfo.Description = item.Description == Global.layerNUllName ? "" : item.Description;
                                break;

                            case ViewType.ShareView:
                                if (item is ShareView)
                                {
                                    // A screen share is labelled with ShareInfo.Name and an
                                    // application share with ShareInfo.DisplayName; with no
                                    // ShareInfo, neither LayerName nor Description is set.
                                    ShareView shareView = item as ShareView;
                                    if (shareView.ShareInfo != null)
                                    {
                                        layerInfo.IsShareScreen = shareView.ShareInfo.IsShareScreen;
                                        if (shareView.ShareInfo.IsShareScreen)
                                        {
                                            layerInfo.LayerName = Lang.Layer_typeMonitor;
                                            if (string.IsNullOrEmpty(item.Description))
                                            {
                                                layerInfo.Description = shareView.ShareInfo.Name;
                                                item.Description = layerInfo.Description;
                                            }
                                            else
                                                layerInfo.Description = item.Description == Global.layerNUllName ? "" : item.Description;
                                        }
                                        else
                                        {
                                            layerInfo.LayerName = Lang.Layer_typeApplication;
                                            if (string.IsNullOrEmpty(item.Description))
                                            {
                                                layerInfo.Description = shareView.ShareInfo.DisplayName;
                                                item.Description = layerInfo.Description;
                                            }
                                            else
                                                layerInfo.Description = item.Description == Global.layerNUllName ? "" : item.Description;
                                        }
                                    }
                                }
                                break;

                            case ViewType.StickyNoteView:
                                if (item is StickyView)
                                {
                                    if (string.IsNullOrEmpty(item.Description))
                                    {
                                        StickyView stickyView = item as StickyView;
                                        // Sticky notes are numbered from the entity's StickyNo;
                                        // for example, StickyNo 3 gives the sticky label followed
                                        // by " 3". LayerName is set only when the description is
                                        // the null-name marker.
                                        layerInfo.Description = Lang.Layer_typeSticky + " " + stickyView.GetEntityModel().StickyNo.ToString();
                                        item.Description = layerInfo.Description;
                                    }
                                    else
                                    {
                                        if (item.Description == Global.layerNUllName)
                                            layerInfo.LayerName = Lang.Layer_typeSticky;
                                        layerInfo.Description = item.Description == Global.layerNUllName ? "" : item.Description;
                                    }
                                }
                                break;

                            case ViewType.TextView:
                                // Text layers are StickyView instances too, labelled with
                                // Lang.Text plus their number.
                                if (item is StickyView)
                                {
                                    if (string.IsNullOrEmpty(item.Description))
                                    {
                                        StickyView stickyView = item as StickyView;
                                        layerInfo.Description = Lang.Text + " " + stickyView.GetEntityModel().StickyNo.ToString();
                                        item.Description = layerInfo.Description;
                                    }
                                    else
                                    {
                                        if (item.Description == Global.layerNUllName)
                                            layerInfo.LayerName = Lang.Text;
                                        layerInfo.Description = item.Description == Global.layerNUllName ? "" : item.Description;
                                    }
                                }
                                break;

                            case ViewType.VideoView:
                                layerInfo.LayerName = Lang.Layer_typeVideo;
                                if (string.IsNullOrEmpty(item.Description))
                                {
                                    VideoView videoInfo;
                                    if ((videoInfo = item as VideoView) != null)
                                    {
                                        if (videoInfo.VideoInfo != null)
                                        {
                                            layerInfo.Description = videoInfo.VideoInfo.OriginalFileName;
                                            item.Description = layerInfo.Description;
                                        }
                                        // IsGif is taken from the VideoView in both branches,
                                        // whatever the description is.
                                        if (videoInfo.isGif)
                                            layerInfo.IsGif = true;
                                    }
                                }
                                else
                                {
                                    layerInfo.Description = item.Description == Global.layerNUllName ? "" : item.Description;
                                    VideoView videoView;
                                    if ((videoView = item as VideoView) != null)
                                    {
                                        if (videoView.isGif)
                                            layerInfo.IsGif = true;
                                    }
                                }
                                break;
                        }
                        viewInfos.Add(layerInfo);
                    }
                    return viewInfos;
                }
                return null;
            }
        }

        /// <summary>
        /// Raising the notification makes bindings read ViewList again, which rebuilds the list
        /// from the active clip.
        /// </summary>
        public void RefreshViewList()
        {
            OnPropertyChanged("ViewList");
        }

        /// <summary>
        /// The setter rescales the selected scene (1.2 in full screen, 1.0 otherwise) but raises no
        /// change notification.
        /// </summary>
        public bool IsFullScreenMode
        {
            get
            {
                return _IsFullScreenMode;
            }
            set
            {
                _IsFullScreenMode = value;
                if (SelectedScene != null)
                {
                    if (IsFullScreenMode)
                    {
                        SelectedScene.UpdateViewScale(1.2);
                    }
                    else
                    {
                        SelectedScene.UpdateViewScale(1.0);
                    }
                }
            }
        }

        /// <summary>
        /// Goes through the IsEmptySceneList setter, so the notification and
        /// IsEmptySceneListPropertyChanged fire only when the flag changes.
        /// </summary>
        public void SetIsEmptySceneList(bool isEmptySceneList)
        {
            IsEmptySceneList = isEmptySceneList;
        }

        #endregion Scenes

        /// <summary>
        /// Removes the bus subscription made in the constructor so global events stop reaching this
        /// instance.
        /// </summary>
        public void DisposeResources()
        {
            Global.UnSubscribe(OnSubscribeGlobalEvent);
        }

        /// <summary>
        /// Selects the first scene if none is selected, then derives the project's aspect ratio
        /// from its scenes: no 16:9 scene gives 4:3, otherwise no 4:3 scene gives 16:9, otherwise
        /// None. For example, [16:9, 16:9] gives "16:9", [16:9, 4:3] gives "None", and an empty
        /// list gives "4:3".
        /// </summary>
        public void RefreshUI()
        {
            if (SelectedScene == null && SceneList.Count > 0)
            {
                SelectedScene = SceneList[0];
            }
            if (SceneList.Where(p => p.AspectRatio == EnumAspectRatio.Ratio16_9).FirstOrDefault() == null)
            {
                _projectModel.AspectRatio = EnumAspectRatio.Ratio4_3;
                _projectModel.State = "4:3";
            }
            else if (SceneList.Where(p => p.AspectRatio == EnumAspectRatio.Ratio4_3).FirstOrDefault() == null)
            {
                _projectModel.AspectRatio = EnumAspectRatio.Ratio16_9;
                _projectModel.State = "16:9";
            }
            else
            {
                _projectModel.AspectRatio = EnumAspectRatio.None;
                _projectModel.State = "None";
            }
            OnPropertyChanged("IsEmptySceneList");
            OnPropertyChanged("SceneList");
            OnPropertyChanged("SelectedScene");
        }
        /// <summary>
        /// Same aspect-ratio derivation as RefreshUI, without touching the selection.
        /// </summary>
        public void RefreshUIWhenLoading()
        {
            if (SceneList.Where(p => p.AspectRatio == EnumAspectRatio.Ratio16_9).FirstOrDefault() == null)
            {
                _projectModel.AspectRatio = EnumAspectRatio.Ratio4_3;
                _projectModel.State = "4:3";
            }
            else if (SceneList.Where(p => p.AspectRatio == EnumAspectRatio.Ratio4_3).FirstOrDefault() == null)
            {
                _projectModel.AspectRatio = EnumAspectRatio.Ratio16_9;
                _projectModel.State = "16:9";
            }
            else
            {
                _projectModel.AspectRatio = EnumAspectRatio.None;
                _projectModel.State = "None";
            }
            OnPropertyChanged("IsEmptySceneList");
            OnPropertyChanged("SceneList");
        }

        /// <summary>
        /// Builds a new scene with a fresh ID and the first free default name; ShowPersona is off
        /// only in the onboarding window. When imagePath is given, the image is copied to the
        /// scene's thumbnail and small-thumbnail files under the project's Scene folder, which is
        /// created if missing. Exceptions are swallowed, so a partly filled entity can be returned.
        /// </summary>
        public SceneEntityModel CreateSceneEntity(string imagePath)
        {
            SceneEntityModel tmp = new SceneEntityModel()
            {
                ID = Guid.NewGuid(),
            };

            tmp.ShowPersona = Global.IsOnboardingWindow ? false : true;
            var scenename = Lang.SceneText + " ";
            // Numbering starts at count + 1 and moves up past taken names; for example, with three
            // scenes and the fourth name already used, the new scene takes number 5.
            CheckExitName(ref scenename, SceneList.Count + 1);
            tmp.SceneName = scenename;

            try
            {
                if (imagePath != null)
                {
                    tmp.Thumb = Path.GetFileName(imagePath);
                }

                tmp.SceneLocation = Path.Combine(_projectModel.ProjectLocation, "Scene");
                if (!Directory.Exists(tmp.SceneLocation))
                {
                    Directory.CreateDirectory(tmp.SceneLocation);
                }
                if (imagePath != null)
                {
                    Global.CreateImageIfNotExist(imagePath, tmp.ThumbPath);
                }
                // SmallThumb always gets a fresh file name, even when no image is copied.
                tmp.SmallThumb = System.Guid.NewGuid().ToString() + ".png";
                if (imagePath != null)
                {
                    Global.CreateImageIfNotExist(imagePath, tmp.SmallThumbPath);
                }
            }
            catch (Exception ex)
            {
            }

            return tmp;
        }

        /// <summary>
        /// Recursively tries name + startNumber, name + startNumber + 1, and so on; name holds the
        /// prefix until the first free candidate is written back to it.
        /// </summary>
        private void CheckExitName(ref string name, int startNumber)
        {
            var scenename = name + startNumber.ToString();
            var sceneLst = SceneList.FirstOrDefault(s => s.SceneName == scenename);

            if (sceneLst != null)
            {
                CheckExitName(ref name, startNumber + 1);
            }
            else
                name = scenename;
        }

        /// <summary>
        /// Makes a scene with a fresh ID and the name "prefix + (count + 1)", without any check for
        /// duplicate names. It reuses the old thumbnail's file name and writes the re-encoded PNG
        /// into the new scene's location only when no such file exists there; any failure leaves a
        /// scene with just an ID and a name.
        /// </summary>
        public SceneEntityModel CopySceneEntity(SceneEntityModel oldScene)
        {
            SceneEntityModel tmp = new SceneEntityModel()
            {
                ID = Guid.NewGuid(),
                SceneName = Lang.SceneText + " " + (SceneList.Count + 1),
            };

            string imagePath = oldScene.ThumbPath;
            try
            {
                // The old thumbnail path is loaded as a URI; if it cannot be loaded, the catch
                // returns the entity without a thumbnail.
                System.Windows.Media.Imaging.BitmapImage src = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath));
                System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(src));

                tmp.Thumb = Path.GetFileName(imagePath);
                tmp.SceneLocation = Path.Combine(_projectModel.ProjectLocation, "Scene");
                if (!Directory.Exists(tmp.SceneLocation))
                {
                    Directory.CreateDirectory(tmp.SceneLocation);
                }

                // An existing file at the target is kept, not overwritten.
                if (!File.Exists(tmp.ThumbPath))
                {
                    using (FileStream stream = new FileStream(tmp.ThumbPath, FileMode.Create))
                    {
                        encoder.Save(stream);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return tmp;
        }

        public AudioVideoViewModel CameraController
        {
            get
            {
                return _cameraController;
            }
            set
            {
                _cameraController = value;
                OnPropertyChanged("CameraController");
            }
        }

        /// <summary>
        /// Pushes the selected scene's camera settings to the shared AudioVideoViewModel. A
        /// transparency above 0 takes precedence over grayscale, and neither gives no effect; the
        /// toggles after that are applied every time.
        /// </summary>
        public void UpdatePersonaWhenChangeScence()
        {
            if (SelectedScene != null)
            {
                if (SelectedScene.TransparentLevel > 0)
                {
                    AudioVideoViewModel.Instance.SetTransparentLevel(SelectedScene.TransparentLevel);
                }
                else if (SelectedScene.IsGrayScale)
                {
                    AudioVideoViewModel.Instance.SetGrayScale(true);
                }
                else
                {
                    AudioVideoViewModel.Instance.SetNoEffect();
                }
                // Opacity falls linearly with the transparency level; for example, level 40 gives
                // 1 - 40 * 85 / 100 / 100 = 0.66, and level 0 gives 1.0.
                Global.currentPersonaOpacity = 1.0f - SelectedScene.TransparentLevel * 85 / 100f / 100f;
                // update multiple
                AudioVideoViewModel.Instance.SetMultiple(SelectedScene.IsMultiple);
                // update mirror
                AudioVideoViewModel.Instance.SetMirror(SelectedScene.IsMirror);
                // update enable Background
                AudioVideoViewModel.Instance.SetShowBackground(SelectedScene.IsShowBackground);
                // update auto frame
                AudioVideoViewModel.Instance.SetAutoGE(SelectedScene.IsAutoGE);
                // update disable single seater rotating chair
                AudioVideoViewModel.Instance.SetDisableChair(SelectedScene.IsDisableChair);
            }
        }

        /// <summary>
        /// Moves the selection back one scene. A call within 100 ms of the last accepted one
        /// returns null without moving. At the first scene, or when the selection is not in the
        /// list, the selection stays and the current scene is returned.
        /// </summary>
        public SceneEntityModel GotoPreviousScene()
        {
            if (isResponseKeyBoard)
                return null;

            isResponseKeyBoard = true;

            if (SceneList != null && SceneList.Count > 0)
            {
                var currentIndex = SceneList.IndexOf(SelectedScene);
                if (currentIndex > 0)
                {
                    currentIndex--;
                    SelectedScene = SceneList[currentIndex];
                }
            }

            // The throttle flag is cleared on a worker after 100 ms, under the shared lock.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(100);
                lock (locker)
                {
                    isResponseKeyBoard = false;
                }
            });


            return SelectedScene;
        }

        /// <summary>
        /// Moves the selection forward one scene with the same 100 ms throttle. At the last scene
        /// it stays put; with no selection in the list, IndexOf gives -1, so the first scene is
        /// selected.
        /// </summary>
        public SceneEntityModel GotoNextScene()
        {
            if (isResponseKeyBoard)
                return null; 
            
            isResponseKeyBoard = true;

            if (SceneList != null && SceneList.Count > 0)
            {
                var currentIndex = SceneList.IndexOf(SelectedScene);
                if (currentIndex < SceneList.Count - 1)
                {
                    currentIndex++;
                    SelectedScene = SceneList[currentIndex];
                }
            }

            Task.Factory.StartNew(() => {
                System.Threading.Thread.Sleep(100);
                lock (locker)
                {
                    isResponseKeyBoard = false;
                }
            });

            return SelectedScene;
        }

        /// <summary>
        /// Static, so every instance shares it; it guards only the delayed resets of
        /// isResponseKeyBoard.
        /// </summary>
        private static readonly object locker = new object();
    }
}
