/*
 * Keeps the in-memory list of the user's projects and trashed items, built by scanning the
 * projects folder on disk. A shared instance is created on first access and does the loading. It
 * scans each folder, deserializes each data file, looks up the sync status in the drive cache and
 * adds entries to ProjectList or TrashList on the UI thread; trashed recordings are appended after
 * that. The other methods find projects by name or ID, make names that do not clash, decide
 * whether a project may sync, and rename clashing upload projects, saving each change through the
 * project's own Serialize.
 */
using Launcher.LocalText;
using Launcher.Studio.Common;
using Launcher.Studio.Models.Drive;
using Launcher.Studio.ViewModels.Drive;
using Launcher.Manager;
using StudioResources.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Launcher.Studio.Models
{
    public class ProjectSettingsModel : ObservableObject
    {
        /// <summary>
        /// Both lists are replaced, not cleared, on each LoadFromProjectsLocation call, so code
        /// holding the old references keeps the previous contents.
        /// </summary>
        public ObservableCollection<ProjectEntityModel> ProjectList;
        /// <summary>
        /// Holds trashed projects and trashed recordings together; lookups match its items by
        /// LocalItemID.
        /// </summary>
        public ObservableCollection<ITrashEntityModel> TrashList;

        /// <summary>
        /// Backing field for Instance. DisposeInstance resets it, so the next access rebuilds the
        /// lists from disk.
        /// </summary>
        private static ProjectSettingsModel _instance = null;
        public ProjectSettingsModel()
        {
            // Must run first, because it creates TrashList, which LoadRecordingTrashData then
            // appends to.
            LoadFromProjectsLocation();
            LoadRecordingTrashData();
        }
        private void LoadRecordingTrashData()
        {
            try
            {
                // Keeps only recordings flagged IsTrash. A null list adds nothing, and an
                // exception is logged and leaves the trash list as built so far.
                List<RecordingData> recordingdataList = RecordingDatasManager.GetRecordingDatas();
                if (recordingdataList != null)
                {
                    foreach (RecordingData recordingData in recordingdataList)
                    {
                        if (recordingData.IsTrash)
                        {
                            TrashList.Add(recordingData);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Global.LogError("LoadRecordingTrashData error: " + e);
            }
        }
        public void LoadFromProjectsLocation()
        {
            try
            {
                // The new collections are created on the UI thread because views are bound to
                // them. A missing projects folder throws below; the exception is logged and both
                // lists stay empty.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProjectList = new ObservableCollection<ProjectEntityModel>();
                    TrashList = new ObservableCollection<ITrashEntityModel>();
                })); 
                //1. Get projects location
                string projectLocation = Global.ProjectLocationForCurrentUser;

                //2. Get first level directories
                string[] projectDirectories = Directory.GetDirectories(projectLocation);

                //3. update all project's data file version
                List<string> dataFilePathList = new List<string>();
                foreach (string directory in projectDirectories)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(directory);
                    string dataFilePath = Path.Combine(directory, "data.ppstd");
                    // Gives each folder a single data.ppstd. When that file is absent and exactly
                    // one other .ppstd file exists, it is renamed, so Demo/Demo.ppstd becomes
                    // Demo/data.ppstd. Folders with no .ppstd file, or several, are skipped.
                    if (!File.Exists(dataFilePath))
                    {
                        FileInfo[] fileInfos = dirInfo.GetFiles("*.ppstd");
                        if (fileInfos.Length == 1)
                        {
                            File.Move(fileInfos[0].FullName, dataFilePath);
                            dataFilePathList.Add(dataFilePath);
                        }
                    }
                    else
                    {
                        dataFilePathList.Add(dataFilePath);
                    }
                }

                //4. Create project entity according to data file
                foreach (string dataFilePath in dataFilePathList)
                {
                    // Waits 50 ms before each project is deserialized, so twenty projects add
                    // about one second to the load.
                    Thread.Sleep(50);
                    ProjectEntityModel ProjectEntity = new ProjectEntityModel();
                    bool res = ProjectEntity.Deserialize(dataFilePath);
                    
                    // Data files that fail to deserialize are skipped. A loaded project that has a
                    // cache entry becomes Sync_Upload when it is queued for upload, and Sync
                    // otherwise. A project with no entry keeps whatever status Deserialize gave
                    // it.
                    if (res)
                    {
                        //5. load sync info
                        if (DriveCacheInfoManager.Instance.HasSyncItemInfo(ProjectEntity.LocalItemID))
                        {
                            if (DriveCacheInfoManager.Instance.ItemInUploadList(ProjectEntity.LocalItemID))
                            {
                                ProjectEntity.SyncProjectStatus = EnumSyncItemStatus.Sync_Upload;
                            }
                            else
                            {
                                ProjectEntity.SyncProjectStatus = EnumSyncItemStatus.Sync;
                            }
                        }

                        if (!ProjectEntity.IsTrash)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                             {
                                 // Onboarding projects are inserted at the front so they are
                                 // listed first; when there are several, the last one loaded ends
                                 // up first.
                                 if (ProjectEntity.IsOnboardProject)
                                 {
                                     this.ProjectList.Insert(0, ProjectEntity);
                                 }
                                 else
                                 {
                                     this.ProjectList.Add(ProjectEntity);
                                 }
                             }));                              
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (ProjectEntity.IsOnboardProject)
                                {
                                    this.TrashList.Insert(0, ProjectEntity);
                                }
                                else
                                {
                                    this.TrashList.Add(ProjectEntity);
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the scan, but projects added before it stay in the lists.
                Global.LogError("LoadFromProjectsLocation error: " + e);
            }
        }
        /// <summary>
        /// get one item from project location according project name.
        /// </summary>
        public ProjectEntityModel DynamicLoadByProjectName(string projectName, bool isDuplicated = false)
        {
            // Returns null for an empty name, a missing projects folder, a data file that fails to
            // load, or any exception, which is logged.
            try
            {
                //1. verification parameter valid
                if (string.IsNullOrEmpty(projectName))
                {
                    Global.LogError("Project name is not valid...");
                    return null;
                }
                //2. Get projects location
                string projectLocation = Global.ProjectLocationForCurrentUser;
                if (!Directory.Exists(projectLocation))
                {
                    Global.LogError("ProjectsLocation's directory is not exist.");
                    return null;
                }

                //3. load project if exist
                string dataFilePath = Path.Combine(projectLocation, projectName, "data.ppstd");
                // Reads <projects folder>/<projectName>/data.ppstd directly. It skips the renaming
                // done in the full scan and does not add the result to either list.
                ProjectEntityModel ProjectEntity = new ProjectEntityModel();
                bool res = ProjectEntity.Deserialize(dataFilePath);
                if (res)
                {
                    // A duplicate gets a new GUID as its ProjectID and is written back at once, so
                    // the copy no longer shares the ID of its source.
                    if (isDuplicated)
                    {
                        //set new ProjectID for duplicated project
                        ProjectEntity.ProjectID = Guid.NewGuid().ToString();
                        ProjectEntity.Serialize(true);
                    }
                    return ProjectEntity;
                }
            }
            catch (Exception e)
            {
                Global.LogError("LoadProjectByProjectName error:" + e);
            }
            return null;
        }

        public void SaveProjectListSettings(string projectID)
        {
            // Searches only ProjectList and saves only the first project with a matching ID; an
            // unknown ID saves nothing.
            foreach (var project in ProjectList)
            {
                if (project.ProjectID == projectID)
                {
                    project.Serialize(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Created on first access, which runs the full disk scan in the constructor.
        /// </summary>
        public static ProjectSettingsModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProjectSettingsModel();
                }

                return _instance;
            }
        }

        //generate not duplicated project name
        public string GenerateProjectName(string prjName = "")
        {            
            // Tries the numbers 1 to 99 and returns the first name that HasProjectName reports
            // free. With no base name, the candidates are the localized project word plus " 1", "
            // 2", and so on. With a base name they are "Demo (1)", "Demo (2)", and so on. The
            // number is added to the whole given name, so "Demo (1)" gives "Demo (1) (1)".
            int i = 1;
            string unduplicatedName = "";
            bool isUnduplicatedNameExist = false;
            while (i < 100)
            {
                if (string.IsNullOrEmpty(prjName))
                {
                    unduplicatedName = Lang.Project + string.Format(" {0}", i++);
                }
                else
                {
                    unduplicatedName = prjName + string.Format(" ({0})", i++);
                }

                if (!HasProjectName(unduplicatedName))
                {
                    isUnduplicatedNameExist = true;
                    break;
                }
            }
            // When all 99 candidates are taken, a fixed placeholder name is returned.
            if (!isUnduplicatedNameExist)
            {
                unduplicatedName = "Unknown name";
            }
            return unduplicatedName;
        }
        public bool HasProjectName(string projectName, bool isRenameProject = false)
        {
            // Active projects match on ProjectName and trash items on LocalItemID; the drive is
            // checked separately.
            ProjectEntityModel project = ProjectList.FirstOrDefault(p => p.ProjectName == projectName);
            ITrashEntityModel trashItem = TrashList.FirstOrDefault(p => p.LocalItemID == projectName);
            //because google drive name with the same name is valid, so we must reserved some chars for this function.
            if (isRenameProject)
            {
                // When renaming, the local project list is ignored and only trash and the drive
                // count. This holds only while isRenameProjectByLocal is set; otherwise the name
                // is reported free. Outside a rename, a name is taken if either local list or the
                // drive has it.
                if (Global.isRenameProjectByLocal)
                {
                    return (trashItem != null || DriveSyncTrigger.Instance.ProjectNameInDrive(projectName));
                }
                else
                    return false;
            }
            else
                return !(project == null && trashItem == null) || DriveSyncTrigger.Instance.ProjectNameInDrive(projectName);
        }      
        /// <summary>
        /// Renames, on the UI thread, each listed project whose status is Upload to a new free
        /// name, after it may show the old-to-new names in a dialog. When hideAndShowLoading is
        /// true, the loading indicator is hidden while the dialog is open and shown again
        /// afterwards.
        /// </summary>
        public void AutoRenameProjectList(Window ownerWindow, List<string> projectNameList ,bool hideAndShowLoading)
        {
            if (projectNameList == null || projectNameList.Count == 0)
                return;
            PresenterMessageBoxResult result = PresenterMessageBoxResult.OK;
            string espProjectNames = "";
            Dictionary<string, string> dicProjectNameToNewName = new Dictionary<string, string>();
            List<ProjectEntityModel> needRenameProjectList = new List<ProjectEntityModel>();
            foreach (string projectName in projectNameList)
            {
                ProjectEntityModel project = GetProject(projectName);
                // Only projects with status Upload are collected, and names that find no such
                // project are ignored. A name listed twice is mapped only once.
                if (project != null && project.SyncProjectStatus == EnumSyncItemStatus.Upload)
                {
                    espProjectNames += "\"" + project.ProjectName + "\",";
                    needRenameProjectList.Add(project);
                    // All new names are chosen before any rename happens, and each is checked only
                    // against the names that exist at that moment.
                    string newProjectName = GenerateProjectName(project.ProjectName);
                    if (!dicProjectNameToNewName.ContainsKey(project.ProjectName))
                    {
                        dicProjectNameToNewName.Add(project.ProjectName, newProjectName);
                    }
                }
            }
            // The quoted list is used only to test whether any project qualified.
            espProjectNames = espProjectNames.TrimEnd(',');
            
            // Invoke blocks the calling thread until the dialog and the renames finish.
            if (!string.IsNullOrEmpty(espProjectNames))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (hideAndShowLoading)
                    {
                        Global.ShowLoading(false);
                    }

                    // If the user turned this message off, the dialog is skipped and result stays
                    // OK, so the renaming goes ahead without asking.
                    bool dontShowThisMessageOption = Properties.Settings.Default.DontShowMessageProjectHasExist;
                    if (!Properties.Settings.Default.DontShowMessageProjectHasExist)
                    {
                        dontShowThisMessageOption = Properties.Settings.Default.DontShowMessageProjectHasExist;
                        string message = Lang.Drive_AutoRenameLocalProjectMessage;
                        foreach (string multiPjName in dicProjectNameToNewName.Keys)
                        {
                            message += $"\r\n\"{multiPjName}\" {Lang.Drive_ChangedTo} \"{dicProjectNameToNewName[multiPjName]}\"";
                        }
                        result = PresenterMessageBox.Show(ownerWindow, "", message, Lang.OkayText, menuVisibility: Visibility.Visible, checkBoxCaption: Lang.DontShowAgain, checkBoxChanged: ref dontShowThisMessageOption);
                        // The setting is saved only when the checkbox changed it.
                        if (Properties.Settings.Default.DontShowMessageProjectHasExist != dontShowThisMessageOption)
                        {
                            Properties.Settings.Default.DontShowMessageProjectHasExist = dontShowThisMessageOption;
                            Properties.Settings.Default.Save();
                        }
                    }

                    if (result == PresenterMessageBoxResult.OK)
                    {
                        // Cleared during the loop so that HasProjectName(…, true) reports every
                        // name free while projects are renamed, then set again afterwards.
                        Global.isRenameProjectByLocal = false;
                        foreach (var project in needRenameProjectList)
                        {
                            // After its first rename a project's name is no longer a key, so a
                            // project collected twice is renamed only once.
                            if (dicProjectNameToNewName.ContainsKey(project.ProjectName))
                            {
                                // A pending upload entry moves from the old name to the new one,
                                // so the upload queue follows the project.
                                if(DriveCacheInfoManager.Instance.ItemInUploadList(project.ProjectName))
                                {
                                    DriveCacheInfoManager.Instance.RemoveFromUploadList(project.ProjectName);
                                    DriveCacheInfoManager.Instance.AddToUploadList(dicProjectNameToNewName[project.ProjectName]);
                                }
                                project.ProjectName = dicProjectNameToNewName[project.ProjectName];
                                project.Serialize(false);
                            }
                        }
                        Global.isRenameProjectByLocal = true;
                    }
                    needRenameProjectList.Clear();
                    needRenameProjectList = null;

                    if (hideAndShowLoading)
                    {
                        Global.ShowLoading(true);
                    }
                }));
            }
        }
        public ProjectEntityModel GetProject(string projectName)
        {
            // Active projects are matched by name first, then trash items by LocalItemID. A trash
            // item that is not a project, such as a recording, gives null from the as cast.
            ProjectEntityModel project = ProjectList.FirstOrDefault(p => p.ProjectName == projectName);
            if (project != null)
            {
                return project;
            }
            ITrashEntityModel trashItem = TrashList.FirstOrDefault(p => p.LocalItemID == projectName);
            if (trashItem != null)
            {
                return trashItem as ProjectEntityModel;
            }
            return null;
        }
        public bool InProgress(string projectName)
        {
            // Only active projects are checked; a trashed or unknown name gives false.
            ProjectEntityModel project = ProjectList.FirstOrDefault(p => p.ProjectName == projectName);
            if (project != null)
            {
                return project.InProgress;
            }
            return false;
        }
        public bool HasProjectID(string projectID)
        {
            // Same lookup pattern as HasProjectName, but on ProjectID for active projects and
            // LocalItemID for trash.
            ProjectEntityModel project = ProjectList.FirstOrDefault(p => p.ProjectID == projectID);
            ITrashEntityModel trashItem = TrashList.FirstOrDefault(p => p.LocalItemID == projectID);
            return !(project == null && trashItem == null);
        }

        public bool CanSyncWithDrive(string projectName)
        {
            // The checks run in this order: missing, onboarding, trash, in progress. The first one
            // that applies is logged and blocks syncing.
            ProjectEntityModel project = GetProject(projectName);
            if (project == null)
            {
                Global.LogInfo("Project:" + projectName + " is not exist or can not be loaded, so ignored.");
                return false;
            }
            
            if (project.IsOnboardProject)
            {
                Global.LogInfo("Project:" + projectName + " is Onboarding project, so ignored.");
                return false;
            }

            if (project.IsTrash)
            {
                Global.LogInfo("Project:" + projectName + " is trash project, so ignored.");
                return false;
            }

            if (project.InProgress)
            {
                Global.LogInfo("Project:" + projectName + " is in progress, so ignored.");
                return false;
            }          
            return true;
        }

        public string GetNewProjectNameIfExist(string projectName) 
        {
            // Example: with "Demo" taken and "Demo (1)" free, this returns "Demo (1)"; a free name
            // is returned unchanged.
            if (HasProjectName(projectName))
            {
                return GenerateProjectName(projectName);
            }
            return projectName;
        }

        public void DisposeInstance()
        {
            // Only drops the shared reference. Lists held elsewhere stay alive, and the next
            // Instance access scans the disk again.
            if (_instance != null)
            {
                _instance = null;
            }
        }
    }
}
