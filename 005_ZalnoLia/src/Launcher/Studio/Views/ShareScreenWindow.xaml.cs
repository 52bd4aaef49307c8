/*
 * A WPF picker window that lists the monitors and the other processes' top-level windows the user
 * can share, then hands the chosen entry to StartShareItemEvent. Window_Loaded starts a one-second
 * timer and calls LoadShareList. That call fills ShareScreenList at once, with screenshots. It
 * fills ShareAppList from a background window enumeration that adds each entry on the dispatcher
 * thread. Live app previews are DWM thumbnails laid over each item's Canvas: imgCanvas_Loaded
 * records canvases by window handle, and OnShowAppThumbnails clips each thumbnail to the visible
 * list area on every layout pass and timer tick. The timer also prunes entries whose windows
 * vanished, under the same lock as thumbnail placement, and selecting in one list clears the
 * other.
 */
using Launcher.Studio.Annotation;
using Launcher.Studio.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for ShareScreenWindow.xaml
    /// </summary>
    public partial class ShareScreenWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created in Window_Loaded with a 1000 ms interval and restarted on moves and scrolls, so
        /// a tick comes one second after the latest change; System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, hence the dispatcher marshalling there. Stopped, disposed and nulled
        /// in DisposeResources.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Invoked with the selected ShareItem from btnAddShare_Click, only when both it and
        /// ShareItem are non-null.
        /// </summary>
        public StartShareItemEventHandler StartShareItemEvent;

        #region Constant
        /// <summary>
        /// Count of leading DeviceName characters skipped in InitShareScreenList; a shorter
        /// DeviceName makes Substring throw and that screen is left out.
        /// </summary>
        private const int MONITORNAMESIZE = 11;
        /// <summary>
        /// Device-independent offsets, scaled by dpi in OnShowAppThumbnails, that bound the
        /// vertical band thumbnails may occupy: the top is no higher than 52*dpi and the bottom no
        /// lower than (ActualHeight - 52 - 18)*dpi.
        /// </summary>
        const int verticalMarginOffset = 52;
        const int bottomMarginOffset = 18;
        #endregion

        #region Constructor
        /// <summary>
        /// Binds the XAML to this window's own properties, so the lists bind to ShareScreenList and
        /// ShareAppList; the canvas is kept in InkPad.
        /// </summary>
        public ShareScreenWindow(InkPadCanvas canvas)
        {
            InitializeComponent();
            this.DataContext = this;
            InkPad = canvas;
            ShareUtility.CheckSupportCursorCapture();
        }
        #endregion

        #region Property
        public InkPadCanvas InkPad { get; private set; }

        /// <summary>
        /// Subscribed in Window_Loaded and removed in DisposeResources; LayoutUpdated fires on
        /// every layout pass, so thumbnails follow resizes immediately, and the isClosed guard
        /// stops placement once a button has started closing the window.
        /// </summary>
        private void ScreenShareWindow_LayoutUpdated(object sender, EventArgs e)
        {
            if (!isClosed)
            {
                OnShowAppThumbnails();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Used by the two collection setters, so replacing a collection, including the null
        /// assignments in DisposeResources, notifies bindings; item changes rely on
        /// ObservableCollection's own notifications.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Monitor entries, rebuilt by InitShareScreenList.
        /// </summary>
        private ObservableCollection<ShareItemEntity> _ShareScreenList = new ObservableCollection<ShareItemEntity>();
        public ObservableCollection<ShareItemEntity> ShareScreenList
        {
            get { return _ShareScreenList; }
            set { _ShareScreenList = value; RaisePropertyChanged("ShareScreenList"); }
        }

        /// <summary>
        /// Window entries, appended from the enumeration task and pruned by the timer; each Handle
        /// is the key into dicCanvas and DWMUtils.
        /// </summary>
        private ObservableCollection<ShareItemEntity> _ShareAppList = new ObservableCollection<ShareItemEntity>();
        public ObservableCollection<ShareItemEntity> ShareAppList
        {
            get { return _ShareAppList; }
            set { _ShareAppList = value; RaisePropertyChanged("ShareAppList"); }
        }

        /// <summary>
        /// Set only when a list has a selection, so clearing a selection leaves the previous item
        /// here; the Add button is disabled in that state.
        /// </summary>
        public ShareItemEntity ShareItem { get; private set; }
        #endregion

        #region Methods
        #region Private
        /// <summary>
        /// Releases the GDI bitmap created by GetHbitmap in ToBitmapSource once WPF has built its
        /// BitmapSource from it.
        /// </summary>
        [DllImport("gdi32")]
        static extern int DeleteObject(IntPtr o);

        
        /// <summary>
        /// Used by GetProcessPath to find the process that owns a window.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetWindowThreadProcessId(IntPtr handle, out uint processId);
        /// <summary>
        /// Copies the monitor's full area, from its top-left in virtual-desktop coordinates, into a
        /// bitmap of the monitor's pixel size. Failures are logged and give null, so that entry
        /// simply has no thumbnail.
        /// </summary>
        private BitmapSource GetImageSourceFromScreen(Screen screen)
        {
            try
            {
                System.Drawing.Bitmap bmpScreenshot = new System.Drawing.Bitmap(screen.Bounds.Width, screen.Bounds.Height);
                using (System.Drawing.Graphics gfxScreenshot = System.Drawing.Graphics.FromImage(bmpScreenshot))
                {
                    gfxScreenshot.CopyFromScreen(screen.Bounds.Left, screen.Bounds.Top, 0, 0, screen.Bounds.Size);
                    return ToBitmapSource(bmpScreenshot);
                }
            }
            catch (Exception ex)
            {
                Global.LogError("GetImageSourceFromScreen error: " + ex);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the monitor list: one entry per Screen.AllScreens item, with any screen that
        /// throws logged and skipped, then sorted and renamed by position.
        /// </summary>
        private void InitShareScreenList(bool needLoadThumb = true)
        {
            ShareScreenList.Clear();
            List<ShareItemEntity> shareItemEntities = new List<ShareItemEntity>();
            Screen[] screens = Screen.AllScreens;
            for (int i = 0; i <= screens.GetUpperBound(0); i++)
            {
                try
                {
                    int index;
                    string monitorNum = screens[i].DeviceName.Substring(MONITORNAMESIZE);
                    try
                    {
                        index = Convert.ToInt32(monitorNum);
                    }
                    catch (Exception)
                    {
                        index = i + 1;
                    }
                    ShareItemEntity entity = new ShareItemEntity();
                    entity.IsShareScreen = true;
                    entity.DeviceName = screens[i].DeviceName;
                    // A provisional name used only as the sort key; names compare as strings, so
                    // one ending in 10 sorts before one ending in 2.
                    entity.Name = screens[i].DeviceName.Substring(4);
                    // Screen entries carry 0 for the primary monitor and 1 for every other one, a
                    // marker rather than a window handle.
                    entity.Handle = screens[i].Primary ? new IntPtr(0) : new IntPtr(1);
                    // LoadShareScreenList passes false, leaving Thumb unset for a quicker refresh.
                    if (needLoadThumb) { entity.Thumb = GetImageSourceFromScreen(screens[i]);}
                    shareItemEntities.Add(entity);
                }
                catch (Exception ex)
                {
                    App app = System.Windows.Application.Current as App;
                    if (app != null && app.m_logger != null)
                    {
                        app.m_logger.Log(psy.Severity.Error, "InitShareScreenList error: " + ex);
                    }
                }
            }

            if (shareItemEntities.Count > 0)
            {
                // Renumbers in sorted order: with three screens the entries become "Screen 1",
                // "Screen 2", "Screen 3"; an entry with an empty name keeps it but still uses up a
                // number.
                List<ShareItemEntity> lstSorted = shareItemEntities.OrderBy(s => s.Name).ToList();
                for (int i = 0; i <= lstSorted.Count() - 1; i++)
                {
                    if (!string.IsNullOrEmpty(lstSorted[i].Name)) lstSorted[i].Name = "Screen " +(i+1).ToString();
                    ShareScreenList.Add(lstSorted[i]);
                }
            }
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF BitmapSource; null input or any exception yields null
        /// with nothing logged.
        /// </summary>
        private BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            try
            {
                if (bitmap != null)
                {
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    BitmapSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    DeleteObject(hBitmap);
                    return source;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Fire-and-forget enumeration on a thread-pool thread, so the window shows before the app
        /// list is full; when IsSupportWindowsVersion is false the list stays empty. ShareAppList
        /// is not cleared first.
        /// </summary>
        private void InitShareAppList()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Diagnostics.Process currrentProcess = System.Diagnostics.Process.GetCurrentProcess();
                if (ShareUtility.IsSupportWindowsVersion)
                {
                    // The callback returns true on every path, rejections and exceptions included,
                    // so enumeration always goes on to the next top-level window.
                    Win32API.EnumWindows((hWnd, lParam) =>
                    {
                        try
                        {
                            if (ShareUtility.IsWindowShareable(hWnd))
                            {
                                if (!hWnd.Equals(ShareUtility._handleForSkip))
                                {
                                    // With no sampleApplication every window is rejected here.
                                    if (ShareUtility.sampleApplication == null)
                                        return true;

                                    if (ShareUtility.IsMetroStyleWindow(hWnd))
                                    {
                                        return true;
                                    }
                                    if (!ShareUtility.sampleApplication.CanCaptureFromHwnd(hWnd))
                                    {
                                        return true;
                                    }
                                    string appName = ShareUtility.AppNameFromHWND(hWnd);
                                    if (string.IsNullOrEmpty(appName))
                                    {
                                        return true;
                                    }
                                    uint processId = 0;
                                    Win32API.GetWindowThreadProcessId(hWnd, out processId);


                                    // The launcher's own windows are never offered.
                                    if (processId == currrentProcess.Id)
                                    {
                                        return true;
                                    }
                                    // Throws if the process has exited in the meantime; the catch
                                    // below logs it and the window is skipped.
                                    System.Diagnostics.Process p = Process.GetProcessById((int)processId);
                                    if (p.MainWindowHandle == IntPtr.Zero)
                                    {
                                        return true;
                                    }

                                    // Contains is a case-sensitive substring match, so any process
                                    // whose name includes an entry is excluded.
                                    foreach (string processName in ShareUtility._ignoreProcesses)
                                    {
                                        if (p.ProcessName.Contains(processName))
                                            return true;
                                    }
                                    // Entries of _ignoreWindowTitles are matched against the
                                    // process name too, not the window title.
                                    foreach (string tittlewindowName in ShareUtility._ignoreWindowTitles)
                                    {
                                        if (p.ProcessName.Contains(tittlewindowName))
                                            return true;
                                    }

                                    // Invoke blocks the enumerating thread until the add has run
                                    // on the UI thread; the null check covers DisposeResources
                                    // having nulled the list mid-enumeration.
                                    Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (ShareAppList != null)
                                        {
                                            ShareAppList.Add(new ShareItemEntity()
                                            {
                                                IsShareScreen = false,
                                                DisplayName = appName,
                                                Name = p.ProcessName,
                                                Handle = hWnd,
                                                Path = GetProcessPath(hWnd)
                                            });
                                        }
                                    }));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            App app = System.Windows.Application.Current as App;
                            if (app != null && app.m_logger != null)
                            {
                                app.m_logger.Log(psy.Severity.Fatal, "EnumWindows error: " + ex);
                            }
                        }
                        return true;
                    }, IntPtr.Zero);
                }
            });

        }
        /// <summary>
        /// Taken by thumbnail placement and by timer pruning, so neither sees dicCanvas or
        /// ShareAppList half-updated by the other.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Returns the owning process's executable path, or an empty string on any failure, such as
        /// an exited process or a MainModule the caller may not read.
        /// </summary>
        public string GetProcessPath(IntPtr hwnd)
        {
            try
            {
                uint processId = 0;
                GetWindowThreadProcessId(hwnd, out processId);
                Process myProc = Process.GetProcessById((int)processId);
                return myProc.MainModule.FileName.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
                
        }

        /// <summary>
        /// Maps a window handle to the first placeholder Canvas loaded for it; entries are dropped
        /// by pruning and the whole map is nulled in DisposeResources.
        /// </summary>
        private Dictionary<IntPtr, Canvas> dicCanvas = new Dictionary<IntPtr, Canvas>();
        /// <summary>
        /// Places or removes a DWM thumbnail for each app that has a registered Canvas: both the
        /// list and the Canvas are mapped to device pixels relative to this window, intersected,
        /// clamped to the vertical band, then shown or closed.
        /// </summary>
        private void OnShowAppThumbnails()
        {
            try
            {
                lock (locker)
                {
                    if (!lstShareApp.HasItems)
                    {
                        return;
                    }
                    FrameworkElement portal = lstShareApp;
                    List<Canvas> portals = new List<Canvas>();
                    foreach (var itm in dicCanvas.Values)
                    {
                        portals.Add(itm);
                    }
                    PresentationSource presentationSource = PresentationSource.FromVisual(portal);
                    // Accounting for DPI changes!!!
                    if (presentationSource == null || presentationSource.CompositionTarget == null)
                        return;
                    Matrix m = presentationSource.CompositionTarget.TransformToDevice;

                    Window parent = Window.GetWindow(portal);
                    // Both axes are scaled by DpiScaleX: a list at (20,60) sized 400x300 at scale
                    // 1.25 becomes the pixel rect (25,75,500,375).
                    Point absLocation = portal.TranslatePoint(new Point(0, 0), parent);
                    double dpi = VisualTreeHelper.GetDpi(portal).DpiScaleX;
                    Rect appsGridRect = new Rect(
                        absLocation.X * dpi,
                        absLocation.Y * dpi,
                        portal.ActualWidth * dpi,
                        portal.ActualHeight * dpi);
                    // Destination window for every thumbnail.
                    IntPtr thisHandle = new WindowInteropHelper(parent).Handle;

                    // Iterates over a copy so that changes to the collection during the loop
                    // cannot break enumeration.
                    ShareAppList.ToList().ForEach(shareApp =>
                    {
                        try
                        {
                            if (dicCanvas.ContainsKey(shareApp.Handle))
                            {
                                Canvas cv = dicCanvas[shareApp.Handle];
                                Point thisAbsLocation = cv.TranslatePoint(new Point(0, 0), parent);

                                var size = new Rect(
                                    thisAbsLocation.X * dpi,
                                    thisAbsLocation.Y * dpi,
                                    cv.ActualWidth * dpi,
                                    cv.ActualHeight * dpi);

                                // Clips the placeholder to the list area, so a partly scrolled-out
                                // item only shows its visible part.
                                Rect rectRelativeToAppsGrid = Rect.Intersect(size, appsGridRect);
                                IntPtr processHandle = shareApp.Handle;

                                // VISIBILITY block - to determine whether the window should be visible
                                double marginBottomABC = (ActualHeight - verticalMarginOffset - bottomMarginOffset) * dpi;

                                // Example at dpi 1.5 and ActualHeight 600: the bottom limit is
                                // (600-52-18)*1.5 = 795; a rect with Top 40 and Height 200 gives
                                // bottom extent min(240,795) = 240 and top max(40,78) = 78, so the
                                // RECT spans 78 to 240.
                                int thumbBottomExtent = (int)Math.Min(rectRelativeToAppsGrid.Top + rectRelativeToAppsGrid.Height, marginBottomABC);
                                int thumbVisibleRectTop = (int)Math.Max(rectRelativeToAppsGrid.Top, verticalMarginOffset * dpi);
                                RECT thumbVisibleRect = new RECT((int)rectRelativeToAppsGrid.Left, thumbVisibleRectTop,
                                    (int)(rectRelativeToAppsGrid.Left + rectRelativeToAppsGrid.Width), thumbBottomExtent);

                                // Shown when the band's bottom lies below its clamped top and Top
                                // plus the bottom extent is positive (in the example 795 > 78 and
                                // 40 + 240 > 0); otherwise any thumbnail for that handle is
                                // closed.
                                if (marginBottomABC > thumbVisibleRectTop && (rectRelativeToAppsGrid.Top + thumbBottomExtent) > 0)
                                {
                                    DWMUtils.CreateThumbnail(thisHandle, processHandle, thumbVisibleRect);
                                }
                                else
                                {
                                    DWMUtils.CloseThumbnail(shareApp.Handle);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            App app = System.Windows.Application.Current as App;
                            if (app != null && app.m_logger != null)
                            {
                                app.m_logger.Log(psy.Severity.Error, "Show App thumbnail error: " + ex);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                App app = System.Windows.Application.Current as App;
                if (app != null && app.m_logger != null)
                {
                    app.m_logger.Log(psy.Severity.Error, "OnShowAppThumbnails error: " + ex);
                }
            }
        }

        /// <summary>
        /// Set only by the close and add buttons before Close; it stops layout and timer callbacks
        /// that are already queued from placing thumbnails.
        /// </summary>
        private bool isClosed = false;
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            isClosed = true;
            this.Close();
        }

        /// <summary>
        /// Registers the item's placeholder Canvas under its Handle; only the first Canvas per
        /// handle is kept, and without one OnShowAppThumbnails never draws that item.
        /// </summary>
        private void imgCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Canvas imgCanvas = sender as Canvas;
            if (imgCanvas != null)
            {
                ShareItemEntity shareItem = imgCanvas.DataContext as ShareItemEntity;
                if (shareItem != null)
                {
                    if (!dicCanvas.ContainsKey(shareItem.Handle))
                    {
                        dicCanvas.Add(shareItem.Handle, imgCanvas);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the selection exclusive: clearing the other list raises its handler with index -1,
        /// which only refreshes the button state.
        /// </summary>
        private void lstShareScreen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstShareScreen.SelectedIndex != -1)
            {
                lstShareApp.SelectedIndex = -1;
                ShareItem = lstShareScreen.SelectedItem as ShareItemEntity;
            }
            ResetAddButtonState();
        }

        private void lstShareApp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstShareApp.SelectedIndex != -1)
            {
                lstShareScreen.SelectedIndex = -1;
                ShareItem = lstShareApp.SelectedItem as ShareItemEntity;
            }
            ResetAddButtonState();
        }

        /// <summary>
        /// Reports the item and then closes either way, so with nothing selected this only closes
        /// the window.
        /// </summary>
        private void btnAddShare_Click(object sender, RoutedEventArgs e)
        {
            if (this.StartShareItemEvent != null && ShareItem != null)
            {
                this.StartShareItemEvent(ShareItem);
            }
            isClosed = true;
            this.Close();
        }

        /// <summary>
        /// LayoutUpdated is removed first so no placement runs while thumbnails close. The timer is
        /// stopped before the collections are cleared and nulled, which also notifies the bindings.
        /// </summary>
        private void DisposeResources()
        {
            this.LayoutUpdated -= ScreenShareWindow_LayoutUpdated;
            DWMUtils.CloseThumbnails();
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            dicCanvas.Clear();
            dicCanvas = null;
            ShareAppList.Clear();
            ShareAppList = null;
            ShareScreenList.Clear();
            ShareScreenList = null;
        }

        /// <summary>
        /// Lets the window be dragged from the grid; each move raises LocationChanged, which
        /// restarts the timer.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Stop then Start resets the interval, so continuous dragging delays the tick until one
        /// second after the last move.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.LayoutUpdated += ScreenShareWindow_LayoutUpdated;
            this.LocationChanged += (s, args) =>
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Start();
                }
            };

            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            timer.Elapsed += (s, g) =>
            {
                // Normal priority: thumbnail placement runs ahead of the pruning below.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!isClosed)
                    {
                        OnShowAppThumbnails();
                    }
                }), System.Windows.Threading.DispatcherPriority.Normal);
                // ApplicationIdle priority: pruning waits until pending input and rendering work
                // are done.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        lock (locker)
                        {
                            if (ShareAppList != null)
                            {
                                Process currrentProcess = Process.GetCurrentProcess();
                                int itemCount = ShareAppList.Count;
                                // Walks backwards so RemoveAt does not shift indices still to be
                                // visited. A handle that is no longer a window, or is hidden, has
                                // its thumbnail closed and its Canvas mapping dropped before the
                                // entry goes.
                                for (int i = itemCount - 1; i >= 0; i--)
                                {
                                    if ((!Win32API.IsWindow(ShareAppList[i].Handle) || !Win32API.IsWindowVisible(ShareAppList[i].Handle)))
                                    {
                                        DWMUtils.CloseThumbnail(ShareAppList[i].Handle);
                                        dicCanvas.Remove(ShareAppList[i].Handle);
                                        ShareAppList.RemoveAt(i);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        App app = System.Windows.Application.Current as App;
                        if (app != null && app.m_logger != null)
                        {
                            app.m_logger.Log(psy.Severity.Fatal, "timer_Elapsed error: " + ex);
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            };
            timer.Start();
            // Runs after the timer starts; screen entries are filled here and app entries arrive
            // later from the task.
            this.LoadShareList(true);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Releases thumbnails, the timer and the lists however the window was closed.
            DisposeResources();
        }

        /// <summary>
        /// Restarts the timer so a full refresh follows one second after scrolling stops; between
        /// ticks LayoutUpdated keeps repositioning thumbnails.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Start();
            }
        }

        private void lstShareScreen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The handlers ignore their arguments, so nulls are fine; this syncs ShareItem with
            // the double-clicked entry before adding and closing.
            lstShareScreen_SelectionChanged(null, null);
            btnAddShare_Click(null, null);
        }

        private void lstShareApp_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            lstShareApp_SelectionChanged(null, null);
            btnAddShare_Click(null, null);
        }


        /// <summary>
        /// Enables Add exactly when either list has a selection.
        /// </summary>
        private void ResetAddButtonState()
        {
            if (lstShareScreen.SelectedIndex == -1 && lstShareApp.SelectedIndex == -1)
                btnAddShare.IsEnabled = false;
            else btnAddShare.IsEnabled = true;
        }
        #endregion
        /// <summary>
        /// Fills screens synchronously and apps in the background.
        /// </summary>
        public void LoadShareList(bool needLoadThumb = true)
        {
            this.InitShareScreenList(needLoadThumb);
            this.InitShareAppList();
        }

        /// <summary>
        /// Refreshes only the monitor entries, without screenshots; ShareAppList is left as it is.
        /// </summary>
        public void LoadShareScreenList()
        {
            this.InitShareScreenList(false);
        }
        #endregion
    }
}
