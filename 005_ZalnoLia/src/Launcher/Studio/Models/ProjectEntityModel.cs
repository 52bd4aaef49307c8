/*
 * Holds one project's settings, scenes and drawing clips, exposes its state to WPF bindings
 * through change notifications, and saves and loads it as a folder on disk. Serialize checks the
 * data and prepares the project folder. It then rewrites the ink folder with one ISF stroke file
 * per clip, and SaveProjectToXml turns each clip's live views into layer records before writing
 * the whole object to data.ppstd with XmlSerializer. Deserialize reads that file into a temporary
 * instance, repairs paths and names from the folder, reloads strokes, upgrades older layouts and
 * copies the result into this instance with CopyData. CloneProject builds a copy under a new name
 * and folder, with fresh project and scene IDs.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels.Annotation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Linq;
using Launcher.Studio.Models.Drive;
using Launcher.Studio.Views.Interface;
using Launcher.Studio.ViewModels;

namespace Launcher.Studio.Models
{
    /// <summary>
    /// Two serialization schemes apply here. [NonSerialized] fields are left out of runtime binary
    /// serialization, and [XmlIgnore] properties are left out of the data.ppstd file. Get-only
    /// properties, such as the visibility and image-source ones, are not written to data.ppstd
    /// either, because XmlSerializer only handles public read/write members.
    /// </summary>
    [Serializable]
    public class ProjectEntityModel : ObservableObject, ITrashEntityModel
    {
        // ====== Update prop: when add new prop for project, need update class CloneProject ====== //
        private string _ProjectVersion = "4.5";
        /// <summary>
        /// Stored in data.ppstd. SaveProjectToXml resets it to 4.5 before every write, and
        /// Deserialize uses the stored value to pick the upgrade steps for 4.0 and 4.4 files. The
        /// setter raises no change notification.
        /// </summary>
        public string ProjectVersion
        {
            get { return _ProjectVersion; }
            set
            {
                _ProjectVersion = value;

            }
        }

        #region Entity Data
        private string _projectName;
        /// <summary>
        /// Not stored in the file. Deserialize takes the name from the folder that holds
        /// data.ppstd, so renaming the folder renames the project. LocalItemID, DisplayName and the
        /// default ProjectLocation are all derived from this value.
        /// </summary>
        [XmlIgnore]
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                SetProperty(ref _projectName, value, "ProjectName");
            }
        }
        private string selectSceneId;
        /// <summary>
        /// Serialized. CopyData and CloneProject both copy it from the source's backing field
        /// rather than through the getter.
        /// </summary>
        public string SelectSceneId
        {
            get
            {
                return selectSceneId;
            }

            set
            {
                SetProperty(ref selectSceneId, value, "SelectSceneId");
            }
        }


        private int sceneMode = 0;
        /// <summary>
        /// Serialized as a plain integer that starts at 0. CopyData and CloneProject carry it over
        /// unchanged.
        /// </summary>
        public int SceneMode
        {
            get
            {
                return sceneMode;
            }

            set
            {
                SetProperty(ref sceneMode, value, "SceneMode");
            }
        }

        private string backgroundName = "";
        /// <summary>
        /// Starts as an empty string rather than null, and is serialized and copied by CopyData and
        /// CloneProject.
        /// </summary>
        public string BackgroundName
        {
            get
            {
                return backgroundName;
            }

            set
            {
                SetProperty(ref backgroundName, value, "BackgroundName");
            }
        }

        /// <summary>
        /// Left out of both serializations. It starts from the localized onboarding window title
        /// when the object is constructed, and IsOnboardProject resets it to that title whenever it
        /// is set to true. CopyData does not copy it.
        /// </summary>
        [NonSerialized]
        private string _projectNameForLang = LocalText.Lang.WinTitleOnBoarding;
        [XmlIgnore]
        public string ProjectNameForLang
        {
            get { return _projectNameForLang; }
            set
            {
                SetProperty(ref _projectNameForLang, value, "ProjectNameForLang");
            }
        }
        /// <summary>
        /// Runtime-only flag with a default of false. Neither CopyData nor CloneProject copies it.
        /// </summary>
        [XmlIgnore]
        public bool FromDrive { get; set; } = false;
        /// <summary>
        /// Defaults to Upload. Deserialize does not change it, since CopyData skips the sync
        /// status, so this instance keeps whatever status it had before the load.
        /// </summary>
        private EnumSyncItemStatus _SyncProjectStatus = EnumSyncItemStatus.Upload;
        [XmlIgnore]
        public EnumSyncItemStatus SyncProjectStatus
        {
            get
            {
                return _SyncProjectStatus;
            }
            // Besides its own notification, the setter raises change events for the four computed
            // properties that read the status. Those properties have no setters, so this is the
            // only way their bindings learn of a new value.
            set
            {
                SetProperty(ref _SyncProjectStatus, value, "SyncProjectStatus");
                OnPropertyChanged("SyncProjectImageSource");
                OnPropertyChanged("SyncProjectVisibility");
                OnPropertyChanged("DownloadProjectVisibility");
                OnPropertyChanged("UploadProjectVisibility");
            }
        }

        /// <summary>
        /// Shows the synced badge only when no transfer is running and the status is one of the
        /// four Sync states. For example, Sync_Download with InProgress false is Visible, the same
        /// status with InProgress true is Collapsed, and Upload is Collapsed here in every case.
        /// </summary>
        public System.Windows.Visibility SyncProjectVisibility
        {
            get
            {
                if (InProgress)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else if (SyncProjectStatus == EnumSyncItemStatus.Sync || SyncProjectStatus == EnumSyncItemStatus.Sync_Download
                    || SyncProjectStatus == EnumSyncItemStatus.Sync_Upload || SyncProjectStatus == EnumSyncItemStatus.Sync_Upload_Download)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only for Download while no transfer runs. The upload, download and synced badges
        /// depend on disjoint statuses, so at most one shows at a time, and all three collapse
        /// while InProgress is true.
        /// </summary>
        public System.Windows.Visibility DownloadProjectVisibility
        {
            get
            {
                if (InProgress)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else if (SyncProjectStatus == EnumSyncItemStatus.Download)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Counterpart of DownloadProjectVisibility for the Upload status.
        /// </summary>
        public System.Windows.Visibility UploadProjectVisibility
        {
            get
            {
                if (InProgress)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else if (SyncProjectStatus == EnumSyncItemStatus.Upload)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Raises the same dependent notifications as SyncProjectStatus, because every badge
        /// visibility checks InProgress before it looks at the status.
        /// </summary>
        [XmlIgnore]
        public bool InProgress
        {
            get { return _InProgress; }
            set
            {
                SetProperty(ref _InProgress, value, "InProgress");
                OnPropertyChanged("SyncProjectImageSource");
                OnPropertyChanged("SyncProjectVisibility");
                OnPropertyChanged("DownloadProjectVisibility");
                OnPropertyChanged("UploadProjectVisibility");
            }
        }
        private bool _InProgress = false;
        /// <summary>
        /// Maps the status to a packaged icon URI. Upload, Download and Sync each have an icon, and
        /// every other status, including the combined Sync_ ones, yields null.
        /// </summary>
        public string SyncProjectImageSource
        {
            get
            {
                string source = null;
                switch(SyncProjectStatus)
                {
                    case EnumSyncItemStatus.Upload:
                        source = "pack://application:,,,/StudioResources;component/Images/Project/upload.png";
                        break;
                    case EnumSyncItemStatus.Download:
                        source = "pack://application:,,,/StudioResources;component/Images/Project/download.png";
                        break;
                    case EnumSyncItemStatus.Sync:
                        source = "pack://application:,,,/StudioResources;component/Images/Project/uploaded.png";
                        break;
                }
                return source;
            }
        }
        /// <summary>
        /// LocalItemID and DisplayName both return ProjectName, so the project name doubles as the
        /// item's identifier for these two members.
        /// </summary>
        public string LocalItemID
        {
            get {return ProjectName;}
        }
        public string DisplayName
        {
            get { return ProjectName; }
        }

        /// <summary>
        /// For the Download status this returns a packaged image URI instead of a file path;
        /// otherwise it returns thumbnail.png inside the project folder. CloneProject and
        /// Deserialize use the result as a file path. That works because a newly created or freshly
        /// deserialized instance starts with the Upload status.
        /// </summary>
        [XmlIgnore]
        public string ThumbnailPath
        {
            get
            {
                if (SyncProjectStatus == EnumSyncItemStatus.Download)
                {
                    return "pack://application:,,,/StudioResources;component/Images/TestImage/1.png";
                }
                else
                    return Path.Combine(ProjectLocation, "thumbnail.png");
            }
        }

        private string _ProjectLocation;
        /// <summary>
        /// project directory
        /// </summary>
        [XmlIgnore]
        public string ProjectLocation
        {
            // While no explicit location is stored, the folder is derived on every read as the
            // current user's project root joined with ProjectName, for example root\Demo, so a
            // rename moves the derived folder too. Once a location is stored, it wins even if
            // ProjectName changes later.
            get
            {
                if (_ProjectLocation == null)
                {
                    //For locate project after move to new path 
                    return Path.Combine(Global.ProjectLocationForCurrentUser, ProjectName);
                }
                else
                    return this._ProjectLocation;
            }
            // The setter raises no change notification. CopyData assigns source.ProjectLocation
            // through the getter, so the target stores the resolved path even when the source only
            // derived it.
            set
            {
                if (this._ProjectLocation != value)
                {
                    this._ProjectLocation = value;
                }
            }
        }
        private string _state = null;
        /// <summary>
        /// project state 4:3, 16:9, None
        /// </summary>
        public string State
        {
            // An unset or empty state is read as 4:3 and stored back, so IsValidData never sees an
            // empty value. Explicit values such as 16:9 or None are kept as they are, and any
            // other text, for example 21:9, makes IsValidData fail.
            get
            {
                if (string.IsNullOrEmpty(_state))
                {
                    _state = "4:3";
                }
                return _state;
            }
            set { _state = value; }
        }
        private bool _isTrash;
        /// <summary>
        /// IsTrash and LastModifyTime are serialized plain fields with no change notification.
        /// CopyData and CloneProject copy both of them unchanged.
        /// </summary>
        public bool IsTrash
        {
            get
            {
                return _isTrash;
            }
            set
            {
                this._isTrash = value;
            }
        }
        private DateTime _lastModifyTime;

        public DateTime LastModifyTime
        {
            get
            {
                return _lastModifyTime;
            }
            set
            {
                this._lastModifyTime = value;
            }
        }
        /// <summary>
        /// it's for project from online database to verify this project
        /// </summary>
        public string ProjectID { get; set; }
        /// <summary>
        /// project is opened or not, it's not serialized
        /// </summary>
        [XmlIgnore]
        public bool IsOpen { get; set; }
        /// <summary>
        /// project is in edit mode or not, it's not serialized
        /// </summary>
        [NonSerialized]
        bool _isEditProjectName = false;
        /// <summary>
        /// Deserialize sets this to false on the loaded instance before CopyData carries it across,
        /// so a project that has just been loaded is not in rename mode.
        /// </summary>
        [XmlIgnore]
        public bool IsEditProjectName
        {
            get { return _isEditProjectName; }
            set
            {
                SetProperty(ref _isEditProjectName, value, "IsEditProjectName");
            }
        }
        /// <summary>
        /// project is in edit mode or not, it's not serialized
        /// </summary>
        [NonSerialized]
        bool _isEditProjectNameForLang = false;
        /// <summary>
        /// Runtime-only edit flag for the localized name. CopyData and CloneProject leave it at its
        /// default.
        /// </summary>
        [XmlIgnore]
        public bool IsEditProjectNameForLang
        {
            get { return _isEditProjectNameForLang; }
            set
            {
                SetProperty(ref _isEditProjectNameForLang, value, "IsEditProjectNameForLang");
            }
        }
        [NonSerialized]
        bool _isSelected = false;
        /// <summary>
        /// Runtime-only selection flag. CopyData and CloneProject copy it, so a clone starts
        /// selected if its source was.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value, "IsSelected");
            }
        }


        private EnumAspectRatio _AspectRatio;

        /// <summary>
        /// Serialized separately from the string State. Nothing in this class keeps the enum and
        /// the string in step.
        /// </summary>
        public EnumAspectRatio AspectRatio
        {
            get { return _AspectRatio; }
            set
            {
                if (_AspectRatio != value)
                {
                    SetProperty(ref _AspectRatio, value, "AspectRatio");
                }
            }
        }

        [NonSerialized]
        bool _IsDisabled = false;
        /// <summary>
        /// Runtime-only, and it notifies only on a real change. CopyData does not copy it.
        /// </summary>
        [XmlIgnore]
        public bool IsDisabled
        {
            get { return _IsDisabled; }
            set
            {
                if (_IsDisabled != value)
                {
                    SetProperty(ref _IsDisabled, value, "IsDisabled");
                }

            }
        }
        [NonSerialized]
        bool _ShowOnboarding = false;
        /// <summary>
        /// Raises its notification by hand and only when the value actually changes. It is left out
        /// of both serializations and is not copied by CopyData.
        /// </summary>
        [XmlIgnore]
        public bool ShowOnboarding
        {
            get { return _ShowOnboarding; }
            set
            {
                if (_ShowOnboarding != value)
                {
                    _ShowOnboarding = value;
                    OnPropertyChanged("ShowOnboarding");
                }
            }
        }

        // this project for show Onboarding 
        bool _IsOnboardProject = false;
        /// <summary>
        /// Serialized. Setting it to true also resets ProjectNameForLang to the onboarding title,
        /// so CopyData and Deserialize restore that title for an onboarding project. CloneProject
        /// copies the flag and later clears it, so clones become ordinary projects.
        /// </summary>
        public bool IsOnboardProject
        {
            get { return _IsOnboardProject; }
            set
            {
                SetProperty(ref _IsOnboardProject, value, "IsOnboardProject");
                OnPropertyChanged("IsOnboardProject");
                if (IsOnboardProject)
                {
                    ProjectNameForLang = LocalText.Lang.WinTitleOnBoarding;
                }
            }
        }


        ObservableCollection<SceneEntityModel> _sceneLst;
        /// <summary>
        /// Created empty on first read, so Serialize, CloneProject and Deserialize can iterate over
        /// it or add to it without a null check.
        /// </summary>
        public ObservableCollection<SceneEntityModel> SceneLst
        {
            get
            {
                if (_sceneLst == null)
                {
                    _sceneLst = new ObservableCollection<SceneEntityModel>();
                }
                else
                {
                    var sceneMain = _sceneLst.Where(p => p.Index > 0).FirstOrDefault();
                    if (sceneMain != null)
                        _sceneLst.OrderBy(p => p.Index);
                }
                return _sceneLst;
            }
            set
            {
                SetProperty(ref _sceneLst, value, "SceneLst");
            }
        }

        /// <summary>
        /// Created lazily, like the scene list. A clip belongs to the scene whose ID equals its
        /// own, and CloneProject and the 4.0 upgrade in Deserialize both find a scene's clip by
        /// that ID.
        /// </summary>
        List<Clip> _clipLst;

        /// <summary>
        /// drawing clips, include all infomation related to drawings and views 
        /// </summary>
        public List<Clip> ClipLst
        {
            get
            {
                if (_clipLst == null)
                {
                    _clipLst = new List<Clip>();
                }
                return _clipLst;
            }
            set
            {
                SetProperty(ref _clipLst, value, "ClipLst");
            }
        }


        /// <summary>
        /// Set to the user's local application data folder when the object is constructed. It is
        /// serialized, but CopyData does not copy it, so after Deserialize this instance keeps its
        /// own value.
        /// </summary>
        private string _localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public string LocalAppDataPath
        {
            get
            {
                return _localAppDataPath;
            }
            set
            {
                SetProperty(ref _localAppDataPath, value, "LocalAppDataPath");
            }
        }



        #endregion Entity Data

        #region method
        /// <summary>
        /// copy data from one instance to another one, used for copying
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void CopyData(ProjectEntityModel source, ProjectEntityModel target)
        {
            // Goes through the public setters, so the target raises change notifications for each
            // notifying property it receives. SceneLst and ClipLst are assigned by reference, so
            // afterwards both instances share the same scene and clip objects. Runtime state such
            // as sync status, InProgress, IsDisabled, ShowOnboarding and the ForLang members stays
            // as it was on the target.
            target.ProjectVersion = source.ProjectVersion;
            target.ProjectName = source.ProjectName;
            // Reads through the getter, so a source without a stored location hands over its
            // derived path.
            target.ProjectLocation = source.ProjectLocation;
            target.State = source.State;
            target.IsTrash = source.IsTrash;
            target.LastModifyTime = source.LastModifyTime;
            target.ProjectID = source.ProjectID;
            target.IsOpen = source.IsOpen;
            target.IsEditProjectName = source.IsEditProjectName;
            target.IsSelected = source.IsSelected;
            target.SceneLst = source.SceneLst;
            target.ClipLst = source.ClipLst;
            target.IsOnboardProject = source.IsOnboardProject;
            target.AspectRatio = source.AspectRatio;
            target.SelectSceneId = source.selectSceneId;
            target.SceneMode = source.SceneMode;
            target.BackgroundName = source.BackgroundName;
        }
        /// <summary>
        /// Builds a new project named newName under newLocation from source, which does not have to
        /// be this instance. Scalar settings are copied over. ProjectID gets a fresh GUID, and
        /// every scene and its clip are duplicated with new IDs, so the clone has its own scene and
        /// clip objects. The only file it writes is a thumbnail, and only for an onboarding source
        /// with no scenes.
        /// </summary>
        public ProjectEntityModel CloneProject(ProjectEntityModel source, string newName, string newLocation)
        {
            ProjectEntityModel target = new ProjectEntityModel();
            target.ProjectVersion = source.ProjectVersion;
            target.ProjectName = newName;
            target.ProjectLocation = newLocation;
            target.State = source.State;
            target.IsTrash = source.IsTrash;
            target.LastModifyTime = source.LastModifyTime;
            // A fresh GUID gives the clone and its source different ProjectID values.
            target.ProjectID = Guid.NewGuid().ToString();
            target.IsOpen = source.IsOpen;
            target.IsEditProjectName = source.IsEditProjectName;
            target.IsSelected = source.IsSelected;
            // Setting this to true here also resets ProjectNameForLang. The flag itself is cleared
            // further down for onboarding sources.
            target.IsOnboardProject = source.IsOnboardProject;
            target.AspectRatio = source.AspectRatio;
            target.SelectSceneId = source.selectSceneId;
            target.SceneMode = source.SceneMode;
            target.BackgroundName = source.BackgroundName;

            // CloneScene gives each scene a new GUID. Its clip is looked up by the old scene ID
            // and re-keyed to the new one, which keeps a clip's ID equal to its scene's ID; for
            // example, scene A with clip A becomes scene B with clip B. A scene without a clip is
            // still copied, while clips whose ID matches no scene are not copied at all.
            foreach (var scene in source.SceneLst)
            {
                var newScene = CloneScene(scene, newLocation);
                var oldClip = source.ClipLst.FirstOrDefault(x => x.ID == scene.ID);
                if (newScene != null)
                {
                    target.SceneLst.Add(newScene);
                }
                if (oldClip != null)
                {
                    var newClip = CloneClip(oldClip, newScene);
                    target.ClipLst.Add(newClip);
                }                
            }


            // An onboarding source with no scenes gets the packaged placeholder image written as
            // the clone's thumbnail.png, and FileMode.Create overwrites any existing file. The
            // newLocation folder must already exist, because FileStream does not create
            // directories.
            if (source.IsOnboardProject)
            {
                if (source.SceneLst.Count <= 0)
                {
                    var newImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/StudioResources;component/Images/TestImage/1.png"));
                    System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(newImage));
                    string filePath = target.ThumbnailPath;
                    using (FileStream stream = new FileStream(filePath, FileMode.Create))
                    {
                        encoder.Save(stream);
                    }
                }
                target.IsOnboardProject = false;
            }


            return target;
        }


        /// <summary>
        /// Copies the scene's settings into a new scene that has a fresh GUID and a SceneLocation
        /// pointing at the Scene folder under newLocation. The avatar adjustment, action info,
        /// lower third, stickies, share items and video items are copied through their own Clone or
        /// DeepCopy methods. The other members, including Thumb and SmallThumb, are assigned as
        /// they stand. AvatarAdjustment and AvatarActionInfo must be non-null, since Clone is
        /// called on them unconditionally.
        /// </summary>
        private SceneEntityModel CloneScene(SceneEntityModel Scene, string newLocation)
        {
            SceneEntityModel scene = new SceneEntityModel()
            {
                ID = Guid.NewGuid(),
                SceneName = Scene.SceneName,
                AspectRatio = Scene.AspectRatio,
                IsDisabled = Scene.IsDisabled,
                IsEditSceneName = Scene.IsEditSceneName,
                IsShowBackground = Scene.IsShowBackground,
                IsGrayScale = Scene.IsGrayScale,
                IsMirror = Scene.IsMirror,
                IsMultiple = Scene.IsMultiple,
                IsAutoGE = Scene.IsAutoGE,
                IsDisableChair = Scene.IsDisableChair,              
                LastModifyTime = Scene.LastModifyTime,
                PersonaMarginLoc = Scene.PersonaMarginLoc,
                Notes = Scene.Notes,
                PersonaSize = Scene.PersonaSize,
                Position = Scene.Position,
                SceneLocation = Path.Combine(newLocation, "Scene"),
                ShowPersona = Scene.ShowPersona,
                Thumb = Scene.Thumb,
                SmallThumb = Scene.SmallThumb,
                TransparentLevel = Scene.TransparentLevel,
                PersonaHeight = Scene.PersonaHeight,
                PersonaWidth = Scene.PersonaWidth,
                PersonaWidthDisplay = Scene.PersonaWidthDisplay,
                PersonaHeightDisplay = Scene.PersonaHeightDisplay,
                IsShowAvatar = Scene.IsShowAvatar,
                AvatarModelPath = Scene.AvatarModelPath,
                AvatarAdjustment = Scene.AvatarAdjustment.Clone(),
                AvatarActionInfo = Scene.AvatarActionInfo.Clone(),
            };

            // The optional lists are copied only when present. Share and video items are appended
            // to the new scene's own lists, while the sticky list is replaced by a newly built
            // one.
            if (Scene.StickyModelList != null)
            {
                List<StickyEntityModel> list = new List<StickyEntityModel>();
                foreach (var model in Scene.StickyModelList)
                {
                    list.Add(model.DeepCopy());
                }
                scene.StickyModelList = list;
            }

            if (Scene.LowerThirdModel != null)
            {
                scene.LowerThirdModel = Scene.LowerThirdModel.Clone();
            }

            if (Scene.ShareItemList != null)
            {
                foreach (var item in Scene.ShareItemList)
                {
                    scene.ShareItemList.Add(item.Clone());
                }
            }

            if (Scene.VideoItemList != null)
            {
                foreach (var item in Scene.VideoItemList)
                {
                    scene.VideoItemList.Add(item.Clone());
                }
            }

            return scene;
        }


        /// <summary>
        /// Re-keys the cloned clip to the new scene's ID, so lookups that pair clips and scenes by
        /// ID still match in the copy.
        /// </summary>
        private Clip CloneClip(Clip clip, SceneEntityModel scene)
        {
            var newClip = clip.Clone() as Clip;
            newClip.ID = scene.ID;
            return newClip;
        }

        /// <summary>
        /// MemberwiseClone copies each field of this instance. Reference members such as the scene
        /// and clip lists therefore point to the same objects in both instances, and only value
        /// fields and the references themselves are duplicated.
        /// </summary>
        public ProjectEntityModel DeepCopy()
        {
            ProjectEntityModel other = (ProjectEntityModel)this.MemberwiseClone();
            return other;
        }

        /// <summary>
        /// Requires a non-empty ProjectName and a State of exactly 4:3, 16:9 or None, compared
        /// case-sensitively. Because the State getter turns an empty value into 4:3, in practice
        /// only a missing name or unknown state text makes it fail. For example, name Demo with
        /// State 16:9 passes, and an empty name fails whatever the state.
        /// </summary>
        public bool IsValidData()
        {
            bool isValid = false;
            if (!String.IsNullOrEmpty(ProjectName))
            {
                if (String.Equals(State, "4:3") || String.Equals(State, "16:9") || String.Equals(State, "None"))
                {
                    isValid = true;
                }
            }
            return isValid;
        }
        #region serialize
        /// <summary>
        /// Saves the project to its folder and returns true on success. Invalid data returns false
        /// before anything on disk is touched. Passing false for changeSyncStatus skips queuing the
        /// project for upload. Any exception, including one rethrown by SaveProjectToXml, is logged
        /// and turns the result into false.
        /// </summary>
        public bool Serialize(bool changeSyncStatus = true)
        {
            bool bRet = false;

            if (!IsValidData())
            {
                return bRet;
            }
            try
            {
                // save scene info, drawing etc.
                if (Global.CanUseProjectLocation())
                {
                    // GetSceneLocation and GetProjectPath both create their folders, and
                    // GetProjectPath also makes sure the ink folder and data.ppstd exist before
                    // the clean-up below.
                    string sceneLocation = GetSceneLocation();
                    string projectPath = GetProjectPath();
                    string inkPath = System.IO.Path.Combine(projectPath, "ink");
                    // Emptying the ink folder before SaveClipLst writes fresh files removes stroke
                    // files left by clips that were deleted or no longer have strokes. The ink
                    // folder itself is kept.
                    if (Directory.Exists(Path.Combine(projectPath, "ink"))) DelectDir(inkPath);
                    // Scene-level stickies, lower third, share items and video items are cleared
                    // here. In the saved file that content is carried by each clip's LayerList,
                    // which SaveProjectToXml rebuilds from the live views.
                    foreach (var scene in SceneLst)
                    {
                        scene.VideoItemList.Clear();
                        scene.StickyModelList.Clear();
                        scene.LowerThirdModel = null;
                        scene.ShareItemList.Clear();

                        SaveVideoLst(scene, sceneLocation);
                        // Vertical tab characters in the notes are swapped for Global.wordSlash in
                        // the separate NotesForSaved field, and Deserialize swaps them back. XML
                        // 1.0 does not allow that control character in text. The Notes value in
                        // memory stays unchanged.
                        if (!String.IsNullOrEmpty(scene.Notes))
                        {
                            string theSync = scene.Notes.Replace("\v", Global.wordSlash);
                            scene.NotesForSaved = theSync;
                        }
                    }
                    // Strokes are written before the XML, so each clip's StrokesIdList already
                    // names its new ISF file when the project file is serialized.
                    SaveClipLst(projectPath);
                    SaveProjectToXml(projectPath);
                }
                bRet = true;
                // Drive sync applies only to projects that are not onboarding projects, when the
                // drive feature and the local-rename flag are on and the caller asked for it. The
                // project name is queued for upload, and a synced status gains a pending upload:
                // Sync becomes Sync_Upload and Sync_Download becomes Sync_Upload_Download. Any
                // other status is left alone, so Upload stays Upload.
                if (Global.EnableDriveFeature && !IsOnboardProject && Global.isRenameProjectByLocal && changeSyncStatus)
                {
                    ViewModels.Drive.DriveCacheInfoManager.Instance.AddToUploadList(ProjectName);
                    if (SyncProjectStatus == EnumSyncItemStatus.Sync)
                    {
                        SyncProjectStatus = EnumSyncItemStatus.Sync_Upload;
                    }
                    else if (_SyncProjectStatus == EnumSyncItemStatus.Sync_Download)
                    {
                        SyncProjectStatus = EnumSyncItemStatus.Sync_Upload_Download;
                    }
                }


            }
            catch (Exception ex)
            {
                Global.LogError("Serialize project error: " + ex);
                bRet = false;
            }


            return bRet;
        }

        /// <summary>
        /// Returns ProjectLocation after making sure the folder, its ink subfolder and data.ppstd
        /// exist. When data.ppstd is missing, every other .ppstd file in the folder is deleted
        /// first, so a folder that holds only old.ppstd ends up with just an empty data.ppstd. The
        /// extension check is case-sensitive, so a file ending in .PPSTD is kept.
        /// </summary>
        public string GetProjectPath()
        {
            string projectPath = ProjectLocation;
            // create the data directory if it doesn't exist
            if (!Directory.Exists(projectPath))
            {
                Directory.CreateDirectory(projectPath);
            }
            if (!Directory.Exists(Path.Combine(projectPath, "ink")))
            {
                Directory.CreateDirectory(Path.Combine(projectPath, "ink"));
            }
            if (!File.Exists(Path.Combine(projectPath, "data.ppstd")))
            {
                var di = new DirectoryInfo(projectPath);
                foreach (var fi in di.GetFiles())
                {
                    if (String.Equals(fi.Extension, ".ppstd"))
                    {
                        File.Delete(fi.FullName);
                    }
                }
                // Close releases the handle that File.Create opens, so SaveProjectToXml can delete
                // and rewrite the file afterwards.
                File.Create(Path.Combine(projectPath, "data.ppstd")).Close();
            }
            return projectPath;
        }
        /// <summary>
        /// Empties srcPath by deleting every subfolder recursively and every file, while the folder
        /// itself stays. The catch only rethrows, so any IO failure reaches the caller; in
        /// Serialize that means the save is logged and reported as failed.
        /// </summary>
        private void DelectDir(string srcPath)
        {

            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)     //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Writes this object to data.ppstd in projectPath after turning each clip's live views
        /// into LayerInfo records. Nothing is written while the onboarding window is active. Errors
        /// are logged and rethrown, so Serialize can report them.
        /// </summary>
        public void SaveProjectToXml(string projectPath)
        {
            if (Global.IsOnboardingWindow) return;
            // The lock is static, so writes from all instances in the process run one at a time,
            // even for different projects.
            lock (projectFileLock)
            {
                try
                {
                    // Every file written here carries version 4.5, so the upgrade steps in
                    // Deserialize no longer run on a file once it has been saved again.
                    this.ProjectVersion = "4.5";
                    foreach (var clip in ClipLst)
                    {
                        // A clip with no live views keeps the LayerList it already has, such as
                        // one loaded from the file or built by the 4.0 upgrade. A clip with views
                        // has its list rebuilt from them, in view order.
                        if (clip.Viewlist != null && clip.Viewlist.Count > 0)
                        {
                            clip.LayerList.Clear();
                            foreach (var view in clip.Viewlist)
                            {
                                LayerInfo layer = new LayerInfo();
                                layer.ViewID = view.ViewID;
                                layer.TypeOfLayer = view.TypeOfView.ToString();
                                layer.IsLock = view.IsLocked;
                                layer.IsVisable = view.IsVisable;
                                layer.Description = view.Description;

                                // Each view type maps to the entity it displays. Background views
                                // are cast to ImageView, the same class used for image views. View
                                // types not listed here keep the ViewObject a new LayerInfo starts
                                // with.
                                switch (view.TypeOfView)
                                {
                                    case ViewType.StickyNoteView:
                                    case ViewType.TextView:
                                        var stickyView = view as Launcher.Studio.Views.StickyView;
                                        layer.ViewObject = stickyView.GetEntityModel();
                                        break;
                                    case ViewType.VideoView:
                                        var videoView = view as Launcher.Studio.Views.VideoView;
                                        layer.ViewObject = videoView.VideoInfo;
                                        break;
                                    case ViewType.LowerThirdView:
                                        var lowerThirdView = view as Launcher.Studio.Views.LowerThirdView;
                                        layer.ViewObject = lowerThirdView.GetEntityModel();
                                        break;
                                    case ViewType.ShareView:
                                        var shareView = view as Launcher.Studio.Views.ShareView;
                                        layer.ViewObject = shareView.ShareInfo;
                                        if (shareView.ShareInfo != null)
                                            layer.IsShareScreen = shareView.ShareInfo.IsShareScreen;
                                        break;
                                    case ViewType.ImageView:
                                        var imageView = view as Launcher.Studio.Views.ImageView;
                                        layer.ViewObject = imageView.ImageInfo;
                                        break;
                                    case ViewType.BackgroundView:
                                        var backgroundImgView = view as Launcher.Studio.Views.ImageView;
                                        layer.ViewObject = backgroundImgView.ImageInfo;
                                        break;
                                }


                                clip.LayerList.Add(layer);
                            }
                        }
                    }
                    // The serializer is built for the runtime type, matching Deserialize, which
                    // also builds its serializer from GetType().
                    var ser = new XmlSerializer(this.GetType());
                    var xmlPath = Path.Combine(projectPath ,"data.ppstd");
                    if (File.Exists(xmlPath))
                        File.Delete(xmlPath);
                    using (TextWriter writer = new StreamWriter(xmlPath, false))
                    {
                        ser.Serialize(writer, this);
                        writer.Close();

                    }
                }
                catch (Exception ex)
                {
                    Global.LogError("SaveProjectToXml error: " + ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Makes each video item point at a file inside the scene folder given as location. An item
        /// whose source file is missing keeps its Source name and gets its path rebuilt under
        /// location. An existing file in another folder is copied in under a new GUID name. For
        /// example, Other\a.mp4 with location P\Scene becomes P\Scene\Video&lt;guid&gt;.mp4, and
        /// Source is set to that file name. A file already at P\Scene\x.mp4 is not copied and gets
        /// Source x.mp4.
        /// </summary>
        public void SaveVideoLst(SceneEntityModel scene, string location)
        {
            foreach (var item in scene.VideoItemList)
            {
                string sourcePath = item.SourcePath;
                string targetPath;
                if (String.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
                {
                    //means data is dragged from ppt, or from others 
                    targetPath = Path.Combine(location, item.Source);
                    item.SourcePath = targetPath;
                }
                else
                {
                    var mp4Name = "Video" + Guid.NewGuid().ToString() + ".mp4";
                    targetPath = Path.Combine(location, mp4Name);
                    string FileAPath = Path.GetDirectoryName(sourcePath);
                    string FileBPath = Path.GetDirectoryName(targetPath);
                    // The folder comparison is an exact, case-sensitive string match, so the same
                    // folder written with different letter case counts as different and the file
                    // is copied.
                    if (!String.Equals(FileAPath, FileBPath))
                    {
                        // Overwrite is allowed, and the GUID in the target name keeps it distinct
                        // from the files already in the folder.
                        File.Copy(sourcePath, targetPath, true);
                        item.SourcePath = targetPath;
                        item.Source = mp4Name;
                    }
                    else
                    {
                        item.Source = Path.GetFileName(sourcePath);
                    }
                }

            }
        }


        //save strokes to ProjectLocation/ink/
        public void SaveClipLst(string projectPath)
        {
            // For every clip, the stroke file list is reset. When the clip has strokes, all of
            // them are saved into one ISF file named after the clip ID inside the ink folder, so
            // StrokesIdList ends with zero or one entry. The ink folder must exist, and
            // GetProjectPath creates it.
            if (ClipLst != null)
            {
                foreach (var clip in ClipLst)
                {
                    clip.StrokesIdList.Clear();
                    if (clip.Strokes.Count > 0)
                    {
                        System.Windows.Ink.StrokeCollection drawingStrokes = new System.Windows.Ink.StrokeCollection();

                        for (int i = 0; i < clip.Strokes.Count; i++)
                        {
                            var emptyStrock = clip.Strokes.ElementAtOrDefault(i);

                            // Each stroke is tagged with its shape type in its own property data,
                            // so Deserialize can rebuild the matching subclass. The tag is written
                            // onto the live stroke objects, not onto copies. Shape subclasses are
                            // tested first, and anything else is tagged as a plain stroke.
                            if (emptyStrock is Launcher.Studio.Annotation.ShapeStrokes.RectangleStroke)
                            {
                                emptyStrock.AddPropertyData(Global.strokeType, Global.StrokeTypes.RectangleStroke.ToString());
                            }
                            else if (emptyStrock is Launcher.Studio.Annotation.ShapeStrokes.EllipseStroke)
                            {
                                emptyStrock.AddPropertyData(Global.strokeType, Global.StrokeTypes.EllipseStroke.ToString());
                            }
                            else if (emptyStrock is Launcher.Studio.Annotation.ShapeStrokes.LineStroke)
                            {
                                emptyStrock.AddPropertyData(Global.strokeType, Global.StrokeTypes.LineStroke.ToString());
                            }
                            else
                            {
                                emptyStrock.AddPropertyData(Global.strokeType, Global.StrokeTypes.Stroke.ToString());
                            }

                            drawingStrokes.Add(emptyStrock);
                        }
                        string fileName = clip.ID.ToString() + ".isf";
                        clip.StrokesIdList.Add(fileName);
                        // FileMode.Create replaces any existing file with the same clip-ID name
                        // from an earlier save.
                        var strockFile = new FileStream(Path.Combine(projectPath, "ink", fileName), FileMode.Create);
                        drawingStrokes.Save(strockFile);
                        strockFile.Close();
                    }
                }
            }
        }

        #endregion serialize

        /// <summary>
        /// Returns the Scene subfolder of ProjectLocation and creates it when missing. Serialize
        /// passes it to SaveVideoLst as the target folder for videos, and loaded or cloned scenes
        /// point their SceneLocation at this same folder.
        /// </summary>
        public string GetSceneLocation()
        {
            string sceneLocation = Path.Combine(ProjectLocation, "Scene");
            // create the data directory if it doesn't exist
            if (!Directory.Exists(sceneLocation))
            {
                Directory.CreateDirectory(sceneLocation);
            }
            return sceneLocation;
        }

        /// <summary>
        /// Renders source stretched into a bitmap of width by height at 96 DPI, with high-quality
        /// scaling, and leaves margin pixels empty on each side. For example, width 200, height 100
        /// and margin 10 draw the image into the rectangle at 10,10 sized 180 by 80. A margin
        /// larger than half the width or height gives a negative size, which Rect rejects with an
        /// exception.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapFrame CreateResizedImage(System.Windows.Media.ImageSource source, double width, double height, double margin)
        {
            var rect = new System.Windows.Rect(margin, margin, width - margin * 2, height - margin * 2);

            var group = new System.Windows.Media.DrawingGroup();
            System.Windows.Media.RenderOptions.SetBitmapScalingMode(group, System.Windows.Media.BitmapScalingMode.HighQuality);
            group.Children.Add(new System.Windows.Media.ImageDrawing(source, rect));

            var drawingVisual = new System.Windows.Media.DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
                drawingContext.DrawDrawing(group);

            var resizedImage = new System.Windows.Media.Imaging.RenderTargetBitmap(
                (int)width, (int)height,         // Resized dimensions
                96, 96,                          // Default DPI values
                System.Windows.Media.PixelFormats.Default);  // Default pixel format
            resizedImage.Render(drawingVisual);

            return System.Windows.Media.Imaging.BitmapFrame.Create(resizedImage);
        }

        /// <summary>
        /// Loads data.ppstd from projectXMLPath into a temporary instance, repairs paths and data,
        /// and copies the result into this instance. It returns false when the file is missing or
        /// unreadable, or when the loaded data fails IsValidData. Failures in individual ink files
        /// or in the version upgrades are swallowed and do not change the result.
        /// </summary>
        public bool Deserialize(string projectXMLPath)
        {
            bool bRet = true;
            ProjectEntityModel ProjectEntity = null;
            try
            {
                XmlSerializer ser = new XmlSerializer(this.GetType());

                if (File.Exists(projectXMLPath))
                {
                    // Dispatcher.Invoke runs the read on the application's UI thread and blocks
                    // the calling thread until it finishes, so Application.Current must exist when
                    // this is called.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        using (StreamReader Reader = new StreamReader(projectXMLPath))
                        {
                            ProjectEntity = (ProjectEntityModel)ser.Deserialize(Reader);
                        }
                    });


                }
                if (ProjectEntity == null)
                    return false;

                ProjectEntity.IsEditProjectName = false;
                // The name comes from the folder that holds the file, so Demo\data.ppstd gives
                // Demo, and the location becomes that folder. A moved or renamed folder is
                // therefore picked up on load.
                ProjectEntity.ProjectName = Directory.GetParent(projectXMLPath).Name;
                var projectPath = Path.GetDirectoryName(projectXMLPath);
                ProjectEntity.ProjectLocation = projectPath;
                // If thumbnail.png is missing but the folder holds exactly one PNG, that file is
                // renamed to thumbnail.png. With zero or several PNGs nothing changes.
                if (!File.Exists(ProjectEntity.ThumbnailPath))
                {
                    var dir = new DirectoryInfo(projectPath);
                    FileInfo[] imageFiles = dir.GetFiles("*.png");
                    if (imageFiles.Length == 1)
                    {
                        File.Move(imageFiles[0].FullName, ProjectEntity.ThumbnailPath);
                    }
                }

                // Each scene's folder is reset to this project's Scene folder, replacing whatever
                // path was stored, and saved notes get their vertical tabs restored.
                foreach (SceneEntityModel scene in ProjectEntity.SceneLst)
                {
                    scene.SceneLocation = Path.Combine(ProjectEntity.ProjectLocation, "Scene");
                    if (!String.IsNullOrEmpty(scene.NotesForSaved))
                    {
                        string theSync = scene.NotesForSaved.Replace(Global.wordSlash, "\v");
                        scene.Notes = theSync;
                    }
                }

                // Each clip's ink files are read back, and each stroke is rebuilt from the type
                // tag that SaveClipLst wrote. Strokes without a recognized tag are left out of the
                // clip. A failure on one clip is swallowed and loading moves on to the next clip;
                // strokes read before the failure stay in the clip.
                foreach (var clip in ProjectEntity.ClipLst)
                {
                    try
                    {
                        if (clip.StrokesIdList.Count > 0)
                        {
                            for (int i = 0; i < clip.StrokesIdList.Count; i++)
                            {
                                var strockFile = new FileStream(Path.Combine(projectPath, "ink", clip.StrokesIdList[i]), FileMode.Open, FileAccess.Read);
                                var drawStrokes = new System.Windows.Ink.StrokeCollection(strockFile);
                                foreach (var emptyStrock in drawStrokes)
                                {
                                    if (emptyStrock != null)
                                    {
                                        string strokeType = string.Empty;
                                        if (emptyStrock.GetPropertyData(Global.strokeType) != null)
                                            strokeType = emptyStrock.GetPropertyData(Global.strokeType).ToString();
                                        // Only the stroke ID property is carried over to the
                                        // rebuilt shape strokes. Plain strokes are added as
                                        // loaded, with all their properties.
                                        string strokeGUID = null;
                                        if (emptyStrock.ContainsPropertyData(StrokeDataConvert.STROKE_ID_GUID_KEY))
                                        {
                                            strokeGUID = emptyStrock.GetPropertyData(StrokeDataConvert.STROKE_ID_GUID_KEY) as string;
                                        }


                                        if (strokeType == Global.StrokeTypes.RectangleStroke.ToString())
                                        {
                                            Launcher.Studio.Annotation.ShapeStrokes.RectangleStroke rectangleStroke = new Launcher.Studio.Annotation.ShapeStrokes.RectangleStroke(emptyStrock.StylusPoints, emptyStrock.DrawingAttributes);
                                            if (!string.IsNullOrEmpty(strokeGUID))
                                            {
                                                rectangleStroke.AddPropertyData(StrokeDataConvert.STROKE_ID_GUID_KEY, strokeGUID);
                                            }
                                            clip.Strokes.Add(rectangleStroke);
                                        }
                                        else if (strokeType == Global.StrokeTypes.EllipseStroke.ToString())
                                        {
                                            Launcher.Studio.Annotation.ShapeStrokes.EllipseStroke ellipseStroke = new Launcher.Studio.Annotation.ShapeStrokes.EllipseStroke(emptyStrock.StylusPoints, emptyStrock.DrawingAttributes);
                                            if (!string.IsNullOrEmpty(strokeGUID))
                                            {
                                                ellipseStroke.AddPropertyData(StrokeDataConvert.STROKE_ID_GUID_KEY, strokeGUID);
                                            }
                                            clip.Strokes.Add(ellipseStroke);
                                        }
                                        else if (strokeType == Global.StrokeTypes.LineStroke.ToString())
                                        {
                                            Launcher.Studio.Annotation.ShapeStrokes.LineStroke lineStroke = new Launcher.Studio.Annotation.ShapeStrokes.LineStroke(emptyStrock.StylusPoints, emptyStrock.DrawingAttributes);
                                            if (!string.IsNullOrEmpty(strokeGUID))
                                            {
                                                lineStroke.AddPropertyData(StrokeDataConvert.STROKE_ID_GUID_KEY, strokeGUID);
                                            }
                                            clip.Strokes.Add(lineStroke);
                                        }
                                        else if (strokeType == Global.StrokeTypes.ImageStroke.ToString())
                                        {
                                            // An image stroke becomes an image layer rather than a
                                            // stroke. Its first two points span the image
                                            // rectangle, and the value stored under the image key
                                            // becomes the image's SourceBase64String.
                                            string srcPath = string.Empty;
                                            if (emptyStrock.GetPropertyData(Global.strokeImage) != null)
                                                srcPath = emptyStrock.GetPropertyData(Global.strokeImage).ToString();
                                            if (!String.IsNullOrEmpty(srcPath))
                                            {
                                                // Strokes with fewer than two points cannot span a
                                                // rectangle, and continue moves on to the next
                                                // stroke in the file.
                                                if (emptyStrock.StylusPoints.Count < 2)
                                                    continue;

                                                StylusPoint leftButtom = emptyStrock.StylusPoints[0];
                                                StylusPoint rightTop = emptyStrock.StylusPoints[1];
                                                // Images whose corners are 100 units apart or less
                                                // are dropped. For points 50,300 and 250,100, the
                                                // rectangle sits at 50,100 and is 200 by 200, the
                                                // distance is about 283, and MarginLoc becomes
                                                // 50,100,250,300 from the rectangle's left, top,
                                                // right and bottom edges.
                                                if (((Point)leftButtom - (Point)rightTop).Length>100)
                                                {
                                                    Rect ImageRect = new Rect((Point)leftButtom, (Point)rightTop);
                                                    LayerInfo layer = new LayerInfo();
                                                    layer.ViewID = Guid.NewGuid();
                                                    layer.TypeOfLayer = ViewType.ImageView.ToString();
                                                    layer.IsLock = false;
                                                    layer.IsVisable = true;
                                                    var image = new Launcher.Studio.Models.Project.ImageEntityModel();
                                                    image.ImageHeight = ImageRect.Height;
                                                    image.ImageWidth = ImageRect.Width;
                                                    image.SourceBase64String = srcPath;
                                                    image.MarginLoc = new System.Windows.Thickness(ImageRect.Left, ImageRect.Top, ImageRect.Right, ImageRect.Bottom);
                                                    layer.ViewObject = image;
                                                    string strlayerName = layer.Description = LocalText.Lang.Layer_typePicture;
                                                    layer.LayerName = strlayerName;
                                                    clip.LayerList.Add(layer);
                                                }
                                            }
                                        }
                                        else if (strokeType == Global.StrokeTypes.Stroke.ToString())
                                        {
                                            clip.Strokes.Add(emptyStrock);
                                        }
                                    }
                                }
                                strockFile.Close();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Version 4.0 files kept stickies, the lower third, shared windows and screens,
                // videos and ThumbPath on the scene. Each of these becomes a visible, unlocked
                // layer with a new view ID, added in that order to the clip whose ID matches the
                // scene. Scenes without a matching clip are skipped.
                if (ProjectEntity.ProjectVersion == "4.0")
                {
                    try
                    {
                        foreach (var scene in ProjectEntity.SceneLst)
                        {
                            var clip = ProjectEntity.ClipLst.FirstOrDefault(x => x.ID == scene.ID);

                            if (clip != null)
                            {
                                if (scene.StickyModelList != null)
                                {
                                    foreach (var stickEntity in scene.StickyModelList)
                                    {
                                        LayerInfo layer = new LayerInfo();
                                        layer.ViewID = Guid.NewGuid();
                                        layer.TypeOfLayer = stickEntity.IsTextView ? ViewType.TextView.ToString() : ViewType.StickyNoteView.ToString();
                                        layer.IsLock = false;
                                        layer.IsVisable = true;
                                        layer.ViewObject = stickEntity;

                                        clip.LayerList.Add(layer);


                                    }
                                }
                                if (scene.LowerThirdModel != null)
                                {
                                    LayerInfo layer = new LayerInfo();
                                    layer.ViewID = Guid.NewGuid();
                                    layer.TypeOfLayer = ViewType.LowerThirdView.ToString();
                                    layer.IsLock = false;
                                    layer.IsVisable = true;
                                    layer.ViewObject = scene.LowerThirdModel;
                                    string strlayerName = layer.Description = LocalText.Lang.Layer_typeLowerThird;
                                    layer.LayerName = strlayerName;
                                    clip.LayerList.Add(layer);
                                }
                                if (scene.ShareItemList != null)
                                {
                                    foreach (var shareItem in scene.ShareItemList)
                                    {
                                        LayerInfo layer = new LayerInfo();
                                        layer.ViewID = Guid.NewGuid();
                                        layer.TypeOfLayer = ViewType.ShareView.ToString();
                                        layer.IsLock = false;
                                        layer.IsVisable = true;
                                        layer.ViewObject = shareItem;
                                        if (shareItem.IsShareScreen)
                                        {
                                            layer.LayerName = LocalText.Lang.Layer_typeMonitor;
                                            // A shared screen is described by its position among
                                            // all screens sorted by device name. With screens
                                            // named B and A, the sorted order is A, B, so an item
                                            // on B becomes Screen 2. If the item's screen is not
                                            // currently connected, no description is set.
                                            var allScreens = System.Windows.Forms.Screen.AllScreens;
                                            List<System.Windows.Forms.Screen> screenList = allScreens.OrderBy(s => s.DeviceName).ToList();
                                            var selectedScreen = allScreens.FirstOrDefault(s => s.DeviceName == shareItem.DeviceName);
                                            if (selectedScreen != null)
                                            {
                                                int index = screenList.IndexOf(selectedScreen);
                                                layer.Description = "Screen " + (index+1);
                                            }
                                        }
                                        else
                                        {
                                            layer.LayerName = LocalText.Lang.Layer_typeApplication;
                                            layer.Description = shareItem.Name;
                                        }


                                        clip.LayerList.Add(layer);
                                    }
                                }
                                if (scene.VideoItemList != null)
                                {
                                    foreach (var videoItem in scene.VideoItemList)
                                    {
                                        LayerInfo layer = new LayerInfo();
                                        layer.ViewID = Guid.NewGuid();
                                        layer.TypeOfLayer = ViewType.VideoView.ToString();
                                        layer.IsLock = false;
                                        layer.IsVisable = true;
                                        layer.ViewObject = videoItem;
                                        string strlayerName = layer.Description = LocalText.Lang.Layer_typeVideo;
                                        layer.LayerName = strlayerName;
                                        clip.LayerList.Add(layer);
                                    }
                                }
                                if (!String.IsNullOrEmpty(scene.ThumbPath))
                                {
                                    LayerInfo layer = new LayerInfo();
                                    layer.ViewID = Guid.NewGuid();
                                    layer.TypeOfLayer = ViewType.BackgroundView.ToString();
                                    layer.IsLock = false;
                                    layer.IsVisable = true;
                                    layer.ViewObject = scene.ThumbPath;
                                    string strlayerName = layer.Description = LocalText.Lang.Layer_typePowerPoint;
                                    layer.LayerName = strlayerName;
                                    clip.LayerList.Add(layer);
                                }

                            }

                        }
                    }
                    catch (Exception)
                    {
                    }


                }
                // Files from 4.0 and 4.4 mark each scene's persona sizing as 4.4 and keep the
                // current persona margin as the original one. Because saving writes 4.5, this runs
                // only until the file is saved again.
                if (ProjectEntity.ProjectVersion == "4.0" || ProjectEntity.ProjectVersion == "4.4")
                {
                    try
                    {
                        foreach (var scene in ProjectEntity.SceneLst)
                        {
                            scene.PersonaResizeVersion = "4.4";
                            scene.OrgPersonaMarginLoc = scene.PersonaMarginLoc;
                        }


                    }
                    catch (Exception)
                    {
                    }


                }
                // Copying into this instance keeps runtime state such as the sync status on this
                // object. The scene and clip lists move over by reference. ProjectVersion keeps
                // the loaded value, for example 4.0, until the next SaveProjectToXml sets it to
                // 4.5.
                CopyData(ProjectEntity, this);


                // Validity is checked on this instance after the copy, so a false result still
                // leaves the loaded data in place.
                if (!IsValidData())
                {
                    bRet = false;
                }

            }
            catch (Exception)
            {
                bRet = false;

            }
            return bRet;
        }
        #endregion method

        #region variable
        /// <summary>
        /// Static, so every instance shares it; SaveProjectToXml is its only user.
        /// </summary>
        private static object projectFileLock = new object();
        #endregion variable
    }
}
