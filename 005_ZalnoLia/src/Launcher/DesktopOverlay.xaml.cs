/*
 * Shows a click-through countdown window over the screen about to be recorded, then starts the
 * recording when the countdown ends. OnSourceInitialized places and sizes the window from the
 * screen layout and the scale in App.CurrentMatrix.M11, then centres the countdown image. Each
 * completion of CountdownAnimation swaps the image and replays the animation until countdownNum
 * reaches zero. The window then closes, recording starts on a thread-pool thread, and
 * StartRecordEvent fires.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Launcher
{
    /// <summary>
    /// Interaktionslogik für DesktopOverlay.xaml
    /// </summary>
    public partial class DesktopOverlay : Window
    {
        /// <summary>
        /// Raised with a null sender and null args once the countdown finishes, after the recording
        /// work has been queued.
        /// </summary>
        public event EventHandler StartRecordEvent;

        private int countdownNum = 3;// the value of the image countdownX

        public DesktopOverlay()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // Reading the current extended style and OR-ing in WS_EX_TRANSPARENT keeps the other
            // extended styles while letting mouse input pass through the overlay to the windows
            // beneath.
            int wl = LiveResources.WinAPI.GetWindowLong(hwnd, LiveResources.WinAPI.GWL_EXSTYLE);
            LiveResources.WinAPI.SetWindowLong(hwnd, LiveResources.WinAPI.GWL_EXSTYLE, wl | LiveResources.WinAPI.WS_EX_TRANSPARENT);

            App app = (App)Application.Current;
            // At 150% or more on the primary screen, SystemParameters already reports the primary
            // size in WPF units, so the overlay just covers it from the origin.
            if (App.RecordScreen.Primary && app.CurrentMatrix.M11 >= 1.5)
            {
                // Scaling +150%
                Left = 0;
                Top = 0;
                Width = SystemParameters.PrimaryScreenWidth;
                Height = SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                // Above 125% the overlay goes to the first non-primary screen; with no secondary
                // screen, position and size stay as they were.
                if (app.CurrentMatrix.M11 > 1.25)
                {
                    foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                    {
                        if (!screen.Primary)
                        {
                            // The width check is on device pixels, which are divided by M11 to get
                            // WPF units. Example: a 2560x1440 screen at left 1920, top 0, with M11
                            // 1.5 gives left 1280, width 1706.67 and height 960, so the 640x360
                            // box lands at Left 1280 + 853.33 - 320 = 1813.33 and Top 480 - 180 =
                            // 300.
                            if (screen.Bounds.Width > 2100)
                            {
                                // In big screen, fake zoomed 120%
                                double left = screen.Bounds.Left / app.CurrentMatrix.M11;
                                double top = screen.Bounds.Top / app.CurrentMatrix.M11;
                                double width = screen.Bounds.Width / app.CurrentMatrix.M11;
                                double height = screen.Bounds.Height / app.CurrentMatrix.M11;
                                Left = left + (width / 2) - (640 / 2);
                                Top = top + (height / 2) - (360 / 2);
                                Width = 640;
                                Height = 360;
                            }
                            else
                            {
                                Left = screen.Bounds.Left / app.CurrentMatrix.M11;
                                Top = screen.Bounds.Top / app.CurrentMatrix.M11;
                                Width = screen.Bounds.Width / app.CurrentMatrix.M11;
                                Height = screen.Bounds.Height / app.CurrentMatrix.M11;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // At 125% or less, the overlay starts from the recorded screen's raw bounds,
                    // and only the values chosen by the checks below are divided by M11; Top is
                    // never divided.
                    System.Drawing.Rectangle r = App.RecordScreen.Bounds;
                    Left = r.Left;
                    Top = r.Top;
                    Width = r.Width;
                    Height = r.Height;

                    if (app.CurrentMatrix.M11 > 1.01)
                    {
                        if (System.Windows.Forms.Screen.AllScreens.Count() > 1)
                        {
                            if (app.CurrentMatrix.M11 < 1.5)
                            {
                                // Multi Screen, 125%
                                Width = Width / app.CurrentMatrix.M11;
                                Height = r.Height / app.CurrentMatrix.M11;
                            }
                        }
                        else
                        {
                            // Primary, 125%
                            Width = r.Width / app.CurrentMatrix.M11;
                            if (app.CurrentMatrix.M11 >= 1.5) Height = r.Height / app.CurrentMatrix.M11;
                        }
                        Left = r.Left / app.CurrentMatrix.M11;
                    }
                }
            }

            // Centres the image: a 1280-wide window and a 200-wide image give a left margin of
            // 540.
            double newX = this.Width / 2 - CountdownImage.Width / 2;
            double newY = this.Height / 2 - CountdownImage.Height / 2;
            CountdownImage.Margin = new Thickness(newX, newY, 0, 0);
        }

        private void SetCountdownValue()
        {
            // The value is read before the decrement, so the image shown matches the number the
            // field held on entry.
            CountdownImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LiveResources;component/Assets/DesktopOverlay/countdown" + countdownNum + ".png"));
            countdownNum--; // decrees the value of the variable.
        }

        private void CountdownAnimation_Completed(object sender, EventArgs e)
        {
            // Example: with countdownNum at 1, this loads countdown1.png, leaves 0 and replays the
            // animation; the next completion takes the else branch.
            if (countdownNum > 0)
            {
                // if the value is valid, then set a new value and start the animation again.
                SetCountdownValue();
                CountdownAnimation.BeginAnimation(Window.WidthProperty, CountdownAnimation);
            }
            else
            {
                //else stop the animation.
                CountdownAnimation.BeginAnimation(Window.WidthProperty, null);
                StopAnimation();
            }
        }

        private void StopAnimation()
        {
            Close();

            ThreadPool.QueueUserWorkItem(BroadcastThread);

            if (StartRecordEvent != null)
            {
                StartRecordEvent(null, null);
            }
        }

        private static void BroadcastThread(object stateInfo)
        {
            // Runs on a thread-pool thread. Any exception while building paths or starting the
            // recording is logged by its message and not rethrown, and StartRecordingUI is then
            // skipped.
            App app = (App)Application.Current;
            try
            {
                app.m_logger.Log(psy.Severity.INFO, "Record: start.");
                var timestamp = Manager.TimerHelper.GetTimeStamp();
                // Both paths use the same timestamped file name. The CmdVarRecordingsPath one is
                // logged and passed first, and the RecordingsPath one is passed second.
                var outFile = System.IO.Path.Combine(Manager.RecordingDatasManager.RecordingsPath, $"{timestamp}.mp4");
                var outFileCmdVar = System.IO.Path.Combine(Manager.RecordingDatasManager.CmdVarRecordingsPath, $"{timestamp}.mp4");

                app.m_logger.Log(psy.Severity.INFO, $"Record: outFile: {outFileCmdVar}");
                // The capture rectangle comes from RecordingManager.CurrentScreen, not from the
                // overlay's own position.
                app.recordingManager.StartRecord(
                    Manager.RecordingManager.CurrentScreen.Bounds.Left,
                    Manager.RecordingManager.CurrentScreen.Bounds.Top,
                    Manager.RecordingManager.CurrentScreen.Bounds.Width,
                    Manager.RecordingManager.CurrentScreen.Bounds.Height,
                    outFileCmdVar,
                    outFile);

                app.m_logger.Log(psy.Severity.INFO, $"Record: startRecordingUI.");
                app.m_newControlPanel.StartRecordingUI();
                app.m_logger.Log(psy.Severity.INFO, "Record: end.");
            }

            catch (Exception E)
            {
                app.m_logger.Log(psy.Severity.ERROR_LEVEL, "Record Exception:  " + E.Message);
            }
        }
    }
}
