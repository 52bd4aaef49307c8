/*
 * Describes one saved recording: its id, file and thumbnail paths, title, trash and sync flags,
 * and optional editing data. Read-only members expose the same values under the names that the
 * trash-entity interface uses. Members marked IgnoreDataMember are left out when the object is
 * serialized.
 */
using Newtonsoft.Json;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Drive;
using Launcher.Studio.Models.Project;
using psy;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Launcher.LocalText;
using Launcher.Studio;

namespace Launcher.Manager
{
    public class RecordingData : ObservableObject, ITrashEntityModel
    {
        /// <summary>
        /// A new record starts with the localized untitled text as its title.
        /// </summary>
        string _Title = Lang.Preview_Untitled;
        bool _isSelected;
        public long Id { set; get; }
        public int Status { set; get; } = 0;
        public string FilePath { set; get; }

        public string ThumbnailFile { set; get; }

        public DateTime StartRecodingTime { set; get; }

        public string Title
        {
            set
            {
                // Setting null or an empty string stores the untitled text instead, so Title is
                // never empty. This setter raises no property-change notification.
                if (_Title != value)
                {
                    _Title = string.IsNullOrEmpty(value) ? Lang.Preview_Untitled : value;
                }
            }
            get { return _Title; }
        }

        public string Description { set; get; }
        /// <summary>
        /// Indicate whether the post is selected on the post drawer.
        /// </summary>
        [IgnoreDataMember]
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        [IgnoreDataMember]
        public EnumSyncItemStatus SyncItemStatus { set; get; } = EnumSyncItemStatus.Upload;
        public bool IsTrash { get; set; } = false;


        /// <summary>
        /// local id for show property panel
        /// </summary>
        public string LocalItemID { get { return Id.ToString(); } }
        public string ThumbnailPath { get { return ThumbnailFile; } }
        public string PreviewThumbnailPath { get { return PreviewThumbnailFile; } }
        /// <summary>
        /// Always 16:9, whatever the recording contains.
        /// </summary>
        public EnumAspectRatio AspectRatio { get { return EnumAspectRatio.Ratio16_9; } }
        public string DisplayName { get { return GetDriveFolderName(); } }
        /// <summary>
        /// Joins the title and Id with an underscore: title "Demo" with Id 42 gives "Demo_42".
        /// </summary>
        public string GetDriveFolderName()
        {
            return (string.IsNullOrEmpty(Title) ? "" : Title) + "_" + this.Id;
        }
        [IgnoreDataMember]
        public bool FromDrive { get; set; } = false;
        public string PreviewThumbnailFile { set; get; } 
        public RecordingEditingData EditData { get; set; } = null;
        [IgnoreDataMember]
        public bool IsFirstLoadedProcess { get; set; }
    }


    /// <summary>
    /// TrimRange is null until it is set. CutRanges starts as an empty list of start/end pairs.
    /// </summary>
    public class RecordingEditingData
    {
        public Tuple<double, double> TrimRange { get; set; }
        public List<Tuple<double, double>> CutRanges { get; set; } = new List<Tuple<double, double>>();
    }

}
