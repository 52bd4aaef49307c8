/*
 * Backs a WPF drive window with one observable list per view: all files, favorites, trash, recent,
 * and shares with you or by you. LoadData fills the active list from WebDAV queries, and commands
 * open folders, rename, download, duplicate, share, trash and restore items. Most single-item
 * commands follow the same order: mark the item loading, refresh the cached drive or trash
 * listing, stop with a message if the item has vanished on the server, make the WebDAV call, then
 * replace the cancellation source and reload. RelatedMoreItemHref, set when an item's more-menu
 * opens, is the shared state those commands read, and each reload clears it. Check-box changes
 * recompute the bulk toolbar flags, and project or recording changes reach the rest of the app
 * through published global sync events.
 */
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Common.WebDAVClient;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Drive;
using Launcher.Studio.ViewModels.Drive;
using Launcher.Studio.Views;
using StudioResources.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WebDAVClient.Model;

namespace Launcher.Studio.ViewModels
{
    /// <summary>
    /// View model bound to the drive window. Its constructor wires every command to a handler and
    /// subscribes to global events; no data is loaded until the window-loaded command runs.
    /// </summary>
    public class MilerelDriveViewModel : ObservableObject
    {
        /// <summary>
        /// Replaced through CancelAndNewCancellationTokenSource before most reloads. LoadData
        /// checks its token after awaited server queries and drops results once a newer load has
        /// replaced the source. It is null until first replaced, and LoadUserMetaData replaces it
        /// when the window loads.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Folder depth passed to GetDriveItemList when the Shares view lists the whole drive from
        /// the root, so share entries down to that depth can be matched to their listing entry for
        /// size, date and favorite flag.
        /// </summary>
        private const int MaxDepth = 5;

        /// <summary>
        /// Maps a share's relative path to every share element the server returned for it; a path
        /// shared with several users yields several elements under one key. LoadData's Shares
        /// branch and OnUnshareCommand rebuild it, and the share detail and unshare commands index
        /// it directly by path.
        /// </summary>
        private Dictionary<string, List<MilerelDriveCore.WebDavClient.Model.DriveShareElement>> dicSharePathToElements =
            new Dictionary<string, List<MilerelDriveCore.WebDavClient.Model.DriveShareElement>>();
        /// <summary>
        /// Selects the collection CurrentViewItems returns and the query LoadData runs; it changes
        /// only through DriveViewChangedCommand.
        /// </summary>
        public EnumDriveView CurrentDriveView { get; private set; } = EnumDriveView.AllFiles;

        /// <summary>
        /// Consulted only while CurrentDriveView is Shares, where it picks between the
        /// shared-with-you and shared-by-you lists.
        /// </summary>
        public EnumDriveShareType ShareViewType { get; private set; } = EnumDriveShareType.ShareWithYou;

        /// <summary>
        /// Open states of the separate context menus. OnDriveItemMoreCommand sets them from whether
        /// the clicked item counts as another user's item and from the active view.
        /// </summary>
        private bool _IsOpenAllFilesContextMenu;
        private bool _IsOpenSharedWithContextMenu;
        private bool _IsOpenSharedWithFolderContextMenu;
        private bool _IsOpenSharedWithSubFileContextMenu;
        private bool _IsOpenTrashContextMenu;
        /// <summary>
        /// Text of the inline rename box. FinishRenameDriveItem reads it and resets this backing
        /// field to empty directly, so that reset raises no change notification.
        /// </summary>
        private string _TempEditName;
        /// <summary>
        /// Toolbar state derived from the check boxes. HasCheckAllItems, HasCheckedMultiItems and
        /// CheckedMultiDriveItems recompute it after each check change and at the end of each
        /// reload.
        /// </summary>
        private bool _HasCheckedAllItems;
        private bool _HasCheckedAnyItems;
        private bool _EnableDeleteButton;
        private bool _EnableDownloadButton;
        private bool _HasCheckedMultiTrashItems;


        /// <summary>
        /// One collection per view, created once. CurrentViewItems picks one, and the loaders clear
        /// and refill it in place instead of assigning a new collection, so bound controls keep the
        /// same instance.
        /// </summary>
        private ObservableCollection<DriveItemModel> _DriveItems = new ObservableCollection<DriveItemModel>();
        private ObservableCollection<DriveItemModel> _ShareWithYouItems = new ObservableCollection<DriveItemModel>();
        private ObservableCollection<DriveItemModel> _ShareByYouItems = new ObservableCollection<DriveItemModel>();
        private ObservableCollection<DriveItemModel> _DriveFavoriteItems = new ObservableCollection<DriveItemModel>();
        private ObservableCollection<DriveItemModel> _DriveRecentItems = new ObservableCollection<DriveItemModel>();
        private ObservableCollection<DriveItemModel> _DriveTrashItems = new ObservableCollection<DriveItemModel>();

        /// <summary>
        /// Breadcrumb lists, created lazily with a highlighted root entry on first read; each later
        /// entry names one opened folder.
        /// </summary>
        private ObservableCollection<DriveFolderItem> _FolderNameList = null;
        private ObservableCollection<DriveFolderItem> _ShareWithFolderNameList = null;
        /// <summary>
        /// Folder paths start and end with '/' as OnOpenFolderCommand and OnClickFolderNameCommand
        /// build them; "/" stands for the root.
        /// </summary>
        private string _CurrentDriveFolder = "/";
        private string _CurrentShareWithFolder = "/";
        private Visibility _LoadingViewVisiblity = Visibility.Collapsed;
        private DriveSpaceModel _DriveSpaceModel = new DriveSpaceModel();

        /// <summary>
        /// Each command is created around its handler, and the global subscription lets another
        /// part of the app close this window by publishing CloseDriveMainWindow.
        /// </summary>
        public MilerelDriveViewModel()
        {
            this.DriveWindowLoadedCommand = new DelegateCommand<object>(this.OnDriveWindowLoadedCommand);
            this.OpenFolderCommand = new DelegateCommand<object>(this.OnOpenFolderCommand);
            this.DriveItemMoreCommand = new DelegateCommand<object>(this.OnDriveItemMoreCommand);
            this.ClickFolderNameCommand = new DelegateCommand<object>(this.OnClickFolderNameCommand);
            this.RenameDriveItemCommand = new DelegateCommand<object>(this.OnRenameDriveItemCommand);
            this.FinishRenameDriveItemCommand = new DelegateCommand<object>(this.OnFinishRenameDriveItemCommand);
            this.DownloadDriveItemCommand = new DelegateCommand<object>(this.OnDownloadDriveItemCommand);
            this.ShareCommand = new DelegateCommand<object>(this.OnShareCommand);
            this.UnshareCommand = new DelegateCommand<object>(this.OnUnshareCommand);
            this.DriveShareDetailCommand = new DelegateCommand<object>(this.OnDriveShareDetailCommand);
            this.DuplicateProjectCommand = new DelegateCommand<object>(this.OnDuplicateProjectCommand);
            this.AddOrRemoveToFavoritesCommand = new DelegateCommand<object>(this.OnAddOrRemoveToFavoritesCommand);
            this.MoveToTrashCommand = new DelegateCommand<object>(this.OnMoveToTrashCommand);
            this.RecoverCommand = new DelegateCommand<object>(this.OnRecoverCommand);
            this.RemoveFromTrashCommand = new DelegateCommand<object>(this.OnRemoveFromTrashCommand);
            this.CheckOrUncheckAllCommand = new DelegateCommand<object>(this.OnCheckOrUncheckAllCommand);
            this.CheckOrUncheckItemCommand = new DelegateCommand<object>(this.OnCheckOrUncheckItemCommand);
            this.MultipleDownloadCommand = new DelegateCommand<object>(this.OnMultipleDownloadCommand);
            this.MultipleMoveToTrashCommand = new DelegateCommand<object>(this.OnMultipleMoveToTrashCommand);
            this.MultipleRecoverCommand = new DelegateCommand<object>(this.OnMultipleRecoverCommand);
            this.EmptyTrashBinCommand = new DelegateCommand<object>(this.OnEmptyTrashBinCommand);

            this.DriveViewChangedCommand = new DelegateCommand<object>(this.OnDriveViewChangedCommand);
            this.ShareViewChangedCommand = new DelegateCommand<object>(this.OnShareViewChangedCommand);

            Global.Subscribe(this.OnSubscribeGlobalEvent);
        }

        public DelegateCommand<object> AddOrRemoveToFavoritesCommand { get; private set; }

        public DelegateCommand<object> ClickFolderNameCommand { get; private set; }
        public DelegateCommand<object> DriveItemMoreCommand { get; private set; }

        public DelegateCommand<object> DriveWindowLoadedCommand { get; private set; }

        public DelegateCommand<object> OpenFolderCommand { get; private set; }

        public DelegateCommand<object> RenameDriveItemCommand { get; private set; }

        public DelegateCommand<object> FinishRenameDriveItemCommand { get; private set; }

        public DelegateCommand<object> DownloadDriveItemCommand { get; private set; }

        public DelegateCommand<object> ShareCommand { get; private set; }

        public DelegateCommand<object> UnshareCommand { get; private set; }

        public DelegateCommand<object> DriveShareDetailCommand { get; private set; }

        public DelegateCommand<object> DuplicateProjectCommand { get; private set; }

        public DelegateCommand<object> MoveToTrashCommand { get; private set; }

        public DelegateCommand<object> RecoverCommand { get; private set; }

        public DelegateCommand<object> RemoveFromTrashCommand { get; private set; }

        public DelegateCommand<object> CheckOrUncheckAllCommand { get; private set; }

        public DelegateCommand<object> CheckOrUncheckItemCommand { get; private set; }

        public DelegateCommand<object> MultipleDownloadCommand { get; private set; }

        public DelegateCommand<object> MultipleMoveToTrashCommand { get; private set; }

        public DelegateCommand<object> MultipleRecoverCommand { get; private set; }
        public DelegateCommand<object> EmptyTrashBinCommand { get; private set; }

        public DelegateCommand<object> DriveViewChangedCommand { get; private set; }

        public DelegateCommand<object> ShareViewChangedCommand { get; private set; }

        /// <summary>
        /// Window received from DriveWindowLoadedCommand. It owns the message boxes and share
        /// dialogs, and the global close event closes it.
        /// </summary>
        public Window DriveMainWindow { get; private set; }
        /// <summary>
        /// Href of the item whose more-menu was last opened. The single-item commands find their
        /// item by looking it up in CurrentViewItems. LoadData and FinishRenameDriveItem reset it
        /// to null.
        /// </summary>
        public string RelatedMoreItemHref { get; private set; }

        public string CurrentDriveFolder
        {
            get { return this._CurrentDriveFolder; }
            set
            {
                this.SetProperty<string>(ref this._CurrentDriveFolder, value, "CurrentDriveFolder");
            }
        }

        public string CurrentShareWithFolder
        {
            get { return this._CurrentShareWithFolder; }
            set
            {
                this.SetProperty<string>(ref this._CurrentShareWithFolder, value, "CurrentShareWithFolder");
            }
        }

        /// <summary>
        /// Returns the collection for the active view; for Shares the share type decides. Any view
        /// value not listed, or Shares with a share type other than the two handled, yields null.
        /// </summary>
        public ObservableCollection<DriveItemModel> CurrentViewItems
        {
            get
            {
                if (this.CurrentDriveView == EnumDriveView.AllFiles)
                {
                    return this.DriveItems;
                }
                else if (this.CurrentDriveView == EnumDriveView.Favorites)
                {
                    return this.DriveFavoriteItems;
                }
                else if (this.CurrentDriveView == EnumDriveView.Trash)
                {
                    return this.DriveTrashItems;
                }
                else if (this.CurrentDriveView == EnumDriveView.Shares)
                {
                    if (this.ShareViewType == EnumDriveShareType.ShareWithYou)
                    {
                        return this.ShareWithYouItems;
                    }
                    else if (this.ShareViewType == EnumDriveShareType.ShareByYou)
                    {
                        return this.ShareByYouItems;
                    }
                }
                else if (this.CurrentDriveView == EnumDriveView.Recent)
                {
                    return this.DriveRecentItems;
                }
                return null;
            }
        }

        /// <summary>
        /// Last segment of CurrentDriveFolder. For example "/Docs/Slides/" splits into ["Docs",
        /// "Slides"] and gives "Slides", and the root "/" splits into nothing and gives an empty
        /// string. LoadDataByDriveView uses it to skip the listed folder's own entry.
        /// </summary>
        public string CurrentDriveFolderName
        {
            get
            {
                var driveFolderArray = this.CurrentDriveFolder.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                if (driveFolderArray.Length == 0)
                {
                    return string.Empty;
                }
                else
                {
                    return driveFolderArray.Last();
                }
            }
        }

        public bool IsOpenAllFilesContextMenu
        {
            get
            {
                return this._IsOpenAllFilesContextMenu;
            }
            set
            {
                this.SetProperty<bool>(ref this._IsOpenAllFilesContextMenu, value, "IsOpenAllFilesContextMenu");
            }
        }

        public bool IsOpenSharedWithContextMenu
        {
            get
            {
                return this._IsOpenSharedWithContextMenu;
            }
            set
            {
                this.SetProperty<bool>(ref this._IsOpenSharedWithContextMenu, value, "IsOpenSharedWithContextMenu");
            }
        }

        public bool IsOpenSharedWithFolderContextMenu
        {
            get
            {
                return this._IsOpenSharedWithFolderContextMenu;
            }
            set
            {
                this.SetProperty<bool>(ref this._IsOpenSharedWithFolderContextMenu, value, "IsOpenSharedWithFolderContextMenu");
            }
        }

        public bool IsOpenSharedWithSubFileContextMenu
        {
            get
            {
                return this._IsOpenSharedWithSubFileContextMenu;
            }
            set
            {
                this.SetProperty<bool>(ref this._IsOpenSharedWithSubFileContextMenu, value, "IsOpenSharedWithSubFileContextMenu");
            }
        }

        public bool IsOpenTrashContextMenu
        {
            get
            {
                return this._IsOpenTrashContextMenu;
            }
            set
            {
                this.SetProperty<bool>(ref this._IsOpenTrashContextMenu, value, "IsOpenTrashContextMenu");
            }
        }

        /// <summary>
        /// Localized captions for the context menu entries, read from the language resources on
        /// each get.
        /// </summary>
        public string RenameText
        {
            get
            {
                return Lang.Rename;
            }
        }

        public string DownloadText
        {
            get
            {
                return Lang.Download;
            }
        }

        public string DuplicateText
        {
            get
            {
                return Lang.Duplicate;
            }
        }

        public string ShareText
        {
            get
            {
                return Lang.Drive_Share;
            }
        }

        public string StopShareText
        {
            get
            {
                return Lang.Drive_StopShare;
            }
        }

        public string DeleteText
        {
            get
            {
                return Lang.DeleteText;
            }
        }

        public string RecoverText
        {
            get
            {
                return Lang.Recover;
            }
        }

        public string RemoveFromTrashText
        {
            get
            {
                return Lang.Drive_RemoveFromTrash;
            }
        }

        public string TempEditName
        {
            get
            {
                return this._TempEditName;
            }
            set
            {
                if (this._TempEditName != value)
                {
                    this._TempEditName = value;
                    this.OnPropertyChanged("TempEditName");
                }
            }
        }

        public bool HasCheckedAllItems
        {
            get
            {
                return this._HasCheckedAllItems;
            }
            set
            {
                if (this._HasCheckedAllItems != value)
                {
                    this._HasCheckedAllItems = value;
                    this.OnPropertyChanged("HasCheckedAllItems");
                }
            }
        }

        /// <summary>
        /// Also raises EnableCheckedAnyItems, because that read-only property is derived from this
        /// field and would otherwise not refresh in the view.
        /// </summary>
        public bool HasCheckedAnyItems
        {
            get
            {
                return this._HasCheckedAnyItems;
            }
            set
            {
                if (this._HasCheckedAnyItems != value)
                {
                    this._HasCheckedAnyItems = value;
                    this.OnPropertyChanged("HasCheckedAnyItems");
                    this.OnPropertyChanged("EnableCheckedAnyItems");
                }
            }
        }

        public bool EnableDeleteButton
        {
            get
            {
                return this._EnableDeleteButton;
            }
            set
            {
                if (this._EnableDeleteButton != value)
                {
                    this._EnableDeleteButton = value;
                    this.OnPropertyChanged("EnableDeleteButton");
                }
            }
        }

        public bool EnableDownloadButton
        {
            get
            {
                return this._EnableDownloadButton;
            }
            set
            {
                if (this._EnableDownloadButton != value)
                {
                    this._EnableDownloadButton = value;
                    this.OnPropertyChanged("EnableDownloadButton");
                }
            }
        }

        /// <summary>
        /// Inverse of the global expiry flag. While the drive subscription is expired,
        /// EnableCheckedAnyItems and most of the menu-enable properties below return false.
        /// </summary>
        public bool SubscriptionNotExpired
        {
            get
            {
                return !Global.DriveSubscriptionExpired;
            }
        }

        /// <summary>
        /// False while the subscription is expired, otherwise the same as HasCheckedAnyItems.
        /// </summary>
        public bool EnableCheckedAnyItems
        {
            get
            {
                if (Global.DriveSubscriptionExpired)
                {
                    return false;
                }
                return this._HasCheckedAnyItems;
            }
        }

        public bool HasCheckedMultiTrashItems
        {
            get
            {
                return this._HasCheckedMultiTrashItems;
            }
            set
            {
                if (this._HasCheckedMultiTrashItems != value)
                {
                    this._HasCheckedMultiTrashItems = value;
                    this.OnPropertyChanged("HasCheckedMultiTrashItems");
                }
            }
        }

        /// <summary>
        /// Enabled for project archives (a .zip under the project folder) and for single-level
        /// recording folders, judged by RelatedMoreItemHref. Both tests return false when no menu
        /// item is recorded.
        /// </summary>
        public bool EnabledCommonMenuItem
        {
            get
            {
                if (Global.DriveSubscriptionExpired)
                {
                    return false;
                }
                return this.IsProjectItemHref(this.RelatedMoreItemHref) || this.IsRecordingItemHref(this.RelatedMoreItemHref);
            }
        }

        /// <summary>
        /// Only project archives can be renamed, so recordings and other files leave the rename
        /// entry disabled.
        /// </summary>
        public bool EnabledRenameMenuItem
        {
            get
            {
                if (Global.DriveSubscriptionExpired)
                {
                    return false;
                }
                return this.IsProjectItemHref(this.RelatedMoreItemHref);
            }
        }

        /// <summary>
        /// Same test as EnabledCommonMenuItem: projects and recording folders can be downloaded
        /// from the menu.
        /// </summary>
        public bool EnabledDownloadItem
        {
            get
            {
                if (Global.DriveSubscriptionExpired)
                {
                    return false;
                }
                return this.IsProjectItemHref(this.RelatedMoreItemHref) || this.IsRecordingItemHref(this.RelatedMoreItemHref);

            }
        }

        /// <summary>
        /// Only project archives can be duplicated, because the duplicate command copies a .zip
        /// under a generated project name.
        /// </summary>
        public bool EnabledDuplicateMenuItem
        {
            get
            {
                if (Global.DriveSubscriptionExpired)
                {
                    return false;
                }
                return this.IsProjectItemHref(this.RelatedMoreItemHref);
            }
        }

        /// <summary>
        /// Share is offered only for an item shown in the current list whose ShareState equals the
        /// localized private label. Other users' items carry the owner's display name as ShareState
        /// and fail this comparison.
        /// </summary>
        public bool EnabledShareMenuItem
        {
            get
            {
                if (Global.DriveSubscriptionExpired)
                {
                    return false;
                }
                var relatedItem = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                if (relatedItem == null)
                {
                    return false;
                }

                return relatedItem.ShareState == Lang.Drive_Private;
            }
        }

        /// <summary>
        /// Always enabled in the shared-by-you list. Elsewhere it is enabled only for items whose
        /// ShareState equals the localized shared label. This property does not consult
        /// subscription expiry.
        /// </summary>
        public bool EnabledShareDetailMenuItem
        {
            get
            {
                if (this.CurrentDriveView == EnumDriveView.Shares && this.ShareViewType == EnumDriveShareType.ShareByYou)
                {
                    return true;
                }

                var relatedItem = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                if (relatedItem == null)
                {
                    return false;
                }

                return relatedItem.ShareState == Lang.Drive_Shared;
            }
        }


        /// <summary>
        /// Listing of the all-files view. FinishRenameDriveItem also searches it for name clashes,
        /// and CheckedMultiDriveItems tests it for null before evaluating any view.
        /// </summary>
        public ObservableCollection<DriveItemModel> DriveItems
        {
            get { return this._DriveItems; }
            set
            {
                if (this._DriveItems != value)
                {
                    this._DriveItems = value;
                    this.OnPropertyChanged("DriveItems");
                }
            }
        }

        public ObservableCollection<DriveItemModel> ShareWithYouItems
        {
            get { return this._ShareWithYouItems; }
            set
            {
                if (this._ShareWithYouItems != value)
                {
                    this._ShareWithYouItems = value;
                    this.OnPropertyChanged("ShareWithYouItems");
                }
            }
        }

        public ObservableCollection<DriveItemModel> ShareByYouItems
        {
            get { return this._ShareByYouItems; }
            set
            {
                if (this._ShareByYouItems != value)
                {
                    this._ShareByYouItems = value;
                    this.OnPropertyChanged("ShareByYouItems");
                }
            }
        }

        public ObservableCollection<DriveItemModel> DriveFavoriteItems
        {
            get { return this._DriveFavoriteItems; }
            set
            {
                if (this._DriveFavoriteItems != value)
                {
                    this._DriveFavoriteItems = value;
                    this.OnPropertyChanged("DriveFavoriteItems");
                }
            }
        }

        public ObservableCollection<DriveItemModel> DriveRecentItems
        {
            get { return this._DriveRecentItems; }
            set
            {
                if (this._DriveRecentItems != value)
                {
                    this._DriveRecentItems = value;
                    this.OnPropertyChanged("DriveRecentItems");
                }
            }
        }

        public ObservableCollection<DriveItemModel> DriveTrashItems
        {
            get { return this._DriveTrashItems; }
            set
            {
                if (this._DriveTrashItems != value)
                {
                    this._DriveTrashItems = value;
                    this.OnPropertyChanged("DriveTrashItems");
                }
            }
        }

        /// <summary>
        /// Created on first read with the localized all-files root entry. OnClickFolderNameCommand
        /// treats an entry with exactly that name as the root when it rebuilds the folder path.
        /// </summary>
        public ObservableCollection<DriveFolderItem> FolderNameList
        {
            get
            {
                if (this._FolderNameList == null)
                {
                    this._FolderNameList = new ObservableCollection<DriveFolderItem>();
                    this._FolderNameList.Add(new DriveFolderItem() { Name = Lang.Drive_AllFiles, ShouldHightLight = true });
                }

                return this._FolderNameList;
            }
            set
            {
                if (this._FolderNameList != value)
                {
                    this._FolderNameList = value;
                    this.OnPropertyChanged("FolderNameList");
                }
            }
        }

        /// <summary>
        /// Same lazy creation as FolderNameList, with the localized shared-with-you label as root
        /// for navigation inside shared folders.
        /// </summary>
        public ObservableCollection<DriveFolderItem> ShareWithFolderNameList
        {
            get
            {
                if (this._ShareWithFolderNameList == null)
                {
                    this._ShareWithFolderNameList = new ObservableCollection<DriveFolderItem>();
                    this._ShareWithFolderNameList.Add(new DriveFolderItem() { Name = Lang.Drive_SharedWithYou, ShouldHightLight = true });
                }

                return this._ShareWithFolderNameList;
            }
            set
            {
                if (this._ShareWithFolderNameList != value)
                {
                    this._ShareWithFolderNameList = value;
                    this.OnPropertyChanged("ShareWithFolderNameList");
                }
            }
        }

        public Visibility LoadingViewVisiblity
        {
            get
            {
                return this._LoadingViewVisiblity;
            }
            set
            {
                if (this._LoadingViewVisiblity != value)
                {
                    this._LoadingViewVisiblity = value;
                    this.OnPropertyChanged("LoadingViewVisiblity");
                }
            }
        }

        /// <summary>
        /// Quota numbers that LoadUserMetaData writes into the existing instance.
        /// </summary>
        public DriveSpaceModel DriveSpaceModel
        {
            get
            {
                return this._DriveSpaceModel;
            }
            set
            {
                if (this._DriveSpaceModel != value)
                {
                    this._DriveSpaceModel = value;
                    this.OnPropertyChanged("DriveSpaceModel");
                }
            }
        }

        /// <summary>
        /// Reacts only to the close-window event. The close is marshalled onto the UI thread
        /// through the dispatcher, and it is skipped when no window was loaded or the window is
        /// already hidden. A failure is logged instead of propagating to the publisher.
        /// </summary>
        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            if (args != null && args.CommandType == EnumCommandType.CloseDriveMainWindow)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        if (this.DriveMainWindow != null && this.DriveMainWindow.IsVisible)
                        {
                            this.DriveMainWindow.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LogError($"CloseDriveMainWindow message error: {ex}");
                    }
                });
            }
        }

        /// <summary>
        /// Returns true when at least one checked share item belongs to another user and every
        /// checked item is either another user's .zip under the base path or another user's folder
        /// below the base path. Such a folder must be one for which the sync trigger knows both a
        /// video and a thumbnail. Unchecked items never veto the result. A null DriveItems gives
        /// false.
        /// </summary>
        private bool CheckedMultiShareWithItems(ObservableCollection<DriveItemModel> viewItems)
        {
            if (this.DriveItems != null)
            {
                var baseFolderHref = WebdavLib.Instance.BasePath;
                var hasCheckedAtLeastOneItem = viewItems.Any(p =>
                {
                    if (p is DriveShareItem shareItem)
                    {
                        if (p.HasChecked && shareItem.OwnerId != WebdavLib.Instance.UserName)
                            return true;
                        if (p.HasChecked && p.IsCollection && shareItem.OwnerId != WebdavLib.Instance.UserName)
                            return true;
                    }
                    return false;
                });

                var allCheckedItemsHaveProjectOrRecording = viewItems.All(p =>
                {
                    if (p is DriveShareItem shareItem)
                    {
                        if (p.HasChecked && p.Href.StartsWith(baseFolderHref)
                            && p.Href.EndsWith(".zip") && shareItem.OwnerId != WebdavLib.Instance.UserName)
                            return true;

                        //check shared with recording
                        //include recording folder and sample, but not the recordings root
                        if (p.HasChecked && p.Href.StartsWith(baseFolderHref)
                            && p.Href != baseFolderHref && p.IsCollection && shareItem.OwnerId != WebdavLib.Instance.UserName)
                        {
                            // A checked folder counts as a recording only if the sync trigger
                            // resolves both its video entry and its thumbnail entry; otherwise it
                            // makes All return false.
                            var recordingDataItem = DriveSyncTrigger.Instance.GetDriveVideoItem(p.Href);
                            var recordingThumbnailItem = DriveSyncTrigger.Instance.GetDriveThumbnailItem(p.Href);
                            //must be a recording folder.
                            return recordingDataItem != null && recordingThumbnailItem != null;
                        }
                    }
                    if (p.HasChecked)
                        return false;

                    return true;
                });

                return hasCheckedAtLeastOneItem && allCheckedItemsHaveProjectOrRecording;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the bulk Delete and Download buttons from the checked items of a view. Three
        /// uniform selections are tried in order. Own projects or recordings enable both buttons.
        /// Files shared with the user enable Download, and Delete only when exactly one is checked
        /// and its shared-with menu flag is set. Folders shared with the user enable Delete under
        /// the same single-item rule and never Download. Any mixture, or nothing checked, disables
        /// both.
        /// </summary>
        private void CheckedMultiDriveItems(ObservableCollection<DriveItemModel> viewItems)
        {
            if (this.DriveItems != null)
            {
                // Prefixes end with '/', so the recording test needs Href != recordingFolderHref
                // to exclude the recordings root itself while accepting folders beneath it.
                var projectFolderHref = WebdavLib.Instance.BasePath + Global.UrlPathEncode("Milerel Presenter/Presenter Studio/Windows/");
                var recordingFolderHref = WebdavLib.Instance.BasePath + Global.UrlPathEncode("Milerel Presenter/Presenter Recordings/Windows/");
                var hasCheckedAtLeastOneItem = viewItems.Any(p =>
                {
                    // An item counts as the user's own when its owner is the current user. In the
                    // Recent view it also counts when it has no owner and is not on a shared
                    // mount, because LoadData never sets an owner on recent entries.
                    if (p.OwnerId == WebdavLib.Instance.UserName || (this.CurrentDriveView == EnumDriveView.Recent && p.OwnerId == null && !p.HasSharedMoutType))
                    {
                        if (p.HasChecked && p.Href.StartsWith(projectFolderHref)
                            && p.Href.EndsWith(".zip"))
                            return true;

                        if (p.HasChecked && p.Href.StartsWith(recordingFolderHref)
                            && p.Href != recordingFolderHref && p.IsCollection)
                            return true;
                    }

                    return false;
                });
                // Unchecked items return true, so only checked ones can fail. With nothing checked
                // All is true, which is why each All result is paired with an Any result.
                var allCheckedItemsHaveProjectOrRecording = viewItems.All(p =>
                {
                    if (p.OwnerId == WebdavLib.Instance.UserName || (this.CurrentDriveView == EnumDriveView.Recent && p.OwnerId == null && !p.HasSharedMoutType))
                    {
                        if (p.HasChecked && p.Href.StartsWith(projectFolderHref)
                            && p.Href.EndsWith(".zip"))
                            return true;

                        if (p.HasChecked && p.Href.StartsWith(recordingFolderHref)
                            && p.Href != recordingFolderHref && p.IsCollection)
                            return true;
                    }

                    if (p.HasChecked)
                        return false;

                    return true;
                });


                //check shared with files
                var anyCheckedSharedWithFile = viewItems.Any(p =>
                {
                    if (p.HasChecked && this.IsShareWithItem(p) && !p.IsCollection)
                        return true;

                    return false;
                });

                // The count and the last matching item are captured as side effects of All. All
                // stops at the first failing item, so the count is complete only when All returns
                // true, and that is the only case in which it is read.
                int checkedShareWithFilesCount = 0;
                DriveItemModel checkedShareWithFileItem = null;
                var allCheckedItemsAreShareWithFiles = viewItems.All(p =>
                {
                    if (p.HasChecked && this.IsShareWithItem(p) && !p.IsCollection)
                    {
                        checkedShareWithFileItem = p;
                        checkedShareWithFilesCount++;
                        return true;
                    }

                    if (p.HasChecked)
                        return false;

                    return true;
                });

                //check shared with folders
                var anyCheckedSharedWithFolder = viewItems.Any(p =>
                {
                    if (p.HasChecked && this.IsShareWithItem(p) && p.IsCollection)
                        return true;

                    return false;
                });

                int checkedShareWithFoldersCount = 0;
                DriveItemModel checkedShareWithFolderItem = null;
                var allCheckedItemsAreShareWithFolders = viewItems.All(p =>
                {
                    if (p.HasChecked && this.IsShareWithItem(p) && p.IsCollection)
                    {
                        checkedShareWithFolderItem = p;
                        checkedShareWithFoldersCount++;
                        return true;
                    }

                    if (p.HasChecked)
                        return false;

                    return true;
                });

                // Example: a checked own project and a checked shared-with file. The first branch
                // fails on All because the file is not own, and the second fails on All because
                // the project is not shared-with. The third fails on Any, so both buttons end up
                // disabled.
                if (hasCheckedAtLeastOneItem && allCheckedItemsHaveProjectOrRecording)
                {
                    this.EnableDeleteButton = true;
                    this.EnableDownloadButton = true;
                }
                else if (anyCheckedSharedWithFile && allCheckedItemsAreShareWithFiles)
                {
                    this.EnableDeleteButton = checkedShareWithFilesCount == 1 && checkedShareWithFileItem != null
                        && checkedShareWithFileItem.HasOpenSharedWithContextMenu;
                    this.EnableDownloadButton = true;
                }
                else if (anyCheckedSharedWithFolder && allCheckedItemsAreShareWithFolders)
                {
                    this.EnableDeleteButton = checkedShareWithFoldersCount == 1 && checkedShareWithFolderItem != null
                        && checkedShareWithFolderItem.HasOpenSharedWithFolderContextMenu;
                    this.EnableDownloadButton = false;
                }
                else
                {
                    this.EnableDeleteButton = false;
                    this.EnableDownloadButton = false;
                }
            }
            else
            {
                // Without the all-files list no rule is evaluated and both bulk buttons stay
                // disabled.
                this.EnableDeleteButton = false;
                this.EnableDownloadButton = false;
            }
        }

        /// <summary>
        /// True for an href that starts with the encoded project folder and ends in .zip. Here the
        /// base path and the folder are encoded together, and the prefix has no trailing slash.
        /// Null or empty input returns false.
        /// </summary>
        private bool IsProjectItemHref(string href)
        {
            if (!string.IsNullOrEmpty(href))
            {
                var projectFolderHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Studio/Windows");
                if (href.StartsWith(projectFolderHref) && href.EndsWith(".zip"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An href inside the user's trash folder counts as a trashed project when it contains .zip
        /// anywhere, so a trash entry with text after the extension still matches.
        /// </summary>
        private bool IsTrashProjectItemHref(string href)
        {
            if (!string.IsNullOrEmpty(href))
            {
                var projectFolderHref = "/" + DriveURLHelper.GetTrashbinFolderHref(WebdavLib.Instance.UserName);
                if (href.StartsWith(projectFolderHref) && href.Contains(".zip"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts only direct children of the recordings folder. With prefix P, "P/Rec1/" leaves
        /// "Rec1" after removing P and trimming slashes, so it matches. "P/" leaves nothing (the
        /// root), and "P/Rec1/a.mp4" leaves "Rec1/a.mp4" with a slash, so both are rejected.
        /// </summary>
        private bool IsRecordingItemHref(string href)
        {
            if (!string.IsNullOrEmpty(href))
            {
                var recordingFolderHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows");
                //only recording folder, not include the root.
                if (href.StartsWith(recordingFolderHref) && href.Replace(recordingFolderHref, "").Trim(new char[] { '/' }) != string.Empty
                    && !href.Replace(recordingFolderHref, "").Trim(new char[] { '/' }).Contains("/"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An item owned by someone else counts as shared-with in every view but Trash. In Recent,
        /// where entries carry no owner, the shared-mount flag decides. A null item gives false.
        /// </summary>
        private bool IsShareWithItem(DriveItemModel itemModel)
        {
            if (itemModel != null && itemModel.OwnerId != null && itemModel.OwnerId != WebdavLib.Instance.UserName && this.CurrentDriveView != EnumDriveView.Trash)
            {
                return true;
            }
            else if (itemModel != null && this.CurrentDriveView == EnumDriveView.Recent && itemModel.HasSharedMoutType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resyncs the local side after a server change to href and announces it. Projects,
        /// including trashed project archives, trigger a project sync and SyncProjectsCommand;
        /// recording folders trigger a recording sync. A null or unrelated href does nothing, so
        /// the bulk commands can pass an href that may be null.
        /// </summary>
        private async Task SyncRelatedItems(string href)
        {
            if (this.IsProjectItemHref(href) || this.IsTrashProjectItemHref(href))
            {
                await DriveSyncTrigger.Instance.SyncProjects();
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncProjectsCommand, null));
                return;
            }

            if (this.IsRecordingItemHref(href))
            {
                await DriveSyncTrigger.Instance.SyncRecordings();
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncRecordingsCommand, null));
            }
        }

        /// <summary>
        /// Item-based variant of SyncRelatedItems that ignores trashed projects; a null item
        /// returns at once.
        /// </summary>
        private async Task SyncRelatedItemsToLocal(DriveItemModel item)
        {
            if (item == null)
            {
                return;
            }

            if (this.IsProjectItemHref(item.Href))
            {
                await DriveSyncTrigger.Instance.SyncProjects();
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncProjectsCommand, null));
                return;
            }

            if (this.IsRecordingItemHref(item.Href))
            {
                await DriveSyncTrigger.Instance.SyncRecordings();
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncRecordingsCommand, null));
            }
        }

        /// <summary>
        /// Restores the menu's item from trash. The cached trash listing is refreshed first so an
        /// item already gone is reported instead of moved. The item is then moved to the restore
        /// URL built from user and display name, the list reloads with a fresh token, and projects
        /// or recordings are resynced.
        /// </summary>
        private async void OnRecoverCommand(object obj)
        {
            DriveItemModel item = null;

            try
            {

                item = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                if (item == null)
                {
                    Global.LogInfo($"item is not exist, so ignored...");
                    return;
                }
                item.IsLoading = true;

                await DriveSyncTrigger.Instance.RefreshOnlyTrashBinItems();
                if (!DriveSyncTrigger.Instance.HasExistTrashBinItem(item.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                        Lang.OkayText, PresenterMessageBoxImage.Information);
                    // The vanished item is dropped from view by reloading, and the existing token
                    // is reused without being cancelled.
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                    return;
                }

                var restoreUrl = DriveURLHelper.GetRestoreBaseUrl(WebdavLib.Instance.UserName, item.DisplayName);
                // Hrefs are server-relative, so the host's trailing slash is removed before
                // joining: host "H/" plus "/a/b.zip" gives "H/a/b.zip" rather than a doubled
                // slash.
                await WebdavLib.Instance.MovePath(DriveURLHelper.HostServer.TrimEnd(new char[] { '/' }) + item.Href, restoreUrl);


                // A new token source cancels any load still running, so its late results cannot
                // overwrite this reload.
                this.CancelAndNewCancellationTokenSource();
                await this.LoadData(this.cancellationTokenSource.Token, false);
                await this.SyncRelatedItems(item.Href);
            }
            catch (Exception ex)
            {
                Global.LogError($"OnRecoverCommand error: {ex}");
            }
            finally
            {
                // Runs on every exit, the early returns included, so the spinner never stays on;
                // item is still null if the lookup found nothing.
                if (item != null && item.IsLoading)
                {
                    item.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Moves the menu's item to trash. A confirmation is shown unless suppressed, the cached
        /// drive listing is refreshed and checked, then a WebDAV DELETE is sent. Afterwards the
        /// list reloads and projects or recordings are resynced by href.
        /// </summary>
        private async void OnMoveToTrashCommand(object obj)
        {
            DriveItemModel item = null;

            try
            {
                item = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                if (item == null)
                {
                    Global.LogInfo($"item is not exist, so ignored...");
                    return;
                }

                var checkedResult = PresenterMessageBoxResult.OK;
                // The dialog is skipped once the user has ticked don't-show-again, and the choice
                // is saved only when it differs from the stored value.
                if (!Settings.Default.DontShowMessageMoveToTrash)
                {
                    // Initial value for the out parameter, which the dialog overwrites with the
                    // box state.
                    bool isChecked = Settings.Default.DontShowMessageMoveToTrash;

                    checkedResult = PresenterMessageBox.Show(this.DriveMainWindow, Lang.Delete_the_project_tips,
                        Lang.Delete_the_project_msg, Lang.CancelText, Lang.OkayText,
                        PresenterMessageBoxButton.OKCancel, PresenterMessageBoxImage.Information, Visibility.Visible, Lang.DontShowAgain, out isChecked);

                    if (Settings.Default.DontShowMessageMoveToTrash != isChecked)
                    {
                        Settings.Default.DontShowMessageMoveToTrash = isChecked;
                        Settings.Default.Save();
                    }
                }

                // Only an explicit Cancel stops here; the OK default used when the dialog is
                // suppressed lets the deletion proceed.
                if (checkedResult == PresenterMessageBoxResult.Cancel)
                {
                    return;
                }
                item.IsLoading = true;

                // Refreshes only the cached drive listing and checks the href is still there, so
                // an item removed elsewhere produces a message instead of a failed delete.
                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                if (!DriveSyncTrigger.Instance.HasExistDriveItem(item.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                        Lang.OkayText, PresenterMessageBoxImage.Information);
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                    return;
                }

                await WebdavLib.Instance.Delete(DriveURLHelper.HostServer.TrimEnd(new char[] { '/' }) + item.Href);

                this.CancelAndNewCancellationTokenSource();
                await this.LoadData(this.cancellationTokenSource.Token, false);
                await this.SyncRelatedItems(item.Href);
            }
            catch (Exception ex)
            {
                Global.LogError($"OnMoveToTrashCommand error: {ex}");
            }
            finally
            {
                if (item != null && item.IsLoading)
                {
                    item.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Shows spinners on the checked items and refreshes the trash cache. As soon as one
        /// checked item is no longer in trash, it shows a message, reloads and returns true. An
        /// exception is logged and yields false, so the caller proceeds.
        /// </summary>
        private async Task<bool> CheckTrashBinChangesWillNotApply(ObservableCollection<DriveItemModel> viewItems)
        {
            try
            {
                Global.LogInfo("CheckTrashBinChangesWillNotApply...");
                foreach (var item in this.CurrentViewItems)
                {
                    if (item.HasChecked)
                    {
                        item.IsLoading = true;
                    }
                }

                //refresh the cache trash bins only.
                await DriveSyncTrigger.Instance.RefreshOnlyTrashBinItems();
                // Stops at the first missing item, so one message covers the whole selection.
                foreach (var item in this.CurrentViewItems)
                {
                    if (item.HasChecked)
                    {
                        if (!DriveSyncTrigger.Instance.HasExistTrashBinItem(item.Href))
                        {
                            Global.LogInfo("TrashBinChangesWillNotApply..., item Href: " + item.Href);
                            PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                                Lang.OkayText, PresenterMessageBoxImage.Information);
                            await this.LoadData(this.cancellationTokenSource.Token, false);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"CheckTrashBinChangesWillNotApply error: {ex}");
            }
            finally
            {
                // Clears the spinners on every path, including after an exception.
                foreach (var item in this.CurrentViewItems)
                {
                    if (item.HasChecked)
                    {
                        item.IsLoading = false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Drive-listing counterpart of CheckTrashBinChangesWillNotApply. It returns true once a
        /// checked item is missing from the refreshed drive cache, and false otherwise or on error.
        /// </summary>
        private async Task<bool> CheckDriveChangesWillNotApply(ObservableCollection<DriveItemModel> viewItems)
        {
            try
            {
                Global.LogInfo("CheckDriveChangesWillNotApply...");
                foreach (var item in this.CurrentViewItems)
                {
                    if (item.HasChecked)
                    {
                        item.IsLoading = true;
                    }
                }

                //refresh the cache only.
                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                foreach (var item in this.CurrentViewItems)
                {
                    if (item.HasChecked)
                    {
                        if (!DriveSyncTrigger.Instance.HasExistDriveItem(item.Href))
                        {
                            Global.LogInfo("CheckDriveChangesWillNotApply..., item Href: " + item.Href);
                            PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                                Lang.OkayText, PresenterMessageBoxImage.Information);
                            await this.LoadData(this.cancellationTokenSource.Token, false);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"CheckDriveChangesWillNotApply error: {ex}");
            }
            finally
            {
                foreach (var item in this.CurrentViewItems)
                {
                    if (item.HasChecked)
                    {
                        item.IsLoading = false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Downloads every checked item in parallel. Projects go through the project syncer,
        /// recordings through the recording syncer, and other users' files are saved directly. When
        /// all tasks finish, Explorer selects the last downloaded shared file, and global events
        /// load the downloaded projects and resync recordings.
        /// </summary>
        private async void OnMultipleDownloadCommand(object obj)
        {
            Global.LogInfo("OnMultipleDownloadCommand...");
            var changesWillNotApply = await this.CheckDriveChangesWillNotApply(this.CurrentViewItems);
            if (changesWillNotApply)
                return;

            List<Task> tasks = new List<Task>();
            var projectNameList = new List<string>();
            string lastShareWithItemName = null;

            // Project names are collected in a separate pass before any task starts, so
            // AutoRenameProjectList is called once on the UI thread with the whole selection.
            var needRenameProjectNameList = new List<string>();
            foreach (var item in this.CurrentViewItems)
            {
                try
                {
                    if (item.HasChecked)
                    {
                        if (this.IsProjectItemHref(item.Href))
                        {
                            string projectName = Path.GetFileNameWithoutExtension(item.Name);
                            needRenameProjectNameList.Add(projectName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.LogError($"needRenameProjectNameList check error: {ex}");
                }
            }

            ProjectSettingsModel.Instance.AutoRenameProjectList(this.DriveMainWindow, needRenameProjectNameList, false);

            foreach (var item in this.CurrentViewItems)
            {
                // One task per item, checked or not; unchecked items finish immediately. Each task
                // catches its own exceptions, so a single failing item does not fault WhenAll.
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        if (item.HasChecked)
                        {
                            item.IsLoading = true;
                            //download project...
                            if (this.IsProjectItemHref(item.Href))
                            {
                                string projectName = Path.GetFileNameWithoutExtension(item.Name);
                                Global.LogInfo("Start download project: " + projectName + ".");
                                // If the sync trigger does not yet know the project, a project
                                // sync runs first so DownloadProject can find it.
                                var relatedDriveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(projectName);
                                if (relatedDriveItem == null)
                                {
                                    await DriveSyncTrigger.Instance.SyncProjects();
                                }

                                await DriveItemsSyncer.Instance.DownloadProject(projectName, false);
                                Global.LogInfo("Download project: " + projectName + " successfull...");
                                // Tasks run on pool threads, so additions to the shared name list
                                // are serialized with a lock.
                                lock (projectNameList)
                                {
                                    projectNameList.Add(projectName);
                                }
                            }
                            //download recording...
                            else if (this.IsRecordingItemHref(item.Href))
                            {
                                Global.LogInfo("Start download recording data: " + item.DisplayName + ".");
                                var recordingDataList = RecordingDatasManager.GetRecordingDatas();
                                var itemId = DriveItemsSyncer.Instance.GetRecordingId(item.DisplayName);
                                // The recording is looked up by id among local recording data
                                // first and then among items waiting for download from the last
                                // sync; if neither holds it, nothing is downloaded.
                                var recordingData = recordingDataList.FirstOrDefault(p => p.Id == itemId);
                                if (recordingData == null)
                                {
                                    recordingData = DriveSyncTrigger.Instance.SyncRecordingsResult
                                        .WaitingDownloadItems.FirstOrDefault(p => p.Id == itemId);
                                }
                                if (recordingData != null)
                                {
                                    await DriveItemsSyncer.Instance.DownloadRecordingItem(recordingData, false);
                                    RecordingDatasManager.Add(recordingData);
                                    Global.LogInfo("Download recording data: " + item.DisplayName + " successfull...");
                                }
                            }
                            //download share-with item...
                            else if (this.IsShareWithItem(item))
                            {
                                Global.LogInfo("Start download share with file, href: " + item.Href + ".");
                                var shareWithItemName = await DriveItemsSyncer.Instance.DownloadFileFromShareWith(item.Href, item.Name, false);
                                // Several tasks may write this; whichever completes last decides
                                // which file Explorer selects.
                                lastShareWithItemName = shareWithItemName;
                                Global.LogInfo("Download href: " + item.Href + " successfull...");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LogError($"OnDownloadDriveItemCommand error: {ex}");
                    }
                    finally
                    {
                        item.IsLoading = false;
                    }
                }));
            }

            try
            {
                await Task.WhenAll(tasks);
            }
            catch (Exception ex)
            {
                Global.LogError($"OnMultipleDownloadCommand Task error: {ex}");
            }
            finally
            {
                if (lastShareWithItemName != null)
                {
                    // Opens Explorer with the file selected; the quotes keep a path with spaces as
                    // one argument.
                    System.Diagnostics.Process.Start("Explorer.exe", "/select,\"" + lastShareWithItemName + "\"");
                }

                // Published even when no project was downloaded, in which case the list is empty.
                Global.Publish(new GlobalEventArgs(EnumCommandType.LoadDownloadProjectList, projectNameList));
                Global.LogInfo("LoadDownloadProject successfull...");

                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncRecordingsCommand, null));
                Global.LogInfo("Sync recordings successfull...");
            }
        }

        /// <summary>
        /// Bulk move to trash. It confirms, verifies that every checked item still exists, sends a
        /// DELETE for each in parallel, then reloads and resyncs. The list is checked for emptiness
        /// before the dialog, so an empty view shows nothing.
        /// </summary>
        private async void OnMultipleMoveToTrashCommand(object obj)
        {
            Global.LogInfo("OnMultipleMoveToTrashCommand...");
            if (this.CurrentViewItems.Count == 0)
            {
                Global.LogError("CurrentViewItems is empty, so ignored...");
                return;
            }

            var checkedResult = PresenterMessageBoxResult.OK;
            if (!Settings.Default.DontShowMessageMoveToTrash)
            {
                bool isChecked = Settings.Default.DontShowMessageMoveToTrash;

                checkedResult = PresenterMessageBox.Show(this.DriveMainWindow, Lang.Delete_the_project_tips,
                    Lang.Delete_the_project_msg, Lang.CancelText, Lang.OkayText,
                    PresenterMessageBoxButton.OKCancel, PresenterMessageBoxImage.Information, Visibility.Visible, Lang.DontShowAgain, out isChecked);

                if (Settings.Default.DontShowMessageMoveToTrash != isChecked)
                {
                    Settings.Default.DontShowMessageMoveToTrash = isChecked;
                    Settings.Default.Save();
                }
            }

            if (checkedResult == PresenterMessageBoxResult.Cancel)
            {
                return;
            }

            var changesWillNotApply = await this.CheckDriveChangesWillNotApply(this.CurrentViewItems);
            if (changesWillNotApply)
                return;

            // The first checked project href and first checked recording href are captured before
            // deleting because the reload replaces the items; each kind is then resynced once.
            var projectItemHref = this.CurrentViewItems.FirstOrDefault(p => p.HasChecked && this.IsProjectItemHref(p.Href))?.Href;
            var recordingItemHref = this.CurrentViewItems.FirstOrDefault(p => p.HasChecked && this.IsRecordingItemHref(p.Href))?.Href;

            var moveToTrashTasks = new List<Task>();
            foreach (var item in this.CurrentViewItems)
            {
                moveToTrashTasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        if (item.HasChecked)
                        {
                            item.IsLoading = true;
                            await WebdavLib.Instance.Delete(DriveURLHelper.HostServer.TrimEnd(new char[] { '/' }) + item.Href);
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LogError($"OnMultipleMoveToTrashCommand error: {ex}");
                    }
                    finally
                    {
                        item.IsLoading = false;
                    }
                }));
            }
            try
            {
                await Task.WhenAll(moveToTrashTasks);
            }
            catch (Exception ex)
            {
                Global.LogError($"OnMultipleMoveToTrashCommand Task error: {ex}");
            }
            finally
            {
                // In finally so the list reloads even if waiting on the deletes throws.
                // SyncRelatedItems ignores a null href when no item of that kind was checked.
                this.CancelAndNewCancellationTokenSource();
                await this.LoadData(this.cancellationTokenSource.Token, false);
                await this.SyncRelatedItems(projectItemHref);
                await this.SyncRelatedItems(recordingItemHref);
            }
        }

        /// <summary>
        /// Restores all checked trash items in parallel after verifying they are still in trash,
        /// then reloads and resyncs one href.
        /// </summary>
        private async void OnMultipleRecoverCommand(object obj)
        {
            if (this.CurrentViewItems.Count == 0)
            {
                Global.LogError("CurrentViewItems is empty, so ignored...");
                return;
            }

            var changesWillNotApply = await this.CheckTrashBinChangesWillNotApply(this.CurrentViewItems);
            if (changesWillNotApply)
                return;

            // Prefers the first checked trashed project and otherwise takes the first checked
            // item, so a mixed selection triggers the project sync only.
            var firstItemHref = this.CurrentViewItems.FirstOrDefault(p => p.HasChecked && this.IsTrashProjectItemHref(p.Href))?.Href
                ?? this.CurrentViewItems.FirstOrDefault(p => p.HasChecked)?.Href;

            var recoverTasks = new List<Task>();
            foreach (var item in this.CurrentViewItems)
            {
                recoverTasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        if (item.HasChecked)
                        {
                            item.IsLoading = true;
                            var restoreUrl = DriveURLHelper.GetRestoreBaseUrl(WebdavLib.Instance.UserName, item.DisplayName);
                            await WebdavLib.Instance.MovePath(DriveURLHelper.HostServer.TrimEnd(new char[] { '/' }) + item.Href, restoreUrl);
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LogError($"OnMultipleRecoverCommand error: {ex}");
                    }
                    finally
                    {
                        item.IsLoading = false;
                    }
                }));
            }
            try
            {
                await Task.WhenAll(recoverTasks);
            }
            catch (Exception ex)
            {
                Global.LogError($"OnMultipleMoveToTrashCommand Task error: {ex}");
            }
            finally
            {
                this.CancelAndNewCancellationTokenSource();
                await this.LoadData(this.cancellationTokenSource.Token, false);
                await this.SyncRelatedItems(firstItemHref);
            }
        }

        /// <summary>
        /// Empties the whole trash without a confirmation of its own, reloads, and resyncs projects
        /// only. The loading overlay covers the full operation and is hidden in finally.
        /// </summary>
        private async void OnEmptyTrashBinCommand(object obj)
        {
            try
            {
                this.LoadingViewVisiblity = Visibility.Visible;
                await WebdavLib.Instance.EmptryTrashBin();
                this.CancelAndNewCancellationTokenSource();

                await this.LoadData(this.cancellationTokenSource.Token, false);

                //just sync the projects
                await DriveSyncTrigger.Instance.SyncProjects();
                Global.Publish(new GlobalEventArgs(EnumCommandType.SyncProjectsCommand, null));
            }
            catch (Exception ex)
            {
                Global.LogError($"OnMultipleEmptyCommand error: {ex}");
            }
            finally
            {
                this.LoadingViewVisiblity = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The parameter must be a boxed bool; anything else throws in the cast and is logged.
        /// Every visible item gets the value before the aggregate flags are recomputed.
        /// </summary>
        private void OnCheckOrUncheckAllCommand(object obj)
        {
            try
            {
                var isChecked = (bool)obj;
                foreach (var item in this.CurrentViewItems)
                {
                    item.HasChecked = isChecked;
                }

                this.HasCheckedMultiItems();
                this.HasCheckAllItems();
            }
            catch (Exception ex)
            {
                Global.LogError($"OnCheckOrUncheckAllCommand error: {ex}");
            }
        }

        /// <summary>
        /// In Trash, any checked item sets HasCheckedAnyItems. Elsewhere CheckedMultiDriveItems
        /// sets the Delete and Download buttons instead, and HasCheckedAnyItems keeps its previous
        /// value.
        /// </summary>
        private void HasCheckedMultiItems()
        {
            if (this.CurrentDriveView == EnumDriveView.Trash)
            {
                if (this.DriveTrashItems != null)
                {
                    var CheckedAtLeastOneItem = this.DriveTrashItems.Any(p => p.HasChecked);
                    this.HasCheckedAnyItems = CheckedAtLeastOneItem;
                }
                else
                {
                    this.HasCheckedAnyItems = false;
                }
            }
            else
            {
                this.CheckedMultiDriveItems(this.CurrentViewItems);
            }
        }

        /// <summary>
        /// False for an empty view, because All over an empty list would report true.
        /// </summary>
        private void HasCheckAllItems()
        {
            this.HasCheckedAllItems = this.CurrentViewItems.Count == 0 ? false
                : this.CurrentViewItems.All(p => p.HasChecked);
        }

        /// <summary>
        /// Cancels and disposes the old source before creating the next one. A load still holding
        /// the old token sees IsCancellationRequested and abandons its results.
        /// </summary>
        private void CancelAndNewCancellationTokenSource()
        {
            if (this.cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.cancellationTokenSource = null;
            }
            this.cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// The item's own check state is not touched here; only the aggregate flags are recomputed
        /// from the current check states.
        /// </summary>
        private void OnCheckOrUncheckItemCommand(object obj)
        {
            this.HasCheckedMultiItems();
            this.HasCheckAllItems();
        }

        /// <summary>
        /// Deletes a trash item after a yes/no confirmation that names it. The trash cache is
        /// refreshed and the item is checked before the DELETE, then the list reloads; no project
        /// or recording resync follows.
        /// </summary>
        private async void OnRemoveFromTrashCommand(object obj)
        {
            DriveItemModel item = null;
            try
            {
                item = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                if (item == null)
                {
                    Global.LogInfo($"item is not exist, so ignored...");
                    return;
                }
                var confirmMessage = string.Format(Lang.Drive_DeleteConfirmMessage, item.DisplayName);
                // No is passed as the cancel text and Yes as the OK text, so choosing No returns
                // Cancel.
                var result = StudioResources.UserControls.PresenterMessageBox.Show(this.DriveMainWindow, Lang.DeleteText, confirmMessage, Lang.NoText,
                    Lang.YesText, StudioResources.UserControls.PresenterMessageBoxButton.OKCancel, PresenterMessageBoxImage.Information);
                if (result == StudioResources.UserControls.PresenterMessageBoxResult.Cancel)
                {
                    return;
                }

                item.IsLoading = true;

                await DriveSyncTrigger.Instance.RefreshOnlyTrashBinItems();
                if (!DriveSyncTrigger.Instance.HasExistTrashBinItem(item.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                        Lang.OkayText, PresenterMessageBoxImage.Information);
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                    return;
                }

                await WebdavLib.Instance.Delete(DriveURLHelper.HostServer.TrimEnd(new char[] { '/' }) + item.Href);

                this.CancelAndNewCancellationTokenSource();
                await this.LoadData(this.cancellationTokenSource.Token, false);
            }
            catch (Exception ex)
            {
                Global.LogError($"OnRemoveFromTrashCommand error: {ex}");
            }
            finally
            {
                if (item != null && item.IsLoading)
                {
                    item.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Commits any pending rename, parses the requested view name and clears check marks on the
        /// outgoing view's items when the view changes, then reloads with a fresh token. An
        /// unparseable name leaves the view as it was but still shows and hides the overlay.
        /// </summary>
        private async void OnDriveViewChangedCommand(object obj)
        {
            try
            {
                // Runs first so the rename finds its item in the current view's collection before
                // CurrentViewItems switches; the lookup happens before its first await.
                this.FinishRenameDriveItem(false);
                Global.LogInfo($"OnDriveViewChangedCommand: {obj}...");
                this.LoadingViewVisiblity = Visibility.Visible;
                if (obj != null)
                {
                    if (Enum.TryParse<EnumDriveView>(obj.ToString(), out var driveView))
                    {
                        if (this.CurrentDriveView != driveView)
                        {
                            foreach (var item in this.CurrentViewItems)
                            {
                                item.HasChecked = false;
                            }

                            this.HasCheckedAllItems = false;
                        }

                        // Assigned after unchecking, so the old collection's items are cleared
                        // rather than the new one's.
                        this.CurrentDriveView = driveView;
                        this.CancelAndNewCancellationTokenSource();
                        await this.LoadData(this.cancellationTokenSource.Token);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnDriveViewChangedCommand error: {ex}");
            }
            finally
            {
                this.LoadingViewVisiblity = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same pattern as the drive view switch, for the shared-with-you and shared-by-you tabs.
        /// </summary>
        private async void OnShareViewChangedCommand(object obj)
        {
            try
            {
                this.FinishRenameDriveItem(false);
                Global.LogError($"OnShareViewChangedCommand: {obj}....");
                this.LoadingViewVisiblity = Visibility.Visible;
                if (obj != null)
                {
                    if (Enum.TryParse<EnumDriveShareType>(obj.ToString(), out var shareView))
                    {
                        if (this.ShareViewType != shareView)
                        {
                            foreach (var item in this.CurrentViewItems)
                            {
                                item.HasChecked = false;
                            }

                            this.HasCheckedAllItems = false;
                        }

                        // LoadData runs with showLoading true, so its finally hides the overlay
                        // shown above.
                        this.ShareViewType = shareView;
                        this.CancelAndNewCancellationTokenSource();
                        await this.LoadData(this.cancellationTokenSource.Token);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnShareViewChangedCommand error: {ex}");
            }
        }

        /// <summary>
        /// Commits the inline rename of the menu's item. It skips a missing item, an empty or
        /// unchanged name, a name not ending in .zip, a name with invalid characters, or a name
        /// already used in DriveItems. Otherwise it verifies the item still exists, moves it to the
        /// new href, and moves the local sync record to the new project name. Once past the first
        /// null check, finally ends edit mode and clears the menu href and edit text.
        /// </summary>
        private async void FinishRenameDriveItem(bool showLoading)
        {
            if (this.RelatedMoreItemHref == null) return;

            DriveItemModel item = null;

            try
            {
                item = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                // An unchanged name means nothing to do; edit mode still ends in finally.
                if (item == null || String.IsNullOrEmpty(this.TempEditName) || item.Name == this.TempEditName)
                {
                    Global.LogWarning($"The related drive item is not exit or the edit name is not valid, so ignored...");
                    return;
                }

                if (!this.TempEditName.EndsWith(".zip"))
                {
                    Global.LogError($"the project file name must be end with .zip.");
                    return;
                }

                if (Global.HasInvalidCharacters(this.TempEditName))
                {
                    Global.LogWarning($"The edit name has special characters, so ignored...");
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.RenameFailedTitle, Lang.InvalidCharacterMesssage,
                                    Lang.OkayText, PresenterMessageBoxImage.Information);
                    return;
                }

                var newName = this.TempEditName;
                // Name clashes are checked against the all-files list only; no message appears
                // when the match is the item itself.
                var existItem = this.DriveItems.FirstOrDefault(p => p.Name == newName);
                if (existItem != null)
                {
                    if (existItem.Href != item.Href)
                    {
                        string title = string.Format(Lang.Drive_ProjectAlreadyExistsTitle, "\"" + newName + "\"");
                        PresenterMessageBox.Show(this.DriveMainWindow, title, Lang.Drive_ProjectAlreadyExistsContent,
                                Lang.OKTest, PresenterMessageBoxImage.Information);
                    }

                    return;
                }

                if (showLoading)
                {
                    item.IsLoading = true;
                }

                //need refresh(remove from web cache) before check, otherwise maybe not refresh by other command before.
                //don't need other check.
                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                if (!DriveSyncTrigger.Instance.HasExistDriveItem(item.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                        Lang.OkayText, PresenterMessageBoxImage.Information);
                    if (showLoading)
                    {
                        await this.LoadData(this.cancellationTokenSource.Token, false);
                    }
                    return;
                }

                //itemEncodeName might has % char
                var itemEncodeName = Global.UrlPathEncode("/" + item.Name);
                // The encoded "/name" is found at its last occurrence, and everything before it is
                // the parent prefix. For a name encoding leaves as is, "/base/Projects/Deck.zip"
                // renamed to "Talk.zip" gives prefix "/base/Projects" and new href
                // "/base/Projects/Talk.zip".
                var prefixHref = this.RelatedMoreItemHref.Substring(0, this.RelatedMoreItemHref.LastIndexOf(itemEncodeName));
                var newHref = prefixHref + "/" + Global.UrlPathEncode(newName);

                //the collection folder href encode name always has / in end of href.
                if (this.RelatedMoreItemHref.EndsWith("/"))
                {
                    // Collection hrefs end with '/', so the slash is restored after the new name.
                    // LastIndexOf still finds the old name because the search string has no
                    // trailing slash.
                    newHref += "/";
                }
                await WebdavLib.Instance.MovePath(this.RelatedMoreItemHref, newHref);

                //rename local init project name.
                DriveItemSyncInfo syncInfo = DriveCacheInfoManager.Instance.GetDriveItemSyncInfo(item.Name);
                // The sync record is found by the old file name. The local project is renamed to
                // the new name without .zip, the record leaves the sync list and comes back under
                // the new id, and an upload queued under the old id is re-queued under the new
                // one.
                if (syncInfo != null)
                {
                    var localItemID = Path.GetFileNameWithoutExtension(newName);
                    DriveItemsSyncer.Instance.ChangeProjectName(syncInfo.LocalItemID, localItemID);

                    DriveCacheInfoManager.Instance.RemoveFromSyncList(syncInfo.LocalItemID);
                    if (DriveCacheInfoManager.Instance.ItemInUploadList(syncInfo.LocalItemID))
                    {
                        DriveCacheInfoManager.Instance.RemoveFromUploadList(syncInfo.LocalItemID);
                        DriveCacheInfoManager.Instance.AddToUploadList(localItemID);
                    }
                    syncInfo.LocalItemID = localItemID;
                    syncInfo.DisplayName = newName;
                    //query drive items from server to udpate last modifed time.
                    await DriveSyncTrigger.Instance.GetDriveItems();
                    // The drive listing is fetched again and the item is found by file id, since
                    // its name changed, so the record takes the server's new modified time.
                    var relativeDriveItem = DriveSyncTrigger.Instance.GetDriveItemByFileId(syncInfo.FileId);
                    if (relativeDriveItem != null)
                    {
                        syncInfo.LastModified = relativeDriveItem.LastModified;
                    }
                    DriveCacheInfoManager.Instance.AddToSyncList(syncInfo);
                }

                // Only the explicit finish command reloads; a view switch reloads through its own
                // handler.
                if (showLoading)
                {
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnRenameDriveItemCommand error: {ex}");
            }
            finally
            {
                if (item != null)
                {
                    item.IsEditingItemName = false;
                    item.IsLoading = false;
                }

                this.RelatedMoreItemHref = null;
                // The backing field is set directly, so no TempEditName change is raised here.
                this._TempEditName = String.Empty;
            }
        }

        private void OnFinishRenameDriveItemCommand(object obj)
        {
            FinishRenameDriveItem(true);
        }

        /// <summary>
        /// Enters edit mode for the menu's item. The Any call with an assigning lambda sets
        /// IsEditingItemName to false on each item, and because every lambda result is false it
        /// never stops early, so all other items leave edit mode first.
        /// </summary>
        private void OnRenameDriveItemCommand(object obj)
        {
            DriveItemModel item = null;
            try
            {
                this.CurrentViewItems.Any(p => p.IsEditingItemName = false);
                item = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                if (item == null)
                {
                    return;
                }

                item.IsEditingItemName = true;
                // Seeds the edit box with the current name, extension included, which
                // FinishRenameDriveItem requires to end in .zip.
                this.TempEditName = item.Name;
                this.OnPropertyChanged("TempEditName");
            }
            catch (Exception ex)
            {
                Global.LogError($"OnRenameDriveItemCommand error: {ex}");
            }
        }

        /// <summary>
        /// Takes the item as the command parameter rather than through RelatedMoreItemHref. After
        /// the existence check it sets the server favorite flag to the opposite of the item's
        /// current Favorite and reloads with a fresh token.
        /// </summary>
        private async void OnAddOrRemoveToFavoritesCommand(object obj)
        {
            DriveItemModel item = null;
            try
            {
                item = obj as DriveItemModel;
                if (item != null)
                {
                    item.IsLoading = true;
                    await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();

                    if (!DriveSyncTrigger.Instance.HasExistDriveItem(item.Href))
                    {
                        PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                            Lang.OkayText, PresenterMessageBoxImage.Information);
                        await this.LoadData(this.cancellationTokenSource.Token, false);
                        return;
                    }
                    await WebdavLib.Instance.MarkFavorite(DriveURLHelper.HostServer.TrimEnd(new char[] { '/' }) + item.Href, !item.Favorite);

                    this.CancelAndNewCancellationTokenSource();
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnAddOrRemoveToFavoritesCommand error: {ex}");
            }
            finally
            {
                if (item != null && item.IsLoading)
                {
                    item.IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Downloads the menu's item by href kind. A project is auto-renamed if needed, downloaded
        /// and announced. A recording is looked up locally and then among pending downloads after a
        /// fresh recording sync. Another user's file is downloaded directly with true as the last
        /// argument, where the bulk command passes false.
        /// </summary>
        private async void OnDownloadDriveItemCommand(object obj)
        {
            var item = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
            if (item == null)
            {
                Global.LogInfo($"relatedDriveItem is not exist, so ignored...");
                return;
            }

            try
            {
                item.IsLoading = true;
                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();

                if (!DriveSyncTrigger.Instance.HasExistDriveItem(item.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                        Lang.OkayText, PresenterMessageBoxImage.Information);
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                    return;
                }

                if (this.IsProjectItemHref(this.RelatedMoreItemHref))
                {
                    Global.LogInfo("Start download project:" + item.Name + ".");
                    string projectName = Path.GetFileNameWithoutExtension(item.Name);
                    var relatedDriveItem = DriveSyncTrigger.Instance.GetRelatedDriveItem(projectName);
                    if (relatedDriveItem == null)
                    {
                        await DriveSyncTrigger.Instance.SyncProjects();
                    }

                    ProjectSettingsModel.Instance.AutoRenameProjectList(this.DriveMainWindow, new List<string> { projectName }, false);

                    await DriveItemsSyncer.Instance.DownloadProject(projectName, false);
                    Global.LogInfo("download project:" + item.Name + " successfull...");

                    Global.Publish(new GlobalEventArgs(EnumCommandType.LoadDownloadProjectList, new List<string> { projectName }));
                    Global.LogInfo("Load project:" + item.Name + " successfull...");
                }
                else if (this.IsRecordingItemHref(this.RelatedMoreItemHref))
                {
                    Global.LogInfo("Start download recording:" + item.DisplayName + ".");
                    var recordingDataList = RecordingDatasManager.GetRecordingDatas();
                    var itemId = DriveItemsSyncer.Instance.GetRecordingId(item.DisplayName);
                    var recordingData = recordingDataList.FirstOrDefault(p => p.Id == itemId);
                    // A recording sync runs before the pending downloads are searched, so the
                    // waiting list reflects the current server state.
                    if (recordingData == null)
                    {
                        await DriveSyncTrigger.Instance.SyncRecordings();
                        recordingData = DriveSyncTrigger.Instance.SyncRecordingsResult
                            .WaitingDownloadItems.FirstOrDefault(p => p.Id == itemId);
                    }
                    if (recordingData != null)
                    {
                        await DriveItemsSyncer.Instance.DownloadRecordingItem(recordingData, false);
                        RecordingDatasManager.Add(recordingData);
                        Global.LogInfo("Download recording:" + item.DisplayName + " successfull...");
                        Global.Publish(new GlobalEventArgs(EnumCommandType.SyncRecordingsCommand, null));
                    }
                }
                else if (this.IsShareWithItem(item))
                {
                    await DriveItemsSyncer.Instance.DownloadFileFromShareWith(item.Href, item.Name, true);
                    Global.LogInfo("Download file:" + item.Href + " successfull...");
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnDownloadDriveItemCommand error: {ex}");
            }
            finally
            {
                item.IsLoading = false;
            }
        }

        /// <summary>
        /// Copies a project archive to a generated name in the same folder after a quota check,
        /// then reloads. If the source project was synced locally before, the copy is downloaded
        /// and announced at once; otherwise a project sync runs so the copy appears in the project
        /// list.
        /// </summary>
        private async void OnDuplicateProjectCommand(object obj)
        {
            var item = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
            if (item == null)
            {
                Global.LogInfo($"relatedDriveItem is not exist, so ignored...");
                return;
            }

            try
            {
                item.IsLoading = true;
                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                if (!DriveSyncTrigger.Instance.HasExistDriveItem(item.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                        Lang.OkayText, PresenterMessageBoxImage.Information);
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                    return;
                }

                Global.LogInfo("OnDuplicateProjectCommand Start... ");
                var projectName = Path.GetFileNameWithoutExtension(item.Name);
                var newProjectName = ProjectSettingsModel.Instance.GenerateProjectName(projectName);
                var newFileName = newProjectName + ".zip";

                //check if the drive space is enough to duplicate.
                var metaData = await WebdavLib.Instance.GetUserMetaData(null);
                // The quota check is skipped when any part of the metadata is missing. Example: a
                // total of 10 GB with 9.5 GB used leaves 0.5 GB free, so a 600 MB project is
                // refused; an item with no known length is never refused.
                if (metaData != null && metaData.Data != null && metaData.Data.Quota != null)
                {
                    long freeSpace = metaData.Data.Quota.Total - metaData.Data.Quota.Used;
                    //if source project file large than drive free space.
                    if (item.ContentLength.HasValue && item.ContentLength.Value > freeSpace)
                    {
                        Global.LogError("Drive space are not enough, so can not duplicate project: " + projectName);
                        var mainWindow = Global.GetWindow("Milerel Presenter Studio");
                        Global.ShowNoEngoughDriveSpacePopup(mainWindow);
                        return;
                    }
                }



                // Parent folder without the trailing slash: "/base/Projects/Deck.zip" gives
                // "/base/Projects", and the copy goes to that folder plus '/' plus the encoded new
                // file name.
                var itemFolderHref = item.Href.Substring(0, item.Href.LastIndexOf("/"));
                var duplicatedItemHref = itemFolderHref + "/" + Global.UrlPathEncode(newFileName);
                await WebdavLib.Instance.CopyTo(item.Href, duplicatedItemHref);

                Global.LogInfo("OnDuplicateProjectCommand End... ");
                this.CancelAndNewCancellationTokenSource();
                await this.LoadData(this.cancellationTokenSource.Token, false);

                if (DriveCacheInfoManager.Instance.HasSyncItemInfo(projectName))
                {
                    // Refreshes the drive listing so the new copy is known before DownloadProject
                    // looks it up by name.
                    await DriveSyncTrigger.Instance.GetDriveItems();
                    Global.LogInfo("The duplicate project has sync before, so it's ready to download " + newProjectName + "...");
                    await DriveItemsSyncer.Instance.DownloadProject(newProjectName, false);
                    Global.LogInfo("Download project " + newProjectName + " successfull...");
                    Global.Publish(new GlobalEventArgs(EnumCommandType.LoadDuplicatedProjectList, new List<string> { newProjectName }));
                    Global.LogInfo("LoadDownloadProject successfull...");
                }
                else
                {
                    Global.LogInfo("The duplicate project has not sync before, so need sync project list.");
                    await DriveSyncTrigger.Instance.SyncProjects();
                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncProjectsCommand, null));
                }

                Global.LogInfo("SyncProjectsCommand successfull...");
            }
            catch (Exception ex)
            {
                Global.LogError($"OnDuplicateProjectCommand error: {ex}");
            }
            finally
            {
                item.IsLoading = false;
            }
        }

        /// <summary>
        /// The window arrives as the command parameter; it is stored for dialogs before quota and
        /// the first listing load.
        /// </summary>
        private async void OnDriveWindowLoadedCommand(object obj)
        {
            this.DriveMainWindow = obj as Window;
            await this.LoadUserMetaData();
        }

        /// <summary>
        /// Hides the space info while the quota is fetched and shows it again in finally, even
        /// after a failure; null metadata leaves the previous totals. The first listing loads with
        /// a fresh token source, which also provides the source that later commands reuse.
        /// </summary>
        private async Task LoadUserMetaData()
        {
            try
            {
                this.LoadingViewVisiblity = Visibility.Visible;
                this.DriveSpaceModel.SpaceInfoVisiblity = Visibility.Collapsed;

                var metaData = await WebdavLib.Instance.GetUserMetaData(null);
                if (metaData != null)
                {
                    this.DriveSpaceModel.TotalSpace = metaData.Data.Quota.Total;
                    this.DriveSpaceModel.UsedSpace = metaData.Data.Quota.Used;
                }
                else
                {
                    Global.LogError("GetUserMetaData failed...");
                }

                this.CancelAndNewCancellationTokenSource();
                await this.LoadData(this.cancellationTokenSource.Token, false);
            }
            catch (Exception ex)
            {
                Global.LogError($"LoadUserMetaData error: {ex}");
            }
            finally
            {
                this.DriveSpaceModel.SpaceInfoVisiblity = Visibility.Visible;
                this.LoadingViewVisiblity = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Checks that the menu's item still exists, then opens the share dialog modally with no
        /// existing share elements and reloads when it closes. The dialog code sits after the try
        /// block: the early returns skip it, while a logged exception falls through to it.
        /// </summary>
        private async void OnShareCommand(object obj)
        {
            DriveItemModel item = null;

            try
            {
                item = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                if (item == null)
                {
                    Global.LogInfo($"relatedDriveItem is not exist, so ignored...");
                    return;
                }

                item.IsLoading = true;
                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                if (!DriveSyncTrigger.Instance.HasExistDriveItem(item.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                        Lang.OkayText, PresenterMessageBoxImage.Information);
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                    return;
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnShareCommand error: {ex}");
            }
            finally
            {
                if (item != null)
                {
                    item.IsLoading = false;
                }
            }

            var viewModel = new DriveShareViewModel(item, null);
            var driveShareWindow = new DriveShareWindow(viewModel);
            driveShareWindow.Owner = this.DriveMainWindow;
            // ShowDialog blocks this handler until the dialog closes, so the reload that follows
            // sees the changes made in it.
            driveShareWindow.ShowDialog();

            this.CancelAndNewCancellationTokenSource();
            await this.LoadData(this.cancellationTokenSource.Token);
        }

        /// <summary>
        /// Removes every share of the menu's item. In the shared-with-you list the path comes from
        /// the item itself. Elsewhere the share list for the item's side is fetched, the path map
        /// rebuilt, and the item matched by encoded href. Each share element at that path is
        /// deleted in turn, and finally reloads with a fresh token on every path, early returns
        /// included.
        /// </summary>
        private async void OnUnshareCommand(object obj)
        {
            string itemRelativePath = null;
            DriveItemModel driveItem = null;

            try
            {
                driveItem = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
                if (driveItem == null)
                {
                    Global.LogInfo($"relatedDriveItem is not exist, so ignored...");
                    return;
                }

                driveItem.IsLoading = true;
                //need refresh(remove from web cache) before check, otherwise maybe not refresh by other command before.
                //don't need other check.
                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                if (!DriveSyncTrigger.Instance.HasExistDriveItem(driveItem.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                       Lang.OkayText, PresenterMessageBoxImage.Information);
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                    return;
                }
                // In the shared-with-you list LoadData has already filled the path map, so the
                // item's own RelativePath is enough to index it.
                if (this.CurrentDriveView == EnumDriveView.Shares && this.ShareViewType == EnumDriveShareType.ShareWithYou)
                {
                    var shareWithItem = driveItem as DriveShareItem;
                    itemRelativePath = shareWithItem?.RelativePath;
                }
                else
                {
                    Global.LogInfo("GetDriveShareItems Start... ");
                    var shareItemList = await WebdavLib.Instance.GetDriveShareItems(
                        this.IsShareWithItem(driveItem) ? EnumDriveShareType.ShareWithYou : EnumDriveShareType.ShareByYou);
                    Global.LogInfo("GetDriveShareItems End... ");
                    // The map is rebuilt from this fetch, so the delete loop below indexes entries
                    // of the share side just queried.
                    if (shareItemList != null && shareItemList.Data != null && shareItemList.Data.DriveShareItems != null)
                    {
                        this.dicSharePathToElements.Clear();
                        foreach (var shareItem in shareItemList.Data.DriveShareItems)
                        {
                            if (this.dicSharePathToElements.ContainsKey(shareItem.RelativePath))
                            {
                                this.dicSharePathToElements[shareItem.RelativePath].Add(shareItem);
                            }
                            else
                            {
                                var shareElementList = new List<MilerelDriveCore.WebDavClient.Model.DriveShareElement>();
                                shareElementList.Add(shareItem);
                                this.dicSharePathToElements.Add(shareItem.RelativePath, shareElementList);
                            }
                        }

                        foreach (var shareItem in shareItemList.Data.DriveShareItems)
                        {
                            // Share paths are relative to the user's base. The base without its
                            // trailing slash plus the path is encoded and compared with the menu
                            // href: base "/dav/u/" and path "/Deck.zip" give "/dav/u/Deck.zip".
                            var itemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath.TrimEnd(new char[] { '/' }) + shareItem.RelativePath);
                            if (this.RelatedMoreItemHref == itemHref)
                            {
                                itemRelativePath = shareItem.RelativePath;
                                break;
                            }
                        }
                    }
                }

                if (itemRelativePath == null)
                {
                    Global.LogInfo($"itemRelativePath is null, so ignored...");
                    return;
                }

                // In both branches the path comes from share data that also filled the map, and
                // every element stored at it is deleted one by one.
                foreach (var shareElement in this.dicSharePathToElements[itemRelativePath])
                {
                    await WebdavLib.Instance.DeleteDriveShare(shareElement.ShareID);
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnUnshareCommand error: {ex}");
            }
            finally
            {
                if (driveItem != null)
                {
                    driveItem.IsLoading = false;
                }

                this.CancelAndNewCancellationTokenSource();
                await this.LoadData(this.cancellationTokenSource.Token, false);
            }
        }

        /// <summary>
        /// Opens the share dialog with the item's existing share elements, then reloads. Share-list
        /// rows take them from the path map; other items fetch the shared-by-you entries and match
        /// them by href. The dialog opens only if any element matched.
        /// </summary>
        private async void OnDriveShareDetailCommand(object obj)
        {
            var currentItem = this.CurrentViewItems.FirstOrDefault(p => p.Href == this.RelatedMoreItemHref);
            if (currentItem == null)
            {
                Global.LogInfo($"relatedDriveItem is not exist, so ignored...");
                return;
            }

            try
            {
                currentItem.IsLoading = true;
                await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
                if (!DriveSyncTrigger.Instance.HasExistDriveItem(currentItem.Href))
                {
                    PresenterMessageBox.Show(this.DriveMainWindow, Lang.Drive_ChangesWillNotApplyTitle, Lang.Drive_ChangesWillNotApplyContent,
                        Lang.OkayText, PresenterMessageBoxImage.Information);
                    await this.LoadData(this.cancellationTokenSource.Token, false);
                    return;
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnDriveShareDetailCommand error: {ex}");
            }
            finally
            {
                currentItem.IsLoading = false;
            }

            // DriveShareItem rows are created by LoadData's Shares branch, which also fills the
            // map with their paths.
            var driveShareItem = currentItem as DriveShareItem;
            if (driveShareItem != null)
            {
                var viewModel = new DriveShareViewModel(currentItem, this.dicSharePathToElements[driveShareItem.RelativePath]);
                var driveShareWindow = new DriveShareWindow(viewModel);
                driveShareWindow.Owner = this.DriveMainWindow;
                driveShareWindow.ShowDialog();
            }
            else
            {
                Global.LogInfo("GetDriveShareItems Start... ");
                var shareByYouList = await WebdavLib.Instance.GetDriveShareItems(EnumDriveShareType.ShareByYou);
                Global.LogInfo("GetDriveShareItems End... ");
                var lstShareElement = new List<MilerelDriveCore.WebDavClient.Model.DriveShareElement>();
                if (shareByYouList != null && shareByYouList.Data != null && shareByYouList.Data.DriveShareItems != null)
                {
                    foreach (var item in shareByYouList.Data.DriveShareItems)
                    {
                        var href = Global.UrlPathEncode(WebdavLib.Instance.BasePath.TrimEnd(new char[] { '/' }) + item.RelativePath);
                        // Trailing slashes are trimmed on both sides, so a folder matches whether
                        // or not either href ends with '/'.
                        if (href.TrimEnd(new char[] { '/' }) == currentItem.Href.TrimEnd(new char[] { '/' }))
                        {
                            lstShareElement.Add(item);
                        }
                    }

                    if (lstShareElement.Count != 0)
                    {
                        var viewModel = new DriveShareViewModel(currentItem, lstShareElement);
                        var driveShareWindow = new DriveShareWindow(viewModel);
                        driveShareWindow.Owner = this.DriveMainWindow;
                        driveShareWindow.ShowDialog();
                    }
                }
            }


            this.CancelAndNewCancellationTokenSource();
            await this.LoadData(this.cancellationTokenSource.Token);
        }

        /// <summary>
        /// Opens the shared-with menu under the same test as IsShareWithItem; it never closes the
        /// menu.
        /// </summary>
        private void CheckSharedWithContextMenu(DriveItemModel itemModel)
        {
            if (itemModel != null && itemModel.OwnerId != null && itemModel.OwnerId != WebdavLib.Instance.UserName && this.CurrentDriveView != EnumDriveView.Trash)
            {
                this.IsOpenSharedWithContextMenu = true;
            }
            else if (itemModel != null && this.CurrentDriveView == EnumDriveView.Recent && itemModel.HasSharedMoutType)
            {
                this.IsOpenSharedWithContextMenu = true;
            }
        }

        /// <summary>
        /// Records which item's menu is open and selects the context menu to show. Items that count
        /// as shared-with, by the same test as IsShareWithItem, open the three shared-with menus
        /// according to the flags LoadData put on the item. Otherwise the all-files menu or the
        /// trash menu opens depending on the view.
        /// </summary>
        private void OnDriveItemMoreCommand(object obj)
        {
            try
            {
                Global.LogInfo("OnDriveItemMoreCommand... ");
                var itemModel = obj as DriveItemModel;
                this.RelatedMoreItemHref = itemModel?.Href;

                // These getters read RelatedMoreItemHref, so they are raised again each time it
                // changes for the menu to re-evaluate.
                this.OnPropertyChanged("EnabledRenameMenuItem");
                this.OnPropertyChanged("EnabledCommonMenuItem");
                this.OnPropertyChanged("EnabledDuplicateMenuItem");
                this.OnPropertyChanged("EnabledShareMenuItem");
                this.OnPropertyChanged("EnabledShareDetailMenuItem");
                this.OnPropertyChanged("EnabledDownloadItem");

                //if it's shared with item.
                if ((itemModel != null && itemModel.OwnerId != null && itemModel.OwnerId != WebdavLib.Instance.UserName && this.CurrentDriveView != EnumDriveView.Trash)
                    || (itemModel != null && this.CurrentDriveView == EnumDriveView.Recent && itemModel.HasSharedMoutType))
                {
                    this.IsOpenSharedWithContextMenu = itemModel.HasOpenSharedWithContextMenu;
                    this.IsOpenSharedWithFolderContextMenu = itemModel.HasOpenSharedWithFolderContextMenu;
                    this.IsOpenSharedWithSubFileContextMenu = itemModel.HasOpenSharedWithSubFileContextMenu;
                }
                else
                {
                    this.IsOpenSharedWithContextMenu = false;
                    this.IsOpenSharedWithFolderContextMenu = false;
                    this.IsOpenSharedWithSubFileContextMenu = false;
                    // The menu of the other kind is switched off explicitly, so only one context
                    // menu opens.
                    switch (this.CurrentDriveView)
                    {
                        case EnumDriveView.Favorites:
                        case EnumDriveView.AllFiles:
                        case EnumDriveView.Shares:
                        case EnumDriveView.Recent:
                            this.IsOpenAllFilesContextMenu = true;
                            this.IsOpenTrashContextMenu = false;
                            break;
                        case EnumDriveView.Trash:
                            this.IsOpenAllFilesContextMenu = false;
                            this.IsOpenTrashContextMenu = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnDriveItemMoreCommand error: {ex}");
            }
        }

        /// <summary>
        /// Navigates back to a breadcrumb entry. Entries right of it are removed, it is
        /// highlighted, and the folder path is rebuilt from the remaining names. Example: [root, A,
        /// B, C] with B clicked leaves [root, A, B] and yields "/A/B/", the root label adding only
        /// "/". In other views nothing is trimmed, but the view still reloads.
        /// </summary>
        private async void OnClickFolderNameCommand(object obj)
        {
            try
            {
                Global.LogInfo("OnClickFolderNameCommand Start... ");
                var folderItem = obj as DriveFolderItem;
                if (folderItem != null)
                {
                    if (this.CurrentDriveView == EnumDriveView.AllFiles)
                    {
                        //remove the other folders right of the clicked foldrer item.
                        int folderIndex = this.FolderNameList.IndexOf(folderItem);
                        // Iterates backward so RemoveAt does not shift indices still to be
                        // visited.
                        for (int i = this.FolderNameList.Count - 1; i > folderIndex; i--)
                        {
                            this.FolderNameList.RemoveAt(i);
                        }
                        //will refresh the current folder.
                        this.FolderNameList[folderIndex].ShouldHightLight = true;


                        //build the current drive folder.
                        var rootFolder = Lang.Drive_AllFiles;
                        var drivefolder = "";

                        // Concatenates names up to the clicked entry, each followed by '/'; an
                        // entry named like the root contributes "/" alone.
                        for (int i = 0; i <= folderIndex; i++)
                        {
                            var item = this.FolderNameList[i];
                            if (item.Name == rootFolder)
                            {
                                drivefolder += "/";
                            }
                            else
                            {
                                drivefolder += item.Name + "/";
                            }
                        }
                        this.CurrentDriveFolder = drivefolder;
                    }
                    else if (this.CurrentDriveView == EnumDriveView.Shares && this.ShareViewType == EnumDriveShareType.ShareWithYou)
                    {
                        //remove the other folders right of the clicked foldrer item.
                        int folderIndex = this.ShareWithFolderNameList.IndexOf(folderItem);
                        for (int i = this.ShareWithFolderNameList.Count - 1; i > folderIndex; i--)
                        {
                            this.ShareWithFolderNameList.RemoveAt(i);
                        }
                        //will refresh the current folder.
                        this.ShareWithFolderNameList[folderIndex].ShouldHightLight = true;


                        //build the current drive folder.
                        var rootFolder = Lang.Drive_SharedWithYou;
                        var drivefolder = "";

                        for (int i = 0; i <= folderIndex; i++)
                        {
                            var item = this.ShareWithFolderNameList[i];
                            if (item.Name == rootFolder)
                            {
                                drivefolder += "/";
                            }
                            else
                            {
                                drivefolder += item.Name + "/";
                            }
                        }
                        this.CurrentShareWithFolder = drivefolder;
                    }

                    this.CancelAndNewCancellationTokenSource();
                    await this.LoadData(this.cancellationTokenSource.Token);
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnClickFolderNameCommand error: {ex}");
            }
        }

        /// <summary>
        /// Opens a folder in the all-files view or inside shared-with-you. It clears the list,
        /// appends the folder name to the path through the backing field, and un-highlights the
        /// breadcrumbs before adding a highlighted one. It then reloads and only afterwards raises
        /// the path change. Non-folder items and other views do nothing.
        /// </summary>
        private async void OnOpenFolderCommand(object obj)
        {
            try
            {
                if (this.CurrentDriveView == EnumDriveView.AllFiles)
                {
                    Global.LogInfo("OnOpenFolderCommand Start... ");
                    var driveItem = obj as DriveItemModel;
                    if (driveItem != null && driveItem.IsCollection)
                    {
                        this.CurrentViewItems.Clear();
                        // The backing field is written directly, so the path change is raised only
                        // after the reload; LoadData reads the property and already sees the new
                        // path.
                        this._CurrentDriveFolder = this._CurrentDriveFolder + driveItem.Name + "/";

                        // Any with an assigning lambda sets each entry to false and returns false,
                        // so every entry is visited.
                        this.FolderNameList.Any(p => p.ShouldHightLight = false);
                        this.FolderNameList.Add(new DriveFolderItem() { Name = driveItem.Name, ShouldHightLight = true });

                        this.CancelAndNewCancellationTokenSource();
                        await this.LoadData(this.cancellationTokenSource.Token);
                        this.OnPropertyChanged("CurrentDriveFolder");
                    }
                }
                else if (this.CurrentDriveView == EnumDriveView.Shares && this.ShareViewType == EnumDriveShareType.ShareWithYou)
                {
                    Global.LogInfo("OnOpenFolderCommand Start... ");
                    var driveItem = obj as DriveItemModel;
                    if (driveItem != null && driveItem.IsCollection)
                    {
                        this.CurrentViewItems.Clear();
                        this._CurrentShareWithFolder = this._CurrentShareWithFolder + driveItem.Name + "/";

                        this.ShareWithFolderNameList.Any(p => p.ShouldHightLight = false);
                        this.ShareWithFolderNameList.Add(new DriveFolderItem() { Name = driveItem.Name, ShouldHightLight = true });

                        this.CancelAndNewCancellationTokenSource();
                        await this.LoadData(this.cancellationTokenSource.Token);
                        this.OnPropertyChanged("CurrentShareWithFolder");
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnOpenFolderCommand error: {ex}");
            }
        }

        /// <summary>
        /// Rebuilds the given collection from a WebDAV item list, converting size and date and
        /// deriving share state and menu flags. In the all-files view it skips the listed folder's
        /// own entry, matched by name, and items owned by other users. Null input leaves the
        /// collection untouched.
        /// </summary>
        private async Task LoadDataByDriveView(ObservableCollection<DriveItemModel> currentViewItems,
            IEnumerable<WebDAVClient.Model.Item> itemList, EnumDriveView driveView)
        {
            if (currentViewItems == null || itemList == null)
            {
                return;
            }

            currentViewItems.Clear();

            var currentFolderName = this.CurrentDriveFolderName;
            // The share list is fetched only for Favorites, where another user's item needs it to
            // tell a directly shared item from one inside a shared folder.
            MilerelDriveCore.WebDavClient.Model.OCSEntity<MilerelDriveCore.WebDavClient.Model.DriveShareElementList> shareItemList = null;
            if (driveView == EnumDriveView.Favorites)
            {
                var shareType = this.ShareViewType;
                Global.LogInfo("GetDriveShareItems Start... ");
                shareItemList = await WebdavLib.Instance.GetDriveShareItems(EnumDriveShareType.ShareWithYou);
                Global.LogInfo("GetDriveShareItems End... ");
            }

            foreach (var item in itemList)
            {
                //Ignore the folder itself in the all files view and the shared with other user item.(don't allow multiple share)
                if (driveView == EnumDriveView.AllFiles && (item.DisplayName == currentFolderName || item.OwnerId != WebdavLib.Instance.UserName))
                {
                    continue;
                }
                var itemModel = new DriveItemModel();

                itemModel.Name = item.DisplayName;
                // Size is shown in KB with no decimals: 1536 bytes gives 1.5 and shows "2 KB",
                // while anything under 1024 bytes, a missing length included, shows "<1 KB".
                double contentSize = 0;
                if (item.ContentLength.HasValue)
                    contentSize = item.ContentLength.Value / 1024d;

                itemModel.ContentLength = item.ContentLength;
                itemModel.FileSize = contentSize < 1 ? "<1 KB" : contentSize.ToString("F0") + " KB";
                // A missing modified time becomes DateTime.MinValue.
                itemModel.LastModified = !item.LastModified.HasValue ? DateTime.MinValue : item.LastModified.Value;
                itemModel.IsCollection = item.IsCollection;
                itemModel.Href = item.Href;
                itemModel.Favorite = item.Favorite;
                itemModel.OwnerId = item.OwnerId;
                itemModel.OwnerDisplayName = item.OwnerDisplayName;
                // Any share type entry marks the item as shared, which sets the shared or private
                // label for own items below.
                itemModel.HasShared = item.ShareTypeList.Count != 0;


                // Another user's item shows the owner's display name as ShareState; that text
                // matches neither localized label, so the Share and share detail menu entries stay
                // disabled for it.
                if (item.OwnerId != WebdavLib.Instance.UserName)
                {
                    itemModel.ShareState = item.OwnerDisplayName;
                    //if it's favorite view and it's shared with item, need update the context menu.
                    if (driveView == EnumDriveView.Favorites)
                    {
                        // A share entry at exactly this href means the item itself was shared with
                        // the user, so the file or folder shared-with menu applies. Otherwise the
                        // item lies inside a shared folder, and only files get the sub-file menu.
                        var shareItem = shareItemList.Data.DriveShareItems.FirstOrDefault(
                            p => Global.UrlPathEncode(WebdavLib.Instance.BasePath.TrimEnd(new char[] { '/' }) + p.RelativePath) == item.Href);
                        if (shareItem != null)
                        {
                            //share with item can manage by current user.
                            itemModel.HasOpenSharedWithContextMenu = !item.IsCollection;
                            itemModel.HasOpenSharedWithFolderContextMenu = item.IsCollection;
                            itemModel.HasOpenSharedWithSubFileContextMenu = false;
                        }
                        else
                        {
                            //current user has no permission to share other user's share item.(don't allow multple share.)
                            itemModel.HasOpenSharedWithContextMenu = false;
                            itemModel.HasOpenSharedWithFolderContextMenu = false;
                            itemModel.HasOpenSharedWithSubFileContextMenu = !item.IsCollection;
                        }
                    }
                    else
                    {
                        itemModel.HasOpenSharedWithContextMenu = false;
                        itemModel.HasOpenSharedWithFolderContextMenu = false;
                        itemModel.HasOpenSharedWithSubFileContextMenu = !item.IsCollection;
                    }
                }
                else
                {
                    itemModel.ShareState = itemModel.HasShared ? Lang.Drive_Shared : Lang.Drive_Private;
                }

                currentViewItems.Add(itemModel);
            }
        }
        /// <summary>
        /// Fills CurrentViewItems for the active view. The target collection is captured before any
        /// await, so a view switch mid-load cannot redirect results into another list. Cancellation
        /// is checked after the server calls so a superseded load stops. Finally recomputes check
        /// flags, clears RelatedMoreItemHref and hides the overlay if it was shown, even after an
        /// error.
        /// </summary>
        private async Task LoadData(CancellationToken cancellationToken, bool showLoading = true)
        {
            try
            {
                if (showLoading)
                {
                    this.LoadingViewVisiblity = Visibility.Visible;
                }
                var currentViewItems = this.CurrentViewItems;
                if (this.CurrentDriveView == EnumDriveView.AllFiles)
                {
                    Global.LogInfo("GetDriveItemList Start... ");
                    // Depth 1 lists the current folder and its direct children.
                    var itemList = await WebdavLib.Instance.GetDriveItemList(this.CurrentDriveFolder, 1);
                    Global.LogInfo("GetDriveItemList End... ");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Global.LogInfo(string.Format("LoadData for {0} canceled...", EnumDriveView.AllFiles));
                        return;
                    }

                    await this.LoadDataByDriveView(currentViewItems, itemList, EnumDriveView.AllFiles);
                }
                else if (this.CurrentDriveView == EnumDriveView.Favorites)
                {
                    Global.LogInfo("GetFavorites Start... ");
                    // Favorites are queried from the root regardless of the current folder.
                    var itemList = await WebdavLib.Instance.GetFavorites("/");
                    Global.LogInfo("GetFavorites End... ");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Global.LogInfo(string.Format("LoadData for {0} canceled...", EnumDriveView.Favorites));
                        return;
                    }

                    await this.LoadDataByDriveView(currentViewItems, itemList, EnumDriveView.Favorites);
                }
                else if (this.CurrentDriveView == EnumDriveView.Trash)
                {
                    Global.LogInfo("GetTrashItemList Start... ");
                    var itemList = await WebdavLib.Instance.GetTrashItemList();
                    Global.LogInfo("GetTrashItemList End... ");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Global.LogInfo(string.Format("LoadData for {0} canceled...", EnumDriveView.Trash));
                        return;
                    }

                    await this.LoadDataByDriveView(currentViewItems, itemList, EnumDriveView.Trash);
                }
                else if (this.CurrentDriveView == EnumDriveView.Shares)
                {
                    // Inside an opened shared-with folder the content is a plain folder listing,
                    // built like the all-files view without rebuilding the share map.
                    if (this.ShareViewType == EnumDriveShareType.ShareWithYou && this.CurrentShareWithFolder != "/")
                    {
                        Global.LogInfo("GetDriveItemList from share with folder Start... ");
                        var shareWithFolderContentList = await WebdavLib.Instance.GetDriveItemList(this.CurrentShareWithFolder, 1);
                        Global.LogInfo("GetDriveItemList from share with folder End... ");
                        await this.LoadDataByDriveView(currentViewItems, shareWithFolderContentList, EnumDriveView.Shares);
                        return;
                    }

                    var shareType = this.ShareViewType;
                    Global.LogInfo("GetDriveShareItems Start... ");
                    var shareItemList = await WebdavLib.Instance.GetDriveShareItems(shareType);
                    Global.LogInfo("GetDriveShareItems End... ");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Global.LogInfo(string.Format("LoadData for {0} canceled...", shareType));
                        return;
                    }

                    Global.LogInfo("GetDriveItemList Start... ");
                    // The whole drive is listed down to MaxDepth, so each share path can be
                    // matched to its listing entry for size, date and favorite flag.
                    var itemList = await WebdavLib.Instance.GetDriveItemList("/", MaxDepth);
                    Global.LogInfo("GetDriveItemList End... ");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Global.LogInfo(string.Format("LoadData for {0} canceled...", EnumDriveView.Shares));
                        return;
                    }

                    //Confirm current CurrentDriveView value is EnumDriveView.Shares.
                    if (this.CurrentDriveView == EnumDriveView.Shares)
                    {
                        // Reached only if the view is still Shares after the awaits; after a
                        // switch the captured collection is left untouched.
                        this.dicSharePathToElements.Clear();
                        currentViewItems.Clear();

                        var itemModelList = new List<DriveShareItem>();
                        if (shareItemList != null && shareItemList.Data != null && shareItemList.Data.DriveShareItems != null)
                        {
                            //key: path, value: List
                            foreach (var item in shareItemList.Data.DriveShareItems)
                            {
                                // Groups elements by relative path. A deck shared with two users
                                // arrives as two elements with the same path and becomes one key
                                // holding both.
                                if (this.dicSharePathToElements.ContainsKey(item.RelativePath))
                                {
                                    this.dicSharePathToElements[item.RelativePath].Add(item);
                                }
                                else
                                {
                                    var shareElementList = new List<MilerelDriveCore.WebDavClient.Model.DriveShareElement>();
                                    shareElementList.Add(item);
                                    this.dicSharePathToElements.Add(item.RelativePath, shareElementList);
                                }
                            }

                            foreach (var item in shareItemList.Data.DriveShareItems)
                            {
                                var itemHref = Global.UrlPathEncode(WebdavLib.Instance.BasePath.TrimEnd(new char[] { '/' }) + item.RelativePath);
                                // One row per path: later elements for an href already added are
                                // skipped, their recipients being kept in the map.
                                var existItem = currentViewItems.FirstOrDefault(p => p.Href == itemHref);
                                if (existItem != null)
                                {
                                    continue;
                                }

                                var itemModel = new DriveShareItem();
                                itemModel.ShareID = item.ShareID;
                                itemModel.ShareType = item.ShareType;
                                itemModel.ShareTimeStamp = item.ShareTimeStamp;
                                itemModel.RelativePath = item.RelativePath;
                                itemModel.ItemType = item.ItemType;
                                itemModel.ShareUrl = item.ShareUrl;
                                itemModel.ShareWith = item.ShareWith;
                                itemModel.ShareWithDisplayName = item.ShareWithDisplayName;

                                itemModel.IsCollection = item.ItemType == "folder";
                                itemModel.OwnerId = item.OwnerId;
                                itemModel.OwnerDisplayName = item.OwnerDisplayName;

                                // Another user's share shows the owner name and opens the file or
                                // folder shared-with menu, while an own share in the shared-by-you
                                // list is marked shared. An own item in the shared-with-you list
                                // gets neither.
                                if (item.OwnerId != WebdavLib.Instance.UserName)
                                {
                                    itemModel.ShareState = item.OwnerDisplayName;
                                    itemModel.HasOpenSharedWithContextMenu = item.ItemType == "file";
                                    itemModel.HasOpenSharedWithFolderContextMenu = item.ItemType == "folder";
                                    itemModel.HasOpenSharedWithSubFileContextMenu = false;
                                }
                                else if (shareType == EnumDriveShareType.ShareByYou)
                                {
                                    itemModel.HasShared = true;
                                    itemModel.ShareState = Lang.Drive_Shared;
                                }

                                if (!string.IsNullOrEmpty(item.RelativePath))
                                {
                                    itemModel.Href = Global.UrlPathEncode(WebdavLib.Instance.BasePath.TrimEnd(new char[] { '/' }) + item.RelativePath);
                                    var drivePathArray = item.RelativePath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (drivePathArray.Length != 0)
                                    {
                                        // The name is the last path segment: "/Projects/Deck.zip"
                                        // gives "Deck.zip".
                                        itemModel.Name = drivePathArray[drivePathArray.Length - 1];
                                    }

                                }

                                // Compared with trailing slashes trimmed, so a folder matches
                                // whether or not either href ends with '/'.
                                var relatedDriveItem = itemList.FirstOrDefault(p => p.Href.TrimEnd(new char[] { '/' }) == itemModel.Href.TrimEnd(new char[] { '/' }));
                                if (relatedDriveItem != null)
                                {
                                    double contentSize = 0;
                                    if (relatedDriveItem.ContentLength.HasValue)
                                        contentSize = relatedDriveItem.ContentLength.Value / 1024d;

                                    itemModel.ContentLength = relatedDriveItem.ContentLength;
                                    itemModel.FileSize = contentSize < 1 ? "<1 KB" : contentSize.ToString("F0") + " KB";
                                    itemModel.LastModified = !relatedDriveItem.LastModified.HasValue ? DateTime.MinValue : relatedDriveItem.LastModified.Value;
                                    itemModel.Favorite = relatedDriveItem.Favorite;
                                }

                                //generate the ellipse fill color for share with.
                                int colorIndex = 0;
                                // Each distinct recipient takes the next color index: elements for
                                // users X, Y, X yield indices 0 and 1. Elements without a
                                // ShareWith value are skipped and use no index.
                                foreach (var element in this.dicSharePathToElements[item.RelativePath])
                                {
                                    if (!string.IsNullOrEmpty(element.ShareWith))
                                    {
                                        var shareWithItem = itemModel.DriveShareWithList.FirstOrDefault(p => p.ShareWith == element.ShareWith);
                                        if (shareWithItem == null)
                                        {
                                            itemModel.DriveShareWithList.Add(new DriveShareWith()
                                            {
                                                ShareWith = element.ShareWith,
                                                ShareWithDisplayName = element.ShareWithDisplayName,
                                                EllipseFillColorIndex = colorIndex++
                                            });
                                        }
                                    }
                                }

                                currentViewItems.Add(itemModel);
                            }
                        }
                    }
                }
                else if (this.CurrentDriveView == EnumDriveView.Recent)
                {
                    // Recent files, the shared-with-you list and favorites are fetched in turn,
                    // and cancellation is checked once after all three. The list is rebuilt only
                    // if Recent is still the active view.
                    Global.LogInfo("GetDriveRecentItems Start... ");
                    var driveRecentData = await WebdavLib.Instance.GetDriveRecentItems();
                    Global.LogInfo("GetDriveRecentItems End... ");
                    Global.LogInfo("GetDriveShareItems Start... ");
                    var shareWithList = await WebdavLib.Instance.GetDriveShareItems(EnumDriveShareType.ShareWithYou);
                    Global.LogInfo("GetDriveShareItems End... ");
                    Global.LogInfo("GetFavorites Start... ");
                    var favoriteList = await WebdavLib.Instance.GetFavorites("/");
                    Global.LogInfo("GetFavorites End... ");
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Global.LogInfo(string.Format("LoadData for {0} canceled...", EnumDriveView.Recent));
                        return;
                    }

                    if (this.CurrentDriveView == EnumDriveView.Recent)
                    {
                        currentViewItems.Clear();

                        if (driveRecentData != null && driveRecentData.Data != null && driveRecentData.Data.RecentFiles != null
                            && driveRecentData.Data.RecentFiles.DriveRecentItems != null)
                        {
                            foreach (var item in driveRecentData.Data.RecentFiles.DriveRecentItems)
                            {
                                var itemModel = new DriveItemModel();
                                // Recent entries carry a folder path and a file name; the folder
                                // href is the base without trailing slash, plus that path, plus
                                // '/'.
                                var relatedFolderPath = WebdavLib.Instance.BasePath.TrimEnd(new char[] { '/' }) + item.RelativePath + "/";
                                //need generate the drive recording folder item for recent list in mount point = share-with
                                if (item.RelativePath.StartsWith("/Milerel Presenter/Presenter Recordings/Windows"))
                                {
                                    // Files inside the recording area are shown as their recording
                                    // folder: a path ending ".../Windows/Rec1" gives the name
                                    // "Rec1", and the href is the folder itself. Several recent
                                    // files from one recording then collapse into one row through
                                    // the name check below.
                                    itemModel.Name = item.RelativePath.Substring(item.RelativePath.LastIndexOf("/")).Trim(new char[] { '/' });
                                    itemModel.IsCollection = true;
                                    itemModel.Href = Global.UrlPathEncode(relatedFolderPath);
                                }
                                else
                                {
                                    itemModel.Name = item.Name;
                                    itemModel.Href = Global.UrlPathEncode(relatedFolderPath + item.Name);
                                }

                                // Duplicates are detected by name only, so the first recent entry
                                // with a given name wins.
                                var existItem = currentViewItems.FirstOrDefault(p => p.Name == itemModel.Name);
                                if (existItem != null)
                                {
                                    continue;
                                }

                                // Same KB formatting as the listings; MTime is converted by
                                // WebDavUtility.GetTime.
                                double contentSize = item.FileSize / 1024d;
                                itemModel.ContentLength = item.FileSize;
                                itemModel.FileSize = contentSize < 1 ? "<1 KB" : contentSize.ToString("F0") + " KB";
                                itemModel.LastModified = Launcher.Studio.Common.WebDavClient.Helpers.WebDavUtility.GetTime(item.MTime);
                                //share with item
                                if (item.MountType == "shared")
                                {
                                    if (shareWithList != null && shareWithList.Data != null && shareWithList.Data.DriveShareItems != null)
                                    {
                                        // Folders are compared by their own path and files by path
                                        // plus name, and the first share whose path is a prefix is
                                        // taken. An exact match means the item itself was shared
                                        // with the user, so its file or folder menu applies. A
                                        // prefix-only match means it lies inside a shared folder,
                                        // where only files get the sub-file menu.
                                        var checkPath = itemModel.IsCollection ? item.RelativePath : item.RelativePath + "/" + item.Name;
                                        var shareWithItem = shareWithList.Data.DriveShareItems.FirstOrDefault(p =>
                                        {
                                            // path like /Presenter recordings/Windows/123
                                            if (p.RelativePath.Trim(new char[] { '/' }).Contains("/"))
                                            {
                                                //checkPath starts with p.Relative path: /Presenter recordings/Windows/123/emoji.zip, the 123 recording.
                                                return checkPath.StartsWith(p.RelativePath);
                                            }
                                            else
                                            {
                                                return checkPath.StartsWith(p.RelativePath);
                                            }

                                        });

                                        if (shareWithItem != null)
                                        {
                                            if (shareWithItem.RelativePath == checkPath)
                                            {
                                                itemModel.HasOpenSharedWithContextMenu = item.Type == "file";
                                                itemModel.HasOpenSharedWithFolderContextMenu = item.Type == "folder";
                                                itemModel.HasOpenSharedWithSubFileContextMenu = false;
                                            }
                                            else
                                            {
                                                itemModel.HasOpenSharedWithContextMenu = false;
                                                itemModel.HasOpenSharedWithFolderContextMenu = false;
                                                itemModel.HasOpenSharedWithSubFileContextMenu = item.Type == "file";
                                            }
                                            itemModel.ShareState = shareWithItem.OwnerDisplayName;
                                        }
                                    }
                                }

                                // Any share type on the entry replaces the owner label with the
                                // shared label, shared-mount items included.
                                if (item.ShareTypes != null && item.ShareTypes.ShareTypeElements != null && item.ShareTypes.ShareTypeElements.Count != 0)
                                {
                                    itemModel.ShareState = Lang.Drive_Shared;
                                }
                                // IsShareWithItem and CheckedMultiDriveItems rely on this flag in
                                // Recent, since recent entries carry no owner id.
                                itemModel.HasSharedMoutType = item.MountType == "shared";
                                // An entry counts as favorite when the favorites list holds the
                                // identical href.
                                var favoriteItem = favoriteList.FirstOrDefault(p => p.Href == itemModel.Href);
                                itemModel.Favorite = favoriteItem != null;
                                currentViewItems.Add(itemModel);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"LoadData error: {ex}");
            }
            finally
            {
                // Recomputed after every load, successful or not, so the toolbar flags match the
                // rebuilt list. The menu href is cleared because the item it named may no longer
                // be listed.
                this.HasCheckedMultiItems();
                this.HasCheckAllItems();
                this.RelatedMoreItemHref = null;
                if (showLoading)
                {
                    this.LoadingViewVisiblity = Visibility.Collapsed;
                }
            }
        }
    }
}
