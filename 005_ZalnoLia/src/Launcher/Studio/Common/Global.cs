/*
 * Holds process-wide static state and helpers for the studio UI. This covers flags and events that
 * views read and raise, the per-user project folder with its migration of older layouts, an
 * in-process publish/subscribe channel, logging through the running App, bitmap conversion between
 * WPF and GDI+, per-user registry values, URL path encoding for the drive client, and setup of the
 * drive client and avatar controller. Locks appear only around the thumbnail refresh. That refresh
 * runs StartGetThumbnailTimer, then a 300 ms DispatcherTimer tick, then a background thread that
 * waits for the camera, then RefreshThumbnailEvent on the dispatcher. Drive setup runs from
 * ShowOrHideDriveFeature to InitWebdavClient, which always ends by publishing RefreshDriveFeature.
 */
using Launcher.Manager;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.Drive;
using Launcher.Studio.Views;
using Launcher.Studio.Views.HomePage;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using StudioResources.UserControls;
using Bitmap = System.Drawing.Bitmap;
using Imaging = System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Diagnostics;
using Launcher.Studio.Common.WebDavClient;
using PresenterAvatar.ViewModels;
using FenvoZa;
using System.Security.Principal;

namespace Launcher.Studio.Common
{
    /// <summary>
    /// Every member is static, so all state here is shared by the whole process and survives across
    /// windows and project switches.
    /// </summary>
    public class Global
    {
        /// <summary>
        /// The members keep their default ordinals 0 to 4, so reordering them changes any numeric
        /// value already stored for a stroke kind.
        /// </summary>
        public enum StrokeTypes
        {
            RectangleStroke,
            EllipseStroke,
            LineStroke,
            ImageStroke,
            Stroke,
        }

        public const int MaxTryTimes = 15;
        public static string CurrentProjectID;
        public static TabItemModel CurrentTab;

        public static EventHandler RefreshThumbnailEvent;
        public static EventHandler SaveThumbnailEvent;
        public static EventHandler RenameOnboardingProjectEvent;
        public static EventHandler RedoOnboardingEvent;
        public static EventHandler ShowOnboardingStep10Event;

        public static int processingItemsCount = 0;
        public static bool canSyncDriveData = true;
        /// <summary>
        /// Set only while ShowDriveSubscribeMessage has its prompt open, so a second request during
        /// that time shows no second box.
        /// </summary>
        static bool isShowingSubscriptionMessage = false;
        public static bool isRenameProjectByLocal = true;
        public static bool canMoveWindow = true;
        public static bool isPresenting = false;
        public static bool isSwitchingProject = false;
        public static bool IsOnBoarding = false;
        public static bool CanDrawingProportionShape = false;
        public static bool IsinFullscreen = false;

        public static System.Windows.Controls.Primitives.Popup currentOnOnBoardingSteps = null;

        /// <summary>
        /// Debounce timer for thumbnail refresh, created lazily by StartGetThumbnailTimer and
        /// stopped again by its own tick handler, so each start leads to at most one tick.
        /// </summary>
        private static DispatcherTimer timer;

        public static bool IsHook = false;
        public static bool isDeletingScene = false;
        public static bool IsSelecting = false;
        public static bool IsClosing = false;
        public static bool IsOpening = false;
        public static bool IsCapturing = false;
        public static bool IsSwitchingScene = false;
        /// <summary>
        /// These GUIDs are parsed once when the type initializes; Guid.Parse throws on a malformed
        /// literal, which would make every later use of Global fail with a type initialization
        /// error.
        /// </summary>
        public static Guid strokeType = Guid.Parse("15AFB153-F8A6-4030-821F-26B438A4FD6B");
        public static Guid strokeImage = Guid.Parse("BAFAD26D-BB5B-4A8C-8A38-4631676387F1");
        public static Guid FillColorId = Guid.Parse("F9828564-D218-4BB0-AC7A-BC0BE6D52F0F");

        public static bool isNormalMode = false;
        public static bool isInWidgetsMode = false;

        public static bool isStickySelected = false;

        /// <summary>
        /// Sizes are WPF Size values in device-independent units, used as defaults for new sticky
        /// notes and text views.
        /// </summary>
        public static Size StickyDefaultSize = new Size(120, 120);
        public static Size TextViewDefaultSize = new Size(130, 47);

        public static EventHandler ShowPreviousSceneEvent;
        public static EventHandler ShowNextSceneEvent;
        public static EventHandler StartPersonaEvent;
        public static EventHandler StopPersonaEvent;

        /// <summary>
        /// project xml 文件名字
        /// </summary>
        public const string ProjectXMLFileName = "data.ppstd";

        /// <summary>
        /// project 缩略图
        /// </summary>
        public const string ProjectThumbnailName = "thumbnail.png";

        public const string MilerelPresenterString = "Milerel Presenter";

        public const string MilerelPresenterCache = "Milerel Presenter Cache";

        /// <summary>
        /// The drive folder paths use '/' separators, unlike the local paths in this class that are
        /// built with Path.Combine.
        /// </summary>
        public const string MilerelStudioDriveFolder = "Milerel Presenter/Presenter Studio/Windows";

        public const string MilerelPresenterDriveFolder = "Milerel Presenter";

        public const string MilerelRecordingsDriveFolder = "Milerel Presenter/Presenter Recordings/Windows";

        public static string wordSlash = "{CFED2189-EB42-49A6-AD41-0F180ECA14BD}";
        public static string layerNUllName = "{116202E4-C329-4126-BFF4-F304F79AC1B0}";
        public static long Persona = 0L;
        public static byte[] PersonaBytes = null;
        public static byte[] PersonaBytesBak = null;
        public static int DriveringType = 1;
        public static int PersonaWidth = 1280;
        public static int PersonaHeight = 720;
        public static double personaSizeLeft = 0;
        public static double personaSizeTop = 0;
        public static double personaSizeWidth = 0;
        public static double personaSizeHeight = 0;
        public static double canvasWidth = 0;
        public static double canvasHeight = 0;
        public static double currentPersonaOpacity = 1;
        public static bool IsPresentating = true;
        public static bool ShowSplashBg = true;
        public static System.Drawing.PointF CurrentMousePoint = new System.Drawing.PointF(-1f, -1f);
        public static bool IsOnboardingWindow = false;
        public static Launcher.Studio.Models.StickyEntityModel DuplicateSticky = null;
        public static Launcher.Studio.Views.StickyView DuplicateStickyView = null;

        public static string cutimageName = string.Empty;
        public static bool isCutImage = false;

        public static Window titleWindow = null;
        public static ImageSource DefaultDriverImage
        {
            get
            {
                return _DefaultDriverImage;
            }
        }

        /// <summary>
        /// Built during static initialization from the Default.png path returned by
        /// GetDriverDefaultImage and scaled through ImgManager to 650 by 365, so the first touch of
        /// any Global member requests that file from the application folder.
        /// </summary>
        public static ImageSource DefaultCompanyImage = Launcher.Manager.ImgManager.GetImageThumbnail(GetDriverDefaultImage(), 650, 365);

        /// <summary>
        /// currentScene is also read by the thumbnail worker thread in timer_Tick, not only on the
        /// UI thread.
        /// </summary>
        public static SceneEntityModel currentScene;
        public static SceneListViewModel currentSceneList;

        public const double MaxLowerThirdViewWidth = 554;

        public const double MinLowerThirdViewWidth = 224;

        public const double MinLowerThirdViewHeight = 72;

        /// <summary>
        /// Colour defaults are #RRGGBB hex strings.
        /// </summary>
        public const string DefaultStrokeColorString = "#000000";

        public const string DefaultShapeColorString = "#62B2A5";

        public const string DefaultWidgetsForeground = "#62B2A5";

        public const string DefaultWidgetsBackground = "#62B2A5";

        public static string cutNeedRename = "2DD96E1C-4C9B-40CF-B1ED-ACF3ADB4A488";

        public static string copyNeedRename = "CB3792E8-B44A-4DCC-AAF5-FCF1AABA5A48";

        /// <summary>
        /// Held by the thumbnail worker for its whole wait-and-refresh, so only one worker runs
        /// that body at a time, even if an older worker has not yet noticed its cancellation.
        /// </summary>
        public static object _thRefreshThumbnailLock = new object();

        /// <summary>
        /// The single landmark tracking window, which DisplayLandmarksWindow reuses while it is
        /// visible.
        /// </summary>
        private static LandmarkTracking landmarkTracking;

        /// <summary>
        /// The per-user subfolder is the login name, or the fixed "NoLogin" when no user is logged
        /// in, so projects made before and after login live in different folders.
        /// </summary>
        public static string UserFolderName
        {
            get
            {
                if (string.IsNullOrEmpty(LoginUserName))
                {
                    return "NoLogin";
                }
                else
                    return LoginUserName;
            }
        }
        /// <summary>
        /// Cleared by ResetProjectLocationForLoginUser; whenever it is non-null, the getter below
        /// returns it without touching the disk.
        /// </summary>
        private static string projectLocationForLoginUser = null;
        public static string ProjectLocationForCurrentUser
        {
            get
            {
                if (projectLocationForLoginUser != null)
                {
                    return projectLocationForLoginUser;
                }
                else
                {
                    // The base folder is the configured ProjectsLocation joined with the product
                    // folder name.
                    string projectsLocationBase = Path.Combine(Properties.Settings.Default.ProjectsLocation, MilerelPresenterString);

                    try
                    {
                        // An empty setting falls back to the user's Documents folder
                        // (SpecialFolder.Personal), whatever the variable name says.
                        if (string.IsNullOrEmpty(Properties.Settings.Default.ProjectsLocation))
                        {
                            string desktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            projectsLocationBase = Path.Combine(desktopLocation, MilerelPresenterString);
                        }
                        
                        if (!Directory.Exists(projectsLocationBase))
                        {
                            Directory.CreateDirectory(projectsLocationBase);
                        }

                        // Subfolders are listed before the per-user folder is created, so on the
                        // first run the user folder is not in the list; on later runs the equality
                        // check below skips it.
                        var allProjectSubFolders = Directory.GetDirectories(projectsLocationBase);
                        projectsLocationBase = Path.Combine(projectsLocationBase, UserFolderName);
                        if (!Directory.Exists(projectsLocationBase))
                        {
                            Directory.CreateDirectory(projectsLocationBase);
                        }

                        // Each other subfolder is treated as an old project. A folder without
                        // data.ppstd qualifies only if it holds exactly one *.ppstd file, which is
                        // renamed to data.ppstd; with zero or several such files it stays put, so
                        // another user's folder such as NoLogin, which holds only project
                        // subfolders, is skipped. Example: base\Demo\old.ppstd becomes
                        // base\alice\Demo\data.ppstd when alice is logged in.
                        foreach (var oldProjectFolder in allProjectSubFolders)
                        {
                            if (oldProjectFolder == projectsLocationBase)
                            {
                                continue;
                            }

                            var projectXmlFilePath = Path.Combine(oldProjectFolder, ProjectXMLFileName);
                            if (!File.Exists(projectXmlFilePath))
                            {
                                var dinfo = new DirectoryInfo(oldProjectFolder);
                                var fileInfos = dinfo.GetFiles("*.ppstd");
                                if (fileInfos.Length == 1)
                                {
                                    System.IO.File.Move(fileInfos[0].FullName, projectXmlFilePath);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            string userLoginFolder = Path.Combine(projectsLocationBase, new DirectoryInfo(oldProjectFolder).Name);

                            // A project whose name already exists in the user folder is not moved
                            // and stays in the base folder, so nothing is overwritten.
                            if(!Directory.Exists(userLoginFolder))
                            {
                                Directory.Move(oldProjectFolder, userLoginFolder);
                            }
                        }

                        // Recordings are moved only after the project folders; if anything above
                        // throws, this step is skipped for this read.
                        RecordingDatasManager.MoveRecordingsToUser();
                    }
                    catch (Exception ex)
                    {
                        // A failure is only logged and the computed path is still returned, even
                        // if that folder was not created.
                        LogError("GetProjectLocationForCurrentUser error: " + ex);
                    }

                    return projectsLocationBase;
                }
            }
        }

        /// <summary>
        /// The next read of ProjectLocationForCurrentUser recomputes the location, for example
        /// after a different user logs in.
        /// </summary>
        public static void ResetProjectLocationForLoginUser()
        {
            projectLocationForLoginUser = null;
        }


        /// <summary>
        /// Built from the LOCALAPPDATA environment variable on every read and never created here;
        /// if the variable is unset, the result begins with a backslash.
        /// </summary>
        public static string CopyAndcutPath
        {
            get { return Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\Milerel\\CopyTemp"; }
        }

        private static string _MilerelPresenterCacheLocation = null;
        /// <summary>
        /// The path is computed once; the Create option makes Windows create LocalApplicationData
        /// if it is missing. Existence is checked on every read, so a deleted cache folder is
        /// recreated on next access, and a creation failure is only logged.
        /// </summary>
        public static string MilerelPresenterCacheLocation
        {
            get
            {
                if (_MilerelPresenterCacheLocation == null)
                {
                    _MilerelPresenterCacheLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "milerel\\Milerel Presenter Cache");
                }
                try
                {
                    if (!Directory.Exists(_MilerelPresenterCacheLocation))
                    {
                        Directory.CreateDirectory(_MilerelPresenterCacheLocation);
                    }
                }
                catch (Exception ex)
                {
                    LogError("Create MilerelPresenterCacheLocation error: " + ex);
                }

                return _MilerelPresenterCacheLocation;
            }
        }

        /// <summary>
        /// This is an in-process broadcast. Handlers run synchronously on the publisher's thread in
        /// subscription order, and a handler that throws stops the later ones and propagates to the
        /// caller of Publish.
        /// </summary>
        public static event GlobalEventHandler<GlobalEventArgs> GlobalEvent;

        public static void Publish(GlobalEventArgs args)
        {
            if (GlobalEvent != null)
            {
                GlobalEvent(args);
            }
        }

        /// <summary>
        /// The static event keeps every subscriber reachable until UnSubscribe removes the same
        /// delegate; subscribing the same handler twice makes it run twice per Publish.
        /// </summary>
        public static void Subscribe(GlobalEventHandler<GlobalEventArgs> eventHandler)
        {
            GlobalEvent += eventHandler;
        }

        public static void UnSubscribe(GlobalEventHandler<GlobalEventArgs> eventHandler)
        {
            GlobalEvent -= eventHandler;
        }

        /// <summary>
        /// The log helpers write through the running App's logger and silently do nothing when
        /// Application.Current is not an App, for example before the application object exists.
        /// </summary>
        public static void LogInfo(string info)
        {
            var app = Application.Current as App;
            if (app != null)
            {
                app.m_logger.Log(psy.Severity.Info, info);
            }
        }

        public static void LogWarning(string info)
        {
            var app = Application.Current as App;
            if (app != null)
            {
                app.m_logger.Log(psy.Severity.Warning, info);
            }
        }

        /// <summary>
        /// Adds WS_EX_TOOLWINDOW to titleWindow's extended style, which keeps that window off the
        /// taskbar and out of the Alt+Tab list. titleWindow must already be set, as ShowTempWindow
        /// does, and WindowInteropHelper.Handle is zero until the native window exists.
        /// </summary>
        public static void SetTitleWindowStyle()
        {
            var wndHelper = new WindowInteropHelper(titleWindow);

            // Read-modify-write keeps every existing extended style bit and only ORs in the
            // tool-window flag.
            var exStyle = (int)WindowStyleAPI.GetWindowLong(wndHelper.Handle, (int)WindowStyleAPI.GetWindowLongFields.GWL_EXSTYLE);

            exStyle |= (int)WindowStyleAPI.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            WindowStyleAPI.SetWindowLong(wndHelper.Handle, (int)WindowStyleAPI.GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
        }

        public static void LogError(string info)
        {
            var app = Application.Current as App;
            if (app != null)
            {
                app.m_logger.Log(psy.Severity.Error, info);
            }
        }

        public static void LogDebug(string info)
        {
            var app = Application.Current as App;
            if (app != null)
            {
                app.m_logger.Log(psy.Severity.Debug, info);
            }
        }

        /// <summary>
        /// Hit test in the element's own coordinates, edges included. Example: for a 100 by 50
        /// element, (100, 50) is inside and (100.5, 10) is not.
        /// </summary>
        public static bool IsDownInControl(FrameworkElement element, Point downPoint)
        {
            return (downPoint.X >= 0 && downPoint.Y >= 0 && (downPoint.X <= element.ActualWidth) && (downPoint.Y <= element.ActualHeight));
        }

        /// <summary>
        /// Same test, using the mouse position relative to the element at the moment of the call; a
        /// null element returns false instead of throwing.
        /// </summary>
        public static bool IsDownInControl(FrameworkElement element)
        {
            if (element == null)
                return false;
            Point downPoint = Mouse.GetPosition(element);
            return (downPoint.X >= 0 && downPoint.Y >= 0 && (downPoint.X <= element.ActualWidth) && (downPoint.Y <= element.ActualHeight));
        }

        /// <summary>
        /// Scans all application windows and returns the last one whose Title matches exactly, or
        /// null if none does; Application.Windows must be read on the UI thread.
        /// </summary>
        public static Window GetWindow(string title)
        {
            Window window = null;
            foreach (Window item in Application.Current.Windows)
            {
                if (item.Title == title)
                {
                    window = item;
                }

            }
            return window;
        }

        /// <summary>
        /// Remembers the last state requested through ShowLoading, even when no view was visible to
        /// show it.
        /// </summary>
        public static bool IsShowLoading = false;
        public static void ShowLoading(Boolean isShowLoading)
        {
            IsShowLoading = isShowLoading;
            // The center panel's own loading view follows the flag only while that window is
            // visible.
            if (CenterPanelWindow.Instance.IsVisible)
            {
                CenterPanelWindow.Instance.loadingView.Visibility = isShowLoading ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }

            // In the project window, showing uses only the mask when the center panel is visible,
            // otherwise the full loading view; hiding collapses both, so no mask is left behind.
            var window = GetWindow("Milerel Presenter Studio");
            var projectView = window as ProjectMainView;
            if (projectView != null && projectView.loadingView != null)
            {
                if (isShowLoading == true)
                {
                    if (CenterPanelWindow.Instance.IsVisible)
                    {
                        projectView.loadingMask.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        projectView.loadingView.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    projectView.loadingView.Visibility = System.Windows.Visibility.Collapsed;
                    projectView.loadingMask.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Re-encodes sourceImage as PNG into destImage only when destImage does not exist; an
        /// existing file is left untouched whatever it holds. sourceImage must be a string that Uri
        /// accepts as an absolute path or URI.
        /// </summary>
        public static void CreateImageIfNotExist(string sourceImage, string destImage)
        {
            if (!File.Exists(destImage))
            {
                var imagesource = new BitmapImage(new Uri(sourceImage));

                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(imagesource));
                using (FileStream stream = new FileStream(destImage, FileMode.Create))
                {
                    encoder.Save(stream);
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Always rewrites destImage. IgnoreImageCache forces a fresh read instead of a cached
        /// decode of the same URI, and OnLoad decodes the whole image at EndInit so the source file
        /// is not held open afterward.
        /// </summary>
        public static void CreateOrReplaceImage(string sourceImage, string destImage)
        {
            var imagesource = new BitmapImage();
            imagesource.BeginInit();
            imagesource.UriSource = new Uri(sourceImage);
            imagesource.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            imagesource.CacheOption = BitmapCacheOption.OnLoad;
            imagesource.EndInit();
            
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(imagesource));
            using (FileStream stream = new FileStream(destImage, FileMode.Create))
            {
                encoder.Save(stream);
                stream.Close();
            }
        }

        /// <summary>
        /// Renders the element at the given pixel size; a width or height of 0 means the element's
        /// ActualWidth or ActualHeight truncated to int. x and y are passed as the DPI arguments of
        /// RenderTargetBitmap. Exceptions are swallowed, and null comes back when the bitmap could
        /// not be created.
        /// </summary>
        public static BitmapSource GetThumbnail(FrameworkElement element, int width = 0, int height = 0, int x = 0, int y = 0)
        {
            RenderTargetBitmap bmp = null;
            try
            {
                if (width == 0)
                    width = (int)element.ActualWidth;
                if (height == 0)
                    height = (int)element.ActualHeight;
                bmp = new RenderTargetBitmap(width, height, x, y, System.Windows.Media.PixelFormats.Default);
                bmp.Render(element);
            }
            catch
            {
            }

            return bmp;
        }

        /// <summary>
        /// Converts at the source's own pixel size.
        /// </summary>
        public static Bitmap BitmapSourceToBitmap(BitmapSource source)
        {
            return BitmapSourceToBitmap(source, source.PixelWidth, source.PixelHeight);
        }

        /// <summary>
        /// Creates a GDI+ Bitmap and copies the WPF pixels into it. The source format name is
        /// mapped to a GDI+ format with the same bytes per pixel, and any other format keeps the 24
        /// bpp default. On failure the half-built bitmap is disposed and null is returned; a
        /// non-null result belongs to the caller, who must dispose it.
        /// </summary>
        public static Bitmap BitmapSourceToBitmap(BitmapSource source, int width, int height)
        {
            Bitmap bmp = null;

            try
            {
                var pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                switch (source.Format.ToString())
                {
                    case "Rgb24":
                    case "Bgr24":
                        pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                        break;
                    case "Bgra32":
                        pf = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
                        break;
                    case "Bgr32":
                        pf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
                        break;
                    case "Pbgra32":
                        pf = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                        break;
                }

                bmp = new Bitmap(width,
                                 height,
                                 pf);

                var data = bmp.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
                                        System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                        pf);

                // Int32Rect.Empty copies the whole source, and the buffer size is Height times
                // Stride of the locked area. Example: 101 by 50 pixels at 24 bpp needs 303 bytes
                // per row, padded to a stride of 304, so 15200 bytes.
                source.CopyPixels(Int32Rect.Empty,
                                  data.Scan0,
                                  data.Height * data.Stride,
                                  data.Stride);

                bmp.UnlockBits(data);
            }
            catch
            {
                if (bmp != null)
                {
                    bmp.Dispose();
                    bmp = null;
                }
            }

            return bmp;
        }

        /// <summary>
        /// Arms the 300 ms debounce; the tick handler stops the timer again, so each armed period
        /// leads to one refresh attempt.
        /// </summary>
        public static void StartGetThumbnailTimer()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(300);
                timer.Tick += timer_Tick;
            }
            else
            {
                timer.Start();
            }
        }

        /// <summary>
        /// Token source of the latest worker thread; each new worker replaces it, and a newer tick
        /// or StopGetThumbnailTimer cancels it.
        /// </summary>
        private static CancellationTokenSource _ctsRefreshThumbnail = null;
        /// <summary>
        /// True only while a worker thread is alive, its token source exists and no cancellation
        /// has been requested; a token taken from a CancellationTokenSource always reports
        /// CanBeCanceled.
        /// </summary>
        public static bool RefreshThumbnailIsRunning()
        {
            return thRefreshThumbnail != null && thRefreshThumbnail.IsAlive && _ctsRefreshThumbnail != null && _ctsRefreshThumbnail.Token.CanBeCanceled && !_ctsRefreshThumbnail.Token.IsCancellationRequested;
        }
        /// <summary>
        /// Serializes the cancel-then-spawn sequence in timer_Tick.
        /// </summary>
        private static object _cancelLock = new object();
        static Thread thRefreshThumbnail = null;
        /// <summary>
        /// Each tick cancels the previous worker and starts a new background thread. The new thread
        /// first waits for _thRefreshThumbnailLock, so it begins only after any older worker has
        /// left, and then creates its own token source.
        /// </summary>
        static void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();

            lock (_cancelLock)
            {
                if (RefreshThumbnailIsRunning())
                {
                    _ctsRefreshThumbnail.Cancel();
                    LogInfo("StopGetThumbnailTimer: _ctsRefreshThumbnail cancel");
                }

                thRefreshThumbnail = new Thread(() =>
                {
                    lock (_thRefreshThumbnailLock)
                    {
                        _ctsRefreshThumbnail = new CancellationTokenSource();
                        try
                        {
                            // Polls every 100 ms while the current scene shows the persona, a
                            // camera is running and the live controller has not captured, so the
                            // refresh waits until one of these stops. Each poll checks for
                            // cancellation, which ends the wait by throwing
                            // OperationCanceledException; that exception is caught and logged
                            // below.
                            while (currentScene != null && currentScene.ShowPersona && !Global.IsUECaptured() && CameraManager.HasCameraRunning)
                            {
                                _ctsRefreshThumbnail.Token.ThrowIfCancellationRequested();
                                Thread.Sleep(100);
                            }

                            // Raises the refresh event on the UI dispatcher through Invoke, which
                            // blocks the worker until the handlers return. The event is skipped
                            // entirely while a scene switch is in progress, and cancellation is
                            // checked once more just before raising it.
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (!Global.IsSwitchingScene)
                                {
                                    try
                                    {
                                        _ctsRefreshThumbnail.Token.ThrowIfCancellationRequested();
                                        if (RefreshThumbnailEvent != null)
                                            RefreshThumbnailEvent(null, null);
                                    }
                                    catch (OperationCanceledException ex)
                                    {
                                        LogInfo(ex.Message ?? "");
                                    }
                                }
                            }));
                        }
                        catch (OperationCanceledException ex)
                        {
                            LogInfo(ex.Message ?? "");
                        }
                    }
                });
                // A background thread, so a worker still waiting does not keep the process alive
                // at exit.
                thRefreshThumbnail.IsBackground = true;
                thRefreshThumbnail.Start();
            }
        }

        /// <summary>
        /// Cancels a running worker and stops a pending tick; a worker already inside the
        /// dispatcher call keeps running until its handlers return.
        /// </summary>
        public static void StopGetThumbnailTimer()
        {
            if (RefreshThumbnailIsRunning())
            {
                _ctsRefreshThumbnail.Cancel();
                LogInfo("StopGetThumbnailTimer: _ctsRefreshThumbnail cancel");
            }
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Writes a string value under the application's fixed subkey of HKEY_CURRENT_USER;
        /// CreateSubKey also opens the key if it already exists. Blank names are ignored. For
        /// ProjectsLocation, an empty, whitespace or "Not available" value is replaced by the
        /// Documents folder path. Exceptions are logged with their message only.
        /// </summary>
        public static void RegisterCurrentUserData(string name, string value)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Milerel\\Live");
                    if (name == "ProjectsLocation")
                        key.SetValue(name, string.IsNullOrWhiteSpace(value) || value == "Not available" ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : value);
                    else
                    {
                        key.SetValue(name, value);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogError("Register ProjectsLocation exception, error: " + ex.Message);
            }
            
        }

        /// <summary>
        /// Returns the raw registry object, or null when the name is blank, the key or value is
        /// missing, or reading fails.
        /// </summary>
        public static object GetCurrentUserDataFromRegister(string name)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    RegistryKey readkey = Registry.CurrentUser.OpenSubKey("Software\\Milerel\\Live");
                    if (readkey != null)
                    {
                        return readkey.GetValue(name);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogError("Get Current User Data From Register exception, error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The registry value wins. Otherwise a non-empty name from the older application setting
        /// is moved: it is cleared in settings, settings are saved, and the name is written to the
        /// registry, so the next call finds it there. Returns an empty string when neither source
        /// holds a name or reading fails.
        /// </summary>
        public static string GetPreviousSelectedCameraName()
        {
            string previousSelectedCameraName = string.Empty;
            try
            {
                RegistryKey readkey = Registry.CurrentUser.OpenSubKey("Software\\Milerel\\Live");
                object res = null;
                if (readkey != null && (res = readkey.GetValue("SelectedCameraName")) != null)
                {
                    previousSelectedCameraName = res.ToString();
                }
                else
                {
                    previousSelectedCameraName = Launcher.Properties.Settings.Default.SelectedCameraName;

                    if (!string.IsNullOrEmpty(previousSelectedCameraName))
                    {
                        Launcher.Properties.Settings.Default.SelectedCameraName = string.Empty;
                        Launcher.Properties.Settings.Default.Save();
                        SaveSelectedCameraName(previousSelectedCameraName);
                    }
                }
                if (readkey != null)
                {
                    readkey.Close();
                }
            }
            catch (Exception ex)
            {
                LogError("GetPreviousSelectedCameraName error: " + ex);
            }

            return previousSelectedCameraName;
        }

        /// <summary>
        /// Reports only whether the value exists; its content is never checked.
        /// </summary>
        public static bool HasMoveDataForDriveKey()
        {
            bool hasMoveData = false;
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Milerel\\Live");
                if (key != null)
                {
                    object val = key.GetValue("MoveDataForDrive");
                    hasMoveData = val != null;
                }
                if (key != null)
                {
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                LogError("HasMoveDataForDriveKey error: " + ex);
            }

            return hasMoveData;
        }

        /// <summary>
        /// Opens the key writable, creating it if absent, and writes "1" only when the value is
        /// missing, so repeated calls leave the registry unchanged.
        /// </summary>
        public static void SaveMoveDataForDriveKey()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Milerel\\Live", true);

                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey("Software\\Milerel\\Live");
                }
                if (key != null)
                {
                    object val = key.GetValue("MoveDataForDrive");
                    if (val == null)
                    {
                        key.SetValue("MoveDataForDrive", "1");
                    }
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                LogError("SaveMoveDataForDriveKey error: " + ex);
            }
        }

        /// <summary>
        /// Null is stored as an empty string. The write is skipped when the stored value already
        /// equals the name, so saving the same camera again does not touch the registry.
        /// </summary>
        public static void SaveSelectedCameraName(string cameraName)
        {
            try
            {
                if (cameraName == null)
                {
                    cameraName = string.Empty;
                }

                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Milerel\\Live", true);

                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey("Software\\Milerel\\Live");
                }
                if (key != null)
                {
                    object val = key.GetValue("SelectedCameraName");

                    if (val == null || val.ToString() != cameraName)
                    {
                        key.SetValue("SelectedCameraName", cameraName);
                    }
                    key.Close();
                }
            }
            catch (Exception ex)
            {
                LogError("SaveSelectedCameraName error: " + ex);
            }
        }

        /// <summary>
        /// Expects a drive letter without a colon, such as "C", which becomes "C:\" to match
        /// DriveInfo.Name. Returns TotalFreeSpace in GiB, so 5368709120 bytes gives 5.0. An unknown
        /// letter, or a letter passed with its colon ("C::\"), gives 0.
        /// </summary>
        public static double GetHardDiskFreeSpace(string str_HardDiskName)
        {
            double totalSpaceG = 0.0;
            str_HardDiskName = str_HardDiskName + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName)
                {
                    totalSpaceG = drive.TotalFreeSpace * 1.0 / 1024 / 1024 / 1024;
                }
            }
            return totalSpaceG;
        }

        /// <summary>
        /// True when the drive holding the project folder has more than 1 GiB free. The drive
        /// letter is the prefix of the project path whose length equals the colon position in the
        /// application's base directory; with a base such as "C:\App\", that is 1, so
        /// "D:\Projects\..." gives "D". Reading ProjectLocationForCurrentUser may itself create
        /// folders and move projects. Any exception is logged and gives false.
        /// </summary>
        public static bool CanUseProjectLocation()
        {
            try
            {
                var projectLocation = Global.ProjectLocationForCurrentUser;
                var driveName = projectLocation.Substring(0, AppDomain.CurrentDomain.BaseDirectory.IndexOf(':'));
                double freeSpace = Global.GetHardDiskFreeSpace(driveName);

                return freeSpace > 1.0;
            }
            catch (Exception ex)
            {
                LogError("CheckEnoughDiskSpace error: " + ex);
            }

            return false;
        }

        /// <summary>
        /// Decodes the base64 bytes, loads them with GDI+, re-encodes them as PNG and loads that
        /// into a BitmapImage. OnLoad reads the stream fully at EndInit so it can be disposed right
        /// after, and Freeze makes the image usable from other threads. Bad base64 or bad image
        /// data returns null.
        /// </summary>
        public static BitmapImage Base64StringToBitmap(string base64String)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(base64String);

                using (MemoryStream memoryStream = new MemoryStream(bytes))
                {
                    using (Bitmap image = new Bitmap(memoryStream))
                    {
                        BitmapImage bitmap = new BitmapImage();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            bitmap.BeginInit();
                            bitmap.StreamSource = ms;
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            bitmap.Freeze();
                            ms.Close();
                        }
                        memoryStream.Close();
                        return bitmap;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes the base64 image and writes it to the path as PNG, whatever its source format.
        /// Every error, from bad input to an unwritable path, is swallowed without any signal to
        /// the caller.
        /// </summary>
        public static void Base64StringSaveTofile(string base64String, string Path)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(base64String);
                using (MemoryStream memoryStream = new MemoryStream(bytes))
                {
                    using (Bitmap image = new Bitmap(memoryStream))
                    {
                        BitmapImage bitmap = new BitmapImage();
                        using (MemoryStream ms = new MemoryStream())
                        {
                            image.Save(Path, System.Drawing.Imaging.ImageFormat.Png);
                            ms.Close();
                        }
                        memoryStream.Close();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Encodes the WPF image to PNG, reloads it with GDI+ and saves it as PNG again before
        /// converting the bytes to base64, so the output is the GDI+ encoding. Returns an empty
        /// string on any failure.
        /// </summary>
        public static string BitmapToBase64String(Imaging.BitmapImage image)
        {
            try
            {
                string str;

                using (MemoryStream pngStream = new MemoryStream())
                {
                    BitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(image));
                    enc.Save(pngStream);
                    pngStream.Position = 0;

                    using (Bitmap bitmap = new Bitmap(pngStream))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            byte[] full = new byte[ms.Length];
                            ms.Position = 0;
                            ms.Read(full, 0, (int)ms.Length);
                            ms.Close();
                            str = Convert.ToBase64String(full);
                        }
                    }
                }

                return str;
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// Deletes the folder recursively and retries after 100 ms only on IOException, such as a
        /// file briefly in use; other exceptions propagate. tryCount is tested before it is
        /// decremented, so starting from 5 up to 6 attempts run before giving up. Returns true when
        /// the folder is gone afterward, including when it never existed.
        /// </summary>
        public static bool DeleteDirectory(string path)
        {
            bool actived = false;
            if (!Directory.Exists(path))
            {
                actived = true;
            }
            else
            {
                int tryCount = 5;
                while (true)
                {
                    if (tryCount-- < 0)
                    {
                        break;
                    }

                    try
                    {
                        Directory.Delete(path, true);
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    break;
                }

                if (!Directory.Exists(path))
                {
                    actived = true;
                }
            }

            return actived;
        }

        /// <summary>
        /// Both asset paths are formed from AppDomain.CurrentDomain.BaseDirectory plus a videoFile
        /// subpath; nothing here checks that the files exist.
        /// </summary>
        public static string GetDriverDefaultImage()
        {
            return string.Format("{0}videoFile\\Default.png", AppDomain.CurrentDomain.BaseDirectory);
        }

        public static string GetMousePointerImage()
        {
            return string.Format("{0}videoFile\\cursor.ico", AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Records "Pro" as the chosen mode and saves settings before switching. It then shows the
        /// hidden helper window, which becomes titleWindow and ensures a RecordingManager once
        /// loaded, and hands over to the App's production mode.
        /// </summary>
        public static void StartProductionMode()
        {
            Properties.Settings.Default.ChoosenLauncherMode = "Pro";
            Properties.Settings.Default.IsRestarting = false;
            Properties.Settings.Default.ActiveMode = "None";
            Properties.Settings.Default.Save();

            ShowTempWindow();
            App app = System.Windows.Application.Current as App;
            app.StartProductionMode();
        }

        /// <summary>
        /// Same settings sequence with "Studio"; it then opens the project management view through
        /// a new ProjectMainView's view model.
        /// </summary>
        public static void StartStudioMode()
        {
            Properties.Settings.Default.ChoosenLauncherMode = "Studio";
            Properties.Settings.Default.IsRestarting = false;
            Properties.Settings.Default.ActiveMode = "None";
            Properties.Settings.Default.Save();

            ShowTempWindow();

            ProjectMainView projectMainView = new ProjectMainView();
            ProjectMainViewModel projectMainVM = projectMainView.GetViewModel();
            projectMainVM.ShowProjectManageView();
        }

        private static ImageSource _DefaultDriverImage = null;

        public static bool EnableDriveFeature = true;

        /// <summary>
        /// Becomes true on the first enabling call of ShowOrHideDriveFeature; after that, toggling
        /// only republishes RefreshDriveFeature and never reinitializes the client.
        /// </summary>
        public static bool HasEnableDriveFeatureBefore = false;

        public static bool DriveSubscriptionExpired = false;
        public static RalbeRex.SubscriptionStatus SubscriptionStatus = RalbeRex.SubscriptionStatus.Free;

        /// <summary>
        /// On the first enabling call it picks credentials. The default is the App's stored
        /// password with a null authType; the Azure access token or the Google refresh token
        /// replaces it when that login mode is set, with authType naming the provider. A disabling
        /// call made before any enabling changes only the flag and publishes nothing.
        /// </summary>
        public static void ShowOrHideDriveFeature(bool enableFeature)
        {
            EnableDriveFeature = enableFeature;
            if (HasEnableDriveFeatureBefore)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshDriveFeature, null));
            }
            else
            {
                if (EnableDriveFeature)
                {
                    HasEnableDriveFeatureBefore = true;
                    var app = Application.Current as App;
                    var accessToken = app.m_password;
                    string authType = null;

                    if (Properties.Settings.Default.IsAzureLogin)
                    {
                        accessToken = Properties.Settings.Default.AzureAccrssToken;
                        authType = "azure";
                    }
                    else if (Properties.Settings.Default.GoogleLogin)
                    {
                        accessToken = Properties.Settings.Default.GoogleOAuthRefreshToken;
                        authType = "google";
                    }

                    InitWebdavClient(LoginUserEmail, accessToken, authType);
                }
            }
        }

        public static string LoginUserName = null;
        public static string LoginUserEmail = null;

        /// <summary>
        /// True if the name contains any character that Windows forbids in file names, or '&amp;';
        /// a null name throws NullReferenceException.
        /// </summary>
        public static bool HasInvalidCharacters(string itemName)
        {
            return itemName.IndexOfAny(new char[] { '*', ':', '|', '?', '\\', '/', '"', '<', '>', '&' }) >= 0;
        }

        /// <summary>
        /// Percent-encodes a fixed set of characters with the uppercase hex of their code, so '='
        /// (61) becomes "%3D" and '#' becomes "%23". '%' itself is left alone, so an already
        /// encoded "%3D" is unchanged and a second pass gives the same result.
        /// </summary>
        public static string UrlEncodeSpecialCharacters(string url)
        {
            char[] specialChars = { '=', '!', '#', '$', '+', ';', ',', '[', ']', '\'' };
            foreach (char specialChar in specialChars)
            {
                int specialCharHexNumber = specialChar;

                url = url.Replace(specialChar.ToString(), "%" + specialCharHexNumber.ToString("X2"));
            }

            return url;
        }

        /// <summary>
        /// Encodes one path segment. '/' is not in the pass-through set and becomes "%2f", which is
        /// why UrlPathEncode splits on it first. Example: "a b/é" becomes "a%20b%2f%c3%a9", with
        /// lowercase hex throughout.
        /// </summary>
        public static string EncodeUrlString(string itemName)
        {
            // skip null strings
            if (itemName == null)
                return null;

            // iterate each char and encode only what needs to be encoded
            StringBuilder sb = new StringBuilder();
            char[] itemChars = itemName.ToCharArray();
            foreach (char itemChar in itemChars)
            {
                // convert decimal value to int
                int intValue = itemChar;
                // determine number as char
                if (
                    (intValue >= 48 && intValue <= 57) // 0-9
                    || (intValue >= 65 && intValue <= 90) // A-Z
                    || (intValue >= 97 && intValue <= 122) // a-z
                    || (intValue == 46) // .
                    || (intValue == 64) // @
                    || (intValue == 126) // ~
                    || (intValue == 40) // (
                    || (intValue == 41) // )
                    || (intValue == 45) // -
                    || (intValue == 95) // _
                   )
                {
                    // append char
                    sb.Append(itemChar.ToString());
                }
                else
                {
                    // need to make this char a part of the URL later since this can only be 8bits
                    // and c# chars are UTF-16
                    if (intValue > 127)
                    {
                        //https://stackoverflow.com/questions/4071576/url-encoding-utf-8
                        // 127 is hackish treshold but this is done to not break encoding of languages that use chars
                        // between [128, 256]

                        //get the bytes of that utf-16 char.
                        var chr = itemChar.ToString();
                        byte[] utf8bytes = System.Text.Encoding.UTF8.GetBytes(chr);
                        foreach (byte utf8byte in utf8bytes)
                        {
                            sb.Append("%" + utf8byte.ToString("x2"));
                        }
                    }
                    else
                    {
                        // append char as hexadecimal and add % to previous result as URL entities are % + 2 hex numbers
                        sb.Append("%" + intValue.ToString("x2"));
                    } // if-else
                } // if-else
            } // foreach

            // return encoded string
            return sb.ToString();
        }

        /// <summary>
        /// Encodes each '/'-separated segment with EncodeUrlString and joins them again. Empty
        /// segments are dropped, so "/a b//c" becomes "/a%20b/c". A leading slash is kept, and a
        /// trailing one only if the input had it; "/" stays "/" and "" stays "".
        /// </summary>
        public static string UrlPathEncode(string str)
        {
            // skip null strings
            if (str == null)
                return null;

            var paths = str.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            StringBuilder sb = new StringBuilder();

            if (str.StartsWith("/"))
            {
                sb.Append("/");
            }

            foreach (var path in paths) {
                var encodePath = EncodeUrlString(path);
                sb.Append(encodePath);
                sb.Append("/");
            }

            if (!str.EndsWith("/"))
            {
                return sb.ToString().TrimEnd(new[] { '/' });
            }

            // return encoded string
            return sb.ToString();
        }

        /// <summary>
        /// async void, so callers cannot await it, and every exception has to be caught by the try
        /// here. When either the stored app password or the drive refresh token is empty, a new app
        /// password is created, the client is set up and a full project sync is awaited before
        /// SyncProjectsCommand is published. Otherwise the decrypted stored app password is reused
        /// and the sync trigger starts without an immediate sync. The finally publishes
        /// RefreshDriveFeature whether setup succeeded or failed.
        /// </summary>
        public static async void InitWebdavClient(string userName, string password, string authType)
        {
            try
            {
                var defaultAppPassword = Properties.Settings.Default.AppPassword;
                var defaultDriveRefreshToken = Properties.Settings.Default.Drive_RefreshToken;

                var tokenSecureString = DataProtection.DecryptString(defaultDriveRefreshToken);
                var token = DataProtection.ToInsecureString(tokenSecureString);

                AppPasswordManager.Instance.InitUserInfo(userName, password, authType);

                if (string.IsNullOrEmpty(defaultAppPassword) || string.IsNullOrEmpty(defaultDriveRefreshToken))
                {
                    await AppPasswordManager.Instance.CreatAppPassword();

                    WebDAVClient.WebdavLib.Instance.InitClient(userName);

                    DriveSyncTrigger.Instance.StartSyncTrigger();

                    await DriveSyncTrigger.Instance.SyncProjects();
                    Global.Publish(new GlobalEventArgs(EnumCommandType.SyncProjectsCommand, null));
                }
                else
                {
                    LogInfo("App password is exist...");

                    var appPasswordSecureString = DataProtection.DecryptString(defaultAppPassword);
                    var appPassword = DataProtection.ToInsecureString(appPasswordSecureString);

                    AppPasswordManager.Instance.InitAppPassword(appPassword);
                    WebDAVClient.WebdavLib.Instance.InitClient(userName);
                    DriveSyncTrigger.Instance.StartSyncTrigger();
                }
            }
            catch (Exception ex)
            {
                LogError("WebdavLib InitClient error: " + ex);
            }
            finally
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshDriveFeature, null));
            }
        }

        /// <summary>
        /// Shows a one-button prompt with the no-space title and empty content, owned by the given
        /// window.
        /// </summary>
        public static void ShowNoEngoughDriveSpacePopup(Window owner)
        {
            PresenterMessageBox.Show(owner, LocalText.Lang.Drive_NoEngoughSpaceTitle, "", Launcher.LocalText.Lang.OkayText, PresenterMessageBoxButton.OK);
        }

        /// <summary>
        /// Returns false when no user is logged in or the drive is usable. Returns true when the
        /// drive feature is off or the subscription has expired, after offering a subscribe prompt.
        /// The prompt runs through Dispatcher.Invoke, so a caller on another thread waits until it
        /// closes; a Yes answer opens the configured subscribe URL through explorer.exe.
        /// </summary>
        public static bool ShowDriveSubscribeMessage()
        {
            if(string.IsNullOrEmpty(LoginUserName))
            {
                return false;
            }

            if (!EnableDriveFeature || DriveSubscriptionExpired)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    PresenterMessageBoxResult result = PresenterMessageBoxResult.Yes;
                    // If a prompt is already open, nothing new is shown, but the method still
                    // returns true.
                    if (!isShowingSubscriptionMessage)
                    {
                        isShowingSubscriptionMessage = true;
                        Window window = Global.GetWindow("Milerel Presenter Studio");
                        result = PresenterMessageBox.Show(window, LocalText.Lang.Drive_SubscriptionEndTitle, LocalText.Lang.Drive_SubscriptionEndContent, Launcher.LocalText.Lang.CancelText, LocalText.Lang.Drive_Subscribe, PresenterMessageBoxButton.OKCancel, PresenterMessageBoxResult.No);
                        isShowingSubscriptionMessage = false;
                        if (result == PresenterMessageBoxResult.Yes)
                        {
                            Process.Start("explorer.exe", Properties.Settings.Default.Drive_SubscribeUrl);
                        }
                    }
                }
                ));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates an invisible helper window: zero size, placed far below the screen, borderless
        /// and without a taskbar button. It is stored as titleWindow, the target of
        /// SetTitleWindowStyle, and its Loaded handler makes sure the App has a RecordingManager.
        /// </summary>
        static void ShowTempWindow()
        {
            Window window = new Window();
            window.Loaded += MainWindow_Loaded;
            window.Height = 0;
            window.Width = 0;
            window.Top = 100000;
            window.Title = "Milerel Presenter Main";
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            window.Show();
            titleWindow = window;
        }

        /// <summary>
        /// Creates the App's RecordingManager only if none exists yet, so the helper window of each
        /// mode switch reuses the existing one.
        /// </summary>
        static void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (app.recordingManager == null)
            {
                app.recordingManager = new RecordingManager();
            }
        }

        /// <summary>
        /// True only when the App, its live controller and that controller's capture state are all
        /// present and true; false outside the running App.
        /// </summary>
        public static bool IsUECaptured()
        {
            App app = Application.Current as App;
            bool isNormal = app != null && app.m_liveController != null && app.m_liveController.IsCaptured();
            return isNormal;
        }

        /// <summary>
        /// Forwards one avatar setting to the live controller, chosen by AdjustType; All sends
        /// camera position, mouth value, mic index and both tracker flags in a single call.
        /// CameraPosition must be non-null for the CameraPosition and All types. Nothing happens
        /// without an App, a live controller or an adjustment.
        /// </summary>
        public static void AppyAvatarAdjustment(AvatarAdjustment adjustment)
        {
            App app = Application.Current as App;
            if (app != null && app.m_liveController != null && adjustment != null)
            {
                switch (adjustment.AdjustType)
                {
                    case AvatarAdjustmentType.CameraPosition:
                        app.m_liveController.SetAvatarCameraPosition(adjustment.CameraPosition.CameraWidth, adjustment.CameraPosition.CameraHeight, adjustment.CameraPosition.CameraZoom);
                        break;
                    case AvatarAdjustmentType.MouthSensitivity:
                        app.m_liveController.SetAvatarMouthSmoothing(adjustment.MouthSensitivity);
                        break;
                    case AvatarAdjustmentType.EnableHandTracking:
                        app.m_liveController.SetAvatarEnableHandTracker(adjustment.EnableHandTracking);
                        break;
                    case AvatarAdjustmentType.LipSyncMicIndex:
                        app.m_liveController.SetAvatarLipSyncMicrophoneIndex(adjustment.LipSyncMicIndex);
                        break;
                    case AvatarAdjustmentType.EnableEyeTracking:
                        app.m_liveController.SetAvatarEnableEyeTracker(adjustment.EnableEyeTracking);
                        break;
                    case AvatarAdjustmentType.All:
                        app.m_liveController.SetAvatarAdjustment(adjustment.CameraPosition.CameraWidth, adjustment.CameraPosition.CameraHeight, adjustment.CameraPosition.CameraZoom, adjustment.MouthSensitivity, adjustment.LipSyncMicIndex, adjustment.EnableHandTracking, adjustment.EnableEyeTracking);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Opens a new centered landmark window when none exists or the last one is no longer
        /// visible, for example after it was closed, and passes SetAvatarDisplayLandmarks as its
        /// callback; a visible window is only activated.
        /// </summary>
        public static void DisplayLandmarksWindow()
        {
            if (Global.landmarkTracking == null || !Global.landmarkTracking.IsVisible)
            {
                Global.landmarkTracking = new LandmarkTracking(AppMode.Sended, SetAvatarDisplayLandmarks)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };

                Global.landmarkTracking.Show();
            }
            else
            {
                Global.landmarkTracking.Activate();
            }
        }

        /// <summary>
        /// Like the two helpers after it, this forwards one request to the live controller and does
        /// nothing when there is no App or controller.
        /// </summary>
        public static void SetSendAvatarDataToEditor()
        {
            App app = Application.Current as App;
            if (app != null && app.m_liveController != null)
            {
                app.m_liveController.SetSendAvatarDataToEditor();
            }
        }

        public static void SetAvatarDisplayLandmarks()
        {
            App app = Application.Current as App;
            if (app != null && app.m_liveController != null)
            {
                app.m_liveController.SetAvatarSharedLandmarks();
            }
        }

        public static void SetAvatarServiceBatchMode()
        {
            App app = Application.Current as App;
            if (app != null && app.m_liveController != null)
            {
                app.m_liveController.SetAvatarServiceBatchMode();
            }
        }

        /// <summary>
        /// Only the lip-sync microphone warning flag is carried between the avatar window config
        /// and the application settings.
        /// </summary>
        public static AvatarWindowConfig GetAvatarWindowConfigFromConfig()
        {
            return new AvatarWindowConfig()
            {
                IsShowLipSyncMicWarning = Launcher.Properties.Settings.Default.AvatarLipSyncMicShowWarning
            };
        }

        /// <summary>
        /// A null config is ignored. The setting changes in memory only and persists once
        /// Settings.Default.Save is called.
        /// </summary>
        public static void SetAvatarWindowConfigToConfig(AvatarWindowConfig config)
        {
            if (config != null)
            {
                Launcher.Properties.Settings.Default.AvatarLipSyncMicShowWarning = config.IsShowLipSyncMicWarning;
            }
        }
    }
}
