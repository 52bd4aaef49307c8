/*
 * Bindable, serializable record of a video placed in a scene: source, size, margin and volume.
 * SourcePath is runtime-only (NonSerialized and XmlIgnore), while Source and OriginalFileName are
 * written with the scene. Clone builds a new instance through the setters, so change notifications
 * fire on the copy as it is filled.
 */
using System.Windows;
using Launcher.Studio.Common;

namespace Launcher.Studio.Models.Project
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class VideoEntityModel : ObservableObject
    {
        [NonSerialized] private string _sourcePath;

        [XmlIgnore]
        public string SourcePath
        {
            get { return _sourcePath; }
            set
            {
                _sourcePath = value;
                OnPropertyChanged("SourcePath");
            }
        }

        public string Source { get; set; }

        public string OriginalFileName { get; set; }

        private double _videoWidth;

        public double VideoWidth
        {
            get { return _videoWidth; }
            set
            {
                _videoWidth = value;
                OnPropertyChanged("VideoWidth");
            }
        }

        private double _videoHeight;

        public double VideoHeight
        {
            get { return _videoHeight; }
            set
            {
                _videoHeight = value;
                OnPropertyChanged("VideoHeight");
            }
        }

        private Thickness _marginLoc;

        /// <summary>
        /// The setter raises no change notification, so bindings do not see a new margin until they
        /// read it again.
        /// </summary>
        public Thickness MarginLoc
        {
            get { return _marginLoc; }
            set
            {
                _marginLoc = value;

            }
        }

        private double _volume;

        public double Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                OnPropertyChanged("Volume");
            }
        }

        #region ICloneable implementation

        /// <summary>
        /// Copies source, resolved path, size, margin and volume; OriginalFileName is not copied
        /// and stays null on the clone. Strings are immutable and Thickness is a value type, so no
        /// state is shared with the original.
        /// </summary>
        public VideoEntityModel Clone()
        {
            VideoEntityModel cloneVideo = new VideoEntityModel();
            cloneVideo.Source = Source;
            cloneVideo.SourcePath = SourcePath;
            cloneVideo.VideoWidth = VideoWidth;
            cloneVideo.VideoHeight = VideoHeight;
            cloneVideo.MarginLoc = MarginLoc;
            cloneVideo.Volume = Volume;
            return cloneVideo;
        }

        #endregion
    }
}
