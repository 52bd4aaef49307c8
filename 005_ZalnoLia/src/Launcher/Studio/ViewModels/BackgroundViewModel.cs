/*
 * Keeps the studio's background-image catalog: a local list built from three folders under
 * LocalApplicationData, and a separate list of Unsplash search results filled page by page on a
 * worker thread. Picking an item through SelectModel or SelectUnSplashModel saves its file path in
 * user settings, sends it to PPDriverManager and publishes an UpdateVisualDriverImage event. The
 * shared Instance loads the local list in its constructor, and SetBackground then matches a
 * project's saved background name against it. Search resets paging and loads page 0, ScrollBottom
 * asks for later pages only after the previous load has finished, and CloseSearch returns to the
 * last local file picked.
 */
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Views.HomePage;
using StudioResources.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;

namespace Launcher.Studio.ViewModels
{
    public class BackgroundViewModel : ObservableObject
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        static BackgroundViewModel _instance = null;
        /// <summary>
        /// Folder of default backgrounds, read last by LoadBackground; unlike UploadLocalFolder and
        /// UnSplashFolder, it is not created when missing.
        /// </summary>
        string bgBakgroundFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), string.Format("milerel\\Driver\\Default", Array.Empty<object>()));
        /// <summary>
        /// Number of search results requested per page from UnsplashManager.Query.
        /// </summary>
        private int pageSize = 30;
        private int currentPageIndex = 0;
        /// <summary>
        /// Page count reported by the last query; ScrollBottom stops asking for pages once
        /// currentPageIndex reaches it.
        /// </summary>
        private long totalPageIndex = 0;
        /// <summary>
        /// Path of the last local background chosen; CloseSearch reselects it, so leaving the
        /// search panel restores the local choice.
        /// </summary>
        private string currentFile = "";
        /// <summary>
        /// Thumbnail size passed to ImgManager.GetImageThumbnail for every entry, local or
        /// searched.
        /// </summary>
        private int imageWidth = 390;
        private int imageHeight = 219;
        /// <summary>
        /// Worker that fetches one page of search results; ScrollBottom waits for it to finish, and
        /// LoadUnsplashImages aborts a running one before starting another.
        /// </summary>
        private Thread loadFileThread;
        /// <summary>
        /// Local catalog: bg0_canvas.png sits at index 0 when present, followed by files from the
        /// upload, saved-search and default folders.
        /// </summary>
        private ObservableCollection<BackgroundModel> backgroundlst = new ObservableCollection<BackgroundModel>();
        /// <summary>
        /// Results for the current query; Search clears it and each loaded page appends to it.
        /// </summary>
        private ObservableCollection<BackgroundModel> unSplashlst = new ObservableCollection<BackgroundModel>();
        private BackgroundModel selectModel = null;        
        private BackgroundModel selectUnSplashModel = null;        
        private bool isSearchPanel = false;
        private bool isLoading = false;
        private bool isDataEmpty = false;
       
        /// <summary>
        /// Model last chosen through SelectModel; UpdateVisualDriverImage publishes it whenever the
        /// search panel has no selection of its own.
        /// </summary>
        private BackgroundModel currentModel;
        /// <summary>
        /// Project whose BackgroundName is updated on each selection; it stays null until
        /// SetBackground is called.
        /// </summary>
        private ProjectEntityModel ProjectEntity;
        public ObservableCollection<BackgroundModel> Backgroundlst
        {
            get
            {
                return this.backgroundlst;
            }
            set
            {
                this.backgroundlst = value;
            }
        }

        public ObservableCollection<BackgroundModel> UnSplashlst
        {
            get
            {
                return this.unSplashlst;
            }
            set
            {
                this.unSplashlst = value;
            }
        }

        public BackgroundModel SelectModel
        {
            get
            {
                return this.selectModel;
            }
            set
            {
                // A non-null model saves the choice, tags the project, forwards the file to the
                // driver and refreshes the preview; a null model only raises the change
                // notification.
                this.selectModel = value;
                if (this.selectModel != null)
                {
                    // Only local entries update currentFile, so CloseSearch can restore them
                    // later.
                    if (this.selectModel.IsLocal)
                    {
                        this.currentFile = this.selectModel.File;
                    }
                    Properties.Settings.Default.BackgroundImg = this.selectModel.File;
                    Properties.Settings.Default.Save();
                    if (ProjectEntity != null)
                    {
                        ProjectEntity.BackgroundName = this.selectModel.Name;
                    }

                    // In blur mode with no recording container, the driver gets an empty path and
                    // type 0 instead of the image; otherwise it gets the file with the current
                    // driver type.
                    var bgMode = PPDriverManager.getCurrentType();
                    currentModel = selectModel;
                    if (bgMode == BackgroundType.Blur && RecordingDatasManager.container == null)
                    {
                        PPDriverManager.SendMessage(Global.PersonaBytes, "", 0);
                    }
                    else
                    {
                        PPDriverManager.SendMessage(Global.PersonaBytes, this.selectModel.File, Global.DriveringType);
                    }

                    // Runs after currentModel is set, so the published event carries this
                    // selection.
                    UpdateVisualDriverImage();
                }
                this.OnPropertyChanged("SelectModel");
            }
        }

        public BackgroundModel SelectUnSplashModel
        {
            get
            {
                return this.selectUnSplashModel;
            }
            set
            {
                // Unlike SelectModel, this leaves currentFile, currentModel and the project
                // untouched, so CloseSearch can go back to the earlier local choice.
                this.selectUnSplashModel = value;
                if (this.selectUnSplashModel != null)
                {
                    Properties.Settings.Default.BackgroundImg = this.selectUnSplashModel.File;
                    Properties.Settings.Default.Save();
                    {
                        PPDriverManager.SendMessage(Global.PersonaBytes, this.selectUnSplashModel.File, Global.DriveringType);
                        Global.Publish(new GlobalEventArgs(EnumCommandType.UpdateVisualDriverImage, selectUnSplashModel));
                    }
                }
                this.OnPropertyChanged("SelectUnSplashModel");
            }
        }

        public bool IsSearchPanel
        {
            get { return this.isSearchPanel; }
            set
            {
                this.isSearchPanel = value;
                this.OnPropertyChanged("IsSearchPanel");

            }
        }

        public bool IsLoading
        {
            get { return this.isLoading; }
            set
            {
                this.isLoading = value;
                this.OnPropertyChanged("IsLoading");
            }
        }

        public bool IsDataEmpty
        {
            get { return this.isDataEmpty; }
            set
            {
                this.isDataEmpty = value;
                this.OnPropertyChanged("IsDataEmpty");
            }
        }
        public DelegateCommand UploadLocalFileCommand
        {
            get;
            set;
        }


        public DelegateCommand CloseSearchCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Builds the upload folder path and creates the folder on every read; a failure to create
        /// it is swallowed and the path is still returned.
        /// </summary>
        public static string UploadLocalFolder
        {
            get
            {
                string str = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), string.Format("milerel\\Driver\\Local", Array.Empty<object>()));
                try
                {
                    if (!System.IO.Directory.Exists(str))
                    {
                        System.IO.Directory.CreateDirectory(str);
                    }
                }
                catch (Exception)
                {
                }
                return str;
            }
        }

        /// <summary>
        /// Same pattern for the folder that holds search images the user has saved locally.
        /// </summary>
        public static string UnSplashFolder
        {
            get
            {
                string str = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), string.Format("milerel\\Driver\\UnSplash", Array.Empty<object>()));
                try
                {
                    if (!System.IO.Directory.Exists(str))
                    {
                        System.IO.Directory.CreateDirectory(str);
                    }
                }
                catch (Exception)
                {
                }
                return str;
            }
        }
        /// <summary>
        /// The first access runs the constructor, which scans every local folder and builds all
        /// thumbnails synchronously before returning.
        /// </summary>
        public static BackgroundViewModel Instance
        {
            get
            {
                {
                    if (_instance == null)
                    {
                        _instance = new BackgroundViewModel();

                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Publishes the search selection when the search panel is open and something is selected
        /// there; otherwise it publishes the last local selection, which may be null.
        /// </summary>
        public void UpdateVisualDriverImage()
        {
            
            if (IsSearchPanel && selectUnSplashModel != null) {
                Global.Publish(new GlobalEventArgs(EnumCommandType.UpdateVisualDriverImage, selectUnSplashModel));
            } else {
                Global.Publish(new GlobalEventArgs(EnumCommandType.UpdateVisualDriverImage, currentModel));
            }
            
            
        }

        public BackgroundViewModel()
        {
            // Only fills the list; nothing is selected until SetBackground or InsertFile assigns
            // SelectModel.
            this.LoadBackground();
            UploadLocalFileCommand = new DelegateCommand(UploadLocalFile,null);
            CloseSearchCommand = new DelegateCommand(CloseSearch, null);
        }

        /// <summary>
        /// Example: a project whose BackgroundName is blank, or names no listed entry, gets the
        /// first entry, which is bg0_canvas.png when that file exists; a matching name selects that
        /// entry instead.
        /// </summary>
        public void SetBackground(ProjectEntityModel projectEntityModel)
        {
            this.ProjectEntity = projectEntityModel;
            if (string.IsNullOrWhiteSpace(ProjectEntity.BackgroundName))
            {
                SelectModel = Backgroundlst.FirstOrDefault();
            }
            else
            {
                var find = Backgroundlst.SingleOrDefault(c => c.Name == ProjectEntity.BackgroundName);
                if (find != null)
                {
                    SelectModel = find;
                }
                else {
                    SelectModel = Backgroundlst.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the file from disk and removes its entry from the
        /// list, moving the selection when the deleted entry was the selected one.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            try
            {
                var result = PresenterMessageBoxResult.Cancel;
                var showCheckbox = Properties.Settings.Default.DontShowMessageMoveToTrash;
                var window = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Launcher.Studio.Common.Global.GetWindow("Milerel Presenter Studio");
                result = PresenterMessageBox.Show(window, LocalText.Lang.Driver_DeleteBackgroundTitle, LocalText.Lang.Driver_DeleteBackgroundPrompt, LocalText.Lang.CancelText, LocalText.Lang.OkayText, PresenterMessageBoxButton.OKCancel, PresenterMessageBoxImage.None, Visibility.Hidden, LocalText.Lang.DontShowAgain, out showCheckbox);
                if (result == PresenterMessageBoxResult.OK)
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                    var index = 0;
                    var model = Backgroundlst.SingleOrDefault(c => c.File == filePath);
                    // Defaults to true, so a path not found in the list still forces a new
                    // selection at index 0.
                    var needChangeBackground = true;
                    if (model != null)
                    {
                        needChangeBackground = SelectModel == model;
                        index = Backgroundlst.IndexOf(model);
                        Backgroundlst.Remove(model);
                    }
                    // Example: with five entries, removing the one at index 4 leaves Count at 4;
                    // index equals Count and wraps to 0, so the first entry is selected.
                    if (index == Backgroundlst.Count)
                    {
                        index = 0;
                    }
                    if (needChangeBackground)
                    {
                        SelectModel = Backgroundlst[index];
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies an already downloaded search image into UnSplashFolder under its own file name
        /// and adds it to the local list; if a file with that name already exists, it only shows a
        /// notice.
        /// </summary>
        public void AddCloudtoLocal(string filePath,string id)
        {
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                var filename = new FileInfo(filePath).Name;
                var targetFile = System.IO.Path.Combine(UnSplashFolder, filename);
                var window = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Launcher.Studio.Common.Global.GetWindow("Milerel Presenter Studio");
                if (File.Exists(targetFile))
                {
                    PresenterMessageBox.Show(window, "",string.Format(LocalText.Lang.Driver_ImageExsit, filename), LocalText.Lang.OKTest, 1);
                }
                else { 
                // UnsplashManager.DownloadFile(id) runs on a pool thread and its return value is
                // logged; the copy below goes ahead without waiting for it.
                Task.Factory.StartNew(() => {
                    Global.LogInfo(UnsplashManager.DownloadFile(id));
                });
                    File.Copy(filePath, targetFile);
                    // No original path is passed, so OrignalFile stays empty for this entry.
                    InsertFile(targetFile);
                    PresenterMessageBox.Show(window, "", string.Format(LocalText.Lang.Driver_imageAddSuccess), LocalText.Lang.OKTest,1); }
            }
        }

        /// <summary>
        /// Lets the user pick several images; each new image is copied into UploadLocalFolder under
        /// a fresh GUID name and listed, and its source path is kept for duplicate checks.
        /// </summary>
        private void UploadLocalFile()
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "(*.png,*.jpg,*.jpeg,*.bmp,*.tif,*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff";
                openFileDialog.Multiselect = true;
                // The CenterPanelWindow wrapper is passed as the owner of the WinForms dialog.
                DialogResult dialogResult = openFileDialog.ShowDialog(new Studio.Common.Wpf32Window(CenterPanelWindow.Instance));
                if (dialogResult == DialogResult.OK)
                {
                    foreach (string imageFile in openFileDialog.FileNames)
                    {
                        if (!string.IsNullOrWhiteSpace(imageFile))
                        {
                            var ext = new FileInfo(imageFile).Extension;
                            // Example: a source file a.JPG is copied as "<new GUID>.JPG", keeping
                            // the original extension and its letter case.
                            var targetFile = System.IO.Path.Combine(UploadLocalFolder, string.Format("{0}{1}", Guid.NewGuid(), ext));
                           
                            // Duplicates are detected by the recorded source path in OrignalFile,
                            // not by file content.
                            var model = backgroundlst.SingleOrDefault(c => c.OrignalFile == imageFile);
                            var window = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Launcher.Studio.Common.Global.GetWindow("Milerel Presenter Studio");
                            if (model != null)
                            {
                                PresenterMessageBox.Show(window, "", string.Format(LocalText.Lang.Driver_ImageExsit, new FileInfo(imageFile).Name), "OK", 1);
                            }
                            else
                            {
                                // A null thumbnail means the file could not be read as an image;
                                // it is reported and not copied.
                                BitmapSource bitmap = ImgManager.GetImageThumbnail(imageFile, imageWidth, imageHeight);
                                if (bitmap != null)
                                {
                                    File.Copy(imageFile, targetFile);
                                    InsertFile(targetFile, imageFile);
                                }
                                else
                                {
                                    PresenterMessageBox.Show(window, "", string.Format(LocalText.Lang.Driver_FileBroken, new FileInfo(imageFile).Name), "OK", 1);
                                }
                            }
                        }
                    }          
                }
            }
        }

        /// <summary>
        /// Rebuilds the local list in a fixed order: uploads, then saved search images, then
        /// defaults; reading UploadLocalFolder and UnSplashFolder also creates those folders.
        /// </summary>
        private void LoadBackground()
        {
            Backgroundlst.Clear();
            if (Directory.Exists(UploadLocalFolder))
            {
                var imageFileInfo = new DirectoryInfo(UploadLocalFolder).GetFiles();
                foreach (FileInfo file in imageFileInfo)
                {
                    AddFile(file.FullName);
                }
            }
            if (Directory.Exists(UnSplashFolder))
            {
                var imageFileInfo = new DirectoryInfo(UnSplashFolder).GetFiles();
                foreach (FileInfo file in imageFileInfo)
                {
                    AddFile(file.FullName);
                }
            }
            if (Directory.Exists(bgBakgroundFolder))
            {
                var imageFileInfo = new DirectoryInfo(bgBakgroundFolder).GetFiles();
                foreach (FileInfo file in imageFileInfo)
                {
                    AddFile(file.FullName);
                }
            }
        }

        /// <summary>
        /// Wraps a file in a local image model with a thumbnail; every file in the folder is added,
        /// whatever its extension.
        /// </summary>
        private void AddFile(string filePath)
        {
            string name = new FileInfo(filePath).Name;
            var model = new BackgroundModel()
            {
                Name = name,
                IsLocal=true,
                Type= BackgroundType.BgImage,
                File = filePath,
                Source = ImgManager.GetImageThumbnail(filePath,imageWidth, imageHeight)
            };
            // The file named bg0_canvas.png is marked transparent and moved to the front;
            // InsertFile then adds new items at index 1, after it.
            if (model.Name == "bg0_canvas.png") {
                model.Transparent = true;
                Backgroundlst.Insert(0, model);
            } else{
                Backgroundlst.Add(model);
            }
            
        }

        /// <summary>
        /// Adds a newly copied file just after the first entry and may change the selection before
        /// the new entry is inserted.
        /// </summary>
        private void InsertFile(string filePath, string orignalPath = "")
        {
            string name = new FileInfo(filePath).Name;
            var model = new BackgroundModel()
            {
                Name = name,
                Type = BackgroundType.BgImage,
                File = filePath,
                OrignalFile = orignalPath,
                IsLocal=true,
                Source = ImgManager.GetImageThumbnail(filePath, imageWidth, imageHeight)
            };
            // With no background saved yet, the current first entry is selected; otherwise the new
            // model is selected only when the saved path equals this file.
            if (string.IsNullOrWhiteSpace(Properties.Settings.Default.BackgroundImg))
            {
                SelectModel = Backgroundlst.FirstOrDefault();
            }
            else {
                if (filePath == Properties.Settings.Default.BackgroundImg) {
                    SelectModel = model;
                }
            }
            Backgroundlst.Insert(1, model);
            
        }

        /// <summary>
        /// Starts a fresh query: shows the search panel, clears old results and loads page 0.
        /// </summary>
        public void Search(string searchText)
        {
            IsSearchPanel = true;
            IsDataEmpty = false;
            UnSplashlst.Clear();
            currentPageIndex = 0;
            LoadUnsplashImages(searchText, currentPageIndex);
        }        

        /// <summary>
        /// Loads the next page only when an earlier load thread exists and has finished, and more
        /// pages remain.
        /// </summary>
        public void ScrollBottom(string searchText)
        {
            if (loadFileThread != null && !loadFileThread.IsAlive)
            {
                // Example: after page 0 with totalPageIndex 3, successive calls request pages 1, 2
                // and 3, then stop.
                if (currentPageIndex < totalPageIndex)
                {
                    currentPageIndex++;
                    LoadUnsplashImages(searchText, currentPageIndex);
                }
            }
        }

        /// <summary>
        /// Fetches one page on a background thread, downloading each result's regular-size image
        /// and adding its model on the UI thread one item at a time.
        /// </summary>
        private void LoadUnsplashImages(string searchText, int pageIndex)
        {
            IsLoading = true;
            try
            {
                // A running load is aborted so that results from an older query stop arriving;
                // inside the worker, the abort surfaces as ThreadAbortException.
                if (loadFileThread != null && loadFileThread.IsAlive)
                {
                    loadFileThread.Abort();
                }
            }
            catch (Exception ex)
            {                
                Global.LogError("LoadUnsplashImages -> " + ex.Message);
            }
            loadFileThread = new Thread(() => {
                try
                {
                    var unsplashData = UnsplashManager.Query(searchText, pageIndex, pageSize);
                    if (unsplashData != null && unsplashData.Results != null)
                    {
                        foreach (var item in unsplashData.Results)
                        {
                            // Assigned inside the loop, so a page with no results leaves the
                            // previous total unchanged.
                            totalPageIndex = unsplashData.TotalPages;
                            item.LocalThumbPath = UnsplashManager.DownloadFile(item.Urls?.Regular, item.Id, false);
                            // Each model is built and added through Dispatcher.Invoke, which
                            // blocks the worker until the add completes and only then moves on to
                            // the next download.
                            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                                var name = new FileInfo(item.LocalThumbPath).Name;
                                var model = new BackgroundModel()
                                {
                                    Id = item.Id,
                                    Name = name,
                                    UserName = item.User?.Name,
                                    Type = BackgroundType.BgImage,
                                    File = item.LocalThumbPath,
                                    AuthURL = item.User.Links.AuthorLink,
                                    UnSplashURL = item.User.Links.UnsplashLink,
                                    Source = ImgManager.GetImageThumbnail(item.LocalThumbPath, imageWidth, imageHeight)
                                };
                                UnSplashlst.Add(model);
                            });
                            // IsLoading turns false as soon as the first result is shown, while
                            // the remaining items keep loading.
                            IsLoading = false;
                            IsDataEmpty = false;
                            // Pauses 100 ms between items.
                            Thread.Sleep(100);
                        }
                    }
                    // Checks the whole list, so a later page that returns nothing does not flag
                    // the results as empty when earlier pages had some.
                    if (UnSplashlst.Count == 0)
                    {
                        IsDataEmpty = true;
                    }
                    IsLoading = false;
                }catch(Exception ex)
                {
                    Global.LogError("LoadUnsplashImages -> " + ex.Message);
                    // An aborted load leaves IsLoading as it is, because the call that aborted it
                    // has already set the flag for its replacement load.
                    if (!(ex is ThreadAbortException))
                    {
                        IsLoading = false;
                    }
                }
            });
            // Marked as a background thread so it does not keep the process alive on exit.
            loadFileThread.IsBackground = true;
            loadFileThread.Start();
 
        }

        /// <summary>
        /// Leaves search mode and reselects the last local file, which sends it to the driver
        /// again; if that file is no longer listed, the selection stays as it was.
        /// </summary>
        private void CloseSearch()
        {
            IsSearchPanel = false;
            var model = Backgroundlst.SingleOrDefault(c=>c.File == currentFile);
            if (model != null)
            {
                SelectModel = model;
            }
        }
    }
}
