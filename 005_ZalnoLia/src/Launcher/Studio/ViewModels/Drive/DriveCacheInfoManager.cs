/*
 * Keeps a per-user JSON record of which local projects and recordings are linked to drive items,
 * plus a map of local item ids queued for upload with the time they were queued. A single instance
 * is created lazily. Its constructor loads the file from the cache location, drops entries whose
 * local files are gone, and writes the result back. Each mutating method changes the in-memory
 * CacheInfo inside a static lock, then rewrites the whole file through SaveCacheList. Load and
 * save errors are logged rather than thrown, so a failed read or parse leaves the
 * default-constructed DriveItemsCacheInfo in place.
 */
using Launcher.Manager;
using Launcher.Studio.Common;
using Launcher.Studio.Models.Drive;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WebDAVClient.Model;

namespace Launcher.Studio.ViewModels.Drive
{
    public class DriveCacheInfoManager
    {
        #region Public Properties

        /// <summary>
        /// The first read of Instance runs the private constructor, and with it the file load,
        /// through the Lazy wrapper; later reads return that same object.
        /// </summary>
        public static DriveCacheInfoManager Instance => lazy.Value;
        /// <summary>
        /// Only InitCacheList replaces this object. Every other method edits its SyncItemsInfo list
        /// or UploadItemsInfo dictionary in place.
        /// </summary>
        public DriveItemsCacheInfo CacheInfo { get; private set; } = new DriveItemsCacheInfo();

        #endregion Public Properties

        #region Private Fields

        /// <summary>
        /// Static lock held around every edit to the two collections; the read-only lookups do not
        /// take it.
        /// </summary>
        static object locker = new object();

        #endregion Private Fields

        #region Constructors

        private DriveCacheInfoManager()
        {
            InitCacheList();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The name depends on the current user folder, so each user gets a separate file; a
        /// UserFolderName of "abc" gives "DriveCacheInfo_abc.json".
        /// </summary>
        public string DriveCacheInfoFileName
        {
            get
            {
                return "DriveCacheInfo_" + Global.UserFolderName + ".json";
            }
        }

        private void InitCacheList()
        {
            try
            {
                string cacheInfoFile = Path.Combine(Global.MilerelPresenterCacheLocation, DriveCacheInfoFileName);
                // With no file present, nothing is parsed, nothing is pruned and nothing is
                // written.
                if (File.Exists(cacheInfoFile))
                {
                    string jsonStr = JsonManager.GetJsonFile(cacheInfoFile);
                    this.CacheInfo = JsonManager.ParseFromJson<DriveItemsCacheInfo>(jsonStr);
                    // Pruning runs only after a successful parse, and it saves the file once it
                    // finishes.
                    RemoveCacheInfoIfNotExist();
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"InitCacheList error: {ex}");
            }
        }

        private void RemoveCacheInfoIfNotExist()
        {
            var projectLocation = Global.ProjectLocationForCurrentUser;
            List<RecordingData> recordingDatas = RecordingDatasManager.GetRecordingDatas();
            List<long> removeIds = new List<long>();
            var len = this.CacheInfo.SyncItemsInfo.Count;
            // The loop walks backwards, so removing the current entry never shifts an entry that
            // is still waiting to be checked.
            for (var i = len - 1; i >= 0; i--)
            {
                DriveItemSyncInfo syncItem = this.CacheInfo.SyncItemsInfo[i];
                if (syncItem.SyncItemType == EnumSyncItemType.Project)
                {
                    // A project entry stays only while a folder named by its LocalItemID exists
                    // under the current user's project location.
                    var projectFolder = Path.Combine(projectLocation, syncItem.LocalItemID);
                    if (!Directory.Exists(projectFolder))
                    {
                        CacheInfo.SyncItemsInfo.Remove(syncItem);
                    }
                }
                else if (syncItem.SyncItemType == EnumSyncItemType.Recording)
                {
                    // Recordings are matched by the string form of their numeric Id, so Id 42
                    // matches a LocalItemID of "42".
                    RecordingData recordingData = recordingDatas.FirstOrDefault(p => p.Id.ToString() == syncItem.LocalItemID);
                    if (recordingData != null)
                    {
                        // The entry is dropped when either the thumbnail or the media file is
                        // missing, and the recording's Id is collected for RemoveFromTrashId.
                        if (!File.Exists(recordingData.ThumbnailFile) || !File.Exists(recordingData.FilePath))
                        {
                            CacheInfo.SyncItemsInfo.Remove(syncItem);
                            removeIds.Add(recordingData.Id);
                        }
                    }
                    else
                    {
                        // An entry with no matching recording record is dropped, but no id is
                        // collected for it.
                        CacheInfo.SyncItemsInfo.Remove(syncItem);
                    }
                }
            }
            //从系统的回收站移除
            RecordingDatasManager.RemoveFromTrashId(removeIds);
            // The file is rewritten even when nothing was removed.
            SaveCacheList();
        }

        public void AddToSyncList(DriveItemSyncInfo item)
        {
            // This keeps at most one entry per LocalItemID: any existing match is removed and the
            // new item is appended at the end.
            DriveItemSyncInfo oldItemInfo = CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.LocalItemID == item.LocalItemID);
            lock (locker)
            {
                if (oldItemInfo != null)
                {
                    CacheInfo.SyncItemsInfo.Remove(oldItemInfo);
                }
                CacheInfo.SyncItemsInfo.Add(item);
            }
            SaveCacheList();
        }

        public bool DriveItemInCacheInfo(Item driveItem)
        {
            // An entry matches on either FileId or DisplayName. A different file with the same
            // display name therefore counts as cached, and the first match in list order wins.
            DriveItemSyncInfo driveSyncItemInfo = CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.FileId == driveItem.FileId || p.DisplayName == driveItem.DisplayName);
            return driveSyncItemInfo != null;
        }

        /// <summary>
        /// 同步的本地对象是否存在id
        /// </summary>
        /// <param name="localItemID"></param>
        /// <returns></returns>
        public bool HasSyncItemInfo(string localItemID)
        {
            DriveItemSyncInfo driveSyncItemInfo = CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.LocalItemID == localItemID);
            return driveSyncItemInfo != null;
        }

        public DriveItemSyncInfo GetDriveItemSyncInfo(Item driveItem)
        {
            DriveItemSyncInfo driveSyncItemInfo = CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.FileId == driveItem.FileId || p.DisplayName == driveItem.DisplayName);
            return driveSyncItemInfo;
        }

        public DriveItemSyncInfo GetDriveItemSyncInfo(string displayName)
        {
            DriveItemSyncInfo driveSyncItemInfo = CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.DisplayName == displayName);
            return driveSyncItemInfo;
        }

        /// <summary>
        /// Looks for an entry bound to the same remote FileId but to a different local item, which
        /// shows the remote file is also linked elsewhere.
        /// </summary>
        public DriveItemSyncInfo GetDriveItemOtherSyncInfo(long fileId, string localItemID)
        {
            DriveItemSyncInfo driveSyncItemInfo = CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.FileId == fileId && p.LocalItemID != localItemID);
            return driveSyncItemInfo;
        }

        public void RemoveFromSyncList(string localItemID)
        {
            lock (locker)
            {
                // Removes every entry with this id; the file is saved even when none matched.
                CacheInfo.SyncItemsInfo.RemoveAll(p => p.LocalItemID == localItemID);
            }
            SaveCacheList();
        }

        public DateTime? GetSyncTime(string localItemID)
        {
            DriveItemSyncInfo driveItemSyncInfo = CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.LocalItemID == localItemID);
            // Returns null when the local item has no sync entry.
            return driveItemSyncInfo?.LastModified;
        }

        /// <summary>
        /// Serializes the whole CacheInfo and overwrites the per-user file on every call.
        /// </summary>
        public void SaveCacheList()
        {
            try
            {
                string cacheInfoFile = Path.Combine(Global.MilerelPresenterCacheLocation, DriveCacheInfoFileName);
                string jsonStr = JsonManager.GetJson(CacheInfo);
                JsonManager.WriteJsonFile(cacheInfoFile, jsonStr);
            }
            catch (Exception ex)
            {
                Global.LogError($"SaveCacheList error: {ex}");
            }
        }

        public void AddToUploadList(string localItemID)
        {
            lock (locker)
            {
                // Adds a new key or refreshes an existing one, so the stored value is always the
                // time of the latest call.
                if (!CacheInfo.UploadItemsInfo.ContainsKey(localItemID))
                {
                    CacheInfo.UploadItemsInfo.Add(localItemID, DateTime.Now);
                }
                else
                {
                    CacheInfo.UploadItemsInfo[localItemID] = DateTime.Now;
                }
            }
            SaveCacheList();
        }

        public void RemoveFromUploadList(string localItemID)
        {
            lock (locker)
            {
                // An id that is not in the dictionary is a no-op, but the file is still rewritten
                // below.
                if (CacheInfo.UploadItemsInfo.ContainsKey(localItemID))
                {
                    CacheInfo.UploadItemsInfo.Remove(localItemID);
                }
            }
            SaveCacheList();
        }

        public bool ItemInUploadList(string localItemID)
        {
            return CacheInfo.UploadItemsInfo.ContainsKey(localItemID);
        }

        #endregion Methods
        /// <summary>
        /// Static field holding the lazily created instance that Instance reads.
        /// </summary>
        private static readonly Lazy<DriveCacheInfoManager> lazy =
            new Lazy<DriveCacheInfoManager>(() => new DriveCacheInfoManager());
    }
}
