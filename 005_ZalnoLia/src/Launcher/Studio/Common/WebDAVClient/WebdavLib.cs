/*
 * Wraps one process-wide WebDAV client for a drive service, plus the OCS HTTP calls used for
 * login, app passwords, user quota and sharing. InitClient must run before any file method, since
 * those dereference the client field and throw NullReferenceException while it is null;
 * DisposeResources returns to that state. OCS calls go through OCSHttpClient and pick their
 * authentication with the useUnlimited, useEmailToken and useAppToken flags. Login runs
 * GetLoginToken with credentials, then LoginWithToken with the returned token, and reports failure
 * by publishing LoginToDriveFailed rather than by throwing.
 */
using Launcher.Studio.Common.WebDavClient;
using MilerelDriveCore.WebDavClient.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using WebDAVClient;
using WebDAVClient.Model;

namespace Launcher.Studio.Common.WebDAVClient
{
    public class WebdavLib
    {
        /// <summary>
        /// Stays null until InitClient and again after DisposeResources.
        /// </summary>
        private IClient client = null;
        //Drive 2.0 : ocs share http client
        private IClient ocsHttpClient = null;

        /// <summary>
        /// Lazy&lt;T&gt; with default settings creates the single instance thread-safely on first
        /// access to Instance; the private constructor blocks any other instance.
        /// </summary>
        private static readonly Lazy<WebdavLib> lazy = new Lazy<WebdavLib>(() => new WebdavLib());
        public static WebdavLib Instance => lazy.Value;
        private WebdavLib() { }

        /// <summary>
        /// Reads through to the client, so it throws before InitClient has run.
        /// </summary>
        public string BasePath => client.BasePath;

        public string AppPassword { get; private set; }
        public string UserName { get; private set; }
        public string CookieString { get; private set; }
        public bool HasInitClient { get; private set; }

        /// <summary>
        /// Every call replaces the client, so a second call switches the base path to the new user,
        /// e.g. "user1" gives "/remote.php/dav/files/user1" on DriveURLHelper.HostServer.
        /// </summary>
        public void InitClient(string userName)
        {
            this.UserName = userName;
            client = new Client()
            {
                Server = DriveURLHelper.HostServer,
                BasePath = "/remote.php/dav/files/" + userName,
            };
            HasInitClient = true;
        }

        /// <summary>
        /// Prefers the user's client so OCS requests share its server and settings; only while no
        /// user client exists does it create, and then keep reusing, a Client built with the
        /// parameterless constructor.
        /// </summary>
        public IClient OCSHttpClient
        {
            get
            {
                if (client == null)
                {
                    if (ocsHttpClient == null)
                    {
                        ocsHttpClient = new Client();
                    }
                    return ocsHttpClient;
                }
                else
                {
                    return client;
                }
            }
        }

        /// <summary>
        /// Clears the user client and the init flag but leaves the fallback OCS client in place,
        /// and makes AppPasswordManager require a fresh login; the app password held there is kept.
        /// </summary>
        public void DisposeResources()
        {
            UserName = null;
            client = null;
            HasInitClient = false;
            AppPasswordManager.Instance.ReleaseResources();
        }

        public async Task<IEnumerable<Item>> GetDriveItemList(string path = "/", int depth = 1)
        {
            return await client.List(path, depth);
        }

        public async Task<IEnumerable<Item>> GetFavorites(string path="/")
        {
            return await client.GetFavorites(path);
        }

        /// <summary>
        /// The trash bin lives under a user-specific URL, so it is built from UserName rather than
        /// from the client's base path.
        /// </summary>
        public async Task<IEnumerable<Item>> GetTrashItemList()
        {
            var trashbinUrl = DriveURLHelper.GetTrashbinUrl(UserName);
            return await client.TrashbinList(new Uri(trashbinUrl));
        }

        public async Task<bool> CopyTo(string fromFile, string toFile)
        {
            return await client.CopyFile(fromFile, toFile);
        }

        public async Task Delete(string path)
        {
            await client.DeleteFile(path);
        }

        /// <summary>
        /// Empties the trash by deleting the trash bin folder resource itself, addressed from
        /// UserName.
        /// </summary>
        public async Task EmptryTrashBin()
        {
            await client.DeleteFolder(DriveURLHelper.GetTrashbinHref(UserName));
        }

        public async Task MarkFavorite(string path, bool favorite)
        {
            await client.MarkFavorite(path, favorite);
        }

        public async Task<bool> Upload(string remoteFilePath, string filePath, string name)
        {
            return await client.Upload(remoteFilePath, filePath, name);
        }
        
        /// <summary>
        /// Sends the file to a presigned storage URL; the string overload further down obtains that
        /// URL first.
        /// </summary>
        public async Task<bool> UploadToS3(Uri uploadUri, string file)
        {
            return await client.UploadToS3(uploadUri, file);
        }

        /// <summary>
        /// Tells the drive server about a file already uploaded to storage, addressed by user and
        /// file name.
        /// </summary>
        public async Task<bool> UpdateFileInfo(string fileName)
        {
            var updateInfoUrl = DriveURLHelper.UpdateFileInfo(UserName, fileName);
            return await client.UpdateFileInfo(new Uri(updateInfoUrl));
        }

        public async Task<Item> GetFolder(string path="/")
        {
            return await client.GetFolder(path);
        }

        public async Task<bool> CreateFolder(string remotePath, string folderName)
        {
            return await client.CreateDir(remotePath, folderName);
        }

        public async Task<bool> MovePath(string srcPath, string dstPath)
        {
            return await client.MoveFile(srcPath, dstPath);
        }

        /// <summary>
        /// Returns an open stream that the caller must dispose; the overload below does so with
        /// using blocks.
        /// </summary>
        public async Task<Stream> Download(string remoteFilePath)
        {
            return await client.Download(remoteFilePath);
        }

        /// <summary>
        /// Saves a remote file to a local path. Errors are logged and swallowed, so callers learn
        /// of failure only by the file being absent; callBack runs in every case, including the
        /// early return when the file exists and ignoreWhenExist is true.
        /// </summary>
        public async Task Download(string remoteFilePath, string toPath, bool ignoreWhenExist=false, Action callBack=null)
        {
            try
            {
                if(File.Exists(toPath))
                {
                    if(!ignoreWhenExist)
                    {
                        // File.OpenWrite does not truncate an existing file, so deleting first
                        // keeps stale bytes from trailing a shorter download.
                        File.Delete(toPath);
                    }
                    else
                    {
                        return;
                    }
                }
                using (FileStream zipFile = File.OpenWrite(toPath))
                {
                    using (Stream stream = await Download(remoteFilePath))
                    {
                        Global.LogInfo($"Start stream.CopyToAsync...");
                        await stream.CopyToAsync(zipFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"Download error: {ex}");
                // Removes a partial file so a later call with ignoreWhenExist true does not
                // mistake it for a finished download; a failure here is only logged.
                try
                {
                    if (File.Exists(toPath))
                    {
                        File.Delete(toPath);
                    }
                }
                catch (Exception deleteEx)
                {
                    Global.LogError($"Delete incomplete download error: {deleteEx}");
                }
            }
            finally
            {
                callBack?.Invoke();
            }
        }

        /// <summary>
        /// The presigned URL request goes to a user-and-file specific address built by
        /// DriveURLHelper.
        /// </summary>
        public async Task<string> GetPresignedURL(string fileName)
        {
            var presignedURL = DriveURLHelper.GetPresignedURL(UserName, fileName);
            return  await this.client.GetPresignedURL(new Uri(presignedURL));
        }

        /// <summary>
        /// Uses a new client carrying the given credentials, not the shared one, so it works before
        /// InitClient.
        /// </summary>
        public async Task<MilerelDriveCore.WebDavClient.Model.GetLoginTokenData> GetLoginToken(Uri uri, string userName, string password, string authType=null)
        {
            var clientWithCredentials = new Client(new NetworkCredential(userName, password));
            if(authType != null)
            {
                // Encodes the UTF-8 bytes of "user:password" as Base64, e.g. "a:b" becomes "YTpi",
                // and passes that along with authType.
                string auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName + ":" + password));
                return await clientWithCredentials.GetLoginTokenByAccessToken(uri, authType, auth);
            }
            else
            {
                return await clientWithCredentials.GetLoginToken(uri);
            }
        }

        /// <summary>
        /// Posts uuid and token as payload with useUnlimited true and both token flags false, in
        /// the parameter order the named calls below spell out.
        /// </summary>
        public async Task<OCSEntity<LoginWithTokenData>> LoginWithToken(string uuid, string token)
        {
            string ocsURL = DriveURLHelper.LoginWithTokenUrl;
            Dictionary<string, string> payloadContent = new Dictionary<string, string>();
            payloadContent.Add("uuid", uuid);
            payloadContent.Add("token", token);
            return await OCSHttpClient.OCSHttpRequestCore<LoginWithTokenData>(
                ocsURL,
                HttpMethod.Post.Method,
                true,
                false,
                false,
                payloadContent);
        }

        /// <summary>
        /// An empty or null refresh token switches the request to the email token, any other value
        /// to the app token; e.g. "" gives useEmailToken true and useAppToken false. The
        /// refreshtoken field is sent either way.
        /// </summary>
        public async Task<OCSEntity<AppPasswordData>> CreateOrRefreshAppPassword(string refreshToken)
        {
            string ocsURL = DriveURLHelper.CreateOrRefreshAppPasswordUrl;
            Dictionary<string, string> payloadContent = new Dictionary<string, string>();
            payloadContent.Add("refreshtoken", refreshToken);
            bool useUnlimited = string.IsNullOrEmpty(refreshToken);
            return await OCSHttpClient.OCSHttpRequestCore<AppPasswordData>(
                ocsURL,
                HttpMethod.Post.Method,
                useUnlimited: false,
                useEmailToken: useUnlimited,
                useAppToken: !useUnlimited,
                payloadContent
                );
        }

        /// <summary>
        /// Does nothing when userName or password is null: no request, no callback and no failure
        /// event. On success the callback runs once; each failure path publishes
        /// LoginToDriveFailed.
        /// </summary>
        public async Task LoginToDrive(string userName, string password, string authType, Action callBackAction)
        {
            try
            {
                Global.LogInfo("LoginToDrive Start... ");
                // A. Drive login
                if (userName != null && password != null)
                {
                    this.UserName = userName;
                    // UserName is assigned before the request, so it keeps the new value even if
                    // login fails.
                    var getLoginTokenData = await GetLoginToken(new Uri(DriveURLHelper.GetLoginTokenUrl), UserName, password, authType);
                    // Only the exact status "SUCCESS" counts; any other value, including different
                    // casing, disables the drive feature.
                    if (getLoginTokenData.Status != "SUCCESS")
                    {
                        Global.LogError("GetLoginToken failed.");
                        Global.EnableDriveFeature = false;
                        Global.Publish(new GlobalEventArgs(EnumCommandType.LoginToDriveFailed, null));
                        return;
                    }
                    // The uuid is the fixed text "Presenter"; the token comes from the step above.
                    var LoginWithTokenData = await LoginWithToken("Presenter", getLoginTokenData.Token);
                    if (LoginWithTokenData != null && LoginWithTokenData.Meta != null && LoginWithTokenData.Meta.StatusCode == 200)
                    {
                        Global.LogInfo("LoginWithToken Success... ");
                        // A null callBackAction throws here, and the catch below reports it as a
                        // login failure.
                        callBackAction.Invoke();
                    }
                    else
                    {
                        Global.EnableDriveFeature = false;
                        Global.LogError("LoginWithToken error, so ignore drive feature.");
                        Global.Publish(new GlobalEventArgs(EnumCommandType.LoginToDriveFailed, null));
                    }
                    Global.LogInfo("LoginToDrive End... ");
                }
            }
            catch (Exception ex)
            {
                // Unlike the status checks above, an exception leaves Global.EnableDriveFeature
                // unchanged.
                Global.LogError($"LoginToDrive error: {ex}");
                Global.Publish(new GlobalEventArgs(EnumCommandType.LoginToDriveFailed, null));
            }
        }

        //bool result: need sync drive data list
        public async Task<bool> UploadToS3(string filePath, string driveFolder)
        {
            // Example: "C:\clips\a.mp4" with driveFolder "Shows" gives "Shows/a.mp4"; with an
            // empty or null folder the bare file name is used.
            var fileName = System.IO.Path.GetFileName(filePath);
            if(!string.IsNullOrEmpty(driveFolder))
            {
                fileName = driveFolder + "/" + fileName;
            }
            var presignedURL = await GetPresignedURL(fileName);
            // The Uri argument selects the storage overload above, not this method.
            var uploadResult = await UploadToS3(new Uri(presignedURL), filePath);
            if (uploadResult)
            {
                // After a successful upload the result is whatever UpdateFileInfo reports; a
                // failed upload returns false without notifying the server.
                return await UpdateFileInfo(fileName);
            }
            return false;
        }

        //For check user's available quota
        public async Task<OCSEntity<UserMetaData>> GetUserMetaData(string email=null)
        {
            // A null or empty email falls back to the logged-in UserName, so the current user's
            // data is read.
            string ocsURL = DriveURLHelper.GetAvailableMetaDataUrl(string.IsNullOrEmpty(email) ? UserName : email);
            return await OCSHttpClient.OCSHttpRequestCore<UserMetaData>(
                ocsURL,
                HttpMethod.Get.Method,
                useUnlimited: false,
                useEmailToken: false,
                useAppToken: true,
                payloadContent: null);
        }

        public async Task<bool> IsOtherDriveUser(string email)
        {
            // The URL falls back to UserName for an empty email, but the email argument itself is
            // passed on unchanged.
            string ocsURL = DriveURLHelper.GetAvailableMetaDataUrl(string.IsNullOrEmpty(email) ? UserName : email);
            return await OCSHttpClient.IsOtherDriveUser(ocsURL, email);
        }

        /// <summary>
        /// This and the share methods below send no payload; all parameters go into the URL built
        /// by DriveURLHelper, and each request authenticates with the app token only.
        /// </summary>
        public async Task<OCSEntity<DriveShareElementList>> GetDriveShareItems(Views.EnumDriveShareType shareViewType)
        {
            string ocsURL = DriveURLHelper.GetDriveShareItemsUrl(shareViewType);
            return await OCSHttpClient.OCSHttpRequestCore<DriveShareElementList>(
                ocsURL,
                HttpMethod.Get.Method,
                useUnlimited: false,
                useEmailToken: false,
                useAppToken: true,
                payloadContent: null); ;
        }

        public async Task<OCSEntity<DriveRecentFiles>> GetDriveRecentItems()
        {
            string ocsURL = DriveURLHelper.GetDriveRecentItemsUrl();
            return await OCSHttpClient.OCSHttpRequestCore<DriveRecentFiles>(
                ocsURL,
                HttpMethod.Get.Method,
                useUnlimited: false,
                useEmailToken: false,
                useAppToken: true,
                payloadContent: null); ;
        }

        //Drive2.0: to share to anyone 
        public async Task<OCSEntity<DriveShareElement>> DrivePublicShare(string path)
        {
            string ocsURL = DriveURLHelper.GetPublicShareUrl(path);
            return await OCSHttpClient.OCSHttpRequestCore<DriveShareElement>(
                ocsURL,
                HttpMethod.Post.Method,
                useUnlimited: false,
                useEmailToken: false,
                useAppToken: true,
                payloadContent: null); ;
        }

        /// <summary>
        /// Removes a share by id with an HTTP DELETE; the response data is untyped.
        /// </summary>
        public async Task<OCSEntity<object>> DeleteDriveShare(string shareId)
        {
            string ocsURL = DriveURLHelper.GetDeleteDriveShareUrl(shareId);
            return await OCSHttpClient.OCSHttpRequestCore<object>(
                ocsURL,
                HttpMethod.Delete.Method,
                useUnlimited: false,
                useEmailToken: false,
                useAppToken: true,
                payloadContent: null); ;
        }

        //Drive2.0: to share to one email
        public async Task<OCSEntity<DriveShareElement>> DriveShareToEmail(string path, string email)
        {
            string ocsURL = DriveURLHelper.GetDriveShareToEmailUrl(path, email);
            return await OCSHttpClient.OCSHttpRequestCore<DriveShareElement>(
                ocsURL,
                HttpMethod.Post.Method,
                useUnlimited: false,
                useEmailToken: false,
                useAppToken: true,
                payloadContent: null); ;
        }

        //Drive2.0: to share to one user from front(username) 
        public async Task<OCSEntity<DriveShareElement>> DriveShareToUser(string path, string email)
        {
            // The parameter named email is passed to the user-share URL builder unchanged.
            string ocsURL = DriveURLHelper.GetDriveShareToUserUrl(path, email);
            return await OCSHttpClient.OCSHttpRequestCore<DriveShareElement>(
                ocsURL,
                HttpMethod.Post.Method,
                useUnlimited: false,
                useEmailToken: false,
                useAppToken: true,
                payloadContent: null); ;
        }
    }
}
