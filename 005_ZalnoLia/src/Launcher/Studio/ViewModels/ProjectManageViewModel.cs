/*
 * Keeps the project list and the trash list in step with the local project folders and with a
 * WebDAV drive, for the project management and trash views. Both lists live on the shared project
 * settings model. View commands and events from the global publish/subscribe channel feed three
 * reconciliation routines: ApplySyncProjectsResult rebuilds the project list from the drive sync
 * result, ReLoadTrashList does the same for the trash, and DynamicLoadProject swaps one entry for
 * a copy read fresh from disk. Renames run through property-change notifications on each entity,
 * so an entity only gets rename handling once ProjectEntity_PropertyChanged is attached to it.
 * Commands that move items between lists raise Global.processingItemsCount, and the reconciliation
 * routines wait for it to fall before they touch the lists. Folders to remove are queued in
 * DeleteList and deleted by a background worker.
 */
using Infralution.Localization.Wpf;
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Common.WebDAVClient;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Drive;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels.Drive;
using Launcher.Studio.Views;
using Launcher.Studio.Views.HomePage;
using StudioResources.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WebDAVClient.Model;

namespace Launcher.Studio.ViewModels
{
    public class ProjectManageViewModel : ObservableObject, ITabContentViewModel
    {
        #region Singleton

        /// <summary>
        /// Created lazily on the first read of Instance. DisposeInstance clears it, so the next
        /// read builds a new view model and runs the constructor's folder setup and first sync
        /// again.
        /// </summary>
        private static ProjectManageViewModel _instance = null;

        public static ProjectManageViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProjectManageViewModel();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Detaches this instance's global event handler, then drops the static reference, so a
        /// later read of Instance constructs a fresh object that subscribes itself.
        /// </summary>
        public void DisposeInstance()
        {
            Global.UnSubscribe(OnSubscribeGlobalEvent);

            if (_instance != null)
            {
                _instance = null;
            }
        }
        #endregion
        /// <summary>
        /// Offset, in WPF device-independent units, from the main window's top-left corner. The
        /// trash window and the drive window are placed at this offset.
        /// </summary>
        private static readonly Point OtherWindowTopLeft = new Point(29, 32);
        /// <summary>
        /// Set while a drive sync is pending or being applied. The view-loaded command reads it to
        /// decide whether to show the loading overlay, and ApplySyncProjectsResult clears it in its
        /// finally block.
        /// </summary>
        private bool canShowLoading = false;
        /// <summary>
        /// Re-entrancy flag for ApplySyncProjectsResult. A call that finds it already set skips the
        /// whole reconciliation body.
        /// </summary>
        private bool isApplySyncProjectsResult = false;
        /// <summary>
        /// Backing field for AppVersion, filled once in the constructor from GetAppVersion.
        /// </summary>
        private string _appVersion = null;
        /// <summary>
        /// Backing list for DeleteList, created on first access.
        /// </summary>
        private List<string> _deleteList = null;
        /// <summary>
        /// Path fragment that DynamicLoadProject searches for. It is used when a stored avatar path
        /// does not start with the stored local-app-data root, and it marks where the per-machine
        /// part of the path ends.
        /// </summary>
        private const string LocalAppDataPathPosfix = @"AppData\Local";
        /// <summary>
        /// Shared settings singleton. ProjectList and TrashList read and assign its collection
        /// fields directly, so this view model and the settings model work on the same collection
        /// objects.
        /// </summary>
        public ProjectSettingsModel projectSetting;
        /// <summary>
        /// Backing flag for the project context menu. Opening goes through SetProperty with an
        /// explicit name because the property setter raises no notification.
        /// </summary>
        private bool _isOpenMenuProject;
        private bool _isOpenMenuTrash;
        /// <summary>
        /// Index of the selected project row as bound from the view.
        /// </summary>
        private int _selectedProjectIndex;
        private ProjectEntityModel _currentProject;
        /// <summary>
        /// Index of the selected trash row. ReturnFromTrash and DeleteFromTrash move it up by one
        /// after they remove an item.
        /// </summary>
        private int _selectedTrashIndex;
        /// <summary>
        /// Localized menu labels, seeded from Lang. The LanguageChanged event reassigns each one so
        /// that bound headers switch language without reloading the view.
        /// </summary>
        private string _Recover = Lang.Recover;
        private string _DeleteText = Lang.DeleteText;
        private string _Rename = Lang.Rename;
        private string _ExportText = Lang.export;
        private string _Duplicate = Lang.Duplicate;
        private string _Format = Lang.Format;
        private string _MoveToTrash = Lang.MoveToTrash;
        /// <summary>
        /// Context-menu visibilities. Their defaults match a local project that is not on the
        /// drive: no Download item, Upload and the local actions shown.
        /// </summary>
        private Visibility _DownloadMenuItemVisiblity = Visibility.Collapsed;
        private Visibility _UploadMenuItemVisiblity = Visibility.Visible;
        private Visibility _LocalProjectMenuItemVisiblity = Visibility.Visible;
        /// <summary>
        /// Spinner shown over the trash window while ReLoadTrashList runs.
        /// </summary>
        private Visibility _TrashLoadingViewVisiblity = Visibility.Collapsed;
        /// <summary>
        /// Lazily created background worker that drains DeleteList. Its completion handler resets
        /// it to null, so each StartDeleteDirectoryWorker call after a finished run builds a new
        /// one.
        /// </summary>
        private BackgroundWorker _deleteDirectoryWorker = null;

        /// <summary>
        /// Wires every command, refreshes the empty-trash button when the trash changes, and makes
        /// sure a projects location setting exists. It then hooks rename handling on the entities
        /// already loaded and starts the first list reconciliation on a thread-pool task.
        /// </summary>
        public ProjectManageViewModel()
        {
            ProjectManageViewLoadedCommand = new DelegateCommand<object>(OnCommand_ProjectManageViewLoaded);
            ProjectItemMoreCommand = new DelegateCommand<object>(OnCommand_ProjectItemMore);
            TrashItemMoreCommand = new DelegateCommand(OnCommand_TrashItemMore);
            CreateProjectCommand = new DelegateCommand(OnCommand_CreateProject);
            DuplicateProjectCommand = new DelegateCommand<object>(OnCommand_DuplicateProject);
            OpenProjectCommand = new DelegateCommand<object>(OnCommand_OpenProject);
            RenameProjectCommand = new DelegateCommand<object>(OnCommand_RenameProject);
            MoveToTrashCommand = new DelegateCommand(OnCommand_MoveToTrash);
            ReturnFromTrashCommand = new DelegateCommand(OnCommand_ReturnFromTrash);
            DeleteFromTrashCommand = new DelegateCommand(OnCommand_DeleteFromTrash);
            EmptyTrashListCommand = new DelegateCommand(OnCommand_EmptyTrashList);
            RefreshTrashListCommand = new DelegateCommand(OnCommand_RefreshTrashList);
            ImportCommand = new DelegateCommand(OnCommand_ImportProject);
            ExportCommand = new DelegateCommand(OnCommand_ExportProject);
            RecordCommand = new DelegateCommand(OnCommand_Record);
            SettingCommand = new DelegateCommand(OnCommand_OpenSetting);
            FormatCommand = new DelegateCommand<object>(OnCommand_Format);
            FeedbackCommand = new DelegateCommand(OnCommand_Feedback);
            ReDoOnboardingCommand = new DelegateCommand(OnCommand_ReDoOnboarding);
            UploadProjectCommand = new DelegateCommand<object>(OnCommand_UploadProject);
            DownloadProjectCommand = new DelegateCommand<object>(OnCommand_DownloadProject);
            RefreshProjectsCommand = new DelegateCommand(OnCommand_RefreshProjects);
            MilerelDriveCommand = new DelegateCommand(OnCommand_MilerelDrive);
            OpenTrashViewCommand = new DelegateCommand(OnCommand_OpenTrashView);
            projectSetting = ProjectSettingsModel.Instance;
            AppVersion = GetAppVersion();

            // EnableEmptyTrashList is computed and has no backing field, so its binding only
            // updates when this handler raises the notification on each add, remove or clear of
            // the trash collection.
            TrashList.CollectionChanged += delegate (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                OnPropertyChanged("EnableEmptyTrashList");
            };

            // On first run, or when the setting is empty, a fixed application folder is created
            // under the user's Documents folder. The Documents path itself is what gets saved as
            // ProjectsLocation, persisted, and registered for the current user.
            if (string.IsNullOrEmpty(Settings.Default.ProjectsLocation))
            {
                string personalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string projectsPath = Path.Combine(personalPath, "Milerel Presenter");
                if (!Directory.Exists(projectsPath))
                {
                    Directory.CreateDirectory(projectsPath);
                }
                Settings.Default.ProjectsLocation = personalPath;
                Settings.Default.Save();
                Global.RegisterCurrentUserData("ProjectsLocation", personalPath);
            }
            // Attaches rename handling to the entities the settings model has already loaded,
            // before any reconciliation replaces the list.
            RegisterEventProjectEntity();
            Global.Subscribe(OnSubscribeGlobalEvent);

            // With the drive enabled and its client ready, the first reconciliation also runs a
            // fresh remote sync. If the client is not ready yet, only the loading flag is raised
            // so the view shows the overlay, and no reconciliation starts here.
            if (Global.EnableDriveFeature)
            {
                if (WebdavLib.Instance.HasInitClient)
                {
                    Task.Run(async () =>
                    {
                        await ApplySyncProjectsResult();
                    });
                }
                else
                {
                    canShowLoading = true;
                }
            }
            else
            {
                // Without the drive, reconciliation still runs but skips the remote sync call. It
                // applies whatever result the sync trigger already holds, provided
                // Global.canSyncDriveData allows it.
                Task.Run(async () =>
                {
                    await ApplySyncProjectsResult(false);
                });
            }
        }

        #region commands

        /// <summary>
        /// Opens the drive browser window, after the drive-subscription check in its handler.
        /// </summary>
        public DelegateCommand MilerelDriveCommand { get; set; }

        /// <summary>
        /// Opens the trash as a modal window placed relative to the main studio window.
        /// </summary>
        public DelegateCommand OpenTrashViewCommand { get; set; }

        /// <summary>
        /// project management view loaded command
        /// </summary>
        public DelegateCommand<object> ProjectManageViewLoadedCommand { get; set; }

        /// <summary>
        /// select more project item command
        /// </summary>
        public DelegateCommand<object> ProjectItemMoreCommand { get; set; }

        /// <summary>
        /// open trash item menu
        /// </summary>
        public DelegateCommand TrashItemMoreCommand { get; set; }

        /// <summary>
        /// create project command
        /// </summary>
        public DelegateCommand CreateProjectCommand { get; set; }

        /// <summary>
        /// refresh project command
        /// </summary>
        public DelegateCommand RefreshProjectsCommand { get; set; }

        /// <summary>
        /// duplicate project command
        /// </summary>
        public DelegateCommand<object> DuplicateProjectCommand { get; set; }

        /// <summary>
        /// open project command
        /// </summary>
        public DelegateCommand<object> OpenProjectCommand { get; set; }

        /// <summary>
        /// rename project command
        /// </summary>
        public DelegateCommand<object> RenameProjectCommand { get; set; }

        /// <summary>
        /// Upload project to drive command
        /// </summary>
        public DelegateCommand<object> UploadProjectCommand { get; set; }

        /// <summary>
        /// Download project from Drive command
        /// </summary>
        public DelegateCommand<object> DownloadProjectCommand { get; set; }

        /// <summary>
        /// delete project to trash command
        /// </summary>
        public DelegateCommand MoveToTrashCommand { get; set; }

        /// <summary>
        /// return a project from trash command
        /// </summary>
        public DelegateCommand ReturnFromTrashCommand { get; set; }

        /// <summary>
        /// delete project completely command
        /// </summary>
        public DelegateCommand DeleteFromTrashCommand { get; set; }

        /// <summary>
        /// empty trash project list command
        /// </summary>
        public DelegateCommand EmptyTrashListCommand { get; set; }

        /// <summary>
        /// refresh trash project list command
        /// </summary>
        public DelegateCommand RefreshTrashListCommand { get; set; }

        /// <summary>
        /// import project command
        /// </summary>
        public DelegateCommand ImportCommand { get; set; }

        /// <summary>
        /// export project command
        /// </summary>
        public DelegateCommand ExportCommand { get; set; }

        /// <summary>
        /// record project command
        /// </summary>
        public DelegateCommand RecordCommand { get; set; }

        /// <summary>
        /// setting command
        /// </summary>
        public DelegateCommand SettingCommand { get; set; }

        /// <summary>
        /// format project command
        /// </summary>
        public DelegateCommand<object> FormatCommand { get; set; }

        /// <summary>
        /// feedback command
        /// </summary>
        public DelegateCommand FeedbackCommand { get; set; }

        /// <summary>
        /// re-do onboarding
        /// </summary>
        public DelegateCommand ReDoOnboardingCommand { get; set; }
        #endregion

        /// <summary>
        /// Raised with a one-entry dictionary. The key names the action ("OpenProject",
        /// "CloseProject" or "RenameProject") and the value is the project it concerns.
        /// </summary>
        public event EventHandler<Dictionary<string, ProjectEntityModel>> ProjectEventHandler;

        /// <summary>
        /// Raise helper. With no subscribers the call does nothing.
        /// </summary>
        public void OnProjectEventHandler(object sender, Dictionary<string, ProjectEntityModel> e)
        {
            if (ProjectEventHandler != null)
            {
                ProjectEventHandler(sender, e);
            }
        }

        /// <summary>
        /// Plain wrapper with no change notification. Writes through this setter, for example from
        /// a binding closing the menu, raise nothing; opening is notified in
        /// OnCommand_ProjectItemMore.
        /// </summary>
        public bool IsOpenMenuProject 
        {
            get => _isOpenMenuProject;
            set => _isOpenMenuProject = value;
        }

        /// <summary>
        /// Same pattern as IsOpenMenuProject. OnCommand_TrashItemMore opens the trash menu with an
        /// explicit notification.
        /// </summary>
        public bool IsOpenMenuTrash
        {
            get => _isOpenMenuTrash;
            set => _isOpenMenuTrash = value;
        }

        /// <summary>
        /// Never hands out null: an unset version is replaced by an empty string, which is also
        /// stored in the field.
        /// </summary>
        public string AppVersion
        {
            get
            {
                if (_appVersion == null)
                {
                    _appVersion = string.Empty;
                }
                return _appVersion;
            }
            set => SetProperty(ref _appVersion, value);
        }

        /// <summary>
        /// Raises a change notification only when the index actually changes, through SetProperty.
        /// </summary>
        public int SelectedProjectIndex
        {
            get => _selectedProjectIndex;
            set => SetProperty(ref _selectedProjectIndex, value);
        }

        /// <summary>
        /// The project the context menu was last opened for. It may be null when the menu was
        /// opened on something that is not a ProjectEntityModel.
        /// </summary>
        public ProjectEntityModel CurrentProject
        {
            get => _currentProject;
            set => SetProperty(ref _currentProject, value);
        }

        /// <summary>
        /// Assigning a new collection stores it on the shared settings model and raises the
        /// notification so the view rebinds. Entities in the new collection still need
        /// RegisterEventProjectEntity to get rename handling.
        /// </summary>
        public ObservableCollection<ProjectEntityModel> ProjectList
        {
            get => projectSetting.ProjectList;
            set => SetProperty(ref projectSetting.ProjectList, value);
        }

        public int SelectedTrashIndex
        {
            get => _selectedTrashIndex;
            set => SetProperty(ref _selectedTrashIndex, value);
        }

        /// <summary>
        /// Holds both project entities and recording items through ITrashEntityModel. That is why
        /// lookups in this class cast each element to ProjectEntityModel or RecordingData and check
        /// the result for null.
        /// </summary>
        public ObservableCollection<ITrashEntityModel> TrashList
        {
            get => projectSetting.TrashList;
            set => SetProperty(ref projectSetting.TrashList, value);
        }
        /// <summary>
        /// Project folder paths waiting for deletion. Several commands and the reconciliation
        /// routines add to it. The background worker removes only the paths it managed to delete,
        /// so failed paths remain for the next run.
        /// </summary>
        public List<string> DeleteList
        {
            get
            {
                if (_deleteList == null)
                {
                    _deleteList = new List<string>();
                }
                return _deleteList;
            }
            set
            {
                _deleteList = value;
            }
        }
        /// <summary>
        /// Each label getter falls back to the current Lang text when its field is null. A null
        /// assignment therefore reads back as the localized default.
        /// </summary>
        public string Recover
        {
            get
            {
                if (_Recover == null)
                {
                    _Recover = Lang.Recover;
                }
                return _Recover;
            }
            set
            {
                SetProperty(ref _Recover, value);
            }
        }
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
                SetProperty(ref _DeleteText, value);
            }
        }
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
                SetProperty(ref _Rename, value);
            }
        }
        public string ExportText
        {
            get
            {
                if (_ExportText == null)
                {
                    _ExportText = Lang.export;
                }
                return _ExportText;
            }
            set
            {
                SetProperty(ref _ExportText, value);
            }
        }

        /// <summary>
        /// Read straight from Lang on every get. Because no field backs them, the LanguageChanged
        /// branch raises their notifications by name.
        /// </summary>
        public string DownloadMenuItemHeader
        {
            get => Lang.Download;
        }

        public string UploadMenuItemHeader
        {
            get => Lang.UploadToDrive;
        }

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
                SetProperty(ref _Duplicate, value);
            }
        }

        public string Format
        {
            get
            {
                if (_Format == null)
                {
                    _Format = Lang.Format;
                }
                return _Format;
            }
            set
            {
                SetProperty(ref _Format, value);
            }
        }

        public string MoveToTrash
        {
            get
            {
                if (_MoveToTrash == null)
                {
                    _MoveToTrash = Lang.MoveToTrash;
                }
                return _MoveToTrash;
            }
            set
            {
                SetProperty(ref _MoveToTrash, value);
            }
        }

        /// <summary>
        /// Proxy for the global flag. The view is told to re-read it on the LoginToDriveFailed and
        /// RefreshDriveFeature events.
        /// </summary>
        public bool EnableDriveFeature
        {
            get => Global.EnableDriveFeature;
        }

        /// <summary>
        /// False when the trash is null or empty. It is re-evaluated through the collection-changed
        /// handler set up in the constructor.
        /// </summary>
        public bool EnableEmptyTrashList
        {
            get => TrashList != null && TrashList.Count != 0;
        }

        /// <summary>
        /// The three menu visibilities are set together in OnCommand_ProjectItemMore from the
        /// clicked project's sync status.
        /// </summary>
        public Visibility DownloadMenuItemVisiblity
        {
            get => _DownloadMenuItemVisiblity;
            set => SetProperty(ref _DownloadMenuItemVisiblity, value);
        }
        public Visibility UploadMenuItemVisiblity
        {
            get => _UploadMenuItemVisiblity;
            set => SetProperty(ref _UploadMenuItemVisiblity, value);
        }
        public Visibility LocalProjectMenuItemVisiblity
        {
            get => _LocalProjectMenuItemVisiblity;
            set => SetProperty(ref _LocalProjectMenuItemVisiblity, value);
        }
        /// <summary>
        /// Toggled around ReLoadTrashList by the trash window's Loaded handler and by the
        /// refresh-trash command.
        /// </summary>
        public Visibility TrashLoadingViewVisiblity 
        {
            get => _TrashLoadingViewVisiblity;
            set => SetProperty(ref _TrashLoadingViewVisiblity, value);
        }

        /// <summary>
        /// ID of the project the context menu was opened for. Duplicate, upload, download,
        /// move-to-trash, format, export and rename look the project up again by this ID instead of
        /// taking it as a parameter, so it must be set first.
        /// </summary>
        public string CurrentRelatedProjectID { get; private set; }

        #region methods
        /// <summary>
        /// Idempotent: each handler is removed before it is added, so calling this repeatedly
        /// leaves one subscription per entity. Trash elements are cast to ObservableObject because
        /// the trash mixes project entities and recordings.
        /// </summary>
        public void RegisterEventProjectEntity()
        {
            if (ProjectList != null)
            {
                foreach (var project in ProjectList)
                {
                    project.PropertyChanged -= ProjectEntity_PropertyChanged;
                    project.PropertyChanged += ProjectEntity_PropertyChanged;
                }
            }
            if (TrashList != null)
            {
                foreach (var project in TrashList)
                {
                    (project as ObservableObject).PropertyChanged -= ProjectEntity_PropertyChanged;
                    (project as ObservableObject).PropertyChanged += ProjectEntity_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Detaches the rename handler from every entity in both lists, the counterpart of
        /// RegisterEventProjectEntity.
        /// </summary>
        public void UnregisterEventProjectEntity()
        {
            foreach (var project in ProjectList)
            {
                project.PropertyChanged -= ProjectEntity_PropertyChanged;
            }
            foreach (var project in TrashList)
            {
                (project as ObservableObject).PropertyChanged -= ProjectEntity_PropertyChanged;
            }
        }

        /// <summary>
        /// New GUID in its default hyphenated string form. It is used as ProjectID for created,
        /// onboarding and re-identified shared projects.
        /// </summary>
        public string GenerateProjectID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Replaces the list entry named needLoadProjectName with a copy read fresh from disk; it
        /// is called after a drive download or a finished sync item. It runs synchronously on the
        /// UI dispatcher because it changes the bound collection. The new entry takes the old one's
        /// position. Onboarding and trash projects are left alone, as are names not already in the
        /// list. Avatar model paths saved under another machine's local application data folder are
        /// moved onto this machine's folder.
        /// </summary>
        private void DynamicLoadProject(string needLoadProjectName)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(needLoadProjectName))
                    {
                        Global.LogInfo("Start load project: " + needLoadProjectName);
                        // Snapshot used only to find the entry's index by name. If the name is
                        // absent, targetPosition is -1 and nothing is replaced.
                        var projectList = ProjectList.ToList();
                        var targetPosition = projectList.FindIndex(p => p.ProjectName == needLoadProjectName);
                        var newLoadProject = projectSetting.DynamicLoadByProjectName(needLoadProjectName);

                        if (newLoadProject != null)
                        {
                            if (newLoadProject.IsOnboardProject)
                            {
                                Global.LogError("This is Onboarding project, so ignored...");
                                return;
                            }

                            if (newLoadProject.IsTrash)
                            {
                                Global.LogWarning("This project is trash project, so ignored...");
                                return;
                            }

                            if (targetPosition == -1)
                            {
                                Global.LogWarning("Project: " + needLoadProjectName + " does not exist in ProjectList, so ignored...");
                                return;
                            }

                            // A project just loaded from disk is marked as synced, and any
                            // progress indicator left over from the transfer is cleared.
                            newLoadProject.SyncProjectStatus = EnumSyncItemStatus.Sync;
                            newLoadProject.InProgress = false;
                            // The new instance needs its own rename handler. The replaced
                            // instance's subscription does not carry over.
                            newLoadProject.PropertyChanged += ProjectEntity_PropertyChanged;
                            var newLocalAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                            if (newLoadProject.SceneLst != null && newLoadProject.SceneLst.Count > 0)
                            {
                                foreach (var scene in newLoadProject.SceneLst)
                                {
                                    if (scene != null && !string.IsNullOrWhiteSpace(scene.AvatarModelPath))
                                    {
                                        if (scene.AvatarModelPath.Contains(newLoadProject.LocalAppDataPath))
                                        {
                                            scene.AvatarModelPath = scene.AvatarModelPath.Replace(newLoadProject.LocalAppDataPath, newLocalAppDataPath);
                                        }
                                        else
                                        {
                                            // Fallback when the stored root does not occur in the
                                            // path. The text after the first "AppData\Local"
                                            // fragment is appended to the current root, so
                                            // D:\x\AppData\Local\Models\m.vrm becomes <current
                                            // root>\Models\m.vrm. Paths without the fragment stay
                                            // as they are.
                                            var index = scene.AvatarModelPath.IndexOf(LocalAppDataPathPosfix);
                                            if (index >= 0 && index <= scene.AvatarModelPath.Length)
                                            {
                                                scene.AvatarModelPath = newLocalAppDataPath + scene.AvatarModelPath.Substring(index + LocalAppDataPathPosfix.Length);
                                            }
                                        }

                                        // A missing model file is only logged, and the project is
                                        // still loaded and shown.
                                        if (!File.Exists(scene.AvatarModelPath))
                                        {
                                            Global.LogWarning("AvatarModelPath: " + scene.AvatarModelPath + " does not exist...");
                                        }
                                    }
                                }
                            }

                            // Saved so that the next reload compares against this machine's root.
                            newLoadProject.LocalAppDataPath = newLocalAppDataPath;
                            ProjectList.RemoveAt(targetPosition);
                            ProjectList.Insert(targetPosition, newLoadProject);
                        }
                    }
                }
                catch (Exception e)
                {
                    Global.LogError($"DynamicLoadProject error: {e}");
                }
            });
        }

        /// <summary>
        /// Reconciles both lists with the drive sync result. It first waits for in-flight trash
        /// operations, then, behind the re-entrancy flag, optionally runs a fresh remote sync.
        /// Project changes are made on a detached copy (projectList) that replaces ProjectList in
        /// one assignment at the end, so the view sees one collection swap instead of many single
        /// changes. Trash changes go straight to the live collection through the dispatcher. The
        /// finally block re-hooks handlers, clears both flags and hides the overlay, whether
        /// anything was applied or not.
        /// </summary>
        private async Task ApplySyncProjectsResult(bool needSyncData = true)
        {
            try
            {
                // Waits up to about 16 seconds while Global.processingItemsCount is positive, so a
                // move, restore or delete that is still running finishes before its entity is
                // reshuffled here.
                await CheckProcessingItemsCount();
                if (Global.canSyncDriveData && !isApplySyncProjectsResult)
                {
                    isApplySyncProjectsResult = true;
                    canShowLoading = true;
                    if (needSyncData)
                    {
                        await DriveSyncTrigger.Instance.SyncProjects();
                    }

                    // Ends any inline rename on the current menu project before entries start
                    // moving between lists.
                    SetRenameProject(false);
                    var projectList = ProjectList.ToList();

                    //update drive the project list 
                    if (DriveSyncTrigger.Instance.SyncProjectsResult != null)
                    {
                        var projectNameList = new List<string>();

                        // refresh WaitingDownloadingItems
                        var waitingDownloadingItems = DriveSyncTrigger.Instance.SyncProjectsResult.WaitingDownloadItems;
                        // Adds each drive-only project that is not already listed as a drive
                        // entry. If a local project with the same name exists (via
                        // projectSetting.GetProject), the drive item is not added; its name is
                        // collected for automatic renaming instead. Example: drive item "Demo"
                        // plus a local "Demo" leaves the list unchanged and puts "Demo" into
                        // projectNameList.
                        foreach (var driveProject in waitingDownloadingItems)
                        {
                            var waitingDownloadProject = projectList.FirstOrDefault(p => p.ProjectName == driveProject.ProjectName && p.FromDrive == true);
                            if (waitingDownloadProject == null)
                            {
                                var driveLocalProject = projectSetting.GetProject(driveProject.ProjectName);
                                if (driveLocalProject == null)
                                {
                                    projectList.Add(driveProject);
                                }
                                else
                                {
                                    // Exist the item in Drive and local project directory, be sure rename it later.
                                    projectNameList.Add(driveProject.ProjectName);
                                }
                            }
                        }

                        // Remove the removed items.
                        int itemCount = projectList.Count;
                        // Walks backwards so that RemoveAt does not shift indexes still to be
                        // visited. Only drive-only entries (FromDrive) are checked. One that no
                        // longer appears among the waiting downloads is dropped, and local entries
                        // are not touched.
                        for (int i = itemCount - 1; i >= 0; i--)
                        {
                            var item = projectList[i];
                            if (item != null && item.FromDrive)
                            {
                                var waitingDownloadProject = waitingDownloadingItems.FirstOrDefault(p => p.ProjectName == item.ProjectName && p.FromDrive == true);
                                if (waitingDownloadProject == null)
                                {
                                    //the project item was deleted from drive, so remove it from project list
                                    projectList.RemoveAt(i);
                                }
                            }
                        }

                        // AutoRenameProjectList takes an owner window, so it runs on the
                        // dispatcher. The owner is the center panel when that is visible,
                        // otherwise the main studio window found by its title.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Rename the project name if there is a duplicated project name
                            var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                            projectSetting.AutoRenameProjectList(owner, projectNameList, true);
                        });
                        
                        // synchronize item status
                        var dicSyncItemsStatus = DriveSyncTrigger.Instance.SyncProjectsResult.DicSyncItemsStatus;
                        // Copies each reported sync status onto the matching entry, except entries
                        // with InProgress set, whose status is being managed by a transfer still
                        // running.
                        foreach (var projectName in dicSyncItemsStatus.Keys)
                        {
                            var localProject = projectList.FirstOrDefault(p => p.ProjectName == projectName);
                            if (localProject != null && !localProject.InProgress)
                            {
                                localProject.SyncProjectStatus = dicSyncItemsStatus[projectName];
                            }
                        }

                        // If the project in sync list, but in trashbin list
                        foreach (var syncItem in DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo)
                        {
                            // A sync record whose item is present on the drive means the project
                            // is live. If the project still sits in the local trash, it is taken
                            // out, flagged IsTrash false, saved, and added back to the working
                            // list.
                            if (DriveSyncTrigger.Instance.ItemInDrive(syncItem))
                            {
                                var trashProject = TrashList.FirstOrDefault(p => p.LocalItemID == syncItem.LocalItemID) as ProjectEntityModel;
                                if (trashProject != null)
                                {
                                    Application.Current.Dispatcher.Invoke(() => 
                                        {
                                            TrashList.Remove(trashProject);
                                        });
                                    trashProject.IsTrash = false;
                                    trashProject.Serialize(false);
                                    projectList.Add(trashProject);
                                }
                            }
                        }

                        // Projects the sync marks for trashing leave the working list, are flagged
                        // and saved as trash, and are appended to the trash on the UI thread.
                        var needTrashItems = DriveSyncTrigger.Instance.SyncProjectsResult.NeedTrashItems;
                        foreach (var trashName in needTrashItems)
                        {
                            var removeProject = projectList.FirstOrDefault(p => p.ProjectName == trashName);
                            if (removeProject != null)
                            {
                                projectList.Remove(removeProject);
                                removeProject.IsTrash = true;
                                removeProject.Serialize(false);
                                Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        TrashList.Add(removeProject);
                                    });
                            }
                        }

                        // Items removed from the drive for good. Each is looked up by name in the
                        // working list first, then by LocalItemID in the trash. In both cases its
                        // folder is queued for deletion and its name is dropped from the sync and
                        // upload caches.
                        var needRemoveItems = DriveSyncTrigger.Instance.SyncProjectsResult.NeedRemovedItems;
                        foreach (var removeItem in needRemoveItems)
                        {
                            var removeProject = projectList.FirstOrDefault(p => p.ProjectName == removeItem);
                            if (removeProject != null)
                            {
                                projectList.Remove(removeProject);
                                DeleteList.Add(removeProject.ProjectLocation);
                                DriveCacheInfoManager.Instance.RemoveFromSyncList(removeProject.ProjectName);
                                DriveCacheInfoManager.Instance.RemoveFromUploadList(removeProject.ProjectName);
                            }
                            else
                            {
                                removeProject = TrashList.FirstOrDefault(p => p.LocalItemID == removeItem) as ProjectEntityModel;
                                if (removeProject != null)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            TrashList.Remove(removeProject);
                                        });
                                    DeleteList.Add(removeProject.ProjectLocation);
                                    DriveCacheInfoManager.Instance.RemoveFromSyncList(removeProject.ProjectName);
                                    DriveCacheInfoManager.Instance.RemoveFromUploadList(removeProject.ProjectName);
                                }
                            }
                        }
                        // Started once after all removals are queued. If an earlier run is still
                        // busy, the new paths stay in DeleteList until a later start.
                        this.StartDeleteDirectoryWorker();
                    }

                    // A single swap of the bound collection. It must run on the UI thread because
                    // the view is bound to ProjectList.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ProjectList = new ObservableCollection<ProjectEntityModel>(projectList);
                    });
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"ApplySyncProjectsResult error: {ex}");
            }
            finally
            {
                //Any synchronous result must be processed, otherwise data exceptions occur
                RegisterEventProjectEntity();
                // The re-hook just above is needed because the swapped-in collection can hold
                // entities that were never subscribed, such as drive-only items taken from the
                // sync result.
                canShowLoading = false;
                isApplySyncProjectsResult = false;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Global.ShowLoading(false);
                });
            }
        }
        #endregion

        #region subscribe global event
        /// <summary>
        /// Single entry point for global events; each branch handles one command type. Branches
        /// that need a reconciliation start it on a thread-pool task, so the publisher is not held
        /// up while the drive is queried.
        /// </summary>
        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            if (args != null)
            {
                if (args.CommandType == EnumCommandType.ProjectLocationChanged)
                {
                    // Re-published as a separate event, which the code that reloads projects from
                    // the new folder handles.
                    Global.Publish(new GlobalEventArgs(EnumCommandType.LoadedProjectsFromNewLocation, null));
                }
                else if (args.CommandType == EnumCommandType.AutoSaveProject)
                {
                    // Auto-save is refused with a modal error when Global.CanUseProjectLocation
                    // says the location cannot be used; the message is about disk space. Otherwise
                    // the option name passed in Parameters tells the settings model what to save.
                    if (!Global.CanUseProjectLocation())
                    {
                        var errorMessageBox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.NoEnoughDiskSpaceForProjects);
                        errorMessageBox.yesBtn.Text = Lang.OKTest;
                        errorMessageBox.ShowDialog();
                    }
                    else
                    {
                        string optionName = args.Parameters as string;
                        projectSetting.SaveProjectListSettings(optionName);
                    }
                }
                else if (args.CommandType == EnumCommandType.LanguageChanged)
                {
                    // Each assignment goes through SetProperty, which raises the change
                    // notification for that label.
                    Rename = Lang.Rename;
                    Duplicate = Lang.Duplicate;
                    Format = Lang.Format;
                    MoveToTrash = Lang.MoveToTrash;
                    DeleteText = Lang.DeleteText;
                    Recover = Lang.Recover;
                    ExportText = Lang.export;

                    OnPropertyChanged("UploadMenuItemHeader");
                    OnPropertyChanged("DownloadMenuItemHeader");
                }
                else if(args.CommandType == EnumCommandType.SyncProjectsCommand)
                {
                    // Applies the result the sync trigger already holds without starting another
                    // remote sync.
                    Task.Run(async () =>
                        {
                            await ApplySyncProjectsResult(false);
                        });
                }
                else if (args.CommandType == EnumCommandType.StartSyncDriveItem)
                {
                    // Marks the named project busy. The InProgress flag also keeps
                    // ApplySyncProjectsResult from overwriting its status while the transfer runs.
                    string projectName = args.Parameters as string;
                    if (projectName != null)
                    {
                        var sprojectItem = ProjectList.FirstOrDefault(p => p.ProjectName == projectName);
                        if (sprojectItem != null)
                        {
                            sprojectItem.InProgress = true;
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.FinishSyncDriveItem)
                {
                    // DynamicLoadProject runs first and may replace the entry with a new instance.
                    // The lookup afterwards therefore finds and updates the current object, not
                    // the replaced one.
                    string projectName = args.Parameters as string;
                    if (projectName != null)
                    {
                        // Dynamic reload project data.
                        DynamicLoadProject(projectName);
                        var fprojectItem = ProjectList.FirstOrDefault(p => p.ProjectName == projectName);
                        if (fprojectItem != null)
                        {
                            fprojectItem.InProgress = false;
                            fprojectItem.SyncProjectStatus = EnumSyncItemStatus.Sync;
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.SyncDriveItemFailed)
                {
                    // A failed transfer only clears the progress flag; the entry keeps the sync
                    // status it had.
                    string projectName = args.Parameters as string;
                    if (projectName != null)
                    {
                        var failedProjectItem = ProjectList.FirstOrDefault(p => p.ProjectName == projectName);
                        if(failedProjectItem != null)
                        {
                            failedProjectItem.InProgress = false;
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.RenameSyncProjectByDrive)
                {
                    // Parameters is [old name, new name]. Only entries that are not drive-only are
                    // renamed, and setting ProjectName fires ProjectEntity_PropertyChanged, which
                    // moves the folder.
                    var paramsList = args.Parameters as List<string>;
                    if (paramsList != null && paramsList.Count >= 2)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var renameProject = ProjectList.FirstOrDefault(p => p.ProjectName == paramsList[0]);
                            if (renameProject != null && !renameProject.FromDrive)
                            {
                                renameProject.ProjectName = paramsList[1];
                            }
                        });
                    }
                }
                else if (args.CommandType == EnumCommandType.LoadDownloadProjectList || args.CommandType == EnumCommandType.LoadDuplicatedProjectList)
                {
                    // Loads each listed project from disk. The second argument tells
                    // DynamicLoadByProjectName whether the list came from duplication. Trash
                    // projects go to the trash. Otherwise any entry with the same name is replaced
                    // and the loaded copy is marked synced.
                    if (args.Parameters != null)
                    {
                        var paramsList = args.Parameters as List<string>;
                        if (paramsList != null)
                        {
                            foreach (var projectName in paramsList)
                            {
                                if (!string.IsNullOrEmpty(projectName))
                                {
                                    var loadProject = projectSetting.DynamicLoadByProjectName(projectName, args.CommandType == EnumCommandType.LoadDuplicatedProjectList? true : false);
                                    if (loadProject != null)
                                    {
                                        if (loadProject.IsOnboardProject)
                                        {
                                            Global.LogError("This is Onboarding project, so ignored...");
                                        }

                                        if (loadProject.IsTrash)
                                        {
                                            Global.LogWarning("This project is trash project, so add it to trash list.");
                                            TrashList.Add(loadProject);
                                            return;
                                        }

                                        ProjectEntityModel sameProjectItem = ProjectList.FirstOrDefault(p => p.ProjectName == projectName);
                                        if (sameProjectItem != null)
                                        {
                                            ProjectList.Remove(sameProjectItem);
                                        }

                                        loadProject.SyncProjectStatus = EnumSyncItemStatus.Sync;
                                        ProjectList.Add(loadProject);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.LoadShareWithProjectList)
                {
                    // Projects shared in from elsewhere. Names already listed are skipped, and so
                    // are onboarding projects. A ProjectID that clashes with an existing one is
                    // replaced by a new GUID so IDs stay unique. The entry is appended with Upload
                    // status.
                    if (args.Parameters != null)
                    {
                        var paramsList = args.Parameters as List<string>;
                        if (paramsList != null)
                        {
                            foreach (var projectName in paramsList)
                            {
                                if (!string.IsNullOrEmpty(projectName))
                                {
                                    var sameProjectItem = ProjectList.FirstOrDefault(p => p.ProjectName == projectName);
                                    if (sameProjectItem != null)
                                    {
                                        Global.LogWarning("The project name has been exist, so ignored...");
                                    }
                                    else
                                    {
                                        var loadProject = projectSetting.DynamicLoadByProjectName(projectName);
                                        if (loadProject != null)
                                        {
                                            if (loadProject.IsOnboardProject)
                                            {
                                                Global.LogError("This is Onboarding project, so ignored...");
                                                continue;
                                            }

                                            if (projectSetting.HasProjectID(loadProject.ProjectID))
                                            {
                                                loadProject.ProjectID = GenerateProjectID();
                                            }

                                            if (loadProject.IsTrash)
                                            {
                                                Global.LogWarning("This project is trash project, so add it to trash list.");
                                                TrashList.Add(loadProject);
                                                return;
                                            }

                                            loadProject.SyncProjectStatus = EnumSyncItemStatus.Upload;
                                            ProjectList.Add(loadProject);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.LoginToDriveFailed)
                {
                    // A failed drive login switches the drive feature off, tells the view to
                    // re-read it, and hides any loading overlay left by a pending sync.
                    Global.EnableDriveFeature = false;
                    OnPropertyChanged("EnableDriveFeature");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Global.ShowLoading(false);
                    });
                }
                else if (args.CommandType == EnumCommandType.TrashRecordingItem)
                {
                    // Replaces any trash entry with the same LocalItemID, so a recording appears
                    // in the trash only once.
                    var recordingItem = args.Parameters as RecordingData;
                    if (recordingItem != null)
                    {
                        var oldTrashItem = TrashList.FirstOrDefault(p => p.LocalItemID == recordingItem.LocalItemID);
                        if (oldTrashItem != null)
                        {
                            TrashList.Remove(oldTrashItem);
                        }
                        TrashList.Add(recordingItem);
                    }
                }
                else if(args.CommandType == EnumCommandType.RefreshTrashListCommand)
                {
                    // Reloads the trash from the drive's current trash listing without running a
                    // new remote sync first.
                    Task.Run(async () =>
                    {
                        await ReLoadTrashList();
                    });
                }
                else if (args.CommandType == EnumCommandType.RefreshDriveFeature)
                {
                    OnPropertyChanged("EnableDriveFeature");
                }
            }
        }
        #endregion

        #region operate project item
        /// <summary>
        /// Shows the overlay only while a sync is pending, so a view opened during the startup sync
        /// shows that it is waiting.
        /// </summary>
        private void OnCommand_ProjectManageViewLoaded(object obj)
        {
            if (canShowLoading)
            {
                Global.ShowLoading(true);
            }
        }

        /// <summary>
        /// Context-menu handler: remembers the project by ID for the commands that follow, picks
        /// the menu items that apply, and opens the menu. With the drive on, Download status shows
        /// only Download and hides local actions; None shows Upload; other statuses such as Sync
        /// show neither but keep local actions. Without the drive only local actions appear.
        /// </summary>
        private void OnCommand_ProjectItemMore(object obj) 
        {
            var sProject = obj as ProjectEntityModel;
            CurrentRelatedProjectID =  sProject?.ProjectID;
            CurrentProject = sProject;
            if (sProject != null)
            {
                if (Global.EnableDriveFeature)
                {
                    DownloadMenuItemVisiblity = sProject.SyncProjectStatus == EnumSyncItemStatus.Download ? Visibility.Visible : Visibility.Collapsed;
                    UploadMenuItemVisiblity = sProject.SyncProjectStatus == EnumSyncItemStatus.None ? Visibility.Visible : Visibility.Collapsed;
                    LocalProjectMenuItemVisiblity = sProject.SyncProjectStatus == EnumSyncItemStatus.Download ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    DownloadMenuItemVisiblity = Visibility.Collapsed;
                    UploadMenuItemVisiblity = Visibility.Collapsed;
                    LocalProjectMenuItemVisiblity = Visibility.Visible;
                }
            }
            // CurrentRelatedProjectID was just set, so this ends any inline rename on the project
            // the menu is opening for.
            SetRenameProject(false);
            // The IsOpenMenuProject setter raises nothing, so SetProperty with the explicit
            // property name is used to notify the view.
            SetProperty(ref _isOpenMenuProject, true, "IsOpenMenuProject");
        }

        /// <summary>
        /// Opens the trash item menu; the same explicit notification is needed as for the project
        /// menu.
        /// </summary>
        private void OnCommand_TrashItemMore() 
        {
            SetProperty(ref _isOpenMenuTrash, true, "IsOpenMenuTrash");
        }

        /// <summary>
        /// Refuses to create a project when the project location cannot be used. Otherwise it
        /// creates the project and opens it at once.
        /// </summary>
        private void OnCommand_CreateProject()
        {
            if (!Global.CanUseProjectLocation())
            {
                var errorMessageBox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.NoEnoughDiskSpaceForProjects);
                errorMessageBox.yesBtn.Text = Lang.OKTest;
                errorMessageBox.ShowDialog();
            }
            else
            {
                // CreateProjectItem appends and saves the new project. The OpenProject event then
                // opens it in the editor.
                var project = CreateProjectItem();
                OnProjectEventHandler(this, new Dictionary<string, ProjectEntityModel>() { { "OpenProject", project } });
            }
        }

        /// <summary>
        /// Duplicates the menu project. A drive-linked project also has its copy uploaded, but only
        /// after a fresh drive listing confirms that the original still exists remotely; otherwise
        /// a notice is shown and nothing is copied. The finally block clears the original's
        /// progress flag on every exit.
        /// </summary>
        private async void OnCommand_DuplicateProject(object obj)
        {
            ProjectEntityModel sProject = null;
            try
            {
                if (!Global.CanUseProjectLocation())
                {
                    var errorMessageBox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.NoEnoughDiskSpaceForProjects);
                    errorMessageBox.yesBtn.Text = Lang.OKTest;
                    errorMessageBox.ShowDialog();
                    return;
                }

                sProject = ProjectList.FirstOrDefault(x => x.ProjectID == CurrentRelatedProjectID);
                if (sProject != null)
                {
                    if (DriveCacheInfoManager.Instance.HasSyncItemInfo(sProject.LocalItemID))
                    {
                        if (Global.ShowDriveSubscribeMessage())
                        {
                            return;
                        }

                        sProject.InProgress = true;
                        // Refreshes the drive listing so the existence check below sees the
                        // current remote state.
                        await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                        var driveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(sProject.ProjectName);
                        if (driveItem == null)
                        {
                            var mainwin = Global.GetWindow("Milerel Presenter Studio");
                            PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                            return;
                        }
                        var duplicatedProject = DuplicateProjectItem(sProject);
                        sProject.InProgress = false;
                        // The copy is uploaded with the sync status DuplicateProjectItem left on
                        // it.
                        await DriveItemsSyncer.Instance.UploadProject(duplicatedProject.ProjectName, duplicatedProject.SyncProjectStatus);
                    }
                    else
                    {
                        DuplicateProjectItem(sProject);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_DuplicateProject error: {ex}");
            }
            finally
            {
                if (sProject != null)
                {
                    sProject.InProgress = false;
                }
            }
        }

        /// <summary>
        /// Opens a project from its list tile. The overlay is shown at once, and the actual open is
        /// deferred so that the click can close the bound popup first.
        /// </summary>
        private void OnCommand_OpenProject(object obj) 
        {
            Global.ShowLoading(true);
            // The background task only provides the delay. The work then runs on the dispatcher at
            // ApplicationIdle priority, after pending input and layout have been processed.
            Task.Factory.StartNew(() =>
            {
                // The following code must be left clicked on the Loading page instead of being cancelled when right-clicking on the project popup
                Thread.Sleep(200);//must be delay to close Binding popup
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        Global.IsOpening = true;//Do not destroy the CommonErrorMessageBox when opening 
                        // obj is the item container from the view, and the project is its Content.
                        if (obj != null && obj is ContentPresenter)
                        {
                            ContentPresenter contentPresenter = obj as ContentPresenter;
                            if (contentPresenter != null)
                            {
                                ProjectEntityModel sProject = contentPresenter.Content as ProjectEntityModel;
                                if (sProject != null)
                                {
                                    // Drive-only projects are downloaded instead of opened: the
                                    // overlay is hidden, the menu ID is set to this project, and
                                    // the download command runs for it.
                                    if (sProject.FromDrive)
                                    {
                                        //it is from drive, so start downloading.
                                        Global.LogWarning("Drive project is not support open directly, so start downloading...");                                        
                                        Global.ShowLoading(false);
                                        CurrentRelatedProjectID =  sProject.ProjectID;                                       
                                        OnCommand_DownloadProject(null);
                                        return;
                                    }

                                    OnProjectEventHandler(this, new Dictionary<string, ProjectEntityModel>() { { "OpenProject", sProject } });

                                    // Projects whose version string is "4.0" still open, but an
                                    // informational dialog is shown after the open event.
                                    if (sProject.ProjectVersion == "4.0")
                                    {
                                        //Open Old Project
                                        var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                                        PresenterMessageBox.Show(owner, null, Lang.Layer_OpenOldProjecMsg, Lang.OKTest);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure the overlay shown at the start is hidden so the view does not
                        // stay blocked.
                        Global.ShowLoading(false);
                        Global.LogError($"OnCommand_OpenProject error: {ex}");
                    }
                }, DispatcherPriority.ApplicationIdle);
            });
        }

        /// <summary>
        /// Full refresh: checks the drive subscription, shows the overlay, then reconciles with a
        /// fresh remote sync. The overlay is hidden in ApplySyncProjectsResult's finally block.
        /// </summary>
        private async void OnCommand_RefreshProjects()
        {
            try
            {
                if (Global.ShowDriveSubscribeMessage())
                {
                    return;
                }
                Global.LogInfo("OnCommand_RefreshProjects...");
                Global.ShowLoading(true);
                await ApplySyncProjectsResult();
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_RefreshProjects error: {ex}");
            }
        }

        #endregion

        #region project trash
        /// <summary>
        /// Shows the trash as a modal child of the main studio window, offset by
        /// OtherWindowTopLeft. Its Loaded handler fills the trash and its Closed handler resyncs
        /// projects.
        /// </summary>
        private void OnCommand_OpenTrashView()
        {
            var owner = Global.GetWindow("Milerel Presenter Studio");
            ProjectTrashWindow trashWindow = new ProjectTrashWindow();
            trashWindow.Owner = owner;
            trashWindow.Left = owner.Left + OtherWindowTopLeft.X;
            trashWindow.Top = owner.Top + OtherWindowTopLeft.Y;
            trashWindow.Loaded += TrashWindow_Loaded;
            trashWindow.Closed += TrashWindow_Closed;
            trashWindow.ShowDialog();
        }

        /// <summary>
        /// Closing the trash may have restored or deleted drive items, so the project list is
        /// resynced when the drive is on.
        /// </summary>
        private void TrashWindow_Closed(object sender, EventArgs e)
        {
            if (Global.EnableDriveFeature)
            {
                OnCommand_RefreshProjects();
            }
        }

        /// <summary>
        /// Detaches itself first so the reload happens once per window. With an expired drive
        /// subscription the trash is shown as already loaded, without a reload.
        /// </summary>
        private async void TrashWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ProjectTrashWindow trashWindow = sender as ProjectTrashWindow;
            try
            {
                if (trashWindow != null)
                {
                    trashWindow.Loaded -= TrashWindow_Loaded;
                    if (!Global.DriveSubscriptionExpired)
                    {
                        TrashLoadingViewVisiblity = Visibility.Visible;
                        await ReLoadTrashList(true);
                        TrashLoadingViewVisiblity = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"TrashWindow_Loaded error: {ex}");
            }
        }

        /// <summary>
        /// Polls once a second while Global.processingItemsCount is positive. tryCount is compared
        /// before it is incremented, so the loop sleeps 16 times (about 16 s). On the 17th check it
        /// gives up and forces the counter to zero, so later waits do not stall on a count that
        /// never fell.
        /// </summary>
        private async Task CheckProcessingItemsCount()
        {
            await Task.Run(() =>
            {
                int tryCount = 0;
                while (Global.processingItemsCount > 0)
                {
                    if (tryCount++ > 15)
                    {
                        Global.processingItemsCount = 0;
                        return;
                    }
                    Thread.Sleep(1000);
                }
            });
        }

        /// <summary>
        /// Rebuilds the trash from the drive. After waiting for in-flight operations it optionally
        /// syncs projects and recordings, downloads the remote trash listing, and then, in one
        /// dispatcher call, reconciles sync records, adds remote trash items, applies permanent
        /// removals and prunes stale entries. The finally block re-hooks handlers for anything
        /// added.
        /// </summary>
        private async Task ReLoadTrashList(bool needSyncData = false)
        {
            try
            {
                await CheckProcessingItemsCount();

                // Nothing happens without the drive feature; the local trash stays as loaded.
                if (Global.EnableDriveFeature)
                {
                    if (!Global.canSyncDriveData)
                    {
                        return;
                    }

                    if (needSyncData)
                    {
                        await DriveSyncTrigger.Instance.SyncProjectsAndRecordings();
                    }

                    // The remote trash listing converted into trash items. A null result skips the
                    // whole reconciliation.
                    var driveTrashList = DriveItemsSyncer.Instance.DownloadTrashListFromDrive(DriveSyncTrigger.Instance.TrashBinItems);
                    if (driveTrashList != null)
                    {
                        // All collection edits run in this one dispatcher call. The nested
                        // Dispatcher.Invoke calls inside it run immediately because they are
                        // already on the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var recordingDataList = RecordingDatasManager.GetRecordingDatas();

                            //Restore local project and item that is not in the trash, and move the items that are in the trash to localTrashList
                            foreach (var syncItem in DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo)
                            {
                                // For each sync record: live on the drive means the item leaves
                                // the trash (projects go back to the list, recordings are restored
                                // through RecordingDatasManager). In the drive's trash bin means
                                // the local project or recording moves into the trash.
                                if (DriveSyncTrigger.Instance.ItemInDrive(syncItem))
                                {
                                    var trashProject = TrashList.FirstOrDefault(p => p.LocalItemID == syncItem.LocalItemID) as ProjectEntityModel;
                                    if (trashProject != null)
                                    {
                                        TrashList.Remove(trashProject);
                                        ProjectList.Add(trashProject);
                                        trashProject.IsTrash = false;
                                        trashProject.Serialize(false);
                                    }

                                    var trashRecordingData = TrashList.FirstOrDefault(p => p.LocalItemID == syncItem.LocalItemID) as RecordingData;
                                    if (trashRecordingData != null)
                                    {
                                        RecordingDatasManager.RecoverByData(trashRecordingData);
                                        TrashList.Remove(trashRecordingData);
                                    }
                                }
                                else if (DriveSyncTrigger.Instance.ItemInTrashBin(syncItem))
                                {
                                    var removedProject = ProjectList.FirstOrDefault(p => p.LocalItemID == syncItem.LocalItemID);
                                    if (removedProject != null)
                                    {
                                        ProjectList.Remove(removedProject);
                                        removedProject.IsTrash = true;
                                        removedProject.Serialize(false);
                                        TrashList.Add(removedProject);
                                    }

                                    // recordingDataList was read before the loop, so the entry is
                                    // still available after DeleteById and can be added to the
                                    // trash. It replaces any older trash entry with the same
                                    // LocalItemID.
                                    var removedRecordingData = recordingDataList.FirstOrDefault(p => p.LocalItemID == syncItem.LocalItemID);
                                    if (removedRecordingData != null)
                                    {
                                        RecordingDatasManager.DeleteById(removedRecordingData.Id);
                                        var oldTrashItem = TrashList.FirstOrDefault(p => p.LocalItemID == syncItem.LocalItemID) as RecordingData;
                                        if (oldTrashItem != null)
                                        {
                                            TrashList.Remove(oldTrashItem);
                                        }
                                        TrashList.Add(removedRecordingData);
                                    }
                                }
                            }


                            // Remote trash items not already present locally, matched by
                            // LocalItemID, are added so that trash held only on the drive shows
                            // up.
                            foreach (var driveTrashItem in driveTrashList)
                            {
                                var oldTrashItem = TrashList.FirstOrDefault(p => p.LocalItemID == driveTrashItem.LocalItemID);
                                if (oldTrashItem == null)
                                {
                                    TrashList.Add(driveTrashItem);
                                }
                            }

                            // Same permanent-removal handling as in ApplySyncProjectsResult, but
                            // applied to the live collections.
                            var needRemoveItems = DriveSyncTrigger.Instance.SyncProjectsResult.NeedRemovedItems;
                            foreach (var removeItem in needRemoveItems)
                            {
                                var removeProject = ProjectList.FirstOrDefault(p => p.ProjectName == removeItem);
                                if (removeProject != null)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ProjectList.Remove(removeProject);
                                    });
                                    DeleteList.Add(removeProject.ProjectLocation);
                                    DriveCacheInfoManager.Instance.RemoveFromSyncList(removeProject.ProjectName);
                                    DriveCacheInfoManager.Instance.RemoveFromUploadList(removeProject.ProjectName);
                                }
                                else
                                {
                                    removeProject = TrashList.FirstOrDefault(p => p.LocalItemID == removeItem) as ProjectEntityModel;
                                    if (removeProject != null)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            TrashList.Remove(removeProject);
                                        });
                                        DeleteList.Add(removeProject.ProjectLocation);
                                        DriveCacheInfoManager.Instance.RemoveFromSyncList(removeProject.ProjectName);
                                        DriveCacheInfoManager.Instance.RemoveFromUploadList(removeProject.ProjectName);
                                    }
                                }
                            }
                            this.StartDeleteDirectoryWorker();


                            //remove not existent drive items and files from trash list
                            var deleteNamelist = new List<string>();
                            // Recordings the sync marks for removal: their sync record and trash
                            // ID are dropped and their trash entry is removed. Their video,
                            // thumbnail and preview files are collected here and deleted after the
                            // loop.
                            if (DriveSyncTrigger.Instance.SyncRecordingsResult != null)
                            {
                                var needRemoveRecordingIds = DriveSyncTrigger.Instance.SyncRecordingsResult.NeedRemovedItems;
                                foreach (var id in needRemoveRecordingIds)
                                {
                                    var removeItem = recordingDataList.FirstOrDefault(p => p.Id.ToString() == id);
                                    if (removeItem != null)
                                    {
                                        DriveCacheInfoManager.Instance.RemoveFromSyncList(removeItem.Id.ToString());
                                        deleteNamelist.Add(removeItem.FilePath);
                                        deleteNamelist.Add(removeItem.ThumbnailFile);
                                        deleteNamelist.Add(removeItem.PreviewThumbnailFile);
                                        RecordingDatasManager.RemoveFromTrashId(new List<long> { removeItem.Id });
                                        var oldTrashItem = TrashList.FirstOrDefault(item => item.LocalItemID == removeItem.LocalItemID) as RecordingData;
                                        if (oldTrashItem != null)
                                        {
                                            TrashList.Remove(oldTrashItem);
                                        }
                                    }
                                }
                            }
                            foreach (var file in deleteNamelist)
                            {
                                File.Delete(file);
                            }
                            deleteNamelist = null;

                            // Dynamically clear trashes
                            var itemCount = TrashList.Count;
                            // Walks backwards so removal is safe. Trash projects that have a drive
                            // status other than None but are no longer in the remote trash bin are
                            // dropped from the local trash. Local-only projects (None) stay.
                            for (int i = itemCount - 1; i >= 0; i--)
                            {
                                var tItem = TrashList[i] as ProjectEntityModel;
                                if (tItem != null)
                                {
                                    if (tItem.SyncProjectStatus != EnumSyncItemStatus.None && !DriveSyncTrigger.Instance.ProjectInTrashbin(tItem.ProjectName))
                                    {
                                        TrashList.Remove(tItem);
                                    }
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"ReLoadTrashList error: {ex}");
            }
            finally
            {
                // Re-hooks handlers for entities added during the reconciliation, including after
                // a failure.
                RegisterEventProjectEntity();
            }
        }

        /// <summary>
        /// Opens the drive window as a modal child of the main studio window, after the
        /// subscription check.
        /// </summary>
        private void OnCommand_MilerelDrive()
        {
            if (Global.ShowDriveSubscribeMessage())
            {
                return;
            }

            var owner = Global.GetWindow("Milerel Presenter Studio");
            MilerelDriveWindow driveWindow = new MilerelDriveWindow();
            driveWindow.Owner = owner;
            driveWindow.Left = owner.Left + OtherWindowTopLeft.X;
            driveWindow.Top = owner.Top + OtherWindowTopLeft.Y;
            driveWindow.ShowDialog();
        }

        /// <summary>
        /// Uploads the menu project with its current sync status. Onboarding projects are refused
        /// and only logged. Names containing characters Global.HasInvalidCharacters rejects are
        /// refused with a dialog, because the project name becomes part of the remote path.
        /// </summary>
        private async void OnCommand_UploadProject(object obj)
        {
            if (Global.ShowDriveSubscribeMessage())
            {
                return;
            }

            try
            {
                Global.LogInfo($"OnCommand_UploadProject...");
                var uploadItem = ProjectList.FirstOrDefault(x => x.ProjectID == CurrentRelatedProjectID);
                if (uploadItem != null)
                {
                    if (uploadItem.IsOnboardProject)
                    {
                        Global.LogError("OnboardProject can not upload to drive...");
                        return;
                    }

                    if (Global.HasInvalidCharacters(uploadItem.ProjectName))
                    {
                        Global.LogError(uploadItem.ProjectName + " has invalid characters, so ignored...");
                        var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                        PresenterMessageBox.Show(owner, Lang.RenameFailedTitle, Lang.InvalidCharacterMesssage, Lang.OkayText);
                        return;
                    }

                    await DriveItemsSyncer.Instance.UploadProject(uploadItem.ProjectName, uploadItem.SyncProjectStatus);
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_UploadProject error: {ex}");
            }
        }

        /// <summary>
        /// Downloads the menu project. A fresh drive listing must still contain it; otherwise a
        /// notice is shown and nothing is transferred. The finally block clears the progress flag
        /// on every path.
        /// </summary>
        private async void OnCommand_DownloadProject(object obj)
        {
            ProjectEntityModel downloadItem = null;
            try
            {
                if (Global.ShowDriveSubscribeMessage())
                {
                    return;
                }

                downloadItem = ProjectList.FirstOrDefault(x => x.ProjectID == CurrentRelatedProjectID);
                if (downloadItem != null)
                {
                    downloadItem.InProgress = true;
                    await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                    var driveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(downloadItem.ProjectName);
                    if (driveItem == null)
                    {
                        var mainwin = Global.GetWindow("Milerel Presenter Studio");
                        PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                        return;
                    }

                    await DriveItemsSyncer.Instance.DownloadProject(downloadItem.ProjectName);

                    // Replaces the list entry with the downloaded project, so its scenes and paths
                    // come from the local copy.
                    DynamicLoadProject(downloadItem.ProjectName);
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_UploadProject error: {ex}");
            }
            finally
            {
                if (downloadItem != null)
                {
                    downloadItem.InProgress = false;
                }
            }
        }

        #endregion

        #region operate trash item
        /// <summary>
        /// Starts an inline rename on the menu project, unless the project location cannot be used.
        /// </summary>
        private void OnCommand_RenameProject(object obj)
        {
            if (!Global.CanUseProjectLocation())
            {
                var errorMessageBox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.NoEnoughDiskSpaceForProjects);
                errorMessageBox.yesBtn.Text = Lang.OKTest;
                errorMessageBox.ShowDialog();
            }
            else
            {
                SetRenameProject(true);
            }
        }

        /// <summary>
        /// Turns inline rename editing on or off for the menu project. Only when turning it on is a
        /// drive-linked project put through the subscription check. Onboarding projects use the
        /// separate localized-name edit flag, whose change handler validates against the onboarding
        /// title.
        /// </summary>
        private void SetRenameProject(bool isEdit)
        {
            var sProject = ProjectList.FirstOrDefault(x => x.ProjectID == CurrentRelatedProjectID);
            if (sProject != null)
            {
                if (isEdit)
                {
                    if (DriveCacheInfoManager.Instance.HasSyncItemInfo(sProject.LocalItemID) || sProject.FromDrive)
                    {
                        if (Global.ShowDriveSubscribeMessage())
                        {
                            return;
                        }
                    }
                }
                if (!sProject.IsOnboardProject)
                {
                    sProject.IsEditProjectName = isEdit;
                }
                else
                {
                    sProject.IsEditProjectNameForLang = isEdit;
                }
            }
        }

        /// <summary>
        /// Moves the menu project to the trash after confirmation. A drive-linked project is first
        /// deleted on the drive, once a fresh listing confirms it exists there. The counter raise,
        /// the early-return paths and the finally block together keep Global.processingItemsCount
        /// balanced.
        /// </summary>
        private async void OnCommand_MoveToTrash()
        {
            ProjectEntityModel item = null;
            try
            {
                item = ProjectList.FirstOrDefault(x => x.ProjectID == CurrentRelatedProjectID);
                if (item != null)
                {
                    // Raised before any await so that a concurrent reconciliation waits in
                    // CheckProcessingItemsCount. The finally block lowers it again on every exit,
                    // including the early returns.
                    Global.processingItemsCount++;

                    if (DriveCacheInfoManager.Instance.HasSyncItemInfo(item.LocalItemID) || item.FromDrive)
                    {
                        if (Global.ShowDriveSubscribeMessage())
                        {
                            return;
                        }
                    }
                    PresenterMessageBoxResult result = PresenterMessageBoxResult.OK;
                    // The confirmation is skipped once the user has opted out. The checkbox result
                    // is written to settings only when it differs from the stored value.
                    if (!Settings.Default.DontShowMessageMoveToTrash)
                    {
                        var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                        bool askMeNextTimeBox = Settings.Default.DontShowMessageMoveToTrash;
                        result = PresenterMessageBox.Show(owner, Lang.Delete_the_project_tips, Lang.Delete_the_project_msg, Lang.CancelText, Lang.OkayText, PresenterMessageBoxButton.OKCancel, PresenterMessageBoxImage.Question,
                            Visibility.Visible, Lang.DontShowAgain, out askMeNextTimeBox);
                        if (Settings.Default.DontShowMessageMoveToTrash != askMeNextTimeBox)
                        {
                            Settings.Default.DontShowMessageMoveToTrash = askMeNextTimeBox;
                            Settings.Default.Save();
                        }
                    }

                    if (result == PresenterMessageBoxResult.OK)
                    {
                        // On the drive side the remote item is deleted first. If a fresh listing
                        // no longer contains it, a notice is shown and nothing changes locally.
                        if (Global.EnableDriveFeature && (DriveCacheInfoManager.Instance.HasSyncItemInfo(item.LocalItemID) || item.FromDrive))
                        {
                            item.InProgress = true;
                            await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                            var driveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(item.ProjectName);
                            if (driveItem == null)
                            {
                                var mainwin = Global.GetWindow("Milerel Presenter Studio");
                                PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                                return;
                            }
                            await WebdavLib.Instance.Delete(driveItem.Href);
                        }

                        item.IsTrash = true;
                        item.IsOpen = false;
                        ProjectList.Remove(item);

                        // Onboarding projects and drive-only (Download) projects leave the list
                        // without entering the trash.
                        if (!item.IsOnboardProject)
                        {
                            if (item.SyncProjectStatus != EnumSyncItemStatus.Download)
                            {
                                TrashList.Add(item);
                            }
                        }
                        // Drive-only entries are not written to disk; all others are saved with
                        // their new trash flag.
                        if (!item.FromDrive)
                        {
                            item.Serialize(false);
                        }
                        // Raised after the removal, so listeners receive a project already flagged
                        // as trash and closed.
                        OnProjectEventHandler(this, new Dictionary<string, ProjectEntityModel>() { { "CloseProject", item } });
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_MoveToTrash error: {ex}");
            }
            finally
            {
                if (item != null)
                {
                    item.InProgress = false;
                    Global.processingItemsCount--;
                }
            }
        }

        /// <summary>
        /// Restores the selected trash item. Projects go back to the list, or, for drive-only
        /// items, come back through a full reconciliation. Recordings are restored through
        /// RecordingDatasManager and announced, or brought back by a recordings sync. Drive-linked
        /// items are first moved out of the remote trash bin, after checking that they still exist
        /// there.
        /// </summary>
        private async void OnCommand_ReturnFromTrash()
        {
            ProjectEntityModel item = null;
            try
            {
                
                var trashLocalItem = TrashList.FirstOrDefault(x => x.IsSelected == true);                
                item = trashLocalItem as ProjectEntityModel;

                if (item != null)
                {
                    Global.processingItemsCount++;

                    if (DriveCacheInfoManager.Instance.HasSyncItemInfo(item.LocalItemID) || item.FromDrive)
                    {
                        if (Global.ShowDriveSubscribeMessage())
                        {
                            return;
                        }

                        await DriveSyncTrigger.Instance.RefreshOnlyTrashBinItems();
                        var trashItem = DriveSyncTrigger.Instance.GetTrashbinItem(item.ProjectName);
                        if (trashItem == null)
                        {
                            var mainwin = Global.GetWindow("Milerel Presenter Studio");
                            PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                            return;
                        }
                    }

                    // Selection moves one row up after the removal. Example: restoring index 3
                    // selects 2; restoring index 0 selects 0 if items remain, or -1 once the trash
                    // is empty.
                    int newIndex = SelectedTrashIndex - 1;
                    if (!item.IsOnboardProject)
                    {
                        if (Global.EnableDriveFeature)
                        {
                            item.InProgress = true;
                            // Items known to the drive are moved from the remote trash bin to
                            // their restore location before any local state changes.
                            if (item.SyncProjectStatus != EnumSyncItemStatus.None)
                            {
                                await DriveSyncTrigger.Instance.RefreshOnlyTrashBinItems();
                                var trashItem = DriveSyncTrigger.Instance.GetTrashbinItem(item.ProjectName);
                                if (trashItem == null)
                                {
                                    var mainwin = Global.GetWindow("Milerel Presenter Studio");
                                    PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                                    return;
                                }
                                var restoreUrl = DriveURLHelper.GetRestoreBaseUrl(WebdavLib.Instance.UserName, item.ProjectName);
                                //Move canot use file path to specified directory(includes current filename)
                                await WebdavLib.Instance.MovePath(DriveURLHelper.HostServer.TrimEnd('/') + trashItem.Href, restoreUrl);
                            }

                            item.IsTrash = false;
                            TrashList.Remove(item);
                            // Drive-only items are not added directly. A full reconciliation
                            // brings them back from the drive result instead.
                            if (item.SyncProjectStatus != EnumSyncItemStatus.Download)
                            {
                                ProjectList.Add(item);
                            }
                            else
                            {
                                await ApplySyncProjectsResult();
                            }
                        }
                        else
                        {
                            item.IsTrash = false;
                            TrashList.Remove(item);
                            ProjectList.Add(item);
                        }
                    }
                    SelectedTrashIndex = (newIndex >= 0 || TrashList.Count <= 0) ? newIndex : 0;
                    // Saves the restored flag; onboarding items skip the list move above but are
                    // still saved.
                    item.Serialize(false);
                }
                else
                {
                    // Recording branch. The project counter is untouched here because item is
                    // null.
                    var recordingItem = trashLocalItem as RecordingData;
                    if (recordingItem != null)
                    {
                        WebDAVClient.Model.Item trashItem = null;
                        if (DriveCacheInfoManager.Instance.HasSyncItemInfo(recordingItem.LocalItemID) || recordingItem.FromDrive)
                        {
                            if (Global.ShowDriveSubscribeMessage())
                            {
                                return;
                            }

                            await DriveSyncTrigger.Instance.RefreshOnlyTrashBinItems();
                            trashItem = DriveSyncTrigger.Instance.GetTrashbinItem(recordingItem);
                            if (trashItem == null)
                            {
                                var mainwin = Global.GetWindow("Milerel Presenter Studio");
                                PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                                return;
                            }
                        }

                        int newIndex = SelectedTrashIndex - 1;
                        if (Global.EnableDriveFeature)
                        {
                            // The remote move needs trashItem, which is only fetched above when
                            // the recording is drive-linked.
                            if ((trashItem != null && DriveCacheInfoManager.Instance.HasSyncItemInfo(recordingItem.LocalItemID)) || recordingItem.FromDrive)
                            {
                                var restoreUrl = DriveURLHelper.GetRestoreBaseUrl(WebdavLib.Instance.UserName, trashItem.DisplayName);
                                await WebdavLib.Instance.MovePath(DriveURLHelper.HostServer.TrimEnd('/') + trashItem.Href, restoreUrl);
                            }

                            recordingItem.IsTrash = false;
                            TrashList.Remove(recordingItem);
                            // Recordings with local data are restored and announced through
                            // RecoverRecordingItems. Drive-only ones are brought back by a
                            // recordings sync.
                            if (recordingItem.SyncItemStatus != EnumSyncItemStatus.Download)
                            {
                                RecordingDatasManager.RecoverByData(recordingItem);
                                Global.Publish(new GlobalEventArgs(EnumCommandType.RecoverRecordingItems, new List<RecordingData> { recordingItem }));
                            }
                            else
                            {
                                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncRecordingsCommand, null));
                            }
                        }
                        else
                        {
                            recordingItem.IsTrash = false;
                            TrashList.Remove(recordingItem);
                            RecordingDatasManager.RecoverByData(recordingItem);
                            Global.Publish(new GlobalEventArgs(EnumCommandType.RecoverRecordingItems, new List<RecordingData> { recordingItem }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_ReturnFromTrash error: {ex}");
            }
            finally
            {
                if (item != null)
                {
                    item.InProgress = false;
                    Global.processingItemsCount--;
                }
            }
        }

        /// <summary>
        /// Deletes the selected trash item permanently after a Yes/No dialog owned by the trash
        /// window. Drive-linked items are deleted from the remote trash bin first; project folders
        /// go to the background delete queue; recording files are deleted right away. The entity is
        /// then unhooked and disposed.
        /// </summary>
        private async void OnCommand_DeleteFromTrash()
        {
            ProjectEntityModel item = null;
            try
            {
                var trashItem = TrashList.FirstOrDefault(x => x.IsSelected == true);
                item = trashItem as ProjectEntityModel;

                if (item != null)
                {
                    Global.processingItemsCount++;

                    if (DriveCacheInfoManager.Instance.HasSyncItemInfo(item.LocalItemID))
                    {
                        if (Global.ShowDriveSubscribeMessage())
                        {
                            return;
                        }
                    }

                    string confirmMessage = string.Format(Lang.Drive_DeleteConfirmMessage, item.ProjectName);
                    // Answering No returns, and the finally block lowers the counter.
                    var result = PresenterMessageBox.Show(ProjectTrashWindow.Instance, Lang.DeleteText, confirmMessage, Lang.NoText, Lang.YesText, PresenterMessageBoxButton.OKCancel, PresenterMessageBoxImage.Question);
                    if (result == PresenterMessageBoxResult.Cancel)
                    {
                        return;
                    }

                    int newIndex = SelectedTrashIndex - 1;
                    if (Global.EnableDriveFeature && item.SyncProjectStatus != EnumSyncItemStatus.None)
                    {
                        await DriveSyncTrigger.Instance.RefreshOnlyTrashBinItems();
                        var trashProjectItem = DriveSyncTrigger.Instance.GetTrashbinItem(item.ProjectName);
                        if (trashProjectItem == null)
                        {
                            var mainwin = Global.GetWindow("Milerel Presenter Studio");
                            PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                            return;
                        }
                        await WebdavLib.Instance.Delete(DriveURLHelper.HostServer.TrimEnd('/') + trashProjectItem.Href);
                    }

                    // The folder is handed to the background worker instead of being deleted here,
                    // so the UI thread does not wait on a large directory.
                    if (Directory.Exists(item.ProjectLocation))
                    {
                        DeleteList.Add(item.ProjectLocation);
                        this.StartDeleteDirectoryWorker();
                    }

                    DriveCacheInfoManager.Instance.RemoveFromSyncList(item.ProjectName);
                    TrashList.Remove(item);
                    SelectedTrashIndex = (newIndex >= 0 || TrashList.Count <= 0) ? newIndex : 0;
                    // Unhooked and disposed because the entity has left both lists for good.
                    item.PropertyChanged -= ProjectEntity_PropertyChanged;
                    item.Dispose();
                    // Clearing item and lowering the counter here means the finally block does not
                    // lower it a second time.
                    item = null;
                    Global.processingItemsCount--;
                }
                else
                {
                    var recordingItem = trashItem as RecordingData;
                    if (recordingItem != null)
                    {
                        if (DriveCacheInfoManager.Instance.HasSyncItemInfo(recordingItem.LocalItemID) || recordingItem.FromDrive)
                        {
                            if (Global.ShowDriveSubscribeMessage())
                            {
                                return;
                            }
                        }

                        string driveFolderName = recordingItem.GetDriveFolderName();
                        string confirmMessage = string.Format(Lang.Drive_DeleteConfirmMessage, driveFolderName);
                        var result = PresenterMessageBox.Show(ProjectTrashWindow.Instance, Lang.DeleteText, confirmMessage, Lang.NoText, Lang.YesText, PresenterMessageBoxButton.OKCancel, PresenterMessageBoxImage.Question);
                        if (result == PresenterMessageBoxResult.Cancel)
                        {
                            return;
                        }

                        int newIndex = SelectedTrashIndex - 1;
                        if (Global.EnableDriveFeature && (DriveCacheInfoManager.Instance.HasSyncItemInfo(recordingItem.LocalItemID) || recordingItem.FromDrive))
                        {
                            await DriveSyncTrigger.Instance.RefreshOnlyTrashBinItems();
                            var trashRecordingItem = DriveSyncTrigger.Instance.GetTrashbinItem(recordingItem);
                            if (trashRecordingItem == null)
                            {
                                var mainwin = Global.GetWindow("Milerel Presenter Studio");
                                PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                                return;
                            }
                            await WebdavLib.Instance.Delete(DriveURLHelper.HostServer.TrimEnd('/') + trashRecordingItem.Href);

                        }
                        // Each file is deleted only if it exists, so a recording with some files
                        // already gone does not throw.
                        if (File.Exists(recordingItem.ThumbnailFile))
                        {
                            File.Delete(recordingItem.ThumbnailFile);
                        }
                        if (File.Exists(recordingItem.PreviewThumbnailFile))
                        {
                            File.Delete(recordingItem.PreviewThumbnailFile);
                        }
                        if (File.Exists(recordingItem.FilePath))
                        {
                            File.Delete(recordingItem.FilePath);
                        }

                        DriveCacheInfoManager.Instance.RemoveFromSyncList(recordingItem.LocalItemID);
                        RecordingDatasManager.RemoveFromTrashId(new List<long> { recordingItem.Id });
                        TrashList.Remove(recordingItem);
                        SelectedTrashIndex = (newIndex >= 0 || TrashList.Count <= 0) ? newIndex : 0;
                        recordingItem.PropertyChanged -= ProjectEntity_PropertyChanged;
                        recordingItem.Dispose();
                        recordingItem = null;
                    }
                }

            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_DeleteFromTrash error: {ex}");
            }
            finally
            {
                if (item != null)
                {
                    Global.processingItemsCount--;
                }
            }
        }

        /// <summary>
        /// Manual trash refresh with a fresh remote sync. The finally block hides the spinner even
        /// after a failure.
        /// </summary>
        private async void OnCommand_RefreshTrashList()
        {
            try
            {
                if (Global.ShowDriveSubscribeMessage())
                {
                    return;
                }
                TrashLoadingViewVisiblity = Visibility.Visible;
                await ReLoadTrashList(true);
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_RefreshTrashList error: {ex}");
            }
            finally
            {
                TrashLoadingViewVisiblity = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Empties the whole trash, on the drive and locally.
        /// </summary>
        private async void OnCommand_EmptyTrashList()
        {
            try
            {
                // The subscription prompt appears only when the subscription has expired and at
                // least one trash item has a sync record; otherwise emptying goes ahead.
                if (Global.DriveSubscriptionExpired)
                {
                    bool hasSyncItem = false;
                    foreach (var trashItem in TrashList)
                    {
                        ProjectEntityModel item = trashItem as ProjectEntityModel;
                        if (item != null)
                        {
                            if (DriveCacheInfoManager.Instance.HasSyncItemInfo(item.LocalItemID))
                            {
                                hasSyncItem = true;
                            }
                        }
                        else
                        {
                            RecordingData recordingItem = trashItem as RecordingData;
                            if (recordingItem != null && DriveCacheInfoManager.Instance.HasSyncItemInfo(recordingItem.LocalItemID))
                            {
                                hasSyncItem = true;
                            }
                        }
                    }

                    if (hasSyncItem)
                    {
                        if (Global.ShowDriveSubscribeMessage())
                        {
                            return;
                        }
                    }
                }

                if (Global.EnableDriveFeature)
                {
                    // The remote trash bin is emptied in one call, not item by item.
                    await WebdavLib.Instance.EmptryTrashBin();
                }

                // Recording IDs are gathered so that RecordingDatasManager drops them all in one
                // call after the loop.
                var trashRecordingIdList = new List<long>();
                foreach (var trashItem in TrashList)
                {
                    ProjectEntityModel item = trashItem as ProjectEntityModel;
                    if (item != null)
                    {                        
                        if (Directory.Exists(item.ProjectLocation))
                        {
                            DeleteList.Add(item.ProjectLocation);
                        }
                        DriveCacheInfoManager.Instance.RemoveFromSyncList(item.ProjectName);
                        DriveCacheInfoManager.Instance.RemoveFromUploadList(item.ProjectName);
                    }
                    else
                    {
                        RecordingData recordingItem = trashItem as RecordingData;
                        if (recordingItem != null)
                        {
                            if (File.Exists(recordingItem.ThumbnailFile))
                            {
                                File.Delete(recordingItem.ThumbnailFile);
                            }
                            if (File.Exists(recordingItem.PreviewThumbnailFile))
                            {
                                File.Delete(recordingItem.PreviewThumbnailFile);
                            }
                            if (File.Exists(recordingItem.FilePath))
                            {
                                File.Delete(recordingItem.FilePath);
                            }
                            trashRecordingIdList.Add(recordingItem.Id);
                            DriveCacheInfoManager.Instance.RemoveFromSyncList(recordingItem.LocalItemID);
                            DriveCacheInfoManager.Instance.RemoveFromUploadList(recordingItem.LocalItemID);
                        }
                    }
                }
                this.StartDeleteDirectoryWorker();                
                RecordingDatasManager.RemoveFromTrashId(trashRecordingIdList);
                // Cleared last. The collection-changed handler then disables the empty-trash
                // command.
                TrashList.Clear();
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_EmptyTrashList error: {ex}");
            }
        }

        #endregion

        #region import,export,duplicate,record,tutorial,setting,homeScreen command
        /// <summary>
        /// Imports a project archive picked in a file dialog. It is extracted into a folder named
        /// after the archive, with the project folder and settings file normalised. The result is
        /// loaded as a new project with a fresh ID. Failures after extraction set needRevert, which
        /// queues the extracted folder for deletion.
        /// </summary>
        private async void OnCommand_ImportProject()
        {
            try
            {
                if (!Global.CanUseProjectLocation())
                {
                    var errorMessageBox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.NoEnoughDiskSpaceForProjects);
                    errorMessageBox.yesBtn.Text = Lang.OKTest;
                    errorMessageBox.ShowDialog();
                    return;
                }

                string projectLocation = Launcher.Studio.Common.Global.ProjectLocationForCurrentUser;
                string importLocation = string.Empty;
                bool needRevert = false;
                string directory = string.Empty;
                using (System.Windows.Forms.OpenFileDialog fdbDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    fdbDialog.InitialDirectory = Path.Combine(projectLocation, "Milerel Presenter", Launcher.Studio.Common.Global.UserFolderName);
                    
                    System.Windows.Forms.DialogResult result = fdbDialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        importLocation = fdbDialog.FileName;
                    }
                }

                if (!string.IsNullOrEmpty(importLocation))
                {
                    // Example: picking Demo.zip targets <projects>\Demo. An existing folder of
                    // that name aborts before anything is extracted.
                    var zipfileName = Path.GetFileNameWithoutExtension(importLocation);
                    directory = Path.Combine(projectLocation, zipfileName);
                    if (Directory.Exists(directory))
                    {
                        var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                        PresenterMessageBox.Show(owner, Lang.Import_project_failed, string.Format(Lang.The_directory_is_existed, directory), Lang.OkayText);
                        return;
                    }

                    try
                    {
                        ZipFile.ExtractToDirectory(importLocation, directory);
                        string xmlFilePath = Path.Combine(projectLocation, zipfileName, "data.ppstd");

                        // Handles archives that wrap the project in one folder. Example: Demo.zip
                        // holding Demo\data.ppstd extracts to <projects>\Demo\Demo. The outer
                        // folder is renamed to a unique name, the inner Demo is moved up to
                        // <projects>\Demo, and the emptied wrapper is deleted.
                        if (!File.Exists(xmlFilePath))
                        {
                            var directoryList = Directory.GetDirectories(directory);
                            //只有一个文件夹为主项目文件夹
                            if (directoryList.Length == 1)
                            {
                                var oldProjectDirectoryInfo = new DirectoryInfo(directoryList[0]);
                                if (oldProjectDirectoryInfo.Name == zipfileName)
                                {
                                    // When the inner folder has the same name as the outer one,
                                    // the outer folder must get out of the way first, because the
                                    // move target is that same path.
                                    string tempDirectory = directory;
                                    while (Directory.Exists(tempDirectory)) tempDirectory = Path.Combine(projectLocation, zipfileName + Guid.NewGuid().ToString());
                                    Directory.Move(directory, tempDirectory);
                                    directory = tempDirectory;
                                    directoryList = Directory.GetDirectories(tempDirectory);
                                    oldProjectDirectoryInfo = new DirectoryInfo(directoryList[0]);
                                }

                                string newDirectory = Path.Combine(projectLocation, oldProjectDirectoryInfo.Name);
                                xmlFilePath = Path.Combine(projectLocation, oldProjectDirectoryInfo.Name, "data.ppstd");
                                // An existing project at the destination aborts the import and
                                // reverts the extracted folder.
                                if(Directory.Exists(newDirectory)&&File.Exists(xmlFilePath))
                                {
                                    needRevert = true;
                                    var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                                    PresenterMessageBox.Show(owner, Lang.Import_project_failed, string.Format(Lang.The_directory_is_existed, directory), Lang.OkayText);
                                    return;
                                }
                                oldProjectDirectoryInfo.MoveTo(newDirectory);

                                if(Directory.Exists(directory))
                                {
                                    // Directory.Delete without the recursive flag removes the
                                    // wrapper only when it is empty.
                                    Directory.Delete(directory);
                                }

                                directory = Path.Combine(projectLocation, oldProjectDirectoryInfo.Name);
                                zipfileName = oldProjectDirectoryInfo.Name;
                            }
                        }

                        //只有一个ppstd设定文件则修正下为data.ppstd设定文件
                        if (!File.Exists(xmlFilePath))
                        {
                            // Archives whose settings file has another name: the first *.ppstd
                            // file is renamed to data.ppstd, the path passed to Deserialize below.
                            var settingFile = Directory.GetFiles(directory, "*.ppstd").FirstOrDefault();
                            if (!string.IsNullOrEmpty(settingFile) && File.Exists(settingFile))
                            {
                                File.Move(settingFile, xmlFilePath);
                            }
                        }

                        if (Global.EnableDriveFeature)
                        {
                            await DriveSyncTrigger.Instance.GetDriveItems();
                        }
                        // A name already known to the settings model fails the import with a
                        // dialog.
                        if (projectSetting.HasProjectName(zipfileName))
                        {
                            var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                            PresenterMessageBox.Show(owner, Lang.Import_project_failed, string.Format(Lang.The_directory_is_existed, directory), Lang.OkayText);
                        }
                        else
                        {
                            if (File.Exists(xmlFilePath))
                            {
                                ProjectEntityModel ProjectEntity = new ProjectEntityModel();
                                bool result = ProjectEntity.Deserialize(xmlFilePath);
                                if (result)
                                {
                                    // A project without thumbnail.png at its root is rejected and
                                    // reverted.
                                    string thumbnailPath = Path.Combine(directory, "thumbnail.png");
                                    if (File.Exists(thumbnailPath))
                                    {
                                        ProjectEntity.ProjectLocation = directory;
                                        ProjectEntity.PropertyChanged += ProjectEntity_PropertyChanged;
                                        // A new ID keeps an imported copy from colliding with the
                                        // project it was exported from.
                                        ProjectEntity.ProjectID = Guid.NewGuid().ToString();
                                        ProjectEntity.Serialize(true);
                                        if (!ProjectEntity.IsTrash)
                                        {
                                            ProjectList.Add(ProjectEntity);
                                        }
                                        else
                                        {
                                            TrashList.Add(ProjectEntity);
                                        }
                                    }
                                    else
                                    {
                                        var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                                        PresenterMessageBox.Show(owner, Lang.Import_project_failed, string.Format(Lang.CanntLoadProject, thumbnailPath), Lang.OkayText);
                                        needRevert = true;
                                    }
                                }
                                else
                                {
                                    var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                                    PresenterMessageBox.Show(owner, Lang.Import_project_failed, string.Format(Lang.CanntLoadProject, ProjectEntity.ProjectName), Lang.OkayText);
                                    needRevert = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LogError("OnCommand_ImportProject -> " + ex.Message);
                        Window owner = GetWindow("Milerel Presenter Studio");
                        PresenterMessageBox.Show(owner, Lang.Import_project_failed, String.Format(Lang.CanntLoadProject, importLocation), Lang.OkayText);
                        needRevert = true;
                    }
                    finally
                    {
                        // Any failure that set needRevert queues the extracted folder for
                        // background deletion.
                        if (needRevert && Directory.Exists(directory))
                        {
                            DeleteList.Add(directory);
                            this.StartDeleteDirectoryWorker();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_ImportProject error: {ex}");
            }
        }

        private void OnCommand_Record()
        {
            App app = Application.Current as App;
            app.ShowPreviewWindows(false);
        }

        /// <summary>
        /// Zips the menu project's folder into &lt;chosen folder&gt;\&lt;project name&gt;.zip.
        /// Cancelling the folder dialog returns without writing anything.
        /// </summary>
        private void OnCommand_ExportProject()
        {
            if (!Global.CanUseProjectLocation())
            {
                var errorMessageBox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.NoEnoughDiskSpaceForProjects);
                errorMessageBox.yesBtn.Text = Lang.OKTest;
                errorMessageBox.ShowDialog();
                return;
            }

            ProjectEntityModel SelectedProject = ProjectList.FirstOrDefault(x => x.ProjectID == CurrentRelatedProjectID);
            if (SelectedProject != null)
            {
                try
                {
                    string selectedPath = Launcher.Studio.Common.Global.ProjectLocationForCurrentUser;

                    using (System.Windows.Forms.FolderBrowserDialog fdbDialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        fdbDialog.SelectedPath = selectedPath;

                        System.Windows.Forms.DialogResult result = fdbDialog.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            selectedPath = fdbDialog.SelectedPath;
                        }
                        else
                        {
                            return;
                        }
                    }

                    selectedPath = Path.Combine(selectedPath, SelectedProject.ProjectName + ".zip");
                    // includeBaseDirectory false puts the project's files at the archive root,
                    // which is the layout import reads directly (data.ppstd at the top).
                    // ZipFile.CreateFromDirectory throws if the .zip already exists, and that
                    // lands in the failure dialog.
                    ZipFile.CreateFromDirectory(SelectedProject.ProjectLocation, selectedPath, CompressionLevel.Fastest, false);
                }
                catch (Exception ex)
                {
                    Global.LogError("OnCommand_ExportProject -> " + ex.Message);
                    Window owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                    PresenterMessageBox.Show(owner, Lang.Export_project_failed, Lang.Export_project_failed, Lang.OkayText);
                }
            }
        }

        /// <summary>
        /// Shows the settings window modally over the main studio window, sized to match it. The
        /// main window is disabled until settingView_Closed re-enables it.
        /// </summary>
        private void OnCommand_OpenSetting()
        {
            var settingView = Launcher.Studio.Views.SettingsViews.Settings.Instance;
            Window win = GetWindow("Milerel Presenter Studio");
            if (win != null)
            {
                win.IsEnabled = false;
                settingView.Closed += settingView_Closed;
                settingView.Owner = win;
                settingView.Width = win.ActualWidth;
                settingView.Height = win.ActualHeight;
                settingView.ShowDialog();
            }
        }
        /// <summary>
        /// Re-enables the main window. If no window with that title exists any more, the
        /// application is asked to close instead.
        /// </summary>
        private void settingView_Closed(object sender, EventArgs e)
        {
            Window win = GetWindow("Milerel Presenter Studio");
            if (win != null)
            {
                win.IsEnabled = true;
            }
            else
            {
                CloseApp();
            }
        }
        /// <summary>
        /// Shuts down unless the control panel is visible and a login screen exists. Example: panel
        /// hidden gives shutdown; panel visible with no login screen gives shutdown; panel visible
        /// with a login screen keeps running.
        /// </summary>
        private void CloseApp()
        {
            App app = Application.Current as App;
            if (!(app.m_newControlPanel != null && app.m_newControlPanel.IsVisible)
                || app.m_loginScreen == null)
            {
                app.Shutdown();
            }
        }

        /// <summary>
        /// Applies the chosen aspect ratio ("4:3" or "16:9") to the menu project and every scene,
        /// then saves the project. A drive-synced project must still exist on the drive; otherwise
        /// a notice is shown and the ratio is set back.
        /// </summary>
        private async void OnCommand_Format(object obj)
        {
            ProjectEntityModel relatedProject = null;
            try
            {
                string format = obj as string;
                relatedProject = ProjectList.FirstOrDefault(x => x.ProjectID == CurrentRelatedProjectID);
                if (relatedProject != null)
                {
                    if (Global.EnableDriveFeature)
                    {
                        if (DriveCacheInfoManager.Instance.HasSyncItemInfo(relatedProject.LocalItemID))
                        {
                            relatedProject.InProgress = true;
                            await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                            var driveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(relatedProject.ProjectName);
                            if (driveItem == null)
                            {
                                var mainwin = Global.GetWindow("Milerel Presenter Studio");
                                PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                                // Sets back the other of the two ratios, so a choice of "4:3"
                                // leaves the project at 16:9 and the reverse.
                                switch (format)
                                {
                                    case "4:3":
                                        relatedProject.AspectRatio = EnumAspectRatio.Ratio16_9;
                                        break;
                                    case "16:9":
                                        relatedProject.AspectRatio = EnumAspectRatio.Ratio4_3;
                                        break;
                                }
                                return;
                            }
                        }
                    }                   

                    // State stores the raw format text. Unrecognised values change no ratio but
                    // the project is still saved.
                    relatedProject.State = format;
                    switch (format)
                    {
                        case "4:3":
                            {
                                relatedProject.AspectRatio = EnumAspectRatio.Ratio4_3;
                                for (int i = 0; i < relatedProject.SceneLst.Count; i++)
                                {
                                    relatedProject.SceneLst[i].AspectRatio = EnumAspectRatio.Ratio4_3;
                                }
                                break;
                            }
                        case "16:9":
                            {
                                relatedProject.AspectRatio = EnumAspectRatio.Ratio16_9;
                                for (int i = 0; i < relatedProject.SceneLst.Count; i++)
                                {
                                    relatedProject.SceneLst[i].AspectRatio = EnumAspectRatio.Ratio16_9;
                                }
                                break;
                            }
                        default: break;
                    }
                    relatedProject.Serialize(true);
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCommand_Format error: {ex}");
            }
            finally
            {
                if (relatedProject != null)
                {
                    relatedProject.InProgress = false;
                }
            }
        }

        /// <summary>
        /// Same as opening settings, but preselects the feedback page.
        /// </summary>
        private void OnCommand_Feedback()
        {
            var settingView = Launcher.Studio.Views.SettingsViews.Settings.Instance;
            Window win = Global.GetWindow("Milerel Presenter Studio");
            if (win != null)
            {
                win.IsEnabled = false;
                settingView.Closed += settingView_Closed;
                settingView.Owner = win;
                settingView.Width = win.ActualWidth;
                settingView.Height = win.ActualHeight;
                settingView.Feedback.IsChecked = true;
                settingView.ShowDialog();
            }
        }

        /// <summary>
        /// Raises the global onboarding event only when something is subscribed to it.
        /// </summary>
        private void OnCommand_ReDoOnboarding()
        {
            if (Global.RedoOnboardingEvent != null)
                Global.RedoOnboardingEvent(null, null);
        }

        #endregion

        #region project setting
        /// <summary>
        /// Rename logic for every hooked entity. A change to ProjectNameForLang on an onboarding
        /// project is validated and copied into ProjectName. A change to ProjectName validates the
        /// name, renames the drive copy if needed, and moves the project folder. Any error rolls
        /// the name back, and the rollback re-enters this handler.
        /// </summary>
        private async void ProjectEntity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProjectNameForLang")
            {
                var project = sender as ProjectEntityModel;
                if (project != null)
                {
                    if (project.IsOnboardProject)
                    {
                        try
                        {
                            if (string.IsNullOrWhiteSpace(project.ProjectNameForLang))
                            {
                                throw new Exception(Lang.ProjectNameEmpty);
                            }

                            if (Global.HasInvalidCharacters(project.ProjectNameForLang))
                            {
                                throw new Exception(Lang.InvalidCharacterMesssage);
                            }

                            // Compared case-insensitively with the localized onboarding title.
                            // Keeping the default title performs no rename.
                            if (Lang.WinTitleOnBoarding.ToLower() != project.ProjectNameForLang.ToLower())
                            {
                                DirectoryInfo directInfo = new DirectoryInfo(project.ProjectLocation);
                                string newDirectory = Path.Combine(directInfo.Parent.FullName, project.ProjectNameForLang);
                                if (Directory.Exists(newDirectory))
                                {
                                    throw new Exception(Lang.ProjectNameDuplicate);
                                }
                                // Setting ProjectName re-enters this handler with "ProjectName",
                                // and that pass performs the folder move.
                                project.ProjectName = project.ProjectNameForLang;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Resetting to the onboarding title re-enters this handler. That pass
                            // matches the title and stops. The error dialog appears only while the
                            // user is editing.
                            if (project.ProjectNameForLang != Lang.WinTitleOnBoarding)
                            {
                                var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                                project.ProjectNameForLang = Lang.WinTitleOnBoarding;
                                if (project.IsEditProjectNameForLang)
                                {
                                    SetRenameProject(false);
                                    PresenterMessageBox.Show(owner, Lang.RenameFailedTitle, ex.Message, Lang.OkayText);
                                }
                            }
                        }
                    }
                }
            }
            else if (e.PropertyName == "ProjectName")
            {
                var project = sender as ProjectEntityModel;
                project.ProjectName = project.ProjectName?.Trim();
                if (project != null)
                {
                    string oldDirectory = project.ProjectLocation;
                    DirectoryInfo directInfo = new DirectoryInfo(oldDirectory);
                    // Re-entry guard: when the name already matches the folder name, including
                    // after a rollback to oldName, nothing happens.
                    if (project.ProjectName == directInfo.Name)
                        return;

                    string oldName = directInfo.Name;
                    string oldProjectName = directInfo.Name;
                    try
                    {
                        project.InProgress = true;
                        string newName = project.ProjectName;
                        if (string.IsNullOrWhiteSpace(newName))
                        {
                            throw new Exception(Lang.ProjectNameEmpty);
                        }
                        if (Global.HasInvalidCharacters(newName))
                        {
                            throw new Exception(Lang.InvalidCharacterMesssage);
                        }

                        string newDirectory = Path.Combine(directInfo.Parent.FullName, newName);
                        // Rejects a name whose folder already exists or that the settings model
                        // already knows. The true argument changes how HasProjectName matches.
                        if (Directory.Exists(newDirectory) || projectSetting.HasProjectName(newName, true))
                        {
                            throw new Exception(Lang.ProjectNameDuplicate);
                        }

                        // The drive copy is renamed only for local renames of projects that are on
                        // the drive, meaning a status other than Download or None. If the remote
                        // item is gone, a notice is shown and the name is rolled back before the
                        // local folder is touched.
                        if (Global.EnableDriveFeature && Global.isRenameProjectByLocal)
                        {
                            //not update drive data if it is from drive.
                            if (project.SyncProjectStatus != EnumSyncItemStatus.Download && project.SyncProjectStatus != EnumSyncItemStatus.None)
                            {
                                project.InProgress = true;
                                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                                var driveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(oldProjectName);
                                if (driveItem == null)
                                {
                                    var mainwin = Global.GetWindow("Milerel Presenter Studio");
                                    PresenterMessageBox.Show(mainwin, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent, Lang.OkayText);
                                    if (project.IsEditProjectName)
                                    {
                                        SetRenameProject(false);
                                    }
                                    project.ProjectName = oldName;
                                    return;
                                }

                                //remove local sync items infos related old drive item
                                var syncInfo = DriveCacheInfoManager.Instance.GetDriveItemSyncInfo(driveItem);
                                if (syncInfo != null)
                                {
                                    // The remote zip is moved to a fixed drive folder path keyed
                                    // by the new name. The old name's sync record is then replaced
                                    // by one built from the refreshed listing.
                                    var newItemHref = Global.UrlPathEncode("/Milerel Presenter/Presenter Studio/Windows/" + project.ProjectName + ".zip");
                                    await WebdavLib.Instance.MovePath(driveItem.Href, newItemHref);
                                    await DriveSyncTrigger.Instance.GetDriveItems();
                                    DriveCacheInfoManager.Instance.RemoveFromSyncList(oldProjectName);

                                    //add local sync items infos  related new drive item
                                    var newDriveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(project.ProjectName);
                                    if(newDriveItem!=null)
                                    {
                                        var syncItem = new DriveItemSyncInfo(newDriveItem.FileId, newDriveItem.DisplayName, newDriveItem.LastModified, project.ProjectName, EnumSyncItemType.Project);
                                        DriveCacheInfoManager.Instance.AddToSyncList(syncItem);
                                        project.SyncProjectStatus = EnumSyncItemStatus.Sync;
                                    }                                    
                                }
                            }
                        }

                        // The local folder moves only after every check and the drive rename have
                        // succeeded.
                        Directory.Move(oldDirectory, newDirectory);
                        project.ProjectLocation = newDirectory;
                        foreach (var scene in project.SceneLst)
                        {
                            // Every scene points at the Scene folder under the new location.
                            scene.SceneLocation = Path.Combine(project.ProjectLocation, "Scene");
                        }
                        project.Serialize(true);
                        OnProjectEventHandler(this, new Dictionary<string, ProjectEntityModel>() { { "RenameProject", project } });
                        // deal with onboarding project
                        if (project.IsOnboardProject)
                        {
                            // Renaming an onboarding project turns it into a normal one. With no
                            // scenes, a placeholder thumbnail is written first so the project
                            // still has a preview.
                            if (project.SceneLst.Count <= 0)
                            {
                                var dummyThumnail = new BitmapImage(new Uri("pack://application:,,,/StudioResources;component/Images/TestImage/1.png"));
                                var encoder = new PngBitmapEncoder();
                                encoder.Frames.Add(BitmapFrame.Create(dummyThumnail));
                                var thumbnailPath = project.ThumbnailPath;
                                using (var fs = new FileStream(thumbnailPath, FileMode.Create))
                                {
                                    encoder.Save(fs);
                                }
                            }
                            project.IsOnboardProject = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rolls back to the folder's name. The assignment re-enters the handler,
                        // which stops at the folder-name guard. A dialog is shown only during an
                        // inline edit.
                        if (project.ProjectName != oldName)
                        {
                            var owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                            project.ProjectName = oldName;
                            if (project.IsEditProjectName)
                            {
                                SetRenameProject(false);
                                PresenterMessageBox.Show(owner, Lang.RenameFailedTitle, ex.Message, Lang.OkayText);
                            }
                        }
                        project.ProjectName = oldName;
                    }
                    finally
                    {
                        project.InProgress = false;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the worker on demand and starts it unless a run is already in progress. Paths
        /// added during a run wait for the next call.
        /// </summary>
        public void StartDeleteDirectoryWorker()
        {
            if (_deleteDirectoryWorker == null)
            {
                _deleteDirectoryWorker = new System.ComponentModel.BackgroundWorker();
                _deleteDirectoryWorker.DoWork += new DoWorkEventHandler(_deleteDirectoryWorker_DoWork);
                _deleteDirectoryWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_deleteDirectoryWorker_RunWorkerCompleted);
            }
            if (!_deleteDirectoryWorker.IsBusy)
            {
                _deleteDirectoryWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Tries each queued path and removes it from DeleteList only when Global.DeleteDirectory
        /// reports success, so failed paths stay for a later run.
        /// </summary>
        private void _deleteDirectoryWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DeleteList.RemoveAll(item => Global.DeleteDirectory(item));
        }

        /// <summary>
        /// Unhooks and drops the finished worker, so the next start builds a fresh one.
        /// </summary>
        private void _deleteDirectoryWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_deleteDirectoryWorker != null)
            {
                _deleteDirectoryWorker.DoWork -= new DoWorkEventHandler(_deleteDirectoryWorker_DoWork);
                _deleteDirectoryWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_deleteDirectoryWorker_RunWorkerCompleted);
                _deleteDirectoryWorker = null;
            }
        }

        /// <summary>
        /// Moves the selected project, marked by IsSelected rather than the context menu, to the
        /// trash. Onboarding projects are ignored.
        /// </summary>
        public void DeleteFromProject()
        {
            var sProject = ProjectList.FirstOrDefault(x => x.IsSelected == true);
            if (sProject != null && !sProject.IsOnboardProject)
            {
                CurrentRelatedProjectID = sProject.ProjectID;
                OnCommand_MoveToTrash();
            }
        }

        /// <summary>
        /// Public entry to the permanent delete of the selected trash item.
        /// </summary>
        public void DeleteFromTrash()
        {
            OnCommand_DeleteFromTrash();
        }

        /// <summary>
        /// Creates the onboarding project folder under the localized onboarding title, writes its
        /// dedicated thumbnail, and inserts it at the top of the list. ProjectLocation is set only
        /// once the thumbnail has been written.
        /// </summary>
        public ProjectEntityModel CreateOnboardingProject()
        {
            string projectName = Lang.WinTitleOnBoarding;
            string projectsPath = Launcher.Studio.Common.Global.ProjectLocationForCurrentUser;
            string projectLocation = Path.Combine(projectsPath, projectName);
            ProjectEntityModel newProject = new ProjectEntityModel()
            {
                ProjectName = projectName,
                ProjectID = GenerateProjectID(),
                IsOpen = true,
                IsOnboardProject = true,
                AspectRatio = EnumAspectRatio.None
            };
            try
            {
                Global.LogInfo("CreateOnboardingProject....");
                if (!Directory.Exists(projectLocation))
                {
                    Directory.CreateDirectory(projectLocation);
                }

                var dummyThumnail = new BitmapImage(new Uri("pack://application:,,,/StudioResources;component/Images/TestImage/Onboarding.png"));
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(dummyThumnail));
                string filePath = Path.Combine(projectLocation, "thumbnail.png");
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    encoder.Save(fs);
                }
                newProject.ProjectLocation = projectLocation;
            }
            catch (Exception ex)
            {
                Global.LogError($"CreateOnboardingProject error: {ex}");
            }
            newProject.PropertyChanged += ProjectEntity_PropertyChanged;
            ProjectList.Insert(0, newProject);
            newProject.Serialize(true);
            return newProject;
        }

        /// <summary>
        /// Creates a project under a generated unique name with the default thumbnail and appends
        /// it to the list. ProjectLocation is assigned only after the thumbnail is written; errors
        /// before that are swallowed.
        /// </summary>
        public ProjectEntityModel CreateProjectItem()
        {
            string projectName = projectSetting.GenerateProjectName("");
            string selectedPath = Launcher.Studio.Common.Global.ProjectLocationForCurrentUser;
            string projectLocation = Path.Combine(selectedPath, projectName);
            ProjectEntityModel newProject = new ProjectEntityModel()
            {
                ProjectName = projectName,
                ProjectID = GenerateProjectID(),
                IsOpen = true,
                AspectRatio = EnumAspectRatio.None
            };
            try
            {
                if (!Directory.Exists(projectLocation))
                {
                    Directory.CreateDirectory(projectLocation);
                }

                var dummyThumnail = new BitmapImage(new Uri("pack://application:,,,/StudioResources;component/Images/TestImage/1.png"));
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(dummyThumnail));
                string filePath = Path.Combine(projectLocation, "thumbnail.png");
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    encoder.Save(fs);
                }
                newProject.ProjectLocation = projectLocation;
            }
            catch (Exception)
            { 
            }
            newProject.PropertyChanged += ProjectEntity_PropertyChanged;
            ProjectList.Add(newProject);
            newProject.Serialize(true);
            return newProject;
        }

        /// <summary>
        /// Recursively copies source into target, skipping files whose extension equals excludeExt
        /// (an ordinal, case-sensitive comparison). Copying a folder onto itself, compared
        /// case-insensitively, returns at once. Existing files are overwritten.
        /// </summary>
        public void CopyAll(DirectoryInfo source, DirectoryInfo target, string excludeExt)
        {
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                return;
            }

            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            foreach (FileInfo fi in source.GetFiles())
            {
                if (!string.Equals(fi.Extension, excludeExt))
                {
                    Console.WriteLine(@"Copying {0}\{1}", target.FullName, fi.Name);
                    fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                }
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir, excludeExt);
            }
        }

        /// <summary>
        /// Copies the project folder under a generated name, without its .ppstd settings file. It
        /// then clones the entity onto the new folder, which requires thumbnail.png in the copy,
        /// and hooks, appends and saves the result. Failures are reported in a dialog.
        /// </summary>
        public ProjectEntityModel DuplicateProjectItem(ProjectEntityModel prj)
        {
            string newName = projectSetting.GenerateProjectName(prj.ProjectName);
            string projectPath = Launcher.Studio.Common.Global.ProjectLocationForCurrentUser;
            var newProject = new ProjectEntityModel();
            string newProjectPath = Path.Combine(projectPath, newName);
            string oldProjectPath = prj.ProjectLocation;
            try
            {
                var source = new DirectoryInfo(oldProjectPath);
                var target = new DirectoryInfo(newProjectPath);
                // code below copies original project into new duplicate project
                CopyAll(source, target, ".ppstd");
                var thumbnailPath = Path.Combine(newProjectPath, "thumbnail.png");
                if (File.Exists(thumbnailPath))
                {
                    newProject = newProject.CloneProject(prj, newName, newProjectPath);
                }
                else
                {
                    throw new Exception("Check your project location");
                }
            }
            catch (Exception ex)
            {
                Window owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                PresenterMessageBox.Show(owner, Lang.Duplicate_project_failed , ex.Message, Lang.OkayText);
            }
            newProject.PropertyChanged += ProjectEntity_PropertyChanged;
            ProjectList.Add(newProject);
            newProject.Serialize(true);
            return newProject;
        }

        /// <summary>
        /// Builds "Presenter &lt;version&gt; (x64)" or "(x86)" from the running process's pointer
        /// size: 8 bytes means 64-bit.
        /// </summary>
        public string GetAppVersion()
        {
            App app = Application.Current as App;
            return string.Format("Presenter " + app.CurrentVersion.ToString() + (IntPtr.Size == 8 ? " (x64)" : " (x86)"));
        }

        /// <summary>
        /// Returns the last open application window with this exact title, or null when none
        /// matches.
        /// </summary>
        public Window GetWindow(string title)
        {
            Window res = null;
            foreach (Window win in Application.Current.Windows)
            {
                if (win.Title == title)
                {
                    res = win;
                }
            }

            return res;
        }
        #endregion
    }
}
