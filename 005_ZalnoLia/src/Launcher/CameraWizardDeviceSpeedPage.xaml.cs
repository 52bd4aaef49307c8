/*
 * Wizard step that measures how many frames the camera delivers in ten seconds and reports whether
 * the frame rate is good or low. The test button starts a 10-second progress animation and a
 * background worker that asks the live controller for the frame count. The worker posts the result
 * to the UI thread and signals _finishEvent whether or not the measurement succeeds. Cancel sets
 * the wizard's DialogResult to its isUeInit value, cancels a running benchmark, then blocks the UI
 * thread until that signal arrives. Prev and next navigate to pages held by the wizard window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.ComponentModel;

namespace Launcher {
    /// <summary>
    /// Interaction logic for CameraWizardDeviceSpeedPage.xaml
    /// </summary>
    public partial class CameraWizardDeviceSpeedPage : PageFunction<string> {
        private CameraWizardWindow win;
        private BackgroundWorker _deviceSpeedWorker;
        /// <summary>
        /// Set by DoWork's finally block, and by cancel when no test was started; cancel waits on
        /// it. Because it is auto-reset, one wait consumes the signal.
        /// </summary>
        private AutoResetEvent _finishEvent = new AutoResetEvent(false);

        public CameraWizardDeviceSpeedPage(CameraWizardWindow wizardWin) {
            InitializeComponent();
            win = wizardWin;
        }

        private void prevButton_Click(object sender, RoutedEventArgs e) {
            this.NavigationService.Navigate(win.introPage);
        }

        private void nextButton_Click(object sender, RoutedEventArgs e) {
            this.NavigationService.Navigate(win.wizardPage3);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            win.DialogResult = win.isUeInit;

            // Detaching the handlers keeps PerformanceTest_RunWorkerCompleted from running after
            // cancel. If no worker was ever started, the event is set here so the wait below
            // returns at once.
            if (_deviceSpeedWorker != null) {
                _deviceSpeedWorker.CancelAsync();
                _deviceSpeedWorker.DoWork -= PerformanceTest_DoWork;
                _deviceSpeedWorker.RunWorkerCompleted -= PerformanceTest_RunWorkerCompleted;
            } else {
                _finishEvent.Set();
            }

            App app = (App)Application.Current;
            // Asks the controller to stop the benchmark while a measurement may still be in
            // progress.
            if (win.IsBenchmarking) {
                app.m_liveController.CancelBenchmark();
            }
            // Blocks the UI thread until the worker's finally block sets the event; a test that
            // finished earlier has already left it signaled.
            _finishEvent.WaitOne();
        }

        void PerformanceTest_DoWork(object sender, DoWorkEventArgs e) {
            App app = (App)Application.Current;

            try {
                // Blocking call on the worker thread.
                int frames = app.m_liveController.GetNumDeviceFrames10Sec();
                // After cancel, the result is dropped and only the finish signal is given.
                if (!_deviceSpeedWorker.CancellationPending) {
                    // Controls may only be touched on the UI thread, so the report is queued to
                    // the dispatcher.
                    this.Dispatcher.BeginInvoke(new Action(() => {

                        //device speed report
                        TestResultProgress.BeginAnimation(ProgressBar.ValueProperty, null);
                        TestResultProgress.Value = 0;
                        TestButton.IsEnabled = true;

                        // If the camera disconnected in the meantime, the page returns to the
                        // intro page instead of reporting.
                        if (!app.m_liveController.IsConnected()) {
                            this.NavigationService.Navigate(win.introPage);
                            return;
                        }

                        // Example: 280 frames give 28 fps, above 27, so the good message shows and
                        // the test controls are hidden. 250 or 200 frames give 25 or 20 fps, and
                        // either one shows the low message with RETEST.
                        double fps = frames / 10.0;
                        if (fps > 27.0) {
                            LowFramerateText.Visibility = System.Windows.Visibility.Hidden;
                            GoodFramerateText.Visibility = System.Windows.Visibility.Visible;
                            TestResultProgress.Visibility = System.Windows.Visibility.Hidden;
                            TestButton.Visibility = System.Windows.Visibility.Hidden;
                        } else {
                            if (fps > 20.0) {
                                LowFramerateText.Visibility = System.Windows.Visibility.Visible;
                                GoodFramerateText.Visibility = System.Windows.Visibility.Hidden;
                                TestButton.Content = "RETEST";
                            } else {
                                LowFramerateText.Visibility = System.Windows.Visibility.Visible;
                                GoodFramerateText.Visibility = System.Windows.Visibility.Hidden;
                                TestButton.Content = "RETEST";
                            }
                        }
                        nextButton.Visibility = System.Windows.Visibility.Visible;
                    }));
                }
            } finally {
                // Set even if the measurement throws, so cancel does not wait forever on a failed
                // test.
                _finishEvent.Set();
            }
        }

        /// <summary>
        /// Runs on the UI thread when a worker ends; canceled runs are excluded because their
        /// handlers were detached.
        /// </summary>
        void PerformanceTest_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            win.IsBenchmarking = false;

            nextButton.IsEnabled = true;
            retryButton.IsEnabled = true;
        }

        /// <summary>
        /// Returns to the intro page if not connected. Otherwise it locks the buttons, animates the
        /// bar over the same 10 seconds the measurement covers, and starts a new worker.
        /// </summary>
        void PerformanceTest_Click(object sender, RoutedEventArgs e) {
            App app = (App)Application.Current;
            if (!app.m_liveController.IsConnected()) {
                this.NavigationService.Navigate(win.introPage);
                return;
            }

            win.IsBenchmarking = true;
            nextButton.IsEnabled = false;
            retryButton.IsEnabled = false;
            TestButton.IsEnabled = false;

            TestResultProgress.Value = 0;
            TimeSpan ts = TimeSpan.FromSeconds(10);
            DoubleAnimation testAnimation = new DoubleAnimation(100, ts);
            TestResultProgress.BeginAnimation(ProgressBar.ValueProperty, testAnimation);

            _deviceSpeedWorker = new BackgroundWorker();
            _deviceSpeedWorker.WorkerSupportsCancellation = true;
            _deviceSpeedWorker.DoWork += PerformanceTest_DoWork;
            _deviceSpeedWorker.RunWorkerCompleted += PerformanceTest_RunWorkerCompleted;
            _deviceSpeedWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Resets the result texts and test controls each time the page is shown.
        /// </summary>
        void PageFunction_Loaded(object sender, RoutedEventArgs e) {
            LowFramerateText.Visibility = System.Windows.Visibility.Hidden;
            GoodFramerateText.Visibility = System.Windows.Visibility.Hidden;
            TestResultProgress.Visibility = System.Windows.Visibility.Visible;
            TestButton.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
