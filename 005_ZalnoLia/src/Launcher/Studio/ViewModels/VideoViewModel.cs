/*
 * Holds the playback display state for one video entity: the entity itself, the current and total
 * time strings, and the slider position and maximum. Each setter goes through SetProperty to raise
 * change notifications. Both time strings fall back to "00:00" when read empty.
 */
using System;
using System.ComponentModel;
using Launcher.Studio.Common;

namespace Launcher.Studio.ViewModels
{
    public class VideoViewModel:ObservableObject
    {
        public VideoViewModel(Launcher.Studio.Models.Project.VideoEntityModel model)
        {
            _video = model;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        private Launcher.Studio.Models.Project.VideoEntityModel _video;
        public Launcher.Studio.Models.Project.VideoEntityModel Video
        {
            get { return _video; }
            set
            {
                SetProperty(ref _video, value);
            }
        }

        private string _timeSpan ;
        public string TimeSpan
        {
            get { 
                // A null or empty value is replaced with "00:00" when read, so a binding never
                // shows a blank time. Setting "" also reads back as "00:00", and the getter stores
                // that default without raising a notification.
                if(string.IsNullOrEmpty(_timeSpan))
                    _timeSpan = "00:00";

                return _timeSpan; 
            }
            set
            {
                SetProperty(ref _timeSpan, value);
            }
        }


        /// <summary>
        /// Position and maximum are plain doubles, and nothing here keeps SliderPos between 0 and
        /// SliderMax.
        /// </summary>
        private double _sliderPos;

        public double SliderPos
        {
            get { return _sliderPos; }
            set {
                SetProperty(ref _sliderPos , value);
            }
        }

        private double _sliderMax;

        public double SliderMax
        {
            get { return _sliderMax; }
            set {
                SetProperty(ref _sliderMax, value);
            }
        }

        private string _totalTime;

        public string TotalTime
        {
            get {
                // Same lazy "00:00" default as TimeSpan, written into the field on first empty
                // read.
                if (string.IsNullOrEmpty(_totalTime))
                    _totalTime = "00:00";

                return _totalTime; 
            }
            set {
                SetProperty(ref _totalTime, value);
            }
        }

    }
}
