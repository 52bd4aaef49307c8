/*
 * Drives a feedback form. It fills in a default email and gathers local log files, an Application
 * event log export and a dxdiag report into a temp folder on a background worker. It lets the user
 * add image or zip attachments and sends everything through the application's SendReport call.
 * InitViewModel must run first, because it sets the model, creates both workers and starts
 * collection. Collection and sending share the isCollectInfoCompleted flag: the send worker polls
 * it until the collection completion handler sets it, so a send started early waits for the logs.
 * On an HTTP OK reply the temp data is deleted and CloseEvent is raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Launcher.LocalText;
using Launcher.Properties;
using Launcher.Studio.Common;
using Launcher.Studio.Common.Extensions;
using Launcher.Studio.Models.Project;
using RalbeRex;
using StudioResources;
using StudioResources.UserControls;
using Clipboard = System.Windows.Clipboard;
using ErrorEventArgs = System.IO.ErrorEventArgs;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;

namespace Launcher.Studio.ViewModels.SettingsViewModels
{
    public class FeedbackViewModel
    {
        #region [Properties]
        /// <summary>
        /// Backing field for the lazily created shared instance that Instance returns.
        /// </summary>
        private static FeedbackViewModel _Instance;
        /// <summary>
        /// Temp folder that holds the log copies, the event export and the dxdiag report. The
        /// trailing backslash lets the code below build file paths by plain concatenation.
        /// </summary>
        private readonly string _informationFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\milerel_debug\";
        /// <summary>
        /// Zip built from _informationFolder when logs are attached. It sits beside that folder,
        /// not inside it, so zipping the folder never picks up an earlier zip.
        /// </summary>
        private readonly string _outZip = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\milerel_debug.zip";
        private BackgroundWorker bgwSendEmail;
        private BackgroundWorker bgwInformation;
        private Regex regex = new Regex(@"^[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zA-Z0-9!#$%&'*+/=?^_`{|}~-]+)*@[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?(?:\.[a-zA-Z0-9](?:[a-zA-Z0-9-]*[a-zA-Z0-9])?)*\.[a-zA-Z]{2,}$");
        /// <summary>
        /// Filled by SendReport through its ref parameter; the completion handler reads its HTTP
        /// status and response text.
        /// </summary>
        private SendEmailResult ser;
        private System.Windows.Window mainForm;
        private WaitingMessageBox msb;
        /// <summary>
        /// Written by the send worker and read by the send completion handler.
        /// </summary>
        private bool isSuccess;
        /// <summary>
        /// Cleared when collection starts and set in the collection completion handler; the send
        /// worker waits on it.
        /// </summary>
        private bool isCollectInfoCompleted;
        private const string TITLE_FORMAT = "[Presenter Support][PPWin][Topic: {0}] from {1}";
        private const string CONTENT_FORMAT = "Customer email: {0}\r\n{1}";
        private const string FILE_SIZE_FORMAT = "{0} MB/5 MB";
        public const int GWL_HWNDPARENT = (-8);
        public const short SWP_NOMOVE = 0x0002; //Ignores the X and Y parameters and retains the current position.
        public const short SWP_NOSIZE = 0x0001; //Retains the current size (ignores the cx and cy parameters).
        public const int SWP_SHOWWINDOW = 0x0040; //Displays the window.
        /// <summary>
        /// Limit compared with TotalFileSize in IsValid, in the same units as the sum of the
        /// attachments' FileSize.
        /// </summary>
        private const double MAX_ATTACH_SIZE = 5;
        private double _totalFileSize = 0;
        private DelegateCommandV2 uploadFileCommand;
        private DelegateCommandV2 sendEmailCommand;
        private DelegateCommandV2 attachInfoCommand;
        #endregion
        #region [Init]
        /// <summary>
        /// Called below with -1 (HWND_TOPMOST) to keep the opened folder window above other
        /// windows.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int Width, int Height, uint flags);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Called with GWL_HWNDPARENT to make the feedback window the owner of the folder window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each creating one.
        /// </summary>
        public static FeedbackViewModel Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (locker)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new FeedbackViewModel();
                        }
                    }
                }
                return _Instance;
            }
        }
        private static readonly object locker = new object();
        public FeedbackViewModel()
        {
        }
        /// <summary>
        /// Raised with true after a report is accepted with HTTP OK.
        /// </summary>
        public event EventHandler<bool> CloseEvent;
        public FeedbackEntityModel FeedbackEntityModel { get; set; }
        /// <summary>
        /// The setter rounds to two decimals and writes the display text, so FeedbackEntityModel
        /// must be set before any assignment. For example, 1.236 becomes 1.24 and the text "1.24
        /// MB/5 MB".
        /// </summary>
        public double TotalFileSize
        {
            get { return _totalFileSize; }
            set
            {
                _totalFileSize = Math.Round(value, 2);
                FeedbackEntityModel.TextFileSize = string.Format(FILE_SIZE_FORMAT, _totalFileSize);
            }
        }
        /// <summary>
        /// Binds the model to this view model and starts debug collection at once, so collection
        /// runs while the form is being filled in.
        /// </summary>
        public void InitViewModel(FeedbackEntityModel feedbackModel, string windowName)
        {
            mainForm = Global.GetWindow(windowName);
            // Only an exactly empty address is replaced; a null or whitespace one is kept. The
            // stored UserName is tried first and GoogleUsername second, each only if it matches
            // the email pattern.
            if (feedbackModel.Email == string.Empty)
            {
                if (regex.IsMatch(Settings.Default.UserName))
                    feedbackModel.Email = Settings.Default.UserName;
                else if (regex.IsMatch(Settings.Default.GoogleUsername))
                    feedbackModel.Email = Settings.Default.GoogleUsername; 
            }
            
            // The model is assigned before TotalFileSize is reset below, because that setter
            // writes to it.
            FeedbackEntityModel = feedbackModel;
            FeedbackEntityModel.RefreshButtonState += OnRefreshButtonState;
            bgwSendEmail = new BackgroundWorker();
            bgwInformation = new BackgroundWorker();
            ser = new SendEmailResult();
            // CollectDebugInformation subscribes to and runs bgwInformation, so the worker has to
            // be created on the line above first.
            CollectDebugInformation();
            TotalFileSize = 0;
        }
        #endregion
        #region [Commands]
        public System.Windows.Input.ICommand UploadFileCommand
        {
            get
            {
                if (uploadFileCommand == null)
                {
                    uploadFileCommand = new DelegateCommandV2(OnUploadFile, CanUpload);
                }
                return uploadFileCommand;
            }
        }
        public System.Windows.Input.ICommand SendEmailCommand
        {
            get
            {
                if (sendEmailCommand == null)
                {
                    sendEmailCommand = new DelegateCommandV2(OnSendEmail, CanSendEmail);
                }
                return sendEmailCommand;
            }
        }
        public System.Windows.Input.ICommand AttachInfoCommand
        {
            get
            {
                if (attachInfoCommand == null)
                {
                    // The attach-info command can always execute.
                    attachInfoCommand = new DelegateCommandV2(OnAttachInfo, () => {  return true; });
                }
                return attachInfoCommand;
            }
        }
        

        /// <summary>
        /// Opens the debug folder in Explorer, then on a worker task pins that window above the
        /// feedback window.
        /// </summary>
        private void OnAttachInfo()
        {
            if (Directory.Exists(_informationFolder))
            {
                Process.Start(_informationFolder);
                Task.Factory.StartNew(() =>
                {
                    // Looks up the feedback window by its title; if it is not found, nothing is
                    // repositioned.
                    var mainWindow = FindWindow(null, "Milerel Presenter Feedback");
                    if (mainWindow != IntPtr.Zero)
                    {
                        // Counts reapplications after the folder window appears. It starts at 10
                        // and drops by one on each pass that finds the window. The loop breaks on
                        // the pass where it is already 0, so flags and owner are applied 11 times
                        // at 10 ms intervals.
                        var timer = 10;
                        while (true)
                        {
                            Thread.Sleep(10);
                            var explorerWindow = FindWindow(null, "milerel_debug");
                            if (explorerWindow != IntPtr.Zero)
                            {
                                // The flags are SWP_NOSIZE, SWP_NOMOVE and SWP_SHOWWINDOW, so
                                // position and size stay and only z-order and visibility change.
                                SetWindowPos(explorerWindow, -1, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0040);
                                SetWindowLong(explorerWindow, GWL_HWNDPARENT, mainWindow.ToInt32()); //automatically brings the file explorer to the front.
                                if (timer <= 0)
                                    break;
                                else
                                    timer--;
                            }
                            else if (timer < 10)
                            {
                                // Reached when the folder window disappears after having been
                                // found at least once, since timer drops below 10 only after a
                                // decrement.
                                break;
                            }
                        }
                    }

                });
            }
        }

        private bool CanUpload()
        {
            return true;
        }
        /// <summary>
        /// Lets the user pick several png, jpg or zip files. Each new file becomes an attachment
        /// with its own delete command, and the total size is recomputed after every addition.
        /// </summary>
        private void OnUploadFile()
        {
            try
            {
                using (var dialogFile = new System.Windows.Forms.OpenFileDialog())
                {
                    dialogFile.Filter = @"Images, Zip (*.png, *.jpg, *.zip)|*.png;*.jpg;*.zip";
                    dialogFile.Multiselect = true;
                    System.Windows.Forms.DialogResult res = dialogFile.ShowDialog();
                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        foreach (var file in dialogFile.FileNames)
                        {
                            var resultFilePath = file;
                            var fileName = Path.GetFileName(resultFilePath);
                            // Paths are compared case-insensitively, so a file that is already
                            // attached is skipped whatever its letter case.
                            if (FeedbackEntityModel.Attachments.Any(p => p.FullPath.ToLower() == resultFilePath.ToLower()))
                            {
                                continue;
                            }
                            var attach = new AttachmentModel(resultFilePath)
                            {
                                DeleteAttachCommand = new DelegateCommand<object>(OnDeleteAttachment, null),
                            };
                            FeedbackEntityModel.Attachments.Add(attach);
                            // Recomputed as a full sum rather than incremented, so the total
                            // matches the current list.
                            TotalFileSize = FeedbackEntityModel.Attachments.Sum(s => s.FileSize);
                        }
                        // The panel is shown even when every picked file was a duplicate.
                        FeedbackEntityModel.UploadFilePanel = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as an attachment that cannot be built from a picked file,
                // is only logged.
                Global.LogError(ex.Message);
            }
        }
        
        /// <summary>
        /// Removes the attachment passed by its delete command and recomputes the size. The panel
        /// is hidden once the list is empty.
        /// </summary>
        private void OnDeleteAttachment(object obj)
        {
            if (obj != null)
            {
                var s = obj as AttachmentModel;
                if (s != null)
                {
                    FeedbackEntityModel.Attachments.Remove(s);
                    TotalFileSize = FeedbackEntityModel.Attachments.Sum(sa => sa.FileSize);
                }
            }
            if (FeedbackEntityModel.Attachments.Count == 0)
            {
                FeedbackEntityModel.UploadFilePanel = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The model raises this when its fields change, so the send button re-queries
        /// CanSendEmail.
        /// </summary>
        private void OnRefreshButtonState(object obj, EventArgs e)
        {
            sendEmailCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Only checks that the fields are non-empty. Whitespace-only values pass here and are
        /// caught later by IsValid.
        /// </summary>
        private bool CanSendEmail()
        {
            if (string.IsNullOrEmpty(FeedbackEntityModel.Topic) ||
                    string.IsNullOrEmpty(FeedbackEntityModel.Email) ||
                    string.IsNullOrEmpty(FeedbackEntityModel.Content))
                return false;
            return true;
        }
        /// <summary>
        /// Unsubscribing before subscribing keeps exactly one handler of each kind on the shared
        /// worker, however many times the user sends.
        /// </summary>
        private void OnSendEmail()
        {
            if (IsValid())
            {
                bgwSendEmail.DoWork -= bgwSendEmail_DoWork;
                bgwSendEmail.RunWorkerCompleted -= bgwSendEmail_RunWorkerCompleted;
                bgwSendEmail.DoWork += bgwSendEmail_DoWork;
                bgwSendEmail.RunWorkerCompleted += bgwSendEmail_RunWorkerCompleted;
                bgwSendEmail.RunWorkerAsync();
                // The waiting box is closed in bgwSendEmail_RunWorkerCompleted.
                msb = new WaitingMessageBox();
                msb.Show(mainForm);
            }
        }
        #endregion
        #region [Method]        
        /// <summary>
        /// Resets the ready flag before the worker starts, so a send issued now waits for this run.
        /// </summary>
        private void CollectDebugInformation()
        {
            isCollectInfoCompleted = false;
            bgwInformation.DoWork += bgwInformation_DoWork;
            bgwInformation.RunWorkerCompleted += bgwInformation_RunWorkerCompleted;
            bgwInformation.RunWorkerAsync();
        }        
        /// <summary>
        /// Deletes the debug folder and the zip on a throwaway worker. Failures, such as a file
        /// that is still open, are swallowed.
        /// </summary>
        private void ClearTempData()
        {
            BackgroundWorker bgwDelete = new BackgroundWorker();
            bgwDelete.DoWork += (a, b) =>
            {
                try
                {
                    if (Directory.Exists(_informationFolder))
                    {
                        Directory.Delete(_informationFolder, true);
                    }

                    if (File.Exists(_outZip))
                    {
                        File.Delete(_outZip);
                    }
                }
                catch (Exception)
                {
                }                
            };
            bgwDelete.RunWorkerAsync();
        }
        private void GetDxDiagInfo()
        {
            ProcessStartInfo digInf = new ProcessStartInfo();
            // A 4-byte IntPtr means a 32-bit process. On 64-bit Windows such a process has
            // System32 redirected, and sysnative reaches the real 64-bit folder.
            if (IntPtr.Size == 4 && Environment.Is64BitOperatingSystem)
            { //This version of this app is 32 Bit. Let's launch the 64 bit version of dxdiag from System32
                digInf.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"sysnative\dxdiag.exe");
            }
            else
            {
                digInf.FileName = Path.Combine(Environment.SystemDirectory, @"dxdiag.exe");
            }
            try
            {
                // /t makes dxdiag write its text report to dxdiag_info.txt in the debug folder.
                digInf.Arguments = "/t " + _informationFolder + "dxdiag_info.txt";
                using (var proc = Process.Start(digInf))
                {
                    // Blocks the collection worker until dxdiag exits, so the completion flag is
                    // set only after the report is written.
                    proc.WaitForExit();
                    if (proc.ExitCode != 0)
                    {
                        // Thrown into the empty catch below, so a failed dxdiag run leaves no
                        // report and no logged error.
                        throw new Exception("DXDIAG failed with exit code " + proc.ExitCode);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Checks in order and stops at the first failure, showing one warning. The order is: email
        /// present, email format, topic and content not blank, and total attachment size at most
        /// MAX_ATTACH_SIZE.
        /// </summary>
        private bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(FeedbackEntityModel.Email))
            {
                StudioResources.UserControls.PresenterMessageBox.Show(mainForm, Lang.FeedbackReport, Lang.Please_fill_in_email, Lang.Continue, MessageBoxIcon.Warning);
                return false;
            }
            else if(!regex.IsMatch(FeedbackEntityModel.Email))
            {
                StudioResources.UserControls.PresenterMessageBox.Show(mainForm, Lang.FeedbackReport, Lang.invalid_email, Lang.Continue, MessageBoxIcon.Warning);
                return false;
            }
            else if (string.IsNullOrWhiteSpace(FeedbackEntityModel.Topic) || string.IsNullOrWhiteSpace(FeedbackEntityModel.Content))
            {
                StudioResources.UserControls.PresenterMessageBox.Show(mainForm, Lang.FeedbackReport, Lang.Please_full_fill_all_fields_report, Lang.Continue, MessageBoxIcon.Warning);
                return false;
            }
            else if(TotalFileSize > MAX_ATTACH_SIZE)
            {
                StudioResources.UserControls.PresenterMessageBox.Show(mainForm, Lang.FeedbackReport, Lang.exceed_upload_size, Lang.Continue, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }
        #endregion        
        #region [Events]
        /// <summary>
        /// Runs off the UI thread. It waits for collection, builds the attachment map, zips the
        /// logs if requested, then calls SendReport.
        /// </summary>
        private void bgwSendEmail_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var subject = "";
                var content = "";
                // Polls every 500 ms until the collection completion handler sets the flag.
                while (!isCollectInfoCompleted)
                {
                    Thread.Sleep(500);
                }
                // Maps each attachment name to its full path for SendReport, so the keys must be
                // unique.
                Dictionary<string, string> attachments = new Dictionary<string, string>();
                if (FeedbackEntityModel.Attachments != null)
                {
                    foreach (var attach in FeedbackEntityModel.Attachments)
                    {
                        // A repeated file name gets a random number from 1 to 9999 as a prefix.
                        // Two "shot.png" files from different folders can then both be sent, for
                        // example as "shot.png" and "4821shot.png".
                        if (attachments.Keys.Contains(attach.FileName))
                        {
                            attachments.Add(new Random().Next(1, 10000) + attach.FileName,
                                attach.FullPath);
                        }
                        else
                        {
                            attachments.Add(attach.FileName,
                                attach.FullPath);
                        }
                    }
                }
                if (FeedbackEntityModel.IsAttachLog && Directory.Exists(_informationFolder))
                {
                    // ZipFile.CreateFromDirectory fails if the target already exists, so a zip
                    // left by an earlier send is removed first.
                    if (File.Exists(_outZip))
                    {
                        File.Delete(_outZip);
                    }

                    ZipFile.CreateFromDirectory(_informationFolder, _outZip);
                    attachments.Add(Path.GetFileName(_outZip), _outZip);
                }

                isSuccess = true;
                subject = string.Format(TITLE_FORMAT, FeedbackEntityModel.Topic, FeedbackEntityModel.Email);
                // Content is XML-escaped first and its line breaks become <br> in the call below,
                // so those tags are not escaped. The format puts the customer email on the first
                // line.
                content = string.Format(CONTENT_FORMAT, FeedbackEntityModel.Email, SecurityElement.Escape(FeedbackEntityModel.Content));
                if (FeedbackEntityModel.Topic == string.Empty)
                {
                    FeedbackEntityModel.Topic = "Other";
                }
                // The returned bool becomes isSuccess, which the completion handler checks before
                // it reads the HTTP result that SendReport wrote into ser.
                isSuccess = ((App)System.Windows.Application.Current).SendReport(ref ser, FeedbackEntityModel.Topic, "Presenter", Environment.OSVersion.VersionString, FeedbackEntityModel.Email, subject, content.Replace("\r\n", "<br>"), attachments);
            }
            catch (Exception ex)
            {
                Global.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Runs after the send worker finishes. A false isSuccess shows the connection message.
        /// Otherwise a non-OK status shows the server response if there is one, or a generic
        /// failure. An OK status shows success, clears the temp data and raises CloseEvent.
        /// </summary>
        private void bgwSendEmail_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            msb.Close();
            if (!isSuccess)
            {
                StudioResources.UserControls.PresenterMessageBox.Show(mainForm, Lang.FeedbackReport, Lang.ProblemConnectingToServer, Lang.OkayText, StudioResources.UserControls.MessageBoxIcon.Warning);
            }
            else
            {
                if (ser.httpStatusCode != HttpStatusCode.OK)
                {
                    if (ser.resp != null)
                    {
                        StudioResources.UserControls.PresenterMessageBox.Show(mainForm, Lang.FeedbackReport, string.Format(Lang.bug_report_send_fail, ser.resp), Lang.OkayText, StudioResources.UserControls.MessageBoxIcon.Warning);
                    }
                    else
                    {
                        StudioResources.UserControls.PresenterMessageBox.Show(mainForm, Lang.FeedbackReport, Lang.could_not_sent_msg, Lang.OkayText, StudioResources.UserControls.MessageBoxIcon.Warning);
                    }
                    // Stored so that isSuccess reflects the HTTP outcome as well.
                    isSuccess = false;
                }
                else
                {
                    StudioResources.UserControls.PresenterMessageBox.Show(mainForm, Lang.FeedbackReport, Lang.send_report_successfully, Lang.OkayText, StudioResources.UserControls.MessageBoxIcon.Warning);
                    ClearTempData();
                    isSuccess = true;
                    CloseEvent.Invoke(null, true);
                }
            }
        }

        /// <summary>
        /// Fills the debug folder with recent application logs, service logs, an Application event
        /// log export and a dxdiag report.
        /// </summary>
        private void bgwInformation_DoWork(object sender, DoWorkEventArgs e)
        {            
            try
            {
                string mainLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Personify\";

                if (!Directory.Exists(_informationFolder))
                {
                    Directory.CreateDirectory(_informationFolder);
                }

                if (Directory.Exists(mainLogFolder))
                {
                    long fileLength = 0;
                    // Only files written in the last 30 days are taken, newest first.
                    DateTime lastDate = DateTime.Now.AddDays(-30);
                    DirectoryInfo di = new DirectoryInfo(mainLogFolder);
                    var files = di.GetFiles("*.log").Where(x => x.LastWriteTime > lastDate).OrderByDescending(f => f.LastWriteTime);
                    foreach (var file in files)
                    {
                        fileLength += file.Length;
                        // The file that pushes the running total past 5 is not copied. With newest
                        // files of 2, 2 and 2 units, the first two are copied and the third stops
                        // the loop.
                        if (fileLength.ToMegabytes() > 5)
                        {
                            break;
                        }

                        string sourcePath = Path.Combine(mainLogFolder,
                            file.Name);
                        string targetPath = _informationFolder + Path.GetFileName(sourcePath);
                        // To copy a file to another location and 
                        // overwrite the destination file if it already exists.
                        File.Copy(sourcePath, targetPath, true);
                    }
                }
                // Service logs under the install folder. Any file type is taken, with the same
                // 30-day and size limits.
                String logDir = $@"{AppDomain.CurrentDomain.BaseDirectory}FrameService\logs";
                
                Global.LogInfo("Feedback -> windowServiceLogFolder: " + logDir);

                //copy windowService log files
                try
                {
                    // This block has its own catch, so a failure here is logged and the event
                    // export and dxdiag still run.
                    if (Directory.Exists(logDir))
                    {                        
                        DirectoryInfo di = new DirectoryInfo(logDir);
                        var lastDate = DateTime.Now.AddDays(-30);
                        var files = di.GetFiles().Where(x => x.LastWriteTime > lastDate).OrderByDescending(f => f.LastWriteTime);
                        long fileLength = 0;
                        foreach (var file in files)
                        {
                            fileLength += file.Length;
                            if (fileLength.ToMegabytes() > 5)
                            {
                                break;
                            }

                            string sourcePath = Path.Combine(logDir,
                                file.Name);
                            string targetPath = _informationFolder + Path.GetFileName(sourcePath);
                            // To copy a file to another location and 
                            // overwrite the destination file if it already exists.
                            File.Copy(sourcePath, targetPath, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.LogError("Feedback -> Error: " + ex.Message);
                }
                Global.LogInfo("Feedback -> windowServiceLogFolder copy successfully. ");
                // wevtutil exports the level 1 to 3 Application events that match the query's time
                // condition to event.evtx in the debug folder. cmd expands %LocalAppData% to the
                // same base as _informationFolder.
                Process process = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.FileName = "cmd.exe";
                info.Arguments = "/C wevtutil epl Application \"%LocalAppData%\\Temp\\milerel_debug\\event.evtx\" /q:\"*[System[(Level=1  or Level=2 or Level=3) and TimeCreated[timediff(@SystemTime) <= 604800000]]]\"";
                process.StartInfo = info;
                // The process is started and not waited on, so dxdiag below runs while the export
                // may still be writing.
                process.Start();                
                GetDxDiagInfo();
            }
            catch (Exception ex)
            {
                Global.LogError(ex.Message);

            }
        }
        /// <summary>
        /// Releases any send waiting in bgwSendEmail_DoWork, including after a DoWork run whose
        /// errors were caught and logged.
        /// </summary>
        private void bgwInformation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            isCollectInfoCompleted = true;
        }

        #endregion
    }
}
