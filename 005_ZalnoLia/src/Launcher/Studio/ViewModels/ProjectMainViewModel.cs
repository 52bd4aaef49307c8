/*
 * Drives the studio's main tabbed window: a fixed Home tab sits at index 0, and each open project
 * gets its own tab after it. Tabs that do not fit the window width are hidden and copied into an
 * overflow "more" list. Project open, rename and close requests arrive from the project manage
 * view model through OnProjectEventHandler. Global events close every project tab before the
 * project location changes, relocalise onboarding titles, and sync the current project when
 * entering present mode. The onboarding walkthrough is wired to the onboarding project's home
 * view. Add, close, mode-switch and window-close actions are refused while the studio is
 * recording. One shared instance is served by Instance, and CloseProjectMain tears it down so the
 * next access builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Launcher.Studio.Models.Project;
using Launcher.Studio.Models;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Launcher.Studio.Common;
using System.Threading;
using Launcher.Studio.ViewModels.SettingsViewModels;
using Launcher.Studio.Views;
using Launcher.Manager;
using CaptureSampleCore;
using Launcher.Studio.Common.Hotkeys;
using Launcher.Studio.Views.HomePage;
using Launcher.Studio.Views.SettingsViews;
using Launcher.Studio.Views.Project;
using System.Threading.Tasks;
using Infralution.Localization.Wpf;
using Launcher.LocalText;
using StudioResources.UserControls;
using psy;
using System.Windows.Threading;

namespace Launcher.Studio.ViewModels
{
    public class ProjectMainViewModel : ObservableObject
    {
        /// <summary>
        /// Captured once at construction and used for the logger, the recording manager, the live
        /// controller and restarting or shutting down the app.
        /// </summary>
        private App app = Application.Current as App;

        private ImageSource _PersonaImg;

        public ProjectSettingsModel projectSetting;

        public AccountViewModel accountViewModel;

        private ProjectManageViewModel manageTab;

        private TabItemModel moreSelected = null;

        /// <summary>
        /// Index of the last tab kept visible in the strip; tabs after it overflow into
        /// MoreTabItems. AddTab recomputes it from the window width. For example, a 1500-wide
        /// window with a 200-wide tool panel gives (1500 - 200 - 100 - 30) / 100 = 11.7, floored to
        /// 11.
        /// </summary>
        private double displayTabItem = 10;

        private ObservableCollection<TabItemModel> _tabItems;

        private ObservableCollection<TabItemModel> _moreTabItems = new ObservableCollection<TabItemModel>();

        private bool _moreOpened = false;

        private bool _moreButtonVisible = false;

        /// <summary>
        /// Blocks a second add while a new project tab is being created; OnCommand_AddTab clears it
        /// again about one second later.
        /// </summary>
        private bool isAddingNewProject = false;

        private int _selectedIndex;

        /// <summary>
        /// Backing field for Instance. DisposeInstance sets it back to null so the next Instance
        /// access constructs a new view model.
        /// </summary>
        private static ProjectMainViewModel _instance = null;

        private bool isStartDriver = false;

        private AudioVideoViewModel _audioVideoController;

        /// <summary>
        /// Set by StartPersona and cleared by StopPersona. While it is false, every frame update
        /// clears PersonaImg instead of copying the preview frame.
        /// </summary>
        private bool _grabFrame = false;

        /// <summary>
        /// Home view of the onboarding project, captured by OpenOnboarding. The Step handlers
        /// dereference it, so they can only run after OpenOnboarding has set it.
        /// </summary>
        public HomePageView onboardPage = null;

        /// <summary>
        /// Commands are created first. The tab list must exist before SelectedIndex is set, because
        /// the setter reads it. After that the frame, onboarding, global-command and persona
        /// handlers are attached.
        /// </summary>
        public ProjectMainViewModel()
        {
            MoreTabCommand = new DelegateCommand(OnCommand_MoreTab);
            AddTabCommand = new DelegateCommand(OnCommand_AddTab);
            SettingCommand = new DelegateCommand(OnCommand_OpenSetting);
            StartVirtualDriverCommand = new DelegateCommand(OnCommand_StartVirtualDriver);
            StopVirtualDriverCommand = new DelegateCommand(OnCommand_StopVirtualDriver);
            ChangeToProCommand = new DelegateCommand(OnCommand_ChangeToPro);
            CloseWindowCommand = new DelegateCommand<object>(OnCommand_CloseWindow);
            CloseTabCommand = new DelegateCommand<object>(OnCommand_CloseTab);

            //Initilize instance variables 
            projectSetting = ProjectSettingsModel.Instance;
            accountViewModel = AccountViewModel.Instance;
            manageTab = ProjectManageViewModel.Instance;

            //Populate tab view list for display
            LoadTabItemList();
            // Selects the Home tab. Because the setter only treats indexes above 0 as projects,
            // this also sets Global.CurrentProjectID to an empty string.
            SelectedIndex = 0;

            AudioVideoController = AudioVideoViewModel.Instance;
            // Each preview frame from the audio/video view model is routed to
            // Instance_FrameUpdated, which decides whether PersonaImg shows it.
            AudioVideoController.FrameUpdated += Instance_FrameUpdated;

            Global.RenameOnboardingProjectEvent += OnRenameOnboardingProject;
            Global.RedoOnboardingEvent += OnRedoOnboarding;

            Global.Subscribe(OnSubscribeGlobalEvent);

            Global.StopPersonaEvent += OnStopPersona;
            Global.StartPersonaEvent += OnStartPersona;
        }

        /// <summary>
        /// Clears the image immediately rather than waiting for the next frame update to do so.
        /// </summary>
        private void OnStopPersona(object send, EventArgs e)
        {
            StopPersona();
            PersonaImg = null;
        }

        private void OnStartPersona(object send, EventArgs e)
        {
            StartPersona();
        }

        /// <summary>
        /// Handles three global commands independently: closing all project tabs, a language
        /// change, and entering present mode. Any exception is logged, not rethrown, so a failure
        /// partway through a bulk close leaves the remaining tabs open.
        /// </summary>
        void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            try
            {
            if (args != null)
            {
                if (args.CommandType == EnumCommandType.CloseOpenProjectTabItems)
                {
                    // Thumbnails are saved before any tab is torn down, so the views still exist
                    // when the save handlers run.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Global.SaveThumbnailEvent != null) Global.SaveThumbnailEvent.Invoke(null, null);
                    });

                    // If the Settings window is showing, it is reparented to the main window,
                    // which is looked up by its title, before project tabs disappear.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Window mainWin = Global.GetWindow("Milerel Presenter Studio");
                        if (mainWin != null)
                        {
                            if (Settings.Instance.IsVisible)
                            {
                                Settings.Instance.Owner = mainWin;
                            }
                        }
                    });

                    Thread.Sleep(1000);

                    // Walks backwards because CloseTab removes items from TabItems. Going from the
                    // end keeps the indexes of tabs not yet visited valid. The Home tab is skipped
                    // by its tag.
                    for (int i = TabItems.Count - 1; i >= 0; i--)
                    {
                        // Each tab is handled in its own synchronous dispatcher call, with a
                        // one-second pause after it. The pauses mean closing N project tabs takes
                        // at least N + 1 seconds, counting the initial pause.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            TabItemModel item = TabItems[i];
                            if (item != null && item.TagName != "homePage")
                            {
                                HomePageView view = item.HomeView;
                                if (view != null)
                                {
                                    view.ClearViewAllScene();
                                    HomePageViewModel vm = view.GetViewModel();
                                    if (vm != null)
                                    {
                                        if (vm._sceneVM != null && vm._sceneVM.SceneList.Count > 0)
                                        {
                                            // The first scene's small thumbnail becomes the
                                            // project's thumbnail, but only when that file exists
                                            // on disk.
                                            if (File.Exists(vm._sceneVM.SceneList[0].SmallThumbPath))
                                            {
                                                Global.CreateOrReplaceImage(vm._sceneVM.SceneList[0].SmallThumbPath, vm._projectModel.ThumbnailPath);
                                            }
                                        }
                                        
                                        // The view model's events are unregistered before CloseTab
                                        // removes the tab.
                                        vm.UnregisterEvent();
                                    }
                                }

                                CloseTab(item.ProjectID);
                            }
                        });

                        Thread.Sleep(1000);
                    }

                    // Once every project tab is closed, the project list is saved with the current
                    // project id and thumbnails are saved again. Then
                    // ReadyToChangedProjectLocation is published so the location change can
                    // proceed.
                    projectSetting.SaveProjectListSettings(Global.CurrentProjectID);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Global.SaveThumbnailEvent != null) Global.SaveThumbnailEvent.Invoke(null, null);
                    });

                    Global.Publish(new GlobalEventArgs(EnumCommandType.ReadyToChangedProjectLocation, null));
                }
                // Onboarding projects show a localised title instead of their stored name. A
                // language change therefore rewrites that title in the open tab headers, the
                // project list and any onboarding projects in the trash.
                if (args.CommandType == EnumCommandType.LanguageChanged)
                {
                    if (TabItems != null && TabItems.Any())
                    {
                        IEnumerable<TabItemModel> projectItems = TabItems.Where(p => p.Project != null && p.Project.IsOnboardProject);
                        if (projectItems != null && projectItems.Any())
                        {
                            foreach (TabItemModel project in projectItems)
                            {
                                project.Header = Lang.WinTitleOnBoarding;
                            }
                        }
                    }

                    if (projectSetting != null)
                    {
                        if (projectSetting.ProjectList != null && projectSetting.ProjectList.Any())
                        {
                            IEnumerable<ProjectEntityModel> projectItems = projectSetting.ProjectList.Where(p => p.IsOnboardProject);
                            if (projectItems != null && projectItems.Any())
                            {
                                foreach (ProjectEntityModel project in projectItems)
                                {
                                    project.ProjectNameForLang = Lang.WinTitleOnBoarding;
                                }
                            }
                        }

                        if (projectSetting.TrashList != null)
                        {
                            foreach (ITrashEntityModel trash in projectSetting.TrashList)
                            {
                                if (trash is ProjectEntityModel)
                                {
                                    ProjectEntityModel project = trash as ProjectEntityModel;
                                    if (project != null && project.IsOnboardProject)
                                    {
                                        project.ProjectNameForLang = Lang.WinTitleOnBoarding;
                                    }
                                }
                            }
                        }
                    }
                }
                // Only a project tab updates the current project and tab. When Home (index 0) is
                // selected, or the index is past the end, the globals keep their previous values.
                if (args.CommandType == EnumCommandType.EnterPresentMode)
                {
                    if (SelectedIndex > 0 && _tabItems != null && _tabItems.Count > SelectedIndex)
                    {
                        TabItemModel model = _tabItems[SelectedIndex];
                        if (model != null)
                        {
                            Global.CurrentProjectID = model.ProjectID;
                            Global.CurrentTab = model;
                        }
                    }
                }
            }
            }
            catch (Exception ex)
            {
                Global.LogError(ex.Message);
            }
        }
        /// <summary>
        /// The preview frame is shown only while grabbing is on and the live controller reports a
        /// capture. Any other frame update sets the image to null, so stopping capture blanks it on
        /// the next frame.
        /// </summary>
        private void Instance_FrameUpdated(object sender, EventArgs e)
        {
            App app = System.Windows.Application.Current as App;
            if (_grabFrame && app != null && app.m_liveController != null && app.m_liveController.IsCaptured())
            {
                PersonaImg = Launcher.Studio.ViewModels.SettingsViewModels.AudioVideoViewModel.Instance.PreviewFrame;
            }
            else
                PersonaImg = null;
        }
        /// <summary>
        /// Raises a change notification on every set, including setting the same value or null.
        /// </summary>
        public ImageSource PersonaImg
        {
            get
            {
                return _PersonaImg;
            }
            set
            {
                _PersonaImg = value;
                OnPropertyChanged("PersonaImg");
            }
        }
        #region --- Property ---

        /// <summary>
        /// Set true by the start-virtual-driver command and false by the stop command and by window
        /// close.
        /// </summary>
        public bool IsStartDriver { get { return isStartDriver; } set { isStartDriver = value; OnPropertyChanged("IsStartDriver"); } }

        public DelegateCommand MoreTabCommand { get; set; }

        public DelegateCommand AddTabCommand { get; set; }

        public DelegateCommand SettingCommand { get; set; }

        public DelegateCommand ChangeToProCommand { get; set; }

        public DelegateCommand<object> CloseWindowCommand { get; set; }

        public DelegateCommand<object> CloseTabCommand { get; set; }

        public DelegateCommand StartVirtualDriverCommand { get; set; }

        public DelegateCommand StopVirtualDriverCommand { get; set; }


        public ObservableCollection<TabItemModel> TabItems
        {
            get
            {
                return _tabItems;
            }
            set
            {
                SetProperty(ref _tabItems, value);
            }
        }

        public ObservableCollection<TabItemModel> MoreTabItems
        {
            get
            {
                return _moreTabItems;
            }
            set
            {
                SetProperty(ref _moreTabItems, value);
            }
        }

        public bool MoreOpened
        {
            get
            {
                return _moreOpened;
            }
            set
            {
                SetProperty(ref _moreOpened, value);
            }
        }

        public bool MoreButtonVisible
        {
            get
            {
                return _moreButtonVisible;
            }
            set
            {
                SetProperty(ref _moreButtonVisible, value);
            }
        }

        /// <summary>
        /// Changing to a different project tab, index 1 or above, first shuts down the global
        /// hotkey hook, disables the avatar and raises StopPersonaEvent, which this class handles
        /// by stopping frame grabbing. Then the tab's project id becomes current. If no hook is
        /// active, the tab's home view registers its global keys. The new index is stored only at
        /// the end, so during these steps the getter still returns the old index.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                if (_tabItems != null)
                {
                    // Indexes 0 and at or past Count both fall to the else branch, which clears
                    // the current project id.
                    if (value > 0 && _tabItems != null && value < _tabItems.Count)
                    {
                        if (_selectedIndex != value)
                        {
                            RemoveGlobalKey();
                            AudioVideoViewModel.Instance.SetEnableAvatar(false);
                            // For example, switching from tab 1 to tab 2 removes the hook, clears
                            // Global.IsHook, and then lets tab 2 register its keys. Reselecting
                            // tab 1 while its hook is active skips both steps.
                            Global.StopPersonaEvent(null, null);
                        }
                        TabItemModel item = _tabItems[value];
                        if (item != null)
                        {
                            Global.CurrentProjectID = item.ProjectID;
                        }
                        if (!Global.IsHook)
                        {
                            // Tabs after Home are created by AddTab, which always gives them a
                            // HomeView.
                            HomePageView view = TabItems[value].HomeView;
                            view._viewModel.AddGlobalKey();
                        }
                    }
                    else
                    {
                        Global.CurrentProjectID = String.Empty;
                    }
                }

                SetProperty(ref _selectedIndex, value);
            }
        }

        /// <summary>
        /// Set only through SetIsEmptyProjectList. It raises no change notification.
        /// </summary>
        public bool IsEmptyProjectList { get; private set; }

        public AudioVideoViewModel AudioVideoController
        {
            get { return _audioVideoController; }
            set
            {
                _audioVideoController = value;
            }
        }
        #endregion

        #region --- Static ---
        /// <summary>
        /// Created lazily on first access. After DisposeInstance clears it, the next access reruns
        /// the constructor, including all of its event subscriptions.
        /// </summary>
        public static ProjectMainViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProjectMainViewModel();
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Shuts the system hook down only when one is active. It then clears the flag so the
        /// SelectedIndex setter will register keys for the next tab.
        /// </summary>
        public void RemoveGlobalKey()
        {
            if (Global.IsHook)
            {
                HotkeysManager.ShutdownSystemHook();
                Global.IsHook = false;
            }
        }

        /// <summary>
        /// Does nothing once the instance has been cleared. Otherwise it disposes the project
        /// settings and manage view models, stops the camera on the live controller, and drops the
        /// shared instance.
        /// </summary>
        public void DisposeInstance()
        {
            if (_instance != null)
            {
                if (projectSetting != null) {
                    projectSetting.DisposeInstance();
                }
                if (manageTab != null) {
                    manageTab.DisposeInstance();
                }

                CameraManager.StopCamera(app.m_liveController);

                _instance = null;
            }
        }
        #region --- Private Method ---

        /// <summary>
        /// Only enables grabbing; the image appears at the next frame update that finds the
        /// controller capturing.
        /// </summary>
        public void StartPersona()
        {
            _grabFrame = true;
        }

        public void StopPersona()
        {
            _grabFrame = false;           
        }

        /// <summary>
        /// Rename onboarding project
        /// </summary>
        private void OnRenameOnboardingProject(object sender, EventArgs e)
        {
            // The sender chooses the target. A project entity is renamed directly, with no tab
            // header change. A tab is renamed, and its header updated, only if it holds the
            // onboarding project. Any other sender, including the null sent by OnCommand_CloseTab,
            // renames the first open onboarding tab, if there is one.
            try
            {
                if (sender != null && sender is Launcher.Studio.Models.ProjectEntityModel)
                {
                    Launcher.Studio.Models.ProjectEntityModel project = sender as Launcher.Studio.Models.ProjectEntityModel;
                    Window mainWin = Global.GetWindow("Milerel Presenter Studio");

                    Launcher.Studio.Views.Project.RenameOnboardingWindow wndProjectNew = new Launcher.Studio.Views.Project.RenameOnboardingWindow();
                    wndProjectNew.SetText(Launcher.LocalText.Lang.MyProject);
                    wndProjectNew.project = project;
                    wndProjectNew.Owner = mainWin;
                    // The modal rename dialog blocks here. The new name is then read back from the
                    // dialog's Name property and written to the project.
                    wndProjectNew.ShowDialog();
                    string strProjectName = wndProjectNew.Name;
                    project.ProjectName = strProjectName;
                }
                else if (sender != null && sender is TabItemModel)
                {
                    TabItemModel tabItem = sender as TabItemModel;
                    if (tabItem != null && tabItem.Project != null && tabItem.Project.IsOnboardProject)
                    {
                        Window mainWin = Global.GetWindow("Milerel Presenter Studio");
                        Launcher.Studio.Views.Project.RenameOnboardingWindow wndProjectNew = new Launcher.Studio.Views.Project.RenameOnboardingWindow();
                        wndProjectNew.SetText(Launcher.LocalText.Lang.MyProject);
                        wndProjectNew.project = tabItem.Project;
                        wndProjectNew.Owner = mainWin;
                        wndProjectNew.ShowDialog();
                        string strProjectName = wndProjectNew.Name;
                        tabItem.Project.ProjectName = strProjectName;
                        // The header is set to the typed name, replacing the localised onboarding
                        // title the tab was created with.
                        tabItem.Header = strProjectName;
                    }
                }
                else
                {
                    if (_tabItems != null && _tabItems.Count > 0)
                    {
                        TabItemModel tabItem = _tabItems.FirstOrDefault(s => s.Project != null && s.Project.IsOnboardProject);
                        if (tabItem != null && tabItem.Project != null && tabItem.Project.IsOnboardProject)
                        {
                            Window mainWin = Global.GetWindow("Milerel Presenter Studio");
                            Launcher.Studio.Views.Project.RenameOnboardingWindow wndProjectNew = new Launcher.Studio.Views.Project.RenameOnboardingWindow();
                            wndProjectNew.SetText(Launcher.LocalText.Lang.MyProject);
                            wndProjectNew.project = tabItem.Project;
                            wndProjectNew.Owner = mainWin;
                            wndProjectNew.ShowDialog();
                            string strProjectName = wndProjectNew.Name;
                            tabItem.Project.ProjectName = strProjectName;
                            tabItem.Header = strProjectName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged through the app logger, and only when the app instance is
                // available.
                if (app != null) app.m_logger.Log(Severity.Error, string.Format("OnRenameOnboardingProject: Exception with detail {0}", ex));
            }
        }

        /// <summary>
        /// Redo onboarding tip
        /// </summary>
        private void OnRedoOnboarding(object sender, EventArgs e)
        {
            // Every project is deselected first, then exactly one onboarding project is selected
            // and the walkthrough is opened. The order of preference is: an onboarding tab already
            // open, an onboarding project in the list, or a newly created one.
            try
            {
                if (projectSetting != null && projectSetting.ProjectList != null)
                {
                    foreach (ProjectEntityModel project in projectSetting.ProjectList)
                    {
                        project.IsSelected = false;
                    }
                }

                if (_tabItems != null && _tabItems.Count > 0)
                {
                    TabItemModel tabItem = _tabItems.FirstOrDefault(s => s.Project != null && s.Project.IsOnboardProject);

                    if (tabItem != null)
                    {
                        int i = _tabItems.IndexOf(tabItem);
                        // Goes through the SelectedIndex setter so the hotkey and current-project
                        // side effects run.
                        SelectedIndex = i;
                        if (tabItem.Project != null)
                            tabItem.Project.IsSelected = true;
                        OpenOnboarding();
                        // Returning here stops the later branches from adding a second tab for the
                        // same onboarding project.
                        return;
                    }
                }

                // Reached only when no onboarding tab is open.
                if (projectSetting != null && projectSetting.ProjectList != null)
                {
                    ProjectEntityModel onboardProject = projectSetting.ProjectList.FirstOrDefault(s => s.IsOnboardProject);
                    if (onboardProject != null)
                    {
                        AddTab(onboardProject);
                        onboardProject.IsSelected = true;
                        OpenOnboarding();
                    }
                    else
                    {
                        ProjectEntityModel projectEntity = manageTab.CreateOnboardingProject();
                        AddTab(projectEntity);
                        projectEntity.IsSelected = true;
                        OpenOnboarding();
                    }
                }
            }
            catch (Exception ex)
            {
                if (app != null) app.m_logger.Log(Severity.Error, string.Format("OnRedoOnboarding: Exception with detail {0}", ex));
            }
        }


        #endregion

        #region --- Public Method ---
        /// <summary>
        /// Matches on exact, case-sensitive project names. Visible tabs are checked first, then the
        /// overflow list.
        /// </summary>
        public bool HasOpenProjectName(string projectName)
        {
            TabItemModel tabItem = TabItems.FirstOrDefault(p => p.Project != null && p.Project.ProjectName == projectName);
            if (tabItem != null)
            {
                return true;
            }

            TabItemModel moreItem = MoreTabItems.FirstOrDefault(p => p.Project.ProjectName == projectName);
            if (moreItem != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The welcome dialog appears only on the first start. The flag is cleared and saved before
        /// the dialog is shown, so it will not appear again even if the app exits while it is open.
        /// </summary>
        public void ShowProjectWelcome()
        {
            Global.LogInfo("ShowProjectWelcome...");

            //Show projects welcome
            if (Properties.Settings.Default.IsFirstStart)
            {
                Properties.Settings.Default.IsFirstStart = false;
                Properties.Settings.Default.Save();

                Window mainWin = manageTab.GetWindow("Milerel Presenter Studio");
                if (mainWin != null)
                {
                    ProjectWelcomeWindow wndWelcome = new ProjectWelcomeWindow();
                    wndWelcome.Owner = mainWin;
                    wndWelcome.ShowDialog();
                }
            }


            //Onboarding Process
            if (projectSetting != null && projectSetting.ProjectList != null)
            {
                // An onboarding project is created whenever none exists. Its tab is opened, and
                // the walkthrough started, only when onboarding mode is active.
                ProjectEntityModel onboardProject = projectSetting.ProjectList.FirstOrDefault(p => p.IsOnboardProject);
                if (onboardProject == null)
                {
                    ProjectEntityModel projectEntity = manageTab.CreateOnboardingProject();
                    if (Global.IsOnBoarding)
                    {
                        if (!OpenTab(projectEntity.ProjectID))
                        {
                            AddTab(projectEntity);
                        }

                        OpenOnboarding();
                    }
                }
            }
        }

        /// <summary>
        /// Moves an overflowed tab to position 1 and selects it, then pushes the tab at the
        /// displayTabItem index into overflow. The tab to push is captured before any removal, so
        /// the index refers to the arrangement before the move. For example, with displayTabItem 3
        /// and tabs Home, A, B, C, D, E, selecting E gives Home, E, A, B, C, D, and C is hidden.
        /// There must be more than displayTabItem tabs, or the indexing throws.
        /// </summary>
        public void SelectProjectItem(TabItemModel model)
        {
            if (model == null) return;
            TabItemModel lastItem = TabItems[(int)displayTabItem];
            TabItems.Remove(model);
            MoreTabItems.Remove(model);
            model.Visible = true;
            TabItems.Insert(1, model);
            SelectedIndex = 1;

            lastItem.Visible = false;
            MoreTabItems.Add(lastItem);
            MoreOpened = false;
        }

        /// <summary>
        /// Starts a new list holding only the Home tab. Its tag name marks it as the tab that bulk
        /// close skips. Project open, rename and close requests from the manage view model are also
        /// hooked here.
        /// </summary>
        private void LoadTabItemList()
        {
            TabItems = new ObservableCollection<TabItemModel>();
            manageTab.ProjectEventHandler += OnProjectEventHandler;
            TabItems.Add(new TabItemModel()
            {
                Header = "Home",
                CurrentTabContentViewModel = manageTab,
                ProjectID = manageTab.GenerateProjectID(),
                TagName = "homePage"
            });
        }

        /// <summary>
        /// Needs the onboarding project to be open in a tab that has a home view; otherwise it does
        /// nothing. Each step handler is removed before being added, so repeated calls leave
        /// exactly one subscription per event.
        /// </summary>
        private void OpenOnboarding()
        {
            ProjectEntityModel onboard = this.projectSetting.ProjectList.FirstOrDefault(s => s.IsOnboardProject);
            if (onboard != null)
            {
                TabItemModel tabItem = this.TabItems.FirstOrDefault(t => t.ProjectID == onboard.ProjectID);
                if (tabItem != null && tabItem.HomeView != null)
                {
                    onboardPage = tabItem.HomeView;
                    onboardPage.OnboardingFinishedEvent -= OnboardingFinished;
                    onboardPage.OnboardingFinishedEvent += OnboardingFinished;
                    onboardPage.SceneListView.ShowOnBoardingStep();
                    onboardPage.SceneListView.Step1 -= Step1;
                    onboardPage.SceneListView.Step1 += Step1;
                    onboardPage.rightPanelView.Step3 -= Step3;
                    onboardPage.rightPanelView.Step3 += Step3;
                    onboardPage.rightPanelView.personaBar.Step2 -= Step2;
                    onboardPage.rightPanelView.personaBar.Step2 += Step2;
                    onboardPage.Step4 -= Step4;
                    onboardPage.Step4 += Step4;
                    onboardPage.Step5 -= Step5;
                    onboardPage.Step5 += Step5;
                    onboardPage.Step6 -= Step6;
                    onboardPage.Step6 += Step6;
                }
            }
        }

        /// <summary>
        /// Only the first dictionary entry is read: its key names the command and its value is the
        /// project. An empty dictionary yields a default pair with a null project, and nothing
        /// happens.
        /// </summary>
        private void OnProjectEventHandler(object sender, Dictionary<string, ProjectEntityModel> e)
        {
            KeyValuePair<string, ProjectEntityModel> first = e.FirstOrDefault();
            ProjectEntityModel entity = first.Value;
            string cmdType = first.Key;
            if (entity != null)
            {
                if (cmdType == "OpenProject")
                {
                    // If the project is already in a tab, that tab is selected; otherwise a new
                    // tab is created.
                    if (!OpenTab(entity.ProjectID))
                    {
                        AddTab(entity);
                    }
                    if (entity.IsOnboardProject)
                    {
                        OpenOnboarding();
                    }
                }
                else if (cmdType == "RenameProject")
                {
                    // Only a tab whose header differs from the project's new name is updated.
                    var item = this.TabItems.FirstOrDefault(s => string.Equals(s.ProjectID, entity.ProjectID) && !string.Equals(s.Header, entity.ProjectName));
                    if (item != null)
                    {
                        item.Header = entity.ProjectName;
                    }
                }
                else if (cmdType == "CloseProject")
                {
                    // The view cleanup runs only for a tab matching both the id and the header.
                    // CloseTab then runs by id alone.
                    var item = this.TabItems.FirstOrDefault(s => string.Equals(s.ProjectID, entity.ProjectID) && string.Equals(s.Header, entity.ProjectName));
                    if (item != null)
                    {
                        HomePageView view = item.HomeView;
                        if (view != null)
                        {
                            view.ClearViewAllScene();
                            HomePageViewModel vm = view.GetViewModel();
                            if (vm != null)
                            {
                                vm.UnregisterEvent();
                            }
                        }
                    }

                    CloseTab(entity.ProjectID);
                }

            }
        }

        /// <summary>
        /// Enables or disables the add-screen button and the right panel on the selected tab. The
        /// Home tab has no home view, so nothing changes there.
        /// </summary>
        public void DoAddaScreen(bool enable)
        {
            TabItemModel tabItem = this._tabItems[_selectedIndex];
            HomePageView homeView = tabItem.HomeView;
            if (homeView != null)
            {
                homeView.btnAddScreen.IsEnabled = enable;
                homeView.rightPanelView.container.IsEnabled = enable;
            }
        }

        /// <summary>
        /// Returns false when no tab has the id, which tells callers to create one with AddTab. A
        /// tab found in the overflow list is moved forward with SelectProjectItem; a visible one is
        /// simply selected.
        /// </summary>
        private bool OpenTab(string id)
        {
            bool flag = false;
            foreach (TabItemModel model in TabItems)
            {
                if (string.Equals(model.ProjectID, id))
                {
                    // SingleOrDefault throws if the same id appears more than once in the overflow
                    // list.
                    TabItemModel item = MoreTabItems.SingleOrDefault(c => c.ProjectID == id);
                    if (item != null)
                    {
                        SelectProjectItem(item);
                    }
                    else
                    {
                        SelectedIndex = TabItems.IndexOf(model);
                    }
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        /// <summary>
        /// Close tab by id
        /// </summary>
        private bool CloseTab(string id)
        {
            // Global.IsClosing stays true for the whole close and is reset before the file
            // cleanup.
            Global.IsClosing = true;
            bool flag = false;
            int index = 0;
            foreach (TabItemModel model in TabItems)
            {
                if (string.Equals(model.ProjectID, id))
                {
                    index = TabItems.IndexOf(model);
                    // Index 0 is never closed, so the Home tab survives a close request carrying
                    // its id.
                    if (index > 0)
                    {
                        // Selection moves one tab to the left before removal. For example, with
                        // tabs Home, A, B and B selected at 2, closing B selects A at 1 and then
                        // removes index 2.
                        if (SelectedIndex == index)
                        {
                            SelectedIndex = index - 1;
                        }
                        flag = true;
                    }
                }
            }
            if (flag)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.ProjectClosed, null));
                TabItems.RemoveAt(index);
            }

            // When only Home remains, the centre panel window is closed and the avatar's event
            // handling is disabled.
            if (TabItems.Count == 1)
            {
                CenterPanelWindow.CloseInstance();
                AvatarHelper.DisableAvatarUnityEventHandle();
            }

            Global.IsClosing = false;

            //Remove unused project files when project was closed.
            ProjectFilesCleaner.Instance.CleanProjectFiles(id);

            // Removing a tab can let overflowed tabs fit again, so visibility and the overflow
            // list are rebuilt.
            UpdateMoreTabItems();

            return flag;
        }

        /// <summary>
        /// Add to tab
        /// </summary>
        private void AddTab(ProjectEntityModel projectModel)
        {
            // Recomputes how many tabs fit from the current window width. The main window must be
            // a ProjectMainView, or the cast throws.
            if (Manager.WindowManager.MainWindow != null)
            {
                var width = Manager.WindowManager.MainWindow.ActualWidth - ((Views.ProjectMainView)Manager.WindowManager.MainWindow).toolPanel.ActualWidth - 100;
                displayTabItem = Math.Floor((width - 30) / 100);
            }

            #region OnCommand_AddTab

            //load homeview
            HomePageView homeView = new HomePageView(projectModel);


            // Onboarding projects get the localised onboarding title as their header instead of
            // their stored name.
            TabItemModel item = new TabItemModel()
            {
                Header = projectModel.IsOnboardProject ? Lang.WinTitleOnBoarding : projectModel.ProjectName,
                CurrentTabContentViewModel = homeView.GetViewModel(),
                ProjectID = projectModel.ProjectID,
                HomeView = homeView,
                Project = projectModel == null ? new ProjectEntityModel() : projectModel
            };

            #endregion

            // When the strip is full, the tab at the displayTabItem index is hidden into overflow,
            // and the new tab is inserted at position 1 so it is visible. For example, with
            // displayTabItem 3 and tabs Home, A, B, C, adding N gives Home, N, A, B, C, with C
            // hidden.
            if (TabItems.Count > displayTabItem)
            {
                TabItemModel lastItem = TabItems[(int)displayTabItem];
                lastItem.Visible = false;
                MoreTabItems.Add(lastItem);

                TabItems.Insert(1, item);
                SelectedIndex = 1;
            }
            else
            {
                TabItems.Add(item);
                SelectedIndex = TabItems.Count - 1;
            }

            //Unblock loading screen and current load event
            homeView.Loaded += (s, e) =>
            {
                //Switch project Event
                Global.Publish(new GlobalEventArgs(EnumCommandType.SwitchToProject, null));
                if (Global.IsOpening)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.DelayLoadScenePage, projectModel.ProjectID));
                }
            };

            MoreButtonVisible = MoreTabItems.Count > 0;
        }
        /// <summary>
        /// Update more tab items
        /// </summary>
        public void UpdateMoreTabItems()
        {
            if (Manager.WindowManager.MainWindow != null)
            {
                var width = Manager.WindowManager.MainWindow.ActualWidth - ((Views.ProjectMainView)Manager.WindowManager.MainWindow).toolPanel.ActualWidth - 100;
                var displayTab = Math.Floor((width - 30) / 100);

                MoreTabItems.Clear();
                for (int i = 0; i < _tabItems.Count; i++)
                {
                    TabItemModel model = TabItems[i];
                    if (i <= displayTab)
                    {
                        model.Visible = true;
                    }
                    else
                    {
                        model.Visible = false;
                        MoreTabItems.Add(model);
                    }
                }

                MoreButtonVisible = MoreTabItems.Count > 0;
                MoreOpened = false;
            }
        }

        #endregion

        #region --- Command ---

        /// <summary>
        /// Only opens the overflow popup; selecting an item or rebuilding the list closes it.
        /// </summary>
        private void OnCommand_MoreTab()
        {
            if (!MoreOpened)
            {
                MoreOpened = true;
            }
        }

        /// <summary>
        /// The one-second reset on a background task ignores repeated clicks while the first tab is
        /// still being created. A full disk or an active recording refuses the add with a message.
        /// </summary>
        private void OnCommand_AddTab()
        {
            if (isAddingNewProject) return;
            if (!Global.CanUseProjectLocation())
            {
                CommonErrorMessageBox messageBox = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.NoEnoughDiskSpaceForProjects, true);
                messageBox.yesBtn.Text = Lang.OKTest;
                messageBox.ShowDialog();
                return;
            }
            if (!app.recordingManager.IsStudioRecording)
            {
                isAddingNewProject = true;
                ProjectEntityModel model = manageTab.CreateProjectItem();
                AddTab(model);
                Task.Factory.StartNew(() => { Thread.Sleep(1000); isAddingNewProject = false; });
            }
            else
            {
                // Notice: cannot be closed during recording
                Window mainWin = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                Global.LogInfo("Show msg -> OnCommand_AddTab");
                RecordingManager.ShowRecordingMsg(mainWin);
            }
        }

        /// <summary>
        /// The main window is disabled while Settings is open, and settingView_Closed re-enables
        /// it. Settings takes the main window's size and position, and is owned by the centre panel
        /// whenever that panel is visible.
        /// </summary>
        private void OnCommand_OpenSetting()
        {
            Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner, null));
            Settings settingView = Settings.Instance;
            Window mainWin = Global.GetWindow("Milerel Presenter Studio");
            if (mainWin != null)
            {
                mainWin.IsEnabled = false;
                settingView.Closed += settingView_Closed;
                settingView.Owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : mainWin;
                settingView.Width = mainWin.ActualWidth;
                settingView.Height = mainWin.ActualHeight;
                settingView.Left = mainWin.Left;
                settingView.Top = mainWin.Top;
                settingView.ShowOnProjectMainWindow();
            }
        }

        /// <summary>
        /// The flag is set before the canvas starts, so bound UI updates even if starting the
        /// canvas throws.
        /// </summary>
        private void OnCommand_StartVirtualDriver()
        {
            IsStartDriver = true;
            PPDriverManager.StartCanvas();
        }

        private void OnCommand_StopVirtualDriver()
        {
            IsStartDriver = false;
            PPDriverManager.StopCanvas();
        }

        /// <summary>
        /// Shows a confirmation unless it has been suppressed, and saves the "don't show again"
        /// choice when it changes. On OK, and only when not recording, thumbnails are saved and the
        /// view model is torn down. The mode settings are then persisted, the login screen is
        /// closed, and the app restarts.
        /// </summary>
        private void OnCommand_ChangeToPro()
        {
            PresenterMessageBoxResult result = PresenterMessageBoxResult.OK;
            Window owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
            if (!Properties.Settings.Default.DontShowMessageSwitchToPro)
            {
                // The initial value is only a placeholder; the out argument overwrites it with the
                // checkbox state.
                bool check = Properties.Settings.Default.DontShowMessageSwitchToPro;
                result = PresenterMessageBox.Show(owner, Lang.SwitchToPro, Lang.SwitchToProMsg, Lang.Back, Lang.Continue, PresenterMessageBoxButton.OKCancel, PresenterMessageBoxImage.Warning, Visibility.Visible, Lang.DontShowAgain, out check);
                if (Properties.Settings.Default.DontShowMessageSwitchToPro != check)
                {
                    Properties.Settings.Default.DontShowMessageSwitchToPro = check;
                    Properties.Settings.Default.Save();
                }
            }
            if (result == PresenterMessageBoxResult.OK)
            {
                if (!app.recordingManager.IsStudioRecording)
                {
                    if (Global.SaveThumbnailEvent != null) Global.SaveThumbnailEvent.Invoke(null, null);
                    Global.ShowLoading(true);
                    CloseProjectMain();
                    Properties.Settings.Default.ChoosenLauncherMode = "Pro";
                    Properties.Settings.Default.ActiveMode = "ProMode";
                    Properties.Settings.Default.IsRestarting = true;
                    Properties.Settings.Default.IsModeSwitch = true;
                    Properties.Settings.Default.Save();
                    if (app.m_loginScreen != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            app.m_loginScreen.Close();
                        });
                    }
                    app.RestartApp();
                }
                else
                {
                    // Notice: cannot be closed during recording
                    Window mainWin = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                    Global.LogInfo("Show msg -> OnCommand_ChangeToPro");
                    RecordingManager.ShowRecordingMsg(mainWin);
                }
            }
        }

        /// <summary>
        /// Re-enables the main window when it still exists. If it is gone, the app may be shut down
        /// instead.
        /// </summary>
        private void settingView_Closed(object sender, EventArgs e)
        {
            Window win = Global.GetWindow("Milerel Presenter Studio");
            if (win != null)
            {
                win.IsEnabled = true;
            }
            else
            {
                CloseApp();
            }
        }

        /// <summary>
        /// Shuts the app down unless the control panel is visible and a login screen exists.
        /// </summary>
        private void CloseApp()
        {
            if (!(app.m_newControlPanel != null && app.m_newControlPanel.IsVisible && app.m_loginScreen != null))
                app.Shutdown();
        }

        /// <summary>
        /// When not recording, thumbnails are saved, the hotkey hook and virtual driver are
        /// stopped, and the rest is deferred by 150 ms to a dispatcher call. That call empties the
        /// copy/cut folder, ignoring per-file and folder errors, and then tears down and closes.
        /// Global.IsClosing is reset when this method returns, before the deferred part runs.
        /// </summary>
        private void OnCommand_CloseWindow(object obj)
        {
            Global.IsClosing = true;
            if (!app.recordingManager.IsStudioRecording)
            {
                if (Global.SaveThumbnailEvent != null) Global.SaveThumbnailEvent.Invoke(null, null);
                RemoveGlobalKey();
                IsStartDriver = false;
                PPDriverManager.StopCanvas();
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(150);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            if (Directory.Exists(Global.CopyAndcutPath))
                            {
                                var files = Directory.GetFiles(Global.CopyAndcutPath);
                                foreach (var item in files)
                                {
                                    try
                                    {
                                        File.Delete(item);
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }

                        CloseProjectMain();
                        CloseApp();
                    });
                });
            }
            else
            {
                // Notice: cannot be closed during recording
                Global.LogInfo("Show msg -> OnCommand_CloseWindow");
                Window mainWin = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                RecordingManager.ShowRecordingMsg(mainWin);
            }
            Global.IsClosing = false;
        }

        /// <summary>
        /// The command parameter is expected to be a ContentPresenter whose content is the tab
        /// model. The onboarding steps popup is hidden first. Raising the rename event with a null
        /// sender prompts a rename of any open onboarding tab before the clicked tab is cleared and
        /// closed.
        /// </summary>
        private void OnCommand_CloseTab(object obj)
        {
            if (Global.currentOnOnBoardingSteps != null) Global.currentOnOnBoardingSteps.IsOpen = false;
            if (!app.recordingManager.IsStudioRecording)
            {
                ContentPresenter contentPresenter = obj as System.Windows.Controls.ContentPresenter;
                if (contentPresenter != null && contentPresenter.Content is TabItemModel)
                {
                    TabItemModel item = contentPresenter.Content as TabItemModel;
                    if (item != null)
                    {
                        if (Global.RenameOnboardingProjectEvent != null) Global.RenameOnboardingProjectEvent.Invoke(null, null);
                        HomePageView view = item.HomeView;
                        if (view != null)
                        {
                            view.ClearViewAllScene();
                            HomePageViewModel vm = view.GetViewModel();
                            if (vm != null)
                            {
                                vm.UnregisterEvent();
                            }
                        }
                        CloseTab(item.ProjectID);
                    }
                }
            }
            else
            {
                // Notice: cannot be closed during recording
                Global.LogInfo("Show msg -> OnCommand_CloseTab");
                Window mainWin = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                RecordingManager.ShowRecordingMsg(mainWin);
            }
        }

        #endregion

        #region Public Method

        /// <summary>
        /// The project list is saved first, while the current project id is still set.
        /// CloseStudioMode is raised as a property change unless the close came from the taskbar.
        /// Events and global subscriptions are released, and the shared instances are disposed,
        /// with this one last.
        /// </summary>
        public void CloseProjectMain(bool isTaskbarClose = false)
        {
            projectSetting.SaveProjectListSettings(Global.CurrentProjectID);
            if (!isTaskbarClose)
            {
                OnPropertyChanged("CloseStudioMode");
            }
            manageTab.UnregisterEventProjectEntity();
            Global.UnSubscribe(OnSubscribeGlobalEvent);
            Global.ShowLoading(false);
            AboutViewModel.Instance.DisposeResouces();
            GeneralViewModel.Instance.DisposeResouces();
            ProjectManageViewModel.Instance.DisposeInstance();
            DisposeInstance();
        }

        public void SetIsEmptyProjectList(bool isEmptyProjectList)
        {
            IsEmptyProjectList = isEmptyProjectList;
        }

        /// <summary>
        /// Raises an OpenStudioMode property change, which has no backing property, for the bound
        /// view to react to.
        /// </summary>
        public void ShowProjectManageView()
        {
            OnPropertyChanged("OpenStudioMode");
        }

        /// <summary>
        /// Selects Home first so the onboarding tab is no longer selected, then clears its view and
        /// closes it by id.
        /// </summary>
        public void OnboardingFinished(object sender, EventArgs e)
        {
            SelectedIndex = 0;
            if (_tabItems != null && _tabItems.Count > 0)
            {
                TabItemModel tabItem = _tabItems.FirstOrDefault(s => s.Project != null && s.Project.IsOnboardProject);

                HomePageView view = tabItem.HomeView;
                if (view != null)
                {
                    view.ClearViewAllScene();
                    HomePageViewModel vm = view.GetViewModel();
                    if (vm != null)
                    {
                        vm.UnregisterEvent();
                    }
                }
                CloseTab(tabItem.ProjectID);
            }
        }

        /// <summary>
        /// Starts the walkthrough by marking the scene list as non-empty and unchecking notes,
        /// persona and persona effects. The later steps check these options one at a time.
        /// </summary>
        public void Step1(object sender, RoutedEventArgs e)
        {
            if (onboardPage.SceneListView.DataContext != null)
            {
                (onboardPage.SceneListView.DataContext as SceneListViewModel).SetIsEmptySceneList(false);
            }
            onboardPage.rightPanelView.cbxNotes.IsChecked = false;
            onboardPage.rightPanelView.cbxPersona.IsChecked = false;
            onboardPage.rightPanelView.cbxPersonaEffects.IsChecked = false;
        }

        public void Step2(object sender, RoutedEventArgs e)
        {
            // Step 2 only opens the right panel's step 3 popup.
            onboardPage.rightPanelView.ShowpopupOnBoardingStep3();
        }

        /// <summary>
        /// Step 3 turns on notes and persona but leaves persona effects off.
        /// </summary>
        public void Step3(object sender, RoutedEventArgs e)
        {
            onboardPage.rightPanelView.cbxNotes.IsChecked = true;
            onboardPage.rightPanelView.cbxPersona.IsChecked = true;
            onboardPage.rightPanelView.cbxPersonaEffects.IsChecked = false;
        }

        /// <summary>
        /// Step 4 turns on all three panel options.
        /// </summary>
        public void Step4(object sender, RoutedEventArgs e)
        {
            onboardPage.rightPanelView.cbxNotes.IsChecked = true;
            onboardPage.rightPanelView.cbxPersona.IsChecked = true;
            onboardPage.rightPanelView.cbxPersonaEffects.IsChecked = true;
        }

        public void Step5(object sender, RoutedEventArgs e)
        {
            // Step 5 checks the fill button on the onboarding page. Step 6 makes no change.
            onboardPage.btnFill.IsChecked = true;
        }
        public void Step6(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
