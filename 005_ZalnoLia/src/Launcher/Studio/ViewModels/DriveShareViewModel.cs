/*
 * Runs a share dialog for one drive item. It works out the item's server path, lists the people
 * the item is shared with, shows its public link, and sends share, unshare and link requests
 * through WebdavLib.Instance. The constructor takes the item and its current share elements, fills
 * SharedWithList and wires the commands. OnWindowLoadedCommand then stores the window and takes
 * the existing link from those elements. Each share, unshare and link command shows the loading
 * view, calls the server, and in its finally block calls RefreshShareList. That method reloads the
 * user's outgoing shares, keeps those whose path matches this item, and rebuilds
 * DriveShareElements and SharedWithList from them.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Common.WebDAVClient;
using Launcher.Studio.Common.WebDavClient.Helpers;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Drive;
using Launcher.Studio.Views;
using MilerelDriveCore.WebDavClient.Model;
using StudioResources.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.ViewModels
{
    public class DriveShareViewModel : ObservableObject
    {
        /// <summary>
        /// driveShareElements may be null. In that case SharedWithList starts empty and
        /// DriveShareElements stays null until RefreshShareList assigns a list.
        /// </summary>
        public DriveShareViewModel(DriveItemModel itemModel, List<DriveShareElement> driveShareElements = null)
        {
            DriveItemModel = itemModel;
            InitShareWithList(driveShareElements);

            if (DriveItemModel != null && DriveItemModel.Href != null)
            {
                // Removes every occurrence of BasePath and then trailing slashes. For example,
                // BasePath "/dav/" and Href "/dav/docs/a/" give "docs/a". The share commands skip
                // their server calls when this is empty.
                ShareItemPath = DriveItemModel.Href.Replace(WebdavLib.Instance.BasePath, "").TrimEnd('/');
            }

            WindowLoadedCommand = new DelegateCommand<object>(OnWindowLoadedCommand);
            DriveShareCommand = new DelegateCommand<object>(OnDriveShareCommand);
            DriveUnShareCommand = new DelegateCommand<object>(OnDriveUnShareCommand);
            DriveCopyCommand = new DelegateCommand<object>(OnDriveCopyCommand);

            AddShareLinkCommand = new DelegateCommand<object>(OnAddShareLinkCommand);
            RemoveShareLinkCommand = new DelegateCommand<object>(OnRemoveShareLinkCommand);
        }

        /// <summary>
        /// Both roles start as Viewer and have private setters. PeopleWithThisLinkText and
        /// InvitePeopleText pick their wording from them.
        /// </summary>
        public EnumShareToRoles EmailShareToRoles { get; private set; } = EnumShareToRoles.Viewer;

        public EnumShareToRoles LinkShareToRoles { get; private set; } = EnumShareToRoles.Viewer;
        private string _ShareLink;

    public DelegateCommand<object> AddShareLinkCommand { get; private set; }
        public DelegateCommand<object> RemoveShareLinkCommand { get; private set; }

        public DelegateCommand<object> WindowLoadedCommand { get; private set; }

        public DelegateCommand<object> ChangeShareToRolesCommand { get; private set; }
        public DelegateCommand<object> OpenContextMenuCommand { get; private set; }
        public DelegateCommand<object> DriveShareCommand { get; private set; }
        public DelegateCommand<object> DriveUnShareCommand { get; private set; }
        public DelegateCommand<object> DriveCopyCommand { get; private set; }

        public Window DriveShareWindow { get; private set; }
        public DriveItemModel DriveItemModel { get; private set; }
        public List<DriveShareElement> DriveShareElements { get; private set; }
        /// <summary>
        /// The setter raises a change only when a different collection instance is assigned.
        /// InitShareWithList clears and refills this same instance, so bound views follow
        /// item-level changes instead.
        /// </summary>
        private ObservableCollection<DriveShareWith> _SharedWithList = new ObservableCollection<DriveShareWith>();
        public ObservableCollection<DriveShareWith> SharedWithList
        {
            get => _SharedWithList;
            set
            {
                if (_SharedWithList != value)
                {
                    _SharedWithList = value;
                    OnPropertyChanged(nameof(SharedWithList));
                }
            }
        }

        public string ShareItemPath { get; private set; }
        public EnumShareToType ShareToType { get; private set; }

        /// <summary>
        /// HasShareLink and NoShareLink are exact opposites, both derived from ShareLink. The
        /// ShareLink setter raises change notifications for both.
        /// </summary>
        public bool HasShareLink
        {
            get
            {
                return !string.IsNullOrEmpty(ShareLink);
            }
        }

        public bool NoShareLink
        {
            get
            {
                return string.IsNullOrEmpty(ShareLink);
            }
        }

        public string PeopleWithThisLinkText
        {
            get
            {
                // Any role other than Viewer gets the "can edit" text.
                if (LinkShareToRoles == EnumShareToRoles.Viewer)
                {
                    return LocalText.Lang.Drive_PeopleWithThisLinkCanView;
                }
                return LocalText.Lang.Drive_PeopleWithThisLinkCanEdit;
            }
        }

        public string InvitePeopleText
        {
            get
            {
                if (EmailShareToRoles == EnumShareToRoles.Viewer)
                {
                    return LocalText.Lang.Drive_InviteAs + " " + LocalText.Lang.Drive_Viewer;
                }
                return LocalText.Lang.Drive_InviteAs + " " + LocalText.Lang.Drive_Editor;
            }
        }

        public string ShareLink
        {
            get => _ShareLink;
            set
            {
                // The two derived flags are raised by hand because their values follow ShareLink.
                SetProperty(ref _ShareLink, value);
                OnPropertyChanged(nameof(HasShareLink));
                OnPropertyChanged(nameof(NoShareLink));
            }
        }

        public string ShareTitle
        {
            get
            {
                // For an item named report.docx this gives Drive_Share followed by a space and
                // "report.docx" in double quotes.
                return LocalText.Lang.Drive_Share + " \"" + DriveItemModel.Name + "\"";
            }
        }

        Visibility _LoadingViewVisiblity = Visibility.Collapsed;
        public Visibility LoadingViewVisiblity
        {
            get => _LoadingViewVisiblity;
            set => SetProperty(ref _LoadingViewVisiblity, value);
        }

        /// <summary>
        /// Replaces DriveShareElements with the given list. When the list is non-null, it rebuilds
        /// SharedWithList with one entry per distinct non-empty ShareWith, keeping the first
        /// element's display name.
        /// </summary>
        void InitShareWithList(List<DriveShareElement> driveShareElements)
        {
            DriveShareElements = driveShareElements;

            if (driveShareElements != null)
            {
                SharedWithList.Clear();
                // Only added entries take and advance the index. For elements A, empty, A, B the
                // result is A with 0 and B with 1.
                int ellipseFillColorIndex = 0;
                foreach (DriveShareElement element in driveShareElements)
                {
                    if (!string.IsNullOrEmpty(element.ShareWith))
                    {
                        DriveShareWith shareWith = SharedWithList.FirstOrDefault(p => p.ShareWith == element.ShareWith);
                        if (shareWith == null)
                        {
                            SharedWithList.Add(new DriveShareWith()
                            {
                                ShareWith = element.ShareWith,
                                ShareWithDisplayName = element.ShareWithDisplayName,
                                EllipseFillColorIndex = ellipseFillColorIndex++
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server to create a public share for ShareItemPath and shows the returned URL as
        /// ShareLink. Does nothing when ShareItemPath is empty, apart from the refresh in finally.
        /// </summary>
        private async void OnAddShareLinkCommand(object obj)
        {
            try
            {
                if (!string.IsNullOrEmpty(ShareItemPath))
                {
                    Global.LogInfo("OnAddShareLinkCommand...");
                    LoadingViewVisiblity = Visibility.Visible;
                    var shareElement = await WebdavLib.Instance.DrivePublicShare(ShareItemPath);
                    // Only a response whose Meta reports 200 counts as success. Even then,
                    // ShareLink changes only if Data is present.
                    if (shareElement != null && shareElement.Meta != null && shareElement.Meta.StatusCode == 200)
                    {
                        if (shareElement.Data != null)
                        {
                            ShareLink = shareElement.Data.ShareUrl;
                        }
                    }
                    else
                    {
                        // The failure dialog is shown only if a window registered under the name
                        // "DriveShareWindow" is found.
                        var window = Global.GetWindow(nameof(DriveShareWindow));
                        if (window != null)
                        {
                            var message = string.Format(LocalText.Lang.Drive_ShareFailedContent, DriveItemModel.Name);
                            PresenterMessageBox.Show(window, LocalText.Lang.Drive_ShareFailedTitle, message, LocalText.Lang.OkayText);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.LogError("OnAddShareLinkCommand error: " + e);
            }
            finally
            {
                // This runs on every path, including early exits and exceptions. RefreshShareList
                // is not awaited, so the loading view is collapsed while the reload may still be
                // running.
                RefreshShareList();
                LoadingViewVisiblity = Visibility.Collapsed;
            }
        }

        private async void OnRemoveShareLinkCommand(object obj)
        {
            try
            {
                Global.LogInfo("OnRemoveShareLinkCommand...");
                LoadingViewVisiblity = Visibility.Visible;
                // Deletes the first element with ShareType "3", the same kind of element whose
                // ShareUrl OnWindowLoadedCommand shows as ShareLink.
                var shareElement = DriveShareElements.FirstOrDefault(p => p.ShareType == "3");
                if (shareElement != null)
                {
                    await WebdavLib.Instance.DeleteDriveShare(shareElement.ShareID);
                }
                // ShareLink is cleared even when no such element exists or the delete call
                // returns. This switches the view to its no-link state.
                ShareLink = string.Empty;
            }
            catch (Exception e)
            {
                Global.LogError("OnRemoveShareLinkCommand error: " + e);
            }
            finally
            {
                RefreshShareList();
                LoadingViewVisiblity = Visibility.Collapsed;
            }
        }

        private async void OnDriveUnShareCommand(object obj)
        {
            try
            {
                // The command parameter is the DriveShareWith row whose remove action was used.
                // Other parameter types fall through to the refresh only.
                var shareWithUser = obj as DriveShareWith;
                if (shareWithUser != null)
                {
                    string message = string.Format(LocalText.Lang.Drive_UnshareConfirmMessage, shareWithUser.ShareWithDisplayName);
                    PresenterMessageBoxResult result = PresenterMessageBox.Show(DriveShareWindow,
                            string.Empty,
                            message,
                            LocalText.Lang.CancelText,
                            LocalText.Lang.Drive_Remove,
                            PresenterMessageBoxButton.OKCancel,
                            PresenterMessageBoxResult.OK);
                    // A result of OK ends the command without deleting anything, and any other
                    // result continues to the delete. Returning inside try still runs the finally
                    // block, so the list is refreshed either way.
                    if (result == PresenterMessageBoxResult.OK) return;

                    LoadingViewVisiblity = Visibility.Visible;
                    var unShareWith = SharedWithList.FirstOrDefault(p => p.ShareWith == shareWithUser.ShareWith);
                    // The SharedWithList lookup only confirms the row is listed. The delete uses
                    // the first DriveShareElements entry with the same ShareWith, so only one
                    // share per person is removed per call.
                    if (unShareWith != null && DriveShareElements != null)
                    {
                        var shareElement = DriveShareElements.FirstOrDefault(p => p.ShareWith == shareWithUser.ShareWith);
                        if (shareElement != null)
                        {
                            await WebdavLib.Instance.DeleteDriveShare(shareElement.ShareID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.LogError("OnDriveUnShareCommand error: " + e);
            }
            finally
            {
                RefreshShareList();
                LoadingViewVisiblity = Visibility.Collapsed;
            }
        }

        private  async void OnDriveShareCommand(object obj)
        {
            try
            {
                LoadingViewVisiblity = Visibility.Visible;
                // The command parameter is expected to be the email textbox. A missing textbox,
                // window or ShareItemPath ends the command, and the finally block still refreshes.
                var txtEmailControl = obj as UserTextbox;
                var window = Global.GetWindow(nameof(DriveShareWindow));
                if (window == null || txtEmailControl == null || string.IsNullOrEmpty(ShareItemPath))
                {
                    Global.LogError("Not found DriveShareWindow or txtEmail control, so ignored....");
                    return;
                }

                string[] emailList = txtEmailControl.Text.Split(new string[] { ";", " " }, StringSplitOptions.RemoveEmptyEntries);
                if (emailList.Length == 0)
                {
                    Global.LogError("No valid email, so ignored....");
                    return;
                }

                bool shareResult = true;
                var message = string.Format(LocalText.Lang.Drive_ShareFailedContent, DriveItemModel.Name);
                // All addresses are checked before any server call. One invalid address, or the
                // current user's own name, aborts the whole batch with nothing shared.
                foreach (var email in emailList)
                {
                    if (!WebDavUtility.IsValidEmail(email))
                    {
                        Global.LogError("Share email is not valid, so ignored...");
                        PresenterMessageBox.Show(window, LocalText.Lang.Drive_ShareFailedTitle, LocalText.Lang.invalid_email, LocalText.Lang.OkayText);
                        return;
                    }
                    // string.Equals here is ordinal and case-sensitive, so only an exact match of
                    // UserName is rejected.
                    if (email.Equals(WebdavLib.Instance.UserName))
                    {
                        Global.LogError("Can not share to current user, so ignored...");
                        PresenterMessageBox.Show(window, LocalText.Lang.Drive_ShareFailedTitle, message, LocalText.Lang.OkayText);
                        return;
                    }
                }

                foreach (var email in emailList)
                {
                    // Addresses of existing drive users get a user share; all others are shared by
                    // email.
                    bool isOtherDriveUser = await WebdavLib.Instance.IsOtherDriveUser(email);
                    if (isOtherDriveUser)
                    {
                        var shareToUserResult = await WebdavLib.Instance.DriveShareToUser(ShareItemPath, email);
                        if (shareToUserResult != null && shareToUserResult.Meta != null)
                        {
                            // shareResult becomes false on the first non-200 or missing result and
                            // stays false, but the loop still sends the remaining addresses.
                            shareResult = shareResult && shareToUserResult.Meta.StatusCode == 200;
                        }
                        else
                        {
                            shareResult = false;
                        }
                    }
                    else
                    {
                        var shareToEmailResult = await WebdavLib.Instance.DriveShareToEmail(ShareItemPath, email);
                        if (shareToEmailResult != null && shareToEmailResult.Meta != null)
                        {
                            shareResult = shareResult && shareToEmailResult.Meta.StatusCode == 200;
                        }
                        else
                        {
                            shareResult = false;
                        }
                    }
                }

                if (shareResult)
                {
                    // The textbox is cleared only when every address succeeded. Otherwise one
                    // generic failure dialog covers the batch.
                    txtEmailControl.Clear();
                }
                else
                {
                    PresenterMessageBox.Show(window, LocalText.Lang.Drive_ShareFailedTitle, message, LocalText.Lang.OkayText);
                }
            }
            catch(Exception e)
            {
                Global.LogError("OnDriveShareCommand error: " + e);
            }
            finally
            {
                RefreshShareList();
                LoadingViewVisiblity = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fetches every share made by the user and keeps those whose path resolves to this item.
        /// Errors, including a null DriveItemModel.Href, are only logged, which leaves the current
        /// list unchanged.
        /// </summary>
        private async void RefreshShareList()
        {
            try
            {
                Global.LogInfo("GetDriveShareItems Start... ");
                var shareByYouList = await WebdavLib.Instance.GetDriveShareItems(EnumDriveShareType.ShareByYou);
                Global.LogInfo("GetDriveShareItems End... ");
                List<DriveShareElement> lstShareElement = new List<DriveShareElement>();
                if (shareByYouList != null && shareByYouList.Data != null && shareByYouList.Data.DriveShareItems != null)
                {
                    foreach (var item in shareByYouList.Data.DriveShareItems)
                    {
                        // The path is built from BasePath without its trailing slash plus the
                        // item's RelativePath, passed through Global.UrlPathEncode, then compared
                        // with Href, both sides ignoring trailing slashes.
                        string href = Global.UrlPathEncode(WebdavLib.Instance.BasePath.TrimEnd('/') + item.RelativePath);
                        if (href.TrimEnd('/') == DriveItemModel.Href.TrimEnd('/'))
                        {
                            lstShareElement.Add(item);
                        }
                    }
                }
                // This always replaces DriveShareElements, with an empty list when nothing matched
                // or the response had no data, so the people list is cleared in that case.
                InitShareWithList(lstShareElement);
            }
            catch(Exception e)
            {
                Global.LogError("RefreshShareList error: " + e);
            }
        }

        private void OnDriveCopyCommand(object obj)
        {
            try
            {
                if (!string.IsNullOrEmpty(ShareLink))
                {
                    // Copies only when a link exists. Clipboard exceptions are logged, not shown.
                    Clipboard.Clear();
                    Clipboard.SetText(ShareLink);
                }
            }
            catch (Exception e)
            {
                Global.LogError("OnDriveCopyCommand error: " + e);
            }
        }

        private void OnWindowLoadedCommand(object obj)
        {
            try
            {
                LoadingViewVisiblity = Visibility.Visible;
                // This window is the owner of the unshare confirmation dialog. If the parameter is
                // not a Window, the property becomes null.
                DriveShareWindow = obj as Window;

                if (string.IsNullOrEmpty(ShareItemPath))
                {
                    return;
                }

                if (DriveShareElements != null)
                {
                    // The initial link comes from the constructor's elements. A later refresh does
                    // not reset ShareLink.
                    var shareElement = DriveShareElements.FirstOrDefault(p => p.ShareType == "3");
                    if (shareElement != null)
                    {
                        ShareLink = shareElement.ShareUrl;
                    }
                }
            }
            catch (Exception e)
            {
                Global.LogError("OnWindowLoadedCommand error: " + e);
            }
            finally
            {
                LoadingViewVisiblity = Visibility.Collapsed;
            }
        }
    }
}
