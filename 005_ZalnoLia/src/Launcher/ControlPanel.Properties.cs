/*
 * Handles Win32 messages for the control panel window and exposes the bindable state its controls
 * read and write. HwndHook turns global hotkeys into the same toggles, slider steps and button
 * clicks a user could make, refreshes the camera list when a USB device interface arrives or is
 * removed, and exits the app on its stop message or the system close command. Properties backed by
 * Launcher.Properties.Settings.Default save the new value, pass it to the live controller and then
 * raise PropertyChanged through OnPropertyChanged so bound controls update. The three license
 * flags set one another, and the equality guard at the top of each setter is what ends those
 * chains.
 */
namespace Launcher {
    using System.Windows;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Controls;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using psy;
    using System.Windows.Media.Animation;
    using Launcher.Studio.Common;
    using LiveResources;

    public partial class ControlPanel : Window, INotifyPropertyChanged {
        /// <summary>
        /// Window procedure hook for this window's HwndSource. It returns IntPtr.Zero in every
        /// case, so the result comes only through the handled flag: true tells WPF the message was
        /// consumed. WM_HOTKEY and WM_DEVICECHANGE are always marked handled, whatever their
        /// contents. WM_SYSCOMMAND is marked handled only for SC_CLOSE, so minimize, move and other
        /// commands still reach default processing.
        /// </summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // Once the app is exiting, every message is left to default processing and no UI or
            // camera state is touched.
            if (App.ExitApp) return IntPtr.Zero;

            switch (msg) {

                // Stop request sent to this window: the app shuts down through the same path as a
                // close command.
                case WM_GENTLESTOP: {
                        (System.Windows.Application.Current as App).ExitTheApp();
                        handled = true;
                        break;
                    }
                // For WM_HOTKEY, wParam carries the id the hotkey was registered with. Each case
                // acts only when its target control is enabled, so a hotkey never does what the UI
                // currently forbids.
                case WM_HOTKEY: {
                        switch (wParam.ToInt32()) {
                            // Video toggle, throttled through hasCanRun. A visible avatar window
                            // blocks it. No avatar window at all re-arms it. If an avatar window
                            // exists but is hidden, the previous hasCanRun value stands, so a
                            // press within one second of the last toggle is ignored.
                            case 9000: {
                                    if (AvatarWindow != null && AvatarWindow.IsVisible) {
                                        hasCanRun = false;
                                    }
                                    else if (AvatarWindow == null) {
                                        hasCanRun = true;
                                    }
                                    // The flag is cleared before toggling and set again by a
                                    // background task after 1000 ms. For example, presses at 0 ms
                                    // and 400 ms toggle once, and a press at 1200 ms toggles
                                    // again.
                                    if (hasCanRun) {
                                        hasCanRun = false;
                                        // When the video on/off check is visible, that check is
                                        // flipped; otherwise the UE toggle is flipped, whose
                                        // setter stops or starts the live camera.
                                        if (mainmenu_video_on_off_check.Visibility == Visibility.Visible) {
                                            VideoUnChecked = !VideoUnChecked;
                                        }
                                        else {
                                            ToggleUeBtnChecked = !ToggleUeBtnChecked;
                                        }
                                        Task.Factory.StartNew(() => {
                                            System.Threading.Thread.Sleep(1000);
                                            hasCanRun = true;
                                        });
                                    }

                                    break;
                                }
                            case 9034: {
                                    // Flips the avatar flag only while no avatar window is
                                    // showing. The state-changed handler is called directly with
                                    // null sender and args because setting the property here
                                    // raises no control event.
                                    if (AvatarWindow == null || (AvatarWindow != null && !AvatarWindow.IsVisible)) {
                                        IsShowAvatar = !IsShowAvatar;
                                        OnOffAvatar_StateChanged(null, null);
                                    }
                                    break;
                                }
                            case 9997: {
                                    Global.DisplayLandmarksWindow();
                                    break;
                                }
                            case 9998: {
                                    Global.SetAvatarServiceBatchMode();
                                    break;
                                }
                            case 9999: {
                                    Global.SetSendAvatarDataToEditor();
                                    break;
                                }
                            // Toggles gated by both IsEnabled and IsAnimatedToggleButtonEnable.
                            // When either is false the hotkey does nothing.
                            case 9002: {
                                    //togglebutton isenable cant raiseevent, use property toggle
                                    if (toggle_bg_btn.IsEnabled && toggle_bg_btn.IsAnimatedToggleButtonEnable) toggle_bg_btn.IsChecked = !toggle_bg_btn.IsChecked;
                                    break;
                                }
                            case 9003: {
                                    if (effects_mirror_persona.IsEnabled && effects_mirror_persona.IsAnimatedToggleButtonEnable) effects_mirror_persona.IsChecked = !effects_mirror_persona.IsChecked;
                                    break;
                                }
                            case 9004: {
                                    if (enableMultiUserMode_chk.IsEnabled && enableMultiUserMode_chk.IsAnimatedToggleButtonEnable) enableMultiUserMode_chk.IsChecked = !enableMultiUserMode_chk.IsChecked;
                                    break;
                                }
                            case 90031: {
                                    // Unlike the other toggles, setGrayScale is called explicitly
                                    // after the flip, so the effect is applied from here with the
                                    // new IsChecked value.
                                    if (EffectsGrayScaleSubMenuButton.IsEnabled && EffectsGrayScaleSubMenuButton.IsAnimatedToggleButtonEnable) {
                                        EffectsGrayScaleSubMenuButton.IsChecked = !EffectsGrayScaleSubMenuButton.IsChecked;
                                        setGrayScale(EffectsGrayScaleSubMenuButton.IsChecked);
                                    }
                                    break;
                                }
                            case 90032: {
                                    if (toggle_blc_btn.IsEnabled && toggle_blc_btn.IsAnimatedToggleButtonEnable) {
                                        toggle_blc_btn.IsChecked = !toggle_blc_btn.IsChecked;
                                    }
                                    break;
                                }
                            case 90033: {
                                    if (toggle_dischair_btn.IsEnabled && toggle_dischair_btn.IsAnimatedToggleButtonEnable) {
                                        toggle_dischair_btn.IsChecked = !toggle_dischair_btn.IsChecked;
                                    }
                                    break;
                                }
                            // Zoom hotkeys move the slider one TickFrequency step. Calling the
                            // drag-completed handler with null args applies the value as if the
                            // user had released the thumb. For example, with Maximum 10, Value 9.5
                            // and TickFrequency 1, the sum 10.5 is coerced by the slider to 10; at
                            // 10 the guard blocks any further step.
                            case (int)ProSDK.HotkeyType.Zoomin: {
                                    if (UEslider.IsEnabled && UEslider.Value < UEslider.Maximum) {
                                        UEslider.Value += UEslider.TickFrequency;
                                        UEslider_DragCompleted(UEslider, null);
                                    }
                                }
                                break;
                            // Second zoom-in binding with the same effect as the first.
                            case (int)ProSDK.HotkeyType.Zoomin2: {
                                    if (UEslider.IsEnabled && UEslider.Value < UEslider.Maximum) {
                                        UEslider.Value += UEslider.TickFrequency;
                                        UEslider_DragCompleted(UEslider, null);
                                    }
                                }
                                break;
                            // Zoom out mirrors zoom in: it steps down by TickFrequency only while
                            // Value is above Minimum, then applies through the drag-completed
                            // handler.
                            case (int)ProSDK.HotkeyType.Zoomout: {
                                    if (UEslider.IsEnabled && UEslider.Value > UEslider.Minimum) {
                                        UEslider.Value -= UEslider.TickFrequency;
                                        UEslider_DragCompleted(UEslider, null);
                                    }
                                }
                                break;
                            // Second zoom-out binding with the same effect as the first.
                            case (int)ProSDK.HotkeyType.Zoomout2: {
                                    if (UEslider.IsEnabled && UEslider.Value > UEslider.Minimum) {
                                        UEslider.Value -= UEslider.TickFrequency;
                                        UEslider_DragCompleted(UEslider, null);
                                    }
                                }
                                break;
                            // Position presets raise the button's Click event so its handler runs,
                            // then set IsChecked, because a raised Click does not itself check the
                            // button.
                            case (int)ProSDK.HotkeyType.Left: {
                                    if (preset_position_left.IsEnabled) {
                                        preset_position_left.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        preset_position_left.IsChecked = true;
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.Center: {
                                    if (preset_position_middle.IsEnabled) {
                                        preset_position_middle.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        preset_position_middle.IsChecked = true;
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.Right: {
                                    if (preset_position_right.IsEnabled) {
                                        preset_position_right.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        preset_position_right.IsChecked = true;
                                    }
                                }
                                break;
                            // Preset slots P1 to P4 use rows 0 to 3 of m_PresetMixMap. Column 0 of
                            // each row is cast to CustomCircleImageButton and hidden after the
                            // preset is selected.
                            case (int)ProSDK.HotkeyType.P1: {
                                    if (preset_p1.IsEnabled) {
                                        preset_p1.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        preset_p1.IsChecked = true;
                                        CustomCircleImageButton delecteButton = (CustomCircleImageButton)m_PresetMixMap[0][0];
                                        delecteButton.Visibility = Visibility.Hidden;
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.P2: {
                                    if (preset_p2.IsEnabled) {
                                        preset_p2.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        preset_p2.IsChecked = true;
                                        CustomCircleImageButton delecteButton = (CustomCircleImageButton)m_PresetMixMap[1][0];
                                        delecteButton.Visibility = Visibility.Hidden;
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.P3: {
                                    if (preset_p3.IsEnabled) {
                                        preset_p3.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        preset_p3.IsChecked = true;
                                        CustomCircleImageButton delecteButton = (CustomCircleImageButton)m_PresetMixMap[2][0];
                                        delecteButton.Visibility = Visibility.Hidden;
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.P4: {
                                    if (preset_p4.IsEnabled) {
                                        preset_p4.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        preset_p4.IsChecked = true;
                                        CustomCircleImageButton delecteButton = (CustomCircleImageButton)m_PresetMixMap[3][0];
                                        delecteButton.Visibility = Visibility.Hidden;
                                    }
                                }
                                break;
                            // Opacity steps go through the slider Value, so its bindings and
                            // handlers carry the change on to PersonaTransparentLevel. No direct
                            // call is made here.
                            case (int)ProSDK.HotkeyType.AlphaAdd: {
                                    if (PersonaTransparentSlider.IsEnabled && PersonaTransparentSlider.Value < PersonaTransparentSlider.Maximum) {
                                        PersonaTransparentSlider.Value += PersonaTransparentSlider.TickFrequency;
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.AlphaMinus: {
                                    // Decrement is allowed only while Value is above 0, not
                                    // Minimum. A step from 0.5 with tick 1 lands on -0.5 before
                                    // the slider coerces it.
                                    if (PersonaTransparentSlider.IsEnabled && PersonaTransparentSlider.Value > 0) {

                                        PersonaTransparentSlider.Value -= PersonaTransparentSlider.TickFrequency;
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.HintsMode: {
                                    if (settings_mini_toolbar.IsEnabled) settings_mini_toolbar.IsChecked = !settings_mini_toolbar.IsChecked;
                                }
                                break;
                            // Annotation hotkeys act only when the annotation tool window exists.
                            // Undo, redo and delete execute the button's Command with its
                            // CommandParameter, as a click would.
                            case (int)ProSDK.HotkeyType.Undo: {
                                    if (app.m_annoTools != null && app.m_annoTools.anno_btn_funtion_undo.IsEnabled) {
                                        app.m_annoTools.anno_btn_funtion_undo.Command.Execute(app.m_annoTools.anno_btn_funtion_undo.CommandParameter);
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.Redo: {
                                    if (app.m_annoTools != null && app.m_annoTools.anno_btn_funtion_redo.IsEnabled) {
                                        app.m_annoTools.anno_btn_funtion_redo.Command.Execute(app.m_annoTools.anno_btn_funtion_redo.CommandParameter);
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.Delete: {
                                    if (app.m_annoTools != null && app.m_annoTools.anno_btn_funtion_delete.IsEnabled) {
                                        app.m_annoTools.anno_btn_funtion_delete.Command.Execute(app.m_annoTools.anno_btn_funtion_delete.CommandParameter);
                                    }
                                }
                                break;
                            // Tool selection hotkeys both raise Click and execute the Command, so
                            // Click handlers and the command binding each run once.
                            case (int)ProSDK.HotkeyType.Pencil: {
                                    if (app.m_annoTools != null && app.m_annoTools.anno_pencil_tool.IsEnabled) {
                                        app.m_annoTools.anno_pencil_tool.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        app.m_annoTools.anno_pencil_tool.Command.Execute(app.m_annoTools.anno_pencil_tool.CommandParameter);
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.Highlight: {
                                    if (app.m_annoTools != null && app.m_annoTools.anno_marker_tool.IsEnabled) {
                                        app.m_annoTools.anno_marker_tool.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        app.m_annoTools.anno_marker_tool.Command.Execute(app.m_annoTools.anno_marker_tool.CommandParameter);
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.Text: {
                                    if (app.m_annoTools != null && app.m_annoTools.anno_text_tool.IsEnabled) {
                                        app.m_annoTools.anno_text_tool.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        app.m_annoTools.anno_text_tool.Command.Execute(app.m_annoTools.anno_text_tool.CommandParameter);
                                    }
                                }
                                break;
                            case (int)ProSDK.HotkeyType.Color: {
                                    if (app.m_annoTools != null && app.m_annoTools.anno_color_tool.IsEnabled) {
                                        app.m_annoTools.anno_color_tool.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                        app.m_annoTools.anno_color_tool.Command.Execute(app.m_annoTools.anno_color_tool.CommandParameter);
                                    }
                                }
                                break;
                            // Hides the dark background and the three uploaded-image layers
                            // together; ShowScreen below makes the same four visible again. No
                            // null or enabled checks are made here.
                            case (int)ProSDK.HotkeyType.ClearScreen: {
                                    app.darkBackground.Visibility = Visibility.Hidden;
                                    app.currentUploadedImage.Visibility = Visibility.Hidden;
                                    app.tempUploadedImage.Visibility = Visibility.Hidden;
                                    app.newUploadedImage.Visibility = Visibility.Hidden;
                                }
                                break;
                            case (int)ProSDK.HotkeyType.ShowScreen: {
                                    app.darkBackground.Visibility = Visibility.Visible;
                                    app.currentUploadedImage.Visibility = Visibility.Visible;
                                    app.tempUploadedImage.Visibility = Visibility.Visible;
                                    app.newUploadedImage.Visibility = Visibility.Visible;
                                }
                                break;
                            // Selecting the cursor tool also keeps the cursor from restoring the
                            // main panel. MakeMainPanelTopAgain runs even when the annotation
                            // window does not exist.
                            case (int)ProSDK.HotkeyType.Cursor: {
                                    if (app.m_annoTools != null) {
                                        if (app.m_annoTools.anno_cursor_tool.IsEnabled) {
                                            app.m_annoTools.anno_cursor_tool.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                            app.m_annoTools.anno_cursor_tool.Command.Execute(app.m_annoTools.anno_cursor_tool.CommandParameter);
                                            app.m_annoTools.ViewModel.EnableRestoreMainPanel = false; // 取消按 cursor 可叫出主面板
                                        }
                                    }
                                    app.MakeMainPanelTopAgain();
                                }
                                break;
                        }

                        handled = true;
                        break;
                    }
                // Only complete removal and arrival events are processed. Other device-change
                // codes fall through and are still marked handled.
                case UsbNotification.WM_DEVICECHANGE: {
                        int hr = (int)wParam;
                        if (hr == UsbNotification.DBT_DEVICEREMOVALCOMPLETE || hr == UsbNotification.DBT_DEVICEARRIVAL) {
                            // The common broadcast header is read first to learn the device type,
                            // before lParam is read as the larger device-interface structure that
                            // only applies to interface notifications.
                            UsbNotification.DevBroadcastHdr devType = new UsbNotification.DevBroadcastHdr();
                            Marshal.PtrToStructure(lParam, devType);

                            if (devType.DeviceType == UsbNotification.DBT_DEVTYP_DEVICEINTERFACE) {
                                if (hr == UsbNotification.DBT_DEVICEARRIVAL) {

                                    // Arrival is queued with BeginInvoke so the camera list
                                    // refresh runs after this message returns, not inside the
                                    // window procedure.
                                    Dispatcher.BeginInvoke(new Action(() => {
                                        UpdateCameraListForArrivalInBackground(null);

                                    }), null);

                                }
                                else {

                                    UsbNotification.DevBroadcastDeviceInterface deviceInterface = new UsbNotification.DevBroadcastDeviceInterface();
                                    Marshal.PtrToStructure(lParam, deviceInterface);
                                    string deviceNameStr = deviceInterface.Name;
                                    bool isSelectedCamUnplugged = false;
                                    // Interface paths are '#'-separated. The text after "?\" in
                                    // the first part, followed by the second and third parts, is
                                    // rejoined with backslashes to form an instance id. For
                                    // example, \\?\USB#A#B#{guid} becomes USB\A\B. A path with
                                    // fewer than three parts skips the combo update and the
                                    // persona check.
                                    string[] deviceNames = deviceInterface.Name.Split('#');
                                    if (deviceNames.Length >= 3) {
                                        // If "?\" is absent, IndexOf gives -1 and the +2 makes
                                        // Substring drop only the first character.
                                        string deviceType = deviceNames[0].Substring(deviceNames[0].IndexOf(@"?\") + 2);
                                        string serialString = deviceNames[1];
                                        string stableString = deviceNames[2];
                                        deviceNameStr = deviceType + "\\" + serialString + "\\" + stableString;
                                        string deviceName = UsbNotification.GetFriendlyName(deviceNameStr, -1);

                                        var cameras = new List<string>();
                                        // Dispatcher.Invoke is synchronous, so cameras and
                                        // isSelectedCamUnplugged hold their updated values when
                                        // the code below reads them.
                                        this.Dispatcher.Invoke(new Action(() => {
                                            cameras = CameraComboBox.ItemsSource as List<string>;
                                            int removedIndex = CameraComboBox.Items.IndexOf(deviceName);
                                            if (removedIndex != -1) {
                                                int selectedIndex = CameraComboBox.SelectedIndex;
                                                cameras.Remove(deviceName);
                                                // An empty list is replaced with null so the combo
                                                // shows no items instead of an empty source.
                                                CameraComboBox.ItemsSource = cameras.Count > 0 ? cameras : null;
                                                // Selection moves to index 0 when the removed camera
                                                // was the selected one and others remain, or when
                                                // exactly one camera is left. For example, with
                                                // cameras [X, Y, Z], Y selected and Y unplugged, [X,
                                                // Z] remains and X is selected.
                                                if ((selectedIndex == removedIndex && cameras.Count > 0) || cameras.Count == 1) {
                                                    isSelectedCamUnplugged = true;
                                                    CameraComboBox.SelectedIndex = 0;
                                                }

                                            }
                                        }));

                                        // With no usable camera list, or an empty one, the persona
                                        // output is hidden.
                                        if (cameras == null || !(cameras.Count > 0)) {
                                            HidePersona();
                                        }
                                    }
                                    // When the selection changed, the list is refreshed right
                                    // away. Otherwise the removal refresh is queued to run after
                                    // this message returns.
                                    if (isSelectedCamUnplugged) {
                                        UpdateCameraList(true, false);
                                    }
                                    else {
                                        Dispatcher.BeginInvoke(new Action(() => {
                                            UpdateCameraListForRemovalInBackground(null);
                                        }), null);
                                    }
                                }

                            }

                        }
                    }
                    handled = true;
                    break;
                case WM_SYSCOMMAND: {
                        // Close from the system menu, title bar or Alt+F4 exits the whole app.
                        // Marking it handled stops default processing from closing only this
                        // window.
                        if (wParam.ToInt32() == SC_CLOSE) {
                            (System.Windows.Application.Current as App).ExitTheApp();
                            handled = true;
                        }
                        break;
                    }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        public void OnPropertyChanged(String propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Exact double comparison. A width equal to the stored one raises no change notification.
        /// </summary>
        public double MainpanelWidth {
            get { return _mainpanelWidth; }
            set {
                if (value == _mainpanelWidth) return;
                _mainpanelWidth = value;
                OnPropertyChanged("MainpanelWidth");
            }
        }

        /// <summary>
        /// Read-only to bindings. The backing field is changed only by code in this class.
        /// </summary>
        public int CurrentPresetsXIndex {
            get { return currentPresetsXIndex; }

        }

        /// <summary>
        /// No equality guard, so assigning the same text still raises a notification.
        /// </summary>
        public string UpdateVersionNotice {
            get { return updateVersionNotice; }
            set {
                updateVersionNotice = value;
                OnPropertyChanged("UpdateVersionNotice");
            }

        }

        /// <summary>
        /// When the license runs out, the trial notification is switched off, the info panel is
        /// resized and the product-info button is checked so that panel shows. Setting false only
        /// resizes and notifies.
        /// </summary>
        public bool LicenseIsOver {
            get { return licenseIsOver; }
            set {
                if (licenseIsOver == value) return;

                licenseIsOver = value;
                if (licenseIsOver) {

                    EnableLicenseNotification = false;
                }

                // The resize runs after EnableLicenseNotification may have changed, so the height
                // reflects both flags.
                UpdateInfoPanelHeight();

                if (licenseIsOver) btn_product_info.IsChecked = true;

                OnPropertyChanged("LicenseIsOver");
                
            }
        }

        /// <summary>
        /// Raises a notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool HasNewVersion {
            get { return hasNewVersion; }
            set {
                hasNewVersion = value;
                OnPropertyChanged("HasNewVersion");
            }
        }

        /// <summary>
        /// Guarded like InfoPanelHeight, so repeated equal heights cause no re-layout notification.
        /// </summary>
        public double InfoPanelRestHeight {
            get { return infoPanelRestHeight; }
            set {
                if (infoPanelRestHeight == value) return;

                infoPanelRestHeight = value;
                OnPropertyChanged("InfoPanelRestHeight");
            }
        }

        /// <summary>
        /// Leaving trial mode turns the notification off. That setter then leaves IsTrialLicense
        /// alone because it only writes it when turning on, so the pair cannot loop.
        /// </summary>
        public bool IsTrialLicense {
            get { return isTrialLicense; }
            set {
                if (isTrialLicense == value) return;
                isTrialLicense = value;
                if (!isTrialLicense) {

                    EnableLicenseNotification = false;
                }
                UpdateInfoPanelHeight();
                OnPropertyChanged("IsTrialLicense");
            }
        }


        /// <summary>
        /// Turning the notification on forces trial mode. Example: from trial false, notification
        /// false, setting this true stores true, sets IsTrialLicense true (whose setter resizes and
        /// notifies), then resizes again and notifies. Turning it off changes nothing else.
        /// </summary>
        public bool EnableLicenseNotification {
            get { return enableLicenseNotification; }
            set {
                if (enableLicenseNotification == value) return;

                enableLicenseNotification = value;
                if (enableLicenseNotification) {
                    IsTrialLicense = true;
                }
                UpdateInfoPanelHeight();
                OnPropertyChanged("EnableLicenseNotification");
            }
        }

        /// <summary>
        /// Guarded against equal values, unlike the version-notice properties above.
        /// </summary>
        public double InfoPanelHeight {
            get { return infoPanelHeight; }
            set {
                if (infoPanelHeight == value) return;
                infoPanelHeight = value;
                OnPropertyChanged("InfoPanelHeight");
            }

        }

        /// <summary>
        /// Switching between UE output and the live camera. Turning it on is refused while
        /// App.StopCam is set. The avatar control is disabled for the switch and enabled again only
        /// after the camera call returns.
        /// </summary>
        public bool ToggleUeBtnChecked {
            get { return toggleUeBtnChecked; }
            set {
                if (value && App.StopCam) return;

                if (toggleUeBtnChecked == value) return;

                IsShowAvatarEnable = false;

                toggleUeBtnChecked = value;
                // Bindings are notified before the side effects, so the checked state updates even
                // if the camera start or stop takes time.
                OnPropertyChanged("ToggleUeBtnChecked");


                // Runs before the camera change. Off the UI thread it is only queued, so it may
                // finish after the camera has switched.
                OnToggleUeBtnCheckValueChanged(value);
                if (value) {
                    StopLiveCamera();
                }
                else {
                    StartCamera(true);
                }

                IsShowAvatarEnable = true;
            }
        }

        /// <summary>
        /// Unguarded; every assignment notifies.
        /// </summary>
        public bool VideoUnCheckedEnable {
            get { return videoUnCheckedEnable; }
            set {
                videoUnCheckedEnable = value;
                OnPropertyChanged("VideoUnCheckedEnable");

            }
        }
        /// <summary>
        /// The first assignment only arms isStartTimer. After that, each switch to false disables
        /// the video button and restarts checkCameraTimer from zero, so repeated switches within
        /// its interval lead to a single tick.
        /// </summary>
        public bool VideoUnChecked {
            get { return videoUnChecked; }
            set {
                if (videoUnChecked == value) return;

                videoUnChecked = value;
                if (isStartTimer && !videoUnChecked) {
                    VideoUnCheckedEnable = false;
                    checkCameraTimer.Stop();
                    checkCameraTimer.Start();
                }
                isStartTimer = true;
                OnPropertyChanged("VideoUnChecked");


            }
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it reposts itself through BeginInvoke
        /// and returns at once, so the property changes later on the UI thread.
        /// </summary>
        private void EnableVideoOnOffButton(bool enabled) {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(() => EnableVideoOnOffButton(enabled)), null);
                return;
            }
            else VideoOnOffEnabled = enabled;

        }

        /// <summary>
        /// Equal values are ignored, so repeated enable calls raise no notification.
        /// </summary>
        public bool VideoOnOffEnabled {
            get { return videoOnOffEnabled; }
            set {
                if (videoOnOffEnabled == value) return;
                videoOnOffEnabled = value;
                OnPropertyChanged("VideoOnOffEnabled");
            }
        }

        /// <summary>
        /// Runs on the UI thread, reposting itself when needed. It shows the video hint only while
        /// the mini toolbar setting is checked, passes the flag to the desktop UE window, and
        /// reapplies the avatar adjustment from config on every call.
        /// </summary>
        private void OnToggleUeBtnCheckValueChanged(bool val) {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(() => OnToggleUeBtnCheckValueChanged(val)), null);
                return;
            }

            if (settings_mini_toolbar.IsChecked) {
                ShowVideosHint(val);
            }

            if (m_desktopUeWin != null) {
                //issue:反向顯示
                m_desktopUeWin.ToggleUeBtnChecked = !val;
                // Turning UE on while this window is minimized or maximized unregisters the global
                // hotkeys.
                if (val && WindowState != WindowState.Normal) {
                    UnregisterHotKey();
                }
            }

            Global.AppyAvatarAdjustment(GetAvatarAdjustmentFromConfig());
        }

        /// <summary>
        /// InvokeAsync queues the dialog call when not on the UI thread, so a caller on another
        /// thread does not wait for it.
        /// </summary>
        private void ShowVideosHint(bool isVisible) {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.InvokeAsync(new Action(() => {
                    m_desktopUeWin.ShowVideoHintDialog(isVisible);
                }));

            }
            else {
                m_desktopUeWin.ShowVideoHintDialog(isVisible);
            }
        }

        /// <summary>
        /// Backed directly by the EnableUeHints setting, with no field. UE feedback is sent to the
        /// live controller only on a real transition, while the setting is saved and a notification
        /// raised on every assignment.
        /// </summary>
        public bool ToggleHintBtnChecked {
            get {
                return Launcher.Properties.Settings.Default.EnableUeHints;
            }
            set {
                bool oldEnable = Launcher.Properties.Settings.Default.EnableUeHints;

                Launcher.Properties.Settings.Default.EnableUeHints = value;
                Launcher.Properties.Settings.Default.Save();

                if (oldEnable && !value) {
                    m_liveController.SetUeFeedback(false);
                }
                else if (!(oldEnable) && (value)) {
                    m_liveController.SetUeFeedback(true);
                }

                OnPropertyChanged("ToggleHintBtnChecked");
            }
        }

        /// <summary>
        /// The preset flags below have no equality guard, so each assignment notifies bound
        /// controls even when unchanged.
        /// </summary>
        public bool ToggleSavePresetBtnChecked {
            get { return toggleSavePresetBtnChecked; }
            set {
                toggleSavePresetBtnChecked = value;
                OnPropertyChanged("ToggleSavePresetBtnChecked");
            }
        }


        public bool DefaultPresetChecked {
            get { return defaultPresetChecked; }
            set {
                defaultPresetChecked = value;
                OnPropertyChanged("DefaultPresetChecked");
            }
        }

        public bool SittingPresetChecked {
            get { return sittingPresetChecked; }
            set {
                sittingPresetChecked = value;
                OnPropertyChanged("SittingPresetChecked");
            }
        }

        public bool StandingPresetChecked {
            get { return standingPresetChecked; }
            set {
                standingPresetChecked = value;
                OnPropertyChanged("StandingPresetChecked");
            }
        }

        public bool Custom1PresetChecked {
            get { return custom1PresetChecked; }
            set {
                custom1PresetChecked = value;
                OnPropertyChanged("Custom1PresetChecked");
            }
        }

        public bool Custom2PresetChecked {
            get { return custom2PresetChecked; }
            set {
                custom2PresetChecked = value;
                OnPropertyChanged("Custom2PresetChecked");
            }
        }

        public bool Custom3PresetChecked {
            get { return custom3PresetChecked; }
            set {
                custom3PresetChecked = value;
                OnPropertyChanged("Custom3PresetChecked");
            }
        }

        public bool Custom4PresetChecked {
            get { return custom4PresetChecked; }
            set {
                custom4PresetChecked = value;
                OnPropertyChanged("Custom4PresetChecked");
            }
        }


        /// <summary>
        /// Backed by the EnableMirroring setting. Unchanged values, and any assignment made while
        /// there is no live controller, return before saving, so the setting keeps its old value in
        /// that case.
        /// </summary>
        public bool IsMirrorUser {
            get {

                return Launcher.Properties.Settings.Default.EnableMirroring;
            }

            set {
                if (Launcher.Properties.Settings.Default.EnableMirroring == value) return;
                if (m_liveController == null) return;

                Launcher.Properties.Settings.Default.EnableMirroring = value;
                Launcher.Properties.Settings.Default.Save();

                m_liveController.SetMirror(Launcher.Properties.Settings.Default.EnableMirroring);

                OnPropertyChanged("IsMirrorUser");

            }

        }


        /// <summary>
        /// Level is saved and notified, then turned into a transparency effect value of 1 -
        /// level*85/100/100. For example, 0 gives 1.0, 50 gives 0.575 and 100 gives 0.15. A level
        /// at or below 0 while sepia or grayscale is checked saves the value but sends no effect.
        /// </summary>
        public int PersonaTransparentLevel {
            get { return personaTransparentLevel; }
            set {
                if (personaTransparentLevel != value) {
                    personaTransparentLevel = value;
                    Launcher.Properties.Settings.Default.ProTransparency = personaTransparentLevel;
                    Launcher.Properties.Settings.Default.Save();
                    OnPropertyChanged("PersonaTransparentLevel");
                    if ((personaTransparentLevel <= 0) && (EffectsSepiaSubMenuButton.IsChecked || EffectsGrayScaleSubMenuButton.IsChecked)) {
                        return;
                    }
                    else {
                        psy.WEffect effect = psy.WEffectsFactory.CreateTransparentEffect("Transparent"
                            , 1f - (value * 85 / 100f / 100f));

                        m_liveController.SetEffect(effect);
                    }

                }
            }

        }



        /// <summary>
        /// The stored value can be true only when the camera is running and reports auto gain
        /// support. Otherwise false is saved and the checkbox is disabled.
        /// </summary>
        public bool IsAutoGain {
            get {
                return Launcher.Properties.Settings.Default.EnableAutoGain;
            }
            set {
                bool hasNewEnable = false;

                if (m_liveController != null && m_liveController.IsRunning())
                {
                    hasNewEnable = m_liveController.HasAutoGainSupported();
                }

                var new_value = value & hasNewEnable;

                EnableGUIControl(CheckBoxEnableAutoGain, hasNewEnable);
                Launcher.Properties.Settings.Default.EnableAutoGain = new_value;
                Launcher.Properties.Settings.Default.Save();
                // With a running camera the requested value is applied, then the setting is
                // overwritten with what the camera reports, or with false if applying failed, and
                // saved again.
                if (m_liveController != null && m_liveController.IsRunning()) {
                    if (!m_liveController.SetCameraAutoGain(Launcher.Properties.Settings.Default.EnableAutoGain)) {
                        Launcher.Properties.Settings.Default.EnableAutoGain = false;
                    }
                    else {
                        Launcher.Properties.Settings.Default.EnableAutoGain = m_liveController.GetCameraAutoGain();
                    }
                    Launcher.Properties.Settings.Default.Save();
                }
                OnPropertyChanged("IsAutoGain");

            }

        }

        /// <summary>
        /// Same guard pattern as IsMirrorUser: no change and no save when the value is equal or the
        /// controller is missing.
        /// </summary>
        public bool IsAutoGE {
            get {
                return Launcher.Properties.Settings.Default.IsAutoGE;
            }
            set {

                if (Launcher.Properties.Settings.Default.IsAutoGE == value) return;
                if (m_liveController == null) return;

                Launcher.Properties.Settings.Default.IsAutoGE = value;
                Launcher.Properties.Settings.Default.Save();
                m_liveController?.SetAutoGE(Launcher.Properties.Settings.Default.IsAutoGE);
                OnPropertyChanged("IsAutoGE");

            }
        }

        /// <summary>
        /// Same pattern: saved and sent to the controller only when the value differs and a
        /// controller exists.
        /// </summary>
        public bool IsDisableChair {
            get {
                return Launcher.Properties.Settings.Default.IsDisableChair;
            }
            set {

                if (Launcher.Properties.Settings.Default.IsDisableChair == value) return;
                if (m_liveController == null) return;

                Launcher.Properties.Settings.Default.IsDisableChair = value;
                Launcher.Properties.Settings.Default.Save();
                m_liveController?.SetDisableChair(Launcher.Properties.Settings.Default.IsDisableChair);
                OnPropertyChanged("IsDisableChair");

            }

        }





        /// <summary>
        /// The live controller is called before saving, then the desktop UE window, then bindings
        /// are notified. The same value is also copied as an int into the Nx controller's UE frame
        /// rate.
        /// </summary>
        public uint FPS {
            get {
                return Launcher.Properties.Settings.Default.FPS;
            }
            set {


                m_liveController.SetFPS(value);
                Launcher.Properties.Settings.Default.FPS = value;
                Launcher.Properties.Settings.Default.Save();

                if (m_desktopUeWin != null) {
                    m_desktopUeWin.SetFPS(value);
                }

                OnPropertyChanged("FPS");
                m_nxLiveController.mUeFps = (int)value;

            }
        }

        /// <summary>
        /// Only saved and notified. Nothing here applies the recording frame rate.
        /// </summary>
        public uint RecordFPS {
            get {
                return Launcher.Properties.Settings.Default.RecordFPS;
            }
            set {



                Launcher.Properties.Settings.Default.RecordFPS = value;
                Launcher.Properties.Settings.Default.Save();

                OnPropertyChanged("RecordFPS");

            }
        }


        /// <summary>
        /// Maps the stored pixel height to an index: 360 to 1, 480 to 2, 720 to 3. Any other stored
        /// height reads as 2.
        /// </summary>
        public uint PersonaResolution {
            get {
                uint val = 2;
                if (Launcher.Properties.Settings.Default.PersonaResolution == 360)
                    val = 1;
                else if (Launcher.Properties.Settings.Default.PersonaResolution == 480)
                    val = 2;
                else if (Launcher.Properties.Settings.Default.PersonaResolution == 720)
                    val = 3;

                return val;
            }
            // Values other than 1, 2 or 3 leave the stored height unchanged but still save, notify
            // and restart the timer.
            set {
                if (value == 1)
                    Launcher.Properties.Settings.Default.PersonaResolution = 360;
                else if (value == 2)
                    Launcher.Properties.Settings.Default.PersonaResolution = 480;
                else if (value == 3)
                    Launcher.Properties.Settings.Default.PersonaResolution = 720;

                Launcher.Properties.Settings.Default.Save();

                OnPropertyChanged("PersonaResolution");

                // Stopping before starting resets the countdown, so several quick resolution
                // changes end in one camera restart.
                restartCameratimer.Stop();
                restartCameratimer.Start();


            }
        }

        /// <summary>
        /// Index 1 is 720 and index 2 is 1080. Any other stored height reads as 1, and other
        /// indexes leave the setting unchanged but still save and notify.
        /// </summary>
        public uint RecordResolution {
            get {
                uint val = 1;
                if (Launcher.Properties.Settings.Default.RecordResolution == 720)
                    val = 1;
                else if (Launcher.Properties.Settings.Default.RecordResolution == 1080)
                    val = 2;

                return val;
            }
            set {
                if (value == 1)
                    Launcher.Properties.Settings.Default.RecordResolution = 720;
                else if (value == 2)
                    Launcher.Properties.Settings.Default.RecordResolution = 1080;

                Launcher.Properties.Settings.Default.Save();

                OnPropertyChanged("RecordResolution");

            }
        }

        public List<string> LatencyList {
            get { return _latencyList; }
        }

        /// <summary>
        /// Read straight from the recording data manager each time, with no change notification.
        /// </summary>
        public List<string> DecoderList {
            get { return Launcher.Manager.RecordingDatasManager.DecoderList; }
        }

        public string LatencyName {
            get {
                return Launcher.Properties.Settings.Default.RecordOffset.ToString();
            }
            set {
                Launcher.Properties.Settings.Default.RecordOffset = Convert.ToDouble(value);
                Launcher.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Unguarded; every assignment notifies.
        /// </summary>
        public bool IsDecoderEnable {
            get {
                return isDecoderEnable;
            }
            set {
                isDecoderEnable = value;
                OnPropertyChanged("IsDecoderEnable");
            }
        }

        /// <summary>
        /// Unguarded; every assignment notifies, even with the same message.
        /// </summary>
        public string TestingMsg {
            get {
                return testingMsg;
            }
            set {
                testingMsg = value;
                OnPropertyChanged("TestingMsg");
            }
        }

    }
}
