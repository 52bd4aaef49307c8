/*
 * Describes one layer of a project view for data binding and XML serialization. It stores the
 * layer's view id, type name, lock and visibility flags and view object, and derives a localized
 * LayerName and ToolTip from them. UI updates go through fire, which raises PropertyChanged.
 * Setting Description fires both Description and ToolTip, and refreshLanguage fires LayerName so
 * bound text is re-read after a language change.
 */
using Launcher.LocalText;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.Views;
using Launcher.Studio.Views.Interface;
using StudioResources.UserControls;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Launcher.Studio.ViewModels
{
    /// <summary>
    /// XmlInclude registers these entity types with XmlSerializer so that they can be written and
    /// read in object-typed members such as ViewObject.
    /// </summary>
    [XmlInclude(typeof(Launcher.Studio.Models.Project.ImageEntityModel))]
    [XmlInclude(typeof(StickyEntityModel))]
    [XmlInclude(typeof(LowerThridEntityModel))]
    [XmlInclude(typeof(Launcher.Studio.Models.Project.VideoEntityModel))]
    [XmlInclude(typeof(Launcher.Studio.Models.Project.ImageEntityModel))]
    public class LayerInfo : INotifyPropertyChanged
    {
        public LayerInfo()
        {

        }

        public Guid ViewID { get; set; }
        /// <summary>
        /// Holds the name of a ViewType member as a string, and LayerName compares it against
        /// ViewType.ToString() values.
        /// </summary>
        public string TypeOfLayer { get; set; }
        public bool IsLock { get; set; }
        public bool IsVisable { get; set; }
        public object ViewObject { get; set; }
        public bool IsShareScreen { get; set; }
        public bool IsGoogleSlide { get; set; }
        public bool IsGif { get; set; }
        public string LayerName
        {
            get
            {
                // Background layers read as Google Slides or PowerPoint depending on
                // IsGoogleSlide. Share layers read as monitor or application depending on
                // IsShareScreen. An unmatched type gives an empty name.
                if (TypeOfLayer == ViewType.BackgroundView.ToString())
                {
                    if (IsGoogleSlide) return Lang.Home_menu_GoogleSlides; else return Lang.Layer_typePowerPoint;
                }
                else if (TypeOfLayer == ViewType.ImageView.ToString())
                {
                    return Lang.Layer_typePicture;
                }
                else if (TypeOfLayer == ViewType.LowerThirdView.ToString())
                {
                    return Lang.Layer_typeLowerThird;
                }
                else if (TypeOfLayer == ViewType.ShareView.ToString())
                {
                    if (IsShareScreen) return Lang.Layer_typeMonitor; else return Lang.Layer_typeApplication;
                }
                else if (TypeOfLayer == ViewType.StickyNoteView.ToString())
                {
                    return Lang.Layer_typeSticky;
                }
                else if (TypeOfLayer == ViewType.StickyNoteView.ToString())
                {
                    return Lang.Text;
                }
                else if (TypeOfLayer == ViewType.VideoView.ToString())
                {
                    return Lang.Layer_typeVideo;
                }
                else
                    return string.Empty;

            }
            // Assigned values are discarded, and the name is always recomputed from TypeOfLayer
            // and the flags.
            set { }
        }

        string _Description = null;

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
                fire("Description");
                fire(nameof(ToolTip));
            }
        }

        public string ToolTip
        {
            get
            {
                // An empty or null Description falls back to the localized layer name.
                if (!String.IsNullOrEmpty(Description))
                    return Description;
                else
                    return LayerName;
            }
        }

        public void refreshLanguage()
        {
            fire("LayerName");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void fire(string propertyName)
        {
            // With no subscribers this does nothing. The name string is passed through unchecked.
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

    }

}
