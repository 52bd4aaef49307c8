/*
 * Keeps the avatar list shown in the UI in step with avatar model files on disk and in the cloud.
 * Loading scans three folders for PNG thumbnails and pairs each one with a .vrm or .rvrm model
 * beside it. Local import copies picked .vrm files, or converts .glb files with an external
 * converter, then renders a thumbnail with an external executable. For premium users, cloud sync
 * compares the server list with the cached CloudAvatars setting, deletes stale models and
 * downloads new ones two at a time. All changes to Avatars are made under _avatarLock, and
 * per-item completion counting drives the download batch forward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using PresenterAvatar.Helpers;
using PresenterAvatar.Models;
using RelayCommand = LiveResources.RelayCommand;
using System.Windows.Data;
using System.Windows;
using System.Windows.Threading;
using PresenterAvatar.ViewModels.Dialogs;
using Downloader;
using psy;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;

namespace PresenterAvatar.ViewModels
{
    /// <summary>
    /// View model behind the avatar picker: owns the Avatars collection, the selected avatar, local
    /// import with its progress timer, and the cloud download batch state.
    /// </summary>
    public class AvatarViewModel : ViewModelBase
    {
        /// <summary>
        /// Guards every insert and removal on Avatars. The same object is passed to
        /// EnableCollectionSynchronization, so WPF bindings take this lock when they read the
        /// collection while worker threads change it.
        /// </summary>
        private object _avatarLock = new object();

        #region Constructor
        public AvatarViewModel()
        {
            Avatars = new ObservableCollection<Avatar>();
            // Enable synchronization so the UI can be updated asynchronously from another thread.
            BindingOperations.EnableCollectionSynchronization(Avatars, _avatarLock);
            // Each command handler ignores its CanExecute side; the delete command receives the
            // clicked Avatar as its parameter.
            AddNewAvatarCommand = new RelayCommand(OnAddNewAvatarCommandAsync);
            DeleteAvatarCommand = new RelayCommand(OnDeleteAvatar);
            CancelImportAvatarCommand = new RelayCommand(OnCancelImportAvatar);
        }

        #endregion Constructor

        #region Constant
        /// <summary>
        /// New avatars go in at index 1 because LoadAvatarsAsync puts the default entry whose
        /// thumbnail name contains "add" at index 0.
        /// </summary>
        private const int DEFAULT_INSERT_AVATAR_INDEX = 1;
        /// <summary>
        /// Estimated milliseconds to import one file; the progress timer spreads this over 100
        /// ticks per file.
        /// </summary>
        private const double AVATA_IMPORT_TIME = 3900d;
        /// <summary>
        /// Timer-driven progress stops here, so only a finished import shows 100.
        /// </summary>
        private const double AVATAR_MAX_PROGRESS_PERCENT = 99d;
        private const double AVATAR_COMPLETE_PERCENT = 100d;
        /// <summary>
        /// Used both as the downloader's parallel part count for one file and as the number of
        /// files started together in one download group.
        /// </summary>
        private const int AVATAR_DOWNLOADER_NUM_THREAD = 2;
        private const string GLB_FILE_PATTERN = "[a-z0-9-]+\\.glb";
        /// <summary>
        /// Classic Windows path length limit; longer destination paths get a GUID file name
        /// instead.
        /// </summary>
        private const int MAX_PATH = 260;
        #endregion Constant

        #region Properties
        /// <summary>
        /// Created anew for each local import and stopped in DisposeTimer when the import ends.
        /// </summary>
        private DispatcherTimer avatarImportDispatcherTimer;
        public string AvatarSelectedDefault { get; set; }

        /// <summary>
        /// Install location of the avatar runtime; the converter and thumbnail executables are
        /// resolved from paths under it.
        /// </summary>
        private string AvatarInstallFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Milerel", "Avatar");
        private string AvatarModelConverterFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Milerel", "Avatar", "ModelConverter");
        private string AvatarDefaultFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Milerel", "Avatar", "Avatars");
        private string MilerelAvatarExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Milerel", "Avatar", "MilerelAvatar.exe");
        /// <summary>
        /// Models imported by the user; entries loaded from here are marked local.
        /// </summary>
        private string AvatarCustomFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Milerel", "AvatarData", "CustomAvatars");
        /// <summary>
        /// Models downloaded from the cloud; entries loaded from here are marked non-local and must
        /// have a matching CloudAvatars setting with an id.
        /// </summary>
        private string AvatarCloudFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Milerel", "AvatarData", "CloudAvatars");
        private string AvatarDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Milerel", "AvatarData");
        private const string MilerelAvatarConvertExe = "avatar-build.exe";
        private const string MilerelAvatarMicDevicesTxt = "MicDevices.txt";
        /// <summary>
        /// A random name is appended per conversion, so each .glb conversion works in its own
        /// temporary folder.
        /// </summary>
        private readonly string AvatarConvertTempPathPrefix = @"C:\ProgramData\glbConvert_";
        /// <summary>
        /// Created lazily by OnAddingNewAvatarsAsync and disposed and nulled in DisposeTimer, so
        /// each import starts with a fresh, uncancelled source.
        /// </summary>
        private CancellationTokenSource ImportAvatarCancellation;
        /// <summary>
        /// Replaced with a new source for each cloud download batch; cancelling it stops pending
        /// downloads and imports of that batch.
        /// </summary>
        private CancellationTokenSource ImportCloudAvatarCancellation;

        /// <summary>
        /// Percentage added per timer tick; set to 1.5 for a single file and 1.2 for several.
        /// </summary>
        private double _timerTickPercentage = 1f;
        private bool _isReSelected = false;
        /// <summary>
        /// Every set, even with the same value, raises AvatarCalibrateTrigger.
        /// </summary>
        public bool IsReSelected
        {
            get => _isReSelected;
            set
            {
                _isReSelected = value;
                OnPropertyChanged("IsReSelected");
                if (AvatarCalibrateTrigger != null) AvatarCalibrateTrigger(this, null);
            }
        }

        private Avatar _avatarSelected;
        /// <summary>
        /// Setting this notifies the binding, then raises ItemSelectionChanged with the model path,
        /// or null when the selection is cleared.
        /// </summary>
        public Avatar AvatarSelected
        {
            get => _avatarSelected;
            set
            {
                _avatarSelected = value;
                OnPropertyChanged("AvatarSelected");
                ItemSelectionChanged(this, _avatarSelected?.FilePath);
            }
        }

        private ObservableCollection<Avatar> _avatars;
        public ObservableCollection<Avatar> Avatars
        {
            get => _avatars;
            set
            {
                _avatars = value;
                OnPropertyChanged("Avatars");
            }
        }

        private bool _isImportingAvatar = false;
        /// <summary>
        /// True while a local import runs; set at the start of OnAddingNewAvatarsAsync and cleared
        /// in its finally block.
        /// </summary>
        public bool IsImportingAvatar
        {
            get => _isImportingAvatar;
            set
            {
                _isImportingAvatar = value;
                OnPropertyChanged("IsImportingAvatar");
            }
        }

        private bool _isSyncModel = false;
        /// <summary>
        /// True while cloud cleanup or downloading is in progress; cleared when the last item of a
        /// batch completes or the sync is closed.
        /// </summary>
        public bool IsSyncModel
        {
            get => _isSyncModel;
            set
            {
                _isSyncModel = value;
                OnPropertyChanged("IsSyncModel");
            }
        }

        private double _downloadAvatarProgress;
        /// <summary>
        /// Percentage 0–100 shown for a local import, advanced by the timer and set to 100 on
        /// success.
        /// </summary>
        public double DownloadAvatarProgress
        {
            get => _downloadAvatarProgress;
            set
            {
                _downloadAvatarProgress = value;
                OnPropertyChanged("DownloadAvatarProgress");
            }
        }

        /// <summary>
        /// Only the write side is used, around adding a cloud avatar to the settings and saving
        /// them, because imports of different downloads can finish on different threads.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim _avtCloudSettingLock = new System.Threading.ReaderWriterLockSlim();
        /// <summary>
        /// Serialises updates to the download counters and the group index in
        /// IsModelDownloadComplete.
        /// </summary>
        private readonly object _avtCloudDownloadLock = new object();
        /// <summary>
        /// Set when a batch starts and cleared when its last item completes or the sync is closed;
        /// while set, CheckAndDownloadAvatarModels does not start another batch.
        /// </summary>
        private bool _isDownloadingAvatarModel = false;
        /// <summary>
        /// Reset at the start of each batch; any failed download or import sets it, and the error
        /// message event fires once the batch completes.
        /// </summary>
        private bool _haveDownloadingErrors = false;
        /// <summary>
        /// Counts finished items of the current batch, whether they succeeded, failed or were
        /// skipped; reset to 0 when it reaches the total.
        /// </summary>
        private int CloudAvatarDownloadedCounter = 0;
        private int CloudAvatarDownloadedTotal = 0;
        /// <summary>
        /// Index of the download group the polling loop in DownloadAvatarModels should start next;
        /// advanced every two completions.
        /// </summary>
        private int CurrentCloudAvatarGroup = 0;
        #endregion

        #region Command
        public RelayCommand AddNewAvatarCommand { get; set; }
        public RelayCommand DeleteAvatarCommand { get; set; }
        public RelayCommand CancelImportAvatarCommand { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// ItemSelectionChanged carries the selected model path. AvatarSelectionDeleted carries the
        /// deleted model path. EmptyCollection fires when no entry with a model path remains.
        /// AvatarImporting fires before local or cloud imports start, and
        /// ShowSyncAvatarErrorMessage fires when a sync batch had failures.
        /// </summary>
        public event EventHandler<string> ItemSelectionChanged;
        public event EventHandler AvatarCalibrateTrigger;
        public event EventHandler<string> AvatarSelectionDeleted;
        public event EventHandler EmptyCollection;
        public event EventHandler AvatarImporting;
        public event EventHandler ShowSyncAvatarErrorMessage;
        #endregion Events

        #region Method
        /// <summary>
        /// Delete selected avatar
        /// </summary>
        /// <param name="file"></param>
        private void DeleteAvatar(Avatar delete)
        {
            // Deletes the model file and its thumbnail first, then reports the deletion and
            // removes the entry. If a file delete throws, the exception is logged and the entry
            // stays in the list.
            try
            {
                File.Delete(delete.FilePath);
                File.Delete(delete.ImageThumb);
                AvatarSelectionDeleted?.Invoke(this, delete.FilePath);
                lock (_avatarLock) Avatars.Remove(delete);

                // Entries without a FilePath, such as a default thumbnail with no model beside it,
                // do not count, so the collection is treated as empty once only such entries
                // remain.
                if (!Avatars.Where(x => x.FilePath != null).Any() &&
                    EmptyCollection != null)
                {
                    EmptyCollection(null, null);
                }
            }
            catch (Exception ex)
            {
                Global.Logger?.Log(Severity.Failed, $"Exception when deleting avatar: {ex.Message}");
            }
        }


        /// <summary>
        /// Delete avatar when click delete avatar button
        /// If avatar model is cloud model, then delete from setting too
        /// </summary>
        /// <param name="obj"></param>
        private void OnDeleteAvatar(object parameter)
        {
            // The general confirmation comes first; a null or non-Avatar parameter is ignored only
            // after the user has confirmed.
            var dialog = new DeleteAvatarDialogViewModel();
            if (dialog.ShowDialog() == true)
            {
                if (parameter == null)
                {
                    return;
                }

                if (parameter is Avatar)
                {
                    var avatar = (Avatar)parameter;
                    // If delete a cloud avatar, remove it from setting
                    if (!avatar.IsLocal)
                    {
                        // Declining this second dialog keeps the settings entry and the server
                        // copy, but the local files are still deleted below.
                        var dialogCloud = new DeleteCloudAvatarDialogViewModel();
                        if (dialogCloud.ShowDialog() == true)
                        {
                            Properties.Settings.Default.CloudAvatars.RemoveAll(x => x.Id == avatar.CloudId);
                            RalbeRex.AvatarDeleteResponse response;
                            // Skipped entirely when Global.RalbeRex is null; the response is only
                            // used for logging.
                            Global.RalbeRex?.DeleteAvatar(avatar.CloudId, out response);
                            Global.Logger?.Log(Severity.Info, $"Delete cloud avatar id {avatar.CloudId}: response?.Status?.Content?.Message");
                        }
                    }
                    DeleteAvatar(avatar);
                }
            }
        }

        /// <summary>
        /// Cancel import avatar
        /// </summary>
        /// <param name="obj"></param>
        private void OnCancelImportAvatar(object parameter)
        {
            // Affects only a local import; cloud downloads use ImportCloudAvatarCancellation.
            if (ImportAvatarCancellation != null)
            {
                ImportAvatarCancellation.Cancel();
            }
        }

        /// <summary>
        /// Add new Avatar
        /// </summary>
        /// <param name="parameter"></param>
        private async void OnAddNewAvatarCommandAsync(object parameter)
        {
            // Listeners are notified before the file dialog opens, even if the user then cancels
            // it.
            AvatarImporting?.Invoke(null, null);
            await OnAddingNewAvatarsAsync();
        }

        /// <summary>
        /// Determine whether or not the information is premium.
        /// </summary>
        /// <returns></returns>
        private bool IsPremiumUser()
        {
            // Premiere and Subscribed both count as premium; any other status hides cloud avatars
            // and clears their cache in LoadAvatarsAsync.
            var pack = Global.LoginResult.subscriptionStatus;
            return pack == RalbeRex.SubscriptionStatus.Premiere ||
                pack == RalbeRex.SubscriptionStatus.Subscribed;
        }

        /// <summary>
        /// Load avatar model data include 2 part , local and cloud
        /// </summary>
        /// <returns></returns>
        public async Task LoadAvatarsAsync()
        {
            // Scans one folder's PNG thumbnails and adds an Avatar for each. The model is the .vrm
            // with the same name, else the .rvrm, else FilePath stays null. Runs on a thread-pool
            // thread, hence the locking around Avatars.
            Action<string, bool, bool> LoadAvatarFromFolder =
            (string rootDir, bool isDefault, bool isLocal) =>
            {
                if (Directory.Exists(rootDir))
                {
                    foreach (var path in Directory.GetFiles(rootDir, "*.png"))
                    {
                        // In the default folder, thumbnails whose names contain "off" are not
                        // avatars and are skipped.
                        if (isDefault && Path.GetFileName(path).Contains("off"))
                            continue;

                        var newAvatar = new Avatar();
                        newAvatar.ImageThumb = path;
                        if (System.IO.File.Exists(path.Replace("png", "vrm")))
                        {
                            newAvatar.FilePath = path.Replace("png", "vrm");
                        }
                        else if (System.IO.File.Exists(path.Replace("png", "rvrm")))
                        {
                            newAvatar.FilePath = path.Replace("png", "rvrm");
                        }
                        // The settings cache is keyed by full model path, so a cloud model moved
                        // or renamed on disk loses its id here.
                        var temp = Properties.Settings.Default.CloudAvatars.Find(x => x.FileName == newAvatar.FilePath);
                        newAvatar.IsLocal = isLocal;
                        newAvatar.CloudId = !string.IsNullOrEmpty(temp?.Id) ? temp?.Id : "";
                        // A cloud-folder model with no cached id is treated as left over from an
                        // earlier sync: its files are deleted and any id-less settings entry is
                        // dropped, so it never appears in the list.
                        if (!newAvatar.IsLocal && string.IsNullOrEmpty(newAvatar.CloudId))//dangling
                        {
                            if (File.Exists(newAvatar.FilePath))
                            {
                                File.Delete(newAvatar.FilePath);
                            }

                            if (File.Exists(newAvatar.ImageThumb))
                            {
                                File.Delete(newAvatar.ImageThumb);
                            }

                            //remove not involve files in setting.
                            if (temp != null)
                                Properties.Settings.Default.CloudAvatars.Remove(temp);

                            continue;
                        }
                        // The default thumbnail containing "add" goes to index 0, which is why new
                        // avatars are inserted at DEFAULT_INSERT_AVATAR_INDEX.
                        if (isDefault && Path.GetFileName(path).Contains("add"))
                        {
                            lock (_avatarLock) Avatars.Insert(0, newAvatar);
                        }
                        else
                        {
                            lock (_avatarLock) Avatars.Add(newAvatar);
                        }
                    }
                }
            };

            // Folders are scanned in order: custom, cloud (premium only), then default. The "add"
            // entry inserted at 0 during the last scan ends up first, followed by custom, cloud
            // and other default avatars.
            await Task.Run(() => LoadAvatarFromFolder(AvatarCustomFolder, false, true));
            if (IsPremiumUser())
            {
                await Task.Run(() => LoadAvatarFromFolder(AvatarCloudFolder, false, false));
            }
            else
            {
                // For non-premium users the cloud folder and its cached ids are wiped. The
                // settings are not saved here, so the cleared list persists only when something
                // else saves them.
                if (Directory.Exists(AvatarCloudFolder))
                {
                    try
                    {
                        Directory.Delete(AvatarCloudFolder, true);
                    }
                    catch (Exception ex)
                    {
                        Global.Logger?.Log(Severity.Failed,
                            $"Fail to delete folder {AvatarCloudFolder} because {ex.Message}");
                    }
                }
                Properties.Settings.Default.CloudAvatars.Clear();
            }
            await Task.Run(() => LoadAvatarFromFolder(AvatarDefaultFolder, true, true));
            // Restores the previous selection by model path; if no loaded avatar has that path,
            // the selection becomes null.
            if (AvatarSelectedDefault != null && AvatarSelectedDefault != string.Empty)
            {
                AvatarSelected = Avatars.Where(x => x.FilePath == AvatarSelectedDefault).FirstOrDefault();
            }
        }

        public async Task SyncAvatarFromCloud()
        {
            await Task.Run(() =>
            {
                Global.RalbeRex.ListAvatar(out RalbeRex.Avatars avatarslist);
                if (avatarslist != null)
                {
                    avatarslist.AvatarList = avatarslist.AvatarList.Where(
                    c => Array.Exists(c.Files.AvatarFileList, x => !x.FileType.Contains("image"))).ToArray(); // this is for only .vrm/.rvrm file
                }
            });
        }

        /// <summary>
        ///  list avatar creator in RalbeRex 
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public RalbeRex.Avatars ListAvatar(out string message)
        {
            // Returns null with a message when the service is missing, the call fails or no list
            // comes back. Otherwise it drops avatars that have only image files, leaving those
            // with a model file.
            RalbeRex.Avatars avatarslist = null;
            bool? result = Global.RalbeRex?.ListAvatar(out avatarslist);
            message = string.Empty;
            if (result == false || avatarslist == null || avatarslist.AvatarList == null)
            {
                message = "List avatar creator doesn\'t exist";
            }
            else
            {
                avatarslist.AvatarList = avatarslist?.AvatarList.Where(
                    c => Array.Exists(c.Files.AvatarFileList, x => !x.FileType.Contains("image"))).ToArray(); // this is for only .vrm/.rvrm file
            }

            return avatarslist;
        }

        /// <summary>
        /// Pairs a cloud avatar id with either its download URL or, in the cleanup list, the cached
        /// local model path.
        /// </summary>
        public class AvatarResource
        {
            public AvatarResource(string id, string uri)
            {
                this.Id = id;
                this.Uri = uri;
            }

            public string Id { get; set; }
            public string Uri { get; set; }

        }
        /// <summary>
        /// Load all avatar model from cloud
        /// </summary>
        /// <returns></returns>
        private (List<AvatarResource>, List<AvatarResource>) SyncAvatarModelFromCloud()
        {
            // Returns the cloud items that are not cached locally (to download) and the cached
            // items no longer on the cloud (to clean up). Both lists are compared by id and model
            // base name.
            List<AvatarResource> toDownloads = new List<AvatarResource>();
            List<AvatarResource> needToCleanups = new List<AvatarResource>();
            List<AvatarResource> cloudAvatars = new List<AvatarResource>();
            var avatars = ListAvatar(out var message);
            // A null list means the request failed, and nothing is cleaned up so the cache
            // survives outages. A non-null empty list means the account has no avatars, so every
            // cached entry is marked for cleanup.
            if (avatars == null || avatars.AvatarList == null || avatars.AvatarList.Length == 0)
            {
                if (avatars?.AvatarList != null && (avatars?.AvatarList?.Length == 0))
                {
                    foreach (var temp in Properties.Settings.Default.CloudAvatars)
                    {
                        needToCleanups.Add(new AvatarResource(temp.Id, temp.FileName));
                    }
                }
                Global.Logger?.Log(Severity.Info, $"Fail to get avatar list from cloud: {message}");

                return (toDownloads, needToCleanups);
            }
            else
            {
                Global.Logger?.Log(Severity.Info, $"Cloud avatar number item: {avatars?.AvatarList?.Length}");
            }

            // Takes the URL of the first non-image file of each cloud avatar; later model files of
            // the same avatar are ignored.
            foreach (var avtResponse in avatars.AvatarList)
            {
                foreach (var file in avtResponse.Files.AvatarFileList)
                {
                    if (!file.FileType.Contains("image"))
                    {
                        cloudAvatars.Add(new AvatarResource(avtResponse.Id, file.Url));
                        break;
                    }
                }
            }

            //from cloud-url, get the avatar model file name only
            var rg = new Regex(GLB_FILE_PATTERN);
            var cloudAvatarFileNames = new List<(string, string, string)>();
            foreach (var item in cloudAvatars)
            {
                // URLs without a .glb name matching the pattern are dropped and are neither
                // downloaded nor used to keep a cached entry.
                var match = rg.Match(item.Uri);
                if (match.Success)
                {
                    var cloudFName = (item.Id, item.Uri, Path.GetFileNameWithoutExtension(match.Value));
                    cloudAvatarFileNames.Add(cloudFName);
                }
            }

            var localFilenames = new List<string>();
            //determine if need to download
            foreach (var avt in Properties.Settings.Default.CloudAvatars)
            {
                // The cached path's base name is compared with the URL's, e.g.
                // "...\CloudAvatars\ab12-cd.rvrm" and ".../ab12-cd.glb" both give "ab12-cd". An
                // entry is kept only if some cloud item has both the same id and that name.
                var fname = Path.GetFileNameWithoutExtension(avt.FileName);
                localFilenames.Add(fname);
                if (string.IsNullOrEmpty(
                    cloudAvatarFileNames.Find(x => x.Item1 == avt.Id && x.Item3 == fname).Item1))
                {
                    needToCleanups.Add(new AvatarResource(avt.Id, avt.FileName));
                }
            }
            //cloud models which are not in local cache need to be downloaded
            toDownloads = cloudAvatarFileNames
                .Where(item => !localFilenames.Contains(item.Item3))
                .Select(item => new AvatarResource(item.Item1, item.Item2)).ToList();

            if (toDownloads.Count > 0)
            {
                Global.Logger?.Log(Severity.Info, $"There are {toDownloads.Count} new avatar models on cloud");
            }
            else
            {
                Global.Logger?.Log(Severity.Info, $"There is no new avatar models on cloud");
            }
            return (toDownloads, needToCleanups);
        }

        public string[] GetAvatarLipSyncMicList()
        {
            // The disable-lip-sync entry is always first, followed by one entry per line of the
            // device file. A read error is logged, and whatever lines were read before it are
            // kept.
            var micList = new List<string>();
            micList.Add(Properties.Resources.AvatarDisableLipsyncItemText);
            var txtPath = Path.Combine(AvatarDataFolder, MilerelAvatarMicDevicesTxt);
            if (File.Exists(txtPath))
            {
                try
                {
                    foreach (var line in File.ReadLines(txtPath))
                    {
                        micList.Add(line);
                    }
                }
                catch (Exception ex)
                {
                    Global.Logger?.Log(Severity.Failed, $"LoadAvatarMicrophoneDevices exception: {ex.Message}");
                }
            }

            return micList.ToArray();
        }

        public bool IsAvatarMicDeviceListLoaded()
        {
            // The device list counts as loaded once the text file exists, whatever its content.
            var txtPath = Path.Combine(AvatarDataFolder, MilerelAvatarMicDevicesTxt);
            return File.Exists(txtPath);
        }

        /// <summary>
        /// Import a downloaded cloud avatar model into the cloud avatar folder
        /// </summary>
        /// <param name="path"></param>
        /// <param name="id"></param>
        /// <param name="tokenSource"></param>
        /// <returns></returns>
        private async Task ImportCloudAvatarModel(string path, string id, CancellationTokenSource tokenSource)
        {
            // The downloaded file is named after the .glb in its URL, so it normally goes through
            // conversion; other extensions are copied as they are.
            var temp = new Avatar();
            if (IsGlbFileExtension(path))
            {
                temp.FilePath = await ConvertAndCopyAvatarFileAsync(path, AvatarCloudFolder, tokenSource);
            }
            else
            {
                temp.FilePath = await CopyFileToFolderAsync(path, AvatarCloudFolder, tokenSource, true);
            }

            temp.IsLocal = false;
            temp.CloudId = id;
            // The thumbnail goes beside the model with a .png extension, which is how
            // LoadAvatarsAsync pairs them on the next start.
            string imageThumb = Path.ChangeExtension(temp.FilePath, "png");
            // The background is passed to the thumbnail tool only if this file exists next to the
            // application.
            string backgroundPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "S3Syncbackground_158x100.png");

            // Success is judged by the thumbnail file existing. Only then is the model cached in
            // the settings and shown; otherwise the model file is removed and the batch is flagged
            // as having errors.
            if (await GenerateAvatarThumbnailAsync(temp.FilePath, imageThumb, backgroundPath, tokenSource))
            {
                temp.ImageThumb = imageThumb;
                // Cache this to setting for maintenance
                _avtCloudSettingLock.EnterWriteLock();
                Properties.Settings.Default.CloudAvatars.Add(new CloudAvatar(temp.CloudId, temp.FilePath));
                Properties.Settings.Default.Save();
                _avtCloudSettingLock.ExitWriteLock();

                // The insert at index 1 shifts later items down by one, so index + 1 keeps the
                // same avatar selected, e.g. selected at 3 becomes 4. A selection at index 0 moves
                // to the new avatar, and no selection gives IndexOf -1 and is left alone.
                var index = Avatars.IndexOf(AvatarSelected);
                AddNewAvatar(temp);
                ++index;
                if (index > 0 && AvatarSelected != null)
                {
                    AvatarSelected = Avatars[index];
                }
            }
            else
            {
                Global.Logger?.Log(Severity.Failed, $"Error occured when importing {temp.FilePath}");
                if (File.Exists(temp.FilePath))
                {
                    File.Delete(temp.FilePath);
                }
                _haveDownloadingErrors = true;
            }
        }

        /// <summary>
        /// On add new avatar
        /// </summary>
        /// <param name="obj"></param>
        private async Task OnAddingNewAvatarsAsync()
        {
            // Only .vrm and .glb can be picked; .glb files are converted to .rvrm on import.
            var fileDialog = new OpenFileDialog()
            {
                Multiselect = true,
                Filter = "3D Models (*.vrm, *.glb)|*.vrm;*.glb"
            };

            if (fileDialog.ShowDialog() == true)
            {
                IsImportingAvatar = true;
                DownloadAvatarProgress = 0d;
                // The selection index is captured before any insert so it can be shifted by the
                // number of avatars added.
                int index = Avatars.IndexOf(AvatarSelected);
                string[] files = fileDialog.FileNames;
                var newAvatars = new List<Avatar>();
                try
                {
                    // An existing source is reused. DisposeTimer nulls it after each import, so in
                    // practice every import gets a new one.
                    if (ImportAvatarCancellation == null)
                    {
                        ImportAvatarCancellation = new CancellationTokenSource();
                    }

                    if (!Directory.Exists(AvatarCustomFolder))
                    {
                        Directory.CreateDirectory(AvatarCustomFolder);
                    }

                    // We need this for progress move fluently ( 3.9s for each file )
                    GenerateAvatarImportProgressTimer(files.Count());

                    foreach (var file in files)
                    {
                        // Cancellation is checked before each file. A cancel during a file is seen
                        // by the copy, convert and thumbnail steps that receive the source.
                        var token = ImportAvatarCancellation.Token;
                        token.ThrowIfCancellationRequested();

                        var newAvatar = new Avatar();
                        if (IsGlbFileExtension(file))
                        {
                            newAvatar.FilePath = await ConvertAndCopyAvatarFileAsync(file, AvatarCustomFolder, ImportAvatarCancellation);
                        }
                        else
                        {
                            newAvatar.FilePath = await CopyFileToFolderAsync(file, AvatarCustomFolder, ImportAvatarCancellation, true);
                        }

                        string imageThumb = Path.ChangeExtension(newAvatar.FilePath, "png");
                        // An empty background path makes the thumbnail tool run without a
                        // background.
                        if (await GenerateAvatarThumbnailAsync(newAvatar.FilePath, imageThumb, "", ImportAvatarCancellation))
                        {
                            newAvatar.ImageThumb = imageThumb;
                            newAvatar.IsLocal = true;
                            newAvatar.CloudId = "";
                            newAvatars.Add(newAvatar);
                        }
                        else
                        {
                            // The failed model file is deleted only if the user confirms the
                            // unsupported-format dialog; otherwise it stays in the custom folder
                            // without a thumbnail.
                            Global.Logger?.Log(Severity.Failed, $"Error occured when importing {newAvatar.FilePath}");
                            var unsupportedDialog = new UnsupportedFormatAvatarDialogViewModel();
                            if (unsupportedDialog.ShowDialog() == true && File.Exists(newAvatar.FilePath))
                            {
                                File.Delete(newAvatar.FilePath);
                            }
                        }
                    }
                }
                catch (System.OperationCanceledException oce)
                {
                    Global.Logger?.Log(Severity.Info, $"OperationCanceledException from OnAddingNewAvatarsAsync: {oce.Message}");
                }
                catch (Exception ex)
                {
                    Global.Logger?.Log(Severity.Failed, $"Exception from OnAddingNewAvatarsAsync: {ex.Message}");
                }
                finally
                {
                    // On cancel, nothing from this batch is added to the list, and the model and
                    // thumbnail files of the avatars already imported are deleted.
                    if (ImportAvatarCancellation.IsCancellationRequested)
                    {
                        foreach (var avatar in newAvatars)
                        {
                            if (File.Exists(avatar.FilePath))
                            {
                                File.Delete(avatar.FilePath);
                            }
                            if (File.Exists(avatar.ImageThumb))
                            {
                                File.Delete(avatar.ImageThumb);
                            }
                        }
                    }
                    else
                    {
                        // Each insert at index 1 shifts the selected item, so index grows once per
                        // avatar, e.g. selected at 2 with three new avatars becomes 5.
                        foreach (var avatar in newAvatars)
                        {
                            AddNewAvatar(avatar);
                            ++index;
                        }

                        DownloadAvatarProgress = AVATAR_COMPLETE_PERCENT;
                    }

                    // Restores the same selection at its new position; with no prior selection,
                    // AvatarSelected stays null.
                    if (index > 0 && AvatarSelected != null)
                    {
                        AvatarSelected = Avatars[index];
                    }

                    IsImportingAvatar = false;
                    // Also disposes and nulls the cancellation source, so the next import starts
                    // uncancelled.
                    DisposeTimer();
                }
            }
        }

        #region Import Avatar Timer Handle
        /// <summary>
        /// Generate Event for timer reporting import avatar progress
        /// </summary>
        private void GenerateAvatarImportProgressTimer(int count)
        {
            // Tick interval is count × 3900 / 100 ms. For one file: 39 ms ticks at 1.5 each reach
            // 99 after 66 ticks, about 2.6 s. For two files: 78 ms ticks at 1.2 each reach 99
            // after 83 ticks, about 6.5 s.
            double stepTimeMs = (count * AVATA_IMPORT_TIME) / AVATAR_COMPLETE_PERCENT;
            avatarImportDispatcherTimer = new DispatcherTimer();
            avatarImportDispatcherTimer.Interval = TimeSpan.FromMilliseconds(stepTimeMs);
            avatarImportDispatcherTimer.Tick += AvatarImportProgressTimer_Tick;
            _timerTickPercentage = count == 1 ? 1.5f : 1.2f;
            avatarImportDispatcherTimer.Start();
        }

        /// <summary>
        /// If user canceled import avatar then we should 
        /// dispose CancellationTokenSource and Timer
        /// </summary>
        private void DisposeTimer()
        {
            // Ends the import: releases the token source, stops the timer and detaches its handler
            // so the timer created for the next import is the only one updating progress.
            if (ImportAvatarCancellation != null)
            {
                ImportAvatarCancellation.Dispose();
                ImportAvatarCancellation = null;
            }

            avatarImportDispatcherTimer.Stop();
            avatarImportDispatcherTimer.Tick -= AvatarImportProgressTimer_Tick;
        }

        /// <summary>
        /// Increase import avatar progress every {stepTimeMs }ms
        /// We should not increase value greater than 99% until the
        /// import process finish (means 100% done)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AvatarImportProgressTimer_Tick(object sender, EventArgs e)
        {
            // After a cancel the timer stops but this tick still adds its step.
            if (ImportAvatarCancellation.IsCancellationRequested)
            {
                avatarImportDispatcherTimer.Stop();
            }

            // Clamped at 99 so the bar never shows completion before OnAddingNewAvatarsAsync sets
            // 100.
            DownloadAvatarProgress = Math.Min(DownloadAvatarProgress + _timerTickPercentage, AVATAR_MAX_PROGRESS_PERCENT);
        }
        #endregion Import Avatar Timer Handle

        /// <summary>
        /// Generate some needed information from .rvrm path
        ///  1. Thumbnail path (*.png file)
        ///  2. file type (*.vrm/*.rvrm)
        /// </summary>
        /// <param name="path"></param>
        private void AddNewAvatar(string path)
        {
            // Builds an entry from any model path. If both a .vrm and an .rvrm exist, the .rvrm
            // wins because it is checked second; if neither exists, FilePath stays null.
            var avatar = new Avatar();
            avatar.ImageThumb = GetAvatarThumbnailPath(path);
            string vrmPath = Path.ChangeExtension(path, "vrm");
            string rvrmPath = Path.ChangeExtension(path, "rvrm");
            if (File.Exists(vrmPath))
            {
                avatar.FilePath = vrmPath;
            }

            if (File.Exists(rvrmPath))
            {
                avatar.FilePath = rvrmPath;
            }

            AddNewAvatar(avatar);
        }

        /// <summary>
        /// Add new avatar model to AvatarCollection, insert to
        /// {DEFAULT_INSERT_AVATAR_INDEX}th index
        /// </summary>
        /// <param name="avatar"></param>
        private void AddNewAvatar(Avatar avatar)
        {
            // Index 1 keeps the "add" entry at position 0 when it is present.
            lock (_avatarLock) Avatars.Insert(DEFAULT_INSERT_AVATAR_INDEX, avatar);
        }

        /// <summary>
        /// Generate avatar model thumbnail by using MilerelAvatar.exe
        /// </summary>
        /// <param name="modelPath"></param>
        /// <param name="thumbnailPath"></param>
        private async Task<bool> GenerateAvatarThumbnailAsync(string modelPath, string thumbnailPath,
            string backgroundPath, CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                // An already-cancelled source raises TaskCanceledException, which the catch below
                // logs and rethrows to the caller.
                if (cancellationTokenSource?.IsCancellationRequested == true)
                {
                    throw new TaskCanceledException("GenerateAvatarThumbnailAsync canceled!");
                }

                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = MilerelAvatarExe;
                // The background argument is added only for a non-empty path to an existing file;
                // otherwise the thumbnail uses the tool's default background.
                if (!string.IsNullOrEmpty(backgroundPath) && File.Exists(backgroundPath))
                {
                    info.Arguments = $" -createThumbnail 1 -inModelPath \"{modelPath}\" -inBackgroundPath \"{backgroundPath}\"" +
                                     $" -outThumbnailPath \"{thumbnailPath}\" -app presenter -batchMode";
                }
                else
                {
                    info.Arguments = $" -createThumbnail 1 -inModelPath \"{modelPath}\"" +
                                     $" -outThumbnailPath \"{thumbnailPath}\" -app presenter -batchMode";
                }
                info.WindowStyle = ProcessWindowStyle.Hidden;

                // The tool runs hidden with a 60-second limit passed to the helper. Any exception
                // from the run is logged and rethrown, not turned into false.
                await ProcessAsyncHelper.RunAsync(info, cancellationTokenSource, 60 * 1000);
            }
            catch (Exception e)
            {
                Global.Logger?.Log(Severity.Failed, $"Exception from GenerateAvatarThumbnailAsync: {e.Message}");
                throw;
            }

            // Success depends only on the thumbnail file existing afterwards, not on the tool's
            // exit code.
            return File.Exists(thumbnailPath);
        }

        /// <summary>
        /// Copy new selected avatar
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task<string> CopyFileAsync(string filename, string destinationFile,
            CancellationTokenSource cancellationTokenSource, bool overwrite = true)
        {
            // If destinationFile is too long, rename it with a guid, same ext
            var rootFolder = Path.GetDirectoryName(destinationFile);
            // If the full destination path is longer than 260 characters, its file name is
            // replaced by a GUID cut to the space left after the folder. The original extension is
            // kept. For example, a 240-character folder leaves 20 characters for the GUID.
            var allowedNameLength = MAX_PATH - rootFolder.Length;
            if (destinationFile.Length > MAX_PATH)
            {
                var guid = Guid.NewGuid().ToString();
                if (guid.Length > allowedNameLength)
                {
                    guid = guid.Remove(allowedNameLength, guid.Length - allowedNameLength);
                }
                destinationFile = Path.Combine(rootFolder, guid + Path.GetExtension(destinationFile));
            }

            // A missing source returns an empty string instead of throwing, and callers treat that
            // as failure.
            if (!File.Exists(filename))
            {
                Global.Logger?.Log(Severity.Failed, $"CopyFileAsync: Can't copy file, because this file {filename} is not exist!");
                return string.Empty;
            }

            try
            {
                // With overwrite false, an existing destination is returned as is without copying;
                // with overwrite true it is deleted first.
                if (File.Exists(destinationFile))
                {
                    if (overwrite == false)
                    {
                        return destinationFile;
                    }
                    else
                    {
                        File.Delete(destinationFile);
                    }
                }

                // When a token source is given, the copy uses a 4 KB buffer and stops with an
                // exception on cancel.
                using (FileStream sourceStream = File.Open(filename, FileMode.Open))
                {
                    using (FileStream destinationStream = File.Create(destinationFile))
                    {
                        if (cancellationTokenSource == null)
                        {
                            await sourceStream.CopyToAsync(destinationStream);
                        }
                        else
                        {
                            await sourceStream.CopyToAsync(destinationStream, 1024 * 4, cancellationTokenSource.Token);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Copy failures, including cancellation, are logged and rethrown to the caller.
                Global.Logger?.Log(Severity.Failed, $"Exception from CopyFileAsync: {ex.ToString()}");
                throw;
            }

            // The returned path is the one actually written, which may be the GUID name, not the
            // requested one.
            if (File.Exists(destinationFile))
            {
                return destinationFile;
            }

            return string.Empty;
        }

        /// <summary>
        /// Copy new selected avatar
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task<string> CopyFileToFolderAsync(string filename, string destinationFolder,
            CancellationTokenSource cancellationTokenSource, bool overwrite = true)
        {
            // Keeps the source file name; CopyFileAsync may still replace it with a GUID if the
            // resulting path is too long.
            var destPath = Path.Combine(destinationFolder, Path.GetFileName(filename));
            return await CopyFileAsync(filename, destPath, cancellationTokenSource, overwrite);
        }

        /// <summary>
        /// Get avatar thumbnail path
        ///     If avatar is .vrm ==> [avatarPath].png
        ///     If avatar is .rvrm ==> [avatarPath].png
        /// </summary>
        /// <param name="avatarModelPath"></param>
        /// <returns></returns>
        private string GetAvatarThumbnailPath(string avatarModelPath)
        {
            // without extension, for example C:/test/test.vrm --> test
            var filenameWithoutExtention = Path.GetFileNameWithoutExtension(avatarModelPath);
            // For example, C:\test\test.rvrm becomes C:\test\test.png.
            var directoryName = Path.GetDirectoryName(avatarModelPath);
            var avatarThumbName = filenameWithoutExtention + ".png";
            return Path.Combine(directoryName, avatarThumbName);
        }

        /// <summary>
        /// Determine if .glb extension
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool IsGlbFileExtension(string path)
        {
            // The comparison is ordinal and case-sensitive, so only a lowercase .glb extension is
            // sent to conversion.
            return Path.GetExtension(path) == ".glb";
        }

        /// <summary>
        /// Convert .glb file to .rvrm file in a temp folder
        /// and then copy it to the target folder
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private async Task<string> ConvertAndCopyAvatarFileAsync(string sourceModelPath, string sourceRootDir, CancellationTokenSource cancellationTokenSource)
        {
            // Stays empty unless conversion and the final copy both succeed. Every exception,
            // including cancellation, is logged here and turned into that empty result.
            string avtCopiedPath = string.Empty;
            try
            {
                // Determine target file path
                string avatarFileName = Path.Combine(sourceRootDir, Path.GetFileNameWithoutExtension(sourceModelPath) + ".rvrm");
                int allowedNameLength = MAX_PATH - sourceRootDir.Length;
                if (avatarFileName.Length > MAX_PATH)
                {
                    var guidStr = Guid.NewGuid().ToString();
                    if(guidStr.Length > allowedNameLength)
                    {
                        guidStr = guidStr.Remove(allowedNameLength - 1, guidStr.Length - allowedNameLength);
                    }
                    avatarFileName = Path.Combine(sourceRootDir, guidStr + ".rvrm");
                }
                // Determine temp building path
                string tempInputFolderPath = AvatarConvertTempPathPrefix + Path.GetRandomFileName();
                Directory.CreateDirectory(tempInputFolderPath);
                string tempInputFilePath = Path.Combine(tempInputFolderPath, "temp.glb");
                string tempOutputFilePath = Path.Combine(tempInputFolderPath, "temp.vrm");
                // Success is judged by temp.vrm, but the file copied into the target folder is
                // temp.LOD2.vrm, which the converter writes beside it.
                string tempOutputPath = Path.Combine(tempInputFolderPath, "temp.LOD2.vrm");

                // The source is copied under a fixed name so the converter never sees the user's
                // original path or file name.
                tempInputFilePath = await CopyFileAsync(sourceModelPath, tempInputFilePath, cancellationTokenSource, true).ConfigureAwait(false);

                // Convert the glb model to vrm
                var isConverted = await ConvertGLB2VRM(tempInputFilePath, tempOutputFilePath, cancellationTokenSource).ConfigureAwait(false);
                if (isConverted)
                {
                    // Copy to target folder
                    avtCopiedPath = await CopyFileAsync(tempOutputPath, avatarFileName, cancellationTokenSource, true);
                }

                if (isConverted == false)
                {
                    Global.Logger?.Log(Severity.Failed, $"Can't not convert glb avatar model!");
                }

                // Remove all of temp files
                if (Directory.Exists(tempInputFolderPath))
                {
                    Directory.Delete(tempInputFolderPath, true);
                }
            }
            catch (Exception ex)
            {
                Global.Logger?.Log(Severity.Failed, $"ConvertAndCopyAvatarFile exception: {ex.Message}");
            }

            return avtCopiedPath;
        }

        /// <summary>
        /// Convert GLB2VRM
        /// </summary>
        /// <param name="sourceModel"></param>
        /// <param name="destModel"></param>
        /// <param name="cancellationTokenSource"></param>
        /// <returns></returns>
        private async Task<bool> ConvertGLB2VRM(string sourceModel, string destModel, CancellationTokenSource cancellationTokenSource)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            // The second path is absolute, so Path.Combine returns it unchanged and the working
            // directory is the converter folder. With UseShellExecute true, the executable and the
            // relative JSON config names are resolved from there.
            info.WorkingDirectory = Path.Combine(AvatarInstallFolder, AvatarModelConverterFolder);
            info.UseShellExecute = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;
            info.FileName = MilerelAvatarConvertExe;
            info.Arguments = $" --pipeline glb2vrm0_T_pose_optimize.json " +
                $"--output_config output.vrm0.json " +
                $"--input_config input.readyplayerme.json " +
                $"-i \"{sourceModel}\" -o \"{destModel}\"";

            var proc = await ProcessAsyncHelper.RunAsync(info, cancellationTokenSource, 60 * 1000);
            // Conversion counts as successful only with exit code 0 and an existing output file.
            return proc.ExitCode == 0 && File.Exists(destModel);
        }

        /// <summary>
        /// This method is checking for computer connect to WAN or not.
        /// We will active some features when get cloud data if this method return true.
        /// http://www.csharp411.com/determining-net-is-connected-to-the-internet/
        /// </summary>
        /// <returns></returns>
        public bool IsNetworkAvailable()
        {
            // Treats the machine as online when any interface that is up, not a tunnel and not
            // loopback has both sent and received IPv4 bytes; no remote host is contacted.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(face => face.OperationalStatus == OperationalStatus.Up)
                    .Where(face => face.NetworkInterfaceType != NetworkInterfaceType.Tunnel);

                var results = interfaces.Where(face => face.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(face => face.GetIPv4Statistics());

                return results.Any(statistics => statistics.BytesReceived > 0 && statistics.BytesSent > 0);
            }

            return false;
        }

        /// <summary>
        /// Download all avatar model in cloud
        /// </summary>
        /// <returns></returns>
        public async Task CheckAndDownloadAvatarModels()
        {
            // Cloud avatars are handled only for premium users.
            if (!IsPremiumUser()) return;

            // Cache entries whose model file is gone or that lack an id are pruned before
            // comparing. Their models therefore count as not cached and will be downloaded again.
            Properties.Settings.Default.CloudAvatars.RemoveAll(x => !File.Exists(x.FileName) || string.IsNullOrEmpty(x.Id));
            // While a batch is running, no new comparison or download starts; the settings are
            // still saved below.
            if (!_isDownloadingAvatarModel)
            {
                await Task.Run(() =>
                {
                    // Compare RemoteModels & LocalCacheModels, determine which one are difference
                    // Models only on the remote side are downloaded as a delta,
                    // models only in the local cache are cleaned up.
                    var tresults = SyncAvatarModelFromCloud();//toDownloads, needtoCleanups
                    var toDownloads = tresults.Item1;
                    var needToCleanups = tresults.Item2;

                    // IsSyncModel is true during cleanup only if there is something to clean.
                    IsSyncModel = needToCleanups.Count > 0;
                    foreach (var avt in needToCleanups)
                    {
                        // Only non-local avatars with the matching cloud id are removed. If
                        // LoadAvatarsAsync has not run, no entry is found and only the settings
                        // entry is dropped.
                        Avatar cleanupAvt =
                            Avatars.Where(x => !x.IsLocal && avt.Id == x.CloudId).FirstOrDefault();
                        if (cleanupAvt != null)
                        {
                            // does not try to sync with cloud
                            DeleteAvatar(cleanupAvt);
                        }
            
                        Properties.Settings.Default.CloudAvatars.RemoveAll(x => x.Id == avt.Id);
                    }
                    IsSyncModel = false;
                    if (toDownloads.Count > 0)
                    {
                        IsSyncModel = true;
                        // Each batch gets its own cancellation source, which OnCloseAvatarSync
                        // cancels.
                        ImportCloudAvatarCancellation = new CancellationTokenSource();
                        // Returns as soon as the background download loop is started, so this
                        // Task.Run, and the method, finish long before the downloads do.
                        DownloadAvatarModels(toDownloads);
                    }
                });
            }
            else
            {
                Global.Logger.Log(Severity.Info, "Waiting for downloading avatar model");
            }

            // Saves the pruning and cleanup removals made above, whether or not a batch was
            // started.
            Properties.Settings.Default.Save();
        }

        private bool IsModelDownloadComplete()
        {
            // Each item's outcome path (skipped, failed, unmatched or imported) calls this once.
            // It returns true for the call that completes the batch.
            var bIsComplete = false;
            lock (_avtCloudDownloadLock)
            {
                ++CloudAvatarDownloadedCounter;
                // On the last item the counters reset, the sync flags clear, and, if any item
                // failed, the error event is raised on the UI dispatcher.
                if (CloudAvatarDownloadedCounter >= CloudAvatarDownloadedTotal)
                {
                    CloudAvatarDownloadedCounter = 0;
                    CloudAvatarDownloadedTotal = 0;
                    IsSyncModel = false;
                    _isDownloadingAvatarModel = false;
                    bIsComplete = true;

                    Global.Logger?.Log(Severity.Info, $"Completely download all models from cloud");

                    if (_haveDownloadingErrors == true)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ShowSyncAvatarErrorMessage?.Invoke(null, null);
                        });
                    }
                }
                // Advances the group every two completions, e.g. with 5 items in groups
                // [0,1],[2,3],[4] the 2nd and 4th completions move to groups 1 and 2. The 5th
                // resets the counter to 0, which also divides by 2 and moves to group 3, ending
                // the loop.
                if( CloudAvatarDownloadedCounter % AVATAR_DOWNLOADER_NUM_THREAD == 0)
                    ++CurrentCloudAvatarGroup;
            }

            return bIsComplete;
        }

        private bool DownloadAvatarModel(string avatarModelTempDownloadPath, string id, string url)
        {
            // After a cancel the item is not started but still counted, so the group and the batch
            // can finish.
            if (ImportCloudAvatarCancellation.IsCancellationRequested == true)
            {
                // count the skipped item as complete
                IsModelDownloadComplete();
                return false;
            }

            if (IsNetworkAvailable() == true)
            {
                // Each file is fetched in two parallel parts, with up to three retries. A failed
                // download's partial data is cleared.
                var _downloadConfiguration = new DownloadConfiguration()
                {
                    ParallelDownload = true, // download parts of file as parallel or not
                    ParallelCount = AVATAR_DOWNLOADER_NUM_THREAD,// number of parallel downloads
                    MaxTryAgainOnFailover = 3,
                    ClearPackageOnCompletionWithFailure = true,
                };
                DownloadService client = new DownloadService(_downloadConfiguration);
                // The downloader reports its result only through this event. Each branch below
                // counts the item as complete, either immediately or after the import.
                client.DownloadFileCompleted += (object sender, System.ComponentModel.AsyncCompletedEventArgs e) =>
                {
                    // A failed download is flagged and counted here, and its client is released at
                    // once.
                    if(e.Error != null)
                    {
                        _haveDownloadingErrors = true;
                        IsModelDownloadComplete();
                        if (client != null)
                        {
                            client.Dispose();
                            client = null;
                        }

                        Global.Logger?.Log(Severity.Info, $"Download avatar model error: {e.Error.Message}");
                    }
                    else if(e.Cancelled || ImportCloudAvatarCancellation.IsCancellationRequested == true)
                    {
                        IsModelDownloadComplete();
                    }
                    else
                    {
                        // Logs the downloaded size in megabytes, e.g. 5,242,880 bytes is logged as
                        // 5 Mb.
                        Global.Logger?.Log(Severity.Info,
                            $"Downloading Avatar Model Completed.\nPath={avatarModelTempDownloadPath}." +
                            $"{string.Format("\nSize: {0:0.##} Mb.", ((new FileInfo(avatarModelTempDownloadPath)).Length) * 1.0 / 1024.0 / 1024.0)}");

                        // import cloud avatar and delete temp file --> it may take time.
                        var importModelBgw = new System.ComponentModel.BackgroundWorker();
                        importModelBgw.WorkerSupportsCancellation = true;
                        importModelBgw.DoWork += (s, args) =>
                        {
                            try
                            {
                                // The worker blocks until the import finishes and then deletes the
                                // temporary download. The item is counted once, after success or
                                // after a logged failure.
                                Task.Run(
                                    async () =>
                                        await ImportCloudAvatarModel(avatarModelTempDownloadPath, id, ImportCloudAvatarCancellation)
                                    ).Wait();
                                File.Delete(avatarModelTempDownloadPath);
                            }
                            catch (Exception ex)
                            {
                                Global.Logger?.Log(Severity.Failed, $"Import cloud avatar model fail: {ex.Message}");
                                _haveDownloadingErrors = true;
                            }
                            IsModelDownloadComplete();
                        };
                        // The import itself sees cancellation through
                        // ImportCloudAvatarCancellation, which is passed into it.
                        ImportCloudAvatarCancellation.Token.Register(() => 
                        {
                            importModelBgw?.CancelAsync();
                        }
                        );
                        importModelBgw.RunWorkerAsync();
                    }

                    // In the error branch the client was already released and set to null, so this
                    // runs for the other outcomes.
                    if (client != null)
                    {
                        client.Dispose();
                        client = null;

                        Global.Logger?.Log(Severity.Info, "Delete avatar model downloader client");
                    }
                };

                // Cancelling the batch source asks the downloader to stop; its completion event
                // then takes the cancelled branch.
                ImportCloudAvatarCancellation.Token.Register(() => client?.CancelAsync());

                // The download task is not awaited; true only means the download was started.
                _ = client.DownloadFileTaskAsync(url, avatarModelTempDownloadPath);
                return true;
            }
            else
            {
                // Without a network the item is flagged as failed and counted, so the batch still
                // reaches its total.
                Global.Logger?.Log(Severity.Failed, $"Fail to download avatar model");
                _haveDownloadingErrors = true;
                IsModelDownloadComplete();
            }
            return false;
        }

        /// <summary>
        /// Download the Avatars data in Cloud
        /// </summary>
        /// <param name="avatarResources"></param>
        private void DownloadAvatarModels(List<AvatarResource> avatarResources)
        {
            // With an empty list, no batch state is set, so nothing waits on completions that will
            // never come.
            if ( avatarResources.Count == 0 )
            {
                Global.Logger?.Log(Severity.Info, $"There is no avatar model to download");
                return;
            }

            try
            {
                AvatarImporting?.Invoke(null, null);

                // We only allow one downloading at the same time
                _isDownloadingAvatarModel = true;
                _haveDownloadingErrors = false;

                // Downloaded models end up here after import, so the folder must exist before any
                // import copies into it.
                if (!Directory.Exists(AvatarCloudFolder))
                {
                    Directory.CreateDirectory(AvatarCloudFolder);
                }

                //Workaround for, as downloader_Progress is not async, if we download in order, it will just
                //effectively downloading 2 (configured amount at once).  
                Regex rg = new Regex(GLB_FILE_PATTERN);
                // The total and group index are reset before the loop starts, so
                // IsModelDownloadComplete counts against this batch.
                CloudAvatarDownloadedTotal = avatarResources.Count;
                CurrentCloudAvatarGroup = 0;
                // Splits the list into consecutive groups of two, e.g. 5 resources give [0,1],
                // [2,3] and [4].
                List<List<AvatarResource>> avatarGroups = avatarResources.Select((x, i) => new { Index = i, Value = x })
                                              .GroupBy(x => x.Index / AVATAR_DOWNLOADER_NUM_THREAD)
                                              .Select(x => x.Select(v => v.Value).ToList())
                                              .ToList();
                int totalGroups = avatarGroups.Count;
                // Starts each group once, then polls every 200 ms until completions advance
                // CurrentCloudAvatarGroup. This keeps at most one group of downloads and imports
                // in flight.
                Task.Run(async () =>
                {
                    int CurGroup = -1;
                    while (CurrentCloudAvatarGroup < totalGroups)
                    {
                        if(CurGroup == CurrentCloudAvatarGroup)
                        {//Still working inside the previous group, wait
                            await Task.Delay(200);
                            continue;
                        }
                        CurGroup = CurrentCloudAvatarGroup;
                        foreach (var avatarResource in avatarGroups[CurrentCloudAvatarGroup])
                        {
                            string id = avatarResource.Id;
                            string avatarUrl = avatarResource.Uri;
                            var match = rg.Match(avatarUrl);
                            if (match.Success)
                            {
                                // Each download gets its own random folder under the system temp
                                // path. The file keeps the .glb name from the URL, so
                                // ImportCloudAvatarModel converts it.
                                string rootTempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                                Directory.CreateDirectory(rootTempDir);
                                string avatarModelTempDownloadPath = Path.Combine(rootTempDir, match.Value);

                                Global.Logger?.Log(Severity.Info, $"Downloading Avatar model from {avatarUrl} into {avatarModelTempDownloadPath}");

                                DownloadAvatarModel(avatarModelTempDownloadPath, id, avatarUrl);
                            }
                            else
                            {
                                // A URL without a matching .glb name is counted as done so its
                                // group can still advance.
                                IsModelDownloadComplete();
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Global.Logger?.Log(Severity.Failed, $"Download Avatar model exception: {ex.Message}");
                _isDownloadingAvatarModel = false;
                IsSyncModel = false;
                ShowSyncAvatarErrorMessage?.Invoke(null, null);

            }
        }

        private void OnCloseAvatarSync(object parameter)
        {
            // Does nothing unless a batch is running.
            if (_isDownloadingAvatarModel)
            {
                if (ImportCloudAvatarCancellation != null)
                {
                    try
                    {
                        // Cancelling runs the registered callbacks, which stop active downloads
                        // and signal import workers; items not yet started count themselves
                        // complete when reached.
                        ImportCloudAvatarCancellation.Cancel();
                    }
                    catch (Exception ex)
                    {
                        Global.Logger?.Log(Severity.Failed, $"Fail to cancel avatar sync: {ex.Message}");
                    }
                    finally
                    {
                        ImportCloudAvatarCancellation.Dispose();
                    }
                }

                // The flags are cleared here at once, without waiting for the cancelled items to
                // report.
                _isDownloadingAvatarModel = false;
                Global.Logger?.Log(Severity.Info, $"Cancel avatar model sync");
                IsSyncModel = false;
                _isDownloadingAvatarModel = false;
            }
        }

        public void CloseAvatarSync()
        {
            // Public entry point so other view models can stop a running cloud sync.
            OnCloseAvatarSync(null);
        }

        #endregion Method
    }
}
