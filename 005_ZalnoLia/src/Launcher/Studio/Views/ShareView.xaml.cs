using Launcher.Studio.Annotation;
using Launcher.Studio.Common;
using Launcher.Studio.Views.Interface;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// A shared screen or application window shown live on the canvas.
    /// </summary>
    public partial class ShareView : UserControl, IView
    {
        private const double DefaultWidth = 320;
        private const double DefaultHeight = 180;

        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        private DispatcherTimer captureTimer;
        private DispatcherTimer retryTimer;
        private Guid _ViewID = Guid.NewGuid();

        public event EventHandler CaptureItemClosedEvent;

        public ShareView(InkPadCanvas canvas, ShareItemEntity shareInfo)
        {
            InitializeComponent();
            ShareInfo = shareInfo;
            if (ShareInfo.Width <= 0 || ShareInfo.Height <= 0)
            {
                ShareInfo.Width = DefaultWidth;
                ShareInfo.Height = DefaultHeight;
            }
            gridImg.Width = ShareInfo.Width;
            gridImg.Height = ShareInfo.Height;

            captureTimer = new DispatcherTimer();
            captureTimer.Interval = TimeSpan.FromMilliseconds(100);
            captureTimer.Tick += CaptureTimer_Tick;

            Loaded += (s, e) => StartScreenShare();
            Unloaded += (s, e) => StopScreeShare();
        }

        public ShareItemEntity ShareInfo { get; private set; }

        public bool IsEnterFullScreen { get; set; }

        public bool IsExitFullScreen { get; set; }

        public void StartScreenShare()
        {
            if (retryTimer == null || !retryTimer.IsEnabled)
            {
                captureTimer.Start();
            }
        }

        public void StopScreeShare()
        {
            captureTimer.Stop();
            if (retryTimer != null)
            {
                retryTimer.Stop();
            }
        }

        public void ShowErrorMessage(string message)
        {
            txtError.Text = message;
            txtError.Visibility = Visibility.Visible;
            image.Source = null;
        }

        /// <summary>
        /// Looks every two seconds for a window of the shared application again and goes on sharing it.
        /// </summary>
        public void RetryShareApp()
        {
            if (retryTimer == null)
            {
                retryTimer = new DispatcherTimer();
                retryTimer.Interval = TimeSpan.FromSeconds(2);
                retryTimer.Tick += RetryTimer_Tick;
            }
            retryTimer.Start();
        }

        private void RetryTimer_Tick(object sender, EventArgs e)
        {
            Process process = Process.GetProcessesByName(ShareInfo.Name).FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
            if (process != null)
            {
                retryTimer.Stop();
                ShareInfo.Handle = process.MainWindowHandle;
                txtError.Visibility = Visibility.Collapsed;
                captureTimer.Start();
            }
        }

        private void CaptureTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (ShareInfo.IsShareScreen)
                {
                    System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == ShareInfo.DeviceName);
                    if (screen != null)
                    {
                        image.Source = CaptureWindow.GetImageSourceFromScreen(screen, 1.0);
                    }
                }
                else
                {
                    using (Bitmap bitmap = ShareUtility.CaptureWindowImage(ShareInfo.Handle))
                    {
                        if (bitmap != null)
                        {
                            image.Source = ToBitmapSource(bitmap);
                        }
                        else if (!Win32API.IsWindow(ShareInfo.Handle))
                        {
                            captureTimer.Stop();
                            if (CaptureItemClosedEvent != null)
                            {
                                CaptureItemClosedEvent(this, EventArgs.Empty);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("ShareView capture error: " + ex);
            }
        }

        private static BitmapSource ToBitmapSource(Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        #region IView Members

        public ViewType TypeOfView
        {
            get { return ViewType.ShareView; }
        }

        public Guid ViewID
        {
            get { return _ViewID; }
        }

        public bool IsLocked { get; set; }

        public bool IsVisable { get; set; } = true;

        public string Description { get; set; }

        public System.Windows.Point Position
        {
            get { return new System.Windows.Point(ShareInfo.ShareMarginLoc.Left, ShareInfo.ShareMarginLoc.Top); }
            set
            {
                ShareInfo.ShareMarginLoc = new Thickness(value.X, value.Y, 0, 0);
                InkCanvas.SetLeft(this, value.X);
                InkCanvas.SetTop(this, value.Y);
            }
        }

        public System.Windows.Size ViewSize
        {
            get { return new System.Windows.Size(gridImg.Width, gridImg.Height); }
            set
            {
                ShareInfo.Width = value.Width;
                ShareInfo.Height = value.Height;
                gridImg.Width = value.Width;
                gridImg.Height = value.Height;
            }
        }

        public bool CanEdit
        {
            get { return false; }
        }

        public bool CanMovingWhenEdit
        {
            get { return true; }
        }

        #endregion
    }
}
