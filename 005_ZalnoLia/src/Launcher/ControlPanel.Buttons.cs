/*
 * Handles the control panel window's button clicks, menu toggles, device and language choices,
 * roster updates and the record/stream UI states. Most menu buttons go through ToggleDisplay,
 * which keeps at most one child of SubMenus open at a time. Many handlers pass the sender's Name
 * to the ButtonClicked delegate so that other code can act on the command. Microphone handling
 * shares m_needCoverMicSetting between MicSelectionChanged and ChangeSettingMic, so a choice made
 * while the mic is busy is saved once it is free again. A BackgroundWorker animates an expander
 * header with trailing dots until StopRecordStreamUI clears _animating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RalbeRex;
using LiveResources;
using Launcher.Studio.Common;
using QLM;
using nQuant;
using System.Threading;
using System.Windows.Input;
using System.Web;
using Launcher.Properties;

namespace Launcher
{
    public partial class ControlPanel : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        public void m_liveController_OnAvatarFrameReady(bool isReady)
        {
            // A ready frame means the avatar is no longer awaited, so the waiting flag is the
            // inverse of isReady; nothing happens until the view model exists.
            if (AvatarsViewModel != null)
                AvatarsViewModel.IsWaitingAvatar = !isReady;
        }

        public void m_liveController_OnFrameDxReady(long ueRawPtr, int width, int height)
        {
            // The native frame address arrives as a long and is wrapped so BitmapSource can read
            // from it.
            IntPtr   ptr = new IntPtr(ueRawPtr);

            // A null frame pointer means there is no frame to show, so the update is skipped.
            if (ptr == IntPtr.Zero)
                return;

            // Bgra32 uses 4 bytes per pixel, so the stride is width*4 and the buffer is
            // width*height*4; for a 1280x720 frame that is 5120 bytes per row and 3,686,400 bytes
            // in all.
            var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, ptr, width * height * 4, width * 4);
            // Freezing makes the bitmap read-only, so WPF lets it be used from threads other than
            // the one that created it.
            bitmap.Freeze();

            AvatarsViewModel?.UpdatePersona(bitmap);
        }

        private void Record_Button_Click(object sender, RoutedEventArgs e)
        {
            var toggleBtn = sender as CustomToggleButton;
            // The checked state is flipped by hand here, and a null IsChecked stays null after
            // negation, so the next line treats it as closed.
            toggleBtn.IsChecked = !toggleBtn.IsChecked;
            this.mIsSubMenuShow = toggleBtn.IsChecked ?? false;
            ToggleDisplay(RecordSubMenu);
        }

        private void Record_Stop_Click(object sender, RoutedEventArgs e)
        {
            // totalRecordingTime is compared against 10, the threshold named in the comment below.
            App app = Application.Current as App;
            // Check time of recording, if less than 10 sec, then confirm the cancelling. ELSE force stop the recording
            if (app.totalRecordingTime > 10)
            {
                // Raising Click directly runs the toggle's Click handlers with its current checked
                // state; it does not flip IsChecked itself.
                toggle_record_btn.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            else
            {
                var dlg = new CommonErrorMessageBox(Launcher.LocalText.Lang.Recording_Recordings, Launcher.LocalText.Lang.RecordingCancelTip);
                bool? res = dlg.ShowDialog();
                // Only an explicit true result from the dialog force-stops the recording; a
                // cancelled dialog or a null result leaves it running.
                if (res.HasValue && res.Value)
                {
                    app.ForceStopRecord();
                }
            }
        }

        private void SettingButton_Click(object sender, RoutedEventArgs e)
        {
            var toggleBtn = sender as CustomToggleButton;
            toggleBtn.IsChecked = !toggleBtn.IsChecked;
            // The settings menu sets both the high-submenu flag and the general submenu flag from
            // the same checked state.
            this.mIsHighSubMenu = mIsSubMenuShow = toggleBtn.IsChecked ?? false;
            ToggleDisplay(SettingsMenu);
            // The camera error dialog appears only when the menu is being opened and the camera
            // has not started successfully.
            if (mIsSubMenuShow && !_cameraSuccess)
            {
                ShowCameraErrorDialog();
            }
        }

        private void AdjustButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleDisplay(AdjustMenu);
        }

        private void EffectsButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleDisplay(EffectsMenu);
        }

        private void AttendeesButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleDisplay(MeetingInfo);
        }

        private void PresetButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleDisplay(PresetMenu);
            // Closing the preset menu also unchecks the save-preset toggle, so the menu never
            // reopens in save mode.
            if (PresetMenu.Visibility != Visibility.Visible)
                ToggleSavePresetBtnChecked = false;
        }

        private void SmallUE_Click(object sender, RoutedEventArgs e)
        {
            // RangeBase coerces Value into Minimum..Maximum, so repeated clicks stop at the
            // slider's lower bound.
            UEslider.Value--;
        }

        private void LargeUE_Click(object sender, RoutedEventArgs e)
        {
            // The same coercion stops repeated clicks at the slider's upper bound.
            UEslider.Value++;
        }

        private void PhoneExit_Click(object sender, RoutedEventArgs e)
        {
            PhoneSubmenu.Visibility = Visibility.Collapsed;
        }

        // Camera Selection Changed
        private void CameraSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            psy.WLiveController m_liveController = (Application.Current as App).m_liveController;

            // The selected item is expected to be a string; any other item type gives null and is
            // ignored.
            string SelectedCameraName = (sender as ComboBox).SelectedItem as string;
            if (!string.IsNullOrEmpty(SelectedCameraName) && m_liveController != null)
            {
                // The choice is saved before the restart check, so it is stored even when no
                // restart is needed.
                Global.SaveSelectedCameraName(SelectedCameraName);
                // A restart happens only if the controller is stopped or a different camera was
                // picked, so choosing the current camera again does not interrupt a running feed.
                if (!m_liveController.IsRunning() || SelectedCameraName != m_liveController.GetCameraName())
                {
                    RestartCamera();
                }
            }
        }

        private void UpdateUIForOfflineActivation()
        {
            // Calls from other threads are queued to the UI thread with BeginInvoke and return at
            // once, because the method sets UI properties.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new System.Action(() => UpdateUIForOfflineActivation()));
                return;
            }

            bool enterpriseOffline = false;
            if (IsEnterpriseEnabled && enterpriseOffline)
            {
                var licenseValidator = (App.Current as App).GetLicenseValidator();
                if (licenseValidator != null)
                {
                    ResourceManager MsgRM = new ResourceManager("Launcher.QLM_Lang", Assembly.GetExecutingAssembly());
                    if (licenseValidator.IsEvaluation)
                    {
                        int remainingDays = licenseValidator.EvaluationRemainingDays;
                        // With one day or fewer left, the singular message is used; with 5 days
                        // left, the plural format gets 5 as its argument.
                        if (remainingDays <= 1)
                            OfflineLicenseNotificationMsg = MsgRM.GetString("license_will_expire_in_1_day");
                        else
                            OfflineLicenseNotificationMsg = string.Format(MsgRM.GetString("license_will_expire_in_x_days_win"), remainingDays);

                        if (remainingDays < LOW_PC_GRADE)
                        {
                            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(255, 83, 83));
                            OfflineLicenseNotification.Foreground = brush;
                        }
                        else
                        {
                            SolidColorBrush colorBrush = new SolidColorBrush(Colors.Black);
                            OfflineLicenseNotification.Foreground = colorBrush;
                        }
                    }
                    else
                        OfflineLicenseNotificationMsg = string.Format(MsgRM.GetString("perpectual_license_msg_win"), "Presenter");
                }
            }
        }

        // Language Selection Changed
        private void LangComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset the hint box firstly, prevent hint box bigger after language changed
            settings_mini_toolbar.HintWidth = 130;
            // Both hint dimensions are reset before the switch, so every language except Japanese
            // falls back to 130 by 30.
            settings_mini_toolbar.HintHeight = 30;

            // The item text is matched literally, so the case labels must match the combo box
            // strings exactly.
            string LanguageComboBoxItem = (string)((ComboBox)sender).SelectedItem;
            string newLanguageTag = "";
            switch (LanguageComboBoxItem)
            {
                case "日本語/ Japanese":
                    newLanguageTag = "ja-jp";
                    // Japanese hint box will be bigger
                    settings_mini_toolbar.HintWidth = 162;
                    settings_mini_toolbar.HintHeight = 70;
                    break;
                case "한국어/ Korean":
                    newLanguageTag = "ko-kr";
                    break;
                case "English":
                    newLanguageTag = "en-US";
                    break;
                default:
                    // Unknown items fall back to en-US, so a language tag is always chosen.
                    newLanguageTag = "en-US";
                    break;
            }

            if (!string.IsNullOrEmpty(newLanguageTag))
            {
                App app = Application.Current as App;
                // The language is applied before any text is re-read, so the localized strings
                // below come from the new language.
                app.UpdateLanguage(newLanguageTag);

                // License text is refreshed only for subscriptions that are not perpetual and only
                // when the new control panel exists.
                if (app.loginResult.subscriptionStatus != RalbeRex.SubscriptionStatus.PERPETUAL && app.m_newControlPanel != null)
                {
                    // trialDaysLeft of 1 or less picks the singular message; for example, 3 picks
                    // Mp_LicenseNotif, which is formatted with 3.
                    string stringLicenseNotif = app.loginResult.trialDaysLeft <= 1 ? LocalText.Lang.MsgLicenseNotif1 : LocalText.Lang.Mp_LicenseNotif;
                    app.m_newControlPanel.license_remain_days.Text = String.Format(stringLicenseNotif, app.loginResult.trialDaysLeft);
                    UpdateUIForOfflineActivation();

                    //Check if this is SDI camera model
                    if (IsDepthCamera(this.SelectedCameraName))
                    {
                        aballoonTextFPS.Text = LocalText.Lang.videoQualityDisabledAttentionFor3DCam;
                    }
                    else
                    {
                        aballoonTextFPS.Text = LocalText.Lang.videoQualityDisabledAttention;
                    }
                }

                // Each other panel is told about the change only if it currently exists.
                if (app.m_previewPanel != null)
                    app.m_previewPanel.OnLanguageChanged();

                if (app.m_onboardingPanel != null)
                    app.m_onboardingPanel.OnLanguageChanged();

                if (app.m_loginScreen != null)
                    app.m_loginScreen.OnLanguageChanged();
            }
        }

        private bool MicInUsing()
        {
            //ASR Transcription and Recording
            return (toggle_subtitles_btn.IsChecked || btn_record_active.Visibility == Visibility.Visible);
        }

        public void ChangeMic()
        {
            string micName = (string)MicComboBox.SelectedItem;

            // The choice is saved to settings only when an item is selected and the mic is free; a
            // busy mic leaves the saved device unchanged.
            if (micName != null && !MicInUsing())
            {
                Settings.Default.AudioName = micName;
                Settings.Default.Save();
            }
            else
            {
                // When nothing is selected, choosing index 0 raises SelectionChanged again, and
                // that pass reaches this method with a non-null name.
                if (micName == null && MicComboBox.Items.Count > 0)
                {
                    MicComboBox.SelectedIndex = 0;
                }
            }
        }

        // Audio Recording device Selection Changed
        private void MicSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the mic is free, the choice is applied at once and no deferred save is
            // pending.
            if (!MicInUsing())
            {
                m_needCoverMicSetting = false;
                ChangeMic();
            }
            else
            {
                // While the mic is busy, the flag defers the save until ChangeSettingMic
                // re-enables the panel.
                m_needCoverMicSetting = true;
                string micName = (string)MicComboBox.SelectedItem;
                // A null selection while busy means the device list lost its current entry;
                // recording is stopped and the first device is picked.
                if (micName == null && MicComboBox.Items.Count > 0)
                {
                    MicComboBox.SelectedIndex = 0;
                    (Application.Current as App).StopFFmpegRecording(true);
                    StopRecordStreamUI();
                    UpdateStopRecording();
                    try
                    {
                        // Every process named ffmpeg on the machine is killed, not only processes
                        // started by this app.
                        var process = Process.GetProcessesByName("ffmpeg");
                        foreach(var p in process)
                        {
                            p.Kill();
                        }
                    }
                    catch { }
                    var dlg = new CommonErrorMessageBox(LocalText.Lang.AudioError, LocalText.Lang.RecordingAudioError, true);
                    dlg.ShowDialog();               
                }
            }
        }

        // CollaboratePanel Closing Button ==> meetingSelector == MeetingInfo
        private void StreamExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            // The stream expander's close hides both the meeting info panel and the meeting
            // selector.
            MeetingInfo.Visibility = Visibility.Collapsed;
            meetingSelector.Visibility = Visibility.Collapsed;
        }

        // Closes all other sub-menus
        private void CloseSubmenuItems(UIElement keepOpen)
        {
            // Only direct children of SubMenus are collapsed, and the element to keep open is
            // skipped even if it is one of them.
            foreach (UIElement element in SubMenus.Children)
            {
                if (element != keepOpen)
                    element.Visibility = Visibility.Collapsed;
            }
        }

        // Open a submenu if it is closed, close it if it is open
        private void ToggleDisplay(UIElement element)
        {
            // Closing an open element leaves the other menus as they are; only opening closes the
            // others.
            if (element.Visibility == Visibility.Visible)
                element.Visibility = Visibility.Collapsed;
            else
            {
                // Others are closed first, so at most one SubMenus child is visible after opening;
                // an element outside SubMenus still closes all of them.
                CloseSubmenuItems(element);
                element.Visibility = Visibility.Visible;
            }
        }

        // Raises an event when a button in the Control Panel is checked
        private void ControlPanelButton_Checked(object sender, RoutedEventArgs e)
        {
            // The sender's Name is the command string, so the names in the XAML act as the
            // protocol for ButtonClicked.
            string button = (sender as ButtonBase).Name;
            if (ButtonClicked != null)
                ButtonClicked(button);
        }

        private void position_x_Click(PresetFunction preset)
        {
            if (m_desktopUeWin != null)
            {
                // The screen computation runs before the preset delegate is called and before the
                // window's size fields are read.
                m_desktopUeWin.ComputeToWorkWithUeScreen();
                // The delegate returns the new x position in pixels, which is passed as
                // MoveWindow's x argument.
                double scale = preset();
                // Top is in device-independent units and is multiplied by dpi to get pixels; Top
                // 100 with dpi 1.5 gives y 150. All values are truncated to int.
                MoveWindow(new WindowInteropHelper(m_desktopUeWin).Handle, (int)scale, (int)(m_desktopUeWin.Top * m_desktopUeWin.dpi), (int)m_desktopUeWin._actually_width, (int)m_desktopUeWin._actually_height, true);
                CleanAllPresetX();
            }
        }

        private void Persona_position_right_Click(object sender, RoutedEventArgs e)
        {
            position_x_Click(SetToRight);
        }

        private void Persona_position_middle_Click(object sender, RoutedEventArgs e)
        {
            position_x_Click(SetToMiddle);
        }

        private void Persona_position_left_Click(object sender, RoutedEventArgs e)
        {
            position_x_Click(SetToLeft);
        }

        private void ControlPanelPreset_Checked(object sender, RoutedEventArgs e)
        {
            string button = (sender as ButtonBase).Name;
            if (ButtonClicked != null)
            {
                // Each preset button name maps to a layout command; any other name raises nothing,
                // but the menu still closes below.
                switch (button)
                {
                    case "preset_default": ButtonClicked("RestoreLayout"); break;
                    case "preset_sitting": ButtonClicked("SittingLayout"); break;
                    case "preset_standing": ButtonClicked("StandingLayout"); break;
                    case "preset_custom_1": ButtonClicked("CustomLayout1"); break;
                    case "preset_custom_2": ButtonClicked("CustomLayout2"); break;
                    case "preset_custom_3": ButtonClicked("CustomLayout3"); break;
                    case "preset_custom_4": ButtonClicked("CustomLayout4"); break;
                }
            }

            // Picking a preset always closes the menu and clears the save toggle, whether or not a
            // command was raised.
            PresetMenu.Visibility = Visibility.Collapsed;
            ToggleSavePresetBtnChecked = false;
        }

        // Highlights the preset buttons to show users when they have made an adjustment
        public void HighlightPresets(bool highlightOn)
        {
            // Highlighting enables all four custom slots and switches their clicks to
            // ControlPanelPreset_Clicked, so a click no longer applies a layout.
            if (highlightOn)
            {
                preset_custom_1.Highlighted = true;
                preset_custom_2.Highlighted = true;
                preset_custom_3.Highlighted = true;
                preset_custom_4.Highlighted = true;
                preset_custom_1.IsEnabled = true;
                preset_custom_2.IsEnabled = true;
                preset_custom_3.IsEnabled = true;
                preset_custom_4.IsEnabled = true;
                // Both Checked and Click are detached from the apply handler so that neither path
                // applies a layout while highlighted.
                preset_custom_1.Checked -= ControlPanelPreset_Checked;
                preset_custom_2.Checked -= ControlPanelPreset_Checked;
                preset_custom_3.Checked -= ControlPanelPreset_Checked;
                preset_custom_4.Checked -= ControlPanelPreset_Checked;
                preset_custom_1.Click  -= ControlPanelPreset_Checked;
                preset_custom_2.Click  -= ControlPanelPreset_Checked;
                preset_custom_3.Click  -= ControlPanelPreset_Checked;
                preset_custom_4.Click  -= ControlPanelPreset_Checked;
                // Calls must alternate: two calls with true in a row attach
                // ControlPanelPreset_Clicked twice, and one click then runs it twice.
                preset_custom_1.Click += ControlPanelPreset_Clicked;
                preset_custom_2.Click += ControlPanelPreset_Clicked;
                preset_custom_3.Click += ControlPanelPreset_Clicked;
                preset_custom_4.Click += ControlPanelPreset_Clicked;
            }
            else
            {
                preset_custom_1.Highlighted = false;
                preset_custom_2.Highlighted = false;
                preset_custom_3.Highlighted = false;
                preset_custom_4.Highlighted = false;
                // Without highlighting, each slot is enabled only if CustomLayoutEnabled reports
                // its 0-based index as usable.
                preset_custom_1.IsEnabled = CustomLayoutEnabled(0);
                preset_custom_2.IsEnabled = CustomLayoutEnabled(1);
                preset_custom_3.IsEnabled = CustomLayoutEnabled(2);
                preset_custom_4.IsEnabled = CustomLayoutEnabled(3);
                // The apply handler is attached to both Checked and Click again, reversing the
                // highlight branch.
                preset_custom_1.Checked += ControlPanelPreset_Checked;
                preset_custom_2.Checked += ControlPanelPreset_Checked;
                preset_custom_3.Checked += ControlPanelPreset_Checked;
                preset_custom_4.Checked += ControlPanelPreset_Checked;
                preset_custom_1.Click -= ControlPanelPreset_Clicked;
                preset_custom_2.Click -= ControlPanelPreset_Clicked;
                preset_custom_3.Click -= ControlPanelPreset_Clicked;
                preset_custom_4.Click -= ControlPanelPreset_Clicked;
                preset_custom_1.Click += ControlPanelPreset_Checked;
                preset_custom_2.Click += ControlPanelPreset_Checked;
                preset_custom_3.Click += ControlPanelPreset_Checked;
                preset_custom_4.Click += ControlPanelPreset_Checked;
            }

        }

        public void UpdateStopRecording()
        {
            // The controller is told first, then the buttons return to the idle state with the
            // record button visible.
            m_liveController.SetRecordingStatus(false);
            btn_record_active.Visibility = Visibility.Collapsed;
            btn_record.Visibility = Visibility.Visible;
            RecordSubMenu.IsEnabled = true;
            btn_record_active.IsEnabled = true;
            btn_record.IsEnabled = true;
            // The mic settings are unlocked only if subtitles are off, because subtitles keep the
            // mic busy.
            ChangeSettingMic(toggle_subtitles_btn.IsChecked);
        }

        #region Record&Stream UI
        public void ChangeSettingMic(bool InUsing)
        {
            // A busy mic greys out and disables the whole mic panel at 30% opacity.
            if (InUsing)
            {
                MicSettingPanel.IsEnabled = false;
                MicSettingTitle.Foreground = Brushes.Gray;
                MicComboBox.IsEnabled = false;
                MicSettingPanel.Opacity = 0.3;
            }
            else
            {
                var highPCInfoColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1C2931"));
                MicSettingPanel.IsEnabled = true;
                MicSettingTitle.Foreground = highPCInfoColor;
                MicComboBox.IsEnabled = true;
                MicSettingPanel.Opacity = 1;
                // A selection deferred by MicSelectionChanged while the mic was busy is saved now
                // through ChangeMic.
                if (m_needCoverMicSetting)
                    ChangeMic();
            }
        }

        public void StartRecording()
        {
            // Whichever record button is visible is unchecked, and btn_record is then unchecked in
            // every case.
            if (btn_record.IsVisible)
            {
                btn_record.IsChecked = false;
            }
            else
            {
                btn_record_active.IsChecked = false;
            }

            btn_record.IsChecked = false;
            // An unchecked record toggle puts the UI into a locked pending-recording state;
            // StartRecordingUI unlocks it later.
            if (toggle_record_btn.IsChecked == false)
            {
                toggle_record_btn.IsEnabled = false;
                StreamExpander.IsEnabled = false;

                btn_record.Visibility = Visibility.Collapsed;
                btn_record_active.Visibility = Visibility.Visible;

                // The elapsed-time display restarts from zero for the new recording.
                RecordedLength = "00:00:00";

                // The mic is locked while recording so the device cannot change mid-capture.
                ChangeSettingMic(true);

                RecordSubMenu.IsEnabled = false;
                RecordSubMenu.Visibility = Visibility.Collapsed;
                btn_record_active.IsEnabled = false;
                btn_record.IsEnabled = false;
            }
            else
            {
                // A checked record toggle reverses the state: recording status is cleared and the
                // idle record button shows again.
                m_liveController.SetRecordingStatus(false);
                StopRecordStreamUI();
                btn_record_active.Visibility = Visibility.Collapsed;
                btn_record.Visibility = Visibility.Visible;
                ChangeSettingMic(toggle_subtitles_btn.IsChecked);
            }
        }

        private void ControlPanelButton_Click(object sender, RoutedEventArgs e)
        {
            string button = (sender as ButtonBase).Name;
            switch (button)
            {
                case ("toggle_ue_btn"):
                    // _toggleUE works as a one-shot flag: when set, this click's toggle is undone
                    // and the flag is cleared. In both cases the method returns early, so
                    // toggle_ue_btn never reaches ButtonClicked.
                    if (!_toggleUE)
                        return;
                    else
                    {
                        toggle_ue_btn.IsChecked = !toggle_ue_btn.IsChecked;
                        _toggleUE = false;
                        return;
                    }
                case ("toggle_record_btn"):
                    // Only a click that leaves the toggle checked starts the recording UI.
                    if (toggle_record_btn.IsChecked == true)
                        StartRecording();
                    break;
                case ("toggle_stream_btn"):
                    // Streaming needs the network; without it an error is shown, but the command
                    // is still forwarded below.
                    if (_networkAvailable)
                    {
                        if (toggle_stream_btn.IsChecked == false)
                        {
                            // Starting a stream opens the meeting selector first, so a meeting can
                            // be chosen.
                            ToggleDisplay(meetingSelector);
                        }
                        else
                        {
                            FlatMessageBox dialog = new FlatMessageBox(this, "#0C3458", "#016BA5", "Stream Stop Confirmation", "Are you sure you would like to stop streaming?", FlatMessageBox.MessageType.YesNo);
                            // Declining the stop confirmation returns before ButtonClicked, so the
                            // stream keeps running.
                            if (dialog.ShowDialog() == false)
                                return;
                        }
                    }
                    else
                    {
                        FlatMessageBox dialog = new FlatMessageBox(null, "#B48186", "#B42C39", "Network Disconnected", "A network connection is required in order to stream", FlatMessageBox.MessageType.Close);
                        dialog.ShowDialog();
                    }
                    break;
                case "recordings_btn":
                    // Opening the recordings list unchecks whichever record button is visible and
                    // closes the record menu.
                    if (btn_record.IsVisible)
                        btn_record.IsChecked = false;
                    else
                        btn_record_active.IsChecked = false;
                    RecordSubMenu.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }

            if (ButtonClicked != null)
                ButtonClicked(button);
        }

        private void rosterList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != null && sender is ListView)
            {
                var lv = sender as ListView;
                // Clearing the selection makes the roster display-only; the SelectionChanged this
                // raises finds nothing selected and makes no further change.
                lv.SelectedIndex = -1;
            }
        }

        public void RosterListClear()
        {
            // Dispatcher.Invoke runs the change on the UI thread and blocks the caller until it
            // finishes, so these roster methods can be called from any thread.
            Dispatcher.Invoke((Action)delegate
            {
                m_rosterCollection.Clear();
            });
        }

        public void RosterListAdd(string name)
        {
            Dispatcher.Invoke((Action)delegate
            {
                bool duplicate = false;
                foreach (ListViewItem item in m_rosterCollection)
                {
                    // String.Compare with two arguments is culture-sensitive and case-sensitive,
                    // so names differing only in case are both kept.
                    if (String.Compare(item.Content as string, name) == 0)
                    {
                        duplicate = true;
                        break;
                    }
                }

                // A name already present is ignored, so the roster holds each name at most once.
                if (!duplicate)
                {
                    var newEntry = new ListViewItem();
                    newEntry.Content = name;
                    m_rosterCollection.Add(newEntry);
                }
            });
        }

        public void RosterListDelete(string name)
        {
            Dispatcher.Invoke((Action)delegate
            {
                foreach (ListViewItem item in m_rosterCollection)
                {
                    // Only the first matching entry is removed. The break stops the foreach right
                    // after Remove, before the modified collection is enumerated again.
                    if (String.Compare(item.Content as string, name) == 0)
                    {
                        m_rosterCollection.Remove(item);
                        break;
                    }
                }
            });
        }

        private void UpdateText_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UpdateText_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering raises the background opacity from 0.16 to 0.5; MouseLeave restores 0.16.
            UpdateTextBG.Opacity = 0.5;
        }

        private void UpdateText_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateTextBG.Opacity = 0.16;
        }

        private void UpdateImage_Click(object sender, RoutedEventArgs e)
        {
            ToggleDisplay(UpdateTextBorder);
        }

        private void RemoteAppDownload_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The URI is handed to the OS to open, and Handled stops the hyperlink's own
            // navigation.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // The menu item's Name is forwarded as the command string, the same way as button
            // names.
            if (ButtonClicked != null)
                ButtonClicked(menuItem.Name);
        }

        //Recording UI transition
        public void StartRecordingUI()
        {
            //Recording Status
            Dispatcher.Invoke((Action)delegate
            {
                // The UI updates run synchronously on the UI thread; the controller's recording
                // status is set only after they finish.
                toggle_record_btn.IsChecked = true;
                toggle_record_btn.IsEnabled = true;
                RecordSubMenu.IsEnabled = true;
                btn_record_active.IsEnabled = true;
                btn_record.IsEnabled = true;
                RecordSubMenu.Visibility = Visibility.Collapsed;
            });
            m_liveController.SetRecordingStatus(true);
        }

        private void StartRecordStreamUI(Expander expander, string header)
        {
            var tuple = new AnimationTuple(expander, header);
            // The flag is set before the worker starts, because DoWork loops only while it is
            // true. If the worker is already running, this header is not used and the running
            // animation continues.
            _animating = true;
            if (!_animationWorker.IsBusy)
                _animationWorker.RunWorkerAsync(tuple);
        }

        public void StopRecordStreamUI()
        {
            // Clearing _animating ends the worker loop within about 500 ms, after which
            // Animation_Completed restores the header.
            toggle_record_btn.IsEnabled = true;
            toggle_stream_btn.IsEnabled = true;

            toggle_record_btn.IsChecked = false;
            toggle_stream_btn.IsChecked = false;
            StreamExpander.IsEnabled = true;

            _animating = false;
            RecordSubMenu.IsEnabled = true;
            btn_record_active.IsEnabled = true;
            btn_record.IsEnabled = true;
        }

        private void Animation_DoWork(object sender, DoWorkEventArgs e)
        {
            int ctr = 0;
            AnimationTuple arg = (AnimationTuple)e.Argument;

            while (_animating)
            {
                string msg = arg.Message;
                // ctr % 4 adds 0, 1, 2 or 3 dots in turn, so with a header of "Recording" the text
                // cycles "Recording", "Recording.", "Recording..", "Recording...".
                for (int i = 0; i < ctr % 4; i++)
                    msg += ".";
                AnimationTuple result = new AnimationTuple(arg.Expander, msg);
                // ReportProgress throws unless the worker has WorkerReportsProgress enabled; the
                // header itself is set in Animation_ProgressChanged.
                _animationWorker.ReportProgress(0, result);
                // Each frame lasts 500 ms, so a full dot cycle takes 2 seconds.
                Thread.Sleep(500);
                ctr++;
            }

            // The expander is passed on as the result so that the completion handler knows which
            // header to restore.
            e.Result = arg.Expander;
        }

        private void Animation_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            AnimationTuple state = (AnimationTuple)e.UserState;
            // The header is changed here because ProgressChanged runs on the thread that started
            // the worker, not on the worker thread.
            state.Expander.Header = state.Message;
        }

        private void Animation_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = (Expander)e.Result;
            // Fixed headers are restored by expander name; any other expander keeps its last
            // animated text.
            if (result.Name == "StreamExpander")
            {
                result.Header = "HD Stream";
            }
            else if (result.Name == "RecordExpander")
            {
                result.Header = "Record";
            }
        }

        #endregion
    }
}
