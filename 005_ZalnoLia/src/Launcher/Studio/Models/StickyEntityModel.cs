/*
 * Models one sticky note in a project: its name, colours, text, position, size, number and view
 * mode. It also has an ID that names the note's rich-text file inside the project folder. Changes
 * to colour, content, name and position raise PropertyChanged, and ShowBackgroundColor is derived
 * and re-announced whenever either colour changes. Clone makes a shallow copy with the same ID and
 * project, while DeepCopy builds a new note with a new ID and no project.
 */
using Launcher.LocalText;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace Launcher.Studio.Models
{
    public class StickyEntityModel : INotifyPropertyChanged, ICloneable
    {
        private string _Name = null;
        private string _ThumbColor = null;
        private string _BackgroundColor = null;
        private string _Content = null;
        public StickyEntityModel()
        {
            // Each new note, including one made by DeepCopy, gets a new GUID, which
            // GetRichTextBoxFilePath uses as the file name.
            EntityID = Guid.NewGuid();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnProertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Left out of XML and settable only through SetRelatedProject, so a deserialized note has
        /// no project until that call.
        /// </summary>
        [XmlIgnore]
        public ProjectEntityModel RelatedProject { get; private set; }

        public Guid EntityID { get; set; }
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                OnProertyChanged("Name");
            }
        }
        public string ThumbColor
        {
            get
            {
                return _ThumbColor;
            }
            set
            {
                if (_ThumbColor != value)
                {
                    _ThumbColor = value;
                    OnProertyChanged("ThumbColor");
                    // ShowBackgroundColor depends on both colours, so each colour setter announces
                    // it as well.
                    OnProertyChanged("ShowBackgroundColor");
                }
            }
        }
        public string BackgroundColor
        {
            get
            {
                return _BackgroundColor;
            }
            set
            {
                if (_BackgroundColor != value)
                {
                    _BackgroundColor = value;
                    OnProertyChanged("BackgroundColor");
                    OnProertyChanged("ShowBackgroundColor");
                }
            }
        }
        public string ShowBackgroundColor
        {
            get
            {
                // Falls back to the thumb colour when no background colour is set; for example,
                // ThumbColor "#FFEE88" with an empty BackgroundColor shows "#FFEE88".
                if (string.IsNullOrEmpty(this.BackgroundColor))
                {
                    return ThumbColor;
                }

                return _BackgroundColor;
            }
        }
        public string Content
        {
            get
            {
                return _Content;
            }
            set
            {
                if (_Content != value)
                {
                    _Content = value;
                    OnProertyChanged("Content");
                }
            }
        }

        /// <summary>
        /// Point value
        /// </summary>
        private Point _position;
        public Point Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                OnProertyChanged("Position");
            }
        }

        public  object Clone()
        {
            // MemberwiseClone copies the fields as they are. The copy therefore shares EntityID,
            // RelatedProject and the current PropertyChanged subscribers, and so also points to
            // the same rich-text file.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Size, number and view mode are plain properties that raise no change notification.
        /// </summary>
        public double Height { get; set; }
        public double Width { get; set; }
        public int StickyNo { get; set; }
        public bool IsTextView { get; set; }

        public string TypeSomeText
        {
            get { return Lang.TypeSomeText; }
        }

        public void SetRelatedProject(ProjectEntityModel project)
        {
            this.RelatedProject = project;
        }

        /// <summary>
        /// A deep copy to StickyEntityModel
        /// </summary>
        /// <returns>New StickyEntityModel.</returns>
        public StickyEntityModel DeepCopy()
        {
            // Values go through the setters, so each one raises PropertyChanged on the new object.
            // EntityID comes new from the constructor and RelatedProject stays null, so
            // GetRichTextBoxFilePath returns null until SetRelatedProject is called.
            StickyEntityModel stickyEntity = new StickyEntityModel();
            stickyEntity.Name = this.Name;
            stickyEntity.ThumbColor = this.ThumbColor;
            stickyEntity.BackgroundColor = this.BackgroundColor;
            stickyEntity.Content = this.Content;
            stickyEntity.Position = new Point(this.Position.X, this.Position.Y);
            stickyEntity.StickyNo = this.StickyNo;
            stickyEntity.Width = this.Width;
            stickyEntity.Height = this.Height;
            stickyEntity.IsTextView = this.IsTextView;
            return stickyEntity;
        }

        /// <summary>
        /// Get rich textBox local file path.
        /// </summary>
        public string GetRichTextBoxFilePath()
        {
            if(this.RelatedProject == null)
            {
                return null;
            }
            // Builds <project path>/RT/<EntityID>.xaml; nothing here checks whether that folder or
            // file exists.
            return Path.Combine(RelatedProject.GetProjectPath(), "RT", this.EntityID + ".xaml");
        }
    }
}
