/*
 * Describes an image placed in a project: its size, its margin and its pixel data. Setting
 * SourcePath loads the file once and stores it as a Base64 string. XML serialization keeps that
 * string, because the path is excluded. Width, height and path raise PropertyChanged, but
 * MarginLoc does not. Clone copies the visible fields into a new instance.
 */
using Launcher.Studio.Common;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Launcher.Studio.Models.Project
{
    public class ImageEntityModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [System.NonSerialized]
        private string _sourcePath;

        [XmlIgnore]
        public string SourcePath
        {
            get
            {
                return _sourcePath;
            }
            set
            {
                _sourcePath = value;
                OnPropertyChanged("SourcePath");

                // Encodes only while SourceBase64String is still null, so changing the path of an
                // image that is already encoded keeps the old data.
                InitSourceBase64String();
            }
        }

        public string SourceBase64String { get; set; }

        public  string OriginalFileName { get; set; }

        private double _imageWidth;
        public double ImageWidth
        {
            get { return _imageWidth; }
            set { _imageWidth = value; OnPropertyChanged("ImageWidth"); }
        }

        private double _imageHeight;
        public double ImageHeight
        {
            get { return _imageHeight; }
            set { _imageHeight = value; OnPropertyChanged("ImageHeight"); }
        }

        private Thickness _marginLoc;
        public Thickness MarginLoc
        {
            get {
                return _marginLoc; }
            set { _marginLoc = value; }
        }

        public void InitSourceBase64String()
        {
            try
            {
                if (SourceBase64String == null)
                {
                    BitmapImage bmp = null;
                    if (!string.IsNullOrEmpty(SourcePath) && File.Exists(SourcePath))
                    {
                        byte[] tempData = File.ReadAllBytes(SourcePath);
                        using (MemoryStream tempStream = new MemoryStream(tempData))
                        {
                            bmp = new BitmapImage();
                            bmp.BeginInit();
                            bmp.StreamSource = tempStream;
                            // OnLoad decodes the whole image during EndInit, so the bitmap stays
                            // valid after the memory stream is disposed; Freeze then lets other
                            // threads use it.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.EndInit();
                            bmp.Freeze();
                            tempStream.Close();
                        }
                    }
                    // Also reached when the path is empty or the file is missing, in which case
                    // bmp is still null here.
                    this.SourceBase64String = Global.BitmapToBase64String(bmp);
                }
            }
            catch(Exception e)
            {
                // Errors are only logged and SourceBase64String stays null, so a later call tries
                // the encoding again.
                Global.LogError("SourceBase64String Init error: " + e);
            }
        }
        public ImageEntityModel Clone()
        {
            // SourcePath is set first on the fresh object, which reads and encodes the file. The
            // SourceBase64String assignment after it then replaces that result with this
            // instance's data.
            ImageEntityModel model = new ImageEntityModel()
            {
                SourcePath = this.SourcePath,
                ImageWidth = this.ImageWidth,
                ImageHeight = this.ImageHeight,
                MarginLoc = this.MarginLoc,
                SourceBase64String = this.SourceBase64String,
            };
            return model;
        }
    }
}
