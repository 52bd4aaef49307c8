using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Launcher.Studio.Common
{
    /// <summary>
    /// A screen or an application window that can be shared into a scene.
    /// </summary>
    public class ShareItemEntity
    {
        public bool IsShareScreen { get; set; }
        public string DeviceName { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Path { get; set; }
        [XmlIgnore]
        public IntPtr Handle { get; set; }
        [XmlIgnore]
        public ImageSource Thumb { get; set; }
        public Thickness ShareMarginLoc { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public ShareItemEntity Clone()
        {
            return (ShareItemEntity)this.MemberwiseClone();
        }
    }
}
