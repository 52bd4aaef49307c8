/*
 * Keeps a process-wide snapshot of the remote WebDAV drive listing and trash listing, and compares
 * it with the locally cached sync records to decide which projects and recordings to download,
 * delete, rename or mark for upload. GetDriveItems refreshes DriveItems and TrashBinItems, creates
 * the fixed folders and sets Global.canSyncDriveData. CheckProjects and CheckRecordings then read
 * those lists and DriveCacheInfoManager's cache, and store their verdicts in SyncProjectsResult
 * and SyncRecordingsResult. They must run after a fetch, because they skip all work while
 * canSyncDriveData is false. The timer handler runs this sequence, publishes refresh commands and
 * then starts DriveItemsSyncer.
 */
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Studio.Common;
using Launcher.Studio.Common.WebDAVClient;
using Launcher.Studio.Common.WebDavClient.Helpers;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Drive;
using Launcher.Studio.Views.HomePage;
using StudioResources;
using StudioResources.UserControls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using WebDAVClient.Model;

namespace Launcher.Studio.ViewModels.Drive
{
    /// <summary>
    /// Singleton with a private constructor, reached only through Instance. The lookup helpers
    /// mostly match items by rebuilding the encoded href an item would have under
    /// WebdavLib.Instance.BasePath and comparing it exactly with Item.Href.
    /// </summary>
    public class DriveSyncTrigger
    {
        /// <summary>
        /// Depth passed to every GetDriveItemList call from "/". Project zips, recording folders
        /// and the files inside recording folders are all looked up in the resulting flat list, so
        /// they must fall within this depth.
        /// </summary>
        public const int DriveItemsDepth = 5;
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory delegate defaults to thread-safe creation, so
        /// concurrent first calls to Instance still share one object.
        /// </summary>
        private static readonly Lazy<DriveSyncTrigger> lazy = new Lazy<DriveSyncTrigger>(() => new DriveSyncTrigger());
        public static DriveSyncTrigger Instance { get { return lazy.Value; } }

        /// <summary>
        /// Each refresh assigns a new list instead of clearing this one, so code already iterating
        /// the old reference keeps the old listing.
        /// </summary>
        public List<Item> DriveItems { get; private set; } = new List<Item>();

        /// <summary>
        /// Refreshed the same way as DriveItems. Trash entries are matched by FileId, by exact
        /// href, or by display name with the extension cut off.
        /// </summary>
        public List<Item> TrashBinItems { get; private set; } = new List<Item>();

        object locker = new object();
        /// <summary>
        /// Set for the whole timer run so that a tick arriving while a sync is still awaiting is
        /// dropped rather than started in parallel.
        /// </summary>
        bool isExcuting = false;
        /// <summary>
        /// Thumbnails and preview thumbnails share the .png extension. They are told apart only by
        /// whether the name ends with PreviewThumbnailPosfix.
        /// </summary>
        string[] ThumbnailExtensionArray = new string[] { ".png" };
        string[] PreviewThumbnailExtensionArray = new string[] { ".png" };
        string PreviewThumbnailPosfix = "_preview.png";
        string[] VideoExtensionArray = new string[] { ".mp4" };


        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so everything the handler
        /// reaches runs off the UI thread unless it is dispatched.
        /// </summary>
        private System.Timers.Timer syncTrigger;
        private DriveSyncTrigger()
        {
            //5 minutes
            syncTrigger = new System.Timers.Timer();
            int seconds = 300;
            // int.TryParse writes 0 on failure, so the fallback has to be reassigned. For example,
            // a setting of "120" gives an interval of 120000 ms, while an empty or non-numeric
            // setting gives 300000 ms.
            if (!int.TryParse(Properties.Settings.Default.DriveSyncTriggerSeconds, out seconds)) { seconds = 300; }
            syncTrigger.Interval = seconds * 1000;
            // The timer is only configured here. Nothing fires until StartSyncTrigger is called,
            // and AutoReset keeps its default, so it repeats.
            syncTrigger.Elapsed += SyncTrigger_Elapsed;
        }

        public DriveSyncItemsResult<ProjectEntityModel> SyncProjectsResult { get; private set; }
        public DriveSyncItemsResult<RecordingData> SyncRecordingsResult { get; private set; }

        public void StartSyncTrigger()
        {
            syncTrigger.Start();
        }

        public void StopSyncTrigger()
        {
            syncTrigger.Stop();
        }

        /// <summary>
        /// Looks up a project's zip by its expected location in the projects folder, for example
        /// project "Demo" becomes ".../Windows/Demo.zip" encoded. Only an exact href match counts,
        /// so it returns null when the listing is unset or holds no such zip.
        /// </summary>
        public Item GetRelatedDriveItem(string projectName)
        {
            if (DriveItems != null)
            {
                //Milerel Presenter/Presenter Studio/Windows/xxxx.zip
                var projectItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Studio/Windows/" + projectName + ".zip");
                return DriveItems.FirstOrDefault(p => p.Href == projectItemHref); ;
            }
            return null;
        }

        /// <summary>
        /// async void is needed because this is an event handler. Every exception is caught here,
        /// because none can reach the timer.
        /// </summary>
        private async void SyncTrigger_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (isExcuting) return;
            try
            {
                Global.LogError("SyncTrigger_Elapsed");
                isExcuting = true;
                // The fetch must finish before the checks, because they read DriveItems,
                // TrashBinItems and canSyncDriveData as set by it.
                await GetDriveItems();
                CheckProjects();
                CheckRecordings();
                // These commands are published only after both result properties have been updated
                // by this run.
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncProjectsCommand, null));
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncRecordingsCommand, null));
                Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshTrashListCommand, null));
            }
            catch (Exception ex)
            {
                Global.LogError("SyncTrigger_Elapsed error: " + ex);
            }
            finally
            {
                // Runs on success and on failure alike. The flag is cleared so the next tick can
                // run, and DriveItemsSyncer is started even when this run threw.
                isExcuting = false;
                DriveItemsSyncer.Instance.Start();
            }
        }

        /// <summary>
        /// Does nothing unless the drive feature is on and the subscription is valid, and in that
        /// case both lists keep their previous contents. A null listing becomes an empty list. A
        /// failure part-way is logged and leaves any list not yet replaced untouched.
        /// </summary>
        public async Task GetDriveItems()
        {
            try
            {
                if (Global.EnableDriveFeature && !Global.DriveSubscriptionExpired)
                {
                    Global.LogInfo("GetDriveItemList start...");
                    var driveItems = await WebdavLib.Instance.GetDriveItemList("/", DriveItemsDepth);
                    Global.LogInfo("GetDriveItemList end...");
                    if (driveItems != null)
                    {
                        DriveItems = new List<Item>(driveItems);
                    }
                    else
                    {
                        DriveItems = new List<Item>();
                    }
                    Global.LogInfo("GetTrashItemList start...");
                    var trashBinItems = await WebdavLib.Instance.GetTrashItemList();
                    Global.LogInfo("GetTrashItemList end...");
                    if (trashBinItems != null)
                    {
                        TrashBinItems = new List<Item>(trashBinItems);
                    }
                    else
                    {
                        TrashBinItems = new List<Item>();
                    }
                    Global.LogInfo("CreateDriveFolderWhenNotExist...");
                    // Runs after the listing is stored, because it decides which folders are
                    // missing by searching DriveItems.
                    await CreateDriveFolderWhenNotExist();
                }
            }
            catch (Exception ex)
            {
                Global.LogError("GetDriveItems error: " + ex);
            }
            finally
            {
                // Evaluated on every path, including when the feature is off. The flag is true
                // only when DriveItems holds at least one entry, and both Check methods depend on
                // it.
                Global.canSyncDriveData = DriveItems != null && DriveItems.Count > 0 ? true : false;
            }
        }

        /// <summary>
        /// Refreshes only the drive listing. It does not check EnableDriveFeature, create folders
        /// or update canSyncDriveData. If the call returns null, constructing the list throws, the
        /// catch logs it and the previous DriveItems stays in place.
        /// </summary>
        public async Task RefreshOnlyDriveItems()
        {
            try
            {
                if (!Global.DriveSubscriptionExpired)
                {
                    var driveItems = await WebdavLib.Instance.GetDriveItemList("/", DriveItemsDepth);
                    DriveItems = new List<Item>(driveItems);
                }
            }
            catch (Exception ex)
            {
                Global.LogError("RefreshOnlyDriveItems error: " + ex);
            }

        }


        /// <summary>
        /// Trailing slashes are ignored on both sides, so a folder href given as ".../Windows"
        /// matches a listed ".../Windows/".
        /// </summary>
        public bool HasExistDriveItem(string href)
        {
            var driveItem = DriveItems.FirstOrDefault(p => p.Href.TrimEnd('/') == href.TrimEnd('/'));
            return driveItem != null;
        }

        public bool HasExistTrashBinItem(string href)
        {
            var driveItem = TrashBinItems.FirstOrDefault(p => p.Href == href);
            return driveItem != null;
        }

        /// <summary>
        /// Matches on the trash name with its extension cut off by GetTrashBinItemName, and returns
        /// the first match in listing order.
        /// </summary>
        public Item GetTrashbinItem(string projectName)
        {
            var driveItem = TrashBinItems.FirstOrDefault(p => GetTrashBinItemName(p) == projectName);
            return driveItem;
        }

        /// <summary>
        /// Uses a prefix test on the trash entry's display name, so an entry whose name continues
        /// past the recording's drive folder name still matches.
        /// </summary>
        public Item GetTrashbinItem(RecordingData job)
        {
            var driveFolderName = job.GetDriveFolderName();
            var driveItem = TrashBinItems.FirstOrDefault(p => p.DisplayName.StartsWith(driveFolderName));
            return driveItem;
        }

        public bool ProjectInTrashbin(string projectName)
        {
            var driveItem = GetTrashbinItem(projectName);
            return driveItem != null;
        }

        public bool RecordingInTrashbin(RecordingData job)
        {
            var driveItem = GetTrashbinItem(job);
            return driveItem != null;
        }

        /// <summary>
        /// Refreshes the trash list only. A null result throws inside the list constructor, which
        /// is logged, and the old list is kept.
        /// </summary>
        public async Task RefreshOnlyTrashBinItems()
        {
            try
            {
                if (!Global.DriveSubscriptionExpired)
                {
                    var trashBinItems = await WebdavLib.Instance.GetTrashItemList();
                    TrashBinItems = new List<Item>(trashBinItems);
                }
            }
            catch (Exception ex)
            {
                Global.LogError("RefreshOnlyTrashBinItems error: " + ex);
            }

        }

        /// <summary>
        /// Walks each fixed folder path one segment at a time, building the href as BasePath plus
        /// each encoded segment plus "/". Any segment with no matching collection in DriveItems is
        /// created under its parent. For segments A/B/C, the third step checks BasePath+"A/B/C/",
        /// swaps BasePath for "/" to get "/A/B/C/", cuts at the last "C/" and calls
        /// CreateFolder("/A/B/", "C").
        /// </summary>
        private async Task CreateDriveFolderWhenNotExist()
        {
            // Holds the hrefs created during this call. DriveItems is not re-fetched after
            // creation, so without this list the top segment shared by both paths would be created
            // a second time in the second loop.
            List<string> driveFolderHrefList = new List<string>();
            var milerelStudioFolderNameArray = "Milerel Presenter/Presenter Studio/Windows".Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            var recordingsDriveFolderNameArray = "Milerel Presenter/Presenter Recordings/Windows".Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

            string folderHref = WebdavLib.Instance.BasePath;
            foreach (var folderName in milerelStudioFolderNameArray)
            {
                folderHref += Global.UrlPathEncode(folderName) + "/";
                var driveFolderItem = DriveItems.FirstOrDefault(p => p.IsCollection && p.Href == folderHref);
                if (driveFolderItem == null)
                {
                    if (driveFolderHrefList.Contains(folderHref))
                    {
                        continue;
                    }
                    var folderHrefIndex = folderHref.Replace(WebdavLib.Instance.BasePath, "/").LastIndexOf(Global.UrlPathEncode(folderName + "/"));
                    var parentFolderHref = folderHref.Replace(WebdavLib.Instance.BasePath, "/").Substring(0, folderHrefIndex);
                    await WebdavLib.Instance.CreateFolder(parentFolderHref, folderName);
                    driveFolderHrefList.Add(folderHref);
                }
            }
            // Starts again from the base path for the recordings tree. Its top segment is skipped
            // if the first loop just created it.
            folderHref = WebdavLib.Instance.BasePath;
            foreach (var folderName in recordingsDriveFolderNameArray)
            {
                folderHref += Global.UrlPathEncode(folderName) + "/";
                var driveFolderItem = DriveItems.FirstOrDefault(p => p.IsCollection && p.Href == folderHref);
                if (driveFolderItem == null)
                {
                    if (driveFolderHrefList.Contains(folderHref))
                    {
                        continue;
                    }
                    var folderHrefIndex = folderHref.Replace(WebdavLib.Instance.BasePath, "/").LastIndexOf(Global.UrlPathEncode(folderName + "/"));
                    var parentFolderHref = folderHref.Replace(WebdavLib.Instance.BasePath, "/").Substring(0, folderHrefIndex);
                    await WebdavLib.Instance.CreateFolder(parentFolderHref, folderName);
                    driveFolderHrefList.Add(folderHref);
                }
            }
        }

        /// <summary>
        /// Each public sync entry point fetches the listings first, because the checks only read
        /// the cached lists.
        /// </summary>
        public async Task SyncRecordings()
        {
            await GetDriveItems();
            CheckRecordings();
        }

        public async Task SyncProjects()
        {
            await GetDriveItems();
            CheckProjects();
        }

        public async Task SyncProjectsAndRecordings()
        {
            await GetDriveItems();
            CheckProjects();
            CheckRecordings();
        }

        /// <summary>
        /// When the subscription has expired or canSyncDriveData is false, nothing runs and
        /// SyncProjectsResult keeps its previous value.
        /// </summary>
        private void CheckProjects()
        {
            if (Global.DriveSubscriptionExpired || !Global.canSyncDriveData)
            {

            }
            else
            {
                var itemsSyncInfo = DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo;
                var addNewList = new List<ProjectEntityModel>();
                var deleteList = new List<string>();
                var deleteTrashBinList = new List<string>();
                var statusList = new Dictionary<string, EnumSyncItemStatus>();
                var changeProjectNameList = new List<List<string>>();

                //添加新项目，检查文件名不同的项目
                foreach (var item in DriveItems)
                {
                    // A project counts only if its href equals the one rebuilt from its own
                    // display name, meaning a .zip directly inside the projects folder. Anything
                    // nested deeper, or with a differently encoded href, is ignored.
                    var projectItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Studio/Windows/" + item.DisplayName);
                    if (item.Href == projectItemHref && item.DisplayName.EndsWith(".zip"))
                    {
                        var itemSyncInfo = DriveCacheInfoManager.Instance.GetDriveItemSyncInfo(item);
                        // There is no cached sync record for this drive item, so it is offered as
                        // a new download. It gets a fresh random ProjectID and uses the zip name
                        // without ".zip" as its project name.
                        if (itemSyncInfo == null)
                        {
                            var newProject = new ProjectEntityModel()
                            {
                                FromDrive = true,
                                ProjectID = Guid.NewGuid().ToString(),
                                ProjectName = Path.GetFileNameWithoutExtension(item.DisplayName),
                                SyncProjectStatus = EnumSyncItemStatus.Download
                            };
                            addNewList.Add(newProject);
                            continue;
                        }
                        else
                        {
                            // Items without a remote LastModified are neither renamed nor given a
                            // status. They can still be handled by the deletion pass below.
                            if (item.LastModified.HasValue)
                            {
                                var projectName = Path.GetFileNameWithoutExtension(item.DisplayName);
                                // The cached local name differs from the remote zip name, so the
                                // project was renamed on the drive.
                                if (itemSyncInfo.LocalItemID != projectName)
                                {
                                    //考虑另一个用户修改了项目名称，检查另外的文件提交时间，如果比此文件提交时间大，则认为此文件需要按照本地的重命名
                                    var otherItemSyncInfo = DriveCacheInfoManager.Instance.GetDriveItemOtherSyncInfo(item.FileId, itemSyncInfo.LocalItemID);
                                    // The rename is rejected only when another cached record for
                                    // the same FileId exists and is strictly newer than this
                                    // record. Missing timestamps on either record mean the remote
                                    // name is accepted.
                                    if (otherItemSyncInfo != null && otherItemSyncInfo.LastModified.HasValue && itemSyncInfo.LastModified.HasValue && otherItemSyncInfo.LastModified.Value > itemSyncInfo.LastModified.Value)
                                    {
                                        //删除云端添加到下载
                                        deleteList.Add(itemSyncInfo.LocalItemID);
                                        DriveCacheInfoManager.Instance.RemoveFromSyncList(itemSyncInfo.LocalItemID);
                                        DriveCacheInfoManager.Instance.RemoveFromUploadList(itemSyncInfo.LocalItemID);

                                    }
                                    else
                                    {
                                        // The local project takes the remote name and is
                                        // re-registered under it with the remote timestamp.
                                        // Pending uploads under the old name are dropped, and the
                                        // old/new pair is kept for the popup.
                                        DriveItemsSyncer.Instance.ChangeProjectName(itemSyncInfo.LocalItemID, projectName);
                                        DriveCacheInfoManager.Instance.RemoveFromSyncList(itemSyncInfo.LocalItemID);
                                        DriveCacheInfoManager.Instance.AddToSyncList(new DriveItemSyncInfo(item.FileId, item.DisplayName, item.LastModified.Value, projectName, EnumSyncItemType.Project));
                                        statusList.Add(projectName, EnumSyncItemStatus.Sync);
                                        DriveCacheInfoManager.Instance.RemoveFromUploadList(itemSyncInfo.LocalItemID);
                                        changeProjectNameList.Add(new List<string>() { itemSyncInfo.LocalItemID, projectName });
                                    }
                                }
                                else
                                {
                                    //上传下载判断
                                    var download = false;
                                    // Lifted comparison of nullable DateTimes: it is false when
                                    // the cached time is null. For example, a remote time of 10:05
                                    // against a cached 10:00 means download.
                                    if (item.LastModified > itemSyncInfo.LastModified)
                                    {
                                        download = true;
                                    }
                                    var upload = DriveCacheInfoManager.Instance.ItemInUploadList(itemSyncInfo.LocalItemID);
                                    // Upload comes only from membership in the upload list, not
                                    // from timestamps. For example, a newer remote copy plus a
                                    // pending upload gives Sync_Upload_Download, and neither gives
                                    // Sync. Dictionary.Add throws on a repeated key, so each local
                                    // ID may be added only once per run.
                                    if (upload && download)
                                    {
                                        statusList.Add(itemSyncInfo.LocalItemID, EnumSyncItemStatus.Sync_Upload_Download);
                                    }
                                    else if (upload)
                                    {
                                        statusList.Add(itemSyncInfo.LocalItemID, EnumSyncItemStatus.Sync_Upload);
                                    }
                                    else if (download)
                                    {
                                        statusList.Add(itemSyncInfo.LocalItemID, EnumSyncItemStatus.Sync_Download);
                                    }
                                    else
                                    {
                                        statusList.Add(itemSyncInfo.LocalItemID, EnumSyncItemStatus.Sync);

                                    }
                                    continue;
                                }
                            }
                        }
                    }
                }

                //带同步文件中有但是，远程中没有的项目，删除他
                foreach (var item in itemsSyncInfo)
                {
                    // Second pass: a cached project record that is found neither by FileId nor by
                    // href in DriveItems is treated as removed remotely. It goes to the trash list
                    // if it is in the trash, and to plain deletion otherwise.
                    if (item.SyncItemType == EnumSyncItemType.Project)
                    {
                        if (!ItemInDrive(item))
                        {
                            //Check Is In TrashBin
                            if (ItemInTrashBin(item))
                            {
                                deleteTrashBinList.Add(item.LocalItemID);
                            }
                            else
                            {
                                deleteList.Add(item.LocalItemID);
                            }
                        }
                    }

                }
                // The result is replaced as a whole on every completed check, so readers see
                // either the previous run's lists or this run's.
                SyncProjectsResult = new DriveSyncItemsResult<ProjectEntityModel>(addNewList, deleteList, deleteTrashBinList, statusList);
                ShowProjectNamePopup(changeProjectNameList);
            }
        }

        /// <summary>
        /// Reports remote renames to the user. It returns early for an empty list. Otherwise it
        /// appends one line per pair in the form "old" changed-to "new" after the localized header.
        /// Any exception, including a null list, is only logged.
        /// </summary>
        internal void ShowProjectNamePopup(List<List<string>> changeProjectNameList)
        {
            try
            {
                if (changeProjectNameList.Count == 0)
                {
                    return;
                }
                string theseProjectNamesHavebeenReplaced = LocalText.Lang.Drive_TheseProjectNamesHavebeenReplaced;
                foreach (var item in changeProjectNameList)
                {
                    theseProjectNamesHavebeenReplaced += "\r\n\"" + item[0] + "\" " + LocalText.Lang.Drive_ChangedTo + " \"" + item[1] + "\"";
                }
                // This can be called from the timer thread, so the UI work is marshalled with
                // Dispatcher.Invoke, which waits until the delegate has run on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Uses the center panel as owner while it is visible, and otherwise the window
                    // found by title.
                    var currentWindow = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                    PresenterMessageBox.Show(currentWindow, string.Empty, theseProjectNamesHavebeenReplaced, LocalText.Lang.OKTest, PresenterMessageBoxType.OK);
                });
                // Empties the caller's list object, since the list is passed by reference.
                // Assigning null afterwards affects only the local parameter.
                changeProjectNameList.Clear();
                changeProjectNameList = null;
            }
            catch (Exception e)
            {
                Global.LogError(e.ToString());
            }

        }

        /// <summary>
        /// Works like CheckProjects but for recording folders. Here upload status comes from
        /// timestamps and renames keep the local ID. When the subscription has expired or
        /// canSyncDriveData is false, SyncRecordingsResult keeps its previous value.
        /// </summary>
        private void CheckRecordings()
        {
            if (Global.DriveSubscriptionExpired || !Global.canSyncDriveData)
            {

            }
            else
            {
                var itemsSyncInfo = DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo;
                var addNewList = new List<RecordingData>();
                var deleteList = new List<string>();
                var deleteTrashBinList = new List<string>();
                var statusList = new Dictionary<string, EnumSyncItemStatus>();
                // Root of the recordings tree without a trailing slash. It is stripped from each
                // href to get the item's path relative to the root.
                var recordingsDriveHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows");
                //添加新项目
                foreach (var item in DriveItems)
                {
                    var projectItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + item.DisplayName);
                    // For the root folder itself this is empty. For example, root+"/Demo_42/"
                    // gives "Demo_42".
                    var itemRemotePath = item.Href.Replace(recordingsDriveHref, "").Trim(new char[] { '/' });


                    //远程和本地缓存差异检查， 新远程录制
                    if (item.Href.StartsWith(projectItemHref) && item.IsCollection && !string.IsNullOrEmpty(itemRemotePath))
                    {
                        var itemSyncInfo = DriveCacheInfoManager.Instance.GetDriveItemSyncInfo(item);
                        if (itemSyncInfo == null)
                        {
                            // These three lookups accept only files directly inside the folder,
                            // meaning their href equals the folder href plus their own encoded
                            // name. The thumbnail is a .png that does not end with the preview
                            // suffix, and the preview is the one that does.
                            var thumbDriveItem = DriveItems.FirstOrDefault(p => p.Href == item.Href + Global.UrlPathEncode(p.DisplayName) && ThumbnailExtensionArray.Contains(Path.GetExtension(p.DisplayName)) && !p.DisplayName.EndsWith(PreviewThumbnailPosfix));
                            var previewThumbDriveItem = DriveItems.FirstOrDefault(p => p.Href == item.Href + Global.UrlPathEncode(p.DisplayName) && PreviewThumbnailExtensionArray.Contains(Path.GetExtension(p.DisplayName)) && p.DisplayName.EndsWith(PreviewThumbnailPosfix));
                            var videoDriveItem = DriveItems.FirstOrDefault(p => p.Href == item.Href + Global.UrlPathEncode(p.DisplayName) && VideoExtensionArray.Contains(Path.GetExtension(p.DisplayName)));
                            // A new recording is offered only when both a thumbnail and a video
                            // are present. The preview thumbnail is optional.
                            if (thumbDriveItem == null || videoDriveItem == null)
                            {
                                continue;
                            }
                            // The folder name must contain "_" with text after the last one. For
                            // example, "Demo_42" gives Title "Demo" and Id 42. A non-numeric tail
                            // leaves Id at its default.
                            var split = item.DisplayName.LastIndexOf("_");
                            if (split == -1 || split == item.DisplayName.Length - 1)
                            {
                                continue;
                            }
                            var recording = new RecordingData();
                            recording.FromDrive = true;
                            recording.SyncItemStatus = EnumSyncItemStatus.Download;
                            // Local paths are the drive file names placed under RecordingsPath,
                            // where the download is expected to put them.
                            recording.ThumbnailFile = Path.Combine(RecordingDatasManager.RecordingsPath, thumbDriveItem.DisplayName);
                            recording.PreviewThumbnailFile = null;
                            if (previewThumbDriveItem != null)
                            {
                                recording.PreviewThumbnailFile = Path.Combine(RecordingDatasManager.RecordingsPath, previewThumbDriveItem.DisplayName);

                            }
                            recording.FilePath = Path.Combine(RecordingDatasManager.RecordingsPath, videoDriveItem.DisplayName);
                            var idStr = item.DisplayName.Substring(split + 1);
                            if (long.TryParse(idStr, out long id))
                            {
                                recording.Id = id;
                            }
                            recording.Title = item.DisplayName.Substring(0, split);
                            // The thumbnail's base name is read as seconds since the Unix epoch,
                            // so "100.png" gives the epoch plus 100 seconds. long.Parse throws on
                            // a non-numeric name, which aborts the whole check.
                            recording.StartRecodingTime = new DateTime(1970, 1, 1).AddSeconds(long.Parse(Path.GetFileNameWithoutExtension(thumbDriveItem.DisplayName)));
                            addNewList.Add(recording);
                            continue;
                        }
                        else
                        {
                            if (item.LastModified.HasValue)
                            {
                                //Item display name 
                                var recordedFolderName = Path.GetFileNameWithoutExtension(item.DisplayName);
                                // The folder name changed but still contains "_" plus the cached
                                // local ID, so this is the same recording with a new title. The
                                // sync record is replaced under the same local ID. Note that the
                                // status key here is the new folder name, not the ID.
                                if (itemSyncInfo.DisplayName != recordedFolderName && recordedFolderName.Contains("_" + itemSyncInfo.LocalItemID))
                                {
                                    DriveItemsSyncer.Instance.ChangeRecordingTitle(recordedFolderName);
                                    DriveCacheInfoManager.Instance.RemoveFromSyncList(itemSyncInfo.LocalItemID);
                                    DriveCacheInfoManager.Instance.AddToSyncList(new DriveItemSyncInfo(item.FileId, item.DisplayName, item.LastModified.Value, itemSyncInfo.LocalItemID, EnumSyncItemType.Recording));
                                    statusList.Add(recordedFolderName, EnumSyncItemStatus.Sync);
                                }
                                else
                                {
                                    // Remote newer than cached means download, combined with
                                    // upload when the ID is in the upload list. Remote older means
                                    // upload, and equal times mean in sync.
                                    if (item.LastModified > itemSyncInfo.LastModified)
                                    {
                                        if (DriveCacheInfoManager.Instance.ItemInUploadList(itemSyncInfo.LocalItemID))
                                        {
                                            statusList.Add(itemSyncInfo.LocalItemID, EnumSyncItemStatus.Sync_Upload_Download);
                                        }
                                        else
                                        {
                                            statusList.Add(itemSyncInfo.LocalItemID, EnumSyncItemStatus.Sync_Download);

                                        }
                                    }
                                    else if (item.LastModified.Value < itemSyncInfo.LastModified.Value)
                                    {
                                        statusList.Add(itemSyncInfo.LocalItemID, EnumSyncItemStatus.Sync_Upload);
                                    }
                                    else
                                    {
                                        statusList.Add(itemSyncInfo.LocalItemID, EnumSyncItemStatus.Sync);

                                    }
                                }
                                continue;
                            }
                        }
                    }
                }

                //带同步文件中有但是，远程中没有的项目，删除他
                foreach (var item in itemsSyncInfo)
                {
                    // Same deletion pass as for projects, restricted to recording records.
                    // ItemInDrive looks these up under the recordings folder with a trailing
                    // slash.
                    if (item.SyncItemType == EnumSyncItemType.Recording)
                    {
                        if (!ItemInDrive(item))
                        {
                            //Check Is In TrashBin
                            if (ItemInTrashBin(item))
                            {
                                deleteTrashBinList.Add(item.LocalItemID);
                            }
                            else
                            {
                                deleteList.Add(item.LocalItemID);
                            }
                        }
                    }

                }
                SyncRecordingsResult = new DriveSyncItemsResult<RecordingData>(addNewList, deleteList, deleteTrashBinList, statusList);
            }
        }

        /// <summary>
        /// Returns the first listed item with this FileId, or null.
        /// </summary>
        public Item GetDriveItemByFileId(long fileId)
        {
            return DriveItems.FirstOrDefault(p => p.FileId == fileId);
        }

        /// <summary>
        /// Builds the recording's folder href, with a trailing slash, from GetDriveFolderName. It
        /// returns null for null data or an unset DriveItems.
        /// </summary>
        public Item GetDriveRecordingItem(RecordingData data)
        {
            if (data == null)
            {
                return null;
            }
            var recordingDriveFolderName = data.GetDriveFolderName();
            var recordingDriveFolderItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + recordingDriveFolderName + "/");
            var recordingDriveFolderItem = DriveItems?.FirstOrDefault(p => p.Href == recordingDriveFolderItemHref);
            return recordingDriveFolderItem;
        }
        /// <summary>
        /// Looks for the video file by its local file name inside the recording's drive folder,
        /// using an exact href match.
        /// </summary>
        public Item GetDriveVideoItem(RecordingData data)
        {
            var recordingDriveFolderName = data.GetDriveFolderName();
            var videoDriveItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + recordingDriveFolderName + "/" + Path.GetFileName(data.FilePath));
            var videoDriveItem = DriveItems?.FirstOrDefault(p => p.Href == videoDriveItemHref);
            return videoDriveItem;
        }

        /// <summary>
        /// Same as the video lookup, using the local thumbnail's file name.
        /// </summary>
        public Item GetDriveThumbnailItem(RecordingData data)
        {
            var recordingDriveFolderName = data.GetDriveFolderName();
            var thumbnailDriveItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + recordingDriveFolderName + "/" + Path.GetFileName(data.ThumbnailFile));
            var thumbnailDriveItem = DriveItems?.FirstOrDefault(p => p.Href == thumbnailDriveItemHref);
            return thumbnailDriveItem;
        }

        /// <summary>
        /// Same lookup for the preview thumbnail, based on PreviewThumbnailFile.
        /// </summary>
        public Item GetDrivePreviewThumbnailItem(RecordingData data)
        {
            var recordingDriveFolderName = data.GetDriveFolderName();
            var thumbnailDriveItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + recordingDriveFolderName + "/" + Path.GetFileName(data.PreviewThumbnailFile));
            var thumbnailDriveItem = DriveItems?.FirstOrDefault(p => p.Href == thumbnailDriveItemHref);
            return thumbnailDriveItem;
        }
        /// <summary>
        /// Unlike the RecordingData overloads, these take an already encoded folder href and
        /// compare it as given.
        /// </summary>
        public Item GetDriveRecordingItem(string folderHref)
        {
            var recordingDriveFolderItem = DriveItems?.FirstOrDefault(p => p.Href == folderHref);
            return recordingDriveFolderItem;
        }
        public Item GetDriveVideoItem(string folderHref)
        {
            // Returns the first listed item whose href starts with the folder href and ends in a
            // video extension. The choice depends on listing order when several match.
            var videoDriveItem = DriveItems?.FirstOrDefault(p => p.Href.StartsWith(folderHref) && VideoExtensionArray.Contains(Path.GetExtension(p.Href)));
            return videoDriveItem;
        }

        public Item GetDriveThumbnailItem(string folderHref)
        {
            // Uses the same prefix rule as the video lookup. Preview thumbnails are excluded by
            // the name suffix.
            var thumbnailDriveItem = DriveItems?.FirstOrDefault(p => p.Href.StartsWith(folderHref) && ThumbnailExtensionArray.Contains(Path.GetExtension(p.Href)) && !p.DisplayName.EndsWith(PreviewThumbnailPosfix));
            return thumbnailDriveItem;
        }
        //
        // Summary:
        //     检查项目名称是否存在于云端.
        //
        // Parameters:
        //   projectName:
        //     projectName.
        //
        // Returns:
        //     true or false.
        public bool ProjectNameInDrive(string projectName)
        {
            // With the feature off, every name is reported as free. Otherwise a name is taken if
            // its zip is listed, or if a trash entry has the same name once the extension is cut
            // off.
            if (!Global.EnableDriveFeature) return false;

            var driveItem = GetRelatedDriveItem(projectName);
            if (driveItem != null) return true;

            var trashbinItem = TrashBinItems.FirstOrDefault(p => GetTrashBinItemName(p) == projectName);
            return trashbinItem != null;
        }

        /// <summary>
        /// Cuts the name at the first ".zip", or else at the first ".d", wherever it occurs. For
        /// example, "Demo.zip" gives "Demo" and "my.doc" gives "my". A null display name returns
        /// null and so never equals a real name.
        /// </summary>
        private string GetTrashBinItemName(Item item)
        {
            if (item.DisplayName == null) return null;

            if (item.DisplayName.Contains(".zip"))
            {
                return item.DisplayName.Substring(0, item.DisplayName.IndexOf(".zip"));
            }
            else if (item.DisplayName.Contains(".d"))
            {
                return item.DisplayName.Substring(0, item.DisplayName.IndexOf(".d"));
            }
            return item.DisplayName;
        }

        //检查带同步的文件已经删除的项目
        public bool ItemInTrashBin(DriveItemSyncInfo itemSyncInfo)
        {
            // FileId is tried first. The name fallback compares the trimmed trash name with the
            // cached local ID.
            var trashbinItem = TrashBinItems.FirstOrDefault(p => p.FileId == itemSyncInfo.FileId);
            if (trashbinItem == null)
            {
                trashbinItem = TrashBinItems.FirstOrDefault(p => GetTrashBinItemName(p) == itemSyncInfo.LocalItemID);
            }
            return trashbinItem != null;
        }

        public bool ItemInDrive(DriveItemSyncInfo itemSyncInfo)
        {
            // The fallback href assumes a project record's DisplayName is the zip file name inside
            // the projects folder. A record with a changed FileId is still found as long as that
            // name matches.
            var syncItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Studio/Windows/" + itemSyncInfo.DisplayName);
            if (itemSyncInfo.SyncItemType == EnumSyncItemType.Recording)
            {
                //Milerel Presenter/Presenter Recordings/2022-09-29-17-00-33_xxxxxx
                syncItemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + itemSyncInfo.DisplayName + "/");
            }
            // FileId takes precedence, so an item that was moved or renamed remotely but kept its
            // FileId still counts as present.
            var driveItem = DriveItems.FirstOrDefault(p => p.FileId == itemSyncInfo.FileId);
            if (driveItem == null)
            {
                driveItem = DriveItems.FirstOrDefault(p => p.Href == syncItemHref);
            }
            return driveItem != null;
        }
    }
}
