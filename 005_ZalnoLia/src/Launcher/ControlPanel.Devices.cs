/*
 * Keeps the control panel's camera and microphone combo boxes in step with the devices reported by
 * the live controllers, and handles the header drag, logout, update, upgrade, annotation toggle,
 * preset hover menus and persona size slider. Device callbacks run off the UI thread, so every
 * read or write of a combo box goes through the window's Dispatcher. UpdateCameraList runs under
 * _queueUpdateCameraListLock and may restart the camera after the lock is released. When a slider
 * drag ends, the persona scale is mapped to a resolution string. If that string differs from
 * _currRes, SetResolution is queued on the thread pool and the mirror, auto-GE and chair settings
 * are applied again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using LiveResources;
using Launcher.LocalText;
using System.Diagnostics;
using System.Windows.Input;
using System.Xml;            // To read XML data types.
using System.Xml.Schema;     // To read XML schemas.
using System.Xml.Serialization;
using System.Xml.Linq;              // For serializing instances of generic types.
namespace Launcher
{
    /// <summary>
    /// The "control panel" is the always-on-top window that toggles between the
    /// minimized and expanded states and contains most of the application controls
    /// </summary>
    public partial class ControlPanel : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Its signature fits a thread-pool work item. It re-enumerates cameras on the app's live
        /// controller when that controller exists, and does not touch the UI.
        /// </summary>
        private static void EnumerateCamerasInBackground(object stateInfo)
        {
            var app = Application.Current as App;
            if (app.m_liveController != null)
                app.m_liveController.EnumerateCameras();
        }
        /// <summary>
        /// Runs synchronously on the app's dispatcher thread. Setting WindowState to Normal before
        /// Show makes a minimized persona window come back at normal size. Does nothing when the
        /// window was never created.
        /// </summary>
        private void ShowPersona()
        {
            if (m_desktopUeWin != null)
            {
                (Application.Current as App).Dispatcher.Invoke(() =>
                {
                    m_desktopUeWin.WindowState = WindowState.Normal;
                    m_desktopUeWin.Show();
                });
            }
        }

        /// <summary>
        /// Hides the persona window synchronously on the dispatcher thread. Does nothing when the
        /// window is null.
        /// </summary>
        private void HidePersona()
        {
            if (m_desktopUeWin != null)
            {
                (Application.Current as App).Dispatcher.Invoke(() =>
                {
                    m_desktopUeWin.Hide();
                });
            }
        }

        /// <summary>
        /// Handles a camera arrival. It compares the raw combo item count before and after one
        /// refresh, and refreshes a second time unless the count grew. Example: with no camera the
        /// box holds the single "none" placeholder, so nCount1 is 1. If the new camera is then
        /// listed, nCount2 is also 1, so the second refresh still runs.
        /// </summary>
        private static void UpdateCameraListForArrivalInBackground(object stateInfo)
        {
            var app = Application.Current as App;
            var mainControlPanel = app.m_newControlPanel;
            if (mainControlPanel == null)
                return;
            int nCount1 = 0, nCount2 = 0;
            // Items can only be read on the UI thread. Invoke blocks, so nCount1 is set before the
            // refresh starts.
            app.Dispatcher.Invoke(() =>
            {
                nCount1 = mainControlPanel.CameraComboBox.Items.Count;
            });
            mainControlPanel.UpdateCameraList(true, false);
            app.Dispatcher.Invoke(() =>
            {
                nCount2 = mainControlPanel.CameraComboBox.Items.Count;
            });
            // if somehow that camera did not work, device might not be ready. So have a 2nd try
            if (nCount1 < nCount2 && nCount2 > 0)
                return;
            // Reached when the first refresh did not add an item, which is the case for the
            // none-to-one-camera swap described above.
            mainControlPanel.UpdateCameraList(true, false);
        }

        /// <summary>
        /// Handles a removal with one forced refresh, so enumeration runs again and the removed
        /// device drops out of the list.
        /// </summary>
        private static void UpdateCameraListForRemovalInBackground(object stateInfo)
        {
            var app = Application.Current as App;
            var mainControlPanel = app.m_newControlPanel;
            if (mainControlPanel == null)
                return;
            mainControlPanel.UpdateCameraList(true, false);
        }

        /// <summary>
        /// Rebuilds the camera list and chooses the selection in this order: the saved previous
        /// camera if it is still present, then the controller's current camera (or
        /// SelectedCameraName when that is empty), then the first camera. When the list was empty
        /// before and now has cameras, a restart is flagged. The restart runs after the lock is
        /// released, unless dontRestartAnyway is set.
        /// </summary>
        public void UpdateCameraList(bool forceUpdate, bool dontRestartAnyway = false)
        {
            if (!UseLiveCamera)
                return;
            var app = Application.Current as App;
            bool restartCamera = false;
            lock (_queueUpdateCameraListLock)
            {
                try
                {
                    int prevCamCount = 0;
                    this.Dispatcher.Invoke(() =>
                    {
                        // A single item equal to Lang.none is the placeholder that
                        // PopulateComboBox adds, so it counts as zero cameras here.
                        prevCamCount = this.CameraComboBox.Items.Count;
                        if (prevCamCount == 1 && Lang.none.Equals(this.CameraComboBox.Items[0] as string))
                            prevCamCount = 0;
                    });
                    // Without forceUpdate the names come from the controller's last enumeration.
                    if (forceUpdate)
                        m_liveController.EnumerateCameras();
                    string currDefaultCameraName = m_liveController.GetCameraName();
                    if (String.IsNullOrEmpty(currDefaultCameraName))
                        currDefaultCameraName = SelectedCameraName;
                    List<string> camNameList = m_liveController.GetCameraNames();
                    if (camNameList.Count > 0)
                    {
                        // Going from zero cameras to at least one is the only case that requests a
                        // restart.
                        if (prevCamCount <= 0)
                            restartCamera = true;
                        // The saved name must match an enumerated name exactly (List.Contains), or
                        // it is ignored.
                        string strInSaved = Studio.Common.Global.GetPreviousSelectedCameraName();
                        if (!String.IsNullOrEmpty(strInSaved) && camNameList.Contains(strInSaved))
                        {
                            int nIdx = camNameList.IndexOf(strInSaved);
                            SelectedCameraName = strInSaved;
                            UpdateGUI(this.CameraComboBox, camNameList, nIdx);
                        }
                        else
                        {
                            int nIdx = -1;
                            if (!String.IsNullOrEmpty(currDefaultCameraName))
                            {
                                nIdx = camNameList.IndexOf(currDefaultCameraName);
                            }
                            // IndexOf returns -1 both when the default name is missing and when it
                            // was empty, so either case falls back to the first camera.
                            if (nIdx == -1)
                            {
                                nIdx = 0;
                                SelectedCameraName = camNameList[0];
                            }
                            else
                            {
                                SelectedCameraName = currDefaultCameraName;
                            }
                            UpdateGUI(this.CameraComboBox, camNameList, nIdx);
                        }
                    }
                    else
                    {
                        //camera removed
                        HidePersona();
                        if (forceUpdate)
                        {
                            UpdateGUI(this.CameraComboBox, camNameList, 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. restartCamera keeps any value it was given
                    // before the exception, so a restart can still follow.
                    app.m_logger.Log(psy.Severity.Error, String.Format("Exception in UpdateCameraList with detail is {0}", ex.Message));
                }
            }

            // Kept outside the lock, so the restart does not block other list updates waiting on
            // the lock.
            if (restartCamera && !dontRestartAnyway)
                RestartCamera();
        }

        /// <summary>
        /// Overridable entry point that refreshes the microphone list without suggestions.
        /// </summary>
        public virtual void OnUpdateMicList()
        {
            this.UpdateMicList();
        }

        /// <summary>
        /// Builds the microphone list. If the current selection is still present and no suggestion
        /// was asked for, the list is reloaded without choosing an index. Otherwise a microphone
        /// whose name contains the selected camera name, or else the system default microphone, is
        /// moved to the front. The saved AudioName then picks the selected index.
        /// </summary>
        public virtual void UpdateMicList(bool withSuggestion = false)
        {
            var micListNames = new List<string>();
            m_nxLiveController.GetMicNames(ref micListNames);
            if (micListNames.Count <= 0)
            {
                // An empty list becomes the disabled "none" placeholder.
                UpdateGUI(this.MicComboBox, micListNames); return;
            }
            string currentUserSettingMic = "";
            var lsPrevMic = new List<string>();
            this.Dispatcher.Invoke(() =>
            {
                // ItemsSource is cast to List<string>, which is the type PopulateComboBox assigns.
                // The current selection is read only when the box already had items.
                lsPrevMic = (List<string>)MicComboBox.ItemsSource;
                if (lsPrevMic == null) lsPrevMic = new List<string>();
                if (lsPrevMic.Count > 0)
                {
                    currentUserSettingMic = (string)MicComboBox.SelectedItem;
                }
            });

            if (!withSuggestion && !String.IsNullOrWhiteSpace(currentUserSettingMic) && micListNames.Contains(currentUserSettingMic))
            {
                // Index -1 makes PopulateComboBox skip setting SelectedIndex.
                UpdateGUI(this.MicComboBox, micListNames, -1); return;
            }

            // set first item in list is mic name belongs to selected camera
            string camMatchingMic = "";
            if (!String.IsNullOrWhiteSpace(SelectedCameraName))
            {
                // Case-insensitive substring match, and the first match wins. Example: with camera
                // "Cam A", the microphone "Microphone (Cam A)" is moved to the front.
                foreach (string mn in micListNames)
                {
                    if (mn.IndexOf(SelectedCameraName, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        camMatchingMic = mn;
                        break;
                    }
                }
            }
            if (!String.IsNullOrWhiteSpace(camMatchingMic))
            {
                micListNames.Remove(camMatchingMic);
                micListNames.Insert(0, camMatchingMic);
            }
            else
            {
                string effectDefaultMicName = null;
                // Used only when no microphone matches the camera. Remove followed by Insert
                // avoids a duplicate. If the default name is not in the list, Remove does nothing
                // and the name is still inserted.
                if (m_nxLiveController.GetDefaultMic(ref effectDefaultMicName))
                {
                    micListNames.Remove(effectDefaultMicName);
                    micListNames.Insert(0, effectDefaultMicName);
                }
            }

            string saveMicName = Launcher.Properties.Settings.Default.AudioName;
            // Starts at 0, so without a saved name the front entry (camera match or default) is
            // selected.
            int effectedIdx = 0;
            if (!String.IsNullOrWhiteSpace(saveMicName))
            {
                // Case-insensitive exact match. FindIndex gives -1 when the saved microphone is
                // absent, and then no index is set.
                effectedIdx = micListNames.FindIndex(c => c.ToLower() == saveMicName.ToLower());
            }

            UpdateGUI(this.MicComboBox, micListNames, effectedIdx);
        }

        /// <summary>
        /// Off the UI thread the call is queued with BeginInvoke and returns before the combo box
        /// changes. The same list instance later becomes the ItemsSource.
        /// </summary>
        private void UpdateGUI(ComboBox cmb, List<string> itemsList, int selectedIdx = 0)
        {
            if (!this.Dispatcher.CheckAccess())
            { // CheckAccess returns true if you're on the dispatcher thread
                this.Dispatcher.BeginInvoke((Action)(() => UpdateGUI(cmb, itemsList, selectedIdx))); return;
            }
            this.PopulateComboBox(cmb, itemsList, selectedIdx);
        }

        /// <summary>
        /// Changes the caller's list: an empty list gets Lang.none added. The box is disabled only
        /// when that placeholder is its sole item. An out-of-range index leaves the selection
        /// untouched.
        /// </summary>
        private void PopulateComboBox(ComboBox cmb, List<string> itemsList, int selectedIdx)
        {
            if (itemsList.Count == 0)
                itemsList.Add(Lang.none);
            if (itemsList.Count == 1 && itemsList[0].Equals(Lang.none))
                cmb.IsEnabled = false;
            else
                cmb.IsEnabled = true;

            cmb.ItemsSource = itemsList;

            if (selectedIdx >= 0 && selectedIdx < itemsList.Count)
                cmb.SelectedIndex = selectedIdx;
        }

        /// <summary>
        /// From another thread it re-enters itself on the UI thread through a blocking Invoke. It
        /// returns null when nothing is selected, and can return the "none" placeholder text.
        /// </summary>
        public string GetSelectedCamera()
        {
            if (!this.Dispatcher.CheckAccess()) //check if call from other thread
            {
                return this.Dispatcher.Invoke(() =>
                {
                    return GetSelectedCamera();
                });
            }
            return (CameraComboBox.SelectedItem as String);
        }

        /// <summary>
        /// Checks the current selection first, then scans linearly. Both operands are typed string,
        /// so == compares text, not references. Returns -1 when the item is absent.
        /// </summary>
        private int GetComboboxItemIdx(ComboBox cmb, string item)
        {
            if (item == cmb.SelectedItem as string)
                return cmb.SelectedIndex;
            for (int i = 0; i < cmb.Items.Count; ++i)
            {
                if (item == cmb.Items[i] as string)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Queued asynchronously from other threads. An item that is not in the box leaves the
        /// current selection unchanged.
        /// </summary>
        private void SetSelectedItem(ComboBox cmb, string item)
        {
            if (!this.Dispatcher.CheckAccess())
            { // CheckAccess returns true if you're on the dispatcher thread
                this.Dispatcher.BeginInvoke((Action)(() => SetSelectedItem(cmb, item))); return;
            }

            int nIdx = GetComboboxItemIdx(cmb, item);
            if (nIdx < 0)
                return;
            cmb.SelectedIndex = nIdx;
        }

        private void Header_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The foreground window is captured before Activate, so the mouse-up handler can give
            // focus back to the window the user was in.
            if (e.LeftButton == MouseButtonState.Pressed)
            {

                m_fgWin = LiveResources.WinAPI.GetForegroundWindow();
                this.Activate();

                var app = Application.Current as App;
                // Keeps the annotation tools window on top while the panel is dragged.
                if (app.m_annoTools != null)
                {
                    app.m_annoTools.Topmost = true;
                    app.m_annoTools.Activate();
                }

                // DragMove blocks until the button is released. Calling the mouse-up logic
                // directly afterwards makes it run once after every drag.
                this.DragMove();
                Header_MouseUp(sender, e);
            }
        }

        private void Header_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The button state is read from the mouse device, so it shows Released once DragMove
            // has returned.
            if (e.LeftButton == MouseButtonState.Released)
            {
                LiveResources.WinAPI.SetForegroundWindow(m_fgWin);
                // Snaps the panel to the left or right edge when it is dropped within the snap
                // distance.
                App.AutoSnapWindowToLeftOrRight(this, App.DISTANCE_TO_AUTO_SNAP_MAINPANEL, MAINPANEL_PADDING);

                Point p = Mouse.GetPosition(this);
                // Squared distance of at most 5 counts as no real move. Example: a shift of (2,1)
                // gives 4+1=5, so the screen-change check is skipped. _previousPoint is updated
                // only when the move is larger.
                if (Math.Pow(p.X - _previousPoint.X, 2) + Math.Pow(p.Y - _previousPoint.Y, 2) <= 5)
                {
                    return;
                }
                _previousPoint = p;
                var app = Application.Current as App;
                if (app.m_annoTools != null)
                {
                    app.m_annoTools.CheckWorkingScreenChange(false);
                }

            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void logout_btn_Click(object sender, RoutedEventArgs e)
        {
            var app = Application.Current as App;

            // Logging out is blocked while a recording runs. A modal message box explains this,
            // and the method returns without logging out.
            if (app.recordingManager != null && app.recordingManager.IsRecording)
            {
                CommonErrorMessageBox msgbox = new CommonErrorMessageBox(Lang.Recording_in_progress, Lang.Recording_in_progress_msg3, true);
                msgbox.ShowDialog();
                return;
            }

            Logout();

        }
        /// <summary>
        /// Unchecks the shortcut-keys button and closes its window first. It then sends "Logout",
        /// or "LogoutForce" when forceEvenAppsBusy is set, to the app's button handler, and finally
        /// hides the license panel.
        /// </summary>
        public void Logout(bool forceEvenAppsBusy = false)
        {
            var app = Application.Current as App;
            if (btn_system_keys.IsChecked == true)
            {
                btn_system_keys.IsChecked = false;

                CloseShortcutListWindow();
            }

            app.m_controlPanel_ButtonClicked("Logout" + (forceEvenAppsBusy ? "Force" : ""));
            btn_product_info.IsChecked = false;
            License_Info_Panel.Visibility = Visibility.Collapsed;
        }

        private void update_btn_Click(object sender, RoutedEventArgs e)
        {
            // The update feed URL comes from settings. The 200 ms sleep runs on the calling thread
            // before the update check starts.
            Updater _updater = new Updater(Properties.Settings.Default.UpdateStreamUrl);
            System.Threading.Thread.Sleep(200);
            _updater.CheckForUpdates();
        }

        private void btn_system_keys_Click(object sender, RoutedEventArgs e)
        {
            CustomToggleButton btn = sender as CustomToggleButton;

            // The handler flips IsChecked itself and then acts on the new value.
            btn.IsChecked = !btn.IsChecked;
            if (btn.IsChecked == true)
            {
                // The shortcut list window is created lazily and reused while it is open.
                if (_shortcutListWindow == null)
                {
                    _shortcutListWindow = new ShortcutListWindow();
                }
                _shortcutListWindow.WindowState = WindowState.Normal;
                _shortcutListWindow.Activate();
                _shortcutListWindow.Show();

            }
            else
            {
                CloseShortcutListWindow();
            }
        }

        /// <summary>
        /// The field is cleared after Close because a closed WPF window cannot be shown again. The
        /// next toggle then creates a new window.
        /// </summary>
        public void CloseShortcutListWindow()
        {
            if (_shortcutListWindow != null)
            {
                _shortcutListWindow.Close();
                _shortcutListWindow = null;
            }
        }

        /// <summary>
        /// Preset to GeneralError/External so that a CheckSubscription call that leaves the fields
        /// unchanged does not count as OK. Returns true only for a successful call with OK login
        /// and Unlimited subscription, and then hides the trial and license UI. The filled result,
        /// including accessToken, is returned to the caller through ref.
        /// </summary>
        bool CheckToDisableUpgrade(ref RalbeRex.CheckSubscriptionResult checkSubscriptionResult)
        {

            var app = Application.Current as App;

            checkSubscriptionResult.loginStatus = RalbeRex.LoginStatus.GeneralError;
            checkSubscriptionResult.subscriptionStatus = RalbeRex.SubscriptionStatus.External;

            bool result = app.m_cloud.CheckSubscription(ref checkSubscriptionResult);
            if (result && checkSubscriptionResult.loginStatus == RalbeRex.LoginStatus.OK && RalbeRex.SubscriptionStatus.Unlimited == checkSubscriptionResult.subscriptionStatus)
            {
                // From another thread the UI changes run synchronously on the dispatcher before
                // returning true.
                if (!this.Dispatcher.CheckAccess())
                { // CheckAccess returns true if you're on the dispatcher thread
                    this.Dispatcher.Invoke(() =>
                    {
                        EnableLicenseNotification = false;
                        IsTrialLicense = false;
                        License_Info_Panel.Visibility = Visibility.Collapsed;
                        this.InvalidateVisual();
                    });
                    return true;
                }

                EnableLicenseNotification = false;
                IsTrialLicense = false;
                License_Info_Panel.Visibility = Visibility.Collapsed;
                this.InvalidateVisual();
                return true;
            }
            return false;
        }

        private void upgrade_btn_Click(object sender, RoutedEventArgs e)
        {
            var app = Application.Current as App;
            RalbeRex.CheckSubscriptionResult checkSubscriptionResult = new RalbeRex.CheckSubscriptionResult();
            // With an unlimited subscription the upgrade page is not opened.
            if (CheckToDisableUpgrade(ref checkSubscriptionResult))
                return;
            string url = Properties.Settings.Default.CloudServerPrefix;
            url += "get/presenter/order";

            // The access token is appended only when a login screen exists and the token is
            // non-empty.
            if (app.m_loginScreen != null && !String.IsNullOrEmpty(checkSubscriptionResult.accessToken))
            {
                url += string.Format("?token={0}", checkSubscriptionResult.accessToken);
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
        }

        private void anno_pencil_tool_Click(object sender, RoutedEventArgs e)
        {
            ImageRadioButton btn = sender as ImageRadioButton;
        }

        private void AnnoButton_Click(object sender, RoutedEventArgs e)
        {
            var app = Application.Current as App;
            CustomToggleButton btn = sender as CustomToggleButton;

            // An unchecked button turns annotations on over the persona window.
            if (btn.IsChecked == null || btn.IsChecked == false)
            {
                btn.IsChecked = !btn.IsChecked;
                app.ActivateAnnotationFeature(m_desktopUeWin);
            }
            else
            {
                // Defaults to true, so without the confirmation dialog the annotations are turned
                // off straight away.
                System.Nullable<bool> result = new System.Nullable<bool>(true);

                // Asks for confirmation only when there is something to clear and the alert has
                // not been turned off. Settings are saved after the dialog closes.
                if (app.m_annoTools != null && app.m_annoTools.ViewModel.IsClearAllButtonEnabled && !Properties.Settings.Default.DontShowQuitAnnoAlert)
                {

                    LeaveWorkingFunction AnnoQuitChangeSourceAlert = new LeaveWorkingFunction(Launcher.LocalText.Lang.LeaveAnnoWokingFunctionTitle, Launcher.LocalText.Lang.LeaveAnnoWorkingFunctionMsg, false);
                    result = AnnoQuitChangeSourceAlert.ShowDialog();
                    Properties.Settings.Default.Save();

                }
                // A false or null dialog result keeps annotations on and leaves the button
                // checked.
                if (result == true)
                {
                    btn.IsChecked = !btn.IsChecked;
                    app.DeactivateAnnotationFeature();
                }
            }


        }

        private void Subtiles_State_Change(object sender, RoutedEventArgs e)
        {
            FlatMenuToggleButton btn = sender as FlatMenuToggleButton;

            var app = Application.Current as App;
            app.m_controlPanel_ButtonClicked("toggle_subtitles_btn");

            // The microphone setting stays active when subtitles are on or the recording indicator
            // is visible.
            ChangeSettingMic(btn.IsChecked || btn_record_active.Visibility == Visibility.Visible);
        }

        private void Hints_State_Change(object sender, RoutedEventArgs e)
        {
            var app = Application.Current as App;
            app.m_controlPanel_ButtonClicked("toggle_hints_btn");
        }

        public void DiscardAllPresetxHoverMenu()
        {
            preset_p1_hover_menu.Visibility = preset_p2_hover_menu.Visibility = preset_p3_hover_menu.Visibility = preset_p4_hover_menu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The mode is set before PresetXHoverMenuClick because that method does nothing while the
        /// mode is unknown. The extended menu is closed afterwards.
        /// </summary>
        private void preset_hover_menu_ex_reset_Click(object sender, RoutedEventArgs e)
        {
            m_PresetX_Current = PresetHoverMenuType.PRESETX_HOVER_RESET_TO_DEFAULT;
            PresetXHoverMenuClick(m_Current_PresetX_Hover_Menu_Ex);
            m_PresetX_Current = PresetHoverMenuType.PRESETX_HOVER_UNKNOWN;
            preset_hover_menu_extend_menu_Open(false, m_CurrentHoverMenu);
        }
        private void preset_hover_menu_ex_save_new_Click(object sender, RoutedEventArgs e)
        {
            m_PresetX_Current = PresetHoverMenuType.PRESETX_HOVER_SAVE_A_NEW_ONE;
            PresetXHoverMenuClick(m_Current_PresetX_Hover_Menu_Ex);
            m_PresetX_Current = PresetHoverMenuType.PRESETX_HOVER_UNKNOWN;
            preset_hover_menu_extend_menu_Open(false, m_CurrentHoverMenu);
        }

        /// <summary>
        /// index 0 to 3 selects a row of m_PresetMixMap: [0] is the hover menu button, [1] the
        /// preset radio button and [3] the command name sent on reset. When m_PresetX_Current is
        /// unknown the call returns at once, which is how the p1 to p4 hover clicks behave unless a
        /// mode is already set.
        /// </summary>
        private void PresetXHoverMenuClick(int index)
        {
            if (m_PresetX_Current == PresetHoverMenuType.PRESETX_HOVER_UNKNOWN)
                return;
            var menuButton = (CustomCircleImageButton)m_PresetMixMap[index][0];
            var presetButton = (ImageRadioButton)m_PresetMixMap[index][1];
            var app = Application.Current as App;

            switch (m_PresetX_Current)
            {
                case PresetHoverMenuType.PRESETX_HOVER_RESET_TO_DEFAULT:
                    {
                        if (m_desktopUeWin != null)
                        {
                            // Reset recomputes the persona window at scale 0.0, applies the
                            // predefined preset for the current screen rectangle and saves the
                            // settings.
                            m_desktopUeWin.ComputeToWorkWithUeScreen(0.0);
                        }

                        PresetPredefined(index, app.CurrentUeScreenRec);
                        Properties.Settings.Default.Save();
                    }
                    break;
                case PresetHoverMenuType.PRESETX_HOVER_SAVE_A_NEW_ONE:
                    {
                        // Saving marks this slot's layout as non-default before the app stores the
                        // current layout into it.
                        Properties.Settings.Default.CustomLayouts.Layouts[index].IsDefault = false;
                        app.SaveCustomLayout(index);
                    }
                    break;
                default:
                    {

                    }
                    break;
            }

            // CleanAllPresetX sets currentPresetsXIndex to -1, so the index has to be assigned
            // after it.
            this.CleanAllPresetX();
            this.CleanAllPresetPosition();
            this.UpdatePresetUICorespondingWithPresetXData(index);
            presetButton.IsChecked = true;
            currentPresetsXIndex = index;
            menuButton.Visibility = Visibility.Collapsed;

            // Only a reset sends the preset's command to the app and closes the hint popup.
            if (m_PresetX_Current == PresetHoverMenuType.PRESETX_HOVER_RESET_TO_DEFAULT)
            {
                app.m_controlPanel_ButtonClicked((string)m_PresetMixMap[index][3]);
                preset_hover_menu_hint.IsOpen = false;
            }
            m_PresetX_Current = PresetHoverMenuType.PRESETX_HOVER_UNKNOWN;
        }

        private void preset_p1_hover_menu_Click(object sender, RoutedEventArgs e)
        {
            this.PresetXHoverMenuClick(0);
        }

        private void preset_p2_hover_menu_Click(object sender, RoutedEventArgs e)
        {
            this.PresetXHoverMenuClick(1);
        }

        private void preset_p3_hover_menu_Click(object sender, RoutedEventArgs e)
        {
            this.PresetXHoverMenuClick(2);
        }

        private void preset_p4_hover_menu_Click(object sender, RoutedEventArgs e)
        {
            this.PresetXHoverMenuClick(3);
        }


        private void persona_size_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Only value changes made while the slider has focus clear the preset selection.
            if (UEslider.IsFocused)
            {
                CleanAllPresetX();
            }
        }

        public void UEslider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            _dragStarted = true;
        }

        public void UEslider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Drag results are ignored until the panel has fully loaded.
            if (!this._isFullyLoaded)
            {
                return;
            }
            var app = Application.Current as App;

            // don't allow ue resize for depth camera
            if (IsDepthCamera(SelectedCameraName))
            {
                return;
            }

            // fix issue: when changing ue size while holding shift, camera will be restarted twice
            if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0)
            {
                if (!ueSliderWaitState)
                {
                    ueSliderWaitState = true;
                    //queue to check shift key is release or not to change size
                    System.Threading.Thread task = new System.Threading.Thread(() =>
                   {
                       while ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0)
                       {
                           System.Threading.Thread.Sleep(500);
                       }
                       if (!this.Dispatcher.CheckAccess())
                       {
                           this.Dispatcher.BeginInvoke((Action)(() => this.UEslider_DragCompleted(this.UEslider, null)));
                       }
                       else
                       {
                           this.UEslider_DragCompleted(this.UEslider, null);
                       }
                       ueSliderWaitState = false;
                   });
                    task.Start();
                }
                return;
            }

            // detect if need to change resolution base on slider value
            if (!string.IsNullOrEmpty(_currRes) && GetResolutionBaseSlider() != _currRes)
            {
                _isPersonaSizeChanged = true;
                string selected_camera = "";
                if (!this.Dispatcher.CheckAccess()) //check if call from other thread
                {
                    this.Dispatcher.Invoke(() =>
                        {
                            selected_camera = GetSelectedCamera();
                        });
                }
                else
                {
                    selected_camera = GetSelectedCamera();

                }

                // Without a dump file and without a selected camera there is nothing to resize.
                if (string.IsNullOrEmpty(Launcher.Properties.Settings.Default.UeDumpFilename) && string.IsNullOrEmpty(selected_camera))
                {
                    return;
                }
                // The resolution-change dialog is shown only for a live camera, not for dump-file
                // playback.
                if (string.IsNullOrEmpty(Launcher.Properties.Settings.Default.UeDumpFilename))
                {
                    if (!this.Dispatcher.CheckAccess())
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            app.m_desktopUe.ShowResolutionChangeDialog(true);
                        });
                    }
                    else
                    {
                        app.m_desktopUe.ShowResolutionChangeDialog(true);
                    }
                }

                App.StopCam = false;
                _currRes = GetResolutionBaseSlider();
                // A malformed string keeps the 640x360 defaults. Example: "1280x720" gives width
                // 1280 and height 720.
                string[] pars = _currRes.Split('x');
                int width = 640;
                int height = 360;
                if (pars.Length == 2)
                {
                    try
                    {
                        width = int.Parse(pars[0]);
                        height = int.Parse(pars[1]);
                    }
                    catch
                    {
                    }
                }
                System.Threading.ThreadPool.QueueUserWorkItem(t =>
                {
                    // StopCam was cleared just above, so only a later change before the work item
                    // runs cancels it, as do an upgrade or exit.
                    if (App.IsUpgradeCase || App.ExitApp || App.StopCam)
                        return;
                    SyncedAction(() =>
                    {
                        try
                        {
                            bool bRet = false;
                            // With a dump file, SetResolution is never called, bRet stays false
                            // and the follow-up steps are skipped.
                            if (string.IsNullOrEmpty(Launcher.Properties.Settings.Default.UeDumpFilename))
                            {
                                if (m_nxLiveController != null)
                                {
                                    m_nxLiveController.mUeConnected = false;
                                }
                                if (m_liveController != null)
                                {
                                    app.m_logger.Log(psy.Severity.Info, String.Format("Set resolution to {0}x{1}", width, height));
                                    bRet = m_liveController.SetResolution(width, height);
                                }
                            }


                            // After a successful resolution change the UE is marked connected.
                            // Mirror, auto-GE, chair and multi-person support are then applied
                            // again from the control panel's current settings.
                            if (bRet)
                            {
                                if (app.m_newControlPanel != null && app.m_liveController != null)
                                {
                                    if (m_nxLiveController != null)
                                    {
                                        m_nxLiveController.mUeConnected = false;
                                    }
                                    m_nxLiveController.mUeConnected = true;
                                    app.m_liveController.SetMirror(app.m_newControlPanel.IsMirrorUser);
                                    app.m_liveController.SetAutoGE(app.m_newControlPanel.IsAutoGE);
                                    app.m_liveController.SetDisableChair(app.m_newControlPanel.IsDisableChair);

                                    bool hasSupportedMultiUser = HasSupportMultiUser(SelectedCameraName);
                                    app.m_newControlPanel.EnableMultiPersonSupportControl(hasSupportedMultiUser);

                                }
                            }


                        }
                        catch (Exception ex)
                        {
                            // Only the stack trace is logged. The exception does not leave the
                            // queued work item.
                            app.m_logger.Log(psy.Severity.Warning, string.Format("Exception with blockcode SetResolution; SetMirror; SetSingleUser with detail {0}", ex.StackTrace));
                        }
                    }
                    );
                }
                    );
            }

            // set the persona to a previously selected UE position if needed
            if (preset_position_left.IsChecked == true)
            {
                // Clicking the checked position button again places the persona with its new size.
                // This runs right away and does not wait for the queued resolution change.
                preset_position_left.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (preset_position_middle.IsChecked == true)
            {
                preset_position_middle.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (preset_position_right.IsChecked == true)
            {
                preset_position_right.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            // Only this full path clears the flag. The early returns above leave _dragStarted
            // unchanged.
            _dragStarted = false;
        }

        /// <summary>
        /// Depth cameras always get RES_360. At 20 or 30 FPS the scale goes to the nearest of the
        /// anchors 5, 13 and 20, and ties go to the lower resolution. Example: scale 17 gives 3
        /// &lt; 4, so 1280x720. Scale 9 gives 4 &lt; 4 false, so RES_360. Any other FPS gives
        /// RES_480.
        /// </summary>
        private string GetResolutionBaseSlider()
        {
            string resParams = RES_360;
            double scale = m_desktopUeWin.UeScale;
            if (IsDepthCamera(SelectedCameraName))
                return resParams;
            switch (Properties.Settings.Default.RecommendFPS)
            {
                case 20:
                case 30:
                    if (scale > 13)
                    {
                        if ((20 - scale) < (scale - 13))
                            resParams = "1280x720";
                        else
                            resParams = RES_480;
                    }
                    else
                    {
                        if ((13 - scale) < (scale - 5))
                            resParams = RES_480;
                        else
                            resParams = RES_360;
                    }
                    break;
                default:
                    {
                        resParams = RES_480;
                    }
                    break;
            }
            return resParams;
        }
        /// <summary>
        /// Also stores the result in m_IsDepthCamera. A null or empty name gives false.
        /// </summary>
        public bool IsDepthCamera(string cameraName)
        {
            m_IsDepthCamera = false;
            if (string.IsNullOrEmpty(cameraName))
                return m_IsDepthCamera;
            string realsenseD410D415 = "Intel(R) RealSense(TM)";

            string realsenseWinSDK1 = "Intel RealSense";
            Regex re = new Regex(@".*?realsense.*?(410a|415|430|435).*?$", RegexOptions.IgnoreCase | RegexOptions.ECMAScript);

            // Rewrites the long brand prefix to the short form, so the pattern and substring
            // checks below only need one spelling.
            cameraName = cameraName.Replace(realsenseD410D415, realsenseWinSDK1);
            // The pattern ignores case and matches the listed model numbers anywhere after the
            // brand word. The later Contains checks are case-sensitive.
            if (re.IsMatch(cameraName))
            {
                m_IsDepthCamera = true;
            }
            else if (cameraName.Contains("Intel RealSense SR300") || cameraName.Contains("Intel RealSense F200"))
            {
                m_IsDepthCamera = true;
            }
            else if (cameraName.Contains("Microsoft Kinect") || cameraName.Contains("Asus Xtion Live Pro") || cameraName.Contains("PrimeSense Carmine"))
            {
                m_IsDepthCamera = true;
            }
            else
            {
                m_IsDepthCamera = false;
            }

            return m_IsDepthCamera;
        }

        /// <summary>
        /// Unchecks all four presets, clears their hover state, clears the persona window's
        /// selected preset and sets the index to -1. m_desktopUeWin must not be null.
        /// </summary>
        public void CleanAllPresetX()
        {
            preset_p1.IsChecked = preset_p2.IsChecked = preset_p3.IsChecked = preset_p4.IsChecked = false;
            preset_p1.IsStillMouseOver = preset_p2.IsStillMouseOver = preset_p3.IsStillMouseOver = preset_p4.IsStillMouseOver = false;
            m_desktopUeWin.SelectedPreset = DesktopUe.PresetRadioButton.None;
            currentPresetsXIndex = -1;
        }

        /// <summary>
        /// Unchecks the three position buttons and clears the persona window's selected position.
        /// </summary>
        public void CleanAllPresetPosition()
        {
            preset_position_left.IsChecked = preset_position_middle.IsChecked = preset_position_right.IsChecked = false;
            m_desktopUeWin.SelectedPosition = DesktopUe.PositionRadioButton.None;
        }
    }
}
