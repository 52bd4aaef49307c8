using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RalbeRex;
using RelayCommand = LiveResources.RelayCommand;
using PresenterAvatar.Helpers;
using PresenterAvatar.Models;
using PresenterAvatar.Properties;
using psy;
using StudioResources;
using StudioResources.UserControls;

namespace PresenterAvatar.ViewModels
{
    /// <summary>
    /// Settings sent back to the main UI through AvatarWindowConfigApplying.
    /// </summary>
    public class AvatarWindowConfig
    {
        public bool IsShowLipSyncMicWarning;
    }

    /// <summary>
    /// Singleton: get it through GetInstance. OnCloseWindow clears it so the next GetInstance
    /// builds a fresh one.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, IAsyncInitialization
    {
        private string AvatarDefaultFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel\\Avatar\\Avatars");
        private string MilerelAvatarExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel\\Avatar\\MilerelAvatar.exe");
        private string AvatarCustomFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Milerel\\AvatarData\\CustomAvatars");

        public AvatarDownloadViewModel AvatarDownloadViewModel { get; set; }
        public AvatarViewModel AvatarViewModel { get; set; }
        public AvatarActionViewModel AvatarActionViewModel { get; set; }
        public AvatarPanelViewModel AvatarPanelViewModel { get; set; }
        public AvatarAdjustmentViewModel AvatarAdjustmentViewModel { get; set; }
        public Task Initialization { get; private set; }
        public Window WindowOwner;
        public AvatarWindowConfig WindowConfig;


        private static readonly object _lock = new object();
        private static MainWindowViewModel _instance;

        private MainWindowViewModel()
        {
            // InitializeAsync runs synchronously up to its first await, so the child view models
            // and commands exist when the constructor returns. Await Initialization before relying
            // on the loaded avatars and actions.
            Initialization = InitializeAsync();
        }

        /// <summary>
        /// Event trigger when back to main window
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Event trigger when user select a avatar
        /// </summary>
        public event EventHandler<string> AvatarSelectionChanged;

        /// <summary>
        /// Event trigger when user click adjust tab and change slider value
        /// </summary>
        public event EventHandler<AvatarAdjustment> AvatarAdjustmentChanged;

        /// <summary>
        /// Event trigger when user close window. Send user selected avatar id to main ui
        /// </summary>
        public event EventHandler<string> AvatarSelectionApplying;

        /// <summary>
        /// Event trigger when user close window. Send user adjustments to main ui
        /// </summary>
        public event EventHandler<AvatarAdjustment> AvatarAdjustmentApplying;

        /// <summary>
        /// Event trigger when user close window. Send avatar config info to main ui
        /// </summary>
        public event EventHandler<AvatarWindowConfig> AvatarWindowConfigApplying;
        
        /// <summary>
        /// Event trigger when user click calibrate button in Line2d tab
        /// </summary>
        public event EventHandler AvatarCalibrateTrigger;

        /// <summary>
        /// Event trigger when user delete a avatar from collection
        /// </summary>
        public event EventHandler<string> AvatarSelectionDeleted;

        /// <summary>
        /// Event trigger when user delete all user avatar from collection
        /// </summary>
        public event EventHandler EmptyCollection;

        /// <summary>
        /// Event trigger when downloadable avatars are ready for the user to select
        /// </summary>
        public event EventHandler AvatarDownloadCompleted;

        /// <summary>
        /// Event trigger when user import avatar from local/cloud
        /// </summary>
        public event EventHandler AvatarImporting;

        /// <summary>
        /// Event trigger when user select action
        /// </summary>
        public event EventHandler<string> AvatarActionSelectionChanged;

        /// <summary>
        /// Event trigger when user select default idle action
        /// </summary>
        public event EventHandler<string> AvatarActionDefaultIdleChanged;

        /// <summary>
        /// Event trigger when user close window. Send user selected action to main ui
        /// </summary>
        public event EventHandler<AvatarActionInfo> AvatarActionApplying;

        WindowState _windowStatus;
        public WindowState WindowStatus
        {
            get { return _windowStatus; }
            set
            {
                _windowStatus = value;
                OnPropertyChanged(nameof(WindowStatus));
            }
        }

        bool _isShowingAvatar;
        public bool IsShowingAvatar
        {
            get { return _isShowingAvatar; }
            set
            {
                _isShowingAvatar = value;
                OnPropertyChanged(nameof(IsShowingAvatar));
            }
        }

        bool _isWaitingAvatar;
        public bool IsWaitingAvatar
        {
            get => _isWaitingAvatar;
            set
            {
                _isWaitingAvatar = value;
                OnPropertyChanged(nameof(IsWaitingAvatar));
            }
        }

        private bool isAvatarMicDevicesListLoaded = false;

        ImageSource _persona;
        public ImageSource Persona
        {
            get { return _persona; }
            set
            {
                _persona = value;
                OnPropertyChanged(nameof(Persona));
            }
        }

        public RelayCommand MinimizeWindowCommand { get; set; }

        public RelayCommand CloseWindowCommand { get; set; }

        #region Event handler section
        private void AvatarViewModel_ItemSelectionChanged(object sender, string e)
        {
            // Notify the main UI to update the avatar model view
            AvatarSelectionChanged?.Invoke(this, e);

            // Notify the adjusting panel so it can update the Adjust button state (Selected or not)
            AvatarPanelViewModel.IsAdjustmentEnabled = !string.IsNullOrEmpty(e);

            // This notifies the control to pass it through to the main UI, Because the selected avatar is stored in the control
            AvatarSelectionApplying?.Invoke(this, this.AvatarViewModel.AvatarSelected.FilePath);
        }

        /// <summary>
        /// Download completion is raised before the reload, then avatars, then actions, then model
        /// checks are awaited in that order.
        /// </summary>
        private async void AvatarDownloadViewModel_DownloadAvatarCompleted(object sender, bool e)
        {
            IsShowingAvatar = e;

            if (IsShowingAvatar)
            {
                AvatarDownloadCompleted?.Invoke(null, null);

                // Reload avatars
                await AvatarViewModel.LoadAvatarsAsync();
                await this.AvatarActionViewModel.LoadAvatarActionAsync();

                await AvatarViewModel.CheckAndDownloadAvatarModels();
            }
        }

        private void AvatarViewModel_AvatarSelectionDeleted(object sender, string e)
        {
            AvatarSelectionDeleted?.Invoke(this, e);
        }

        private void AvatarViewModel_AvatarCalibrateTrigger(object sender, EventArgs e)
        {
            AvatarCalibrateTrigger.Invoke(this, null);
        }

        private void AvatarViewModel_EmptyCollection(object sender, EventArgs e)
        {
            EmptyCollection.Invoke(this, null);
        }

        private void AvatarActionViewModel_ItemSelectionChanged(object sender, string e)
        {
            AvatarActionSelectionChanged?.Invoke(this, e);
        }

        private void AvatarActionViewModel_DefaultIdleChanged(object sender, string e)
        {
            AvatarActionDefaultIdleChanged?.Invoke(this, e);
        }

        private void AvatarViewModel_AvatarImporting(object sender, EventArgs e)
        {
            AvatarImporting?.Invoke(null, null);
        }
        #endregion

        #region Command section
        public void OnMinimizeWindow(object parameter)
        {
            // Normal goes to Minimized, and any other state, Maximized included, goes back to
            // Normal.
            WindowStatus = WindowStatus == WindowState.Normal ? WindowState.Minimized : WindowState.Normal;
        }

        public void OnCloseWindow(object parameter)
        {
            // The command parameter must be the Window or null, because any other type fails the
            // cast.
            var window = (Window)parameter;
            if (window != null)
            {
                // Utilize the Dispatcher to close the window on the UI thread
                Application.Current.Dispatcher.Invoke(() =>
                {
                    window.Close();
                });
            }

            // Close device selection window if the window is still there.
            this.AvatarDownloadViewModel.CloseAvatarDownloadWindow();

            // Notify the main ui to set the user selected actions before window is closed
            AvatarActionApplying?.Invoke(this, this.AvatarActionViewModel.AvatarActionInfo.Clone());

            Closed?.Invoke(this, null);

            this.AvatarViewModel.CloseAvatarSync();

            // Dropping the singleton makes the next GetInstance create new child view models and
            // handlers.
            _instance = null;
        }

        #endregion

        private void AvatarViewModel_AdjustmentChanged(object sender, AvatarAdjustment e)
        {
            // This lowers e.LipSyncMicIndex in place, so AvatarAdjustmentChanged and the check
            // below see the shifted index.
            AdjustCurrentAvatarAdjustment(e);

            AvatarAdjustmentChanged?.Invoke(this, e);

            // Some adjustment value need specific additional actions. This is used for its case.
            ProcessAdjustmentChangedAdditionalAction(e);

            // Builds the full adjustment, shifted the same way, for the main UI.
            AvatarAdjustmentApplying?.Invoke(this, GetCurrentAvatarAdjustment());
        }

        private void ProcessAdjustmentChangedAdditionalAction(AvatarAdjustment e)
        {
            // User selected lip sync mic index and adjusting panel is opened
            if (e != null 
                && this.AvatarPanelViewModel.IsAdjustmentSelected
                && e.AdjustType == AvatarAdjustmentType.LipSyncMicIndex 
                && e.LipSyncMicIndex >= 0)
            {
                // Lip Sync Quality Selected. Show the lip sync warning message
                if (this.WindowConfig == null || this.WindowConfig.IsShowLipSyncMicWarning == true)
                {
                    var isDoNotShowAgain = false;
                    PresenterMessageBox.Show(
                        this.WindowOwner,
                        Resources.ForYourInformationText,
                        Resources.AvatarLipSyncQualityWarningDialogContent,
                        Resources.Ok,
                        1,
                        Visibility.Visible,
                        Resources.DontShowAgainText,
                        ref isDoNotShowAgain);

                    if (WindowConfig != null)
                    {
                        // The config stores "show", the checkbox means "don't show", hence the
                        // negation.
                        WindowConfig.IsShowLipSyncMicWarning = !isDoNotShowAgain;
                        AvatarWindowConfigApplying?.Invoke(this, this.WindowConfig);
                    }
                }
            }
        }

        public void UpdatePersona(BitmapSource image)
        {
            Persona = image;
        }

        public void SetDefaultAvatarSelected(string avatarPath)
        {
            this.AvatarViewModel.AvatarSelectedDefault = avatarPath;
        }

        public void SetInitAvatarAdjustment(AvatarAdjustment adjustment)
        {
            // Works on the result of Clone() rather than the passed adjustment, and adds 1 for
            // display.
            var avatarAdjustment = AdjustInitAvatarAdjustment(adjustment);

            this.AvatarAdjustmentViewModel.SetAdjustmentValues(avatarAdjustment, this.AvatarViewModel.GetAvatarLipSyncMicList());
        }

        private void UpdateAvatarMicDeviceList()
        {
            // Once a load succeeds it is never repeated. Until then each call retries, disables
            // the mic list and still pushes the current list.
            if (!isAvatarMicDevicesListLoaded)
            {
                isAvatarMicDevicesListLoaded = this.AvatarViewModel.IsAvatarMicDeviceListLoaded();
                this.AvatarAdjustmentViewModel.UpdateLipSyncMicList(this.AvatarViewModel.GetAvatarLipSyncMicList());
                if (isAvatarMicDevicesListLoaded)
                    this.AvatarAdjustmentViewModel.IsLipSyncMicListEnabled = true;
                else
                    this.AvatarAdjustmentViewModel.IsLipSyncMicListEnabled = false;
            }
        }

        /// <summary>
        /// Get current avatar slider adjustments applied
        /// </summary>
        /// <returns></returns>
        private AvatarAdjustment GetCurrentAvatarAdjustment()
        {

            var adjustment = this.AvatarAdjustmentViewModel.GetCurrentAdjustment();

            AdjustCurrentAvatarAdjustment(adjustment);

            return adjustment;
        }

        /// <summary>
        /// Adjust current avatar adjustment for PLP to work as expected
        /// </summary>
        /// <returns></returns>
        private void AdjustCurrentAvatarAdjustment(AvatarAdjustment adjustment)
        {
            //Use Windows Sound Control Panel will lost 1 recording device. So -1 in current implementation.
            if (adjustment != null)
            {
                switch (adjustment.AdjustType)
                {
                    case AvatarAdjustmentType.LipSyncMicIndex:
                    case AvatarAdjustmentType.All:
                        adjustment.LipSyncMicIndex--;
                        break;
                }
            }
        }

        private AvatarAdjustment AdjustInitAvatarAdjustment(AvatarAdjustment adjustment)
        {
            AvatarAdjustment result = null;

            if (adjustment != null)
            {
                result = adjustment.Clone();

                //Use Windows Sound Control Panel will lost 1 recording device. So -1 in current implementation. 
                // Need to adjust to +1 to display on AvatarAdjustmentView for current implementation.
                switch (result.AdjustType)
                {
                    case AvatarAdjustmentType.LipSyncMicIndex:
                    case AvatarAdjustmentType.All:
                        result.LipSyncMicIndex++;
                        break;
                }

            }

            return result;
        }

        public void SetInitAvatarActionInfo(AvatarActionInfo avatarActionInfo)
        {
            this.AvatarActionViewModel.AvatarActionInfo = avatarActionInfo;
        }

        public void ApplyDefaultIdleAction()
        {
            this.AvatarActionViewModel.ApplyDefaultIdleAction();
        }

        /// <summary>
        /// Order matters: the action view model needs the adjustment view model, and the panel
        /// needs the three before it. Handlers are attached before loading so events raised during
        /// load are received.
        /// </summary>
        private async Task InitializeAsync()
        {
            this.AvatarDownloadViewModel = new AvatarDownloadViewModel();
            this.AvatarViewModel = new AvatarViewModel();
            this.AvatarAdjustmentViewModel = new AvatarAdjustmentViewModel();
            this.AvatarActionViewModel = new AvatarActionViewModel(this.AvatarAdjustmentViewModel);
            this.AvatarPanelViewModel = new AvatarPanelViewModel(this.AvatarViewModel, this.AvatarActionViewModel, this.AvatarAdjustmentViewModel);

            MinimizeWindowCommand = new RelayCommand((parameter) => OnMinimizeWindow(parameter));
            CloseWindowCommand = new RelayCommand((parameter) => OnCloseWindow(parameter));

            this.AvatarDownloadViewModel.DownloadAvatarCompleted += AvatarDownloadViewModel_DownloadAvatarCompleted;
            this.AvatarViewModel.ItemSelectionChanged += AvatarViewModel_ItemSelectionChanged;
            this.AvatarViewModel.AvatarCalibrateTrigger += AvatarViewModel_AvatarCalibrateTrigger;
            this.AvatarViewModel.AvatarSelectionDeleted += AvatarViewModel_AvatarSelectionDeleted;
            this.AvatarAdjustmentViewModel.AvatarAdjustmentChanged += AvatarViewModel_AdjustmentChanged;
            this.AvatarActionViewModel.ItemSelectionChanged += AvatarActionViewModel_ItemSelectionChanged;
            this.AvatarActionViewModel.DefaultIdleChanged += AvatarActionViewModel_DefaultIdleChanged;
            this.AvatarViewModel.EmptyCollection += AvatarViewModel_EmptyCollection;
            this.AvatarViewModel.AvatarImporting += AvatarViewModel_AvatarImporting;
            this.AvatarViewModel.ShowSyncAvatarErrorMessage += (sender, e) => PresenterMessageBox.Show(this.WindowOwner, "", Resources.cloud_avatar_error_msg, Resources.Ok, 1);

            UpdateAvatarMicDeviceList();

            // Without a valid install nothing is loaded here, and loading waits for
            // DownloadAvatarCompleted.
            IsShowingAvatar = this.AvatarDownloadViewModel.ValidateAvatarInstall();
            if (IsShowingAvatar)
            {
                await this.AvatarViewModel.LoadAvatarsAsync();
                await this.AvatarActionViewModel.LoadAvatarActionAsync();
            }
        }

        public async Task CheckAndDownloadAvatarModels()
        {
            await AvatarViewModel.CheckAndDownloadAvatarModels();
        }

        // Singleton Design Pattern
        public static MainWindowViewModel GetInstance(string culture, WLogger logger, string downloadAvatarUrl, IRalbeRex nxCloud, LoginResult loginResult)
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        // The constructor runs before the Global values below are set, so the
                        // synchronous part of InitializeAsync sees the earlier Global values.
                        _instance = new MainWindowViewModel();
                        InitializeCulture(culture);
                        Global.Logger = logger;
                        Global.DownloadAvatarUrl = downloadAvatarUrl;
                        Global.RalbeRex = nxCloud;
                        Global.LoginResult = loginResult;
                    }
                }
            }

            return _instance;
        }

        public static void InitializeCulture(string cultureInfo)
        {
            // Only an empty string falls back to en-US. A name CultureInfo does not know makes it
            // throw CultureNotFoundException.
            if (cultureInfo == string.Empty)
            {
                // Default to English(US)
                cultureInfo = "en-US";
            }

            var culture = new CultureInfo(cultureInfo);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // Setting the defaults too covers threads that have not set their own culture.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
