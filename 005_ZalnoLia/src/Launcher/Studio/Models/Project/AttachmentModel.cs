/*
 * Wraps one attached file for the feedback form. The constructor takes a full path and reads the
 * file on disk to get its display name and its size in megabytes, then builds a tooltip from both.
 */
using Launcher.Studio.Common;
using System;
using System.IO;

namespace Launcher.Studio.Models.Project
{
    public class AttachmentModel : ObservableObject
    {
        private string _fileName = string.Empty;
        private string _toolTipsMsg = string.Empty;

        public double FileSize = 0;
        public string FullPath = "";
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                SetProperty(ref _fileName, value, nameof(FileName));
            }
        }
        public string ToolTipsMsg
        {
            get
            {
                return _toolTipsMsg;
            }
            set
            {
                SetProperty(ref _toolTipsMsg, value, nameof(ToolTipsMsg));
            }
        }

        public DelegateCommand<object> DeleteAttachCommand { get; set; }

        public AttachmentModel(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            // Reads the file's length, so the constructor throws if the path does not exist on
            // disk.
            FileSize = GetFileSizeMb(fullPath);
            // Example: 1,500,000 bytes is 1.4305… MB, so the tooltip reads "report.pdf (1.43 MB)".
            ToolTipsMsg = FileName + " (" + Math.Round(FileSize, 2) + " MB)";
        }

        private double GetFileSizeMb(string path)
        {
            // Divides the byte count by 1024 twice in float arithmetic, so 3,145,728 bytes gives
            // 3.
            return ((new FileInfo(path)).Length / 1024f / 1024f);
        }
    }
}
