// Stand-in for WebDAVClient.Client (the drive's fork of the WebDAVClient library): the "server" is a local folder, the drive root named by Server (a file: URI or a folder path); a server path remote.php/dav/files/<user>/... is the folder <root>/remote.php/dav/files/<user>/...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using MilerelDriveCore.WebDavClient.Model;
using WebDAVClient.Model;

namespace WebDAVClient
{
    public partial class Client : IClient
    {
        private readonly NetworkCredential m_credential;
        private string m_basePath = "/";

        public Client()
        {
        }

        public Client(NetworkCredential credential)
        {
            m_credential = credential;
        }

        public string Server { get; set; }

        public string BasePath
        {
            get { return m_basePath; }
            set
            {
                string path = (value ?? "").Trim('/');
                m_basePath = path.Length == 0 ? "/" : "/" + path + "/";
            }
        }

        public Task<IEnumerable<Item>> List(string path = "/", int? depth = 1)
        {
            return Run(path, (root, state) =>
            {
                string serverPath = ServerPath(path);
                string local = Local(root, serverPath);
                if (!Directory.Exists(local))
                {
                    throw new DirectoryNotFoundException("Not found on the drive: " + serverPath);
                }
                // as a PROPFIND answer: the folder itself first, then what is below it
                List<Item> items = new List<Item> { MakeItem(serverPath, new DirectoryInfo(local), state) };
                AddChildren(root, serverPath, depth ?? 1, state, items);
                return (IEnumerable<Item>)items;
            });
        }

        public async Task<IEnumerable<Item>> GetFavorites(string path = "/")
        {
            return (await List(path, int.MaxValue)).Where(p => p.Favorite).ToList();
        }

        public Task<IEnumerable<Item>> TrashbinList(Uri trashbinUri)
        {
            return Run(trashbinUri.OriginalString, (root, state) =>
            {
                string serverPath = ServerPath(trashbinUri.OriginalString);
                Directory.CreateDirectory(Local(root, serverPath));
                List<Item> items = new List<Item>();
                AddChildren(root, serverPath, 1, state, items);
                return (IEnumerable<Item>)items;
            });
        }

        public Task<Item> GetFolder(string path = "/")
        {
            return Run(path, (root, state) =>
            {
                string serverPath = ServerPath(path);
                FileSystemInfo info = Info(Local(root, serverPath));
                return info == null ? null : MakeItem(serverPath, info, state);
            });
        }

        public Task<Stream> Download(string remoteFilePath)
        {
            return Run(remoteFilePath, (root, state) => (Stream)File.OpenRead(Local(root, ServerPath(remoteFilePath))));
        }

        public Task<bool> Upload(string remoteFilePath, string filePath, string name)
        {
            string target = remoteFilePath.TrimEnd('/') + "/" + name.TrimStart('/');
            return Run(target, (root, state) =>
            {
                string serverPath = ServerPath(target);
                string local = Local(root, serverPath);
                if (!File.Exists(filePath) || !Directory.Exists(Path.GetDirectoryName(local)) || Directory.Exists(local))
                {
                    return false;
                }
                File.Copy(filePath, local, true);
                File.SetLastWriteTime(local, DateTime.Now);
                state.Entry(serverPath);
                return true;
            });
        }

        public Task<bool> CreateDir(string remotePath, string name)
        {
            string target = remotePath.TrimEnd('/') + "/" + name.Trim('/');
            return Run(target, (root, state) =>
            {
                string local = Local(root, ServerPath(target));
                if (Info(local) != null || !Directory.Exists(Path.GetDirectoryName(local)))
                {
                    return false;
                }
                Directory.CreateDirectory(local);
                return true;
            });
        }

        public Task DeleteFolder(string href)
        {
            return DeleteFile(href);
        }

        // in the files: moves the item to its owner's trash as <name>.d<unix time>; in the trash: deletes for good (the trash folder itself: empties it)
        public Task DeleteFile(string href)
        {
            return Run(href, (root, state) =>
            {
                string serverPath = ServerPath(href);
                string[] parts = serverPath.Split('/');
                if (parts.Length >= 5 && parts[2] == "trashbin" && parts[4] == "trash")
                {
                    List<string> doomed = new List<string>();
                    if (parts.Length == 5)
                    {
                        Directory.CreateDirectory(Local(root, serverPath));
                        doomed.AddRange(new DirectoryInfo(Local(root, serverPath)).GetFileSystemInfos().Select(p => serverPath + "/" + p.Name));
                    }
                    else
                    {
                        doomed.Add(serverPath);
                    }
                    foreach (string path in doomed)
                    {
                        Delete(Info(Local(root, path)), path);
                        state.Remove(path);
                    }
                    return true;
                }
                FileSystemInfo info = Info(Local(root, serverPath));
                if (parts.Length < 5 || parts[2] != "files" || info == null)
                {
                    throw new FileNotFoundException("Not found on the drive: " + serverPath);
                }
                string trash = "remote.php/dav/trashbin/" + parts[3] + "/trash";
                Directory.CreateDirectory(Local(root, trash));
                long time = UnixTime(DateTime.UtcNow);
                while (Info(Local(root, trash + "/" + info.Name + ".d" + time)) != null)
                {
                    time++;
                }
                string trashPath = trash + "/" + info.Name + ".d" + time;
                Move(info, Local(root, trashPath));
                state.Rename(serverPath, trashPath);
                state.RemoveShares(trashPath);
                state.Entry(trashPath).Origin = string.Join("/", parts.Skip(4));
                return true;
            });
        }

        // a move to remote.php/dav/trashbin/<user>/restore/... puts a trashed item back where it came from
        public Task<bool> MoveFile(string srcFilePath, string dstFilePath)
        {
            return Run(srcFilePath, (root, state) =>
            {
                string from = ServerPath(srcFilePath);
                string to = ServerPath(dstFilePath);
                FileSystemInfo info = Info(Local(root, from));
                if (info == null)
                {
                    return false;
                }
                string[] parts = to.Split('/');
                if (parts.Length >= 5 && parts[2] == "trashbin" && parts[4] == "restore")
                {
                    string origin = state.Entry(from).Origin ?? Path.GetFileNameWithoutExtension(info.Name);
                    to = "remote.php/dav/files/" + parts[3] + "/" + origin;
                    Directory.CreateDirectory(Path.GetDirectoryName(Local(root, to)));
                    if (Info(Local(root, to)) != null)
                    {
                        to = to.Substring(0, to.Length - Path.GetExtension(to).Length) + " (restored)" + Path.GetExtension(to);
                    }
                    state.Entry(from).Origin = null;
                }
                if (from == to)
                {
                    return true;
                }
                string local = Local(root, to);
                if (!Directory.Exists(Path.GetDirectoryName(local)))
                {
                    return false;
                }
                FileSystemInfo existing = Info(local);
                if (existing != null)
                {
                    Delete(existing, to);
                    state.Remove(to);
                }
                Move(info, local);
                state.Rename(from, to);
                return true;
            });
        }

        public Task<bool> CopyFile(string srcFilePath, string dstFilePath)
        {
            return Run(srcFilePath, (root, state) =>
            {
                string to = ServerPath(dstFilePath);
                FileSystemInfo info = Info(Local(root, ServerPath(srcFilePath)));
                string local = Local(root, to);
                if (info == null || !Directory.Exists(Path.GetDirectoryName(local)))
                {
                    return false;
                }
                FileSystemInfo existing = Info(local);
                if (existing != null)
                {
                    Delete(existing, to);
                    state.Remove(to);
                }
                Copy(info, local);
                return true;
            });
        }

        public Task MarkFavorite(string path, bool favorite)
        {
            return Run(path, (root, state) =>
            {
                string serverPath = ServerPath(path);
                if (Info(Local(root, serverPath)) == null)
                {
                    throw new FileNotFoundException("Not found on the drive: " + serverPath);
                }
                state.Entry(serverPath).Favorite = favorite;
                return true;
            });
        }

        // the upload URL of remote.php/dav/getPresignedUrl/files/<user>/<name> is the file: URI where the file is stored
        public Task<string> GetPresignedURL(Uri uri)
        {
            return Run(uri.OriginalString, (root, state) =>
                new Uri(Local(root, ServerPath(uri.OriginalString).Replace("remote.php/dav/getPresignedUrl/files/", "remote.php/dav/files/"))).AbsoluteUri);
        }

        public Task<bool> UploadToS3(Uri uploadUri, string filePath)
        {
            return Task.Run(() =>
            {
                if (uploadUri.IsFile)
                {
                    if (!File.Exists(filePath) || !Directory.Exists(Path.GetDirectoryName(uploadUri.LocalPath)))
                    {
                        return false;
                    }
                    File.Copy(filePath, uploadUri.LocalPath, true);
                    File.SetLastWriteTime(uploadUri.LocalPath, DateTime.Now);
                    return true;
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadUri);
                request.Method = "PUT";
                using (Stream body = request.GetRequestStream())
                using (FileStream file = File.OpenRead(filePath))
                {
                    file.CopyTo(body);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode / 100 == 2;
                }
            });
        }

        public Task<bool> UpdateFileInfo(Uri uri)
        {
            return Run(uri.OriginalString, (root, state) =>
            {
                string serverPath = ServerPath(uri.OriginalString);
                if (!File.Exists(Local(root, serverPath)))
                {
                    return false;
                }
                state.Entry(serverPath);
                return true;
            });
        }

        private Task<T> Run<T>(string path, Func<string, DriveState, T> work)
        {
            return Task.Run(() =>
            {
                string root = Root(path);
                return DriveState.Use(root, state => work(root, state));
            });
        }

        private static int IndexOfServerPath(string url)
        {
            int at = url.IndexOf("remote.php/", StringComparison.Ordinal);
            return at >= 0 ? at : url.IndexOf("ocs/v", StringComparison.Ordinal);
        }

        // the server path of a URL, an href or a path below BasePath: decoded, without leading or trailing "/"
        private string ServerPath(string path)
        {
            string p = path ?? "";
            int query = p.IndexOf('?');
            if (query >= 0)
            {
                p = p.Substring(0, query);
            }
            int at = IndexOfServerPath(p);
            return Uri.UnescapeDataString(at >= 0 ? p.Substring(at) : BasePath + p.TrimStart('/')).Trim('/');
        }

        // the server's address (Server, or what comes before the server path of a full URL)
        private string ServerAddress(string url)
        {
            if (!string.IsNullOrEmpty(Server))
            {
                return Server;
            }
            int at = IndexOfServerPath(url ?? "");
            return at > 0 ? url.Substring(0, at) : "";
        }

        private string Root(string url)
        {
            string server = ServerAddress(url);
            Uri uri;
            string root = Uri.TryCreate(server, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : server;
            return Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private static string Local(string root, string serverPath)
        {
            string local = Path.GetFullPath(Path.Combine(root, serverPath.Replace('/', Path.DirectorySeparatorChar)));
            if (local != root && !local.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Outside of the drive: " + serverPath);
            }
            return local;
        }

        private static FileSystemInfo Info(string local)
        {
            if (Directory.Exists(local))
            {
                return new DirectoryInfo(local);
            }
            return File.Exists(local) ? new FileInfo(local) : null;
        }

        private static void Move(FileSystemInfo info, string local)
        {
            if (info is DirectoryInfo)
            {
                Directory.Move(info.FullName, local);
            }
            else
            {
                File.Move(info.FullName, local);
            }
        }

        private static void Copy(FileSystemInfo info, string local)
        {
            DirectoryInfo dir = info as DirectoryInfo;
            if (dir == null)
            {
                File.Copy(info.FullName, local);
                return;
            }
            Directory.CreateDirectory(local);
            foreach (FileSystemInfo child in dir.GetFileSystemInfos())
            {
                Copy(child, Path.Combine(local, child.Name));
            }
        }

        private static void Delete(FileSystemInfo info, string serverPath)
        {
            if (info == null)
            {
                throw new FileNotFoundException("Not found on the drive: " + serverPath);
            }
            if (info is DirectoryInfo)
            {
                Directory.Delete(info.FullName, true);
            }
            else
            {
                File.Delete(info.FullName);
            }
        }

        private void AddChildren(string root, string serverPath, int depth, DriveState state, List<Item> items)
        {
            foreach (FileSystemInfo child in new DirectoryInfo(Local(root, serverPath)).GetFileSystemInfos().OrderBy(p => p.Name, StringComparer.Ordinal))
            {
                string childPath = serverPath + "/" + child.Name;
                items.Add(MakeItem(childPath, child, state));
                if (child is DirectoryInfo && depth > 1)
                {
                    AddChildren(root, childPath, depth - 1, state, items);
                }
            }
        }

        private static Item MakeItem(string serverPath, FileSystemInfo info, DriveState state)
        {
            DirectoryInfo dir = info as DirectoryInfo;
            DriveState.FileEntry entry = state.Entry(serverPath);
            string[] parts = serverPath.Split('/');
            string owner = parts.Length > 3 ? parts[3] : null;
            DateTime modified = info.LastWriteTime;
            return new Item
            {
                Href = Encode(serverPath) + (dir != null ? "/" : ""),
                // a user's home folder (the drive view's root) has no name
                DisplayName = parts.Length == 4 ? "" : info.Name,
                IsCollection = dir != null,
                ContentLength = dir != null ? dir.GetFiles("*", SearchOption.AllDirectories).Sum(p => p.Length) : ((FileInfo)info).Length,
                LastModified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond)),
                FileId = entry.Id,
                Favorite = entry.Favorite,
                OwnerId = owner,
                OwnerDisplayName = owner,
                ShareTypeList = state.ShareTypesOf(entry.Id),
            };
        }

        // "/" + each segment encoded as the drive encodes hrefs: letters, digits and . @ ~ ( ) - _ stay, every other char becomes its UTF-8 bytes as %xx
        private static string Encode(string serverPath)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string segment in serverPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                sb.Append('/');
                foreach (char c in segment)
                {
                    if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || ".@~()-_".IndexOf(c) >= 0)
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        foreach (byte b in Encoding.UTF8.GetBytes(c.ToString()))
                        {
                            sb.Append("%" + b.ToString("x2"));
                        }
                    }
                }
            }
            return sb.ToString();
        }

        private static long UnixTime(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
