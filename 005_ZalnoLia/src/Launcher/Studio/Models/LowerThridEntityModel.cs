using Launcher.Studio.Common;
using Launcher.Studio.Models.Project;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Launcher.Studio.Models
{
    public class LowerThridEntityModel : INotifyPropertyChanged
    {
        private string _Logo = null;
        private ImageSource _LogoSource = null;
        private string _BGColor = null;
        private Visibility _LogoVisibility = Visibility.Visible;
        private Visibility _HeaderVisibility = Visibility.Visible;
        private Visibility _TextVisibility = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnProertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string Header { get; set; }
        public string Content { get; set; }
        public string Thumb { get; set; }
        public int SizeType { get; set; }
        public LowerThirdType Type { get; set; } = LowerThirdType.LogoHeaderText;
        public Point Position { get; set; }
        public double width { get; set; }
        public double DefaultWidth { get; set; }
        public double DefaultHeight { get; set; }

        /// <summary>
        /// The logo: a base64 PNG or an image URI.
        /// </summary>
        public string Logo
        {
            get
            {
                return _Logo;
            }
            set
            {
                _Logo = value;
                if (string.IsNullOrEmpty(value))
                {
                    LogoSource = null;
                }
                else
                {
                    LogoSource = Global.Base64StringToBitmap(value) ?? new BitmapImage(new Uri(value));
                }
                OnProertyChanged("Logo");
            }
        }

        [XmlIgnore]
        public ImageSource LogoSource
        {
            get
            {
                return _LogoSource;
            }
            set
            {
                _LogoSource = value;
                OnProertyChanged("LogoSource");
            }
        }

        public string BGColor
        {
            get
            {
                return _BGColor;
            }
            set
            {
                _BGColor = value;
                OnProertyChanged("BGColor");
            }
        }

        public Visibility LogoVisibility
        {
            get
            {
                return _LogoVisibility;
            }
            set
            {
                _LogoVisibility = value;
                OnProertyChanged("LogoVisibility");
            }
        }

        public Visibility HeaderVisibility
        {
            get
            {
                return _HeaderVisibility;
            }
            set
            {
                _HeaderVisibility = value;
                OnProertyChanged("HeaderVisibility");
            }
        }

        public Visibility TextVisibility
        {
            get
            {
                return _TextVisibility;
            }
            set
            {
                _TextVisibility = value;
                OnProertyChanged("TextVisibility");
            }
        }

        public LowerThridEntityModel Clone()
        {
            return (LowerThridEntityModel)this.MemberwiseClone();
        }
    }
}
