using Launcher.Studio.Models.Drive;
using System.Collections.Generic;

namespace Launcher.Studio.ViewModels.Drive
{
    /// <summary>
    /// Sync result of drive files
    /// </summary>
    public class DriveSyncItemsResult<T>
    {
        /// <summary>
        /// Items waiting to download
        /// </summary>
        public List<T> WaitingDownloadItems { get; private set; } = new List<T>();

        /// <summary>
        /// Items that need to be removed
        /// </summary>
        public List<string> NeedRemovedItems { get; private set; } = new List<string>();

        /// <summary>
        /// The items that need to be deleted to the recycle bin, that is, the files on the cloud drive and the files in the project
        /// </summary>
        public List<string> NeedTrashItems { get; private set; } = new List<string>();

        /// <summary>
        /// Sync status of the items
        /// </summary>
        public Dictionary<string, EnumSyncItemStatus> DicSyncItemsStatus { get; private set; } = new Dictionary<string, EnumSyncItemStatus>();

        /// <summary>
        /// Stores the given collections as references, not copies; a null argument leaves that
        /// property null in place of the empty default.
        /// </summary>
        public DriveSyncItemsResult(List<T> waitingDownloadItems, List<string> needRemovedItems, List<string> needTrashItems, Dictionary<string, EnumSyncItemStatus> dicSyncItemsStatus)
        {
            this.WaitingDownloadItems = waitingDownloadItems;
            this.NeedRemovedItems = needRemovedItems;
            this.DicSyncItemsStatus = dicSyncItemsStatus;
            this.NeedTrashItems = needTrashItems;
        }
    }
}
