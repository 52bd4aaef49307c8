/*
 * Shows why the camera or live engine could not be used, and offers a retry. When the page loads,
 * a background worker asks the app's live controller whether it is connected. Back on the UI
 * thread, the completion handler either hides the error text and retry button, or fills the text
 * with a message picked from the parent window's camera error bit flags, followed by fixed advice,
 * links and a support code. The retry button restarts the engine through the app and runs the same
 * check again. Cancel sets the parent window's DialogResult to its isUeInit value.
 */
using DepthCameraDetectLibraryNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Launcher {
    /// <summary>
    /// Interaction logic for CameraProblemTroubleshootingPage.xaml
    /// </summary>
    public partial class CameraProblemTroubleshootingPage : PageFunction<string> {
        /// <summary>
        /// Owning window: it supplies the error code and camera name and receives the isUeInit flag
        /// and DialogResult.
        /// </summary>
        private CameraErrorWindow _parent;
        /// <summary>
        /// Worker that runs the connection check off the UI thread. It is replaced on every load
        /// and retry, so cancel only reaches the newest one.
        /// </summary>
        private BackgroundWorker _ueCheckWorker;

        /// <summary>
        /// When true, retry sets the parent's DialogResult to true if the live controller already
        /// reports running right after startup is requested.
        /// </summary>
        public bool CloseDialogWhenCameraConnected = false;

        /// <summary>
        /// Bit flags tested against the parent's CameraErrorCode. These two report failures, and
        /// the *_OK flags below report which depth and RGB resolutions worked.
        /// </summary>
        private static readonly int NO_DEVICE_DETECTED      = 0x0100; //256
        private static readonly int USB_VERSION_BELOW_3      = 0x0400; //1024

        private static readonly int DEPTH_720P_OK = 0x0004;
        private static readonly int DEPTH_360P_OK = 0x0008;
        private static readonly int RGB_720P_OK = 0x0001;
        private static readonly int RGB_360P_OK = 0x0002;

        /// <summary>
        /// Combined masks: a test against one of these passes only when every bit in it is set.
        /// </summary>
        private static readonly int DEPTH_RGB_720P_OK = DEPTH_720P_OK | RGB_720P_OK;
        private static readonly int DEPTH_RGB_360P_OK = DEPTH_360P_OK | RGB_360P_OK;
        private static readonly int DEPTH_RGB_360P_720P_OK = DEPTH_RGB_360P_OK | DEPTH_RGB_720P_OK;

        /// <summary>
        /// Start of the support code shown to the user; the short camera name and the decimal error
        /// code follow it.
        /// </summary>
        private readonly string _errorCodePostFix = "0x000";
        /// <summary>
        /// Maps full camera names to the short form used in the support code; lookup ignores case.
        /// </summary>
        private readonly Dictionary<string, string> _simplifiedCameraName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Intel RealSense 415", "D415" }, { "Intel RealSense 435", "D435" } };

        public CameraProblemTroubleshootingPage(CameraErrorWindow parent) {
            InitializeComponent();
            _parent = parent;
        }

        /// <summary>
        /// Runs on the worker thread. A connected result is also recorded in the parent's isUeInit,
        /// while a negative result leaves that flag as it was.
        /// </summary>
        private bool CheckIfUeIsStarted() {
            App app = (App)Application.Current;
            if (app.m_liveController.IsConnected()) {
                _parent.isUeInit = true;
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// The parent reports through DialogResult whether the engine was ever found connected.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            _parent.DialogResult = _parent.isUeInit;

            // CancelAsync only raises CancellationPending, which DoWork never reads, so detaching
            // the handlers is what keeps a late result from updating this page.
            if (_ueCheckWorker != null) {
                _ueCheckWorker.CancelAsync();
                _ueCheckWorker.DoWork -= ueCheckWorker_DoWork;
                _ueCheckWorker.RunWorkerCompleted -= ueCheckWorker_Completed;
            }
        }

        private void ueCheckWorker_DoWork(object sender, DoWorkEventArgs e) {
            e.Result = CheckIfUeIsStarted();
        }

        /// <summary>
        /// Builds a colored hyperlink. An empty caption becomes the text "link", and navigation is
        /// wired up only when the URI string is well formed; otherwise the link does nothing.
        /// </summary>
        private Hyperlink GenerateHyperLink(string caption, string uri, Color foreground) {
            Hyperlink urlLink = new Hyperlink();
            urlLink.Foreground = new SolidColorBrush(foreground);
            urlLink.IsEnabled = true;

            if (!String.IsNullOrEmpty(caption)) {
                urlLink.Inlines.Add(caption);
            } else {
                urlLink.Inlines.Add("link");
            }

            if (Uri.IsWellFormedUriString(uri, UriKind.RelativeOrAbsolute)) {
                urlLink.NavigateUri = new Uri(uri);
                // Hands the absolute URI to the shell, which opens the default handler for it,
                // such as a browser or the mail client for mailto. Failures are swallowed so a
                // click cannot crash the page.
                urlLink.RequestNavigate += (s, args) => {
                    try {
                        Process.Start(new ProcessStartInfo(args.Uri.AbsoluteUri));
                        args.Handled = true;
                    } catch (Exception ex) {
                        // No way to send to web browser, just swallow this exception.
                    }
                };
            }

            return urlLink;
        }

        /// <summary>
        /// Runs on the UI thread after each check, whether started by loading or by retry.
        /// </summary>
        private void ueCheckWorker_Completed(object sender, RunWorkerCompletedEventArgs e) {
            App app = (App)Application.Current;
            int errorCode = _parent.CameraErrorCode;
            string cameraName = _parent.CameraName;

            // Re-enabled here because retry disables it until a check finishes.
            retryButton.IsEnabled = true;

            // Connected: nothing needs explaining, so the error text and retry button are hidden
            // and the error-code message is skipped.
            if ((bool) e.Result) {
                CameraUndetectedText.Visibility = Visibility.Hidden;
                retryButton.Visibility = Visibility.Hidden;
                return;
            } else {
                CameraUndetectedText.Visibility = Visibility.Visible;
                retryButton.Visibility = Visibility.Visible;
            }

            // Device detection
            var deviceStatus = new DepthCameraDetect();
            var status = deviceStatus.Detect();
            bool isDeviceConnected = false;
            uint error = 0;
            foreach (var ds in status) {
                if(ds.isConnected) {
                    isDeviceConnected = true;
                    error = ds.error;
                    break;
                }
            }

            // A zero error code leaves the text as defined in the markup. Otherwise its inlines
            // are replaced with a headline chosen below, followed by the common advice.
            if (errorCode != 0) {

                var faqVerifyCameraStatusLink = GenerateHyperLink("faq-verify-D415-status", "https://support.example/faq-verify-D415-status", Colors.White);
                var mailToSupportLink = GenerateHyperLink("support@vendor.example", "mailto:support@vendor.example", Colors.White);
                var knownIntelUsbIssueLink = GenerateHyperLink("Known Intel bug", "https://support.example/faq-intel-d400-usb-port-known-issue", Colors.White);

                // Cameras with no name, or not found in the map, get "UK" in the support code.
                var simplifiedCameraName = "UK";
                string knownCameraName;
                if(!String.IsNullOrEmpty(cameraName) && _simplifiedCameraName.TryGetValue(cameraName, out knownCameraName)) {
                    simplifiedCameraName = knownCameraName;
                }

                // Branch order decides precedence: USB_VERSION_BELOW_3 wins even when other bits
                // are set. For example, 0x0500 (below USB 3 plus no device) shows the USB 3.0
                // message.
                if ((errorCode & USB_VERSION_BELOW_3) == USB_VERSION_BELOW_3) {
                    CameraUndetectedText.Inlines.Clear();
                    var str = string.Format("Your {0} does not appear to be plugged into a USB 3.0 port or is not functioning at USB 3.2 speed.", cameraName);
                    CameraUndetectedText.Inlines.Add(new Bold(new Run(str)));
                }  else if (((errorCode & NO_DEVICE_DETECTED) == NO_DEVICE_DETECTED) || ((errorCode & DEPTH_RGB_720P_OK) == DEPTH_RGB_720P_OK)) {
                    // Reached when no device was detected, or when both depth and RGB passed at
                    // 720p, e.g. 0x0005.
                    CameraUndetectedText.Inlines.Clear();
                    var str = string.Format("An unknown issue has occurred that makes Presenter unable to work with your {0}.", cameraName);
                    CameraUndetectedText.Inlines.Add(new Bold(new Run(str)));
                } else if (((errorCode & DEPTH_720P_OK) == 0 && (errorCode & DEPTH_360P_OK) == DEPTH_360P_OK)
                    || ((errorCode & RGB_720P_OK) == 0 && (errorCode & RGB_360P_OK) == RGB_360P_OK)) {
                    // Reached when depth or RGB worked at 360p but not at 720p, e.g. 0x0008 (depth
                    // at 360p only) or 0x000A.
                    CameraUndetectedText.Inlines.Clear();
                    var str = string.Format("Your {0} is plugged into a USB 3.0 port that does not appear to be functioning properly or is not functioning at USB 3.2 speed.", cameraName);
                    CameraUndetectedText.Inlines.Add(new Bold(new Run(str)));
                } else {
                    // Any other combination, e.g. 0x0001 (RGB at 720p only).
                    CameraUndetectedText.Inlines.Clear();
                    var str = string.Format("An unknown issue has occurred that makes Presenter unable to work with your {0}.", cameraName);
                    CameraUndetectedText.Inlines.Add(new Bold(new Run(str)));
                }

                // The advice below is appended after every headline.
                CameraUndetectedText.Inlines.Add(new Run("\n\n- Please connect your camera to a USB 3.0 port and try again."));
                CameraUndetectedText.Inlines.Add(new Run("\n\n- If it is plugged into a USB3.0 port, try to unplug and plug again quickly ("));
                CameraUndetectedText.Inlines.Add(knownIntelUsbIssueLink);
                CameraUndetectedText.Inlines.Add(")");
                CameraUndetectedText.Inlines.Add(new Run("\n\n- Additionally, please update camera Windows driver and camera firmware from Intel website and try again."));
                CameraUndetectedText.Inlines.Add(new Run("\n\n- Verify your camera functions correctly by using the Intel RealSense Viewer application by following this article "));
                CameraUndetectedText.Inlines.Add(faqVerifyCameraStatusLink);

                CameraUndetectedText.Inlines.Add(new Run("\n\nIf the problem persists, please contact "));
                CameraUndetectedText.Inlines.Add(mailToSupportLink);
                CameraUndetectedText.Inlines.Add(new Run(" with this error code "));
                // Example: camera "Intel RealSense 435" with error code 1024 gives "0x000" +
                // "D435" + "1024" = "0x000D4351024"; the error code is written in decimal, not
                // hex.
                CameraUndetectedText.Inlines.Add(new Run(_errorCodePostFix + simplifiedCameraName + errorCode.ToString()));
                CameraUndetectedText.Inlines.Add(new Run(" for further support."));

            }


        }

        /// <summary>
        /// Starts the first connection check each time the page is loaded; the result arrives in
        /// ueCheckWorker_Completed.
        /// </summary>
        private void PageFunction_Loaded(object sender, RoutedEventArgs e) {
            Console.WriteLine("loaded intro page!");

            _ueCheckWorker = new BackgroundWorker();
            _ueCheckWorker.WorkerSupportsCancellation = true;
            _ueCheckWorker.DoWork += ueCheckWorker_DoWork;
            _ueCheckWorker.RunWorkerCompleted += ueCheckWorker_Completed;
            _ueCheckWorker.RunWorkerAsync();
        }

        private void retryButton_Click(object sender, RoutedEventArgs e) {

                // Hides the old message and blocks further retries until the new check finishes
                // and re-enables the button.
                retryButton.IsEnabled = false;
            CameraUndetectedText.Visibility = System.Windows.Visibility.Hidden;

            App app = (App)Application.Current;
            // Asks the app to start the engine before checking again.
            app.StartupUE();

                // A fresh worker is created because a BackgroundWorker cannot be started again
                // while it is busy.
                _ueCheckWorker = new BackgroundWorker();
                _ueCheckWorker.WorkerSupportsCancellation = true;
                _ueCheckWorker.DoWork += ueCheckWorker_DoWork;
                _ueCheckWorker.RunWorkerCompleted += ueCheckWorker_Completed;
                _ueCheckWorker.RunWorkerAsync();

            // Checked immediately after startup is requested, not after the worker finishes, so
            // the dialog closes here only if the controller already reports running.
            if (CloseDialogWhenCameraConnected && app.m_liveController.IsRunning())
            {
                _parent.DialogResult = true;
            }


        }
    }
}
