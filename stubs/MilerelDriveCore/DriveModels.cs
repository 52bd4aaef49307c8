// Stand-in for MilerelDriveCore.WebDavClient.Model (the drive's OCS answer models), with the members the Launcher reads.
using System.Collections.Generic;

namespace MilerelDriveCore.WebDavClient.Model
{
    public class OCSEntity<T>
    {
        public OCSMeta Meta { get; set; }
        public T Data { get; set; }
    }

    public class OCSMeta
    {
        public int StatusCode { get; set; }
    }

    public class GetLoginTokenData
    {
        public string Status { get; set; }
        public string Token { get; set; }
    }

    public class LoginWithTokenData
    {
    }

    public class AppPasswordData
    {
        public string AppPassword { get; set; }
        public string RefreshToken { get; set; }
    }

    public class UserMetaData
    {
        public DriveQuota Quota { get; set; }
    }

    public class DriveQuota
    {
        public long Total { get; set; }
        public long Used { get; set; }
    }

    public class DriveShareElementList
    {
        public List<DriveShareElement> DriveShareItems { get; set; }
    }

    public class DriveShareElement
    {
        public string ShareID { get; set; }
        // "0" user, "3" public link, "4" e-mail
        public string ShareType { get; set; }
        public long ShareTimeStamp { get; set; }
        // from the drive root of the one who sees the share, starting with "/"
        public string RelativePath { get; set; }
        // "file" or "folder"
        public string ItemType { get; set; }
        public string ShareUrl { get; set; }
        public string ShareWith { get; set; }
        public string ShareWithDisplayName { get; set; }
        public string OwnerId { get; set; }
        public string OwnerDisplayName { get; set; }
    }

    public class DriveRecentFiles
    {
        public DriveRecentFileList RecentFiles { get; set; }
    }

    public class DriveRecentFileList
    {
        public List<DriveRecentItem> DriveRecentItems { get; set; }
    }

    public class DriveRecentItem
    {
        // the folder holding the file, from the drive root ("" for the root itself)
        public string RelativePath { get; set; }
        public string Name { get; set; }
        public long FileSize { get; set; }
        // seconds since 1970 (UTC)
        public string MTime { get; set; }
        // "shared" for a file reached through a share, else ""
        public string MountType { get; set; }
        public DriveShareTypes ShareTypes { get; set; }
        // "file" or "folder"
        public string Type { get; set; }
    }

    public class DriveShareTypes
    {
        public List<int> ShareTypeElements { get; set; }
    }
}
