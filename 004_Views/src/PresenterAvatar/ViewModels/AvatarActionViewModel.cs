/*
 * Drives the avatar animation picker. LoadAvatarActionAsync scans a local animations folder on a
 * worker thread and fills AvatarActions, and the view shows that list through a filtered
 * collection view keyed by the selected category tab. Clicking an action checks it and may move
 * the default idle between sitting and standing variants. It also sets camera height and zoom on
 * the shared AvatarAdjustmentViewModel, records the state in AvatarActionInfo and raises
 * ItemSelectionChanged. A DispatcherTimer set to the clicked animation's duration then reverts to
 * the default idle action, or to the "anim_off" entry when no default is set. Favorites are kept
 * in Settings.Default.FavoritesAnimations.
 */
using RelayCommand = LiveResources.RelayCommand;
using PresenterAvatar.Helpers;
using PresenterAvatar.Models;
using PresenterAvatar.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using Newtonsoft.Json;
namespace PresenterAvatar.ViewModels
{
    /// <summary>
    /// Bindable holder for one action button's thumbnails, name, state, resource id and hint. Each
    /// setter raises PropertyChanged on every assignment, even when the new value equals the old
    /// one.
    /// </summary>
    internal class AvatarActionButtonViewModel : ViewModelBase
    {
        private string _imageThumb;
        private string _gifThumb;        
        private string _avatarActionName;
        private string _avatarActionState;
        private string _avatarActionResxId;
        private string _hintText;
        public string ImageThumb
        {
            get => _imageThumb;
            set
            {
                _imageThumb = value;
                OnPropertyChanged(nameof(ImageThumb));
            }
        }
        public string GifThumb
        {
            get => _gifThumb;
            set
            {
                _gifThumb = value;
                OnPropertyChanged(nameof(GifThumb));
            }
        }
        public string AvatarActionName
        {
            get => _avatarActionName;
            set
            {
                _avatarActionName = value;
                OnPropertyChanged(nameof(AvatarActionName));
            }
        }
        public string AvatarActionState
        {
            get => _avatarActionState;
            set
            {
                _avatarActionState = value;
                OnPropertyChanged(nameof(AvatarActionState));
            }
        }
        public string AvatarActionResxId
        {
            get => _avatarActionResxId;
            set
            {
                _avatarActionResxId = value;
                OnPropertyChanged(nameof(AvatarActionResxId));
            }
        }
        public string HintText
        {
            get => _hintText;
            set
            {
                _hintText = value;
                OnPropertyChanged(nameof(HintText));
            }
        }
        public AvatarActionButtonViewModel()
        {


        }
    }
    /// <summary>
    /// Snapshot of the avatar's animation state: the current action, its duration in seconds and
    /// the default idle state. The view model mutates the fields of its current instance in place,
    /// so holders of that reference see later clicks.
    /// </summary>
    public class AvatarActionInfo
    {          
        public string AvatarActionState;
        public double AvatarActionDuration;
        public string DefaultIdleAvatarActionState;

        /// <summary>
        /// Copies all three fields into a new instance, so later in-place updates by the view model
        /// do not reach the copy.
        /// </summary>
        public AvatarActionInfo Clone()
        {
            AvatarActionInfo clone = new AvatarActionInfo 
            { 
                AvatarActionState = this.AvatarActionState,
                AvatarActionDuration = this.AvatarActionDuration,
                DefaultIdleAvatarActionState = this.DefaultIdleAvatarActionState                
            };
            return clone;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as AvatarActionInfo);
        }
        /// <summary>
        /// A null argument gives false and the same reference gives true. The runtime types must
        /// match exactly, so a subclass instance never equals a base instance. The states are
        /// compared as strings by value and the duration with exact double equality.
        /// </summary>
        public bool Equals(AvatarActionInfo avatarActionInfo)
        {
            if (ReferenceEquals(avatarActionInfo, null))
                return false;
            if (ReferenceEquals(this, avatarActionInfo))
                return true;
            if (GetType() != avatarActionInfo.GetType())
                return false;
            return ((this.AvatarActionState == avatarActionInfo.AvatarActionState) &&
                    (this.DefaultIdleAvatarActionState == avatarActionInfo.DefaultIdleAvatarActionState) &&
                    (this.AvatarActionDuration == avatarActionInfo.AvatarActionDuration));
        }
        /// <summary>
        /// ReferenceEquals is used because == itself is overloaded and would recurse. Two nulls are
        /// equal, and a null left side with a non-null right side is unequal. Otherwise the call
        /// goes to Equals, which returns false for a null right side.
        /// </summary>
        public static bool operator ==(AvatarActionInfo lhs, AvatarActionInfo rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                if (ReferenceEquals(rhs, null))
                    return true;

                return false;
            }
            return lhs.Equals(rhs);
        }
        public static bool operator !=(AvatarActionInfo lhs, AvatarActionInfo rhs)
        {
            return !(lhs == rhs);
        }
    }
    public class AvatarActionViewModel: ViewModelBase
    {
        /// <summary>
        /// States in this list get camera height -30 when auto-adjust is on, and those in the next
        /// list get height -10 and zoom 15.
        /// </summary>
        private readonly List<string> lower_camY_collection = new List<string>() { "Sitting Clap", "Having A Meeting", "Sitting Idle" };
        private readonly List<string> low_camY_collection = new List<string>() { "Standing Clap", "Stand Up", "Sit To Stand" };
        /// <summary>
        /// Clicking one of these sitting-category actions while the default idle is a sitting one
        /// moves the default idle to STANDING_IDLE_STATE.
        /// </summary>
        private readonly List<string> sit_to_stand_collection = new List<string>() { "Stand Up", "Sit To Stand" };
        /// <summary>
        /// Thumbnails are looked up here by file name, one PNG per animation state, with an
        /// optional GIF of the same name.
        /// </summary>
        private string AnimationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel\\Avatar\\Animations");
        /// <summary>
        /// Guards AvatarActions. The same object is handed to WPF through
        /// EnableCollectionSynchronization, so the worker thread in LoadAvatarActionAsync can add
        /// items while bound controls read the list.
        /// </summary>
        private object _actionLock = new Object();
        /// <summary>
        /// An empty value means the "All" tab, for which FilterActions lets every item through.
        /// </summary>
        private string _animationCategoryTabSelected = string.Empty;
        /// <summary>
        /// The tab names double as category tags inside AvatarAction.AnimationCategories.
        /// FilterActions matches a tab by substring of the tag.
        /// </summary>
        private const string TAB_TALKING = "animation_talking";
        private const string TAB_SITTING = "animation_sitting";
        private const string TAB_IDLE = "animation_idle";
        private const string TAB_STANDING = "animation_standing";
        private const string TAB_FUN = "animation_fun";
        private const string TAB_FAVORITE = "animation_favorites";
        /// <summary>
        /// OnMouseClickCommand tests this against the thumbnail path, not the state.
        /// </summary>
        private const string TYPING_PRESET_STATE = "Mouse and Keyboard";
        private const string IDLE_STATE = "Standing Idle 1";
        private const string SITTING_IDLE_STATE = "Sitting Idle";
        private const string STANDING_IDLE_STATE = "Standing Idle 3";
        private const string SIT_DOWN_STATE = "Sit Down";
        /// <summary>
        /// Only the "All" flag starts true. Setting a flag to false never changes
        /// AnimationCategoryTabSelected, so keeping the flags exclusive is left to whoever sets
        /// them.
        /// </summary>
        private bool _isAnimationAllTabSelected = true;
        private bool _isAnimationTalkingTabSelected = false;
        private bool _isAnimationSittingTabSelected = false;
        private bool _isAnimationIdleTabSelected = false;
        private bool _isAnimationStandingTabSelected = false;
        private bool _isAnimationFunTabSelected = false;
        private bool _isAnimationFavoritesTabSelected = false;
        private AvatarAction _defaultIdleAction;
        /// <summary>
        /// Started after each click on an action with a non-empty state, with that animation's
        /// duration as interval. Its tick stops it and reverts to the default idle action.
        /// </summary>
        private DispatcherTimer _defaultIdleActionTimer;
        private ObservableCollection<AvatarAction> _avatarAction;
        private ICollectionView _animationsCollectionView;
        private AvatarAdjustmentViewModel _avatarAdjustmentViewModel;
        private AvatarActionInfo _avatarActionInfo;
        public AvatarAction DefaultIdleAction
        {
            get => _defaultIdleAction;
            set
            {
                _defaultIdleAction = value;
                OnPropertyChanged(nameof(DefaultIdleAction));
            }
        }
        /// <summary>
        /// The one action with IsChecked true, kept by OnMouseClickCommand. It raises no change
        /// notification.
        /// </summary>
        public AvatarAction CurrentSelectedAction { get; set; }
        public ObservableCollection<AvatarAction> AvatarActions
        {
            get => _avatarAction;
            set
            {
                _avatarAction = value;
                OnPropertyChanged(nameof(AvatarActions));
            }
        }
        /// <summary>
        /// The default view over AvatarActions with FilterActions as its filter, created once in
        /// the constructor.
        /// </summary>
        public ICollectionView AnimationsCollectionView
        {
            get => _animationsCollectionView;
        }
        public string AnimationCategoryTabSelected
        {
            get => _animationCategoryTabSelected;
            // An unchanged value returns early, so the view is refreshed and the filter re-run
            // only on a real tab change.
            set
            {
                if (value == _animationCategoryTabSelected)
                    return;

                _animationCategoryTabSelected = value;
                OnPropertyChanged(nameof(AnimationCategoryTabSelected));
                AnimationsCollectionView.Refresh();
            }
        }
        public bool IsAnimationAllTabSelected
        {
            get => _isAnimationAllTabSelected;
            set
            {
                if (value == _isAnimationAllTabSelected)
                    return;                

                _isAnimationAllTabSelected = value;
                OnPropertyChanged(nameof(IsAnimationAllTabSelected));
                // Selecting "All" clears the category, which makes FilterActions pass every item.
                if(value)
                    AnimationCategoryTabSelected = string.Empty;
            }
        }
        public bool IsAnimationTalkingTabSelected
        {
            get => _isAnimationTalkingTabSelected;
            set
            {
                if (value == _isAnimationTalkingTabSelected)
                    return;
                _isAnimationTalkingTabSelected = value;
                OnPropertyChanged(nameof(IsAnimationTalkingTabSelected));
                if (value)
                    AnimationCategoryTabSelected = TAB_TALKING;
            }
        }
        public bool IsAnimationSittingTabSelected
        {
            get => _isAnimationSittingTabSelected;
            set
            {
                if (value == _isAnimationSittingTabSelected)
                    return;
                _isAnimationSittingTabSelected = value;
                OnPropertyChanged(nameof(IsAnimationSittingTabSelected));
                if(value)
                    AnimationCategoryTabSelected = TAB_SITTING;

            }
        }
        public bool IsAnimationIdleTabSelected
        {
            get => _isAnimationIdleTabSelected;
            set
            {
                if (value == _isAnimationIdleTabSelected)
                    return;

                _isAnimationIdleTabSelected = value;
                OnPropertyChanged(nameof(IsAnimationIdleTabSelected));
                if (value)
                    AnimationCategoryTabSelected = TAB_IDLE;
            }
        }
        public bool IsAnimationStandingTabSelected
        {
            get => _isAnimationStandingTabSelected;
            set
            {
                if (value == _isAnimationStandingTabSelected)
                    return;
                _isAnimationStandingTabSelected = value;
                OnPropertyChanged(nameof(IsAnimationStandingTabSelected));
                if (value)
                    AnimationCategoryTabSelected = TAB_STANDING;
            }
        }
        public bool IsAnimationFunTabSelected
        {
            get => _isAnimationFunTabSelected;
            set
            {
                if (value == _isAnimationFunTabSelected)
                    return;
                _isAnimationFunTabSelected = value;
                OnPropertyChanged(nameof(IsAnimationFunTabSelected));
                if(value)
                    AnimationCategoryTabSelected = TAB_FUN;
            }
        }
        public bool IsAnimationFavoritesTabSelected
        {
            get => _isAnimationFavoritesTabSelected;
            set
            {
                if (value == _isAnimationFavoritesTabSelected)
                    return;
                _isAnimationFavoritesTabSelected = value;
                OnPropertyChanged(nameof(IsAnimationFavoritesTabSelected));
                if(value)
                    AnimationCategoryTabSelected = TAB_FAVORITE;
            }
        }
        public AvatarActionInfo AvatarActionInfo 
        { 
            get => _avatarActionInfo; 
            // Assigning an instance with equal field values returns here because == compares by
            // value. Otherwise the default idle is restored first and then the current action.
            // That order matters because the click logic reads DefaultIdleAction when choosing
            // sitting or standing idles. Both handlers write back into the newly assigned
            // instance.
            set
            {
                if (value == _avatarActionInfo)
                    return;

                _avatarActionInfo = value;
                OnPropertyChanged(nameof(AvatarActionInfo));                

                // Example: DefaultIdleAvatarActionState "Sitting Idle" finds that item, flags it
                // and makes it the default idle. No match, for instance while the list is still
                // empty, leaves the current default unchanged.
                AvatarAction defaultIdle = AvatarActions.FirstOrDefault(x => x.AnimationState == _avatarActionInfo.DefaultIdleAvatarActionState);
                if (defaultIdle != null)
                {
                    defaultIdle.DefaultIdle = true;
                    OnDefaultIdleCommand(defaultIdle);
                }

                // OnMouseClickCommand ignores an item that is already checked, so restoring the
                // action that is already current does nothing.
                AvatarAction avatarAction = AvatarActions.FirstOrDefault(x => x.AnimationState == _avatarActionInfo.AvatarActionState);
                if(avatarAction != null)
                {
                    OnMouseClickCommand(avatarAction);
                }
            }
                
        }
        public RelayCommand AddToFavoriteCommand { get; set; }
        public RelayCommand DefaultIdleCommand { get; set; }
        public RelayCommand MouseClickCommand { get; set; }
        /// <summary>
        /// Raised with the new animation state after each accepted click.
        /// </summary>
        public event EventHandler<string> ItemSelectionChanged;
        /// <summary>
        /// Raised with a null sender and the new default idle state, or "" when the default is
        /// cleared.
        /// </summary>
        public event EventHandler<string> DefaultIdleChanged;
        /// <summary>
        /// Must run on the UI thread. The timer binds to the constructing thread's dispatcher, and
        /// LoadAvatarActionAsync later marshals selection calls back through that dispatcher.
        /// </summary>
        public AvatarActionViewModel(AvatarAdjustmentViewModel avatarAdjustmentViewModel)
        {
            _avatarAdjustmentViewModel = avatarAdjustmentViewModel;
            // The timer is created before AvatarActionInfo is assigned below, because the handlers
            // that setter may call read it.
            InitDefaultIdleAnimationTimer();

            AvatarActions = new ObservableCollection<AvatarAction>();

            _animationsCollectionView = CollectionViewSource.GetDefaultView(AvatarActions);
            AnimationsCollectionView.Filter = new Predicate<object>(FilterActions);

            BindingOperations.EnableCollectionSynchronization(AvatarActions, _actionLock);

            AddToFavoriteCommand = new RelayCommand(OnAddToFavoriteActionCommand);
            DefaultIdleCommand = new RelayCommand(OnDefaultIdleCommand);
            MouseClickCommand = new RelayCommand(OnMouseClickCommand);

            // _avatarActionInfo is still null here, so the equality guard lets this through.
            // AvatarActions is empty, so neither lookup in the setter finds a match.
            AvatarActionInfo = new AvatarActionInfo { AvatarActionState = "", AvatarActionDuration = 0, DefaultIdleAvatarActionState = "" };
            
        }
        /// <summary>
        /// Reads IsFavorite as already set on the item, typically by a bound toggle, and brings the
        /// favorites category tag and the saved settings in line with it. It never flips the flag
        /// itself. Items with null AnimationCategories are ignored.
        /// </summary>
        private void OnAddToFavoriteActionCommand(object parameter)
        {
            if (parameter == null)
                return;
            AvatarAction avatarAction = parameter as AvatarAction;
            if (avatarAction != null)
            {
                try
                {
                    if (avatarAction.AnimationCategories != null)
                    {
                        // The typing preset is always kept as a favorite and is not written to
                        // settings.
                        if (avatarAction.AnimationState == AvatarAction.TYPING_PRESET_STATE)
                        {
                            avatarAction.IsFavorite = true;
                            return;
                        }
                        if (avatarAction.IsFavorite)
                        {
                            if (!avatarAction.AnimationCategories.Contains(TAB_FAVORITE))
                            {
                                avatarAction.AnimationCategories.Add(TAB_FAVORITE);
                            }
                            // Settings are saved only when the stored list actually changes, and
                            // the Contains check keeps duplicates out.
                            if (!Settings.Default.FavoritesAnimations.Contains(avatarAction.AnimationState))
                            {
                                Settings.Default.FavoritesAnimations.Add(avatarAction.AnimationState);
                                Settings.Default.Save();
                            }
                        }
                        else
                        {
                            if (avatarAction.AnimationCategories.Contains(TAB_FAVORITE))
                            {
                                avatarAction.AnimationCategories.Remove(TAB_FAVORITE);
                                if (Settings.Default.FavoritesAnimations.Contains(avatarAction.AnimationState))
                                {
                                    Settings.Default.FavoritesAnimations.Remove(avatarAction.AnimationState);
                                    Settings.Default.Save();
                                }
                                // With the Favorites tab shown, refreshing removes the unfavorited
                                // item from view at once.
                                if (IsAnimationFavoritesTabSelected)
                                {
                                    AnimationsCollectionView.Refresh();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.Logger?.Log(psy.Severity.Error, $"Exception from OnAddToFavoriteAction: {ex.Message}");
                }
            }
        }
        /// <summary>
        /// Selects the clicked action and keeps the default idle in step with the avatar's posture.
        /// It sets the revert timer, adjusts the camera, records the state and raises
        /// ItemSelectionChanged. Exceptions are logged, not rethrown, so any steps done before a
        /// failure stay applied.
        /// </summary>
        private void OnMouseClickCommand(object parameter)
        {
            if(parameter == null)
                return;
            if(parameter is AvatarAction)
            {
                AvatarAction avatarAction = (AvatarAction)parameter;
                try
                {
                    // Clicking the action that is already current is ignored: the timer is not
                    // restarted and no event is raised. Reverting to an already checked default
                    // idle therefore ends the timer cycle.
                    if (avatarAction.IsChecked)
                        return;
                    // Unchecking the previous item keeps a single checked action.
                    if (CurrentSelectedAction != null)
                        CurrentSelectedAction.IsChecked = false;
                    avatarAction.IsChecked = true;
                    CurrentSelectedAction = avatarAction;
                    // Any pending revert is cancelled. It is restarted further down with the new
                    // animation's duration when the state is non-empty.
                    if (_defaultIdleActionTimer != null)
                    {
                        if (_defaultIdleActionTimer.IsEnabled)
                            _defaultIdleActionTimer.Stop();
                    }
                    if (avatarAction.ImageThumb.Contains("anim_off") && _defaultIdleActionTimer != null && _defaultIdleActionTimer.IsEnabled)
                    {
                        _defaultIdleActionTimer.Stop();
                    }
                    else if (avatarAction.ImageThumb.Contains(TYPING_PRESET_STATE))
                    {
                        if (_defaultIdleActionTimer != null)
                        {
                            if (_defaultIdleActionTimer.IsEnabled)
                                _defaultIdleActionTimer.Stop();
                        }
                        if (DefaultIdleAction != avatarAction)
                        {
                            avatarAction.DefaultIdle = true;
                            OnDefaultIdleCommand(avatarAction);
                        }
                    }
                    else if (avatarAction.AnimationCategories.Any(x => x == TAB_SITTING) && DefaultIdleAction != null)
                    {
                        if (sit_to_stand_collection.Contains(avatarAction.AnimationState))
                        {
                            if (DefaultIdleAction.AnimationCategories != null)
                            {
                                if (DefaultIdleAction.AnimationCategories.Any(x => x == TAB_SITTING))
                                {
                                    AvatarAction standinIdle = AvatarActions.FirstOrDefault(x => x.AnimationState == STANDING_IDLE_STATE);
                                    if (standinIdle != null)
                                    {
                                        standinIdle.DefaultIdle = true;
                                        OnDefaultIdleCommand(standinIdle);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (DefaultIdleAction.AnimationCategories != null)
                            {
                                if (DefaultIdleAction.AnimationCategories.All(x => x != TAB_SITTING))
                                {
                                    AvatarAction sittingIdle = AvatarActions.FirstOrDefault(x => x.AnimationState == SITTING_IDLE_STATE);
                                    if (sittingIdle != null)
                                    {
                                        sittingIdle.DefaultIdle = true;
                                        OnDefaultIdleCommand(sittingIdle);
                                    }
                                }
                            }
                        }
                    }

                    // An empty state leaves the revert timer stopped.
                    if (avatarAction.AnimationState != "")
                    {
                        if (DefaultIdleAction != null)
                        {
                            // A "Sit Down" default is swapped for "Sitting Idle", so the revert
                            // lands in a sitting pose and does not replay the sit-down.
                            if (DefaultIdleAction.AnimationState == SIT_DOWN_STATE)
                            {
                                AvatarAction standinIdle = AvatarActions.FirstOrDefault(x => x.AnimationState == SITTING_IDLE_STATE);
                                if(standinIdle != null)
                                {
                                    standinIdle.DefaultIdle = true;
                                    OnDefaultIdleCommand(standinIdle);
                                }
                            }
                        }
                        if (_defaultIdleActionTimer != null)
                        {
                            // Example: a clip whose duration is 4 seconds ticks 4 seconds later
                            // and reverts to the default idle.
                            _defaultIdleActionTimer.Interval = AvatarAction.GetAnimatioDuration(avatarAction.AnimationState);
                            _defaultIdleActionTimer.Start();
                        }
                    }
                    // Zoom is reset to 0 first, and only the "Standing Clap" group raises it
                    // again. Example: "Sitting Clap" gives height -30 and zoom 0. A state in
                    // neither list gives height -5.
                    if(_avatarAdjustmentViewModel.AutoAdjustHeightZoom)
                    {
                        _avatarAdjustmentViewModel.CameraZoom = 0;
                        if (low_camY_collection.Contains(avatarAction.AnimationState))
                        {
                            _avatarAdjustmentViewModel.CameraHeight = -10;
                            _avatarAdjustmentViewModel.CameraZoom = 15;
                        }
                        else if (lower_camY_collection.Contains(avatarAction.AnimationState))
                        {
                            _avatarAdjustmentViewModel.CameraHeight = -30;
                           
                        }
                        else
                        {
                            _avatarAdjustmentViewModel.CameraHeight = -5;
                        }
                    }                    
                    
                    // The current info object is updated in place, so no PropertyChanged is raised
                    // for AvatarActionInfo. An empty or null state records duration 0.
                    this.AvatarActionInfo.AvatarActionState = avatarAction.AnimationState;
                    this.AvatarActionInfo.AvatarActionDuration = string.IsNullOrEmpty(avatarAction.AnimationState)? 0 : AvatarAction.GetAnimatioDuration(avatarAction.AnimationState).TotalSeconds;
                    ItemSelectionChanged?.Invoke(this, avatarAction.AnimationState);
                }
                catch (Exception ex)
                {
                    Global.Logger?.Log(psy.Severity.Error, $"Exception from OnMouseClickCommand: {ex.Message}");
                }
            }
        }        
        /// <summary>
        /// Reads DefaultIdle as already set on the item, either by binding or by callers that set
        /// it to true just before the call. True makes the item the default idle, and false clears
        /// the default. The resulting state, or null, is copied into AvatarActionInfo.
        /// </summary>
        private void OnDefaultIdleCommand(object parameter)
        {
            if (parameter == null)
                return;
            if (parameter is AvatarAction)
            {
                AvatarAction avatarAction = (AvatarAction)parameter;
                try
                {
                    if(avatarAction.DefaultIdle)
                    {
                        if(DefaultIdleAction != null)
                        {
                            DefaultIdleAction.DefaultIdle = false;
                            // When no revert is pending, the timer is started with the outgoing
                            // default's duration. After that time the tick clicks the new default.
                            if (_defaultIdleActionTimer != null)
                            {
                                if (!_defaultIdleActionTimer.IsEnabled)
                                {
                                    _defaultIdleActionTimer.Interval = AvatarAction.GetAnimatioDuration(DefaultIdleAction.AnimationState);
                                    _defaultIdleActionTimer.Start();
                                }
                            }
                        }
                        DefaultIdleAction = avatarAction;
                        // The sender is null, not this view model.
                        DefaultIdleChanged?.Invoke(null, DefaultIdleAction?.AnimationState);
                    }
                    else if (DefaultIdleCommand != null)
                    {                        
                        DefaultIdleAction = null;
                        DefaultIdleChanged?.Invoke(null, "");
                    }
                    this.AvatarActionInfo.DefaultIdleAvatarActionState = DefaultIdleAction?.AnimationState;
                }
                catch (Exception ex)
                {
                    Global.Logger?.Log(psy.Severity.Error, $"Exception from OnAddToFavoriteAction: {ex.Message}");
                }
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. Items are created only for keys of
        /// AvatarAction.AnimationDict that have a PNG, in dictionary enumeration order. The
        /// collection is not cleared first, so each call appends. Calls that touch selection go
        /// through the timer's dispatcher with Invoke, which blocks the worker until the UI thread
        /// has run them.
        /// </summary>
        public async Task LoadAvatarActionAsync()
        {
            await Task.Run(() =>
            {
                if (Directory.Exists(AnimationFolder))
                {
                    string[] dirs = Directory.GetFiles(AnimationFolder, "*.png");
                    foreach (var animInfo in AvatarAction.AnimationDict)
                    {
                        string file = Path.Combine(AnimationFolder, animInfo.Key + ".png");
                        if (File.Exists(file))
                        {
                            var avatarAction = new AvatarAction();
                            avatarAction.ImageThumb = file;
                            

                            // Without a matching GIF the item gets only ImageThumb: no state,
                            // categories or favorite handling from this block.
                            if(File.Exists(file.Replace("png", "gif")))
                            {
                                avatarAction.GifThumb = file.Replace("png", "gif");
                                avatarAction.AnimationState = System.IO.Path.GetFileNameWithoutExtension(file);
                                avatarAction.AnimationCategories = AvatarAction.GetAnimationCategories(avatarAction.AnimationState);
                                if(avatarAction.AnimationState == AvatarAction.TYPING_PRESET_STATE)
                                {
                                    avatarAction.IsFavorite = true;
                                }
                                // The saved default idle is applied before the item is added. The
                                // saved current action is clicked after it is added, so the
                                // sitting and standing lookups can already find earlier items.
                                if (avatarAction.AnimationState == this.AvatarActionInfo.DefaultIdleAvatarActionState)
                                {
                                    avatarAction.DefaultIdle = true;
                                    
                                    _defaultIdleActionTimer.Dispatcher.Invoke(() => OnDefaultIdleCommand(avatarAction));
                                }
                            }
                            lock (_actionLock)
                            {
                                // Files whose name contains "off" go to the front, so the off
                                // entry is listed first.
                                if (Path.GetFileName(file).Contains("off"))
                                {
                                    AvatarActions.Insert(0, avatarAction);
                                }
                                else
                                {
                                    AvatarActions.Add(avatarAction);
                                }
                            }
                            if(avatarAction.AnimationState == this.AvatarActionInfo.AvatarActionState)
                            {
                                _defaultIdleActionTimer.Dispatcher.Invoke(() => OnMouseClickCommand(avatarAction));
                            }
                            // Saved favorites are applied after any selection callbacks, tagging
                            // the item so the Favorites tab can find it.
                            if (Settings.Default.FavoritesAnimations.Contains(avatarAction.AnimationState))
                            {
                                avatarAction.IsFavorite = true;
                                if (!avatarAction.AnimationCategories.Contains(TAB_FAVORITE))
                                {
                                    avatarAction.AnimationCategories.Add(TAB_FAVORITE);
                                }
                            }
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Rejects anything that is not an AvatarAction. Items with no categories always pass, as
        /// do all items while the "All" tab is active. Otherwise a category passes if it contains
        /// the tab name as a substring.
        /// </summary>
        private bool FilterActions(object obj)
        {
            if (obj is AvatarAction avatarAction)
            {
                if (avatarAction.AnimationCategories == null ||
                    avatarAction.AnimationCategories.Count == 0 ||
                    AnimationCategoryTabSelected == string.Empty || 
                    AnimationCategoryTabSelected == null)
                    return true;
                return avatarAction.AnimationCategories.Any(x => x.Contains(AnimationCategoryTabSelected));
            }
            return false;
        }
        private void InitDefaultIdleAnimationTimer()
        {
            _defaultIdleActionTimer = new DispatcherTimer();
            this._defaultIdleActionTimer.Tick += DefaultIdleAnimationTimer_Tick;
        }

        /// <summary>
        /// Stopping first makes the timer one-shot. The next click or default-idle change decides
        /// whether it runs again.
        /// </summary>
        private void DefaultIdleAnimationTimer_Tick(object sender, EventArgs e)
        {
            _defaultIdleActionTimer.Stop();
            OnDefaultIdleAnimationTimerTick();
        }
        /// <summary>
        /// Reverts to the default idle at once and cancels any pending timed revert.
        /// </summary>
        public void ApplyDefaultIdleAction()
        {
            if (_defaultIdleActionTimer != null)
            {
                if(_defaultIdleActionTimer.IsEnabled)
                    _defaultIdleActionTimer.Stop();
            }
            OnDefaultIdleAnimationTimerTick();
        }
        /// <summary>
        /// Shared revert step for the timer tick and ApplyDefaultIdleAction. Clicking the default
        /// idle restarts the timer with its own duration, and the next tick finds it already
        /// checked and does nothing.
        /// </summary>
        private void OnDefaultIdleAnimationTimerTick()
        {
            if (DefaultIdleAction != null)
            {
                // If both the current action and the default are "Sit Down", the default moves to
                // "Sitting Idle" and that item is selected, so the sit-down does not loop.
                if(CurrentSelectedAction != null && CurrentSelectedAction.AnimationState == SIT_DOWN_STATE && DefaultIdleAction.AnimationState == SIT_DOWN_STATE)
                {
                    AvatarAction sittingIdle = AvatarActions.FirstOrDefault(x => x.AnimationState == SITTING_IDLE_STATE);
                    if(sittingIdle != null)
                    {
                        sittingIdle.DefaultIdle = true;
                        OnDefaultIdleCommand(sittingIdle);
                        OnMouseClickCommand(sittingIdle);
                    }
                }
                else
                {
                    OnMouseClickCommand(DefaultIdleAction);
                }
            }
            else
            {
                // With no default idle, the entry whose thumbnail path contains "anim_off" is
                // selected, if one was loaded.
                AvatarAction animOff = AvatarActions.FirstOrDefault(x => x.ImageThumb.Contains("anim_off"));
                if (animOff != null)
                {
                    OnMouseClickCommand(animOff);
                }
            }
        }
    }
}
