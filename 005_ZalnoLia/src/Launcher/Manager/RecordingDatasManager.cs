/*
 * Keeps a list of RecordingData entries as a UTF-8 JSON file in a per-user folder under local
 * application data, and holds static UI and scene references for other code to share. Every method
 * that changes the list works the same way: it reads the whole list, changes entries in memory,
 * then rewrites the whole file through SaveRecordingDatas. Some read through ReadRecordingDatas,
 * which returns null on failure; others use GetRecordingDatas, which turns that null into an empty
 * list. Reading drops entries whose video file no longer exists, so any save also removes them
 * from the file. MoveRecordingsToUser moves files and entries from the shared Recordings folder
 * into the user subfolder. Two switch methods translate between encoder names and the labels in
 * DecoderList.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Models.Drive;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Imaging;
using System.Drawing;
using System.Text;

namespace Launcher.Manager
{
    /// <summary>
    /// Class to manage persistence of recording data.
    /// </summary>
    public static class RecordingDatasManager
    {
        /// <summary>
        /// These public static fields, and RecordingRec below, are process-wide state that other
        /// code sets and reads; none of this class's methods touch them, so each value stays until
        /// something overwrites it.
        /// </summary>
        public static FrameworkElement container;
        public static FrameworkElement canvasRoot;
        public static UserControl RecordParentUI;
        public static Grid RecordChildUI;
        public static Viewbox RecordViewbox;
        static Rect recordingRec = new Rect();
        /// <summary>
        /// Plain wrapper over recordingRec, which starts as a zero-size rectangle at the origin
        /// until assigned.
        /// </summary>
        public static Rect RecordingRec
        {
            get { return recordingRec; }
            set { recordingRec = value; }
        }

        public static bool hasScene = false;
        public static Bitmap BackgroundBitmap;
        public static BitmapSource Persona;
        public static System.Collections.Generic.List<MemoryStream> Backgrounds = new System.Collections.Generic.List<MemoryStream>();
        public static bool HasShareOrVideo = false;


        #region Recording Directory Path
        /// <summary>
        /// Gets the recordings path.
        /// </summary>
        /// <value>
        /// The recordings path.
        /// </value>
        public static string RecordingsPath
        {
            // Every read touches the file system. It resolves LocalApplicationData (creating it if
            // absent), appends milerel\Recordings and creates that folder, then appends
            // Global.UserFolderName and creates that subfolder too.
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), String.Format("milerel\\Recordings"));

                // Any failure is swallowed and callers get no signal. The returned path may then
                // be the shared Recordings folder, if the error came before the user folder was
                // appended, or a user folder that does not exist yet.
                try
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // For example, with UserFolderName "abc" the result ends in
                    // milerel\Recordings\abc.
                    path = Path.Combine(path, Global.UserFolderName);

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch (Exception)
                {

                }
                return path;
            }
        }

        public static string CmdVarRecordingsPath
        {
            get
            {
                // Builds the user subfolder path with the %LocalAppData% variable left unexpanded;
                // unlike RecordingsPath, no folder is created or checked.
                var path = Path.Combine("%LocalAppData%\\Milerel\\Recordings", Global.UserFolderName);
                return path;
            }
        }

        /// <summary>
        /// Moves the recordings to user.
        /// </summary>
        public static void MoveRecordingsToUser()
        {
            // Works on the shared Recordings folder itself, one level above RecordingsPath, where
            // the older JSON list and its files are kept.
            var currentFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), String.Format("milerel\\Recordings"));
            var recordingDatas = new System.Collections.Generic.List<RecordingData>();
            try
            {
                var newFolder = Path.Combine(currentFolder, Global.UserFolderName);
                if (!Directory.Exists(newFolder))
                {
                    Directory.CreateDirectory(newFolder);
                }

                // Only the JSON in the shared folder is read here, and entries whose video file is
                // gone are dropped before anything is moved.
                var recordingDataPath = Path.Combine(currentFolder, RecordingDataFileName);
                if (File.Exists(recordingDataPath))
                {
                    using (StreamReader sr = new StreamReader(recordingDataPath, Encoding.UTF8))
                    {
                        recordingDatas = JsonManager.ParseFromJson<System.Collections.Generic.List<RecordingData>>(sr.ReadToEnd());
                        if (recordingDatas != null && recordingDatas.Any())
                        {
                            recordingDatas = recordingDatas.FindAll(p => File.Exists(p.FilePath));
                        }
                        sr.Close();
                        sr.Dispose();
                    }
                }

                // If there is no file or no surviving entry, nothing is moved and the shared JSON
                // is left in place.
                if (recordingDatas.Count == 0) return;

                // Each entry's video, thumbnail and preview keep their file names and move into
                // the user folder, so ...\Recordings\a.mp4 becomes ...\Recordings\<user>\a.mp4.
                // The stored paths are rewritten even for files that were not present to move.
                foreach (var item in recordingDatas)
                {
                    var videoFileName = Path.GetFileName(item.FilePath);
                    var thumbnailFileName = Path.GetFileName(item.ThumbnailFile);
                    var thumbnailPreviewFileName = Path.GetFileName(item.PreviewThumbnailFile);

                    var newVideoPath = Path.Combine(newFolder, videoFileName);
                    var newThumbnailPath = Path.Combine(newFolder, thumbnailFileName);
                    var newThumbnailViewPath = Path.Combine(newFolder, thumbnailPreviewFileName);

                    // File.Move throws when the destination already exists. That exception, like
                    // any other here, ends the loop and is logged, and the shared JSON is kept.
                    if (File.Exists(item.FilePath))
                        File.Move(item.FilePath, newVideoPath);

                    if (File.Exists(item.ThumbnailFile))
                        File.Move(item.ThumbnailFile, newThumbnailPath);

                    if (File.Exists(item.PreviewThumbnailFile))
                        File.Move(item.PreviewThumbnailFile, newThumbnailViewPath);

                    item.FilePath = newVideoPath;
                    item.ThumbnailFile = newThumbnailPath;
                    item.PreviewThumbnailFile = newThumbnailViewPath;
                }

                // SaveRecordingDatas writes to RecordingsPath, which is the user folder's JSON,
                // replacing any file already there; the shared JSON is deleted only after that
                // write succeeds.
                if (SaveRecordingDatas(recordingDatas))
                    File.Delete(recordingDataPath);
            }
            catch (Exception ex)
            {
                Global.LogError("MoveRecordingsToUser error: " + ex);
            }
        }
        #endregion

        #region Private information
        /// <summary>
        /// Recording data json file name
        /// </summary>
        private static readonly string RecordingDataFileName = "RecordingDatas.json";
        /// <summary>
        /// The entries match exactly the labels GetDisplayName returns for known encoders and
        /// GetEncoderName accepts: qsv, nvenc, amf, then "None".
        /// </summary>
        public static System.Collections.Generic.List<string> DecoderList = new System.Collections.Generic.List<string> { "Intel (qsv)", "nVidia (nvenc)", "AMD (amf)", "None" };
        
        /// <summary>
        /// Guards only the delete-and-rewrite in SaveRecordingDatas; the read and the in-memory
        /// edit done by each caller happen outside it.
        /// </summary>
        private static object LockObj = new object();
        #endregion Private information

        #region RecordingDataManager Methods

        /// <summary>
        /// Gets all recording datas.
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<RecordingData> GetRecordingDatas()
        {
            // Turns a read failure (null) into an empty list, so callers of this method cannot
            // tell an unreadable file from an empty one.
            return ReadRecordingDatas() ?? new System.Collections.Generic.List<RecordingData>();
        }

        /// <summary>
        /// Reads all recording datas; null when the file can't be read, so that callers don't save over it.
        /// </summary>
        private static System.Collections.Generic.List<RecordingData> ReadRecordingDatas()
        {
            // A missing file yields this empty list, not null.
            var listRecordingData = new System.Collections.Generic.List<RecordingData>();
            try
            {
                var filePath = Path.Combine(RecordingsPath, RecordingDataFileName);
                if (File.Exists(filePath))
                {
                    using (StreamReader sr = new StreamReader(filePath, Encoding.UTF8))
                    {
                        // If parsing yields null, null is returned, which looks the same as a
                        // failed read.
                        listRecordingData = JsonManager.ParseFromJson<System.Collections.Generic.List<RecordingData>>(sr.ReadToEnd());
                        if (listRecordingData != null && listRecordingData.Any())
                        {
                            // Entries whose video file no longer exists are filtered out here, so
                            // any save after a read removes them for good. For example, three
                            // entries with one deleted video are saved back as two.
                            listRecordingData = listRecordingData.FindAll(p => File.Exists(p.FilePath));
                        }
                        sr.Close();
                        sr.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                listRecordingData = null;
            }
            return listRecordingData;
        }


        /// <summary>
        /// Saves the recording datas.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        private static bool SaveRecordingDatas(System.Collections.Generic.List<RecordingData> list)
        {
            try
            {
                lock (LockObj)
                {
                    // Serialization runs before the old file is touched, so a JSON failure leaves
                    // the existing file intact; a failure after the delete leaves no file at all.
                    string json = JsonManager.GetJson(list);
                    var filePath = Path.Combine(RecordingsPath, RecordingDataFileName);
                    
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                    // Recreates the folder in case RecordingsPath swallowed an error before
                    // creating it.
                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }
                    // With append set to false, the file is overwritten with the single JSON line.
                    using (StreamWriter outputFile = new StreamWriter(filePath, false, Encoding.UTF8))
                    {
                        outputFile.WriteLine(json);
                        outputFile.Flush();
                        outputFile.Close();
                        outputFile.Dispose();
                    }
                    
                }

                return true;
            }
            catch
            {

                // Any exception, including one from serialization, comes back as false, and
                // nothing is logged.
                return false;
            }
        }

        /// <summary>
        /// Sets the sync item status.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="syncItemStatus">The synchronize item status.</param>
        /// <returns></returns>
        public static bool SetSyncItemStatus(long id, EnumSyncItemStatus syncItemStatus)
        {
            // Returns false when the list is empty, when no entry has the id, or when the save
            // fails; the file is written only when a match is found.
            var list = GetRecordingDatas();
            if (list != null && list.Any())
            {
                var index = list.FindIndex(p => p.Id == id);
                if (index > -1)
                {
                    list[index].SyncItemStatus = syncItemStatus;
                    return SaveRecordingDatas(list);
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the edit data by identifier.
        /// </summary>
        /// <param name="editData">The edit data.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public static bool SetEditDataById(RecordingEditingData editData, long id)
        {
            var list = GetRecordingDatas();
            if (list != null && list.Any())
            {
                // Unlike SetTitleById, the list is saved and that result returned even when no
                // entry has the id. That save still rewrites the file without entries whose video
                // is missing.
                var index = list.FindIndex(p => p.Id == id);
                if (index > -1)
                {
                    list[index].EditData = editData;
                }
                return SaveRecordingDatas(list);
            }
            else
                return false;
        }

        /// <summary>
        /// Changes the title by identifier.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public static bool SetTitleById(string title, long id)
        {
            // Follows the same lookup and save rules as SetSyncItemStatus, changing only Title.
            var list = GetRecordingDatas();
            if (list != null && list.Any())
            {
                var index = list.FindIndex(p => p.Id == id);
                if (index > -1)
                {
                    list[index].Title = title;
                    return SaveRecordingDatas(list);
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes the by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public static bool DeleteById(long id)
        {
            // This is a soft delete: the entry stays in the file with IsTrash set. A failed read
            // returns false without saving, while an unknown id still leads to a save and returns
            // true if that save works.
            var list = ReadRecordingDatas();
            if (list != null)
            {
                var item = list.FirstOrDefault(p => p.Id == id);
                if (item != null) item.IsTrash = true;

                return SaveRecordingDatas(list);
            }
            else
                return false;
        }

        /// <summary>
        /// Removes from trash identifier.
        /// </summary>
        /// <param name="removeIdList">The remove identifier list.</param>
        /// <returns></returns>
        public static bool RemoveFromTrashId(System.Collections.Generic.List<long> removeIdList)
        {
            // A null or empty id list counts as success without reading or writing the file.
            if (removeIdList == null || removeIdList.Count == 0) return true;

            var list = ReadRecordingDatas();
            if (list != null)
            {
                // Removes every matching entry whatever its IsTrash flag; only the list entries
                // go, and the video and thumbnail files are not deleted here.
                list.RemoveAll(p => removeIdList.Contains(p.Id));

                return SaveRecordingDatas(list);
            }
            else
                return false;
        }

        /// <summary>
        /// Recovers the by identifier.
        /// </summary>
        /// <param name="recordingData">The recording data.</param>
        /// <returns></returns>
        public static bool RecoverByData(RecordingData recordingData)
        {
            var list = ReadRecordingDatas();
            if (list != null)
            {
                // Reverses DeleteById by clearing IsTrash on the entry with the same Id; as there,
                // an unknown id still saves and can return true.
                var item = list.FirstOrDefault(p => p.Id == recordingData.Id);
                if (item != null) item.IsTrash = false;
                return SaveRecordingDatas(list);
            }
            else
                return false;
        }

        /// <summary>
        /// Adds the specified recording data.
        /// </summary>
        /// <param name="recordingData">The recording data.</param>
        /// <returns></returns>
        public static bool Add(RecordingData recordingData)
        {
            // Rejects null data and ids of zero or below. An id already in the list also returns
            // false and leaves the file unchanged; new entries are added at the end.
            if (recordingData != null && recordingData.Id > 0)
            {
                var recordingDatas = GetRecordingDatas();
                if (recordingDatas != null && recordingDatas.Any(p => p.Id == recordingData.Id))
                {
                    return false;
                }
                else
                {
                    if (recordingDatas == null)
                        recordingDatas = new System.Collections.Generic.List<RecordingData>();

                    recordingDatas.Add(recordingData);
                    return SaveRecordingDatas(recordingDatas);
                }
            }
            else
            {
                return false;
            }
        }

        public static string GetDisplayName(string encoderName)
        {
            // Unknown encoder names fall through to "mpeg4". For example, "h264_nvenc" gives
            // "nVidia (nvenc)" and "mpeg4" gives "None".
            string ret = "mpeg4";
            switch (encoderName)
            {
                case "h264_qsv":
                    ret = "Intel (qsv)";
                    break;

                case "h264_nvenc":
                    ret = "nVidia (nvenc)";
                    break;

                case "h264_amf":
                    ret = "AMD (amf)";
                    break;

                case "mpeg4":
                    ret = "None";
                    break;
            }

            return ret;
        }

        public static string GetEncoderName(string displayName)
        {
            // Maps the DecoderList labels back to encoder names, and any other label gives "None".
            // For example, "AMD (amf)" gives "h264_amf" and "None" gives "mpeg4".
            string ret = "None";
            switch (displayName)
            {
                case "Intel (qsv)":
                    ret = "h264_qsv";
                    break;

                case "nVidia (nvenc)":
                    ret = "h264_nvenc";
                    break;

                case "AMD (amf)":
                    ret = "h264_amf";
                    break;

                case "None":
                    ret = "mpeg4";
                    break;
            }

            return ret;
        }


        #endregion RecordingDatsManager Methods

    }
}
