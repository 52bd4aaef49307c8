/*
 * Describes one lower-third style choice: a name, a thumbnail string, the layout type and which of
 * logo, header and text are visible. The visibility setters raise PropertyChanged only when the
 * value changes. Name and Thumb raise it on every assignment. Type raises nothing, so bindings to
 * Type do not update when it is set.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Launcher.Studio.Models.Project
{
    public class LowerThridStyleMode : INotifyPropertyChanged
    {
        private string _Name = null;
        /// <summary>
        /// All three parts start collapsed and the type starts as LogoHeaderText until a caller
        /// sets them.
        /// </summary>
        private Visibility _LogoVisibility = Visibility.Collapsed;
        private Visibility _HeaderVisibility = Visibility.Collapsed;
        private Visibility _TextVisibility = Visibility.Collapsed;

        private string _Thumb = null;

        private LowerThirdType _Type = LowerThirdType.LogoHeaderText;


        public event PropertyChangedEventHandler PropertyChanged;

        public void OnProertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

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

        public Visibility LogoVisibility
        {
            get
            {
                return _LogoVisibility;
            }
            set
            {
                // The equality check stops a notification when the same visibility is assigned
                // again.
                if (_LogoVisibility != value)
                {
                    _LogoVisibility = value;
                    OnProertyChanged("LogoVisibility");
                }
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
                if (_HeaderVisibility != value)
                {
                    _HeaderVisibility = value;
                    OnProertyChanged("HeaderVisibility");
                }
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
                if (_TextVisibility != value)
                {
                    _TextVisibility = value;
                    OnProertyChanged("TextVisibility");
                }
            }
        }
        
        public string Thumb
        {
            get
            {
                return _Thumb;
            }
            set
            {
                _Thumb = value;
                OnProertyChanged("Thumb");
            }
        }

        public LowerThirdType Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }
    }
}
