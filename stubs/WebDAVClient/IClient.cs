// Stand-in for WebDAVClient.IClient (the drive's fork of the WebDAVClient library); Client keeps the drive in a local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MilerelDriveCore.WebDavClient.Model;
using WebDAVClient.Model;

namespace WebDAVClient
{
    public interface IClient
    {
        string Server { get; set; }
        string BasePath { get; set; }

        Task<IEnumerable<Item>> List(string path = "/", int? depth = 1);
        Task<IEnumerable<Item>> GetFavorites(string path = "/");
        Task<IEnumerable<Item>> TrashbinList(Uri trashbinUri);
        Task<Item> GetFolder(string path = "/");
        Task<Stream> Download(string remoteFilePath);
        Task<bool> Upload(string remoteFilePath, string filePath, string name);
        Task<bool> CreateDir(string remotePath, string name);
        Task DeleteFolder(string href);
        Task DeleteFile(string href);
        Task<bool> MoveFile(string srcFilePath, string dstFilePath);
        Task<bool> CopyFile(string srcFilePath, string dstFilePath);
        Task MarkFavorite(string path, bool favorite);
        Task<string> GetPresignedURL(Uri uri);
        Task<bool> UploadToS3(Uri uploadUri, string filePath);
        Task<bool> UpdateFileInfo(Uri uri);
        Task<OCSEntity<T>> OCSHttpRequestCore<T>(string url, string method, bool useUnlimited, bool useEmailToken, bool useAppToken, Dictionary<string, string> payloadContent);
        Task<bool> IsOtherDriveUser(string url, string email);
    }
}
