/*
 * Backs the audio/video settings screen as one shared instance. It (re)creates the app's live
 * camera controller and broadcast controller, lists cameras and microphones, and exposes the
 * chosen devices, frame rates, resolutions, recording codec and persona effects as bindable
 * properties saved to application settings. Choosing a camera, changing persona resolution, or a
 * USB device arriving or leaving all lead to the camera being stopped and restarted, and each such
 * restart holds _cameraStateLock so only one runs at a time. Frames from the controller arrive
 * through event handlers and are published through PreviewFrame and FrameUpdated. Short
 * DispatcherTimers delay the resolution restart and the camera and audio error popups, and
 * DisposeInstance waits for a running camera start thread before stopping the camera.
 */
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Views.HomePage;
using Launcher.Studio.Views.SettingsViews;
using LiveResources;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using NuvixaLive;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Settings = Launcher.Properties.Settings;

namespace Launcher.Studio.ViewModels.SettingsViewModels
{
    /// <summary>
    /// Instances come only from Instance, since the constructor is private; the constructor
    /// replaces the app's live controller, so each new instance rebuilds the camera pipeline.
    /// </summary>
    public class AudioVideoViewModel : ObservableObject
    {
        /// <summary>
        /// Effect names passed to psy.WEffectsFactory: SetGrayScale and SetNoEffect choose between
        /// the black-and-white and no-effect names, and SetTransparentLevel uses the transparent
        /// name.
        /// </summary>
        public const string NO_EFFECT = "No Effect";
        public const string TRANSPARENT_EFFECT = "Transparent";
        public const string BLACKANDWHITE_EFFECT = "Black and White";
        public const string SEPIA_EFFECT = "Sepia";

        /// <summary>
        /// Serializes the camera stop/start sequences in timer_Tick, UpdateCameraList and the
        /// CameraName start thread, so a stop from one cannot interleave with a start from another.
        /// </summary>
        private object _cameraStateLock = new object();
        private System.Windows.Window _settingsWindow;
        private HwndSource _source;
        /// <summary>
        /// Placeholder shown when no live frame is available; PreviewFrame compares against this
        /// exact instance to derive IsCameraEnable.
        /// </summary>
        private BitmapSource _noFrameBitmap;

        private const int RETRY_TIMES_TO_UPDATE_CAMERA_LIST_WHEN_HAVING_EVENT = 5;
        private int count = 0;

        private NoCameraFoundPopup noCameraFoundPopup;
        private CameraErrorWin win;

        /// <summary>
        /// Three one-shot 500 ms timers. Each tick handler stops its own timer first, and callers
        /// use Stop then Start, so repeated requests within 500 ms collapse into one tick. timer
        /// restarts the camera after a resolution change, cameraTimer shows the camera error, and
        /// popErrorTimer shows the recording audio error.
        /// </summary>
        private DispatcherTimer timer;
        private DispatcherTimer cameraTimer;
        private DispatcherTimer popErrorTimer;

        private BitmapSource _previewFrame;
        private List<string> _cameraNameList;
        private string _cameraName;
        private List<string> _micNameList;

        private DateTime dt = DateTime.Now;

        private bool _isShowBackground = false;
        private bool isStartingCamera = false;
        /// <summary>
        /// Static so DisposeInstance can join it; the CameraName setter starts a new thread only
        /// when this one is null or has finished.
        /// </summary>
        public static Thread startCameraThread;
        /// <summary>
        /// Set when a start thread begins and cleared once that thread schedules its first error
        /// popup, so one start thread shows at most one popup.
        /// </summary>
        private bool shouldPopup = false;

        /// <summary>
        /// Tears down any existing live controller, builds a fresh one from settings, makes sure
        /// the broadcast controller exists, wires the commands, triggers a camera enumeration and
        /// prepares the timers.
        /// </summary>
        private AudioVideoViewModel()
        {
            _noFrameBitmap = new BitmapImage(new Uri("pack://application:,,,/StudioResources;component/Images/Settings/NoFrame.png"));
            PreviewFrame = _noFrameBitmap;
            // isDisposingInstance is static, so a previous DisposeInstance may have left it true;
            // clearing it here lets this instance's start loop run.
            isDisposingInstance = false;

            App app = System.Windows.Application.Current as App;

            // The old controller's camera is stopped and the controller reset before it is
            // replaced, releasing the device for the new controller.
            if (app.m_liveController != null)
            {
                CameraManager.StopCamera(app.m_liveController);
                app.m_liveController.Reset();
                app.m_liveController = null;
            }


            // An empty dump filename marks live-camera mode; the same filename is then handed to
            // the new controller's constructor either way.
            app.m_useLiveCamera = String.IsNullOrEmpty(Settings.Default.UeDumpFilename);

            app.m_liveController = new psy.WLiveController(Settings.Default.UeDumpFilename);
            app.m_liveController.Init(psy.AppType.Live);
            app.m_liveController.InitializeAvatarHelper();
            AvatarHelper.RunAvatarUnity();

            // The segmentation cache directory is passed on only when CameraManager reports that
            // it is needed.
            if (CameraManager.IsNeedToSetOpenVinoCacheDir())
            {
                app.m_liveController.SetPsySegCacheDir(CameraManager.PsySegCacheDir);
            }

            // DisposeInstance calls Cleanup on the broadcast controller but does not clear the
            // field, so a later instance finds it set. Attaching the App handlers only at creation
            // keeps each signal from reaching App several times.
            if (app.m_nxLiveController == null)
            {
                app.m_nxLiveController = new NuvixaLive.NuvixaLiveController();
                app.m_nxLiveControllerLoaded = true;

                app.m_nxLiveController.SignalBroadcastStarted += app.SignalBroadcastStarted;
                app.m_nxLiveController.SignalBroadcastEnded += app.SignalBroadcastEnded;
                app.m_nxLiveController.SignalBroadcastError += app.SignalBroadcastError;
                app.m_nxLiveController.SignalUploadProgress += app.SignalUploadProgress;
                app.m_nxLiveController.SignalUploadSuccess += app.SignalUploadSuccess;
                app.m_nxLiveController.SignalSaveSuccess += app.SignalSaveSuccess;
                app.m_nxLiveController.SignalUploadError += app.SignalUploadError;
                app.m_nxLiveController.SignalDesktopOverlayOpen += app.SignalDesktopOverlayOpen;
                app.m_nxLiveController.SignalSubtilesHasValue += app.SignalSubtitlesHasValue;
                app.m_nxLiveController.SignalUpdateRecordingTime += app.SignalUpdateRecordingTimeHandler;
                app.m_nxLiveController.SignalNoDiskSpaceError += app.SignalNoDiskSpaceErrorHandler;
            }

            OpenAudioVideosSettingCommand = new DelegateCommand<object>(OnCommand_OpenAudioVideosSetting);
            CloseAudioVideosSettingCommand = new DelegateCommand<object>(OnCommand_CloseAudioVideosSettingCommand);
            OpenSytemSettingCommand = new DelegateCommand(OnCommand_OpenSystemSetting);

            PreviewFrame = _noFrameBitmap;

            // Enumerates once up front; GetCameraNames later reads the result of this enumeration.
            if (app.m_liveController != null)
            {
                app.m_liveController.EnumerateCameras();
            }

            // Created on the constructing thread, so their ticks run on that thread's dispatcher.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += new EventHandler(timer_Tick);

            cameraTimer = new DispatcherTimer();
            cameraTimer.Interval = TimeSpan.FromMilliseconds(500);
            cameraTimer.Tick += new EventHandler(cameraTimer_Tick);

            popErrorTimer = new DispatcherTimer();
            popErrorTimer.Interval = TimeSpan.FromMilliseconds(500);
            popErrorTimer.Tick += new EventHandler(popErrorTimer_Tick);
        }

        /// <summary>
        /// Pauses the caller for waitOtherThread ms, queues EnumerateCameras on the thread pool,
        /// then pauses 20 ms more to give that work a head start. It does not wait for the
        /// enumeration to finish, so a following GetCameraNames may still see the previous list.
        /// </summary>
        private void ReenumerateCameras(int waitOtherThread = 0)
        {
            Thread.Sleep(waitOtherThread);
            ThreadPool.QueueUserWorkItem(new WaitCallback(EnumerateCamerasInBackground));
            Thread.Sleep(20);
        }

        /// <summary>
        /// Thread-pool callback; stateInfo is ignored. The controller is read at call time, so
        /// nothing happens if it was cleared in the meantime.
        /// </summary>
        private void EnumerateCamerasInBackground(object stateInfo)
        {
            App app = System.Windows.Application.Current as App;
            if (app.m_liveController != null)
            {
                app.m_liveController.EnumerateCameras();
            }
        }

        /// <summary>
        /// Initial selection. It refreshes the name list, restores the camera saved by the
        /// CameraName setter if that camera is still present, and otherwise picks the first camera
        /// when nothing is selected. Example: with list [A, B], saved B selects B; saved C with no
        /// current selection selects A. Assigning CameraName here can launch the camera start
        /// thread.
        /// </summary>
        private void UpdateCameraList()
        {
            App app = System.Windows.Application.Current as App;
            ReenumerateCameras(0);
            CameraNameList = app.m_liveController.GetCameraNames();

            string previousCameraName = Global.GetPreviousSelectedCameraName();
            if (!string.IsNullOrEmpty(previousCameraName) && CameraNameList != null && CameraNameList.Contains(previousCameraName))
            {
                CameraName = previousCameraName;
            }

            if (string.IsNullOrEmpty(CameraName) && CameraNameList != null && CameraNameList.Count > 0)
            {
                CameraName = CameraNameList[0];
            }
        }

        /// <summary>
        /// Refreshes the microphones from the broadcast controller. An active studio recording is
        /// stopped when the selected microphone is unusable, and then the selection is repaired.
        /// </summary>
        private void UpdateMicList()
        {
            App app = System.Windows.Application.Current as App;
            List<string> micNames = new List<string>();
            app.m_nxLiveController.GetMicNames(ref micNames);
            MicNameList = micNames;

            if (app.recordingManager != null && app.recordingManager.IsStudioRecording)
            {
                // The recording stops when the list is null or empty, when MicName is "None", or
                // when the list is non-empty but lacks MicName. Example: while recording with
                // MicName M and list [X], M is missing, so recording ends and the popup is
                // scheduled.
                if (!(MicNameList != null && MicNameList.Count != 0 && MicName != "None") || (MicNameList.Count > 0 && !MicNameList.Contains(MicName)))
                {
                    // Dispatcher.Invoke runs the stop on the UI thread, because this method is
                    // also reached from the mic-list signal handler and from the device-change
                    // path. Restarting popErrorTimer shows the message 500 ms later, and only once
                    // for several quick calls.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        app.OnEndRecordWithErrorEvent();
                        app.StopStudioRecording(false);
                        popErrorTimer.Stop();
                        popErrorTimer.Start();
                    }));
                }
            }

            if (MicNameList != null && MicNameList.Count > 0)
            {
                // A missing or vanished selection is replaced by the controller's default
                // microphone, or by the first listed one when no default is reported; assigning
                // MicName also saves it.
                if (string.IsNullOrEmpty(MicName) || !MicNameList.Contains(MicName))
                {
                    string defaultMic = null;
                    app.m_nxLiveController.GetDefaultMic(ref defaultMic);
                    if (!string.IsNullOrEmpty(defaultMic))
                    {
                        MicName = defaultMic;
                    }
                    else
                    {
                        MicName = MicNameList[0];
                    }
                }
            }

            // Copies the saved name rather than MicName. A "None" selection, which the MicName
            // setter does not save, therefore leaves RecordingManager with the last saved
            // microphone.
            RecordingManager.MicName = Settings.Default.AudioName;
        }

        /// <summary>
        /// Shows the audio-error message on the main window only when that window exists and is
        /// visible; otherwise nothing is shown for this tick.
        /// </summary>
        private void popErrorTimer_Tick(object sender, EventArgs e)
        {
            popErrorTimer.Stop();

            bool showChecked = false;
            if (Launcher.Manager.WindowManager.MainWindow != null && Launcher.Manager.WindowManager.MainWindow.IsVisible)
            {
                StudioResources.UserControls.PresenterMessageBox.Show(Launcher.Manager.WindowManager.MainWindow, Lang.PresenterStudio, Lang.RecordingAudioError, Lang.OKTest, 1, Visibility.Collapsed, Lang.DontShowAgain, ref showChecked);
            }
        }

        /// <summary>
        /// Runs 500 ms after a failed camera start. When both CameraManager checks report the
        /// no-loading-window initialization case, it shows a blocking message and shuts the
        /// application down; otherwise it shows the regular camera error window.
        /// </summary>
        private void cameraTimer_Tick(object sender, EventArgs e)
        {
            cameraTimer.Stop();

            if (CameraManager.IsNoShowLoadingWinForOpenVino && CameraManager.IsNeedInitializeOpenVino())
            {
                // The owner is the center panel when it is visible, else the window that
                // Global.GetWindow finds by title.
                Window parent = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                StudioResources.UserControls.PresenterMessageBox.Show(parent, Lang.CameraErrorWinTitle, Lang.CameraErrorWinTipsEx, Lang.OkayText, 1);
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                ShowCameraErrorMessage();
            }
        }

        /// <summary>
        /// Does nothing during onboarding or when no cameras are listed. A camera error window that
        /// is still visible is kept instead of opening a second one.
        /// </summary>
        public void ShowCameraErrorMessage()
        {
            if (Global.IsOnboardingWindow)
            {
                return;
            }

            if (CameraNameList.Count > 0)
            {
                if (win == null || (win != null && !win.IsVisible))
                {
                    win = new CameraErrorWin();
                    // The owner is looked up through four window titles in a fixed order, and the
                    // first one found is used; for the second and third, the center panel takes
                    // precedence when it is visible. An owned window stays in front of its owner.
                    // When no title matches, the window opens without an owner.
                    IntPtr parent = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter Settings");
                    if (parent != IntPtr.Zero)
                    {
                        WindowInteropHelper helper = new WindowInteropHelper(win);
                        helper.Owner = parent;
                    }
                    else
                    {
                        IntPtr parent2 = Launcher.Studio.Common.Win32API.FindWindow(null, "OnBoardingView");
                        if (parent2 != IntPtr.Zero)
                        {
                            WindowInteropHelper helper = new WindowInteropHelper(win);
                            helper.Owner = CenterPanelWindow.Instance.IsVisible ? new WindowInteropHelper(CenterPanelWindow.Instance).Handle : parent2;
                        }
                        else
                        {
                            IntPtr parent3 = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter Studio");
                            if (parent3 != IntPtr.Zero )
                            {
                                WindowInteropHelper helper = new WindowInteropHelper(win);
                                helper.Owner = CenterPanelWindow.Instance.IsVisible ? new WindowInteropHelper(CenterPanelWindow.Instance).Handle : parent3;
                            } 
                            else
                            {
                                IntPtr parent4 = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter ");
                                if (parent4 != IntPtr.Zero)
                                {
                                    WindowInteropHelper helper = new WindowInteropHelper(win);
                                    helper.Owner = parent4;
                                }
                            }
                        }
                    }
                    win.Show();
                    win.Activate();
                }
            }
        }

        /// <summary>
        /// Restarts the camera at the saved persona resolution after PersonaResolution changes. The
        /// work runs on a task-pool thread under _cameraStateLock so it cannot overlap another
        /// restart, and any exception is logged as critical rather than thrown.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();

            Task.Factory.StartNew(() =>
            {
                lock (_cameraStateLock)
                {
                    App app = System.Windows.Application.Current as App;
                    try
                    {
                        CameraManager.StopCamera(app.m_liveController);
                        PreviewFrame = _noFrameBitmap;

                        bool startCameraSuccessful = false;
                        Global.LogInfo("StartCamera with PersonaResolution...");
                        // Maps the stored height to a capture size: 360 → 640×360, 480 → 640×480,
                        // 720 → 1280×720. Any other stored value starts nothing here and falls
                        // through to the unsized retry below.
                        switch (Settings.Default.PersonaResolution)
                        {
                            case 360:
                                startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, _cameraName, 640, 360);
                                app.m_logger.Log(psy.Severity.Info, "In settings Set the persona resolution to : 640 X 360");
                                break;
                            case 480:
                                startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, _cameraName, 640, 480);
                                app.m_logger.Log(psy.Severity.Info, "In settings Set the persona resolution to : 640 X 480");
                                break;
                            case 720:
                                startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, _cameraName, 1280, 720);
                                app.m_logger.Log(psy.Severity.Info, "In settings Set the persona resolution to : 1280 X 720");
                                break;
                        }

                        // The frame rate from settings is applied after the start attempt, whether
                        // or not that attempt succeeded.
                        if (app.m_liveController != null)
                        {
                            Global.LogInfo("SetFPS Start...");
                            app.m_liveController.SetFPS(Settings.Default.FPS);
                        }

                        // Fallback: starts the same camera without a requested size, leaving the
                        // size choice to CameraManager.
                        if (!startCameraSuccessful)
                        {
                            Global.LogInfo("Open camera failure, try restart camera...");
                            startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, _cameraName);
                        }
                    }
                    catch (Exception ex)
                    {
                        app.m_logger.Log(psy.Severity.Critical, ex.ToString());
                    }
                }
            }
            );
        }

        public DelegateCommand<object> OpenAudioVideosSettingCommand { get; set; }
        public DelegateCommand<object> CloseAudioVideosSettingCommand { get; set; }
        public DelegateCommand OpenSytemSettingCommand { get; set; }

        /// <summary>
        /// Resolves the hosting window from either a Window or a UserControl parameter and hooks
        /// its message loop for device changes. It then switches the controller to the DX renderer,
        /// attaches the frame and mic-list handlers, and refreshes cameras and microphones.
        /// </summary>
        private void OnCommand_OpenAudioVideosSetting(object obj)
        {
            App app = Application.Current as App;

            UserControl _currentUserControl = null;

            if (obj is Window)
            {
                _settingsWindow = obj as Window;
            }
            else
            {
                _currentUserControl = obj as UserControl;
                if (_currentUserControl != null)
                {
                    _settingsWindow = Window.GetWindow(_currentUserControl);
                }
            }

            if (_settingsWindow != null)
            {
                // The hook together with the USB notification registration on this window's handle
                // lets HwndHook react to devices being plugged in or removed.
                WindowInteropHelper wih = new WindowInteropHelper(_settingsWindow);
                HwndSource source = HwndSource.FromHwnd(wih.Handle);
                source.AddHook(HwndHook);
                UsbNotification.RegisterUsbDeviceNotification(source.Handle);
            }

            app.m_liveController.SetDxRenderer(true);

            // Each handler is removed before it is added, so running the command repeatedly leaves
            // a single subscription per event.
            if (app != null && app.m_liveController != null)
            {
                app.m_liveController.OnFrameReady -= m_liveController_OnFrameReady;
                app.m_liveController.OnDxFrameReady -= NewUEImageForDx;
                app.m_nxLiveController.SignalUpdateMicList -= m_nxLiveController_SignalUpdateMicList;
                app.m_liveController.OnAvatarFrameReady -= m_liveController_OnAvatarFrameReady;
            }

            app.m_nxLiveController.SignalUpdateMicList += m_nxLiveController_SignalUpdateMicList;
            app.m_liveController.OnFrameReady += m_liveController_OnFrameReady;
            app.m_liveController.OnDxFrameReady += NewUEImageForDx;
            app.m_liveController.OnAvatarFrameReady += m_liveController_OnAvatarFrameReady;
            // CheckNoCamera must follow UpdateCameraList because it reads the list that this call
            // has just produced.
            UpdateCameraList();
            CheckNoCamera();
            UpdateMicList();
        }

        /// <summary>
        /// Returns true and shows the no-camera popup when the list is empty or the selected name
        /// is exactly the empty string; a null CameraName does not count. A popup that is still
        /// visible is kept rather than duplicated, and its owner is chosen with the same title
        /// order as ShowCameraErrorMessage.
        /// </summary>
        public bool CheckNoCamera()
        {
            if ((CameraNameList.Count == 0 || CameraName == string.Empty))
            {
                if( noCameraFoundPopup == null || (noCameraFoundPopup!=null && !noCameraFoundPopup.IsVisible) )
                {
                    noCameraFoundPopup = new NoCameraFoundPopup();
                    IntPtr parent = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter Settings");
                    if (parent != IntPtr.Zero)
                    {
                        WindowInteropHelper helper = new WindowInteropHelper(noCameraFoundPopup);
                        helper.Owner = parent;
                    }
                    else
                    {
                        IntPtr parent2 = Launcher.Studio.Common.Win32API.FindWindow(null, "OnBoardingView");
                        if (parent2 != IntPtr.Zero)
                        {
                            WindowInteropHelper helper = new WindowInteropHelper(noCameraFoundPopup);
                            helper.Owner = CenterPanelWindow.Instance.IsVisible? new WindowInteropHelper(CenterPanelWindow.Instance).Handle : parent2;        
                        }
                        else
                        {
                            IntPtr parent3 = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter Studio");
                            if (parent3 != IntPtr.Zero)
                            {
                                WindowInteropHelper helper = new WindowInteropHelper(noCameraFoundPopup);
                                helper.Owner = CenterPanelWindow.Instance.IsVisible? new WindowInteropHelper(CenterPanelWindow.Instance).Handle : parent3;
                            }
                            else
                            {
                                IntPtr parent4 = Launcher.Studio.Common.Win32API.FindWindow(null, "Milerel Presenter ");
                                if (parent4 != IntPtr.Zero)
                                {
                                    WindowInteropHelper helper = new WindowInteropHelper(noCameraFoundPopup);
                                    helper.Owner = parent4;
                                }
                            }
                        }
                    }
                    noCameraFoundPopup.Show(Lang.No_Camera_Found, Lang.No_Camera_Found_Content, Lang.OkayText);
                    noCameraFoundPopup.Activate();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serializes SendEventAvatarFrameReady threads so that only one waits for an avatar frame
        /// at a time.
        /// </summary>
        private object avatarEventLock = new object();

        /// <summary>
        /// Handles raw BGRA frames from the DX renderer, where ueRawPtr points to native frame
        /// memory. While studio recording or PPDriverManager is active, a byte copy is stored in
        /// Global for other consumers. In all cases a frozen BitmapSource built from the pointer
        /// becomes the preview. Errors are logged and that frame is dropped.
        /// </summary>
        public void NewUEImageForDx(long ueRawPtr, int width, int height)
        {
            App app = System.Windows.Application.Current as App;
            try
            {
                IntPtr ueRawPtrIntPtr = new IntPtr(ueRawPtr);
                if ((app.recordingManager != null && app.recordingManager.IsStudioRecording) || PPDriverManager.Started)
                {
                    lock (PPDriverManager.objLock)
                    {
                        IntPtr pPtr = new IntPtr(ueRawPtr);
                        // The copy length comes from PPDriverManager.GetBufferSize(height), not
                        // from width×height×4, so it depends only on the height.
                        int bufferSize = PPDriverManager.GetBufferSize(height);
                        byte[] data = new byte[bufferSize];
                        Marshal.Copy(pPtr, data, 0, bufferSize);
                        // The first copy fills both PersonaBytes and PersonaBytesBak with the same
                        // array; later frames replace only PersonaBytesBak.
                        if (Launcher.Studio.Common.Global.PersonaBytes == null)
                        {
                            Launcher.Studio.Common.Global.PersonaBytes = data;
                            Launcher.Studio.Common.Global.PersonaBytesBak = data;
                        }
                        else
                        {
                            Launcher.Studio.Common.Global.PersonaBytesBak = data;
                        }
                        Launcher.Studio.Common.Global.PersonaWidth = width;
                        Launcher.Studio.Common.Global.PersonaHeight = height;
                    }
                }
                // 32-bit BGRA at 96 DPI: the stride is width×4 bytes and the buffer is
                // width×height×4. For 1280×720 that is a 5120-byte stride and 3,686,400 bytes.
                BitmapSource frame = BitmapSource.Create(width, height, 96 /* dpiX*/, 96 /*dpiY*/, System.Windows.Media.PixelFormats.Bgra32, null, ueRawPtrIntPtr, width * height * 4, width * 4);
                frame.Freeze();
                PreviewFrame = frame;

                RecordingDatasManager.Persona = PreviewFrame;

                // Every frame records the persona time and makes sure the app's sleep check timer
                // is enabled.
                app.SetPersonaRunningTime(DateTime.Now);
                if (!app.checkSleepTimer.Enabled)
                {
                    app.checkSleepTimer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Global.LogError("NewUEImageForDx -> Exception: " + ex.Message);
            }
        }

        private void m_nxLiveController_SignalUpdateMicList()
        {
            UpdateMicList();
        }

        /// <summary>
        /// Window procedure hook installed by the open command. It acts only on arrival and
        /// removal-complete notifications for device interfaces, marks every WM_DEVICECHANGE as
        /// handled, and always returns zero. Once the app is exiting it does nothing.
        /// </summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (App.ExitApp) return IntPtr.Zero;

            switch (msg)
            {
                case UsbNotification.WM_DEVICECHANGE:
                    switch ((int)wParam)
                    {
                        case UsbNotification.DBT_DEVICEARRIVAL:
                        case UsbNotification.DBT_DEVICEREMOVALCOMPLETE:
                            UsbNotification.DevBroadcastHdr hdr = new UsbNotification.DevBroadcastHdr();
                            // Only the common header is read first, to learn the device type
                            // before the larger device-interface structure is read.
                            Marshal.PtrToStructure(lParam, hdr);
                            if (hdr.DeviceType == UsbNotification.DBT_DEVTYP_DEVICEINTERFACE)
                            {
                                if ((int)wParam == UsbNotification.DBT_DEVICEARRIVAL)
                                {
                                    Global.LogInfo("WM_DEVICE_CHANGE, event_type: DBT_DEVICE_ARRIVAL");
                                    // Runs synchronously on the window's thread.
                                    UpdateCameraListForArrivalInBackground(null);
                                }
                                else // DBT_DEVICE_REMOVAL_COMPLETE
                                {
                                    Global.LogInfo("WM_DEVICE_CHANGE, event_type: DBT_DEVICE_REMOVAL_COMPLETE");

                                    var deviceInterface = new UsbNotification.DevBroadcastDeviceInterface();
                                    Marshal.PtrToStructure(lParam, deviceInterface);
                                    string deviceDesc = deviceInterface.Name;
                                    string friendlyName;
                                    bool isRestartCameraNeeded = false;
                                    // The interface path is split on '#'. The first part loses
                                    // everything up to '?\', and the first three parts are
                                    // rejoined with backslashes to form the string given to
                                    // GetFriendlyName. Example: '\\?\AAA#BBB#CCC#{...}' becomes
                                    // 'AAA\BBB\CCC'. Paths with fewer than three parts skip the
                                    // removal lookup.
                                    string[] devId = deviceInterface.Name.Split('#');
                                    if (devId.Length >= 3)
                                    {
                                        string type = devId[0].Substring(devId[0].IndexOf(@"?\") + 2);
                                        string id = devId[1];
                                        string guid = devId[2];

                                        deviceDesc = type + @"\" + id + @"\" + guid;
                                        friendlyName = UsbNotification.GetFriendlyName(deviceDesc, -1);

                                        // When the removed device was the selected camera and
                                        // others remain, the selection moves to the first
                                        // remaining camera, and the CameraName setter restarts the
                                        // camera on it.
                                        var index = CameraNameList.IndexOf(friendlyName);
                                        if (index != -1)
                                        {
                                            Global.LogInfo("Remove Camera: " + friendlyName);
                                            CameraNameList.Remove(friendlyName);

                                            if (CameraNameList.Count > 0 && friendlyName == CameraName)
                                            {
                                                isRestartCameraNeeded = true;
                                                CameraName = CameraNameList[0];
                                            }
                                        }
                                    }


                                    // Both branches re-enumerate with restarts allowed; only the
                                    // branch without a selection change also refreshes the
                                    // microphones.
                                    if (isRestartCameraNeeded)
                                    {
                                        UpdateCameraList(true, false);
                                    }
                                    else
                                    {
                                        UpdateCameraListForRemovalInBackground(null);
                                    }
                                }
                            }
                            break;
                    }
                    handled = true;
                    break;
                default:
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// On device arrival it re-enumerates, and runs the enumeration a second time when the
        /// camera count did not grow or is zero (for example, old 1 and new 1). It then refreshes
        /// the microphones. stateInfo is unused.
        /// </summary>
        private void UpdateCameraListForArrivalInBackground(object stateInfo)
        {
            int oldCamerasCount = 0;
            int newCamerasCount = 0;

            oldCamerasCount = CameraNameList.Count;

            UpdateCameraList(true, false);

            newCamerasCount = CameraNameList.Count;

            if (oldCamerasCount >= newCamerasCount || newCamerasCount <= 0)
            {
                UpdateCameraList(true, false);
            }

            UpdateMicList();
        }

        private void UpdateCameraListForRemovalInBackground(object stateInfo)
        {
            UpdateCameraList(true, false);
            UpdateMicList();
        }

        /// <summary>
        /// Rebuilds the camera list, optionally re-enumerating first. It keeps the running camera,
        /// or the current selection when the controller reports none, if that camera is still
        /// listed, and otherwise picks the first camera. When the list goes from empty to non-empty
        /// and dontRestartAnyway is false, a new thread restarts the camera under _cameraStateLock.
        /// Exceptions during the refresh are logged as critical, and the restart check still runs.
        /// </summary>
        public void UpdateCameraList(bool forceUpdate, bool dontRestartAnyway = false)
        {
            App app = System.Windows.Application.Current as App;

            bool hasNewCamera = false;
            try
            {
                // Read before the list is replaced so the empty-to-non-empty transition can be
                // detected; for example, an old count of 0 and a new list [A] sets hasNewCamera.
                int oldCameraCount = CameraNameList.Count;

                if (forceUpdate)
                {
                    app.m_liveController.EnumerateCameras();
                }
                string oldCameraName = app.m_liveController.GetCameraName();

                if (string.IsNullOrEmpty(oldCameraName))
                {
                    oldCameraName = CameraName;
                }

                CameraNameList = app.m_liveController.GetCameraNames();

                if (CameraNameList.Count > 0)
                {
                    if (oldCameraCount <= 0) hasNewCamera = true;
                    if (!String.IsNullOrEmpty(oldCameraName) && CameraNameList.Contains(oldCameraName))
                    {
                        CameraName = oldCameraName;
                    }
                    else
                    {
                        CameraName = CameraNameList[0];
                    }
                }
            }
            catch (Exception ex)
            {
                app.m_logger.Log(psy.Severity.Critical, String.Format("Exception in UpdateCameraList with detail is {0}", ex.Message));
            }

            if (hasNewCamera && !dontRestartAnyway)
            {
                new Thread(() =>
                {
                    lock (_cameraStateLock)
                    {
                        CameraManager.StopCamera(app.m_liveController);
                        PreviewFrame = _noFrameBitmap;

                        bool startCameraSuccessful = false;
                        startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, CameraName);
                    }
                }).Start();
            }

            // An empty list shows the placeholder, matching the check in
            // m_liveController_OnFrameReady.
            if (CameraNameList.Count == 0)
            {
                PreviewFrame = _noFrameBitmap;
            }
        }

        /// <summary>
        /// Builds a path to a fixed file under the roaming application data folder; nothing is read
        /// or created here.
        /// </summary>
        private string GetCameraInfoFilePath()
        {
            string file_path = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string dir = file_path + "\\Milerel\\ChromaCam";
            string full_file_path = dir + "\\CameraName.txt";

            return full_file_path;
        }

        /// <summary>
        /// Returns true only when the file can be read, is longer than two bytes and starts with
        /// '-' then 'd'. A two-byte file holding just those characters returns false, and any read
        /// error, such as a missing file, yields false.
        /// </summary>
        private bool IsDummyCamera(string file_name)
        {
            bool is_dummy = false;
            try
            {
                byte[] dumpfile = null;
                dumpfile = File.ReadAllBytes(file_name);

                if (dumpfile != null && dumpfile.Length > 2)
                {
                    if ((char)dumpfile[0] == '-' && (char)dumpfile[1] == 'd')
                    {
                        is_dummy = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return is_dummy;
        }

        /// <summary>
        /// Removes the message hook only when _source is set; the USB registration and the frame
        /// handlers are left in place.
        /// </summary>
        private void OnCommand_CloseAudioVideosSettingCommand(object obj)
        {
            App app = System.Windows.Application.Current as App;

            if (_source != null)
            {
                _source.RemoveHook(HwndHook);
                _source = null;
            }
        }

        /// <summary>
        /// Software-rendered frames are shown only while at least one camera is listed.
        /// </summary>
        private void m_liveController_OnFrameReady(System.Windows.Media.Imaging.BitmapSource ueFrame)
        {
            if (CameraNameList.Count > 0)
            {
                PreviewFrame = ueFrame;
            }
            else
            {
                PreviewFrame = _noFrameBitmap;
            }
        }

        private void m_liveController_OnAvatarFrameReady(bool isReady)
        {
            OnAvatarFrameReady(isReady);
        }

        /// <summary>
        /// Raised after every PreviewFrame assignment, including repeats of the same value, with
        /// null event args.
        /// </summary>
        public event EventHandler FrameUpdated;
        public BitmapSource PreviewFrame
        {
            get => _previewFrame;
            // Freezing makes the frame immutable, so it can be read from threads other than the
            // one that created it; frames arrive from controller callbacks and background camera
            // threads. IsCameraEnable is a reference comparison with the placeholder.
            set
            {
                SetProperty(ref _previewFrame, value);

                if (_previewFrame != null) _previewFrame.Freeze();
                IsCameraEnable = _previewFrame != _noFrameBitmap;
                OnFrameUpdated(null);
            }
        }

        /// <summary>
        /// Makes the CameraName getter run its one-time refresh at most once.
        /// </summary>
        private bool isFirstTime = true;

        /// <summary>
        /// ShowNoCameraWarning is rederived on every assignment: visible for a null or empty list,
        /// collapsed otherwise.
        /// </summary>
        public List<string> CameraNameList
        {
            get => _cameraNameList;
            set
            {
                SetProperty(ref _cameraNameList, value);
                if (_cameraNameList == null || _cameraNameList.Count == 0)
                {
                    ShowNoCameraWarning = Visibility.Visible;
                }
                else
                {
                    ShowNoCameraWarning = Visibility.Collapsed;
                }
            }
        }

        public string CameraName
        {
            // The first read while no cameras are listed enables the pro-mode button and runs the
            // parameterless UpdateCameraList. isFirstTime is cleared before that call because
            // UpdateCameraList reads CameraName again and would otherwise recurse.
            get
            {
                if ((CameraNameList == null || CameraNameList.Count == 0) && isFirstTime)
                {
                    ProModeButtonEnable = true;
                    isFirstTime = false;
                    UpdateCameraList();
                }
                return _cameraName;
            }
            // Saves the choice, recomputes IsSupportMultiple and notifies the app. It starts a
            // background start thread when the name changed to a non-empty value or the controller
            // is not running. Only one start thread exists at a time: a request is dropped while
            // IsStartingCamera is set or the previous thread is still alive.
            set
            {
                try
                {
                    App app = Application.Current as App;
                    string oldCameraName = _cameraName;
                    Global.LogInfo("Switch camera " + oldCameraName + " -> " + value);
                    SetProperty(ref _cameraName, value);
                    Global.SaveSelectedCameraName(value);

                    IsSupportMultiple = HasSupportMultiUser(_cameraName);

                    app.OnStudioCameraHasChangedEvent();

                    // && binds tighter than ||, so the test is (changed and non-empty) or not
                    // running. Example: reassigning the same name restarts only when the
                    // controller is stopped.
                    if (_cameraName != oldCameraName && !String.IsNullOrEmpty(_cameraName) || !app.m_liveController.IsRunning())
                    {
                        if (!IsStartingCamera)
                        {
                            if (startCameraThread == null || !startCameraThread.IsAlive )
                            {
                                startCameraThread = new Thread(() =>
                                {
                                    try
                                    {
                                        bool startCameraSuccessful = false;
                                        IsStartingCamera = true;
                                        shouldPopup = true;
                                        ProModeButtonEnable = false;
                                        // Retries once a second until a start succeeds, the app
                                        // exits, DisposeInstance is running, or the controller is
                                        // cleared. Each attempt holds _cameraStateLock: it stops
                                        // the camera, shows the placeholder, then starts at the
                                        // persona resolution. With an empty _cameraName an attempt
                                        // only sleeps, waiting for a name.
                                        while (!startCameraSuccessful && !App.ExitApp && !isDisposingInstance && app.m_liveController != null)
                                        {
                                            lock (_cameraStateLock)
                                            {
                                                if (!string.IsNullOrEmpty(_cameraName))
                                                {
                                                    try
                                                    {
                                                        CameraManager.StopCamera(app.m_liveController);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Global.LogError(String.Format("AudioVideoModel -> startCameraThread, Stop camera {0} error: {1}", _cameraName, ex));
                                                    }
                                                    PreviewFrame = _noFrameBitmap;

                                                    try
                                                    {
                                                        Global.LogInfo("AudioVideoModel -> startCameraThread, _cameraName: " + _cameraName);
                                                        switch (Settings.Default.PersonaResolution)
                                                        {
                                                            case 360:
                                                                startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, _cameraName, 640, 360);
                                                                app.m_logger.Log(psy.Severity.Info, "In settings Set the persona resolution to : 640 X 360");
                                                                break;
                                                            case 480:
                                                                startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, _cameraName, 640, 480);
                                                                app.m_logger.Log(psy.Severity.Info, "In settings Set the persona resolution to : 640 X 480");
                                                                break;
                                                            case 720:
                                                                startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, _cameraName, 1280, 720);
                                                                app.m_logger.Log(psy.Severity.Info, "In settings Set the persona resolution to : 1280 X 720");
                                                                break;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        startCameraSuccessful = false;
                                                        Global.LogError("StartCamera from PersonaResolution error: " + ex);
                                                    }

                                                    // Outside onboarding, a failed sized start is
                                                    // followed by an unsized start, and this thread's
                                                    // first failure schedules the error popup through
                                                    // cameraTimer. oldCameraName then takes the current
                                                    // name, so the refresh after the loop runs even when
                                                    // no camera was selected before.
                                                    if (!startCameraSuccessful)
                                                    {
                                                        if (!Global.IsOnboardingWindow)
                                                        {
                                                            startCameraSuccessful = CameraManager.StartCamera(app.m_liveController, _cameraName);
                                                            if (shouldPopup)
                                                            {
                                                                Console.WriteLine("CameraName: " + _cameraName + ", oldCameraName: " + oldCameraName);
                                                                cameraTimer.Stop();
                                                                cameraTimer.Start();
                                                                shouldPopup = false;
                                                            }
                                                        }
                                                        oldCameraName = _cameraName;
                                                    }
                                                }

                                                if (!startCameraSuccessful && !App.ExitApp && !isDisposingInstance)
                                                {
                                                    // The one-second pause happens while
                                                    // _cameraStateLock is held, so other restarts wait
                                                    // through it.
                                                    Thread.Sleep(1000);
                                                }

                                                // ProModeButtonEnable and IsStartingCamera are reset
                                                // after every attempt, not only after a success.
                                                ProModeButtonEnable = true;
                                            }
                                            IsStartingCamera = false;
                                        }

                                        // The saved frame rate is applied only after a successful
                                        // start.
                                        if (!App.ExitApp && !isDisposingInstance && app.m_liveController != null && startCameraSuccessful)
                                        {
                                            app.m_liveController.SetFPS(FPS);
                                        }

                                        // Refreshes the preview consumers after a switch. If the
                                        // current scene shows both avatar and persona, it waits
                                        // for an avatar frame; otherwise it restarts the thumbnail
                                        // timer. Example: A → B refreshes, while a first selection
                                        // from nothing that succeeds at once skips this step.
                                        if (!String.IsNullOrEmpty(oldCameraName))
                                        {
                                            if (Global.currentScene != null && Global.currentScene.IsShowAvatar && Global.currentScene.ShowPersona)
                                            {
                                                SendEventAvatarFrameReady();
                                            }
                                            else
                                            {
                                                Global.StopGetThumbnailTimer();
                                                Global.StartGetThumbnailTimer();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Global.LogError("AudioVideoModel -> set CameraName (startCameraThread) : " + ex);
                                        IsStartingCamera = false;
                                    }
                                });
                                startCameraThread.Start();
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.LogError("AudioVideoModel -> set CameraName : " + ex);
                }
            }
        }

        /// <summary>
        /// Every assignment publishes IsStartingCameraChanged, even when the value is unchanged,
        /// and no property-change notification is raised.
        /// </summary>
        public bool IsStartingCamera
        {
            get => isStartingCamera;
            set
            {
                isStartingCamera = value;
                Global.Publish(new GlobalEventArgs(EnumCommandType.IsStartingCameraChanged, isStartingCamera));
            }
        }

        /// <summary>
        /// Starts a background thread that waits for the controller to report an avatar frame as
        /// ready, then starts the thumbnail timer. The handler runs on whichever thread raises
        /// OnAvatarFrameReady; a false report returns early, and the thread keeps waiting for a
        /// true one. After a true report the handler also waits until the controller has captured,
        /// a camera is running and no thumbnail refresh is in progress, then 400 ms more. If the
        /// scene no longer shows avatar and persona, the thread exits at once.
        /// </summary>
        private void SendEventAvatarFrameReady()
        {
            new Thread(() =>
            {
                lock (avatarEventLock)
                {
                    // Starts at zero with a maximum of one, so Wait blocks until the handler
                    // releases it.
                    SemaphoreSlim avatarSemaphore = new SemaphoreSlim(0, 1);
                    Thread.CurrentThread.IsBackground = true;
                    bool isReadyFrame = false;
                    if (Global.currentScene != null && Global.currentScene.IsShowAvatar && Global.currentScene.ShowPersona)
                    {
                        App app = System.Windows.Application.Current as App;
                        Action<bool> isReadyHandler = new Action<bool>(isReady =>
                        {
                            isReadyFrame = isReady;
                            if (!isReadyFrame)
                            {
                                return;
                            }
                            while (!(isReadyFrame && app.m_liveController.IsCaptured() && CameraManager.HasCameraRunning) || Global.RefreshThumbnailIsRunning())
                            {
                                Thread.Sleep(100);
                            }
                            int index = 4;
                            while (index > 0)
                            {
                                Thread.Sleep(100);
                                index--;
                            }
                            Global.StartGetThumbnailTimer();
                            Global.LogInfo("SendEventAvatarFrameReady: StartGetThumbnailTimer");
                            avatarSemaphore.Release();
                        });

                        app.m_liveController.OnAvatarFrameReady += isReadyHandler;

                        // The handler is removed only after the release, so it stays attached for
                        // the whole wait.
                        avatarSemaphore.Wait();

                        app.m_liveController.OnAvatarFrameReady -= isReadyHandler;
                    }

                    avatarSemaphore.Dispose();
                }
            }).Start();
        }

        public List<string> MicNameList
        {
            get => _micNameList;
            set
            {
                SetProperty(ref _micNameList, value);
            }
        }

        /// <summary>
        /// Disabled while a camera start attempt runs and re-enabled after each attempt; it starts
        /// false until the CameraName getter's first refresh.
        /// </summary>
        public bool ProModeButtonEnable
        {
            get => proModeButtonEnable;
            set
            {
                SetProperty(ref proModeButtonEnable, value);
            }
        }

        private bool proModeButtonEnable = false;

        /// <summary>
        /// Derived from PreviewFrame: false only while the placeholder is shown. It starts true.
        /// </summary>
        public bool IsCameraEnable
        {
            get => isCameraEnable;
            set
            {
                SetProperty(ref isCameraEnable, value);
            }
        }

        private bool isCameraEnable = true;

        /// <summary>
        /// 21 offsets from 0 to 2.0 in steps of 0.1; the selected one is stored through
        /// LatencyName.
        /// </summary>
        private List<double> _latencyList = new List<double>()
        {
            0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1, 1.1, 1.2, 1.3, 1.4, 1.5, 1.6, 1.7, 1.8, 1.9, 2.0
        };

        public List<double> LatencyList
        {
            get => _latencyList;
            set
            {
                SetProperty(ref _latencyList, value);
            }
        }

        /// <summary>
        /// The selected latency is read from and written straight to RecordOffset and saved on
        /// every assignment; no change notification is raised.
        /// </summary>
        public double LatencyName
        {
            get => Settings.Default.RecordOffset;
            set
            {
                Settings.Default.RecordOffset = value;
                Settings.Default.Save();
            }
        }

        public List<string> DecoderList
        {
            get
            {
                return RecordingDatasManager.DecoderList;
            }
        }

        /// <summary>
        /// False while a codec test runs, which disables the picker.
        /// </summary>
        private bool isDecoderEnable = true;
        public bool IsDecoderEnable
        {
            get
            {
                return isDecoderEnable;
            }

            set
            {
                isDecoderEnable = value;
                OnPropertyChanged("IsDecoderEnable");
            }
        }

        /// <summary>
        /// Status text of the codec test; it is cleared 2 seconds after the result appears.
        /// </summary>
        private string testingMsg = "";
        public string TestingMsg
        {
            get
            {
                return testingMsg;
            }

            set
            {
                testingMsg = value;
                OnPropertyChanged("TestingMsg");
            }
        }

        /// <summary>
        /// Display name of the recording codec. Blank means it has not been loaded yet, and the
        /// getter fills it from the saved RecordCodes.
        /// </summary>
        private string decoderName = "";
        public string DecoderName
        {
            get
            {
                if (String.IsNullOrWhiteSpace(decoderName))
                {
                    decoderName = RecordingDatasManager.GetDisplayName(Settings.Default.RecordCodes.ToString());
                }
                return decoderName;
            }
            // Selecting a codec disables the picker and tests the matching encoder on a task-pool
            // thread. On success the encoder name is saved. On failure the display name reverts to
            // the saved codec, and DecoderName is announced again so the selection snaps back. The
            // result text stays for 2 seconds, then the picker is enabled again.
            set
            {
                decoderName = value;
                OnPropertyChanged("DecoderName");

                TestingMsg = Lang.RecordingTesting;
                IsDecoderEnable = false;
           
                Task.Factory.StartNew(() =>
                {
                    string encoderName = RecordingDatasManager.GetEncoderName(value);
                    bool isSuccess = new TestRecordCodes().Testdecoder(encoderName);
                    if (isSuccess)
                    {
                        TestingMsg = Lang.RecordingTestingSuccess;
                        decoderName = value;
                        Settings.Default.RecordCodes = encoderName;
                        Settings.Default.Save();
                    }
                    else
                    {
                        decoderName = RecordingDatasManager.GetDisplayName(Settings.Default.RecordCodes.ToString());
                        TestingMsg = Lang.RecordingTestingFails;
                    }

                    OnPropertyChanged("DecoderName");
                    Thread.Sleep(2000);
                    TestingMsg = "";
                    IsDecoderEnable = true;
                });
            }
        }

        /// <summary>
        /// Starts from the saved microphone, so UpdateMicList keeps it when it is still listed.
        /// </summary>
        private string _micName = Settings.Default.AudioName;

        private Visibility _showNoCameraWarning = Visibility.Collapsed;
        private Visibility _showTestingDecoder = Visibility.Collapsed;
        public string MicName
        {
            get => _micName;
            // null and "None" are accepted for display but are not saved or passed to
            // RecordingManager.
            set
            {
                SetProperty(ref _micName, value);
                if (_micName != null && !_micName.Equals("None"))
                {
                    App app = Application.Current as App;
                    RecordingManager.MicName = _micName;
                    Settings.Default.AudioName = _micName;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Always reads false. Assigning true applies RecommendFPS and false reapplies the saved
        /// FPS to the controller; neither value is saved here.
        /// </summary>
        public bool IsAutoFPS
        {
            get
            {
                return false;
            }
            set
            {
                App app = Application.Current as App;
                if (app.m_liveController != null)
                {
                    if (value)
                    {
                        app.m_liveController.SetFPS(Settings.Default.RecommendFPS);
                    }
                    else
                    {
                        app.m_liveController.SetFPS(Settings.Default.FPS);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the saved frame rate. Assigning applies it to the controller when one exists and
        /// saves it either way.
        /// </summary>
        public uint FPS
        {
            get
            {
                return Settings.Default.FPS;
            }
            set
            {
                App app = Application.Current as App;
                if (app.m_liveController != null)
                {
                    app.m_liveController.SetFPS(value);
                }
                Settings.Default.FPS = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Only stored in settings; nothing here applies it to the controller.
        /// </summary>
        public uint RecordFPS
        {
            get
            {
                return Settings.Default.RecordFPS;
            }
            set
            {
                App app = Application.Current as App;
                Settings.Default.RecordFPS = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Exposes the persona height as a 1-based index: 360 → 1, 480 → 2, 720 → 3, and any other
        /// stored height reads as 2. Assigning an index outside 1–3 leaves the height unchanged but
        /// still saves and schedules the restart. Each assignment restarts the 500 ms timer, so
        /// several quick changes cause one restart in timer_Tick.
        /// </summary>
        public uint PersonaResolution
        {
            get
            {
                uint selectedIndex = 2;
                if (Settings.Default.PersonaResolution == 360) selectedIndex = 1;
                else if (Settings.Default.PersonaResolution == 480) selectedIndex = 2;
                else if (Settings.Default.PersonaResolution == 720) selectedIndex = 3;
                return selectedIndex;
            }
            set
            {
                if (value == 1) Settings.Default.PersonaResolution = 360;
                else if (value == 2) Settings.Default.PersonaResolution = 480;
                else if (value == 3) Settings.Default.PersonaResolution = 720;
                Settings.Default.Save();
                OnPropertyChanged("PersonaResolution");

                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// Index 1 maps to 720 and 2 to 1080; any other stored value reads as 1, and other indexes
        /// leave the setting unchanged.
        /// </summary>
        public uint RecordResolution
        {
            get
            {
                uint selectedIndex = 1;
                if (Settings.Default.RecordResolution == 720) selectedIndex = 1;
                else if (Settings.Default.RecordResolution == 1080) selectedIndex = 2;
                return selectedIndex;
            }
            set
            {
                if (value == 1) Settings.Default.RecordResolution = 720;
                else if (value == 2) Settings.Default.RecordResolution = 1080;
                Settings.Default.Save();
                OnPropertyChanged("RecordResolution");
            }
        }

        private bool _isSupportMultiple = false;
        /// <summary>
        /// Set by the CameraName setter; assignments raise no property-change notification.
        /// </summary>
        public bool IsSupportMultiple
        {
            get => _isSupportMultiple;
            set
            {
                _isSupportMultiple = value;
            }
        }

        public Visibility ShowNoCameraWarning
        {
            get => _showNoCameraWarning;
            set
            {
                SetProperty(ref _showNoCameraWarning, value);
            }
        }

        public Visibility ShowTestingDecoder
        {
            get => _showTestingDecoder;
            set
            {
                SetProperty(ref _showTestingDecoder, value);
            }
        }

        private static readonly Object timerLock = new Object();

        /// <summary>
        /// Created on first access through Instance. After DisposeInstance clears it, the next
        /// access builds a new instance, which again replaces the live controller.
        /// </summary>
        private static AudioVideoViewModel _instance = null;
        public static AudioVideoViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AudioVideoViewModel();
                }
                return _instance;
            }
        }

        private static bool isDisposingInstance = false;
        /// <summary>
        /// When a start thread is alive, it sets isDisposingInstance so that thread's loop exits,
        /// and joins the thread before stopping the camera; a thread inside a start call is waited
        /// for. The broadcast controller is cleaned up but kept, and failures are logged instead of
        /// thrown. isDisposingInstance stays true until the next constructor clears it.
        /// </summary>
        public static void DisposeInstance()
        {
            try
            {
                if (_instance != null)
                {
                    App app = System.Windows.Application.Current as App;
                    if (app != null)
                    {
                        if (startCameraThread != null && startCameraThread.IsAlive)
                        {
                            isDisposingInstance = true;
                            startCameraThread.Join();
                        }
                        if (app.m_liveController != null)
                        {
                            CameraManager.StopCamera(app.m_liveController);
                        }
                        if (app.m_nxLiveController != null)
                        {
                            app.m_nxLiveController.Cleanup();
                        }
                    }

                    _instance = null;
                }
            }
            catch (Exception ex)
            {
                Global.LogError("AudioVideoViewModel.Instance.DisposeInstance() -> " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the Windows camera privacy settings page through the ms-settings URI scheme.
        /// </summary>
        private void OnCommand_OpenSystemSetting()
        {
            Process.Start("ms-settings:privacy-webcam");
        }

        /// <summary>
        /// Maps level to opacity as 1 − (level × 85 / 100) / 100, so even the top level leaves some
        /// opacity: level 100 gives 0.15, level 50 gives 0.575, and level 0 gives 1. level × 85 is
        /// integer math before the float division. The same opacity is stored in Global for other
        /// consumers.
        /// </summary>
        public void SetTransparentLevel(int level)
        {
            App app = Application.Current as App;

            var effect = psy.WEffectsFactory.CreateTransparentEffect(TRANSPARENT_EFFECT, (1f - (level * 85 / 100f) / 100f));
            Launcher.Studio.Common.Global.currentPersonaOpacity = 1f - (level * 85 / 100f) / 100f;
            app.m_liveController.SetEffect(effect);
        }

        /// <summary>
        /// Swaps the controller's effect between the black-and-white and no-effect names.
        /// </summary>
        public void SetGrayScale(bool isGrayScale)
        {
            App app = Application.Current as App;

            psy.WEffect effect;
            if (isGrayScale)
            {
                effect = psy.WEffectsFactory.CreateEffect(BLACKANDWHITE_EFFECT);
            }
            else
            {
                effect = psy.WEffectsFactory.CreateEffect(NO_EFFECT);
            }
            app.m_liveController.SetEffect(effect);
        }

        /// <summary>
        /// Stores the choice for SetEnableAvatar. When the avatar is enabled, avatar event handling
        /// is switched on only while the background is hidden.
        /// </summary>
        public void SetShowBackground(bool isShowBackground)
        {
            App app = Application.Current as App;
            app.m_liveController.ShowBackground(isShowBackground);
            _isShowBackground = isShowBackground;
            if (app.m_liveController.IsAvatarEnabled())
            {
                if (!isShowBackground)
                {
                    AvatarHelper.EnableAvatarUnityEventHandle();
                }
                else
                {
                    AvatarHelper.DisableAvatarUnityEventHandle();
                }
            }
        }

        public void SetNoEffect()
        {
            App app = Application.Current as App;
            var effect = psy.WEffectsFactory.CreateEffect(NO_EFFECT);
            app.m_liveController.SetEffect(effect);
        }

        public void SetMirror(bool isMirror)
        {
            App app = Application.Current as App;
            app.m_liveController.SetMirror(isMirror);
        }

        public void SetMultiple(bool isMultiple)
        {
        }

        /// <summary>
        /// Case-insensitive substring match of the camera name against four fixed fragments; a null
        /// or empty name returns false.
        /// </summary>
        private bool HasSupportMultiUser(string camera_name)
        {
            if (string.IsNullOrEmpty(camera_name))
            {
                return false;
            }
            else
            {
                string new_cameraname = camera_name.ToLower();
                return (new_cameraname.Contains("asus xtion")
                        || new_cameraname.Contains("kinect")
                        || new_cameraname.Contains("primesense")
                        || new_cameraname.Contains("intel realsense 415")
                       );
            }
        }

        public void SetAutoGE(bool enable)
        {
            App app = Application.Current as App;
            app.m_liveController.SetAutoGE(enable);
        }

        public void SetDisableChair(bool disable)
        {
            App app = Application.Current as App;
            app.m_liveController.SetDisableChair(disable);
        }

        /// <summary>
        /// Applies the same rule as SetShowBackground, using the last stored background choice:
        /// event handling is on only when the avatar is enabled and the background is hidden.
        /// </summary>
        public void SetEnableAvatar(bool enable)
        {
            App app = Application.Current as App;
            app.m_liveController.SetEnableAvatar(enable);
            if(enable && !_isShowBackground)
            {
                AvatarHelper.EnableAvatarUnityEventHandle();
            }
            else
            {
                AvatarHelper.DisableAvatarUnityEventHandle();
            }
        }

        public void SetAvatarModelPath(string path)
        {
            App app = Application.Current as App;
            app.m_liveController.SetAvatarModelPath(path);
        }

        public void AvatarCalibrateTrigger()
        {
            App app = Application.Current as App;
            app.m_liveController.TriggerAvatarCalibration();
        }

        public void SetAnimationState(string state)
        {
            App app = Application.Current as App;
            app.m_liveController.SetAnimationState(state);
        }

        public void SetDefaultIdleAnimation(string state)
        {
            App app = Application.Current as App;
            app.m_liveController.SetDefaultIdleAnimation(state);
        }

        /// <summary>
        /// Copies the delegate to a local before invoking, so a handler removed on another thread
        /// between the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnFrameUpdated(EventArgs e)
        {
            EventHandler handler = FrameUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Relays the controller's avatar-ready flag to subscribers of this view model.
        /// </summary>
        public event EventHandler<bool> AvatarFrameReady;

        protected virtual void OnAvatarFrameReady(bool isReady)
        {
            AvatarFrameReady?.Invoke(this, isReady);
        }
    }
}
