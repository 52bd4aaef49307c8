// Stand-in part of WebDAVClient's Client: what the drive server keeps beside the files (file ids, favourites, where trashed items came from, shares, the signed-in user), stored in ".drivestate" at the drive's root folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WebDAVClient
{
    internal class DriveState
    {
        internal class FileEntry
        {
            public long Id;
            public bool Favorite;
            // for a trashed item: its path under the owner's files
            public string Origin;
        }

        internal class ShareEntry
        {
            public long Id;
            public long FileId;
            public int Type;
            public string Owner;
            public string ShareWith;
            public long Time;
        }

        private static readonly object s_lock = new object();
        // login tokens the cloud issued in this process -> user
        private static readonly Dictionary<string, string> s_loginTokens = new Dictionary<string, string>();

        public long NextId = 1;
        public string Session;
        public readonly Dictionary<string, FileEntry> Files = new Dictionary<string, FileEntry>();
        public readonly List<ShareEntry> Shares = new List<ShareEntry>();

        public static void AddLoginToken(string token, string user)
        {
            lock (s_lock)
            {
                s_loginTokens[token] = user;
            }
        }

        public static string TakeLoginToken(string token)
        {
            lock (s_lock)
            {
                string user;
                if (token == null || !s_loginTokens.TryGetValue(token, out user))
                {
                    return null;
                }
                s_loginTokens.Remove(token);
                return user;
            }
        }

        public static T Use<T>(string root, Func<DriveState, T> work)
        {
            lock (s_lock)
            {
                string file = Path.Combine(root, ".drivestate");
                DriveState state = new DriveState();
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        state.Read(line.Split('\t'));
                    }
                }
                T result = work(state);
                Directory.CreateDirectory(root);
                File.WriteAllLines(file, state.Write());
                return result;
            }
        }

        private void Read(string[] f)
        {
            if (f[0] == "next")
            {
                NextId = long.Parse(f[1]);
            }
            else if (f[0] == "session")
            {
                Session = f[1];
            }
            else if (f[0] == "file")
            {
                Files[f[3]] = new FileEntry { Id = long.Parse(f[1]), Favorite = f[2] == "1", Origin = f[4].Length == 0 ? null : f[4] };
            }
            else if (f[0] == "share")
            {
                Shares.Add(new ShareEntry { Id = long.Parse(f[1]), FileId = long.Parse(f[2]), Type = int.Parse(f[3]), Owner = f[4], ShareWith = f[5], Time = long.Parse(f[6]) });
            }
        }

        private IEnumerable<string> Write()
        {
            yield return "next\t" + NextId;
            if (Session != null)
            {
                yield return "session\t" + Session;
            }
            foreach (var file in Files)
            {
                yield return string.Join("\t", "file", file.Value.Id, file.Value.Favorite ? "1" : "0", file.Key, file.Value.Origin ?? "");
            }
            foreach (ShareEntry share in Shares)
            {
                yield return string.Join("\t", "share", share.Id, share.FileId, share.Type, share.Owner, share.ShareWith ?? "", share.Time);
            }
        }

        public FileEntry Entry(string serverPath)
        {
            FileEntry entry;
            if (!Files.TryGetValue(serverPath, out entry))
            {
                entry = new FileEntry { Id = NextId++ };
                Files[serverPath] = entry;
            }
            return entry;
        }

        public string PathOf(long id)
        {
            return Files.Where(p => p.Value.Id == id).Select(p => p.Key).FirstOrDefault();
        }

        public List<int> ShareTypesOf(long id)
        {
            return Shares.Where(p => p.FileId == id).Select(p => p.Type).Distinct().ToList();
        }

        private static bool Under(string path, string prefix)
        {
            return path == prefix || path.StartsWith(prefix + "/", StringComparison.Ordinal);
        }

        // a move: the item and everything below it keep their ids
        public void Rename(string from, string to)
        {
            foreach (string key in Files.Keys.Where(p => Under(p, from)).ToList())
            {
                FileEntry entry = Files[key];
                Files.Remove(key);
                Files[to + key.Substring(from.Length)] = entry;
            }
        }

        public void RemoveShares(string prefix)
        {
            foreach (string key in Files.Keys.Where(p => Under(p, prefix)).ToList())
            {
                Shares.RemoveAll(p => p.FileId == Files[key].Id);
            }
        }

        // a removal: the item and everything below it lose their ids and shares
        public void Remove(string prefix)
        {
            RemoveShares(prefix);
            foreach (string key in Files.Keys.Where(p => Under(p, prefix)).ToList())
            {
                Files.Remove(key);
            }
        }
    }
}
