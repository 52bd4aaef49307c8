/*
 * Backs the general settings page as one shared instance, reading and writing recording and
 * projects folders straight to the persisted application settings and saving on every write.
 * Changing the projects folder is a chain of messages on Global's publish/subscribe bus. The
 * command checks disk space, sets IsProcessing and publishes either a close-tabs request or
 * ReadyToChangedProjectLocation. The handler then moves each project on a background task,
 * switches ProjectsLocation on the UI thread and publishes ProjectLocationChanged. DisposeResouces
 * unsubscribes and clears the shared instance.
 */
using Launcher.Manager;
using Launcher.LocalText;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Views.HomePage;
using StudioResources.UserControls;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Launcher.Studio.ViewModels.SettingsViewModels
{
    public class GeneralViewModel : ObservableObject
    {
        /// <summary>
        /// Every assignment is saved at once, so the constructor's fallback value is persisted too.
        /// </summary>
        public string RecordingsLocation
        {
            get
            {
                return Settings.Default.RecordedFileLocation;
            }
            set
            {
                Settings.Default.RecordedFileLocation = value;
                Settings.Default.Save();
                OnPropertyChanged("RecordingsLocation");
            }
        }

        /// <summary>
        /// Besides saving, the setter passes the path to Global.RegisterCurrentUserData under the
        /// key ProjectsLocation, so the constructor fallback and a completed move also update that
        /// record.
        /// </summary>
        public string ProjectsLocation
        {
            get
            {
                return Settings.Default.ProjectsLocation;
            }
            set
            {
                Settings.Default.ProjectsLocation = value;
                Settings.Default.Save();
                Global.RegisterCurrentUserData("ProjectsLocation", value);
                OnPropertyChanged("ProjectsLocation");
            }
        }

        private bool _IsProcessing = false;
        /// <summary>
        /// True from the moment a new projects folder passes the space check until the move handler
        /// finishes or LoadedProjectsFromNewLocation arrives; both of those paths clear it through
        /// the dispatcher.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return _IsProcessing;
            }
            set
            {
                if (_IsProcessing != value)
                {
                    _IsProcessing = value;
                    OnPropertyChanged("IsProcessing");
                }
            }
        }

        /// <summary>
        /// Folder picked in the dialog but not yet applied; ProjectsLocation takes this value only
        /// when every per-folder move reports success.
        /// </summary>
        public string SelectedProjectsLocation { get; private set; }


        private bool _IsRememberLauncherMode = false;
        /// <summary>
        /// Mirrors Settings.Default.RememberLauncherMode and is refreshed from it on
        /// RememberLauncherModeChanged; this setter does not write the setting back.
        /// </summary>
        public bool IsRememberLauncherMode
        {
            get
            {
                return _IsRememberLauncherMode;
            }
            set
            {
                if (_IsRememberLauncherMode != value)
                {
                    _IsRememberLauncherMode = value;
                    OnPropertyChanged("IsRememberLauncherMode");
                }
            }
        }

        /// <summary>
        /// Read-only here; SaveProjectsToDriveCommand changes the setting and raises the change
        /// notification for this name.
        /// </summary>
        public bool SaveProjectsToDrive
        {
            get
            {
                return Settings.Default.SaveProjectsToDrive;
            }
        }

        public bool EnableDriveFeature
        {
            get
            {
                return Global.EnableDriveFeature;
            }
        }

        public DelegateCommand<object> SelectRecordingsLocationCommand { get; set; }
        public DelegateCommand<object> SelectProjectsLocationCommand { get; set; }
        public DelegateCommand<object> ChooseLauncherModeCommand { get; set; }
        public DelegateCommand<object> SaveProjectsToDriveCommand { get; set; }

        /// <summary>
        /// Backing field for Instance; DisposeResouces clears it so the next access builds and
        /// subscribes a new object.
        /// </summary>
        private static GeneralViewModel _instance = null;
        /// <summary>
        /// Private, so objects are created only through Instance.
        /// </summary>
        private GeneralViewModel()
        {
            SelectRecordingsLocationCommand = new DelegateCommand<object>(OnCommand_SelectRecordingsLocation);
            SelectProjectsLocationCommand = new DelegateCommand<object>(OnCommand_SelectProjectsLocation);
            ChooseLauncherModeCommand = new DelegateCommand<object>(OnCommand_ChooseLauncherMode);
            SaveProjectsToDriveCommand = new DelegateCommand<object>(OnCommand_SaveProjectsToDrive);

            IsRememberLauncherMode = Settings.Default.RememberLauncherMode;
            // Publish calls in this class come from background tasks, so the handler marshals
            // property writes to the UI thread with the dispatcher.
            Global.Subscribe(OnReceiveGlobalMessage);

            // On an empty setting the Videos folder is used; if that lookup throws, the
            // placeholder text is stored and, since the setter saves, persists.
            if (string.IsNullOrEmpty(RecordingsLocation))
            {
                try
                {
                    RecordingsLocation = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                }
                catch
                {
                    RecordingsLocation = "Not available";
                }
            }

            if (string.IsNullOrEmpty(ProjectsLocation))
            {
                try
                {
                    // Same fallback for projects using Global's per-user default; the setter also
                    // registers the value.
                    ProjectsLocation = Global.ProjectLocationForCurrentUser;
                }
                catch
                {
                    ProjectsLocation = "Not available";
                }
            }
        }

        private void OnReceiveGlobalMessage(GlobalEventArgs args)
        {
            if (args != null)
            {
                if (args.CommandType == EnumCommandType.ReadyToChangedProjectLocation)
                {
                    // Runs off the UI thread because whole folder trees are copied and deleted.
                    Task.Factory.StartNew(() =>
                    {
                        // Each immediate subfolder of the fixed folder under the current location
                        // moves to the same relative place under the selected location; results
                        // are ANDed, so one failure leaves ProjectsLocation unchanged.
                        string currentFolderName = Path.Combine(ProjectsLocation, "Milerel Presenter");
                        DirectoryInfo dr = new DirectoryInfo(currentFolderName);
                        DirectoryInfo[] drs = dr.GetDirectories();
                        bool processResult = true;
                        foreach (var d in drs)
                        {
                            string previousTargetPath = Path.Combine(ProjectsLocation, "Milerel Presenter", d.Name);
                            string newTargetPath = Path.Combine(SelectedProjectsLocation, "Milerel Presenter", d.Name);
                            processResult &= ProcessChangingProjectsLocation(previousTargetPath, newTargetPath);
                        }
                        // A non-recursive Directory.Delete throws unless the folder is empty, so
                        // it only succeeds after every subfolder was removed; otherwise the error
                        // is logged and the flow continues.
                        try { Directory.Delete(currentFolderName); }
                        catch (Exception ex) { Global.LogError("Delete Milerel Presenter folder error: " + ex); }
                        App.Current.Dispatcher.Invoke(() =>
                        {
                            // IsProcessing is cleared whether or not the move succeeded.
                            if (processResult)
                            {
                                ProjectsLocation = SelectedProjectsLocation;
                                Global.ResetProjectLocationForLoginUser();

                            }
                            IsProcessing = false;
                        });
                        // Sent after the dispatcher call returns, so listeners see the updated
                        // ProjectsLocation when it changed.
                        Global.Publish(new GlobalEventArgs(EnumCommandType.ProjectLocationChanged));
                    });
                }
                else if (args.CommandType == EnumCommandType.LoadedProjectsFromNewLocation)
                {
                    // Ends the busy state once projects from the new location have been loaded.
                    App.Current.Dispatcher.Invoke(() => IsProcessing = false);
                }

                else if (args.CommandType == EnumCommandType.RememberLauncherModeChanged)
                {
                    IsRememberLauncherMode = Settings.Default.RememberLauncherMode;
                }
            }
        }

        private void OnCommand_SaveProjectsToDrive(object obj)
        {
            try
            {
                // A non-bool parameter makes the cast throw before assignment, so the setting
                // stays as it was and only the error is logged.
                Settings.Default.SaveProjectsToDrive = (bool)obj;
                Settings.Default.Save();
                OnPropertyChanged("SaveProjectsToDrive");
            }
            catch(Exception ex)
            {
                Global.LogError("OnCommand_SaveProjectsToDrive error: " + ex);
            }
        }

        private void OnCommand_SelectRecordingsLocation(object obj)
        {
            // The dialog opens at the current folder; cancelling leaves the setting untouched.
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = RecordingsLocation;
                var resultDialog = dlg.ShowDialog();
                if (resultDialog == System.Windows.Forms.DialogResult.OK)
                {
                    RecordingsLocation = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Returns true only when GetHardDiskFreeSpace reports more than 1 for the derived drive;
        /// any exception is logged and counts as too little space.
        /// </summary>
        private bool CheckEnoughDiskSpace(string newLocation)
        {
            try
            {
                string drive = SelectedProjectsLocation.Substring(0, AppDomain.CurrentDomain.BaseDirectory.IndexOf(':'));
                double freeGB = Global.GetHardDiskFreeSpace(drive);
                return freeGB > 1;
            }
            catch(Exception ex) {
                Global.LogError("CheckEnoughDiskSpace error: " + ex);
            }
            return false;
        }

        private void OnCommand_SelectProjectsLocation(object obj)
        {
            var _App = System.Windows.Application.Current as App;
            // A folder change is refused during a studio recording; the recording message appears
            // over the center panel if visible, else over the window found by title.
            if (_App.recordingManager!=null && _App.recordingManager.IsStudioRecording)
            {
                var main = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                Global.LogInfo("Show msg -> OnCommand_SelectProjectsLocation");
                RecordingManager.ShowRecordingMsg(main);
            }
            else
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    dlg.SelectedPath = ProjectsLocation;
                    var resultDialog = dlg.ShowDialog();
                    if (resultDialog == System.Windows.Forms.DialogResult.OK)
                    {
                        // Stored before the space check because both the check and the later move
                        // handler read it.
                        SelectedProjectsLocation = dlg.SelectedPath;
                        if (!CheckEnoughDiskSpace(SelectedProjectsLocation))
                        {
                            CommonErrorMessageBox cmsg = new CommonErrorMessageBox(Lang.fullDiskSpace, Lang.NoEnoughDiskSpaceForProjects, true, 0);
                            cmsg.yesBtn.Text = Lang.OKTest;
                            cmsg.ShowDialog();
                            return;
                        }
                        IsProcessing = true;
                        var main = Global.GetWindow("Milerel Presenter Studio");

                        // With the studio window open, tabs are first asked to close through
                        // CloseOpenProjectTabItems; otherwise ReadyToChangedProjectLocation goes
                        // out directly and the handler starts the move.
                        Task.Factory.StartNew(() =>
                        {
                            if (main != null)
                            {
                                Global.Publish(new GlobalEventArgs(EnumCommandType.CloseOpenProjectTabItems));
                            }
                            else
                            {
                                Global.Publish(new GlobalEventArgs(EnumCommandType.ReadyToChangedProjectLocation));
                            }
                        });
                    }
                }
            }            
        }

        /// <summary>
        /// Returns true even when some folders were skipped; false comes only from an access error
        /// or an exception outside the per-project handling.
        /// </summary>
        private bool ProcessChangingProjectsLocation(string previousTargetPath, string newTargetPath)
        {
            try
            {
                if (previousTargetPath == newTargetPath)
                {
                    return true;
                }

                // A missing source is created empty so GetDirectories does not throw; with no
                // projects allMoved stays true and the folder is removed again below.
                if (!Directory.Exists(previousTargetPath))
                {
                    Directory.CreateDirectory(previousTargetPath);
                }

                bool allMoved = true;
                var projectList = Directory.GetDirectories(previousTargetPath);
                foreach (var project in projectList)
                {
                    string newProjectFolderName = null;
                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(project);
                        // Only folders containing data.ppstd are moved; others stay behind and
                        // mark the move incomplete, which keeps the source folder.
                        if (IsPP4ProjectFolder(di))
                        {
                            newProjectFolderName = GetNoConfictProjectName(di.Name, newTargetPath);
                            CopyDirectory(project, newProjectFolderName);
                            // Cleared after a successful copy so that a failure while deleting the
                            // source does not make the catch below remove the new copy.
                            newProjectFolderName = null;
                            DeleteDirectory(project);
                        }
                        else
                        {
                            allMoved = false;
                        }
                    }
                    catch(UnauthorizedAccessException ex)
                    {
                        // An access error stops this folder at once: the user is told on the UI
                        // thread and false makes the caller keep the old location.
                        App.Current.Dispatcher.Invoke((Action)delegate
                        {
                            PresenterMessageBox.Show(Views.SettingsViews.Settings.Instance, Lang.ProjectNotBeMovedTitle, 
                                Lang.ProjectNotBeMovedText, Lang.OkayText, 1);
                        });
                        Global.LogError("ProcessChangingProjectsLocation error: " + ex);
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Global.LogDebug(string.Format("Move project {0} failed, error: {1}", project, ex));
                        // Other failures remove the partial copy; a null name is a no-op because
                        // Directory.Exists returns false for null.
                        DeleteDirectory(newProjectFolderName);
                        allMoved = false;
                    }
                }

                // The prefix check keeps the source when the destination lies inside it, e.g.
                // moving from D:\P to D:\P\New must not delete D:\P.
                if (allMoved && !newTargetPath.StartsWith(previousTargetPath))
                {
                    DeleteDirectory(previousTargetPath);
                }
                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                App.Current.Dispatcher.Invoke((Action)delegate
                {
                    PresenterMessageBox.Show(Views.SettingsViews.Settings.Instance, Lang.ProjectNotBeMovedTitle,
                                Lang.ProjectNotBeMovedText, Lang.OkayText, 1);
                });
                Global.LogError("ProcessChangingProjectsLocation error: " + ex);
            }
            catch (Exception ex)
            {
                Global.LogError("ProcessChangingProjectsLocation error: " + ex);
            }
            return false;
        }



        /// <summary>
        /// Example: with Demo and Demo (1) already in the target, count tries 1 then 2 and returns
        /// the full path ending in Demo (2).
        /// </summary>
        private string GetNoConfictProjectName(string folderName, string newTargetPath)
        {
            string newProjecPath = Path.Combine(newTargetPath, folderName);
            int count = 1;
            while (IsProjectFolderConflict(newProjecPath))
            {
                newProjecPath = Path.Combine(newTargetPath, folderName + string.Format(" ({0})", count++));
            }
            return newProjecPath;
        }

        private bool IsProjectFolderConflict(string newTargetPath)
        {
            DirectoryInfo di = new DirectoryInfo(newTargetPath);
            return di.Exists;
        }

        /// <summary>
        /// A folder counts as a project only if it exists and contains data.ppstd; errors are
        /// logged and treated as not a project.
        /// </summary>
        private bool IsPP4ProjectFolder(DirectoryInfo directory)
        {
            try
            {
                if (directory.Exists)
                {
                    string projectFile = Path.Combine(directory.FullName, "data.ppstd");
                    if (File.Exists(projectFile))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("IsPP4ProjectFolder error: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Returns quietly for a missing or null path; subfolders are deleted depth first before
        /// the recursive delete of the folder itself.
        /// </summary>
        private void DeleteDirectory(string sourceFolderName)
        {
            if (!Directory.Exists(sourceFolderName))
            {
                return;
            }
            string[] folders = Directory.GetDirectories(sourceFolderName);
            if (Directory.Exists(sourceFolderName))
            {
                for (int i = 0; i < folders.Length; i++)
                {
                    DeleteDirectory(folders[i]);
                }
            }
            Directory.Delete(sourceFolderName, true);
        }

        /// <summary>
        /// Only the top level gets special handling of project and image files; nested folders are
        /// copied file for file.
        /// </summary>
        private void CopyDirectory(string sourceFolderName, string destFolderName, bool isTopLevelFolder = true)
        {
            if (!(Directory.Exists(sourceFolderName)))
            {
                return;
            }
            var files = Directory.GetFiles(sourceFolderName);
            if (isTopLevelFolder)
            {
                var destDirectoryInfo = new DirectoryInfo(destFolderName);
                var sourceDirectoryInfo = new DirectoryInfo(sourceFolderName);
                if (!destDirectoryInfo.Exists)
                {
                    Directory.CreateDirectory(destFolderName);
                }

                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo file = new FileInfo(files[i]);
                    switch (file.Extension)
                    {
                        // The project file is loaded and saved again with ProjectName set to the
                        // destination folder name, so a Demo (1) copy carries that name; a load
                        // failure throws, and the caller's catch removes the copy.
                        case ".ppstd":
                            {
                                ProjectEntityModel project = new ProjectEntityModel();
                                bool isSuccded = project.Deserialize(files[i]);
                                if (!isSuccded)
                                {
                                    throw new InvalidDataException("Project file could not be read: " + files[i]);
                                }
                                project.ProjectName = destDirectoryInfo.Name;
                                project.SaveProjectToXml(destFolderName);
                                break;
                            }
                        // Any top-level .png is written under the fixed name thumbnail.png.
                        case ".png":
                            {
                                File.Copy(files[i], Path.Combine(destFolderName, "thumbnail.png"));
                                break;
                            }
                        default:
                            {
                                // The target path is made by text replacement of the source
                                // prefix; File.Copy without overwrite throws if the file already
                                // exists.
                                string destFile = files[i].Replace(sourceFolderName, destFolderName);
                                File.Copy(files[i], destFile);
                                break;
                            }

                    }

                }
            }
            else
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string destFile = files[i].Replace(sourceFolderName, destFolderName);
                    File.Copy(files[i], destFile);
                }
            }

            string[] sub = Directory.GetDirectories(sourceFolderName);
            if (Directory.Exists(sourceFolderName))
            {
                for (int i = 0; i < sub.Length; i++)
                {
                    // Each subfolder is created before recursing with isTopLevelFolder false.
                    string destSubFolder = sub[i].Replace(sourceFolderName, destFolderName);
                    Directory.CreateDirectory(destSubFolder);
                    CopyDirectory(sub[i], destSubFolder, false);
                }
            }
        }

        private void OnCommand_ChooseLauncherMode(object obj)
        {
            // Text equal to true in any case turns remembering on, while null or anything else
            // turns it off; when on, the mode is fixed to Studio, and otherwise
            // ChoosenLauncherMode keeps its old value.
            Settings.Default.RememberLauncherMode = obj != null && obj.ToString().ToLower() == "true";
            if (Settings.Default.RememberLauncherMode)
            {
                Settings.Default.ChoosenLauncherMode = "Studio";
            }
            Settings.Default.Save();
            // This instance's own handler picks the message up and refreshes
            // IsRememberLauncherMode from the saved setting.
            Global.Publish(new GlobalEventArgs(EnumCommandType.RememberLauncherModeChanged));
        }

        /// <summary>
        /// Without this call the old object stays subscribed and Instance keeps returning it.
        /// </summary>
        public void DisposeResouces()
        {
            Global.UnSubscribe(OnReceiveGlobalMessage);
            _instance = null;
        }

        /// <summary>
        /// Builds the object on first access and again after DisposeResouces.
        /// </summary>
        public static GeneralViewModel Instance
        {
            get {
                if(_instance == null)
                {
                    _instance = new GeneralViewModel();
                }
                return _instance;
            }
        }
    }
}
