/*
 * Starts, stops and restarts the live camera for the control panel window, and keeps the window's
 * layout, position and broadcast controls in step. A start request claims the _cameraStarting flag
 * and moves to a thread-pool thread. There it runs inside SyncedAction, a timed lock on syncObject
 * that the stop path also uses, picks a device, and calls the inner StartCamera, which steps the
 * requested resolution down until the device opens. App.IsUpgradeCase, App.ExitApp and App.StopCam
 * are checked before and during a start; StopCamera sets App.StopCam, and in this code
 * RestartCamera is what clears it. UI changes from worker threads go through the window's
 * Dispatcher.
 */
using Blue.Windows;
using CaptureSampleCore;
using LiveResources;
using Newtonsoft.Json;
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Properties;
using Settings = Launcher.Properties.Settings;
using Launcher.Studio.Common;
using Launcher.Studio.Views.SettingsViews;
using psy;
using StudioResources.UserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Setting this does more than store the flag. It refreshes AvatarModelPath from settings,
        /// sets ToggleUeBtnChecked to the opposite value, raises change notification, and always
        /// ends with OnOffAvatarUnity.
        /// </summary>
        public bool CameraStarted
        {
            get
            {
                return mCameraStarted;
            }
            set
            {
                mCameraStarted = value;
                AvatarModelPath = Settings.Default.AvatarModelPathPro;
                // ToggleUeBtnChecked therefore reads true while the camera is not marked started,
                // which SyncedAction relies on when it can't get its lock.
                ToggleUeBtnChecked = !value;
                OnPropertyChanged("CameraStarted");
                // The avatar is switched on only for a start with the avatar setting enabled and a
                // non-empty model path. The state-change handler is called directly, with the
                // checkbox as sender and null arguments.
                if (mCameraStarted && Settings.Default.IsShowAvatarPro && Settings.Default.AvatarModelPathPro != string.Empty)
                {
                    IsShowAvatar = Settings.Default.IsShowAvatarPro;
                    OnOffAvatar_StateChanged(mainmenu_avatar_on_off_check, null);
                }
                OnOffAvatarUnity();
            }
        }

        /// <summary>
        /// 启动摄像头
        /// </summary>
        /// <returns>是否成功</returns>
        private bool StartCamera(string selectedCameraName, bool isRetry)
        {
            // Opens one named camera and reports whether it started. On a first attempt it tries
            // the resolution from Settings.Default.PersonaResolution, and on failure falls back
            // from 1280x720 to RES_480 to RES_360, giving up after RES_360. A retry, or a null
            // name, goes straight to the controller's default size with _currRes set to RES_360.
            // Any blocking flag returns false before the UI is touched.
            if (App.IsUpgradeCase || App.ExitApp || App.StopCam)
            {
                return false;
            }
            bool success = false;
            try
            {
                // Disables the camera combo box while the camera opens; the finally block
                // re-enables it even when CameraManager throws.
                UpdateUICameraInitializingState(true);
                if (!isRetry && selectedCameraName != null)
                {
                    // The supported-resolution list is fetched only when the camera changes, so
                    // repeated starts of the same device reuse the cached _lstResCameraSupported.
                    if (!selectedCameraName.Equals(_currentCamera))
                    {
                        _lstResCameraSupported = new List<string>();
                        m_nxLiveController.GetCameraResolCaps(selectedCameraName, ref _lstResCameraSupported);
                        _currentCamera = selectedCameraName;
                    }
                    int width = 0, height = 0;
                    // Both branches map 360, 480 and 720 the same way, and here the flag is just
                    // cleared. Any other setting value leaves _currRes as it was from the previous
                    // start.
                    if (_isPersonaSizeChanged)
                    {
                        switch (Settings.Default.PersonaResolution)
                        {
                            case 360:
                                _currRes = RES_360;
                                break;
                            case 480:
                                _currRes = RES_480;
                                break;
                            case 720:
                                _currRes = "1280x720";
                                break;
                        }
                        _isPersonaSizeChanged = false;
                    }
                    else
                    {
                        switch (Settings.Default.PersonaResolution)
                        {
                            case 360:
                                _currRes = RES_360;
                                break;
                            case 480:
                                _currRes = RES_480;
                                break;
                            case 720:
                                _currRes = "1280x720";
                                break;
                        }
                    }

                    // Example: setting 720 and a device that rejects both 720p and 480p. 1280x720
                    // fails and _currRes becomes RES_480; that fails and it becomes RES_360; after
                    // that attempt the loop breaks whatever the result. If _lstResCameraSupported
                    // is null, width and height stay 0 and the controller is asked for 0x0.
                    while (!success)
                    {
                        GetCorrespondingResolution(_currRes, ref width, ref height);
                        success = CameraManager.StartCamera((System.Windows.Application.Current as App).m_liveController, selectedCameraName, width, height);
                        if (success || _currRes == RES_360 && !success)
                        {
                            break;
                        }
                        else
                        {
                            switch (_currRes)
                            {
                                case "1280x720":
                                    _currRes = RES_480;
                                    break;
                                case RES_480:
                                    _currRes = RES_360;
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    _currRes = RES_360;
                    success = CameraManager.StartCamera((System.Windows.Application.Current as App).m_liveController, selectedCameraName);
                }
            }
            catch (Exception ex)
            {
                (System.Windows.Application.Current as App).m_logger.Log(Severity.LOG_ERROR, string.Format("Exception in StartCamera function: {0}", ex.Message));
            }
            finally
            {
                UpdateUICameraInitializingState(false);
            }
            // FPS is applied only after a successful start, and only when this window's
            // m_liveController is set; it is read from the window, not from the App reference
            // passed to CameraManager above.
            if (success && m_liveController != null)
            {
                m_liveController.SetFPS(FPS);
            }
            if (success)
            {
                ShowPersona();
            }
            return success;
        }

        /// <summary>
        /// Turns a "WxH" string into width and height. When the exact string isn't in
        /// _lstResCameraSupported, it substitutes the closest supported size: the smallest height
        /// difference wins and ties go to the smallest width difference. Example: asking for
        /// 1280x720 with {"640x480","800x600","960x720"} gives 960x720; with {"640x480","800x600"}
        /// it gives 800x600 (120 off versus 240). A null list leaves the outputs untouched; an
        /// empty list gives the parsed request.
        /// </summary>
        void GetCorrespondingResolution(string inputRes, ref int width, ref int height)
        {
            if (_lstResCameraSupported != null)
            {
                string[] arr = inputRes.Split('x');
                width = Int32.Parse(arr[0]);
                height = Int32.Parse(arr[1]);
                if (!_lstResCameraSupported.Contains(inputRes))
                {
                    int newHeight = height;
                    int newWidth = width;
                    // Starting both differences at Int32.MaxValue lets the first listed entry be
                    // taken unless a later one beats it.
                    int heightDiff = Int32.MaxValue;
                    int widthDiff = Int32.MaxValue;
                    foreach (string res in _lstResCameraSupported)
                    {
                        string[] tmpArr = res.Split('x');
                        if (Math.Abs(Int32.Parse(tmpArr[1]) - height) < heightDiff ||
                            Math.Abs(Int32.Parse(tmpArr[1]) - height) == heightDiff && Math.Abs(Int32.Parse(tmpArr[0]) - width) < widthDiff)
                        {
                            newHeight = Int32.Parse(tmpArr[1]);
                            newWidth = Int32.Parse(tmpArr[0]);
                            heightDiff = Math.Abs(height - newHeight);
                            widthDiff = Math.Abs(width - newWidth);
                        }
                    }
                    width = newWidth;
                    height = newHeight;
                }
            }
        }

        /// <summary>
        /// 开启摄像头按钮
        /// </summary>
        public void StartCamera(bool isVideoButton = false)
        {
            // Public start request. It returns at once if a start is already in progress, then
            // does all device work on a thread-pool thread so the caller isn't blocked.
            // isVideoButton shortens every wait and turns off the repeat-until-connected
            // behaviour.
            if (App.IsUpgradeCase || App.ExitApp || App.StopCam)
            {
                return;
            }
            // _cameraStarting is checked and set under _queueCameraChangeLock so two overlapping
            // requests can't both start. It is cleared both after the work and in the finally
            // block, so an early return or a SyncedAction that never ran still frees it.
            lock (_queueCameraChangeLock) //这个点击处理中只允许一次修改摄像头状态
            {
                if (_cameraStarting)
                {
                    return;
                }
                _cameraStarting = true;
            }

            if (isVideoButton)
            {
                HidePersona();
            }
            string previousSelectedCameraName = String.Empty;
            // The stored camera name is read on the calling thread before the worker starts. It
            // later takes priority both in choosing the device and in the name recorded after
            // success.
            previousSelectedCameraName = Launcher.Studio.Common.Global.GetPreviousSelectedCameraName();

            string selected_camera = "";
            System.Threading.ThreadPool.QueueUserWorkItem(t =>
            {
                try
                {
                    if (App.IsUpgradeCase || App.ExitApp || App.StopCam)
                    {
                        return;
                    }
                    // The whole start runs inside SyncedAction, so it is serialised with
                    // StopCamera and StopLiveCamera through syncObject. If the lock can't be had
                    // within TimeoutMaxWait, none of this body runs.
                    SyncedAction(() =>
                    {
                        if (!this.Dispatcher.CheckAccess())
                        {
                            // The combo box must be read on the UI thread, so the worker blocks on
                            // Dispatcher.Invoke for it.
                            this.Dispatcher.Invoke(() => { selected_camera = GetSelectedCamera(); });
                        }
                        else
                        {
                            selected_camera = GetSelectedCamera();
                        }

                        if (App.IsUpgradeCase || App.ExitApp || App.StopCam)
                        {
                            return;
                        }
                        List<string> camera_list = null;
                        // Polls the device list every 100 ms. The counter is decremented before
                        // the test, so 3 gives two polls (about 200 ms) for the video button and
                        // 100 gives 99 polls (about 9.9 s) otherwise. The stored previous camera
                        // is chosen when it is in the list, otherwise the first device. If the
                        // list never fills, the combo box selection stands.
                        int camera_check_interval = 100;
                        int camera_check_timeout = isVideoButton ? 3 : 100;
                        while ((camera_check_timeout = camera_check_timeout - 1) > 0)
                        {
                            camera_list = m_liveController.GetCameraNames();
                            if (camera_list.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(previousSelectedCameraName) && camera_list.Contains(previousSelectedCameraName))
                                {
                                    selected_camera = previousSelectedCameraName;
                                }
                                else
                                {
                                    selected_camera = camera_list[0];
                                }

                                break;
                            }
                            System.Threading.Thread.Sleep(camera_check_interval);
                        }

                        bool success = false;
                        // With no name there is no attempt at all: success stays false and the
                        // code falls through to the UI reset and CheckNoCamera.
                        bool isReTry = !string.IsNullOrEmpty(selected_camera);
                        bool hasPopCameraErrorWin = false;

                        while (isReTry)
                        {
                            isReTry = false;

                            if (App.IsUpgradeCase || App.ExitApp || App.StopCam)
                            {
                                break;
                            }
                            success = StartCamera(selected_camera, false);
                            // Retry with other camera 
                            if (!success && this.UseLiveCamera)
                            {
                                if (camera_list != null && camera_list.Count > 0)
                                {
                                    // Fills the combo box with the found devices only if it is
                                    // empty or shows just the Lang.none placeholder, so an
                                    // existing list and selection are kept.
                                    var updating_camera_list = new Action(() =>
                                    {
                                        if (CameraComboBox.Items.Count <= 0 || Lang.none.Equals(CameraComboBox.Items[0] as string))
                                        {
                                            CameraComboBox.ItemsSource = camera_list;
                                            CameraComboBox.SelectedIndex = 0;
                                        }
                                    });
                                    if (!this.Dispatcher.CheckAccess())
                                    {
                                        this.Dispatcher.Invoke(updating_camera_list);
                                    }
                                    else
                                    {
                                        updating_camera_list();
                                    }
                                }
                                int error_code = 0;
                                CameraFamily cameraFamily = CameraFamily.CAMERA_FAMILY_OTHERS;
                                // An error code is queried only for cameras with a known family in
                                // _cameraFamilies. Other names keep 0 and take the
                                // startup-and-wait path.
                                if (!string.IsNullOrEmpty(selected_camera) && _cameraFamilies.TryGetValue(selected_camera, out cameraFamily))
                                {
                                    error_code = m_liveController.GetCameraErrorCode((int)cameraFamily);
                                }
                                bool retry_open_live_camera = false;
                                this.Dispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        // With a device error, the camera error wizard is shown.
                                        // If the controller is still not running afterwards and
                                        // the combo box now has a selection, a single retry with
                                        // isRetry true follows outside this Invoke; that retry
                                        // uses the controller's default size.
                                        if (error_code != 0 && !string.IsNullOrEmpty(selected_camera))
                                        {
                                            app.CloseOnBoardingPanel();
                                            app.ShowCameraErrorWizardMsgError(selected_camera, error_code, true);
                                            success = app.m_liveController.IsRunning();
                                            if (!app.m_liveController.IsRunning())
                                            {
                                                selected_camera = GetSelectedCamera();
                                                if (!String.IsNullOrEmpty(selected_camera))
                                                {
                                                    retry_open_live_camera = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without an error code, the app's startup routine
                                            // runs and the connection is polled on the UI thread
                                            // inside Invoke. The counter is decremented before the
                                            // test against zero, so 3 gives three checks (about
                                            // 300 ms) and 25 gives 25 (about 2.5 s), each followed
                                            // by a 100 ms sleep.
                                            app.StartupUE();
                                            int success_check_interval = 100;
                                            int success_check_timeout = isVideoButton ? 3 : 25;
                                            while (!success && !((success_check_timeout = success_check_timeout - 1) < 0))
                                            {
                                                success = app.m_liveController.IsConnected();
                                                System.Threading.Thread.Sleep(success_check_interval);
                                            }
                                            _cameraSuccess = success;
                                            if (!success)
                                            {
                                                // A failed connection repeats the whole loop for
                                                // non-button starts, after the 3 s pause below. The
                                                // error dialog is shown at most once per request,
                                                // tracked by hasPopCameraErrorWin.
                                                isReTry = !isVideoButton;
                                                if (!hasPopCameraErrorWin)
                                                {
                                                    app.CloseOnBoardingPanel();
                                                    hasPopCameraErrorWin = true;

                                                    // When IsNoShowLoadingWinForOpenVino and
                                                    // IsNeedInitializeOpenVino are both true, the user
                                                    // gets a message box and the application shuts down
                                                    // instead of seeing the normal error window.
                                                    if (Launcher.Studio.Common.CameraManager.IsNoShowLoadingWinForOpenVino
                                                        && Launcher.Studio.Common.CameraManager.IsNeedInitializeOpenVino())
                                                    {
                                                        StudioResources.UserControls.PresenterMessageBox.Show(this, Lang.CameraErrorWinTitle, Lang.CameraErrorWinTipsEx, Lang.OkayText, PresenterMessageBoxType.OK);
                                                        System.Windows.Application.Current.Shutdown();
                                                    }
                                                    else
                                                    {
                                                        ShowCameraErrorDialog();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        app.m_logger.Log(Severity.LOG_WARNING, string.Format("Exception in StartCamera with detail {0}", ex.Message));
                                    }
                                });

                                if (retry_open_live_camera)
                                {
                                    success = StartCamera(selected_camera, true);
                                }
                            }

                            #region 重试开启Camera检查超时
                            // isBreak, set outside this method, ends the retry loop at once,
                            // before the 3 s wait.
                            if (isBreak)
                            {
                                break;
                            }
                            if (isReTry)
                            {
                                System.Threading.Thread.Sleep(3 * 1000);
                            }
                            #endregion
                        }

                        // 关闭摄像头时候
                        this.Dispatcher.Invoke(() =>
                        {
                            // Runs after the loop whether or not the camera started: the check
                            // toggle is collapsed and the plain video toggle shown.
                            this.mainmenu_video_on_off_check.Visibility = Visibility.Collapsed;
                            this.mainmenu_video_on_off.Visibility = Visibility.Visible;
                        });
                        // 开启摄像头, 处理摄像头启动成功以后的操作
                        if (success)
                        {
                            if (!App.IsUpgradeCase && !App.ExitApp && !App.StopCam)
                            {
                                String actual_camera_name = "";
                                if (app.m_liveController != null)
                                {
                                    actual_camera_name = app.m_liveController.GetCameraName();
                                }

                                // previousSelectedCameraName
                                //  可能从其他Monitor发起的keyDown，存储的Mouse位置发生了变换，所以会出现当前屏幕有桌面UE, 但是camera却没有启动的情况
                                if (!String.IsNullOrEmpty(previousSelectedCameraName))
                                {
                                    // Whenever a stored name exists, it replaces the name the
                                    // controller reports.
                                    actual_camera_name = previousSelectedCameraName;
                                }
                                // Marks the connection up before the cloud event and the name
                                // hand-off; StopCamera sets it back to false.
                                m_nxLiveController.mUeConnected = true;
                                if (app.m_cloud != null)
                                {
                                    app.m_cloud.PostEvent(actual_camera_name, app.GetUuid());
                                }
                                // The name "unknown_camera" is never passed on to
                                // m_nxLiveController.
                                if (actual_camera_name != "unknown_camera" && app.m_nxLiveController != null)
                                {
                                    app.m_nxLiveController.SetCameraName(actual_camera_name);
                                }
                                IsAutoGain = Settings.Default.EnableAutoGain;
                                if (app.m_newControlPanel != null && app.m_liveController != null)
                                {
                                    // Mirror, auto gain/exposure and chair settings are copied
                                    // from the App's control panel instance onto the controller.
                                    // Multi-person support is evaluated only when
                                    // Settings.Default.UeDumpFilename is blank.
                                    app.m_liveController.SetMirror(app.m_newControlPanel.IsMirrorUser);
                                    app.m_liveController.SetAutoGE(app.m_newControlPanel.IsAutoGE);
                                    app.m_liveController.SetDisableChair(app.m_newControlPanel.IsDisableChair);
                                    if (String.IsNullOrWhiteSpace(Settings.Default.UeDumpFilename))
                                    {
                                        bool hasSupportMultiUser = HasSupportMultiUser(actual_camera_name);
                                        app.m_newControlPanel.EnableMultiPersonSupportControl(hasSupportMultiUser);
                                    }
                                }

                                // Storing the name goes through the SelectedCameraName setter,
                                // which also refreshes the FPS slider for depth cameras.
                                SelectedCameraName = actual_camera_name;
                                ShowPersona();
                                UpdateMicList(true);

                                // This applies when auto gain is enabled and the camera name
                                // matches one exact name or contains a fixed substring. The
                                // camera's own auto gain is then turned off 1.5 s later on a pool
                                // thread, so this worker doesn't wait.
                                if (IsAutoGain && app.m_nxLiveController != null && (SelectedCameraName == "Asus Xtion Live Pro" || (SelectedCameraName != null && SelectedCameraName.Contains("PrimeSense"))))
                                {
                                    System.Threading.ThreadPool.QueueUserWorkItem(anObj =>
                                    {
                                        System.Threading.Thread.Sleep(1500);
                                        app.m_liveController.SetCameraAutoGain(false);
                                    });
                                }
                            }
                        }

                        if (success && this.UseLiveCamera)
                        {
                            if (!App.IsUpgradeCase && !App.ExitApp && !App.StopCam)
                            {
                                if (m_liveController != null && app.m_liveController != null)
                                {
                                    string actual_camera_name = app.m_liveController.GetCameraName();
                                    var camera_list_ = m_liveController.GetCameraNames();
                                    // When no device was chosen but the controller reports a
                                    // running camera, the combo box is rebuilt from the device
                                    // list, or from that single name if the list is empty.
                                    // Otherwise it is rebuilt only if it holds nothing or only the
                                    // placeholder.
                                    if (string.IsNullOrEmpty(selected_camera) && !String.IsNullOrEmpty(actual_camera_name))
                                    {
                                        if (!(camera_list_.Count > 0))
                                        {
                                            camera_list_ = new List<string>() { actual_camera_name };
                                        }
                                        int index = camera_list.IndexOf(actual_camera_name);
                                        UpdateGUI(this.CameraComboBox, camera_list_, index);
                                    }
                                    else
                                    {
                                        var cameraCount = 0;
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            cameraCount = CameraComboBox.Items.Count;
                                            if (cameraCount == 1 && Lang.none.Equals(CameraComboBox.Items[0] as string))
                                            {
                                                cameraCount = 0;
                                            }
                                        });
                                        if (cameraCount <= 0)
                                        {
                                            int index = camera_list.IndexOf(actual_camera_name);
                                            UpdateGUI(this.CameraComboBox, camera_list_, index);
                                        }
                                    }
                                    // Whichever branch ran, the running camera is then selected in
                                    // the combo box.
                                    SetSelectedItem(CameraComboBox, actual_camera_name);
                                }
                            }
                        }

                        // Goes through the CameraStarted setter, so the avatar and toggle state
                        // follow the result.
                        CameraStarted = success;

                        lock (_queueCameraChangeLock) //这个点击处理中只允许一次修改摄像头状态
                        {
                            _cameraStarting = false;
                        }

                        // With no camera present, the video button is enabled and CheckNoCamera's
                        // popup stays up. Otherwise a non-button start passes CameraStarted to
                        // EnableVideoOnOffButton, and a button start leaves the button alone.
                        if (CheckNoCamera())
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                this.EnableVideoOnOffButton(true);
                            });
                            return;
                        }

                        if (!isVideoButton)
                        {
                            EnableVideoOnOffButton(this.CameraStarted);
                        }
                    });
                }
                finally
                {
                    lock (_queueCameraChangeLock) //这个点击处理中只允许一次修改摄像头状态
                    {
                        _cameraStarting = false;
                    }
                }
            });
        }

        /// <summary>
        /// Returns true, and shows the no-camera popup, only when the camera isn't started and the
        /// controller lists no devices. Avatars are switched off first. The popup is recreated only
        /// if none exists or the old one is hidden, so repeated calls don't stack windows. Its
        /// owner is found by window title, trying one title and then a second.
        /// </summary>
        private bool CheckNoCamera()
        {
            // if no live camera found, show error message
            if (!CameraStarted && !m_liveController.GetCameraNames().Any())
            {
                IsShowAvatars = IsShowAvatar = false;
                this.Dispatcher.Invoke(() =>
                {
                    if (noCameraFoundPopup == null || (noCameraFoundPopup != null && !noCameraFoundPopup.IsVisible))
                    {
                        noCameraFoundPopup = new NoCameraFoundPopup();
                        IntPtr p = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter Settings");
                        if (p != IntPtr.Zero)
                        {
                            new WindowInteropHelper(noCameraFoundPopup).Owner = p;
                        }

                        else
                        {
                            IntPtr p2 = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter ");
                            if (p2 != IntPtr.Zero)
                            {
                                new WindowInteropHelper(noCameraFoundPopup).Owner = p2;
                            }
                        }
                        noCameraFoundPopup.Show(Lang.No_Camera_Found, Lang.No_Camera_Found_Content, Lang.OkayText);
                        noCameraFoundPopup.Activate();
                    }
                });
                return true;
            }
            return false;
        }

        private void UpdateUICameraInitializingState(bool isInitializing)
        {
            // This is called from worker threads, so it re-posts itself with BeginInvoke and the
            // worker doesn't wait. The disable and enable posts keep their order in the dispatcher
            // queue.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => UpdateUICameraInitializingState(isInitializing)));
                return;
            }

            this.CameraComboBox.IsEnabled = !isInitializing;
        }

        private string SelectedCameraName
        {
            // Backed by the name stored through Global rather than by a field. Reads give null,
            // and writes are ignored, when the live camera isn't used.
            get
            {
                if (!this.UseLiveCamera)
                {
                    return null;
                }

                return Launcher.Studio.Common.Global.GetPreviousSelectedCameraName();
            }
            set
            {
                if (!this.UseLiveCamera)
                {
                    return;
                }

                Launcher.Studio.Common.Global.SaveSelectedCameraName(value);

                // Off the UI thread, the FPS refresh is posted unless isRefreshingCamera is set.
                // In that case one refresh is skipped and the flag is cleared, which pairs with
                // timer_Tick setting it before a restart.
                if (!this.Dispatcher.CheckAccess())
                {
                    if (!isRefreshingCamera)
                        this.Dispatcher.BeginInvoke(new Action(() => EnableFPSSetting()));
                    else
                        isRefreshingCamera = false;
                }
                else
                {
                    EnableFPSSetting();
                }

            }
        }

        /// <summary>
        /// 异步方式停止摄像头
        /// </summary>
        private void StopLiveCamera()
        {
            // Stops the device under the shared lock, then clears _cameraStopping so a later
            // StopCamera can run again. When StopCamera calls this inline it already holds
            // syncObject on the same thread; Monitor is re-entrant, so the nested lock succeeds at
            // once.
            SyncedAction(() =>
            {
                CameraManager.StopCamera(m_liveController);
            });
            lock (_queueCameraChangeLock) //这个点击处理中只允许一次修改摄像头状态
            {
                _cameraStopping = false;
            }

            // Avatar event handling is disabled only when the avatar was shown.
            if (IsShowAvatar)
            {
                AvatarHelper.DisableAvatarUnityEventHandle();
            }
        }

        /// <summary>
        /// 关闭摄像头按钮
        /// </summary>
        /// <param name="sync">是否异步执行</param>
        public void StopCamera(bool sync = false)
        {
            // When sync is true the stop runs inline; when false it runs on a pool thread.
            // App.StopCam is set even if a stop is already in progress, so every start request is
            // refused from here until the flag is cleared, as RestartCamera does.
            SyncedAction(() =>
            {
                lock (_queueCameraChangeLock) //这个点击处理中只允许一次修改摄像头状态
                {
                    App.StopCam = true;
                    if (_cameraStopping)
                    {
                        return;
                    }
                    _cameraStopping = true;
                }
                if (m_nxLiveController != null)
                {
                    // Clearing mUeConnected here undoes the true set after a successful start.
                    m_nxLiveController.mUeConnected = false;
                }
                if (sync)
                {
                    StopLiveCamera();
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(t =>
                    {
                        StopLiveCamera();
                    });
                }
            });
        }

        #region Helper Functions

        private void SyncedAction(Action doSomeCode)
        {
            // Runs the action while holding syncObject, waiting at most TimeoutMaxWait for it. On
            // timeout the action is dropped and a warning is logged. A pool thread then stops the
            // live camera after 50 ms if ToggleUeBtnChecked is true, which the CameraStarted
            // setter keeps as the opposite of the started state.
            if (System.Threading.Monitor.TryEnter(syncObject, TimeoutMaxWait))
            {
                try
                {
                    doSomeCode();
                }
                finally
                {
                    // Exit sits in finally so an exception thrown by the action can't leave
                    // syncObject held.
                    System.Threading.Monitor.Exit(syncObject);
                }
            }
            else
            {
                (System.Windows.Application.Current as App).m_logger.Log(Severity.LOG_WARNING, string.Format("Exception in SyncedAction function: cannot acquire the lock!"));
                System.Threading.ThreadPool.QueueUserWorkItem(t =>
                {
                    if (ToggleUeBtnChecked)
                    {
                        System.Threading.Thread.Sleep(50);

                        StopLiveCamera();
                    }
                });
            }
        }
        #endregion

        private void UE_FeedbackEnded()
        {
            // Feedback start and end only flip the hint toggle; no other state changes.
            ToggleHintBtnChecked = false;
        }

        private void UE_FeedbackStarted()
        {
            ToggleHintBtnChecked = true;
        }

        private void m_nxLiveController_SignalBroadcastEnded()
        {
            // The event may arrive on a non-UI thread, so the handler re-posts itself to the
            // Dispatcher and returns; the body then runs on the UI thread. The handlers below use
            // the same pattern.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => m_nxLiveController_SignalBroadcastEnded()));
                return;
            }

            StreamQuestionMark.Visibility = Visibility.Visible;
            MeetingInfo.Visibility = Visibility.Collapsed;
            StopRecordStreamUI();
        }

        private void meetingSelector_BeforeCountdown()
        {
            // Disables the stream toggle; the broadcast-started handler below enables it again.
            toggle_stream_btn.IsEnabled = false;
        }

        private void m_nxLiveController_SignalBroadcastStarted(string obj)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => m_nxLiveController_SignalBroadcastStarted(obj)));
                return;
            }

            StartRecordStreamUI(StreamExpander, "Streaming");
            StreamQuestionMark.Visibility = Visibility.Hidden;
            toggle_stream_btn.IsChecked = true;
            toggle_stream_btn.IsEnabled = true;
        }

        private void m_nxLiveController_SignalBroadcastError(string err)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => m_nxLiveController_SignalBroadcastError(err)));
                return;
            }
            // The modal error box blocks until it is closed; then the broadcast is treated as
            // ended, so the stream UI is reset.
            FlatMessageBox msgbox = new FlatMessageBox(null, "#B48186", "#B42C39", "Broadcasting Error", err, FlatMessageBox.MessageType.MB_YESNO);
            msgbox.ShowDialog();
            m_nxLiveController_SignalBroadcastEnded();
        }

        private void m_nxLiveController_SignalAudioInputError(string err)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => m_nxLiveController_SignalAudioInputError(err)));
                return;
            }
            ShowMessageBoxEventArgs e = null;
            // The audio error is passed on only when ShowMessageBoxEvent has subscribers;
            // otherwise it is dropped.
            if (ShowMessageBoxEvent != null)
            {
                e = new ShowMessageBoxEventArgs(nxUserNotificationKind.kAudioInputError, err);
                ShowMessageBoxEvent(this, e);
            }
        }
        #region 私有方法

        private void UpdateInfoPanelHeight()
        {
            // The height is built in steps. A trial license starts from MAIN_MENU_HEIGHT, any
            // other license from MAIN_MENU_HEIGHT minus the license notification height, plus 12
            // when a new version exists. An expired license adds INFO_MENUS_HEIGHT; otherwise a
            // trial with notifications off subtracts LICENSE_PANEL_HEIGHT. Example: trial, no new
            // version, not expired, notifications off gives MAIN_MENU_HEIGHT -
            // LICENSE_PANEL_HEIGHT. The rest height then subtracts the support-centre height, plus
            // 50 more when expired.
            int mainMenuHeight = IsTrialLicense ? MAIN_MENU_HEIGHT : MAIN_MENU_HEIGHT - App.INFO_PANEL_HEIGHT_FOR_LICENSE_NOTIFICATION;
            if (HasNewVersion)
                mainMenuHeight += 12;

            if (LicenseIsOver)
            {
                InfoPanelHeight = mainMenuHeight + App.INFO_MENUS_HEIGHT;
            }
            else
            {
                InfoPanelHeight = EnableLicenseNotification || !IsTrialLicense ? mainMenuHeight : mainMenuHeight - LICENSE_PANEL_HEIGHT;
            }

            if (LicenseIsOver)
            {
                InfoPanelRestHeight = InfoPanelHeight - App.INFO_PANEL_SUPPORT_CENTER_HEIGHT - 50;
            }
            else
            {
                InfoPanelRestHeight = InfoPanelHeight - App.INFO_PANEL_SUPPORT_CENTER_HEIGHT;
            }
        }

        private void ControlPanelLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Makes the window stick to screen edges while it moves, with App.MAINPANEL_GAP as
                // its gap. It does not stick to other windows or on resize.
                this._stickyWindow = new StickyWindow(this);
                //Support Sticky window
                this._stickyWindow.StickToScreen = true;
                this._stickyWindow.StickToOther = false;
                this._stickyWindow.StickOnResize = false;
                this._stickyWindow.StickOnMove = true;
                this._stickyWindow.StickGap = App.MAINPANEL_GAP;

                // Places the panel on the screen under the mouse. The left edge goes at the
                // working area's left minus MAINPANEL_PADDING, and the window is centred
                // vertically, with pixel values divided by the scale M11, floored at 1. Example:
                // working-area top 0, height 1080, scale 1.5 and window height 400 give 720 units
                // of height and Top = (720 - 400) / 2 = 160.
                var mouse = System.Windows.Forms.Control.MousePosition;
                var screen = Screen.FromPoint(mouse);

                App app = (System.Windows.Application.Current as App);
                app.GetTransformMatrix(this);
                double matchRes = app.CurrentMatrix.M11;
                if (matchRes < 1)
                    matchRes = 1;
                this.Left = screen.WorkingArea.Left / matchRes - MAINPANEL_PADDING;
                this.Top = screen.WorkingArea.Top / matchRes + (screen.WorkingArea.Height / matchRes - this.Height) / 2;

                // With a meeting id already set, broadcasting is prepared and the meeting info and
                // event work start on pool threads before the countdown event fires.
                if (m_meetingId != null)
                {
                    m_nxLiveController.PrepareToBroadcast();
                    String mic_ = "";
                    m_nxLiveController.GetCurrentMic(ref mic_);

                    System.Threading.ThreadPool.QueueUserWorkItem(meetingSelector.SetLiveInfoThread, m_meetingId);
                    String url = "";
                    m_nxLiveController.GetViewerURL(ref url);
                    meetingSelector._currentEventURL = url;
                    meetingSelector.FireBeforeCountdownEvent();
                    System.Threading.ThreadPool.QueueUserWorkItem(meetingSelector.StartEventWorker, true);
                }

                IsAutoGain = Launcher.Properties.Settings.Default.EnableAutoGain;

                UpdateInfoPanelHeight();

                //检查相机是否可用以及相机视频质量
                EnableFPSSetting();
                _previousPoint = Mouse.GetPosition(this);
                _isFullyLoaded = true;
                // restartCameratimer is created but not started here; its tick handler stops it,
                // so each Start gives one restart 500 ms later. checkCameraTimer is stopped right
                // away and, despite AutoReset, stops itself on its first elapse.
                restartCameratimer = new System.Windows.Threading.DispatcherTimer();
                restartCameratimer.Interval = TimeSpan.FromMilliseconds(500);
                restartCameratimer.Tick += timer_Tick;
                checkCameraTimer = new System.Timers.Timer(500);
                checkCameraTimer.Elapsed += checkCameraTimer_Elapsed;
                checkCameraTimer.AutoReset = true;
                checkCameraTimer.Stop();

                Launcher.Studio.Common.Global.SetTitleWindowStyle();

                // -1 means no saved position. A saved position is used only if its left edge lies
                // strictly inside some screen's working area horizontally; top isn't checked.
                // Otherwise both the position and the settings are reset to 0,0.
                if (Launcher.Properties.Settings.Default.ProWinLeft != -1 && Launcher.Properties.Settings.Default.ProWinTop != -1)
                {
                    bool screenIsExist = false;
                    foreach (Screen screenValue in Screen.AllScreens)
                    {
                        if (Launcher.Properties.Settings.Default.ProWinLeft > screenValue.WorkingArea.Left
                            && Launcher.Properties.Settings.Default.ProWinLeft < screenValue.WorkingArea.Right)
                        {
                            screenIsExist = true;
                            break;
                        }
                    }
                    if (screenIsExist)
                    {
                        Left = Launcher.Properties.Settings.Default.ProWinLeft;
                        Top = Launcher.Properties.Settings.Default.ProWinTop;
                    }
                    else
                    {
                        Launcher.Properties.Settings.Default.ProWinLeft = 0;
                        Left = 0;
                        Launcher.Properties.Settings.Default.ProWinTop = 0;
                        Top = 0;
                    }
                }
                PersonaTransparentSlider.Value = Launcher.Properties.Settings.Default.ProTransparency;
                EffectsSepiaSubMenuButton.IsChecked = Launcher.Properties.Settings.Default.ProSepia;
                if (EffectsSepiaSubMenuButton.IsChecked == true)
                {
                    this.setSepiaValue(EffectsSepiaSubMenuButton.IsChecked);
                }
                EffectsGrayScaleSubMenuButton.IsChecked = Launcher.Properties.Settings.Default.ProScale;
                if (EffectsGrayScaleSubMenuButton.IsChecked == true)
                {
                    this.setGrayScale(EffectsGrayScaleSubMenuButton.IsChecked);
                }
                if (m_desktopUeWin != null)
                {
                    m_desktopUeWin.ShowBackground = Launcher.Properties.Settings.Default.ProShowBackground;
                }
                // Set last, so an exception anywhere above, which the empty catch swallows, leaves
                // it false and ControlPanel_LocationChanged won't save the position.
                m_isRenderSuccess = true;
            }
            catch (Exception)
            {

            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes it one-shot. The restart runs on a task because it
            // blocks on Dispatcher.Invoke and on the stop. isRefreshingCamera tells the
            // SelectedCameraName setter to skip one FPS refresh.
            restartCameratimer.Stop();
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                isRefreshingCamera = true;
                RestartCamera();
            });
        }

        private void checkCameraTimer_Elapsed(object sender, EventArgs e)
        {
            // System.Timers raises Elapsed on a pool thread, so the check runs through
            // Dispatcher.Invoke. The error dialog appears only if the camera still isn't started
            // and the video wasn't turned off; the flags are reset either way.
            checkCameraTimer.Stop();
            this.Dispatcher.Invoke(() =>
            {
                if (!CameraStarted && !VideoUnChecked)
                {
                    ShowCameraErrorDialog();
                }
            });
            this.isStartTimer = false;
            VideoUnChecked = true;
            VideoUnCheckedEnable = true;
        }

        private void ShowCameraErrorDialog()
        {
            // The no-camera popup takes priority: the camera error window appears only when
            // CheckNoCamera finds devices or a started camera. Only one error window is kept; a
            // new one is made when none exists or the last one is hidden.
            if (!CheckNoCamera())
            {
                if (win == null || (win != null && !win.IsVisible))
                {
                    IsShowAvatars = IsShowAvatar = false;
                    win = new Studio.Views.SettingsViews.CameraErrorWin();
                    IntPtr p = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter ");
                    if (p != IntPtr.Zero)
                    {
                        new WindowInteropHelper(win).Owner = p;
                    }
                    win.Show();
                    win.Activate();
                }
            }
        }

        private void EnableFPSSetting()
        {
            // Only depth cameras change the FPS slider, capping it at 30 with labels from 15 to
            // 30; for other cameras the slider is left as it is.
            if (IsDepthCamera(SelectedCameraName))
            {
                FpsSlider.Maximum = 30;
                FPSLevel1.Text = "15";
                FPSLevel2.Text = "20";
                FPSLevel3.Text = "25";
                FPSLevel4.Text = "30";
                aballoonTextFPS.Text = Lang.videoQualityDisabledAttentionFor3DCam;
                aballoonTextFPS.Height = 49;
            }
        }

        private void ControlPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CheckBound(e.NewSize.Width);
        }

        private double GetTopGap()
        {
            // The allowance above the window is App.TOP_GAP_ALIGNMENT + 3 normally, and the
            // license notification height when the high submenu is shown.
            double gap = 0;
            if (!mIsHighSubMenu)
            {
                gap += App.TOP_GAP_ALIGNMENT + 3;
            }
            else
            {
                gap += App.INFO_PANEL_HEIGHT_FOR_LICENSE_NOTIFICATION;
            }

            return gap;
        }

        private void ControlPanel_LocationChanged(object sender, EventArgs e)
        {
            App app = (System.Windows.Application.Current as App);

            // Keeps the window from rising above a top limit. At scale 1.0 the limit is the screen
            // bounds top, 50 lower when the settings menu is visible. Otherwise it is the
            // working-area top plus 50 divided by the ratio of the app scale to the screen scale.
            // Top is then clamped so Top + gap is not above the limit; for example, a limit of 0
            // and a gap of 30 pull Top from -40 up to -30.
            Screen screen = App.GetScreen(this);
            int top = 0;
            if (app.CurrentMatrix.M11 == 1.0)
            {
                top = screen.Bounds.Top;
                if (SettingsMenu.Visibility == System.Windows.Visibility.Visible)
                {
                    top += 50;
                }
            }
            else
            {
                double ratio = app.CurrentMatrix.M11 / app.GetScaleValueOfScreen(screen);
                top = (int)(screen.WorkingArea.Top + (SettingsMenu.Visibility == System.Windows.Visibility.Visible ? 50 : 0) / ratio);
            }
            double gap = GetTopGap();
            if (EnableLicenseNotification)
            {
                gap += LICENSE_PANEL_HEIGHT;
            }
            if (Top + gap < top)
            {
                Top = top - gap;
            }
            if (app.m_annoTools != null && !AnnotationTools.HadMoving)
            {
                app.m_annoTools.CorrectDisplayPosition();
            }
            // Once loading has completed, the position is written to settings and saved on every
            // move.
            if (m_isRenderSuccess == true)
            {
                Launcher.Properties.Settings.Default.ProWinLeft = this.Left;
                Launcher.Properties.Settings.Default.ProWinTop = this.Top;
                Launcher.Properties.Settings.Default.Save();
            }
        }

        private void CheckBound(double newWidth)
        {
            // Applies the same vertical clamp as ControlPanel_LocationChanged, without the
            // settings-menu offset. It then clamps horizontally: the right edge is the screen
            // bounds' right divided by the ratio on secondary screens, or by the app scale on the
            // primary screen.
            Screen screen = App.GetScreen(this);

            App app = (System.Windows.Application.Current as App);
            double left = screen.Bounds.Left;
            double ratio = app.CurrentMatrix.M11 / app.GetScaleValueOfScreen(screen);
            left /= ratio;
            int top = 0;
            if (app.CurrentMatrix.M11 == 1.0)
            {
                top = screen.Bounds.Top;
            }
            else
            {
                top = (int)(screen.WorkingArea.Top / ratio);
            }
            double gap = GetTopGap();
            if (EnableLicenseNotification)
            {
                gap += LICENSE_PANEL_HEIGHT;
            }
            if (Top + gap < top)
            {
                Top = top - gap;
            }

            double right = screen.Bounds.Right;
            if (!screen.Primary)
            {
                right /= ratio;
            }
            else
            {
                right /= app.CurrentMatrix.M11;
            }
            // The allowed overhang is App.SUBMENU_ARROW_WIDTH while no submenu shows and
            // MAINPANEL_PADDING while one does. Example: right 1920, width 400 and overhang 20:
            // Left 1600 gives 1980 > 1920, so Left becomes 1540.
            if (!mIsSubMenuShow)
            {
                if (this.Left + newWidth - App.SUBMENU_ARROW_WIDTH > right)
                {
                    this.Left = right - newWidth + App.SUBMENU_ARROW_WIDTH;
                }
            }
            else
            {
                if (this.Left + newWidth - MAINPANEL_PADDING > right)
                {
                    this.Left = right - newWidth + MAINPANEL_PADDING;
                }
            }
        }

        #endregion

        #region  背景worker

        private void InitBackgroundWorker()
        {
            // Wires the animation worker's work, progress and completion handlers. Progress
            // reporting must be on for ProgressChanged to fire.
            _animationWorker = new BackgroundWorker();
            _animationWorker.WorkerReportsProgress = true;
            _animationWorker.DoWork += Animation_DoWork;
            _animationWorker.ProgressChanged += Animation_ProgressChanged;
            _animationWorker.RunWorkerCompleted += Animation_Completed;
        }

        private bool UseLiveCamera
        {
            get
            {
                // Read from the App on every access, so a change there takes effect at once.
                return ((System.Windows.Application.Current as App).m_useLiveCamera);
            }
        }
        #endregion

        private void RestartCamera()
        {
            // The slider check must run on the UI thread. A slider that is enabled and between its
            // ends marks the persona size as changed, and the next non-retry start clears that
            // flag.
            this.Dispatcher.Invoke(() =>
            {
                if (UEslider.Value != 0 && UEslider.Value != UEslider.Maximum && UEslider.IsEnabled)
                {
                    _isPersonaSizeChanged = true;
                }
            });
            // A running camera is stopped inline, so the stop finishes before the start.
            // App.StopCam, set by that stop, is then cleared so StartCamera isn't refused.
            if (app.m_liveController.IsRunning())
            {
                StopCamera(true);
            }

            App.StopCam = false;
            StartCamera();
        }

        private void ReenumerateCameras(int waitOtherThread = 0)
        {
            // Waits for the given delay, queues the camera enumeration on the pool, then blocks
            // the caller for MID_PC_GRADE milliseconds.
            System.Threading.Thread.Sleep(waitOtherThread);
            System.Threading.ThreadPool.QueueUserWorkItem(EnumerateCamerasInBackground);
            System.Threading.Thread.Sleep(MID_PC_GRADE);
        }
    }
}
