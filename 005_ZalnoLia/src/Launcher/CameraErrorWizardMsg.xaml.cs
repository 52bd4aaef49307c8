/*
 * Shows a camera error dialog that starts the UE through the application, polls on a background
 * thread for the controller connection, and closes on success or else fills the window with a
 * diagnosis. Each showing runs a retry as soon as the window loads. retryBtn_Click starts the
 * worker, ueCheckWorker_DoWork polls CheckIfUeIsStarted, and ueCheckWorker_Completed either closes
 * the dialog or chooses a message layout. The layout depends on a hardware scan, a device problem
 * code and a bit-flag error code from the controller. The same file also holds a small draggable
 * message box whose title and detail text raise property-change notifications for binding.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using LiveResources;
using Launcher.LocalText;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Resources;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DepthCameraDetectLibraryNet;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for CameraErrorWizardMsg.xaml
    /// </summary>
    public partial class CameraErrorWizardMsg : Window
    {
        /// <summary>
        /// Replaced with a new worker on every retry; the previous instance is not cancelled or
        /// reused.
        /// </summary>
        private BackgroundWorker _ueCheckWorker = null;

        /// <summary>
        /// Set by the caller; used as the lookup key into _simplifiedCameraName and formatted into
        /// the titles of the error-code layout.
        /// </summary>
        public string CameraName;
        /// <summary>
        /// Checked right after the worker starts, so when it is true and the controller already
        /// reports running, the window closes without waiting for the poll.
        /// </summary>
        public bool CloseDialogWhenCameraConnected = false;
        /// <summary>
        /// Reset to 0 on each failed poll and refilled from the controller only when the selected
        /// camera is listed in _cameraFamilies; any nonzero value selects the widest, detailed
        /// layout.
        /// </summary>
        public int CameraErrorCode = 0;

        // _errorCodePostFix will be followed by the simplified camera name and the camera error code.
        private readonly string _errorCodePostFix = "0x000";

        // Just by _cameraFamilies presently, however, for realsense depth camera, the diff is between 415 and 435. 
        private Dictionary<string, CameraFamily> _cameraFamilies = new Dictionary<string, CameraFamily>(StringComparer.OrdinalIgnoreCase)
        {
            { "Intel RealSense 415", CameraFamily.CAMERA_FAMILY_INTEL_REALSENSE},
            { "Intel RealSense 435", CameraFamily.CAMERA_FAMILY_INTEL_REALSENSE}
        };

        /// <summary>
        /// Supplies the short tag inserted into the support code; lookups ignore case like
        /// _cameraFamilies.
        /// </summary>
        private readonly Dictionary<string, string> _simplifiedCameraName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Intel RealSense 415", "D415"},
            { "Intel RealSense 435", "D435"}
        };

        public CameraErrorWizardMsg()
        {
            // this flag will be reset before CameraErrorWizardMsg shows.
            _hasContent = false;
            
            InitializeComponent();
            // The first retry is tied to Loaded, not the constructor, so the controls it touches
            // already exist.
            this.Loaded += CameraErrorWizardMsg_Loaded;
        }

        /// <summary>
        /// Passes null event args because retryBtn_Click never reads them; every showing therefore
        /// starts the UE and a two-second check before the user clicks anything.
        /// </summary>
        void CameraErrorWizardMsg_Loaded(object sender, RoutedEventArgs e)
        {
            // Here we just want to keep trying the retry button every time CameraErrorWizardMsgError is shown.
            retryBtn_Click(retryBtn, null);
            App.SetFocusUIElement(retryBtn, this.Dispatcher);
        }

        private void CloseWindow(bool ret)
        {
            try
            {
                // In WPF, setting DialogResult closes a window shown with ShowDialog and throws
                // InvalidOperationException otherwise or when it is already set.
                this.DialogResult = ret;
            }
            catch (InvalidOperationException)
            {
                // do nothing
                // this exception is thrown when CameraErrorWizardMsg.xaml.cs try to set DialogResult
                // However, the DialogResult has been set by the CameraErrorWindow.xaml.cs
                // CameraErrorWindow.xaml.cs can only show one dialog at the time, so its safe to ignore.
            }

            // Still reached when the assignment above throws, so the window closes on both paths.
            Close();
        }

        private void retryBtn_Click(object sender, RoutedEventArgs e)
        {
            // Stays disabled until ueCheckWorker_Completed re-enables it, so two polling workers
            // cannot be started by repeated clicks.
            retryBtn.IsEnabled = false;

            App app = (App)Application.Current;

            // Runs on the UI thread before polling begins, so the worker only has to watch for the
            // connection.
            app.StartupUE();

            _ueCheckWorker = new BackgroundWorker();	     
            _ueCheckWorker.WorkerSupportsCancellation = true;
            _ueCheckWorker.DoWork += new DoWorkEventHandler(ueCheckWorker_DoWork);
            _ueCheckWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ueCheckWorker_Completed);
            _ueCheckWorker.RunWorkerAsync();
            
            // Does not stop the running worker; its Completed handler still runs later.
            if (CloseDialogWhenCameraConnected && app.m_liveController.IsRunning())
            {
                CloseWindow(true);
            }
        }

        /// <summary>
        /// Runs on the thread that called RunWorkerAsync, here the UI thread, which is why it can
        /// change controls directly.
        /// </summary>
        private void ueCheckWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            App app = (App)Application.Current;

            retryBtn.IsEnabled = true;
            App.SetFocusUIElement(retryBtn, this.Dispatcher);

            // True only when CheckIfUeIsStarted succeeded within the polling window.
            if ((bool)e.Result)
            {
                if (app.m_newControlPanel != null)
                {
                    // Refreshes the control panel's camera list before the dialog closes.
                    app.m_newControlPanel.UpdateCameraList(false, true);
                }
                CloseWindow(true);
            }
            else
            {
                // v4.2.x PP-696 In CameraErrorWizardMsg the last message sent once the user clicks Retry has no contents
                //               give the UI thread a chance to finish animation.
                if (_hasContent == true)
                    return;

                retryBtn.Visibility = System.Windows.Visibility.Visible;

                // The scan runs only on failure and decides between the no-camera layout and the
                // device-problem layout.
                DepthCameraDetect detector = new DepthCameraDetect();
                DepthCameraDetect.DeviceStatus[] devs = detector.Detect();

                bool foundDevice = false;
                uint error = 0;
                // Takes the problem code of the first connected device only; with no connected
                // device, error stays 0 and foundDevice stays false.
                foreach (DepthCameraDetect.DeviceStatus dev in devs)
                {
                    if (dev.isConnected == true)
                    {
                        foundDevice = true;
                        error = dev.error;
                        break;
                    }
                }

                // Set the camera error code and format the error msg content
                CameraErrorCode = 0;
                var cameraFamily = CameraFamily.CAMERA_FAMILY_OTHERS;
                var selectedCamera = app.m_newControlPanel != null ? app.m_newControlPanel.GetSelectedCamera() : null;
                // On a miss TryGetValue resets cameraFamily to its default, but CameraErrorCode is
                // then left at 0.
                if (!string.IsNullOrEmpty(selectedCamera) && _cameraFamilies.TryGetValue(selectedCamera, out cameraFamily))
                    CameraErrorCode = app.m_liveController.GetCameraErrorCode((int)cameraFamily);
                // Set the window width by different content
                ContainerGrid.Width = 442;
                // These three lines reset the layout that every branch starts from; the no-camera
                // branch then widens it and shows the extra blocks.
                this.txtErrorContent.Margin = new Thickness(0, 12, 0, 0);
                this.txtErrorContent2.Visibility = System.Windows.Visibility.Collapsed;
                this.txtErrorContent3.Visibility = System.Windows.Visibility.Collapsed;

                // No connected device and no controller code gives the generic no-camera message
                // with three resolution hints.
                if (!foundDevice && CameraErrorCode == 0)
                {
                    ContainerGrid.Width = 477;
                    txtTitle.Text = Lang.MsgCannotInitCamera;
                    txtErrorContent.Inlines.Clear();
                    txtErrorContent.Inlines.Add( new Run(Lang.MsgNoSupportedCameraOrInUse + '\n'));
                    txtErrorContent2.Inlines.Clear();
                    txtErrorContent2.Inlines.Add(new Run(Lang.HowUCanResolve));
                    txtErrorContent2.Visibility = System.Windows.Visibility.Visible;
                    txtErrorContent3.Inlines.Add(new Run(String.Format(" – {0}", Lang.MsgConnectSupportedCam)));
                    txtErrorContent3.Inlines.Add(new Run(String.Format("\n – {0}", Lang.MsgTryADiffPort)));
                    txtErrorContent3.Inlines.Add(new Run(String.Format("\n – {0}", Lang.MsgMakeSureNoOtherAppUseCam)));
                    txtErrorContent3.Visibility = System.Windows.Visibility.Visible;
                }
                else if (CameraErrorCode == 0)
                {
                    // error is the device problem code read from the scan; the case comments name
                    // its values.
                    switch (error)
                    {
                        case 22: // CM_PROB_HARDWARE_DISABLED
                            txtTitle.Text = Lang.MsgCamDisabled;
                            txtErrorContent.Text = Lang.MsgEnableCamWithDeviceMan;
                            break;
                        case 28: // CM_PROB_FAILED_INSTALL
                            txtTitle.Text = Lang.MsgCannotInitCamDuetoNoDriver;
                            txtErrorContent.Text = Lang.MsgReinstallPPAndClickOK;
                            break;
                        case 18: // CM_PROB_REINSTALL
                            txtTitle.Text = Lang.MsgCannotInitCamera;
                            txtErrorContent.Text = Lang.MsgReinstallDriverThroughDeviceMan;
                            break;
                        case 10: // CM_PROB_FAILED_START
                        case 12: // CM_PROB_NORMAL_CONFLICT
                            txtTitle.Text = Lang.MsgCannotInitCamera;
                            txtErrorContent.Text = Lang.MsgConnectCamOnDiffPortAndContactSupport;
                            break;
                        // Also reached when a device is found with problem code 0, since error
                        // starts at 0.
                        case 0: // Device using hub and is still connecting.
                            txtTitle.Text = Lang.MsgCannotInitCamera;
                            txtErrorContent.Text = Lang.MsgPleaseWaitOngoingInstall;
                            break;
                        default:
                            txtTitle.Text = Lang.MsgPPCannotUseCam;
                            txtErrorContent.Text = Lang.MsgConnectCamOnDiffPortAndContactSupport;
                            break;
                    }
                }
                else
                {
                    // Widest layout, used whenever the controller reported a nonzero code,
                    // whatever the scan found.
                    ContainerGrid.Width = 610;
                    Hyperlink faqVerifyD415Status = GenerateHyperLink(Lang.FAQVerifyD415Status, "https://helpdesk.example/faq-verify-D415-status", (Color)ColorConverter.ConvertFromString("#1DA7FF"));
                    Hyperlink support = GenerateHyperLink("support@helpdesk.example", "mailto:support@helpdesk.example", (Color)ColorConverter.ConvertFromString("#1DA7FF"));
                    Hyperlink knownIntelBug = GenerateHyperLink(Lang.MsgAKnownIntelBug, "https://helpdesk.example/faq-intel-d400-usb-port-known-issue", (Color)ColorConverter.ConvertFromString("#1DA7FF"));
                    // Holds the short camera tag, not a country; it is appended to the support
                    // code shown at the end.
                    string countryID = "UK";
                    if (!string.IsNullOrEmpty(CameraName))
                        _simplifiedCameraName.TryGetValue(CameraName, out countryID);

                    // v4.2.1 PP-12175 Adjust the error messages for D415
                    // This is the USB 3.0 test and c++ also do the same test, so if every thing is Ok then never pass here.
                    if ((CameraErrorCode & USB_VERSION_BELOW_3) == USB_VERSION_BELOW_3)
                    {
                        this.txtTitle.Inlines.Clear();
                        string titleVerb = string.Format(Lang.MsgYourCamPluggedIntoUSB30, CameraName);
                        this.txtTitle.Inlines.Add(new Run(titleVerb));
                    }
                    else if ((CameraErrorCode & NO_DEVICE_DETECTED) == NO_DEVICE_DETECTED ||
                        (CameraErrorCode & DEPTH_RGB_720P_OK) == DEPTH_RGB_720P_OK)
                    {
                        this.txtTitle.Inlines.Clear();
                        string titleVerb = string.Format(Lang.MsgAnIssueMakePPNotWork, this.CameraName);
                        this.txtTitle.Inlines.Add(new Run(titleVerb));
                    }
                    else if ((CameraErrorCode & DEPTH_720P_OK) != DEPTH_720P_OK &&
                           (CameraErrorCode & DEPTH_360P_OK) == DEPTH_360P_OK ||
                           (((CameraErrorCode & RGB_720P_OK) != RGB_720P_OK) &&
                            ((CameraErrorCode & RGB_360P_OK) == RGB_360P_OK)))
                    {
                        this.txtTitle.Inlines.Clear();
                        string titleVerb = string.Format(Lang.MsgYourCamPluggedIntoUSB30NotworkAs32, this.CameraName);
                        this.txtTitle.Inlines.Add(new Run(titleVerb));
                    }
                    else
                    {
                        // Anything else, e.g. code 4 with depth at 720p and no RGB bits, falls
                        // back to the general issue title.
                        this.txtTitle.Inlines.Clear();
                        string titleVerb = string.Format(Lang.MsgAnIssueMakePPNotWork, this.CameraName);
                        this.txtTitle.Inlines.Add(new Run(titleVerb));
                    }

                    // Uses a larger top margin than the 12 set for the other layouts.
                    this.txtErrorContent.Margin = new Thickness(0, 18, 0, 0);
                    this.txtErrorContent.Inlines.Clear();
                    this.txtErrorContent.Inlines.Add(new Run(string.Format("– {0}\n", Lang.MsgPleasePlugYourCamIntoUSB30AndTryAgain)));
                    this.txtErrorContent.Inlines.Add(new Run(string.Format("\n– {0} ", Lang.MsgPleaseUnplugThenPlugUSB30)));
                    this.txtErrorContent.Inlines.Add(knownIntelBug);
                    this.txtErrorContent.Inlines.Add("\n");
                    this.txtErrorContent.Inlines.Add(new Run(string.Format("\n– {0}\n", Lang.MsgAdditionalPleaseUpdateDriverAndFirmware)));
                    this.txtErrorContent.Inlines.Add(new Run(string.Format("\n– {0} ", Lang.MsgVerifyYourCamWithIntelRealseViewer)));
                    this.txtErrorContent.Inlines.Add(faqVerifyD415Status);
                    this.txtErrorContent.Inlines.Add(new Run(string.Format("\n\n{0} ",Lang.MsgContactTeamForFurtherSupport1)));
                    this.txtErrorContent.Inlines.Add(support);
                    this.txtErrorContent.Inlines.Add(new Run(Lang.MsgContactTeamForFurtherSupport2));
                    // The support code is prefix, tag and decimal code run together; a tag of D415
                    // with code 1028 gives 0x000D4151028.
                    this.txtErrorContent.Inlines.Add(new Bold(new Run(_errorCodePostFix + countryID + CameraErrorCode)));
                    this.txtErrorContent.Inlines.Add(new Run(Lang.MsgContactTeamForFurtherSupport3));
                }
                // Once set, later failed polls return early and keep this message; the flag is
                // static, so the constructor clears it for each new window.
                _hasContent = true;
            }
        }

        /// <summary>
        /// Builds an underline-free coloured hyperlink; an empty caption becomes the text link.
        /// </summary>
        private Hyperlink GenerateHyperLink(string caption, string uri, Color foreground)
        {
            Hyperlink link = new Hyperlink();
            link.TextDecorations = null;
            link.Foreground = new SolidColorBrush(foreground);
            link.IsEnabled = true;

            if (!String.IsNullOrEmpty(caption))
            {
                link.Inlines.Add(caption);
            }
            else
            {
                link.Inlines.Add("link");
            }

            // A string that fails this check yields a link with no target or navigation handler.
            if (Uri.IsWellFormedUriString(uri, UriKind.RelativeOrAbsolute))
            {
                link.NavigateUri = new Uri(uri);
                link.RequestNavigate += new RequestNavigateEventHandler(
                    (s, args) =>
                    {
                        try
                        {
                            // Opens the address through Process.Start; any exception is swallowed,
                            // and Handled is set only when the start succeeded.
                            System.Diagnostics.Process.Start(new ProcessStartInfo(args.Uri.AbsoluteUri));
                            args.Handled = true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                );
            }
            
            return link;
        }

        //---------------------------------------------------------------------------
        // Check if UE is started in thread
        //---------------------------------------------------------------------------
        private void ueCheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Allows at most 20 checks at 100 ms apart, about two seconds in all.
            int count = 20; // 2 sec
            bool result = false;
            while (!result)
            {
                // Pre-decrement means checks happen with count at 19 down to 0; after the
                // twentieth failed check the next decrement gives -1 and the loop ends.
                if (--count < 0)
                {
                    break;
                }

                result = CheckIfUeIsStarted();
                // The sleep also follows a successful check, so success is reported about 100 ms
                // after it is seen.
                Thread.Sleep(100);
            }
            // Always a bool, which ueCheckWorker_Completed unboxes directly.
            e.Result = result;
        }

        //---------------------------------------------------------------------------
        // Returns true if the Unreal Engine has been started.
        // Return false otherwise.
        //---------------------------------------------------------------------------
        private bool CheckIfUeIsStarted()
        {
            App app = (App) Application.Current;

            // Connection to the live controller is what counts as the UE being started.
            if (app.m_liveController.IsConnected())
            {
                return true;
            }

            return false;
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            // While the app is not exiting, the App closes this dialog itself; during exit the
            // window closes with a false result.
            if (!App.ExitApp)
            {
                App app = Application.Current as App;
                app.CloseCameraErrorWizardMsgError();
            }
            else
                this.CloseWindow(false);
        }

        private void HeaderBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove in WPF needs the left mouse button to be down and throws
            // InvalidOperationException otherwise.
            this.DragMove();
        }

        /// <summary>
        /// Static, so the value is shared by all instances of the window rather than kept per
        /// window.
        /// </summary>
        private static bool _hasContent = false;
        /// <summary>
        /// Bit flags tested against CameraErrorCode: 1, 2, 4 and 8 mark working RGB and depth
        /// streams at 720p and 360p, 256 marks no device and 1024 marks a USB version below 3.
        /// </summary>
        private static readonly int NO_DEVICE_DETECTED = 256;
        private static readonly int USB_VERSION_BELOW_3 = 1024;
        private static readonly int DEPTH_720P_OK = 4;
        private static readonly int DEPTH_360P_OK = 8;
        private static readonly int RGB_720P_OK = 1;
        private static readonly int RGB_360P_OK = 2;
        /// <summary>
        /// The combined masks are 5, 10 and 15; a mask test with == requires every bit in it.
        /// </summary>
        private static readonly int DEPTH_RGB_720P_OK = DEPTH_720P_OK | RGB_720P_OK;
        private static readonly int DEPTH_RGB_360P_OK = DEPTH_360P_OK | RGB_360P_OK;
        private static readonly int DEPTH_RGB_360P_720P_OK = DEPTH_RGB_360P_OK | DEPTH_RGB_720P_OK;
    }

    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised by the two property setters so bindings in the window's markup pick up new text.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            // Copies the delegate to a local so a handler removed on another thread between the
            // check and the call does not cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion


        #region INotifyProperty Members for Property MessageTitle, MessageDetail
        /// <summary>
        /// Default title, used until a caller assigns one.
        /// </summary>
        private string _messageTitle = "Activation Error";
        public string MessageTitle
        {
            get
            {
                return _messageTitle;
            }
            set
            {
                _messageTitle = value;
                // Raises the notification on every assignment, even when the value is unchanged.
                OnPropertyChanged("MessageTitle");
            }
        }

        /// <summary>
        /// Default detail text, used until a caller assigns MessageDetail.
        /// </summary>
        private string _messageDetail = "The Activation Key cannot be empty!";
        /// <summary>
        /// MessageDetail
        /// </summary>
        public string MessageDetail
        {
            get
            {
                return _messageDetail;
            }
            set
            {
                _messageDetail = value;
                OnPropertyChanged("MessageDetail");
            }
        }
        #endregion

        public CustomMessageBox()
        {
            InitializeComponent();
            // Keeps the box out of the taskbar, so it appears only as a window.
            this.ShowInTaskbar = false;
        }

        private void HeaderBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting any dialog result.
            this.Close();
        }
    }
}
