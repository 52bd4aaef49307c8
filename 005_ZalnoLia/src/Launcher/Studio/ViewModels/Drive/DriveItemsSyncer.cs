/*
 * Synchronizes local projects and recordings with a WebDAV drive. Start reads the per-item
 * statuses that DriveSyncTrigger has already computed and launches one background task per item to
 * upload or download it. Projects travel as zip archives: they are built in the cache folder,
 * checked against the drive quota, uploaded to a fixed drive folder, and later downloaded and
 * extracted back into the project location. A recording travels as a drive folder holding its
 * video, thumbnail and preview thumbnail. After a project or full recording transfer succeeds, the
 * item is recorded in DriveCacheInfoManager's sync list, and StartSyncDriveItem,
 * FinishSyncDriveItem or SyncDriveItemFailed events are published through Global so listeners can
 * follow progress.
 */
using Launcher.Manager;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Common.WebDAVClient;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Drive;
using Launcher.Studio.ViewModels;
using MilerelDriveCore.WebDavClient.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WebDAVClient.Model;

namespace Launcher.Studio.ViewModels.Drive
{
    /// <summary>
    /// Process-wide singleton. The constructor is private, so the only instance comes from the Lazy
    /// field on the first read of Instance. Lazy's default mode with a factory makes that first
    /// creation thread-safe. Every public method shares state through other singletons
    /// (DriveSyncTrigger, DriveCacheInfoManager, WebdavLib) rather than through fields of this
    /// class.
    /// </summary>
    public class DriveItemsSyncer
    {
        private static readonly Lazy<DriveItemsSyncer> lazy = new Lazy<DriveItemsSyncer>(() => new DriveItemsSyncer());

        public static DriveItemsSyncer Instance { get { return lazy.Value; } }

        static List<Item> TrashItems;

        private DriveItemsSyncer()
        {
        }

        /// <summary>
        /// Read on every access, so it follows the current user's project folder. Zipping,
        /// extracting and Pro-mode renaming all build their paths under it.
        /// </summary>
        public string ProjectLocation
        {
            get { return Global.ProjectLocationForCurrentUser; }
        }

        /// <summary>
        /// True only while Start is scheduling work, so a second Start that overlaps returns at
        /// once. It is cleared as soon as the tasks are queued, and the uploads and downloads those
        /// tasks run may still be in progress afterwards.
        /// </summary>
        public bool IsSyncData { get; private set; }

        /// <summary>
        /// Runs a single scheduling pass with no awaiting. Each item whose status calls for a
        /// transfer gets its own Task.Run, so several projects and recordings may upload or
        /// download in parallel. Start returns before any of them finish.
        /// </summary>
        public void Start()
        {
            if (IsSyncData)
                return;

            IsSyncData = true;

            // In Studio mode, projects that the project view model reports as open are skipped by
            // both branches below, so an open project is neither zipped nor overwritten by this
            // pass.
            bool IsStudioMode = Properties.Settings.Default.ChoosenLauncherMode == "Studio";

            // With no project result, the project part is skipped entirely while the recording
            // part further down still runs.
            if (DriveSyncTrigger.Instance.SyncProjectsResult != null)
            {
                Dictionary<string, EnumSyncItemStatus> dicProjects = DriveSyncTrigger.Instance.SyncProjectsResult.DicSyncItemsStatus;
                // When projects are saved to the drive, the local folders drive the loop, so a
                // local project the drive status dictionary does not know is uploaded as new. In
                // the else branch only names already in the dictionary are acted on, and nothing
                // new is uploaded.
                if (Launcher.Properties.Settings.Default.SaveProjectsToDrive)
                {
                    string projectsLocation = Global.ProjectLocationForCurrentUser;
                    // A missing project folder ends the whole Start, recordings included, and
                    // clears the flag first so a later Start can run again.
                    if (!Directory.Exists(projectsLocation))
                    {
                        Global.LogInfo("ProjectsLocation's directory is not exist.");
                        IsSyncData = false;
                        return;
                    }

                    string[] projectDirectories = Directory.GetDirectories(projectsLocation);
                    foreach (string projectDirectory in projectDirectories)
                    {
                        DirectoryInfo projectDirectoryInfo = new DirectoryInfo(projectDirectory);
                        string projectName = projectDirectoryInfo.Name;

                        if (IsStudioMode && ProjectMainViewModel.Instance.HasOpenProjectName(projectName) == true)
                        {
                            continue;
                        }

                        // A folder name is treated as the project name and looked up as a key in
                        // the status dictionary.
                        if (dicProjects.ContainsKey(projectName))
                        {
                            EnumSyncItemStatus syncProjectsStatus = dicProjects[projectName];
                            if (syncProjectsStatus == EnumSyncItemStatus.Sync_Upload)
                            {
                                // Fire-and-forget: the task is not awaited, and its errors are
                                // handled inside UploadProject. projectName is declared inside the
                                // foreach, so since C# 5 each lambda captures that iteration's own
                                // name.
                                Task.Run(async () =>
                                {
                                    Global.LogInfo("Local project has been changed, so start upload project: " + projectName);
                                    await UploadProject(projectName, syncProjectsStatus);
                                });
                            }
                            else if (syncProjectsStatus == EnumSyncItemStatus.Sync_Download)
                            {
                                Task.Run(async () =>
                                {
                                    Global.LogInfo("Drive has new version, so start download project: " + projectName);
                                    await DownloadProject(projectName);
                                });
                            }
                            else if (syncProjectsStatus == EnumSyncItemStatus.Sync_Upload_Download)
                            {
                                // Both sides changed. The drive's LastModified is compared with
                                // the time recorded for this project in UploadItemsInfo. For
                                // example, drive 10:05 and recorded 10:00 leads to a download.
                                // Equal times, or a drive item without a time, lead to an upload.
                                // With no recorded time at all, the drive copy wins. When the
                                // drive item cannot be found, nothing is done.
                                Task.Run(async () =>
                                {
                                    Item driveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(projectName);
                                    if (driveItem != null)
                                    {
                                        if (DriveCacheInfoManager.Instance.CacheInfo.UploadItemsInfo.ContainsKey(projectName))
                                        {
                                            DateTime localModifyTime = DriveCacheInfoManager.Instance.CacheInfo.UploadItemsInfo[projectName];
                                            if (driveItem.LastModified.HasValue && driveItem.LastModified.Value > localModifyTime)
                                            {
                                                Global.LogInfo("Drive has new version, so start download project: " + projectName);
                                                await DownloadProject(projectName);
                                            }
                                            else
                                            {
                                                Global.LogInfo("Local project has been changed, so start upload project: " + projectName);
                                                await UploadProject(projectName, syncProjectsStatus);
                                            }
                                        }
                                        else
                                        {
                                            Global.LogInfo("Drive has new version, so start download project: " + projectName);
                                            await DownloadProject(projectName);
                                        }
                                    }
                                });
                            }
                        }
                        else
                        {
                            // Not in the status dictionary means a local-only project. Upload
                            // status makes UploadProject first check the drive for a clash with
                            // the name and rename the project if needed.
                            Task.Run(async () =>
                            {
                                await UploadProject(projectName, EnumSyncItemStatus.Upload);
                            });
                        }
                    }
                }
                else
                {
                    // Each key here is a project name known to the sync result. Statuses other
                    // than the three Sync_ values below are ignored.
                    foreach (string projectName in dicProjects.Keys)
                    {
                        if (IsStudioMode && ProjectMainViewModel.Instance.HasOpenProjectName(projectName) == true)
                        {
                            continue;
                        }

                        EnumSyncItemStatus syncProjectsStatus = dicProjects[projectName];
                        if (syncProjectsStatus == EnumSyncItemStatus.Sync_Upload)
                        {
                            Task.Run(async () =>
                            {
                                Global.LogInfo("Local project has been changed, so start upload project: " + projectName);
                                await UploadProject(projectName, syncProjectsStatus);
                            });
                        }
                        else if (syncProjectsStatus == EnumSyncItemStatus.Sync_Download)
                        {
                            Task.Run(async () =>
                            {
                                Global.LogInfo("Drive has new version, so start download project: " + projectName);
                                await DownloadProject(projectName);
                            });
                        }
                        else if (syncProjectsStatus == EnumSyncItemStatus.Sync_Upload_Download)
                        {
                            // Uses the same timestamp rule as the branch above: a drive copy newer
                            // than the recorded upload time, or no recorded time, downloads;
                            // otherwise the project uploads.
                            Task.Run(async () =>
                            {
                                Item driveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(projectName);
                                if (driveItem != null)
                                {
                                    if (DriveCacheInfoManager.Instance.CacheInfo.UploadItemsInfo.ContainsKey(projectName))
                                    {
                                        DateTime localModifyTime = DriveCacheInfoManager.Instance.CacheInfo.UploadItemsInfo[projectName];
                                        if (driveItem.LastModified.HasValue && driveItem.LastModified.Value > localModifyTime)
                                        {
                                            Global.LogInfo("Drive has new version, so start download project: " + projectName);
                                            await DownloadProject(projectName);
                                        }
                                        else
                                        {
                                            Global.LogInfo("Local project has been changed, so start upload project: " + projectName);
                                            await UploadProject(projectName, syncProjectsStatus);
                                        }
                                    }
                                    else
                                    {
                                        Global.LogInfo("Drive has new version, so start download project: " + projectName);
                                        await DownloadProject(projectName);
                                    }
                                }
                            });
                        }
                    }
                }
            }

            // Keys are recording ids as strings. Only Sync_Upload and Sync_Download are acted on
            // here; any other status, Sync_Upload_Download included, is left alone.
            if (DriveSyncTrigger.Instance.SyncRecordingsResult != null)
            {
                Dictionary<string, EnumSyncItemStatus> dicRecordings = DriveSyncTrigger.Instance.SyncRecordingsResult.DicSyncItemsStatus;
                foreach (string itemId in dicRecordings.Keys)
                {
                    if (dicRecordings[itemId] == EnumSyncItemStatus.Sync_Upload)
                    {
                        Task.Run(async () =>
                        {
                            await UploadRecordingItem(itemId);
                        });
                    }
                    else if (dicRecordings[itemId] == EnumSyncItemStatus.Sync_Download)
                    {
                        Task.Run(async () =>
                        {
                            await DownloadRecordingItemById(itemId);
                        });
                    }
                }
            }

            // Reached right after queuing, not after the queued transfers finish.
            IsSyncData = false;
        }

        /// <summary>
        /// Fetches the project zip from the drive and replaces the local project folder with its
        /// contents. The project must already appear in DriveSyncTrigger's cached drive items, or
        /// nothing is downloaded. After extraction the drive's FileId and LastModified are stored
        /// in the sync list, and the project is removed from the upload list so it no longer counts
        /// as pending. When showSyncStatus is false, no start, finish or failure events are
        /// published. Exceptions are logged and never rethrown.
        /// </summary>
        public async Task DownloadProject(string projectName, bool showSyncStatus = true)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                return;
            }

            try
            {
                Item relatedDriveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(projectName);
                if (relatedDriveItem == null)
                {
                    Global.LogError("The project is not exist in drive, so ignored...");
                    return;
                }

                if (showSyncStatus)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.StartSyncDriveItem, projectName));
                }

                await DownloadProjectFromDrive(projectName);

                // The drive item's LastModified is stored so later passes can tell whether the
                // drive copy has changed since this download.
                DriveItemSyncInfo syncItem = new DriveItemSyncInfo(relatedDriveItem.FileId, relatedDriveItem.DisplayName, relatedDriveItem.LastModified, projectName, EnumSyncItemType.Project);
                DriveCacheInfoManager.Instance.AddToSyncList(syncItem);
                DriveCacheInfoManager.Instance.RemoveFromUploadList(projectName);
                Global.LogInfo("Download project successfull...");

                if (showSyncStatus)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.FinishSyncDriveItem, projectName));
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnCommand_UploadProject error: " + ex);
                if (showSyncStatus)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, projectName));
                }
            }
        }

        /// <summary>
        /// Compares the zip size with the quota's Total minus Used and needs the size to be
        /// strictly smaller. Example: Total 10 GB and Used 9.5 GB leave 0.5 GB, so a 400 MB zip
        /// passes and a 600 MB zip fails. A missing file, an absent quota or any exception from the
        /// metadata call yields false, which blocks the upload.
        /// </summary>
        private async Task<bool> HasEnoughDriveSpace(string zipFileName)
        {
            try
            {
                FileInfo localZipFileInfo = new FileInfo(zipFileName);
                OCSEntity<UserMetaData> metaData = await WebdavLib.Instance.GetUserMetaData();
                if (metaData != null && metaData.Data != null && metaData.Data.Quota != null)
                {
                    long freeSpace = metaData.Data.Quota.Total - metaData.Data.Quota.Used;
                    if (localZipFileInfo.Length < freeSpace)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("HasEnoughDriveSpace error: " + ex);
            }

            return false;
        }

        /// <summary>
        /// Checks whether the video, thumbnail and preview thumbnail together fit. The bytes the
        /// recording's drive folder already holds are added to the free space, treating them as
        /// space the upload writes over. Example: free 100 MB, folder 300 MB and files 350 MB gives
        /// 350 &lt; 400, so it passes. A null folder counts as 0. Any exception, including a
        /// missing local file, yields false.
        /// </summary>
        private async Task<bool> HasEnoughDriveSpace(RecordingData job, WebDAVClient.Model.Item driveItemFolder)
        {
            try
            {
                FileInfo thumbnailFileInfo = new FileInfo(job.ThumbnailFile);
                FileInfo previewThumbnailFileInfo = new FileInfo(job.PreviewThumbnailFile);
                FileInfo videoFileInfo = new FileInfo(job.FilePath);
                OCSEntity<UserMetaData> metaData = await WebdavLib.Instance.GetUserMetaData();

                long existFolderContentLength = 0;
                if (driveItemFolder != null && driveItemFolder.ContentLength.HasValue)
                    existFolderContentLength = driveItemFolder.ContentLength.Value;

                if (metaData != null && metaData.Data != null && metaData.Data.Quota != null)
                {
                    long freeSpace = metaData.Data.Quota.Total - metaData.Data.Quota.Used;
                    if (previewThumbnailFileInfo.Length + thumbnailFileInfo.Length + videoFileInfo.Length < freeSpace + existFolderContentLength)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("HasEnoughDriveSpace error: " + ex);
            }

            return false;
        }

        /// <summary>
        /// Same rule as the recording check, but only the preview thumbnail's size is compared with
        /// free space plus the folder's existing content length.
        /// </summary>
        private async Task<bool> HasEnoughDriveSpaceForPreviewThumbnail(RecordingData job, WebDAVClient.Model.Item driveItemFolder)
        {
            try
            {              
                FileInfo previewThumbnailFileInfo = new FileInfo(job.PreviewThumbnailFile);
                OCSEntity<UserMetaData> metaData = await WebdavLib.Instance.GetUserMetaData();

                long existFolderContentLength = 0;
                if (driveItemFolder != null && driveItemFolder.ContentLength.HasValue)
                    existFolderContentLength = driveItemFolder.ContentLength.Value;

                if (metaData != null && metaData.Data != null && metaData.Data.Quota != null)
                {
                    long freeSpace = metaData.Data.Quota.Total - metaData.Data.Quota.Used;
                    if (previewThumbnailFileInfo.Length < freeSpace + existFolderContentLength)
                    {
                        return true;
                    }               
                }
            }
            catch (Exception ex)
            {
                Global.LogError("HasEnoughDriveSpace error: " + ex);
            }

            return false;
        }

        /// <summary>
        /// Zips a local project and uploads it as a single file, then registers the uploaded drive
        /// item in the sync list. Names that are empty or have invalid characters, and projects
        /// whose settings forbid syncing, are ignored without events. Once the start event is out,
        /// each later exit publishes either a finish or a failure event. Failure events carry the
        /// original projectName, while the finish event carries the possibly renamed name.
        /// </summary>
        public async Task UploadProject(string projectName, EnumSyncItemStatus projectSyncStatus, bool showMessageWhenSpaceNotEnough = false)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                return;
            }
            else if (Global.HasInvalidCharacters(projectName))
            {
                Global.LogError(projectName + " has invalid characters, so ignored...");
                return;
            }

            try
            {
                bool canSyncWithDrive = ProjectSettingsModel.Instance.CanSyncWithDrive(projectName);
                if (!canSyncWithDrive)
                {
                    Global.LogInfo("Project: " + projectName + " can not sync with drive, so ignored...");
                    return;
                }

                Global.Publish(new GlobalEventArgs(EnumCommandType.StartSyncDriveItem, projectName));

                Global.LogInfo("Check project name has been in trashbin or not.");             

                string newProjectName = projectName;
                // Only a new upload (Upload status) is checked for a clash with the name. The
                // Sync_ statuses overwrite the drive zip of the same name. The drive list is
                // refreshed first so the check sees the current drive contents.
                if (projectSyncStatus == EnumSyncItemStatus.Upload)
                {
                    await DriveSyncTrigger.Instance.GetDriveItems();
                    // Each pass asks ProjectSettingsModel for another candidate name until
                    // DriveSyncTrigger no longer finds that name on the drive.
                    while (DriveSyncTrigger.Instance.ProjectNameInDrive(newProjectName))
                    {
                        newProjectName = ProjectSettingsModel.Instance.GetNewProjectNameIfExist(newProjectName);
                    }

                    // The rename has to happen before ZipProjectToSyncFolder, which reads the
                    // folder under newProjectName. In Pro mode ChangeProjectName moves the folder
                    // directly; otherwise it raises a rename event.
                    if (!string.IsNullOrEmpty(newProjectName) && newProjectName != projectName)
                    {
                        List<List<string>> changeProjectNameList = new List<List<string>>();
                        changeProjectNameList.Add(new List<string> { projectName, newProjectName });
                        DriveSyncTrigger.Instance.ShowProjectNamePopup(changeProjectNameList);
                        ChangeProjectName(projectName, newProjectName);
                        Global.LogInfo("Project name has been used in drive, so ignored...");
                    }
                }

                Global.LogInfo("Start ZipProjectToSyncFolder...");
                // The zip is written to the cache folder and named after the project, so its file
                // name becomes the drive file name and later the project folder name on download.
                string zipFileName = ZipProjectToSyncFolder(newProjectName);
                bool hasEnoughDriveSpace = await HasEnoughDriveSpace(zipFileName);
                if (!hasEnoughDriveSpace)
                {
                    Global.LogError("Drive space are not enough, so can not upload project: " + newProjectName);
                    if (showMessageWhenSpaceNotEnough)
                    {
                        // Invoke marshals the popup onto the UI thread, since this method usually
                        // runs inside a Task.Run started by Start.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
							// The popup's owner is looked up by its window title.
							Window masterWnd = Global.GetWindow("Milerel Presenter Studio");
							Global.ShowNoEngoughDriveSpacePopup(masterWnd);
                        });
                    }

                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, projectName));
                    return;
                }

                Global.LogInfo("Start upload project...");
                // The drive folder path is path-encoded as a whole, and the zip's file name is
                // encoded separately before being passed as the target name.
                string href = Global.UrlPathEncode(WebdavLib.Instance.BasePath + @"Milerel Presenter/Presenter Studio/Windows/");
                string encodeZipFileName = Global.EncodeUrlString(Path.GetFileName(zipFileName));
                bool uploadResult = await WebdavLib.Instance.Upload(href, zipFileName, encodeZipFileName);
                // The drive list is reloaded because the new item's FileId and LastModified only
                // become known from a fresh listing.
                if (uploadResult)
                {
                    await DriveSyncTrigger.Instance.GetDriveItems();
                    Item relatedDriveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(newProjectName);
                    if (relatedDriveItem != null)
                    {
                        DriveItemSyncInfo syncItem = new DriveItemSyncInfo(relatedDriveItem.FileId, relatedDriveItem.DisplayName, relatedDriveItem.LastModified, newProjectName, EnumSyncItemType.Project);
                        DriveCacheInfoManager.Instance.AddToSyncList(syncItem);
                        DriveCacheInfoManager.Instance.RemoveFromUploadList(newProjectName);
                        Global.LogInfo("Upload project successfull...");

                        // The local zip is removed only once the drive item has been found and
                        // registered. When the uploaded item cannot be found, the zip stays in the
                        // cache folder; the next ZipProjectToSyncFolder for the same name deletes
                        // it before zipping.
                        if (File.Exists(zipFileName))
                        {
                            File.Delete(zipFileName);
                        }

                        Global.Publish(new GlobalEventArgs(EnumCommandType.FinishSyncDriveItem, newProjectName));
                    }
                    else
                    {
                        Global.LogError("GetRelatedDriveItem return null, so sync the project:" + newProjectName + " faild...");
                        Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, projectName));
                    }
                }
                else
                {
                    Global.LogError("Upload project failed: " + newProjectName);
                    if (File.Exists(zipFileName))
                    {
                        File.Delete(zipFileName);
                    }

                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, projectName));
                }
            }
            catch (Exception ex)
            {
                Global.LogError("UploadProject error: " + ex);
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, projectName));
            }
        }

        /// <summary>
        /// Downloads a recording identified by its id string. The id is matched by comparing each
        /// recording's Id.ToString() with itemId. Each of the video, thumbnail and preview
        /// thumbnail is fetched only if the drive has it; a missing one is skipped without failing.
        /// The recording is registered in the sync list under its drive folder name. If the
        /// recording's drive folder is missing, only a warning is logged after the start event.
        /// </summary>
        public async Task DownloadRecordingItemById(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                return;
            }

            try
            {
                Global.LogInfo("DownloadRecordingItemById start, itemId: " + itemId + "...");
                var recordingDataList = RecordingDatasManager.GetRecordingDatas();
                RecordingData job = recordingDataList.FirstOrDefault(p => p.Id.ToString() == itemId);
                if (job == null)
                {
                    Global.LogWarning("itemId is not exist, so ignored...");
                    return;
                }

                Global.Publish(new GlobalEventArgs(EnumCommandType.StartSyncDriveItem, itemId));
          
                var driveVideoItem = DriveSyncTrigger.Instance.GetDriveVideoItem(job);
                var driveThumbnailItem = DriveSyncTrigger.Instance.GetDriveThumbnailItem(job);
                var drivePreviewThumbnailItem = DriveSyncTrigger.Instance.GetDrivePreviewThumbnailItem(job);
                var driveItem = DriveSyncTrigger.Instance.GetDriveRecordingItem(job);
                if (driveItem != null)
                {
                    if (driveVideoItem != null)
                    {
                        await WebdavLib.Instance.Download(driveVideoItem.Href, job.FilePath);
                    }

                    if (driveThumbnailItem != null)
                    {
                        await WebdavLib.Instance.Download(driveThumbnailItem.Href, job.ThumbnailFile);
                    }

                    if (drivePreviewThumbnailItem != null)
                    {
                        await WebdavLib.Instance.Download(drivePreviewThumbnailItem.Href, job.PreviewThumbnailFile);
                    }

                    string folderName = job.GetDriveFolderName();
                    DriveCacheInfoManager.Instance.AddToSyncList(new DriveItemSyncInfo(driveItem.FileId, folderName, driveItem.LastModified, job.Id.ToString(), EnumSyncItemType.Recording));
                    Global.LogInfo("Download RecordingItem successfull...");

                    Global.Publish(new GlobalEventArgs(EnumCommandType.FinishSyncDriveItem, itemId));
                }
                else
                {
                    Global.LogWarning("driveItem is null, so sync drive item failed...");
                }
            }
            catch (Exception ex)
            {
                Global.LogError("DownloadRecordingItem error: " + ex);
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, itemId));
            }
        }

        /// <summary>
        /// Fills in the local files of a recording that are missing, in the order thumbnail,
        /// preview thumbnail, video. Files that already exist locally are not downloaded again. If
        /// a needed file has no drive counterpart, the method stops there, skipping later files and
        /// the sync-list entry. No start or finish events are published; a failure event is sent
        /// only on an exception and only when showSyncStatus is true.
        /// </summary>
        public async Task DownloadRecordingItem(RecordingData job, bool showSyncStatus = true)
        {
            try
            {
                if (job == null)
                {
                    Global.LogError("job is null, so ignored...");
                    return;
                }

                WebDAVClient.Model.Item driveItem = DriveSyncTrigger.Instance.GetDriveRecordingItem(job);
                if (driveItem == null)
                {
                    Global.LogError("driveItem is null, so ignored...");
                    return;
                }

                if (!File.Exists(job.ThumbnailFile))
                {
                    var driveThumbnailItem = DriveSyncTrigger.Instance.GetDriveThumbnailItem(job);
                    if (driveThumbnailItem == null)
                    {
                        Global.LogError("driveThumbnailItem is null, so ignored...");
                        return;
                    }

                    await WebdavLib.Instance.Download(driveThumbnailItem.Href, job.ThumbnailFile);
                }

                if (!File.Exists(job.PreviewThumbnailFile))
                {
                    var drivePreviewThumbnailItem = DriveSyncTrigger.Instance.GetDrivePreviewThumbnailItem(job);
                    if (drivePreviewThumbnailItem == null)
                    {
                        Global.LogError("drivePreviewThumbnailItem is null, so ignored...");
                        return;
                    }

                    await WebdavLib.Instance.Download(drivePreviewThumbnailItem.Href, job.PreviewThumbnailFile);
                }

                if (!File.Exists(job.FilePath))
                {
                    var driveVideoItem = DriveSyncTrigger.Instance.GetDriveVideoItem(job);
                    if (driveVideoItem == null)
                    {
                        Global.LogError("driveVideoItem is null, so ignored...");
                        return;
                    }

                    await WebdavLib.Instance.Download(driveVideoItem.Href, job.FilePath);
                }

                string folderName = job.GetDriveFolderName();
                DriveCacheInfoManager.Instance.AddToSyncList(new DriveItemSyncInfo(driveItem.FileId, folderName, driveItem.LastModified, job.Id.ToString(), EnumSyncItemType.Recording));
                Global.LogInfo("Download RecordingItem successfull...");
            }
            catch (Exception ex)
            {
                Global.LogError("DownloadRecordingItem error: " + ex);

                if (showSyncStatus)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, job.Id));
                }
            }
        }

        /// <summary>
        /// Saves a shared recording into a new folder under the user's download folder, then opens
        /// Explorer with that folder selected. The name is made unique by appending a counter, for
        /// example "Talk", then "Talk (1)", then "Talk (2)". The item name and the drive display
        /// names are passed through CombineInsideFolder, which throws for a name that leads outside
        /// its base folder. Only the video and the thumbnail are fetched. Errors are logged and not
        /// rethrown.
        /// </summary>
        public async Task DownloadRecordingFromShareWith(string folderHref, string itemName)
        {
            try
            {
                var downloadFolder = Shell32Api.GetDownloadFolder();   
                string baseRecordingFolder = CombineInsideFolder(downloadFolder, itemName);
                string recordingFolder = baseRecordingFolder;
                int tryTimes = 1;
                while (Directory.Exists(recordingFolder))
                {
                    recordingFolder = baseRecordingFolder + string.Format(" ({0})", tryTimes);
                    tryTimes++;
                }

                Directory.CreateDirectory(recordingFolder);
               
                var videoItem = DriveSyncTrigger.Instance.GetDriveVideoItem(folderHref);
                if (videoItem != null)
                {
                    await WebdavLib.Instance.Download(videoItem.Href, CombineInsideFolder(recordingFolder, videoItem.DisplayName));
                }

                var thumbnailItem = DriveSyncTrigger.Instance.GetDriveThumbnailItem(folderHref);
                if (thumbnailItem != null)
                {
                    await WebdavLib.Instance.Download(thumbnailItem.Href, CombineInsideFolder(recordingFolder, thumbnailItem.DisplayName));
                }

                System.Diagnostics.Process.Start("Explorer.exe", "/select,\"" + recordingFolder + "\"");
            }
            catch (Exception ex)
            {
                Global.LogError("DownloadRecordingFromShareWith error: " + ex);
            }
        }

        /// <summary>
        /// Uploads a recording as a drive folder named by GetDriveFolderName, creating the folder
        /// when the cached drive list lacks it, and then uploads the thumbnail, preview thumbnail
        /// and video into it. When all required steps succeed, the drive list is reloaded and the
        /// recording is registered in the sync list. Each exit after the start event publishes a
        /// finish or failure event, except an unknown id, which returns silently before it.
        /// </summary>
        public async Task UploadRecordingItem(string itemId, bool showMessageWhenSpaceNotEnough = false)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                return;
            }

            try
            {
                Global.LogInfo("UploadRecordingItem...");
                var recordingDataList = RecordingDatasManager.GetRecordingDatas();
                RecordingData job = recordingDataList.FirstOrDefault(p => p.Id.ToString() == itemId);
                if (job == null)
                {
                    return;
                }

                string driveItemFolderName = job.GetDriveFolderName();
                if (Global.HasInvalidCharacters(driveItemFolderName))
                {
                    Global.LogError(driveItemFolderName + " has invalid characters, so ignored...");
                    return;
                }

                Global.Publish(new GlobalEventArgs(EnumCommandType.StartSyncDriveItem, itemId));

                string href = Global.UrlPathEncode(WebdavLib.Instance.BasePath + @"Milerel Presenter/Presenter Recordings/Windows/");
                string driveItemFolderHref = href + Global.UrlPathEncode(driveItemFolderName) + "/";
                // The existing folder is found by exact string equality on Href, so this href must
                // be encoded the same way the cached drive listing spells it.
                var driveItemFolder = DriveSyncTrigger.Instance.DriveItems.FirstOrDefault(p => p.Href == driveItemFolderHref);
                bool hasEnoughDriveSpace = await HasEnoughDriveSpace(job, driveItemFolder);
                if (!hasEnoughDriveSpace)
                {
                    Global.LogError("Drive space are not enough, so can not upload recording item: " + itemId);
                    if (showMessageWhenSpaceNotEnough)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            App app = Application.Current as App;
                            Global.ShowNoEngoughDriveSpacePopup(app.m_previewPanel);
                        });
                    }

                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, itemId));
                    return;
                }

                // Starts as true so that an existing folder counts as a successful folder step.
                bool uploadResult = true;
                if (driveItemFolder == null)
                {
                    string encodeFolderName = Global.EncodeUrlString(driveItemFolderName);
                    uploadResult = await WebdavLib.Instance.CreateFolder(href, encodeFolderName);
                }

                string itemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + @"Milerel Presenter/Presenter Recordings/Windows/" + driveItemFolderName + @"/");
                // The &= operator on bool does not short-circuit, so the video upload below still
                // runs after a failed thumbnail upload, and the overall result then becomes false.
                uploadResult &= await WebdavLib.Instance.Upload(itemHref, job.ThumbnailFile, Path.GetFileName(job.ThumbnailFile));
                // the preview may come later (UploadPreviewThumbnailItem), so it does not decide the result
                await WebdavLib.Instance.Upload(itemHref, job.PreviewThumbnailFile, Path.GetFileName(job.PreviewThumbnailFile));
                uploadResult &= await WebdavLib.Instance.Upload(itemHref, job.FilePath, Path.GetFileName(job.FilePath));
                if (uploadResult)
                {
                    await DriveSyncTrigger.Instance.GetDriveItems();
                    Item driveItem = DriveSyncTrigger.Instance.GetDriveRecordingItem(job);
                    if (driveItem != null)
                    {
                        string folderName = job.GetDriveFolderName();
                        DriveCacheInfoManager.Instance.AddToSyncList(new DriveItemSyncInfo(driveItem.FileId, folderName, driveItem.LastModified, job.Id.ToString(), EnumSyncItemType.Recording));
                        Global.LogInfo("UploadRecordingItem successfull...");

                        Global.Publish(new GlobalEventArgs(EnumCommandType.FinishSyncDriveItem, itemId));
                    }
                    else
                    {
                        Global.LogWarning("driveItem is null, so sync drive item failed...");
                        Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, itemId));
                    }
                }
                else
                {
                    Global.LogError("Upload recording item failed: " + itemId);
                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, itemId));
                }
            }
            catch (Exception ex)
            {
                Global.LogError("UploadProject error: " + ex);
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, itemId));
            }
        }

        /// <summary>
        /// Uploads or replaces only the preview thumbnail of a recording that already has a folder
        /// on the drive. The new path is stored on the in-memory job before the space check and the
        /// upload. The outcome is only logged: no start or finish event is published and no
        /// sync-list entry is changed. Apart from the space check, which publishes a failure event,
        /// errors are only logged.
        /// </summary>
        public async Task UploadPreviewThumbnailItem(string itemId, string previewThumbnailPath, bool showMessageWhenSpaceNotEnough = false)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                return;
            }

            try
            {     
                var recordingDataList = RecordingDatasManager.GetRecordingDatas();
                RecordingData job = recordingDataList.FirstOrDefault(p => p.Id.ToString() == itemId);
                if (job == null)
                {
                    Global.LogError("UploadPreviewThumbnailItem: job is null, so ignored...");
                    return;
                }

                var driveItem = DriveSyncTrigger.Instance.GetDriveRecordingItem(job);
                if (driveItem == null)
                {
                    Global.LogError("UploadPreviewThumbnailItem: driveItem is null, so ignored...");
                    return;
                }

                job.PreviewThumbnailFile = previewThumbnailPath;
                string href = Global.UrlPathEncode(WebdavLib.Instance.BasePath + @"Milerel Presenter/Presenter Recordings/Windows/");
                string driveItemFolderName = job.GetDriveFolderName();               
                string driveItemFolderHref = href + Global.UrlPathEncode(driveItemFolderName) + "/";
                var driveItemFolder = DriveSyncTrigger.Instance.DriveItems.FirstOrDefault(p => p.Href == driveItemFolderHref);
                bool hasEnoughDriveSpace = await HasEnoughDriveSpaceForPreviewThumbnail(job, driveItemFolder);
                if (!hasEnoughDriveSpace)
                {
                    Global.LogError("Drive space are not enough, so can not upload preview for recording item: " + itemId);
                    if (showMessageWhenSpaceNotEnough)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            App app = Application.Current as App;
                            Global.ShowNoEngoughDriveSpacePopup(app.m_previewPanel);
                        });
                    }

                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, itemId));
                    return;
                }

                string itemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + @"Milerel Presenter/Presenter Recordings/Windows/" + driveItemFolderName + @"/");              
                bool uploadResult = await WebdavLib.Instance.Upload(itemHref, job.PreviewThumbnailFile, Path.GetFileName(job.PreviewThumbnailFile));
                if (uploadResult)
                {
                    Global.LogInfo("UploadRecordingItem preview thumbnail successfull...");
                }
            }
            catch (Exception ex)
            {
                Global.LogError("Upload preview thumbnail error: " + ex);
            }
        }

        /// <summary>
        /// Zips the project folder into the cache folder and returns the zip's path. An older zip
        /// with the same name is deleted first, because ZipFile.CreateFromDirectory throws when the
        /// destination file exists. This overload leaves out the base directory, so the entries are
        /// relative to the project folder, and that is the layout ExtractToProjectFolder expects.
        /// </summary>
        public string ZipProjectToSyncFolder(string projectName)
        {
            string zipFileName = Path.Combine(Global.MilerelPresenterCacheLocation, projectName + ".zip");
            if (File.Exists(zipFileName))
            {
                File.Delete(zipFileName);
            }
           
            string fileName = Path.Combine(ProjectLocation, projectName);
            ZipFile.CreateFromDirectory(fileName, zipFileName);

            return zipFileName;
        }

        /// <summary>
        /// Replaces the project folder named after the zip, without extension, with the zip's
        /// contents. The old folder is removed first, because ExtractToDirectory throws on files
        /// that already exist. The zip is deleted only after a successful extraction. With no
        /// .ppstd file at the top level, the extracted folder is left as is and only an error is
        /// logged. Exceptions are logged and rethrown, so DownloadProject's catch can publish the
        /// failure.
        /// </summary>
        public void ExtractToProjectFolder(string zipFileName)
        {
            try
            {
                string directoryName = Path.Combine(ProjectLocation, Path.GetFileNameWithoutExtension(zipFileName));
                if (Directory.Exists(directoryName))
                {
                    Global.DeleteDirectory(directoryName);
                }

                ZipFile.ExtractToDirectory(zipFileName, directoryName);
                if (File.Exists(zipFileName))
                {
                    File.Delete(zipFileName);
                }

                List<string> projectFileNames = Directory.GetFiles(directoryName, "*.ppstd", SearchOption.TopDirectoryOnly).ToList();
                if (projectFileNames == null || projectFileNames.Count == 0)
                {
                    Global.LogError("The zip file can not be extract to project, so ignored...");
                    return;
                }

                FileInfo projectFileInfo = new FileInfo(projectFileNames[0]);
                // If the project file's folder, spelled as FileInfo's full path, differs from
                // directoryName, that folder's subfolders and files are moved up into
                // directoryName and the folder itself is deleted.
                if (projectFileInfo.Directory.FullName != directoryName)
                {
                    DirectoryInfo[] directoryInfos = projectFileInfo.Directory.GetDirectories();
                    FileInfo[] fileInfos = projectFileInfo.Directory.GetFiles();
                    foreach (DirectoryInfo directoryInfo in directoryInfos)
                    {
                        directoryInfo.MoveTo(Path.Combine(directoryName, directoryInfo.Name));
                    }

                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        fileInfo.MoveTo(Path.Combine(directoryName, Path.GetFileName(fileInfo.Name)));
                    }

                    projectFileInfo.Directory.Delete(true);
                }          
            }
            catch (Exception ex)
            {
                Global.LogError("Extract zip file To project error: " + ex);
                throw;
            }
        }

        /// <summary>
        /// The drive path mirrors the upload path: the studio folder, the project name, then
        /// ".zip". Example: "Demo" is fetched to "Demo.zip" in the cache folder, and extraction
        /// then rebuilds the project folder "Demo" under ProjectLocation.
        /// </summary>
        public async Task DownloadProjectFromDrive(string projectName)
        {
            string href = Global.UrlPathEncode(WebdavLib.Instance.BasePath + @"Milerel Presenter/Presenter Studio/Windows/" + projectName + ".zip");
            string zipFileName = Path.Combine(Global.MilerelPresenterCacheLocation, projectName + ".zip");
            if (File.Exists(zipFileName))
            {
                File.Delete(zipFileName);
            }

            await WebdavLib.Instance.Download(href, zipFileName);
            ExtractToProjectFolder(zipFileName);
        }

        /// <summary>
        /// Downloads a shared file into the user's download folder and returns the final path. If
        /// the name is taken, a counter is added before a ".zip" suffix, for example "Deck.zip",
        /// then "Deck (1).zip", then "Deck (2).zip". The first path is checked by
        /// CombineInsideFolder; the counter paths are built with Path.Combine. Exceptions reach the
        /// caller.
        /// </summary>
        public async Task<string> DownloadFileFromShareWith(string href, string itemName, bool openFolderAfterDownload = false)
        {
            var downloadFolder = Shell32Api.GetDownloadFolder();
            string zipFileName = CombineInsideFolder(downloadFolder, itemName);
            int tryTimes = 1;
            while (File.Exists(zipFileName))
            {
                zipFileName = Path.Combine(downloadFolder, (Path.GetFileNameWithoutExtension(itemName) + string.Format(" ({0}).zip", tryTimes)));
                tryTimes++;
            }

            await WebdavLib.Instance.Download(href, zipFileName);
            if (openFolderAfterDownload)
            {
                System.Diagnostics.Process.Start("Explorer.exe", "/select,\"" + zipFileName + "\"");
            }

            return zipFileName;
        }

        /// <summary>
        /// Resolves name under baseFolder and throws InvalidOperationException if the result falls
        /// outside it. The base gets a trailing separator, so "C:\Down" does not match
        /// "C:\Downloads\x". Examples: "..\x" resolves outside and throws; an empty name or "."
        /// resolves to the base itself, which lacks the trailing separator, and also throws. The
        /// comparison ignores case.
        /// </summary>
        private static string CombineInsideFolder(string baseFolder, string name)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, name));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Item name leads outside of " + baseFolder + ": " + name);
            }

            return fullPath;
        }

        /// <summary>
        /// Turns drive trash entries into list models without downloading anything. Files whose
        /// name contains ".zip" become projects named by the text before the first ".zip", each
        /// with a fresh Guid, so ids differ between calls. Folders whose name contains ".d" and "_"
        /// become recordings. Example: "Talk_final_42.d" gives Title "Talk_final" and Id 42, while
        /// a non-numeric id leaves Id at its default. An entry that fails to parse is logged and
        /// skipped; null input returns an empty list.
        /// </summary>
        public List<ITrashEntityModel> DownloadTrashListFromDrive(IEnumerable<WebDAVClient.Model.Item> trashItems)
        {
            List<ITrashEntityModel> trashList = new List<ITrashEntityModel>();
            if (trashItems != null)
            {
                foreach (Item trashItem in trashItems)
                {
                    try
                    {
                        if (!trashItem.IsCollection && trashItem.DisplayName.Contains(".zip"))
                        {
                            var projectModel = new ProjectEntityModel();
                            projectModel.ProjectID = Guid.NewGuid().ToString();
                            projectModel.ProjectName = trashItem.DisplayName.Substring(0, trashItem.DisplayName.IndexOf(".zip"));
                            projectModel.SyncProjectStatus = EnumSyncItemStatus.Download;
                            projectModel.IsTrash = true;
                            trashList.Add(projectModel);
                        }
                        else if (trashItem.IsCollection && trashItem.DisplayName.Contains(".d") && trashItem.DisplayName.Contains("_"))
                        {
                            string recordingName = trashItem.DisplayName.Substring(0, trashItem.DisplayName.LastIndexOf(".d"));
                            int lastIndexOfUnderLine = recordingName.LastIndexOf("_");
                            var idString = recordingName.Substring(lastIndexOfUnderLine + 1, recordingName.Length - lastIndexOfUnderLine - 1);
                            RecordingData recording = new RecordingData();
                            recording.SyncItemStatus = EnumSyncItemStatus.Download;
                            long id;
                            if (long.TryParse(idString, out id))
                            {
                                recording.Id = id;
                            }

                            recording.Title = recordingName.Substring(0, lastIndexOfUnderLine);
                            recording.IsTrash = true;
                            recording.FromDrive = true;
                            recording.ThumbnailFile = "pack://application:,,,/StudioResources;component/Images/TestImage/1.png";
                            recording.PreviewThumbnailFile = "pack://application:,,,/LiveResources;component/Assets/Preview/loading_preview.png";
                            trashList.Add(recording);
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LogError("Parse trash project error: " + ex);
                    }
                }
            }

            return trashList;
        }

        /// <summary>
        /// Renames a local project. In Pro mode the folder is moved directly, and both names are
        /// stripped of any extension first. In other modes a RenameSyncProjectByDrive event carries
        /// the two names. Global.isRenameProjectByLocal is false only around that Publish call, so
        /// handlers running inside it can tell that the rename came from the drive. The catch
        /// resets the flag as well, so an exception cannot leave it false.
        /// </summary>
        public void ChangeProjectName(string fromName, string toName)
        {
            try
            {
				if (Properties.Settings.Default.ChoosenLauncherMode == "Pro")
				{
					string fromPath = Path.Combine(ProjectLocation, Path.GetFileNameWithoutExtension(fromName));
					string toPath = Path.Combine(ProjectLocation, Path.GetFileNameWithoutExtension(toName));
					if (Directory.Exists(fromPath))
					{
						Directory.Move(fromPath, toPath);
					}
				}
                else
                {
                    Global.isRenameProjectByLocal = false;
                    Global.Publish(new GlobalEventArgs(EnumCommandType.RenameSyncProjectByDrive, new List<string> { fromName, toName }));
                    Global.isRenameProjectByLocal = true;
                }
            }
            catch (Exception ex)
            {
                Global.LogError("ChangeProjectName from drive error: " + ex);
				Global.isRenameProjectByLocal = true;
			}
        }

        /// <summary>
        /// Returns the number after the last underscore, or -1. Examples: "Talk_42" gives 42,
        /// "Talk" gives -1, and "Talk_x" gives -1.
        /// </summary>
        public long GetRecordingId(string driveItemName)
        {
            string idString = GetRecordingIdString(driveItemName);
            if (idString != null)
            {
                long id;
                if (long.TryParse(idString, out id))
                {
                    return id;
                }
            }

            return -1;
        }

        public string GetRecordingIdString(string driveItemName)
        {
            // LastIndexOf returns -1 when there is no underscore, so index is 0 exactly in that
            // case. A trailing underscore such as "Talk_" yields an empty string, which
            // GetRecordingId then turns into -1.
            int index = driveItemName.LastIndexOf(@"_") + 1;
            if (index != 0)
            {
                return driveItemName.Substring(index, driveItemName.Length - index);
            }

            return null;
        }

        /// <summary>
        /// Strips "_" plus the parsed id from the drive name and stores the result as the
        /// recording's title. Example: "Talk_42" sets the title of recording 42 to "Talk". Replace
        /// removes every occurrence, so "A_42_42" becomes "A". Names without a parsable id are
        /// ignored.
        /// </summary>
        public void ChangeRecordingTitle(string itemName)
        {
            long recordingId = GetRecordingId(itemName);
            if (recordingId != -1)
            {
                var newTitle = itemName.Replace(@"_" + recordingId, "");
                RecordingDatasManager.SetTitleById(newTitle, recordingId);
            }
        }
    }
}
