/*
 * Bindable models for a drive browser: file and folder entries, share entries and their
 * recipients, storage usage, and plain records for a sync and upload cache. Each settable property
 * raises PropertyChanged only when its value actually changes. It also raises the names of
 * computed properties that read it, such as DisplayName from Name or EllipseFillColor from the
 * color index, so bindings refresh together. Computed properties derive text, icon paths and
 * Visibility values on every read and store nothing. Some of them read the shared WebdavLib
 * instance for the current user and base path.
 */
using Launcher.LocalText;
using Launcher.Studio.Common;
using Launcher.Studio.Common.WebDAVClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Launcher.Studio.Models.Drive
{
    /// <summary>
    /// One file or folder row; IsCollection marks folders and selects the icon and prefix values.
    /// </summary>
    public class DriveItemModel : ObservableObject
    {
        private String _Name;
        public String Name {
            get { return _Name; }
            set {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                    // DisplayName is derived from Name, so it is announced here as well.
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public String DisplayName { get {
                // Cuts at the last dot: "report.v2.zip" becomes "report.v2", "readme" is unchanged
                // and ".config" becomes empty; Name must be set before this is read.
                if (Name.Contains("."))
                {
                    return Name.Substring(0, Name.LastIndexOf("."));
                }
                else
                    return Name;
            } }

        private bool _IsLoading;
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                if (_IsLoading != value)
                {
                    _IsLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

        private bool _HasChecked;
        public bool HasChecked
        {
            get { return _HasChecked; }
            set
            {
                if (_HasChecked!= value)
                {
                    _HasChecked = value;
                    OnPropertyChanged("HasChecked");
                }
            }
        }

        private String _FileSize;
        public String FileSize
        {
            get { return _FileSize; }
            set
            {
                if (_FileSize != value)
                {
                    _FileSize = value;
                    OnPropertyChanged("FileSize");
                }
            }
        }

        public Int64? ContentLength { get; set; }

        public String GridIcon
        {
            get
            {
                if (IsCollection)
                {
                    return "pack://application:,,,/StudioResources;component/Images/Drive/folderGridIcon.png";
                }
                else
                {
                    // Extension checks are case-sensitive, so "clip.MP4" and any unlisted type
                    // fall through to the image icon.
                    if (Name.EndsWith(".zip"))
                    {
                        return "pack://application:,,,/StudioResources;component/Images/Drive/zip.png";
                    }
                    else if (Name.EndsWith(".png"))
                    {
                        return "pack://application:,,,/StudioResources;component/Images/Drive/image.png";
                    }
                    else if (Name.EndsWith(".mp4"))
                    {
                        return "pack://application:,,,/StudioResources;component/Images/Drive/video.png";
                    }
                    else
                    {
                        return "pack://application:,,,/StudioResources;component/Images/Drive/image.png";
                    }
                }
            }

        }

        private DateTime _LastModified;
        public DateTime LastModified
        {
            get {
                return _LastModified;
            }
            set {
                if (_LastModified != value)
                {
                    _LastModified = value;
                    OnPropertyChanged("LastModified");
                    // LastModifiedString is computed from this value and announced with it; it is
                    // not re-announced as time passes.
                    OnPropertyChanged("LastModifiedString");
                }
            }
        }

        public String LastModifiedString
        {
            get
            {
                // Measured against the local current time, so LastModified is expected in local
                // time; a future time gives a negative span and the seconds-ago text.
                var timeSpan = DateTime.Now - LastModified;

                // 90 seconds is TotalMinutes 1.5 and gets the one-minute text; 45 minutes prints
                // "45" plus the minutes text; 3 hours 20 minutes rounds 3.33 to "3"; 3.6 days
                // rounds to "4"; four days or more prints the date with en-GB month names whatever
                // the UI culture.
                if (timeSpan.TotalMinutes < 1)
                    return Lang.Drive_SecondsAgo;
                else if (timeSpan.TotalMinutes < 2)
                    return Lang.Drive_AMinuteAgo;
                else if (timeSpan.TotalMinutes < 60)
                    return String.Format(@"{0} {1}", Math.Round(timeSpan.TotalMinutes, 0), Lang.Drive_MinutesAgo);
                else if (timeSpan.TotalHours < 2)
                    return Lang.Drive_AnHourAgo;
                else if (timeSpan.TotalHours < 24)
                    return String.Format(@"{0} {1}", Math.Round(timeSpan.TotalHours), Lang.Drive_HoursAgo);
                else if (timeSpan.TotalDays < 2)
                    return Lang.Drive_ADayAgo;
                else if (timeSpan.TotalDays < 4)
                    return String.Format(@"{0} {1}", Math.Round(timeSpan.TotalDays), Lang.Drive_DaysAgo);
                else
                    return LastModified.ToString("MMM dd, yyyy", CultureInfo.CreateSpecificCulture("en-GB"));
            }

        }

        private bool _IsCollection;
        public bool IsCollection
        {
            get
            {
                return _IsCollection;
            }
            set
            {
                if (_IsCollection != value)
                {
                    _IsCollection = value;
                    OnPropertyChanged("IsCollection");
                    // FolderPrefixVisiblity reads IsCollection, so it is announced alongside it.
                    OnPropertyChanged("FolderPrefixVisiblity");
                }
            }
        }

        private bool _Favorite;
        public bool Favorite
        {
            get
            {
                return _Favorite;
            }
            set
            {
                if (_Favorite != value)
                {
                    _Favorite = value;
                    OnPropertyChanged("Favorite");
                }
            }
        }

        public Visibility FavoriteVisibility
        {
            get
            {
                
                // Hides the favorite control only for the folder whose Href, without a trailing
                // slash, equals the encoded path of a fixed top-level folder under the user's base
                // path; Href must be non-null here.
                var milerelFolder= Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter");
                if (milerelFolder == Href.TrimEnd('/'))
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        private bool _IsEditingItemName;
        public bool IsEditingItemName
        {
            get
            {
                return _IsEditingItemName;
            }
            set
            {
                if (_IsEditingItemName != value)
                {
                    _IsEditingItemName = value;
                    OnPropertyChanged("IsEditingItemName");
                }
            }
        }

        public Visibility FolderPrefixVisiblity
        {
            get
            {
                return IsCollection ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public String Href { get; set; }
        public String ImageSource 
        {
            get
            {
                if (IsCollection)
                    return "pack://application:,,,/StudioResources;component/Images/Drive/folderIcon.png";
                else
                    return "pack://application:,,,/StudioResources;component/Images/Drive/fileIcon.png";
            }
                
        }
        public String OwnerId { get; set; }
        public String OwnerDisplayName { get; set; }
        public String SharedByName
        {
            get
            {
                // Items owned by another user show the owner's display name; the user's own items
                // show the owner id, which then equals the login name.
                if (OwnerId != WebdavLib.Instance.UserName)// Share with from other user
                {
                    return OwnerDisplayName;
                }
                else
                {
                    return OwnerId;
                }
            }
        }


        public Boolean HasShared { get; set; }

        /// <summary>
        /// Starts as the localized private label, read when the object is constructed.
        /// </summary>
        private string _ShareState = Lang.Drive_Private;
        public String ShareState
        {
            get
            {
                return _ShareState;
            }
            set
            {
                if(_ShareState != value)
                {
                    _ShareState = value;
                    OnPropertyChanged("ShareState");
                }
            }
        }
        public Boolean HasSharedMoutType { get; set; }
        public Boolean HasOpenSharedWithContextMenu { get; set; }
        public Boolean HasOpenSharedWithFolderContextMenu { get; set; }

        public Boolean HasOpenSharedWithSubFileContextMenu { get; set; }


    }

    /// <summary>
    /// A drive entry with share metadata; DriveShareWithList starts empty rather than null.
    /// </summary>
    public class DriveShareItem : DriveItemModel
    {
        public String ShareID { get; set; }

        public String ShareType { get; set; }

        public Int64 ShareTimeStamp { get; set; }

        public String RelativePath { get; set; }

        public String ItemType { get; set; }

        public String ShareUrl { get; set; }
        public String ShareWith { get; set; }

        public String ShareWithDisplayName { get; set; }

        public List<DriveShareWith> DriveShareWithList { get; set; } = new List<DriveShareWith>();
    }

    /// <summary>
    /// One share recipient, shown as a colored circle with initials.
    /// </summary>
    public class DriveShareWith : ObservableObject
    {
        private String _ShareWith;
        public String ShareWith
        {
            get
            {
                return _ShareWith;
            }
            set
            {
                if(_ShareWith != value)
                {
                    _ShareWith = value;
                    OnPropertyChanged("ShareWith");
                    // Both name setters announce ShareWithShortName, since it reads either of
                    // them.
                    OnPropertyChanged("ShareWithShortName");
                }
            }
        }

        private String _ShareWithDisplayName;
        public String ShareWithDisplayName
        {
            get
            {
                return _ShareWithDisplayName;
            }
            set
            {
                if (_ShareWithDisplayName != value)
                {
                    _ShareWithDisplayName = value;
                    OnPropertyChanged("ShareWithDisplayName");
                    OnPropertyChanged("ShareWithShortName");
                }
            }
        }

        private int _EllipseFillColorIndex;
        /// <summary>
        /// Palette indexed by EllipseFillColorIndex; any index outside 0 to 2 uses the first color.
        /// </summary>
        String[] EllipseColorList = new String[]{ "#9CCFC0", "#CF9C9C", "#9CA1CF" };

        public int EllipseFillColorIndex
        {
            get
            {
                return _EllipseFillColorIndex;
            }
            set
            {
                if(_EllipseFillColorIndex != value)
                {
                    _EllipseFillColorIndex = value;
                    OnPropertyChanged("EllipseFillColorIndex");
                    OnPropertyChanged("EllipseFillColor");
                }
            }
        }

        public String EllipseFillColor
        {
            get
            {
                if (EllipseFillColorIndex >= 0 && EllipseFillColorIndex < EllipseColorList.Length)
                {
                    return EllipseColorList[EllipseFillColorIndex];
                }
                else
                    return EllipseColorList[0];
            }
            
        }

        public String ShareWithShortName
        {
            get
            {
                // Initials come from the display name when present, otherwise from the first
                // letter of ShareWith: "ab cd ef" gives "ACE", cut to "AC"; "ab" gives "A"; with
                // no display name, ShareWith "xy" gives "X".
                if(String.IsNullOrEmpty(ShareWithDisplayName))
                {
                    if(String.IsNullOrEmpty(ShareWith) || ShareWith.Length < 1)
                    {
                        return String.Empty;
                    }

                    return ShareWith.Substring(0, 1).ToUpper();
                }
                else
                {
                    String displayNameShortName = String.Empty;
                    // RemoveEmptyEntries makes runs of spaces count as a single separator.
                    String[] items = ShareWithDisplayName.Split(new string[]{" "}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in items)
                    {
                        displayNameShortName += item.Substring(0, 1);
                    }

                    if(displayNameShortName.Length == 1)
                    {
                        return displayNameShortName.ToUpper();
                    }
                    else
                    {
                        return displayNameShortName.Substring(0, 2).ToUpper();
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Storage usage for one account; both byte counts feed the summary text, and UsedSpace also
    /// feeds the percentage.
    /// </summary>
    public class DriveSpaceModel : ObservableObject
    {
        private Int64 _UsedSpace;
        public Int64 UsedSpace
        {
            get { return _UsedSpace; }
            set { 
                if(_UsedSpace != value)
                {
                    _UsedSpace = value;
                    // Only the derived names are raised here, not UsedSpace itself.
                    OnPropertyChanged("DriveSpaceInfo");
                    OnPropertyChanged("UsedSpacePercent");
                }}
        }

        private Int64 _TotalSpace;
        public Int64 TotalSpace
        {
            get { return _TotalSpace; }
            set
            {
                if (_TotalSpace != value)
                {
                    _TotalSpace = value;
                    OnPropertyChanged("DriveSpaceInfo");
                }
            }
        }

        public String DriveSpaceInfo
        {
            get
            {
                // Used bytes are shown in megabytes to one decimal and total bytes in whole
                // gigabytes: 1,572,864 used and 5,368,709,120 total give 1.5 and 5.
                return String.Format(Lang.Drive_SpaceInfo,
                    Math.Round(UsedSpace * 1.0 / 1048576, 1),
                    Math.Round(TotalSpace * 1.0 / 1073741824,0)
                    );
            }
        }

        public double UsedSpacePercent
        {
            get
            {
                // A zero total returns 0 instead of the infinity or NaN that double division would
                // give; otherwise 250 used of 1,000 gives 25.
                if(TotalSpace == 0)
                {
                    return 0;
                }

                return UsedSpace * 100.0 / TotalSpace;
            }
        }

        /// <summary>
        /// Hidden until a caller sets it.
        /// </summary>
        Visibility _SpaceInfoVisiblity = Visibility.Collapsed;
        public Visibility SpaceInfoVisiblity
        {
            get
            {
                return _SpaceInfoVisiblity; 
            }
            set
            {
                SetProperty(ref _SpaceInfoVisiblity, value, "SpaceInfoVisiblity");
            }
            
        }
    }

    /// <summary>
    /// Cache record pairing a list of per-item sync entries with upload times keyed by a string.
    /// </summary>
    public class DriveItemsCacheInfo
    {
        public List<DriveItemSyncInfo> SyncItemsInfo { get; set; } = new List<DriveItemSyncInfo>();
        public Dictionary<String, DateTime> UploadItemsInfo { get; set; } = new Dictionary<string, DateTime>();
    }

    public class DriveItemSyncInfo
    {
        public Int64 FileId { get; set; }
        public String DisplayName { get; set; }
        public DateTime? LastModified { get; set; }
        public String LocalItemID { get; set; }

        public EnumSyncItemType SyncItemType { get; set; }

        /// <summary>
        /// Lets a record be created empty and filled through its setters.
        /// </summary>
        public DriveItemSyncInfo()
        {

        }

        /// <summary>
        /// Copies each argument into the matching property; lastModified may be null.
        /// </summary>
        public DriveItemSyncInfo(Int64 fileId, String displayName, DateTime? lastModified, String localItemID, EnumSyncItemType syncItemType)
        {
            FileId = fileId;
            DisplayName = displayName;  
            LastModified = lastModified;
            LocalItemID = localItemID;
            SyncItemType = syncItemType;
        }

    }
}
