// Stand-in for WebDAVClient.Client's OCS and login calls (the drive's fork): the login token comes from the cloud (GET with Basic auth, answer <resp><token>), the OCS endpoints are answered from the local drive folder for the user signed in with that token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using MilerelDriveCore.WebDavClient.Model;

namespace WebDAVClient
{
    public partial class Client
    {
        public Task<GetLoginTokenData> GetLoginToken(Uri uri)
        {
            return RequestLoginToken(uri, Convert.ToBase64String(Encoding.UTF8.GetBytes(m_credential.UserName + ":" + m_credential.Password)));
        }

        public Task<GetLoginTokenData> GetLoginTokenByAccessToken(Uri uri, string authType, string auth)
        {
            return RequestLoginToken(new Uri(uri.OriginalString + (uri.Query.Length == 0 ? "?" : "&") + "oauth_type=" + Uri.EscapeDataString(authType)), auth);
        }

        private Task<GetLoginTokenData> RequestLoginToken(Uri uri, string basicAuth)
        {
            return Task.Run(() =>
            {
                GetLoginTokenData result = new GetLoginTokenData { Status = "FAILED" };
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + basicAuth;
                try
                {
                    using (WebResponse response = request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(reader.ReadToEnd());
                        XmlNode token = doc.SelectSingleNode("/resp/token");
                        if (token != null && token.InnerText.Length > 0)
                        {
                            result.Status = "SUCCESS";
                            result.Token = token.InnerText;
                            DriveState.AddLoginToken(result.Token, m_credential.UserName);
                        }
                    }
                }
                catch (WebException)
                {
                }
                catch (XmlException)
                {
                }
                return result;
            });
        }

        public Task<bool> IsOtherDriveUser(string url, string email)
        {
            return Run(url, (root, state) => Directory.Exists(Local(root, "remote.php/dav/files/" + email)));
        }

        public Task<OCSEntity<T>> OCSHttpRequestCore<T>(string url, string method, bool useUnlimited, bool useEmailToken, bool useAppToken, Dictionary<string, string> payloadContent)
        {
            return Run(url, (root, state) =>
            {
                int status = 200;
                object data = Ocs(root, state, url, method, payloadContent ?? new Dictionary<string, string>(), ref status);
                return new OCSEntity<T>
                {
                    Meta = new OCSMeta { StatusCode = status },
                    Data = status == 200 ? (T)data : default(T),
                };
            });
        }

        private object Ocs(string root, DriveState state, string url, string method, Dictionary<string, string> payload, ref int status)
        {
            string serverPath = ServerPath(url);
            string endpoint = serverPath.Substring(serverPath.IndexOf(".php/", StringComparison.Ordinal) + 5);
            Dictionary<string, string> query = Query(url);
            if (endpoint == "core/login/token" && method == "POST")
            {
                string tokenUser = DriveState.TakeLoginToken(payload.ContainsKey("token") ? payload["token"] : null);
                if (tokenUser == null)
                {
                    status = 401;
                    return null;
                }
                state.Session = tokenUser;
                Directory.CreateDirectory(Local(root, "remote.php/dav/files/" + tokenUser));
                return new LoginWithTokenData();
            }
            string user = state.Session;
            if (user == null)
            {
                status = 401;
                return null;
            }
            string home = "remote.php/dav/files/" + user;
            if (endpoint == "core/getapppassword" && method == "POST")
            {
                return new AppPasswordData { AppPassword = Guid.NewGuid().ToString("N"), RefreshToken = Guid.NewGuid().ToString("N") };
            }
            if (endpoint.StartsWith("cloud/users/", StringComparison.Ordinal) && method == "GET")
            {
                string local = Local(root, "remote.php/dav/files/" + endpoint.Substring("cloud/users/".Length));
                if (!Directory.Exists(local))
                {
                    status = 404;
                    return null;
                }
                long used = new DirectoryInfo(local).GetFiles("*", SearchOption.AllDirectories).Sum(p => p.Length);
                return new UserMetaData { Quota = new DriveQuota { Used = used, Total = used + new DriveInfo(Path.GetPathRoot(local)).AvailableFreeSpace } };
            }
            if (endpoint == "apps/files/api/v1/recent" && method == "GET")
            {
                string local = Local(root, home);
                List<DriveRecentItem> recent = new List<DriveRecentItem>();
                foreach (FileInfo file in new DirectoryInfo(local).GetFiles("*", SearchOption.AllDirectories).OrderByDescending(p => p.LastWriteTimeUtc).Take(100))
                {
                    string relative = file.FullName.Substring(local.Length).Replace(Path.DirectorySeparatorChar, '/');
                    recent.Add(new DriveRecentItem
                    {
                        RelativePath = relative.Substring(0, relative.LastIndexOf('/')),
                        Name = file.Name,
                        FileSize = file.Length,
                        MTime = UnixTime(file.LastWriteTimeUtc).ToString(),
                        MountType = "",
                        ShareTypes = new DriveShareTypes { ShareTypeElements = state.ShareTypesOf(state.Entry(home + relative).Id) },
                        Type = "file",
                    });
                }
                return new DriveRecentFiles { RecentFiles = new DriveRecentFileList { DriveRecentItems = recent } };
            }
            const string shares = "apps/files_sharing/api/v1/shares";
            if (endpoint == shares && method == "GET")
            {
                bool withMe = query.ContainsKey("shared_with_me") && query["shared_with_me"] == "true";
                List<DriveShareElement> elements = new List<DriveShareElement>();
                foreach (DriveState.ShareEntry share in state.Shares.Where(p => withMe ? p.ShareWith == user : p.Owner == user))
                {
                    string path = state.PathOf(share.FileId);
                    string ownerHome = "remote.php/dav/files/" + share.Owner + "/";
                    FileSystemInfo info = path != null && path.StartsWith(ownerHome, StringComparison.Ordinal) ? Info(Local(root, path)) : null;
                    if (info != null)
                    {
                        elements.Add(Element(share, withMe ? "/" + info.Name : "/" + path.Substring(ownerHome.Length), info));
                    }
                }
                return new DriveShareElementList { DriveShareItems = elements };
            }
            if (endpoint == shares && method == "POST")
            {
                string path = home + "/" + (query.ContainsKey("path") ? query["path"] : "").Trim('/');
                string shareWith = query.ContainsKey("shareWith") ? query["shareWith"] : null;
                int type;
                FileSystemInfo info = Info(Local(root, path));
                if (info == null || !query.ContainsKey("shareType") || !int.TryParse(query["shareType"], out type))
                {
                    status = 404;
                    return null;
                }
                long fileId = state.Entry(path).Id;
                if (type == 0 && (shareWith == user || !Directory.Exists(Local(root, "remote.php/dav/files/" + shareWith))))
                {
                    status = 404;
                    return null;
                }
                if ((type == 0 || type == 4) && (string.IsNullOrEmpty(shareWith) || state.Shares.Any(p => p.FileId == fileId && p.Type == type && p.ShareWith == shareWith)))
                {
                    status = 403;
                    return null;
                }
                if (type != 0 && type != 3 && type != 4)
                {
                    status = 400;
                    return null;
                }
                DriveState.ShareEntry entry = new DriveState.ShareEntry
                {
                    Id = state.NextId++,
                    FileId = fileId,
                    Type = type,
                    Owner = user,
                    ShareWith = type == 3 ? null : shareWith,
                    Time = UnixTime(DateTime.UtcNow),
                };
                state.Shares.Add(entry);
                return Element(entry, "/" + path.Substring(home.Length + 1), info);
            }
            if (endpoint.StartsWith(shares + "/", StringComparison.Ordinal) && method == "DELETE")
            {
                string id = endpoint.Substring(shares.Length + 1);
                if (state.Shares.RemoveAll(p => p.Id.ToString() == id && (p.Owner == user || p.ShareWith == user)) == 0)
                {
                    status = 404;
                }
                return null;
            }
            status = 404;
            return null;
        }

        // a public link is the file: URI of the shared item itself, which opens it
        private static DriveShareElement Element(DriveState.ShareEntry share, string relativePath, FileSystemInfo info)
        {
            return new DriveShareElement
            {
                ShareID = share.Id.ToString(),
                ShareType = share.Type.ToString(),
                ShareTimeStamp = share.Time,
                RelativePath = relativePath,
                ItemType = info is DirectoryInfo ? "folder" : "file",
                ShareUrl = share.Type == 3 ? new Uri(info.FullName).AbsoluteUri : null,
                ShareWith = share.ShareWith,
                ShareWithDisplayName = share.ShareWith,
                OwnerId = share.Owner,
                OwnerDisplayName = share.Owner,
            };
        }

        private static Dictionary<string, string> Query(string url)
        {
            Dictionary<string, string> query = new Dictionary<string, string>();
            int start = url.IndexOf('?');
            if (start >= 0)
            {
                foreach (string pair in url.Substring(start + 1).Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                    {
                        query[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1));
                    }
                }
            }
            return query;
        }
    }
}
