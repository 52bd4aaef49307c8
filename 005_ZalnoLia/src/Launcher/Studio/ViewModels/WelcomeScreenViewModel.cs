/*
 * Backs the welcome screen. At construction it reads the app version and last-update text from a
 * WelcomeScreenModel and creates three commands. Two of the commands close the window passed in
 * without marking it as a shutdown. They then start studio or production mode, or force a logout
 * through the App when the drive subscription has expired. The third command saves whether to
 * remember the launcher mode and publishes a global event. A lazily created static Instance gives
 * one shared view model, though the public constructor still allows separate ones.
 */
using System;
using Launcher.Studio.Models;
using Launcher.Studio.Common;
using System.Windows;
using Launcher.Studio.Views;

namespace Launcher.Studio.ViewModels
{
    public class WelcomeScreenViewModel : ObservableObject
    {
        /// <summary>
        /// Created on the first read of Instance and then kept in this static field.
        /// </summary>
        private static WelcomeScreenViewModel _instance = null;

        public DelegateCommand<object> OpenStudioModeCommand { get; set; }
        public DelegateCommand<object> OpenProductionModeCommand { get; set; }
        public DelegateCommand<object> ChooseLauncherModeCommand { get; set; }

        WelcomeScreenModel _model = new WelcomeScreenModel();
        string _appVersion = null;
        string _lastUpdated = null;

        public  WelcomeScreenViewModel() 
        {
           
            OpenStudioModeCommand = new DelegateCommand<object>(OnCommand_OpenStudioMode);
            OpenProductionModeCommand = new DelegateCommand<object>(OnCommand_OpenProductionMode);
            ChooseLauncherModeCommand = new DelegateCommand<object>(OnCommand_ChooseLauncherMode);
            // Both values are read once here. Later changes in the model show up only if these
            // setters are called again.
            AppVersion = _model.AppVersion();
            LastUpdated = _model.LastUpdated();
        }

        public string AppVersion
        {
            // A null backing value reads back as an empty string, so bindings never receive null.
            get  { if (_appVersion == null) _appVersion = string.Empty ; return _appVersion; }
            set
            {
                SetProperty(ref _appVersion, value);
            }
        }

        public string LastUpdated
        {
            get { if (_lastUpdated == null) _lastUpdated = string.Empty; return _lastUpdated; }
            set
            {
                SetProperty(ref _lastUpdated, value);
            }
        }


        void OnCommand_ChooseLauncherMode(object obj)
        {

            // The parameter is matched by its lowercased string form, so a bool true or the text
            // "True" turns remembering on. A null parameter or any other value turns it off.
            if (obj != null && obj.ToString().ToLower() == "true")
            {
                Properties.Settings.Default.RememberLauncherMode = true;
                // Switching remembering on resets the stored mode to empty. The else branch leaves
                // the stored mode unchanged.
                Properties.Settings.Default.ChoosenLauncherMode = "";
                Properties.Settings.Default.Save();
            }
            else
            {
                Properties.Settings.Default.RememberLauncherMode = false;
                Properties.Settings.Default.Save();
            }

            // Published after either branch has saved, so listeners always see the setting already
            // persisted.
            Global.Publish(new GlobalEventArgs(EnumCommandType.RememberLauncherModeChanged, null));
        }
        void OnCommand_OpenStudioMode(object obj)
        {
            var welcomeScreen = obj as WelcomeScreen;

            if (welcomeScreen != null)
            {
                // Cleared before Close, so anything that runs while the window closes sees a mode
                // switch rather than an application shutdown.
                welcomeScreen.IsShutdown = false;
                welcomeScreen.Close();
            }
            // When the subscription has expired, the command asks the App for a forced logout
            // instead of opening studio mode. The window is closed either way.
            if (Common.Global.DriveSubscriptionExpired)
            {
                App app = Application.Current as App;
                app.m_controlPanel_ButtonClicked("LogoutForce");
            }
            else
                Common.Global.StartStudioMode();
        }

        void OnCommand_OpenProductionMode(object obj)
        {
            
            var welcomeScreen = obj as WelcomeScreen;
            if (welcomeScreen != null)
            {
                // Same close-then-route order as the studio command, but it starts production
                // mode.
                welcomeScreen.IsShutdown = false;
                welcomeScreen.Close();
            }
            if (Common.Global.DriveSubscriptionExpired)
            {
                App app = Application.Current as App;
                app.m_controlPanel_ButtonClicked("LogoutForce");
            }
            else
                Common.Global.StartProductionMode();
        }


        /// <summary>
        /// Forwards closing to the model. This is the only teardown the view model itself performs.
        /// </summary>
        public void Close()
        {
            _model.Close();
        }
        public static WelcomeScreenViewModel Instance
        {
            get
            {
                // Checked without locking. The first reader builds the instance, which also runs
                // the constructor's reads from the model.
                if (_instance == null)
                {
                    _instance = new WelcomeScreenViewModel();
                }
                return _instance;
            }
        }

    }

}
