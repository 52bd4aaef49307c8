/*
 * Builds request URLs for the drive server by appending fixed WebDAV and OCS paths to a host
 * prefix read from application settings. Arguments are concatenated exactly as given, with no
 * escaping, so user names, file names, paths and e-mail addresses must already be in URL-safe
 * form. GetLoginTokenUrl is the one member built on CloudServerPrefix instead of HostServer. Paths
 * are appended without a separating slash, so both prefixes need a trailing slash.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Launcher.Properties;
using System.Web;
using Launcher.Studio.Views;

namespace Launcher.Studio.Common.WebDAVClient
{
    public class DriveURLHelper
    {
        /// <summary>
        /// Read from settings on each access, so a changed setting takes effect on the next URL
        /// built.
        /// </summary>
        public static string HostServer { get { return Launcher.Properties.Settings.Default.DriveHostServer; } }
        public static string GetLoginTokenUrl
        {
            get { return Launcher.Properties.Settings.Default.CloudServerPrefix + "api/getToken"; }
        }

        public static string LoginWithTokenUrl
        {
            get { return HostServer + "ocs/v2.php/core/login/token"; }
        }
        public static string CreateOrRefreshAppPasswordUrl
        {
            get { return HostServer + "ocs/v2.php/core/getapppassword"; }
        }
        public static string UpdateFileInfo(string userName, string fileName)
        {
            // With HostServer H, user ann and file docs/a.txt this yields H +
            // remote.php/dav/files/ann/docs/a.txt; slashes inside fileName are kept as path
            // separators.
            return HostServer + "remote.php/dav/files/" + userName + "/" + fileName;
        }

        public static string GetPresignedURL(string userName, string fileName)
        {
            return HostServer + "remote.php/dav/getPresignedUrl/files/" + userName + "/" + fileName;
        }
        public static string GetTrashbinUrl(string userName)
        {
            return HostServer + "remote.php/dav/trashbin/" + userName + "/trash";
        }

        public static string GetRestoreBaseUrl(string userName, string fileName)
        {
            return HostServer + "remote.php/dav/trashbin/" + userName + "/restore/" + fileName;
        }

        /// <summary>
        /// Absolute form of GetTrashbinFolderHref; the two differ only by the HostServer prefix.
        /// </summary>
        public static string GetTrashbinHref(string userName)
        {
            return HostServer + GetTrashbinFolderHref(userName);
        }

        public static string GetTrashbinFolderHref(string userName)
        {
            return "remote.php/dav/trashbin/" + userName + "/trash";
        }

        public static string GetAvailableMetaDataUrl(string userName)
        {
            return HostServer + "ocs/v1.php/cloud/users/" + userName;
        }

        /// <summary>
        /// Every enum value other than ShareWithYou gets the plain shares list without the
        /// shared_with_me filter.
        /// </summary>
        public static string GetDriveShareItemsUrl(EnumDriveShareType shareViewType)
        {
            if (shareViewType == EnumDriveShareType.ShareWithYou)
                return HostServer + "ocs/v2.php/apps/files_sharing/api/v1/shares?shared_with_me=true";
            else return HostServer + "ocs/v2.php/apps/files_sharing/api/v1/shares";
        }

        public static string GetDriveRecentItemsUrl()
        {
            return HostServer + "ocs/v2.php/apps/files/api/v1/recent";
        }

        public static string GetPublicShareUrl(string path)
        {
            return HostServer + "ocs/v2.php/apps/files_sharing/api/v1/shares?path=" + path + "&shareType=3";
        }

        public static string GetDeleteDriveShareUrl(string shareId)
        {
            return HostServer + "ocs/v2.php/apps/files_sharing/api/v1/shares/" + shareId;
        }

        /// <summary>
        /// Differs from GetDriveShareToEmailUrl only in shareType and publicUpload, which is false
        /// here and true there; both send permissions=1.
        /// </summary>
        public static string GetDriveShareToUserUrl(string path, string userEmail)
        {
            return HostServer + "ocs/v2.php/apps/files_sharing/api/v1/shares?path=" + path + "&shareType=0&shareWith=" + userEmail + "&publicUpload=false&permissions=1";
        }

        public static string GetDriveShareToEmailUrl(string path, string email)
        {
            return HostServer + "ocs/v2.php/apps/files_sharing/api/v1/shares?path=" + path + "&shareType=4&shareWith=" + email + "&publicUpload=true&permissions=1";
        }
    }

}
