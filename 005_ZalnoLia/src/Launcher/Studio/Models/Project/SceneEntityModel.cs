/*
 * Serializable, bindable model of one studio scene: name and thumbnails, persona layout and video
 * effects, avatar settings, and child lists of stickies, videos and a lower third. Most setters
 * notify bindings through SetProperty or OnPropertyChanged. Effect setters then push the value to
 * the AudioVideoViewModel singleton and raise PersonaCaptureEvent (which also restarts the global
 * thumbnail timer) and PersonaSaveProjectEvent, except while Global.IsSelecting is set, so loading
 * a selected scene's values triggers no capture or save. Thumbnail paths are built from
 * SceneLocation, which is not persisted and must be assigned before ThumbPath, SmallThumbPath or
 * ThumbImageSource are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PresenterAvatar.ViewModels;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using Launcher.LocalText;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels.SettingsViewModels;
using StudioResources.UserControls;
using System.Windows.Media.Imaging;

namespace Launcher.Studio.Models.Project
{
    /// <summary>
    /// NonSerialized fields and XmlIgnore properties hold runtime-only state (cached bitmap,
    /// resolved paths, notes, display sizes, edit mode) that is not written with the scene.
    /// </summary>
    [Serializable]
    public class SceneEntityModel : ObservableObject
    {
        [XmlIgnore]
        public Point stickyDefaultPosition { get; set; } = new Point(20, 20);
        /// <summary>
        /// Static and reassigned by every constructor, so all instances share one controller; the
        /// effect setters below call it without a null check.
        /// </summary>
        private static AudioVideoViewModel VideoAudioController;
        /// <summary>
        /// Static and not const: the constructor may overwrite it, which changes the fallback used
        /// by PersonaHeightDisplay for every instance afterwards.
        /// </summary>
        private static double DEFAULT_PERSONA_WIDTH = 205;
        private static double DEFAULT_PERSONA_HEIGHT = 115.35;
        private const double DEFAULT_PERSONA_SCALE_VALUE = 15;
        private const double MAX_PERSONA_SCALE_VALUE = 20;
        private const double MIN_PERSONA_SCALE_VALUE = 5;
        private Guid _id;
        private int _index;
        private string _sceneName;
        private string _thumb;
        [NonSerialized] private BitmapSource _ThumbImageSource;
        [NonSerialized] private string _thumbPath;
        private string _smallThumb;
        [NonSerialized] private string _smallThumbPath;
        private EnumAspectRatio _AspectRatio;
        private bool _IsDisabled;
        [NonSerialized] private bool _isEditSceneName;

        private List<ShareItemEntity> _ShareItemList;

        [NonSerialized] private string _notes;

        // Multipanel Properties
        private bool _showPersona;
        private PERSONA_POSITION _position;
        private Thickness _personaMarginLoc;
        [NonSerialized] private Thickness _orgPersonaMarginLoc;
        /// <summary>
        /// Field initializers run before the constructor body, so this takes DEFAULT_PERSONA_HEIGHT
        /// as it stood before this instance's constructor could change it.
        /// </summary>
        private double _personaHeight = DEFAULT_PERSONA_HEIGHT;
        private double _personaWidth = DEFAULT_PERSONA_WIDTH;

        [NonSerialized]
        private double _personaHeightDisplay;
        /// <summary>
        /// Display width starts at the default width, while display height starts at 0 and its
        /// getter substitutes the default on first read.
        /// </summary>
        [NonSerialized] private double _personaWidthDisplay = DEFAULT_PERSONA_WIDTH;
        private string _personaResizeVersion = string.Empty;
        /// <summary>
        /// Getter replaces any value of 0 or less with 50, so a model deserialized with 0 reports
        /// 50.
        /// </summary>
        private int _personaSize = 115;
        private int _transparentLevel;
        private bool _isGrayScale;
        private bool _isMirror;
        private bool _isMultiple;
        private bool _isEnableMultiple;
        private bool _isAutoGE;
        private bool _isDisableChair;
        private double _scaleView = 1;

        private List<StickyEntityModel> _stickyModelList;
        private LowerThridEntityModel _lowerThirdModel;
        private List<VideoEntityModel> _videoItemList;
        private bool _isShowBackground = false;
        private bool _isShowAvatar;
        private string _avatarModelPath = string.Empty;
        private AvatarAdjustment _avatarAdjustment;
        private AvatarActionInfo _avatarActionInfo;
        private bool _isCopyAvatar = true;

        /// <summary>
        /// Localized menu labels captured at construction; OnSubscribeGlobalEvent refreshes them
        /// when the language changes.
        /// </summary>
        private string _DeleteText = Lang.DeleteText;
        private string _Rename = Lang.Rename;
        private string _Duplicate = Lang.Duplicate;
        [NonSerialized] private bool _CanDeleteByKey = false;
        private double _RenderDistanceY = 0;
        private double _RenderDistanceX = 0;
        private double _DraggingScale = 1;
        private bool isShareScene = false;
        [NonSerialized] private double _PersonaResizeDelta = 1.0;

        [XmlIgnore]
        private bool IsAvatarNotifyEvent { get; set; } = true;
        
        /// <inheritdoc />
        public SceneEntityModel()
        {
            VideoAudioController = AudioVideoViewModel.Instance;
            // Goes through the setter, so construction raises PresetPosition and, unless
            // Global.IsSelecting is set, restarts the thumbnail timer; the instance events have no
            // subscribers yet at this point.
            Position = PERSONA_POSITION.BOTTOM_RIGHT;
            // Example: with RecommendFPS 10 the static default height becomes 168.75, so a later
            // PersonaHeightDisplay left at 0 reads 168.75 instead of 115.35.
            if (Settings.Default.RecommendFPS < 15)
                DEFAULT_PERSONA_HEIGHT = 168.75;

            // Camera framing for the avatar comes from the studio default settings, so each new
            // scene starts from the same configured view.
            var avatarCameraPosition = new AvatarCameraPosition()
            {
                CameraWidth = Settings.Default.AvatarCameraWidthStudioDefault,
                CameraHeight = Settings.Default.AvatarCameraHeightStudioDefault,
                CameraZoom = Settings.Default.AvatarCameraZoomStudioDefault
            };
            AvatarAdjustment = new AvatarAdjustment()
            {
                AdjustType = AvatarAdjustmentType.All,
                CameraPosition = avatarCameraPosition,
                MouthSensitivity = Settings.Default.AvatarMouthSensitivityStudioDefault,
                EnableHandTracking = Settings.Default.AvatarEnableHandTrackingStudioDefault,
                LipSyncMicIndex = Settings.Default.AvatarLipSyncMicIndexStudioDefault,
                AutoAdjustHeightZoom = Settings.Default.AutoAvatarHeightZoomStudioDefault,
                EnableEyeTracking = Settings.Default.AvatarEnableEyeTrackingStudioDefault
            };

            // Starts with empty action states and zero duration, meaning no avatar action is
            // queued.
            AvatarActionInfo = new AvatarActionInfo()
            {
                AvatarActionState = "",
                AvatarActionDuration = 0,
                DefaultIdleAvatarActionState = ""
            };
        }

        /// <summary>
        /// Ignores null arguments and every command other than LanguageChanged; on a language
        /// change it reassigns the three labels so bound menus show the new language.
        /// </summary>
        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            if (args != null)
            {
                if (args.CommandType == EnumCommandType.LanguageChanged)
                {
                    Rename = Lang.Rename;
                    Duplicate = Lang.Duplicate;
                    DeleteText = Lang.DeleteText;
                }
            }
        }

        public Guid ID
        {
            get { return _id; }
            set
            {
                _id = value;
                SetProperty(ref _id, value);
            }
        }

        /// <summary>
        /// Notifies only when the value differs.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    SetProperty(ref _index, value);
                }
            }
        }

        /// <summary>
        /// While the name is being edited, a blank entry is stored briefly and then reverted;
        /// outside edit mode any value, blank included, is accepted as is.
        /// </summary>
        public string SceneName
        {
            get { return _sceneName; }
            set
            {
                if (IsEditSceneName)
                {
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        // Kept so the background task can restore the last good name.
                        var oldName = _sceneName;
                        // The blank value is stored first so the binding reflects what was typed
                        // before it is reverted.
                        SetProperty(ref _sceneName, value);
                        // The scene is passed as task state; the restore runs on a worker thread
                        // so the setter returns immediately.
                        System.Threading.Tasks.Task.Factory.StartNew((sceneEntityModel) =>
                        {
                            // Waits 100 ms so the blank value settles in the binding before the
                            // old name is set back through the setter, which then takes the
                            // non-blank branch.
                            System.Threading.Thread.Sleep(100);
                            ((SceneEntityModel) sceneEntityModel).SceneName = oldName;
                            // The message box is a UI element, so it is shown through the
                            // application dispatcher rather than on the worker thread.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                PresenterMessageBox.Show(Global.GetWindow("Milerel Presenter Studio"), Lang.Rename_SceneName_failed,
                                    Lang.SceneNameEmpty,
                                    Lang.OkayText);
                            });
                        }, this);
                    }
                    else
                    {
                        SetProperty(ref _sceneName, value);
                    }
                }
                else
                {
                    SetProperty(ref _sceneName, value);
                }
            }
        }

        /// <summary>
        /// ThumbPath is derived from this field, so its notification is raised as well.
        /// </summary>
        public string Thumb
        {
            get { return _thumb; }
            set
            {
                SetProperty(ref _thumb, value);
                OnPropertyChanged("ThumbPath");
            }
        }

        public string DeleteText
        {
            get
            {
                // A null here, for instance after one is assigned, falls back to the current
                // localized text and is stored, so the getter never returns null; the same pattern
                // applies to Rename and Duplicate.
                if (_DeleteText == null)
                {
                    _DeleteText = Lang.DeleteText;
                }

                return _DeleteText;
            }
            set { SetProperty(ref _DeleteText, value); }
        }

        public string Rename
        {
            get
            {
                if (_Rename == null)
                {
                    _Rename = Lang.Rename;
                }

                return _Rename;
            }
            set { SetProperty(ref _Rename, value); }
        }

        public string Duplicate
        {
            get
            {
                if (_Duplicate == null)
                {
                    _Duplicate = Lang.Duplicate;
                }

                return _Duplicate;
            }
            set { SetProperty(ref _Duplicate, value); }
        }
        
        /// <summary>
        ///     Binding bitmap image source
        /// </summary>
        [XmlIgnore]
        public BitmapSource ThumbImageSource
        {
            // Loads the bitmap from SmallThumbPath, not ThumbPath, once and caches it; while the
            // path is empty or the file is missing the cache stays null and the next read tries
            // again.
            get
            {
                try
                {
                    if (_ThumbImageSource == null && !String.IsNullOrEmpty(SmallThumbPath) && File.Exists(SmallThumbPath))
                    {
                        BitmapImage bitmapImage = null;

                        if (File.Exists(SmallThumbPath))
                        {
                            // The file is read fully into memory first, so the thumbnail file is
                            // not left open while the bitmap exists.
                            using (MemoryStream stream =
                                new MemoryStream(File.ReadAllBytes(SmallThumbPath)))
                            {
                                bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.StreamSource = stream;
                                // OnLoad decodes all pixels during EndInit, which lets the stream
                                // be disposed right after.
                                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                bitmapImage.EndInit();
                                // Freezing makes the bitmap read-only and usable from threads
                                // other than the one that created it.
                                bitmapImage.Freeze();

                                stream.Close();
                            }
                        }

                        _ThumbImageSource = bitmapImage;
                    }
                }
                catch (Exception ex)
                {
                    // A load failure is only logged; the getter then returns whatever was cached,
                    // usually null.
                    Global.LogError(string.Format("Init ThumbImageSource failed, path:{0}, error:{1} ", SmallThumbPath, ex.ToString()));
                }

                return _ThumbImageSource;
            }
            // Setting null clears the cache so the next read reloads from disk; changing
            // SmallThumb alone does not reset it.
            set
            {
                _ThumbImageSource = value;
                OnPropertyChanged("ThumbImageSource");
            }
        }

        [XmlIgnore]
        public string ThumbPath
        {
            get
            {
                // A scene without a thumbnail gets a null path instead of the bare SceneLocation.
                if (_thumb == null)
                    return null;

                // Example: SceneLocation "C:\p\s1" and thumb "t.png" give "C:\p\s1\t.png";
                // Path.Combine throws if SceneLocation is null and returns the thumb alone if it
                // is rooted.
                return Path.Combine(SceneLocation, _thumb);
            }
        }

        [XmlIgnore]
        public bool CanDeleteByKey
        {
            get { return _CanDeleteByKey; }
            set { _CanDeleteByKey = value; }
        }

        public string SmallThumb
        {
            get { return _smallThumb; }
            set
            {
                SetProperty(ref _smallThumb, value);
                OnPropertyChanged("SmallThumbPath");
            }
        }

        [XmlIgnore]
        public string SmallThumbPath
        {
            get
            {
                if (_smallThumb == null)
                    return null;

                // Same rule as ThumbPath, using the small thumbnail name; ThumbImageSource reads
                // its file from this path.
                return Path.Combine(SceneLocation, _smallThumb);
            }
        }

        /// <summary>
        /// Not serialized, so the loader must set it after reading the scene; every thumbnail path
        /// depends on it.
        /// </summary>
        [XmlIgnore]
        public string SceneLocation { get; set; }

        public EnumAspectRatio AspectRatio
        {
            get { return _AspectRatio; }
            set
            {
                if (_AspectRatio != value)
                {
                    SetProperty(ref _AspectRatio, value);
                }
            }
        }

        public string OriginalFileName { get; set; }

        public bool IsDisabled
        {
            get { return _IsDisabled; }
            set
            {
                if (_IsDisabled != value)
                {
                    SetProperty(ref _IsDisabled, value);
                }
            }
        }

        [XmlIgnore]
        public bool IsEditSceneName
        {
            get { return _isEditSceneName; }
            set
            {
                // Raises the save event on every assignment, entering or leaving edit mode, and is
                // not gated by Global.IsSelecting.
                SetProperty(ref _isEditSceneName, value);
                OnPersonaSaveProjectEvent();
            }
        }

        [XmlIgnore]
        public DateTime LastModifyTime { get; set; }

        public bool IsDragging { get; set; }


        /// <summary>
        /// The render distances and DraggingScale notify only when the value differs.
        /// </summary>
        public double RenderDistanceY
        {
            get { return _RenderDistanceY; }
            set
            {
                if (_RenderDistanceY != value)
                {
                    _RenderDistanceY = value;
                    OnPropertyChanged("RenderDistanceY");
                }
            }
        }

        public double RenderDistanceX
        {
            get { return _RenderDistanceX; }
            set
            {
                if (_RenderDistanceX != value)
                {
                    _RenderDistanceX = value;
                    OnPropertyChanged("RenderDistanceX");
                }
            }
        }

        public double DraggingScale
        {
            get { return _DraggingScale; }
            set
            {
                if (_DraggingScale != value)
                {
                    _DraggingScale = value;
                    OnPropertyChanged("DraggingScale");
                }
            }
        }

        public int PageIndex { get; set; }

        public double PageHeight { get; set; }

        /// <summary>
        /// Plain flag with no change notification.
        /// </summary>
        public bool IsShareScene
        {
            get { return isShareScene; }
            set { isShareScene = value; }
        }

        /// <summary>
        /// Lazily creates an empty list, so readers never get null even after null is assigned;
        /// StickyModelList and VideoItemList follow the same rule.
        /// </summary>
        public List<ShareItemEntity> ShareItemList
        {
            get
            {
                if (_ShareItemList == null)
                {
                    _ShareItemList = new List<ShareItemEntity>();
                }

                return _ShareItemList;
            }
            set { _ShareItemList = value; }
        }

        [XmlIgnore]
        public string Notes
        {
            get { return _notes; }
            set
            {
                // Notes are runtime-only; the save event is suppressed while Global.IsOpening is
                // set, so filling notes during load does not trigger a save.
                SetProperty(ref _notes, value);
                if (!Global.IsOpening)
                {
                    OnPersonaSaveProjectEvent();
                }
            }
        }

        public bool IsFromGoogleSlides { get; set; }
        public string NotesForSaved { get; set; }

        #region Multipanel Properties

        /// <summary>
        /// Runs its side effects only on a real change: the ShowPersona persona event, then
        /// UpdatePersonaCapture.
        /// </summary>
        public bool ShowPersona
        {
            get { return _showPersona; }
            set
            {
                if (_showPersona != value)
                {
                    SetProperty(ref _showPersona, value);
                    OnPersonaEvent("ShowPersona");
                    UpdatePersonaCapture();
                }
            }
        }

        /// <summary>
        /// No equality check, so assigning the same position still raises PresetPosition and,
        /// outside selection, capture and save.
        /// </summary>
        public PERSONA_POSITION Position
        {
            get { return _position; }
            set
            {
                SetProperty(ref _position, value);
                OnPersonaEvent("PresetPosition");
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();
                }
            }
        }

        /// <summary>
        /// Assigns without a change check and goes straight to notification, capture and save;
        /// OrgPersonaMarginLoc is a plain runtime copy with no side effects.
        /// </summary>
        public Thickness PersonaMarginLoc
        {
            get { return _personaMarginLoc; }
            set
            {
                _personaMarginLoc = value;
                OnPropertyChanged("PersonaMarginLoc");
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();
                }
            }
        }

        [XmlIgnore]
        public Thickness OrgPersonaMarginLoc
        {
            get { return _orgPersonaMarginLoc; }
            set { _orgPersonaMarginLoc = value; }
        }

        [XmlIgnore]
        public double PersonaResizeDelta
        {
            get { return _PersonaResizeDelta; }
            set { _PersonaResizeDelta = value; }
        }

        /// <summary>
        /// Setting either size goes through UpdateViewScale, which reassigns both display sizes;
        /// each display setter raises PresetPosition, and the height one also raises capture and
        /// save outside selection.
        /// </summary>
        public double PersonaWidth
        {
            get { return _personaWidth; }
            set
            {
                _personaWidth = value;
                OnPropertyChanged("PersonaWidth");
                UpdateViewScale(_scaleView);
            }
        }

        public double PersonaHeight
        {
            get { return _personaHeight; }
            set
            {
                _personaHeight = value;
                OnPropertyChanged("PersonaHeight");
                UpdateViewScale(_scaleView);
            }
        }

        [XmlIgnore]
        public double PersonaWidthDisplay
        {
            get { return _personaWidthDisplay; }
            set
            {
                _personaWidthDisplay = value;
                OnPropertyChanged("PersonaWidthDisplay");
                OnPersonaEvent("PresetPosition");
            }
        }

        [XmlIgnore]
        public double PersonaHeightDisplay
        {
            get
            {
                // Example: a fresh instance whose display height was never set reads 115.35, or
                // 168.75 once the low-FPS default applied, and keeps that value.
                if (_personaHeightDisplay == 0)
                    _personaHeightDisplay = DEFAULT_PERSONA_HEIGHT;
                return _personaHeightDisplay;
            }
            set
            {
                _personaHeightDisplay = value;
                OnPropertyChanged("PersonaHeightDisplay");
                OnPersonaEvent("PresetPosition");
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();
                }  }
        }

        public string PersonaResizeVersion
        {
            get { return _personaResizeVersion; }
            set { _personaResizeVersion = value; }
        }

        public int PersonaSize
        {
            get
            {
                if (_personaSize <= 0)
                {
                    _personaSize = 50;
                }

                return _personaSize;
            }
            set
            {
                SetProperty(ref _personaSize, value);
                // Publishes the raw value, even 0 or less, and does so whether or not a scene is
                // being selected; only capture and save are gated.
                Global.Publish(new GlobalEventArgs(EnumCommandType.ResizePersona, value));
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();
                }  }
        }

        /// <summary>
        /// Copies the stored sizes unchanged into the display sizes, so both display setters run in
        /// turn, width first.
        /// </summary>
        public void UpdateViewScale(double value)
        {
            _scaleView = value;
            PersonaWidthDisplay = PersonaWidth * 1;
            PersonaHeightDisplay = PersonaHeight * 1;
        }

        public int TransparentLevel
        {
            get { return _transparentLevel; }
            set
            {
                // Returns before any side effect when the level is unchanged, which also ends the
                // call chain started by IsGrayScale.
                if (value == _transparentLevel) return;

                // Transparency and grayscale exclude each other. Example: with grayscale on,
                // setting 5 first sets IsGrayScale false, whose setter leaves the level at 0, and
                // then stores 5.
                if (IsGrayScale && value > 0)
                {
                    IsGrayScale = false;
                }
                SetProperty(ref _transparentLevel, value);
                VideoAudioController.SetTransparentLevel(value);
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();                                
                }  }
        }

        public bool IsGrayScale
        {
            get { return _isGrayScale; }
            set
            {
                // Turning grayscale on resets a non-zero level to 0 through its setter, which
                // pushes 0 to the controller and raises capture and save once more before
                // grayscale is stored.
                if ((TransparentLevel != 0) && (value)) { TransparentLevel = 0; }
                SetProperty(ref _isGrayScale, value);
                VideoAudioController.SetGrayScale(value);
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();                                
                }  }
        }

        /// <summary>
        /// This setter and the other effect flags below have no equality check, so re-assigning the
        /// same value still reaches the controller and raises capture and save.
        /// </summary>
        public bool IsShowBackground
        {
            get { return _isShowBackground; }
            set
            {
                SetProperty(ref _isShowBackground, value);
                VideoAudioController.SetShowBackground(value);
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();
                }
            }
        }

        public bool IsMirror
        {
            get { return _isMirror; }
            set
            {
                SetProperty(ref _isMirror, value);
                VideoAudioController.SetMirror(value);
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();                                
                }  }
        }

        public bool IsMultiple
        {
            get { return _isMultiple; }
            set
            {
                SetProperty(ref _isMultiple, value);
                VideoAudioController.SetMultiple(value);
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();                                
                }  }
        }

        public bool IsEnableMultiple
        {
            get { return _isEnableMultiple; }
            set
            {
                // Unlike the neighbouring flags, this one is not pushed to the controller; it only
                // notifies and raises capture and save.
                SetProperty(ref _isEnableMultiple, value);
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();
                }  }
        }

        public bool IsAutoGE
        {
            get { return _isAutoGE; }
            set
            {
                SetProperty(ref _isAutoGE, value);
                VideoAudioController.SetAutoGE(value);
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();                                
                }  }
        }

        public bool IsDisableChair
        {
            get { return _isDisableChair; }
            set
            {
                SetProperty(ref _isDisableChair, value);
                VideoAudioController.SetDisableChair(value);
                if (!Global.IsSelecting)
                {
                    OnPersonaCaptureEvent();
                    OnPersonaSaveProjectEvent();                                
                }  }
        }

        /// <summary>
        /// The string argument names what changed; the values used here are "ShowPersona",
        /// "PresetPosition" and "ShowAvatar".
        /// </summary>
        public virtual void OnPersonaEvent(string e)
        {
            var handler = PersonaEvent;
            handler?.Invoke(this, e);
        }

        public virtual void OnPersonaSaveProjectEvent()
        {
            var handler = PersonaSaveProjectEvent;
            handler?.Invoke(this, null);
        }

        /// <summary>
        /// Besides raising the event, stops and starts the global thumbnail timer, so each change
        /// begins the timer again.
        /// </summary>
        public virtual void OnPersonaCaptureEvent()
        {
            var handler = PersonaCaptureEvent;
            handler?.Invoke(this, null);
            Global.StopGetThumbnailTimer();
            Global.StartGetThumbnailTimer();
        }

        public event EventHandler<string> PersonaEvent;
        public event EventHandler PersonaSaveProjectEvent;
        public event EventHandler PersonaCaptureEvent;

        #endregion

        #region Studio Item Entity

        public List<StickyEntityModel> StickyModelList
        {
            get
            {
                if (_stickyModelList == null)
                {
                    _stickyModelList = new List<StickyEntityModel>();
                }

                return _stickyModelList;
            }
            set { _stickyModelList = value; }
        }

        public LowerThridEntityModel LowerThirdModel
        {
            get { return _lowerThirdModel; }
            set { _lowerThirdModel = value; }
        }

        public List<VideoEntityModel> VideoItemList
        {
            get
            {
                if (_videoItemList == null)
                {
                    _videoItemList = new List<VideoEntityModel>();
                }

                return _videoItemList;
            }
            set { _videoItemList = value; }
        }

        /// <summary>
        /// Returns early on no change. The notification is raised through SetProperty and again
        /// explicitly, before the events that follow.
        /// </summary>
        public bool IsShowAvatar
        {
            get { return _isShowAvatar; }
            set
            {
                if (_isShowAvatar == value)
                    return;

                SetProperty(ref _isShowAvatar, value);
                OnPropertyChanged("IsShowAvatar");

                if (IsAvatarNotifyEvent)
                {
                    OnPersonaEvent("ShowAvatar");
                }

                // Turning the avatar on while the persona is hidden and a camera name is set
                // switches the persona on; that setter runs UpdatePersonaCapture even when
                // notifications are suppressed.
                if (value && !ShowPersona && !string.IsNullOrEmpty(AudioVideoViewModel.Instance.CameraName))
                {
                    ShowPersona = true;
                }
                else
                {
                    // Otherwise, including when the avatar is turned off, the capture refresh runs
                    // only if notifications are enabled.
                    if (IsAvatarNotifyEvent)
                    {                    
                        UpdatePersonaCapture();
                    }
                }
            }
        }

        public string AvatarModelPath
        {
            get { return _avatarModelPath; }
            set
            {
                _avatarModelPath = value;
                OnPropertyChanged("AvatarModelPath");
            }
        }

        public AvatarAdjustment AvatarAdjustment
        {
            get { return _avatarAdjustment; }
            set
            {
                _avatarAdjustment = value;
                OnPropertyChanged("AvatarAdjustment");
            }
        }

        public AvatarActionInfo AvatarActionInfo
        {
            get { return _avatarActionInfo; }
            set
            {
                _avatarActionInfo = value;
                OnPropertyChanged("AvatarActionInfo");
            }
        }

        public bool IsCopyAvatar
        {
            get { return _isCopyAvatar; }
            set
            {
                _isCopyAvatar = value;
                OnPropertyChanged("IsCopyAvatar");
            }
        }

        /// <summary>
        /// Raises capture outside selection; then, only if the persona or avatar is visible, starts
        /// the persona and republishes its position and size, where the size getter turns a value
        /// of 0 or less into 50.
        /// </summary>
        public void UpdatePersonaCapture()
        {
            if (!Global.IsSelecting)
            {
                OnPersonaCaptureEvent();
            }

            if (ShowPersona || IsShowAvatar)
            {
                Global.StartPersonaEvent?.Invoke(null, null);
                Global.Publish(new GlobalEventArgs(EnumCommandType.SetPersonaPosition, null));
                Global.Publish(new GlobalEventArgs(EnumCommandType.ResizePersona, PersonaSize));
            }
        }

        /// <summary>
        /// Sets the avatar while the notify flag temporarily holds the given value, then sets the
        /// flag back to true whatever it held before.
        /// </summary>
        public void ShowAvatar(bool value, bool isAvatarNotifyEvent = true)
        {
            IsAvatarNotifyEvent = isAvatarNotifyEvent;
            IsShowAvatar = value;
            IsAvatarNotifyEvent = true;
        }
        #endregion //Studio Item Entity
    }
}
