/*
 * Runs a window that lists recorded takes, plays the selected one on a trimmable timeline, and
 * saves or uploads the trimmed range. TakeSelector holds two rows per take, a thumbnail row
 * followed by its title row, with the newest take first, so a selected row index is turned back
 * into a job index by arithmetic on the list count. Previewer raises frame, stop and audio-error
 * events that are marshalled onto the UI thread, while trim-thumb and scrub events are throttled
 * by timestamps and a timer before they seek. Loading, deleting, saving, uploading and cancelling
 * run on BackgroundWorkers; results come back through progress events or the public callbacks
 * UploadSuccess, SaveSuccess and UploadError, each of which ends in StopUploading. Closing may
 * first ask to cancel a running upload or save, then unloads the take and detaches the events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using LiveResources;
using Launcher.Properties;
using nQuant;
using NuvixaLive;
using psy;
using RalbeRex;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Threading;

namespace Launcher
{
    public partial class PreviewOld : Window, INotifyPropertyChanged
    {
        // Constants
        public static string UNTITLED_VIDEO_STR = "#@Untitled%@&";
        /// <summary>
        /// Smallest gap between two handled scrub updates; ScrubUpdate defers any faster update to
        /// dispatcherTimerCoverSlider, whose interval uses this same value.
        /// </summary>
        private static long SLIDER_UPDATE_TIME = 300; // ~ 3.3 frames per second
        /// <summary>
        /// Smallest trimmed range in milliseconds; TrimLeftInternal and TrimRightInternal push a
        /// thumb back so that EndTime minus StartTime never drops below it.
        /// </summary>
        private static double TIME_TO_SKIP_TRIM = 1000; // not allow trimming if range < 1s
        /// <summary>
        /// Gap in milliseconds under which a trim-thumb event is dropped, once the first few trim
        /// events after a selection change have been handled.
        /// </summary>
        private static long TRIMMING_UPDATE_TIME = 400;
        /// <summary>
        /// TrimLeft and TrimRight compare the counter before incrementing it, so counts 0 to 4
        /// pass: the first five trim events after a selection change are handled with no time
        /// check.
        /// </summary>
        private static int MAX_OF_SOME_FIRST_TRIM = 4;

        // Data
        public NuvixaLive.EncJobs m_encJobs = null;
        /// <summary>
        /// Player for the selected take; built in the constructor before InitPreviewEvents
        /// subscribes to its events, and unloaded when the window closes.
        /// </summary>
        public NuvixaLive.Previewer prev;
        /// <summary>
        /// Panel passed to the constructor; Window_Closing uses it as the owner of the upload-stop
        /// dialog while it is not closing, and UploadSuccess passes it to its message box.
        /// </summary>
        private ControlPanel _panel;
        /// <summary>
        /// Enabled state of DeleteSelectedButton saved by StartUploading, so StopUploading can
        /// restore it rather than forcing it on.
        /// </summary>
        private bool _wasEnabled;
        /// <summary>
        /// Constructor flag copied into app.m_openingPreviewer; Window_Closing uses it to decide
        /// whether to turn the UE toggle back off.
        /// </summary>
        private bool _wasShowingUE;
        /// <summary>
        /// True from ScrubBegin to ScrubEnd; while set, prev_NewImage leaves the timeline position
        /// and time text alone so playback frames do not fight the drag.
        /// </summary>
        public bool IsDragging = false;
        /// <summary>
        /// Formatted length of the trimmed range, set by SetUploadDetails and shown as the right
        /// half of TimeTracker.
        /// </summary>
        private string _videoLength;
        /// <summary>
        /// File name chosen in Upload_Click for a save, read again by SaveSuccess to show the full
        /// saved path.
        /// </summary>
        private string _savedVideosName;
        /// <summary>
        /// Guards checkCount in AllItemsChecked.
        /// </summary>
        private object checkLock = new object();
        private int checkCount = 0;
        /// <summary>
        /// True means the next Select All click checks every take; SelectAll_Click flips it after
        /// each click, and OnLanguageChanged picks the button text from it.
        /// </summary>
        private bool IsSelectedAll = true;
        /// <summary>
        /// Rows bound to TakeSelectorView: for each take a CustomListBoxItem at an even index
        /// followed by its CustomListBoxItemTitle, newest take at indices 0 and 1.
        /// </summary>
        private ObservableCollection<UserControl> TakeSelector = new ObservableCollection<UserControl>();
        /// <summary>
        /// Workers for upload, save, cancel, loading the list and deleting checked takes; all are
        /// built and wired in InitBackgroundWorkers.
        /// </summary>
        public BackgroundWorker CancelWorker;
        public BackgroundWorker uploadWorker;
        public BackgroundWorker saveWorker;
        private BackgroundWorker populateWorker;
        private BackgroundWorker deleteWorker;
        /// <summary>
        /// Threads captured at the start of each worker's DoWork; ForceQuitBgrWorkers aborts the
        /// upload and save ones.
        /// </summary>
        private Thread _backgroundWorkerThreadUpload = null;
        private Thread _backgroundWorkerThreadSave = null;
        private Thread _backgroundWorkerThreadPopulation = null;
        private Thread _backgroundWorkerThreadDeletion = null;
        /// <summary>
        /// One-shot timer that applies the last scrub position when updates arrive faster than
        /// SLIDER_UPDATE_TIME; each Tick stops it again.
        /// </summary>
        private DispatcherTimer dispatcherTimerCoverSlider = new DispatcherTimer();
        /// <summary>
        /// Starts far in the past so the first scrub or trim event always passes the elapsed-time
        /// check; reset to the same value on each new selection or drag.
        /// </summary>
        private DateTime _prevTimeSlider = new DateTime(1971, 1, 1);
        private DateTime _prevTime = new DateTime(1971, 1, 1);
        /// <summary>
        /// Which trim thumb moved last: -1 none, 0 start thumb, 1 end thumb; ScrubEnd uses it to
        /// re-apply the final trim exactly.
        /// </summary>
        private int _trimType = -1;
        /// <summary>
        /// Last value reported by a trim thumb, including values skipped by throttling, so ScrubEnd
        /// can apply the true final position.
        /// </summary>
        private double _lastPosOfTrimming = 0;
        /// <summary>
        /// Trim events seen since the last selection change, compared with MAX_OF_SOME_FIRST_TRIM.
        /// </summary>
        private int _needSomeFirstTrim = 0;

        // UI data
        private int _progressValue = 0;
        /// <summary>
        /// Progress bound to the upload or save bar; like the other bound properties here, its
        /// setter raises PropertyChanged on every assignment, changed or not.
        /// </summary>
        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }
        private string _deleteSelectedVideoTooltip = "It will be replaced in runtime"; // it's the value of MsgDeleteSelectedVideo or MsgDeleteSelectedVideos
        public string DeleteSelectedVideoTooltip
        {
            get { return _deleteSelectedVideoTooltip; }
            set
            {
                _deleteSelectedVideoTooltip = value;
                OnPropertyChanged("DeleteSelectedVideoTooltip");
            }
        }
        /// <summary>
        /// Percentage text next to the progress bar, kept in step with ProgressValue by
        /// Upload_ProgressChanged.
        /// </summary>
        private string _progressText = "0%";
        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }
        /// <summary>
        /// Estimated output size text written by SetUploadDetails; set to 0 in the
        /// multiple-selection state.
        /// </summary>
        private string _fileSize = "< 1 MB";
        public string FileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }
        /// <summary>
        /// Estimated upload time text; the constructor and SetUploadDetails replace the default
        /// with localized minute text.
        /// </summary>
        private string _uploadTime = "< 1 min";
        public string UploadTime
        {
            get { return _uploadTime; }
            set
            {
                _uploadTime = value;
                OnPropertyChanged("UploadTime");
            }
        }
        /// <summary>
        /// Shown as elapsed / trimmed length in hh:mm:ss, built by UpdateTrackTime and StopUI.
        /// </summary>
        private string _timeTracker = "00:00:00 / 00:00:00";
        public string TimeTracker
        {
            get { return _timeTracker; }
            set
            {
                _timeTracker = value;
                OnPropertyChanged("TimeTracker");
            }
        }
        /// <summary>
        /// Position of the selected take over the total, as "n / m", set by SetTakeIndex.
        /// </summary>
        private string _takeIndex = "";
        public string TakeIndex
        {
            get { return _takeIndex; }
            set
            {
                _takeIndex = value;
                OnPropertyChanged("TakeIndex");
            }
        }
        /// <summary>
        /// Characters typed over the 80 limit, refreshed by StartEditing and EditVideoTitle_KeyUp.
        /// </summary>
        private string _titleLength = "0/80";
        public string TitleLength
        {
            get { return _titleLength; }
            set
            {
                _titleLength = value;
                OnPropertyChanged("TitleLength");
            }
        }
        /// <summary>
        /// Localized untitled text; StartEditing compares VideoTitle with it to open an empty edit
        /// box instead of the placeholder.
        /// </summary>
        private string _untitledString = "";
        private string _videoTitle = "Untitled";
        public string VideoTitle
        {
            get { return _videoTitle; }
            set
            {
                _videoTitle = value;
                OnPropertyChanged("VideoTitle");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event to a local first so a handler removed between the null check and the
        /// call cannot turn the call into a null dereference.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Sets up the window for the given panel and starts loading the take list in the
        /// background, so the list fills in after the constructor returns.
        /// </summary>
        public PreviewOld(ControlPanel panel, bool wasShowingUE)
        {
            App app = (App)Application.Current;
            // The localized untitled text is assigned before InitializeComponent so bindings start
            // with it, and the same text is kept in _untitledString.
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            // VideoTitle
            _untitledString = _videoTitle = VideoTitle = resourceManager.GetString("Preview_Untitled");
            UploadTime = "< 1 " + resourceManager.GetString("MinuteText");
            // UI
            InitializeComponent();
            // Prev
            prev = new Previewer();
            // TakeSelectorView
            TakeSelectorView.ItemsSource = TakeSelector;
            // Panel
            _panel = panel;
            // app.m_openingPreviewer is set to this flag on the next line, so it always mirrors
            // the value of the caller's argument.
            _wasShowingUE = wasShowingUE;
            // Control
            if (_wasShowingUE) { app.m_openingPreviewer = true; }
            else { app.m_openingPreviewer = false; }
            // The UE toggle is checked while the preview is open; Window_Closing may uncheck it
            // again.
            if (_panel != null) { app.m_newControlPanel.ToggleUeBtnChecked = true; }
            // Timer
            dispatcherTimerCoverSlider.Interval = new TimeSpan(0, 0, 0, 0, (int)SLIDER_UPDATE_TIME);
            // Workers must exist before PopulateTakes starts populateWorker, and prev must exist
            // before InitPreviewEvents subscribes to it, so the following calls keep this order.
            dispatcherTimerCoverSlider.Tick += dispatcherTimerCoverSlider_Tick;
            // Workers
            InitBackgroundWorkers();
            // Events
            InitPreviewEvents();
            // Populate takes
            PopulateTakes();
        }

        // Other Code for UI

        private void UpdatePreviewLanguage() 
        {
            // Job titles are read and title rows are changed only on the UI thread, so a call from
            // elsewhere re-queues itself there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(
                    () => UpdatePreviewLanguage()));
            }
            else
            {
                if (null == prev)
                {
                    return;
                }
                // The job list is fetched again so titles reflect current job data, and the
                // untitled sentinel is replaced with text in the new language by GetJobTitle.
                m_encJobs = prev.GetEncJobs();
                if (null == m_encJobs)
                {
                    return;
                }
                // Only title rows carry a job id in their Name; thumbnail rows are skipped, and
                // rows whose id does not parse or whose job is gone keep their text.
                foreach (UserControl uc in TakeSelector)
                {
                    if (uc is CustomListBoxItemTitle)
                    {
                        long jid = GetJobIdFromCustomListBoxItem(uc as CustomListBoxItemTitle);
                        if (jid >= 0)
                        {
                            NuvixaLive.EncJob job = m_encJobs.GetJobById(jid);
                            if (null != job)
                            {
                                (uc as CustomListBoxItemTitle).Title = GetJobTitle(job);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the job id of the selected take, or -1 when no title row can be found for the
        /// selection, logging that case.
        /// </summary>
        private long GetJobIdCurrentSelection()
        {
            CustomListBoxItemTitle button = GetRightCustomListBoxItemTitle();
            if (button != null)
                return GetJobIdFromCustomListBoxItem(button);
            // else
            (Application.Current as App).m_logger.Log(Severity.ERROR, string.Format("GetRightCustomListBoxItemTitle return null."));
            return -1;
        }

        /// <summary>
        /// Finds the title row for the selection: the selected row itself when it is a title,
        /// otherwise the row after it, which for a selected thumbnail is its own title. Example:
        /// selected index 2 is a thumbnail, so row 3 is returned.
        /// </summary>
        private CustomListBoxItemTitle GetRightCustomListBoxItemTitle()
        {
            // ElementAt throws for an index outside the list, including -1 when nothing is
            // selected.
            UserControl uc = TakeSelector.ElementAt(TakeSelectorView.SelectedIndex);
            if (uc is CustomListBoxItemTitle)
                return ( uc as CustomListBoxItemTitle );
            // else
            UserControl uc2 = TakeSelector.ElementAt(TakeSelectorView.SelectedIndex+1);
            if (uc2 is CustomListBoxItemTitle)
                return ( uc2 as CustomListBoxItemTitle );
            //else
            return null;
        }

        /// <summary>
        /// Title rows are named "video_title_item_" plus the job id, and that prefix is 17
        /// characters, so removing 17 leaves the id. Example: "video_title_item_42" gives 42; a
        /// name of 17 characters or fewer, or text that does not parse, gives 0 or -1 as TryParse
        /// leaves it.
        /// </summary>
        private long GetJobIdFromCustomListBoxItem(CustomListBoxItemTitle item)
        {
            string str = item.Name;
            long jid = -1;
            if (!String.IsNullOrEmpty(str) && str.Length>17)
            {
                string temp = str.Remove(0,17);
                // TryParse sets jid to 0 when parsing fails, which callers treat as a valid id
                // since they only reject negative values.
                long.TryParse(temp, out jid);
            }
            return jid;
        }

        /// <summary>
        /// Reapplies every language-dependent text: the untitled title, size and time estimates,
        /// selection counts, the Select All label and the title rows.
        /// </summary>
        public void OnLanguageChanged()
        {
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            // VideoTitle
            _untitledString = _videoTitle = VideoTitle = resourceManager.GetString("Preview_Untitled");

            // SetUploadDetails and UpdateSelectionUI build their strings from resources, so
            // calling them again is enough to relocalize them.
            SetUploadDetails();
            UpdateSelectionUI();
            SelectAll_tb.Text = IsSelectedAll ? resourceManager.GetString("SelectAllText"):resourceManager.GetString("UnselectAll");
            UpdatePreviewLanguage();
        }

        /// <summary>
        /// Caps the preview width at 1312 units and keeps the 1312:734 ratio. Example: a work area
        /// 1024 wide gives 1024 by 1024*734/1312, about 572.9.
        /// </summary>
        private void SizeWindowToScreen()
        {
            double width = SystemParameters.WorkArea.Width;
            if (width > 1312d) width = 1312d;
            PreviewViewbox.Width = width;
            PreviewViewbox.Height = width * 734d / 1312d;
        }

        // Other Code for Preview logic

        private void InitPreviewBar()
        {
            // The bar runs in milliseconds from 0 to the take length; the selected range starts at
            // 1 and ends at the full length until a thumb is moved.
            PreviewBar.Minimum = 0;
            PreviewBar.Maximum = prev.GetVideoLenMs();
            PreviewBar.EndTime = PreviewBar.Maximum;
            PreviewBar.StartTime = 1;
        }

        private void ClearPreviewBar()
        {
            // Both thumbs are parked at -1 before InitPreviewBar sets the new range, and while
            // several takes are checked.
            PreviewBar.EndTime = -1;
            PreviewBar.StartTime = -1;
        }

        /// <summary>
        /// Builds each worker once; the same instances are reused for every run, which is why
        /// callers test IsBusy before RunWorkerAsync.
        /// </summary>
        private void InitBackgroundWorkers()
        {
            // worker for uploading
            uploadWorker = new BackgroundWorker();
            uploadWorker.WorkerSupportsCancellation = true;
            uploadWorker.WorkerReportsProgress = true;
            uploadWorker.DoWork +=
                new DoWorkEventHandler(Upload_Work);
            uploadWorker.ProgressChanged +=
                new ProgressChangedEventHandler(Upload_ProgressChanged);
            // worker for saving
            saveWorker = new BackgroundWorker();
            saveWorker.WorkerSupportsCancellation = true;
            saveWorker.WorkerReportsProgress = true;
            saveWorker.DoWork +=
                new DoWorkEventHandler(Save_Work);
            // Saving shares the upload progress handler, so both operations drive the same
            // progress bar and text.
            saveWorker.ProgressChanged +=
                new ProgressChangedEventHandler(Upload_ProgressChanged);
            // worker for canceling upload
            CancelWorker = new BackgroundWorker();
            CancelWorker.DoWork +=
                new DoWorkEventHandler(CancelUpload_Work);
            // worker for populating previous records
            populateWorker = new BackgroundWorker();
            populateWorker.WorkerReportsProgress = true;
            populateWorker.DoWork +=
                new DoWorkEventHandler(PopulateTakes_Work);
            // worker for deleting previous records
            deleteWorker = new BackgroundWorker();
            deleteWorker.WorkerReportsProgress = true;
            deleteWorker.DoWork +=
                new DoWorkEventHandler(DeleteTakes_Work);
            deleteWorker.ProgressChanged +=
                new ProgressChangedEventHandler(DeleteTakes_ProgressChanged);
            // The completion handler runs after every queued deletion has been reported, so it can
            // reset the selection on the final list.
            deleteWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(DeleteTakes_Completed);
        }

        /// <summary>
        /// Aborts the threads recorded by Upload_Work and Save_Work; the population and deletion
        /// threads are left running.
        /// </summary>
        public void ForceQuitBgrWorkers()
        {
            if (_backgroundWorkerThreadUpload != null)
            {
                _backgroundWorkerThreadUpload.Abort();
            }
            if (_backgroundWorkerThreadSave != null)
            {
                _backgroundWorkerThreadSave.Abort();
            }
        }

        /// <summary>
        /// Hooks the timeline (click-to-seek, drag, two trim thumbs) and the player events;
        /// ClearPreviewEvents removes the same set.
        /// </summary>
        private void InitPreviewEvents()
        {
            PreviewBar.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(Seek);
            PreviewBar.ScrubBegin += new System.Windows.Controls.Primitives.DragStartedEventHandler(ScrubBegin);
            PreviewBar.ScrubEnd += new System.Windows.Controls.Primitives.DragCompletedEventHandler(ScrubEnd);
            PreviewBar.ScrubUpdate += new System.Windows.Controls.Primitives.DragDeltaEventHandler(ScrubUpdate);
            PreviewBar.StartThumb.ValueChanged +=
                new RoutedPropertyChangedEventHandler<double>(TrimLeft);
            PreviewBar.EndThumb.ValueChanged +=
                new RoutedPropertyChangedEventHandler<double>(TrimRight);

            // The player raises these from its own threads, so each handler marshals to the
            // dispatcher itself.
            prev.NewImage +=
                new Action<System.Windows.Media.Imaging.BitmapSource>(prev_NewImage);
            prev.StopUI +=
                new Action(StopUI);
            // Audio errors are shown in a modal error box on the UI thread.
            prev.SignalAudioOutputError += previewer_SignalAudioOutputError;
        }

        private void previewer_SignalAudioOutputError(string err)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => previewer_SignalAudioOutputError(err)));
            }
            else
            {
                ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
                
                CommonErrorMessageBox messageBox = new CommonErrorMessageBox(resourceManager.GetString("AudioError"), err);
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal when their
        /// target and method match, so this detaches what InitPreviewEvents attached.
        /// </summary>
        private void ClearPreviewEvents()
        {
            PreviewBar.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler(Seek);
            PreviewBar.ScrubBegin -= new System.Windows.Controls.Primitives.DragStartedEventHandler(ScrubBegin);
            PreviewBar.ScrubEnd -= new System.Windows.Controls.Primitives.DragCompletedEventHandler(ScrubEnd);
            PreviewBar.ScrubUpdate -= new System.Windows.Controls.Primitives.DragDeltaEventHandler(ScrubUpdate);
            PreviewBar.StartThumb.ValueChanged -=
                new RoutedPropertyChangedEventHandler<double>(TrimLeft);
            PreviewBar.EndThumb.ValueChanged -=
                new RoutedPropertyChangedEventHandler<double>(TrimRight);

            prev.NewImage -=
                new Action<System.Windows.Media.Imaging.BitmapSource>(prev_NewImage);
            prev.StopUI -=
                new Action(StopUI);
            prev.SignalAudioOutputError -= previewer_SignalAudioOutputError;
        }

        /// <summary>
        /// Converts the click position along the current-position slider into milliseconds and
        /// seeks there when it lies inside the trimmed range; clicks outside the range only log.
        /// </summary>
        private void Seek(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Point posRelatedToThumb = e.GetPosition(PreviewBar.CurrentThumb);
            double posXRelatedToThumb = posRelatedToThumb.X;

            Track track = PreviewBar.CurrentThumb.Template.FindName("PART_Track", PreviewBar.CurrentThumb) as Track;
            Thumb thumb = track.Thumb;
            double thumbActualWidth = thumb.ActualWidth;

            // Pixel x is scaled by milliseconds per pixel. Example: slider 800 wide, maximum 60000
            // ms, click at x = 200 gives 15000 ms, progress 0.25.
            double currentTime = posXRelatedToThumb * (PreviewBar.CurrentThumb.Maximum / PreviewBar.CurrentThumb.ActualWidth);
            if (currentTime >= PreviewBar.StartTime && currentTime <= PreviewBar.EndTime)
            {
                // The player takes a 0 to 1 fraction of the full take, not a time.
                double progress = currentTime / PreviewBar.Maximum;
                // tell player to seek
                if (progress >= 0 && progress <= 1 && prev.Scrub(progress, (int)Previewer.SCRUB_TYPE.SCRUB_TYPE_IDLE))
                {
                    // A successful seek pauses the play button and redraws the timeline; the shown
                    // time is measured from the start of the trimmed range.
                    PlayPauseButton.IsChecked = false;
                    UpdateTrackBar();
                    UpdateTrackTime(PreviewBar.CurrentTime - PreviewBar.StartTime);
                }
            }
            // log the action
            (Application.Current as App).m_logger.Log(Severity.INFO, String.Format("Seek called at {0}", DateTime.Now.GetDateTimeFormats('s')));
        }

        /// <summary>
        /// Pauses playback and clears the trim throttle time so the first trim event of this drag
        /// is handled immediately.
        /// </summary>
        private void ScrubBegin(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            _prevTime = new DateTime(1971, 1, 1);
            IsDragging = true;
            PlayPauseButton.IsChecked = false;
        }

        private void ScrubEnd(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Ending a drag lets prev_NewImage resume updating the timeline.
            IsDragging = false;

            // make trimming exact
            if (_trimType == 0)
            {
                // Throttling may have dropped the last thumb positions, so the final value stored
                // in _lastPosOfTrimming is applied here.
                TrimLeftInternal(_lastPosOfTrimming);
            }
            else if (_trimType == 1)
            {
                TrimRightInternal(_lastPosOfTrimming);
            }
            // Cleared so a later drag that is not a trim does not re-apply an old trim position.
            _trimType = -1;

            _prevTime = new DateTime(1971, 1, 1);
        }

        /// <summary>
        /// Handles drags of the current-position thumb, at most once per SLIDER_UPDATE_TIME; faster
        /// updates restart the timer so the last position is applied once the drag pauses.
        /// </summary>
        private void ScrubUpdate(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // A scrub drag cancels any pending trim re-apply in ScrubEnd.
            _trimType = -1;

            DateTime curTime = DateTime.Now;
            if (curTime.Subtract(_prevTimeSlider).TotalMilliseconds < SLIDER_UPDATE_TIME)
            {
                // Stop then Start restarts the interval, so the Tick fires SLIDER_UPDATE_TIME
                // after the latest update, not the first.
                dispatcherTimerCoverSlider.Stop();
                dispatcherTimerCoverSlider.Start();
            }
            else
            {
                _prevTimeSlider = curTime;
                ScrubUpdateInternal();
            }
        }

        /// <summary>
        /// Keeps the position inside the trimmed range by snapping it to the nearer edge; only a
        /// position strictly inside the range seeks the player.
        /// </summary>
        private void ScrubUpdateInternal()
        {
            if (PreviewBar.CurrentTime <= PreviewBar.StartTime)
            {
                PreviewBar.CurrentTime = PreviewBar.StartTime;
            }
            else if (PreviewBar.CurrentTime >= PreviewBar.EndTime)
            {
                PreviewBar.CurrentTime = PreviewBar.EndTime;
            }
            else
            {
                // The position is cast to int milliseconds before dividing by the maximum, so the
                // player gets a fraction of the full take.
                if (prev.Scrub((int)PreviewBar.CurrentTime / PreviewBar.Maximum, (int)Previewer.SCRUB_TYPE.SCRUB_TYPE_IDLE))
                {
                    // update the position of the played frame
                    UpdateTrackBar();
                    // Time shown is relative to the trim start and floored at zero.
                    UpdateTrackTime(Math.Max(0, PreviewBar.CurrentTime - PreviewBar.StartTime));
                }
            }
        }

        /// <summary>
        /// Fires once after a burst of fast scrub updates and applies the final position.
        /// </summary>
        private void dispatcherTimerCoverSlider_Tick(object sender, EventArgs e)
        {
            dispatcherTimerCoverSlider.Stop();
            ScrubUpdateInternal();
        }

        /// <summary>
        /// Records every start-thumb move for ScrubEnd and pauses playback, but only forwards it
        /// when it is one of the first five or at least TRIMMING_UPDATE_TIME after the last
        /// forwarded move.
        /// </summary>
        private void TrimLeft(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _lastPosOfTrimming = e.NewValue;
            _trimType = 0;
            PlayPauseButton.IsChecked = false;

            DateTime curTime = DateTime.Now;
            TimeSpan cost = curTime.Subtract(_prevTime);
            // Example: moves 6 ms apart after the first five are dropped until 400 ms have passed
            // since _prevTime, then one is forwarded and _prevTime moves on.
            if ((_needSomeFirstTrim++) > MAX_OF_SOME_FIRST_TRIM && cost.TotalMilliseconds < TRIMMING_UPDATE_TIME) return;

            _prevTime = curTime;
            TrimLeftInternal(e.NewValue);
        }

        /// <summary>
        /// Applies a start trim: when the range is longer than TIME_TO_SKIP_TRIM it seeks to the
        /// new start and sends it to the controller; otherwise it pulls the start thumb back.
        /// </summary>
        private void TrimLeftInternal(double newValue)
        {
            if (PreviewBar.StartTime < PreviewBar.EndTime - TIME_TO_SKIP_TRIM)
            {
                // The fraction must lie in 0 to 1 and the seek must succeed before the controller
                // is told; a failure only logs a warning.
                double progress = newValue / PreviewBar.Maximum;
                if (progress >= 0 && progress <= 1 &&
                prev.Scrub(progress, (int)Previewer.SCRUB_TYPE.SCRUB_TYPE_START_TRIM))
                {
                    var currentApp = (App)Application.Current;
                    // The controller receives the start trim in whole milliseconds.
                    currentApp.m_nxLiveController.SetBeginTrim((long)newValue);
                }
                else
                {
                    (Application.Current as App).m_logger.Log(Severity.WARNING, String.Format("[W] New position from TrimLeft {0}", newValue));
                }
            }
            else
            {
                // Example: EndTime 5000 and the start dragged to 4500 leaves 500 ms, less than
                // 1000, so StartTime is set to 4000.
                PreviewBar.StartTime = PreviewBar.EndTime - TIME_TO_SKIP_TRIM;
            }
            // After a start trim playback begins at the new start, so elapsed time and position
            // are reset, then size and upload time are recomputed.
            UpdateTrackTime(0);
            UpdateTrackBar(0);
            SetUploadDetails();
        }

        /// <summary>
        /// Same throttling as TrimLeft, for the end thumb, sharing the same counter and time.
        /// </summary>
        private void TrimRight(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _lastPosOfTrimming = e.NewValue;
            _trimType = 1;
            PlayPauseButton.IsChecked = false;

            DateTime curTime = DateTime.Now;
            TimeSpan cost = curTime.Subtract(_prevTime);
            if ((_needSomeFirstTrim++) > MAX_OF_SOME_FIRST_TRIM && cost.TotalMilliseconds < TRIMMING_UPDATE_TIME) return;

            _prevTime = curTime;
            TrimRightInternal(e.NewValue);
        }

        /// <summary>
        /// Applies an end trim, mirroring TrimLeftInternal: seek and send the end to the controller
        /// when the range stays longer than TIME_TO_SKIP_TRIM, otherwise push the end thumb out.
        /// </summary>
        private void TrimRightInternal(double newValue)
        {
            if (PreviewBar.EndTime > PreviewBar.StartTime + TIME_TO_SKIP_TRIM)
            {
                double progress = newValue / PreviewBar.Maximum;
                if (progress >= 0 && progress <= 1 &&
                prev.Scrub(progress, (int)Previewer.SCRUB_TYPE.SCRUB_TYPE_END_TRIM))
                {
                    var currentApp = (App)Application.Current;
                    currentApp.m_nxLiveController.SetEndTrim((long)newValue);
                }
                else
                {
                    (Application.Current as App).m_logger.Log(Severity.WARNING, String.Format("[W] New position from TrimRight {0}", newValue));
                }
            }
            else
            {
                // Example: StartTime 2000 and the end dragged to 2600 leaves 600 ms, so EndTime is
                // set to 3000.
                PreviewBar.EndTime = PreviewBar.StartTime + TIME_TO_SKIP_TRIM;
            }
            // The shown time is the full trimmed length, since the seek just went to the end of
            // the range.
            UpdateTrackTime(PreviewBar.EndTime - PreviewBar.StartTime);
            UpdateTrackBar();
            SetUploadDetails();
        }

        /// <summary>
        /// Shows each new frame from the player and moves the timeline with playback unless the
        /// user is dragging.
        /// </summary>
        private void prev_NewImage(System.Windows.Media.Imaging.BitmapSource obj)
        {
            if( !this.Dispatcher.CheckAccess() )
            {
                this.Dispatcher.BeginInvoke(new Action(
                    () => prev_NewImage(obj)));
            }
            else
            {
                System.Windows.Media.ImageSource img = previewImage.Source;
                if (img != null && img.CanFreeze)
                {
                    // Freezing the outgoing image makes it immutable before the Image control
                    // drops it.
                    img.Freeze();
                }

                previewImage.Source = obj;

                if (!IsDragging)
                {
                    UpdateTrackBar();
                    // Elapsed time is shown relative to the trim start and is floored at zero for
                    // frames before it.
                    UpdateTrackTime(Math.Max(0, PreviewBar.CurrentTime - PreviewBar.StartTime));
                }

                // Collect memory regularly
                if ((++numImagesDisplayed) > 15)
                {
                    // The counter is pre-incremented and compared with 15, so a full collection
                    // runs on every 16th frame.
                    numImagesDisplayed = 0;
                    GC.Collect();
                }
            }
		}

        /// <summary>
        /// Frames shown since the last forced collection, used only by prev_NewImage.
        /// </summary>
        private int numImagesDisplayed = 0;

        /// <summary>
        /// Called when playback ends; shows the end of the trimmed range and the full length as
        /// elapsed.
        /// </summary>
        private void StopUI()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(
                    () => StopUI()));
            }
            else
            {
                PlayPauseButton.IsChecked = false; // stop show playing
                // The position is placed at the trim end rather than the take end, matching the
                // range being played.
                PreviewBar.CurrentTime = PreviewBar.EndTime;
                TimeTracker = _videoLength + " / " + _videoLength;
            }
        }

        /// <summary>
        /// Places the current-position thumb at the player's timestamp; a timestamp of zero or less
        /// puts it at 0.
        /// </summary>
        private void UpdateTrackBar()
        {
            double progress = 0;
            long len = prev.GetVideoLenMs();
            long ts = prev.GetCurrenTsMs();
            if (ts > 0 && len >= 0)
            {
                progress = ((double)ts) / ((double)len);
            }
            // len times ts/len returns ts as a double, so the thumb sits at the timestamp in
            // milliseconds.
            PreviewBar.CurrentTime = len * progress;
        }

        /// <summary>
        /// Sets the position directly in milliseconds; despite the parameter name the value is not
        /// a fraction.
        /// </summary>
        private void UpdateTrackBar(double progress)
        {
            PreviewBar.CurrentTime = progress;
        }

        /// <summary>
        /// Formats milliseconds as hh:mm:ss before the trimmed length. Example: 75500 ms shows
        /// "00:01:15 / " then _videoLength.
        /// </summary>
        private void UpdateTrackTime(double ms)
        {
            TimeSpan t = TimeSpan.FromMilliseconds(ms);
            string time = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);
            TimeTracker = time + " / " + _videoLength;
        }

        // read previous recorders in background
        private void PopulateTakes_Work(object sender, DoWorkEventArgs e)
        {
            // Runs on populateWorker's thread; any UI change goes through Dispatcher.Invoke, which
            // waits for the UI thread before the loop continues.
            var currentApp = (App)Application.Current;
            try
            {
                // Recorded for the thread fields; ForceQuitBgrWorkers does not abort this one.
                _backgroundWorkerThreadPopulation = Thread.CurrentThread;
                m_encJobs = prev.GetEncJobs();
                // delete invalid job
                int numJobs = m_encJobs.GetJobCount();
                for (int i = numJobs - 1; i >= 0; i--)
                {
                    NuvixaLive.EncJob job = m_encJobs.GetJob(i);
                    if (null != job && job.GetStatus() == (int)NuvixaLive.EncJob.Status.ENCJOB_STATUS_INVALID)
                    {
                        currentApp.m_nxLiveController.DeleteTake(job.GetId());
                    }
                }
                // populate again
                m_encJobs = prev.GetEncJobs();
                // The list is fetched again after deletion, then walked from the newest job so the
                // newest take ends up at the top of TakeSelector.
                numJobs = m_encJobs.GetJobCount();
                for (int i = numJobs - 1; i >= 0; i--)
                {
                    NuvixaLive.EncJob job = m_encJobs.GetJob(i);
                    if (null != job)
                    {
                        // Each take adds its thumbnail row then its title row, keeping the pair
                        // order every index calculation relies on.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal,
                            (Action)(() =>
                            {
                                // Thumbnail rows get the delete and checkbox handlers; title rows
                                // get none.
                                CustomListBoxItem item = JobToListBoxItem(job);
                                // item's delete event is to delete itself completely, not file
                                item.OnDeleteClick += new RoutedEventHandler(recording_OnDeleteClick);
                                // item's check event
                                item.OnCheckboxClick += new RoutedEventHandler(this.toggleCheckboxButton_Click);
                                TakeSelector.Add(item);
                                CustomListBoxItemTitle title = JobToListBoxItemTitle(job);
                                TakeSelector.Add(title);
                            }));
                    }
                }
                // With at least one take the first thumbnail is marked selected and the selection
                // handler is run directly to load that take.
                if( TakeSelector.Count > 0 )
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        ((CustomListBoxItem)TakeSelector[0]).IsSelected = true;
                        TakeSelector_SelectionChanged(TakeSelectorView, null);
                    }));
                    
                }
                else
                {
                    // With no takes a notice is shown and the window closes, since the preview
                    // cannot open empty.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    (Action)(() =>
                    {
                        ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
                        var dialog = new CustomDialog(356);
                        dialog.MessageTitle = resourceManager.GetString("MsgRecordingsAreEmpty");
                        dialog.Message = resourceManager.GetString("MsgRecordingsAreEmptyNotif");
                        dialog.ButtonContentMargin = new Thickness(119, 0, 0, 0);
                        dialog.ButtonContent = "OK";
                        dialog.ShowDialog();
                        this.Close(); // Currently, we do not allow startup with nothing in preview
                    }));
                }
            }
            catch (Exception ec) // resource releasing in frontend main thread may generate exception
            {
                // Any exception ends population with a warning in the log and nothing else.
                if (null != currentApp.m_logger)
                {
                    currentApp.m_logger.Log(Severity.WARNING, String.Format("Exception in PopulateTakes_Work, maybe due to hot quit the app."));
                }
            }
        }
        // recording link delete event
        private void recording_OnDeleteClick(object sender, RoutedEventArgs e)
        {
            // Deletes the take whose thumbnail raised the event, after a confirmation dialog whose
            // Yes button is styled for deletion.
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            // confirm
            var dialog = new CommonErrorMessageBox(resourceManager.GetString("ConfirmDelete"), resourceManager.GetString("MsgAreYouWantDeleteOneRecord"));
            dialog.yesBtn.ButtonBackgroundNormal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F2"));
            dialog.yesBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5353"));
            dialog.yesBtn.Text = resourceManager.GetString("DeleteText");
            dialog.yesBtn.HoverBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0"));
            dialog.noBtn.Text = resourceManager.GetString("CancelText");
            dialog.Title = resourceManager.GetString("ConfirmDelete");
            bool? result = dialog.ShowDialog();
            // ShowDialog returns null, false or true; only an explicit true continues.
            if (result.GetValueOrDefault() && result.HasValue)
            {
                CustomListBoxItem item = sender as CustomListBoxItem;
                // The sender's own index is used, so the take removed is the clicked one, not
                // necessarily the selected one.
                int index = TakeSelector.IndexOf(item);

                DeleteTake(index, ((CustomListBoxItem)TakeSelector.ElementAt(index)).IsChecked);
                // Selects the first row again if the selection was lost, and closes the window
                // when no rows remain.
                ResetTakeSelector();
            }
        }

        /// <summary>
        /// Starts populating only when the worker is idle, so a second call while loading does
        /// nothing.
        /// </summary>
        private void PopulateTakes()
        {
            if (!populateWorker.IsBusy)
            {
                populateWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Adds the newest job to the top of the list after a recording, then selects it.
        /// </summary>
        public void AddTake()
        {
            m_encJobs = prev.GetEncJobs();
            int numJobs = m_encJobs.GetJobCount();
            // The last job in the list is taken as the newest one.
            NuvixaLive.EncJob job = m_encJobs.GetJob(numJobs - 1);
            if (null != job)
            {
                    CustomListBoxItem clbi = JobToListBoxItem(job);
                    // item's delete event is to delete itself completely, not file
                    clbi.OnDeleteClick += new RoutedEventHandler(this.recording_OnDeleteClick);
                    // item's check event
                    clbi.OnCheckboxClick += new RoutedEventHandler(this.toggleCheckboxButton_Click);
                    CustomListBoxItemTitle title = JobToListBoxItemTitle(job);
                    // The rows are inserted on the UI thread; when called from elsewhere the
                    // insert is queued there instead.
                    if( !TakeSelectorView.Dispatcher.CheckAccess() )
                    {
                        TakeSelectorView.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            (Action)(() =>
                            {
                                // Inserting at 0 then 1 keeps the thumbnail-before-title order
                                // with the newest take first.
                                TakeSelector.Insert(0, clbi);
                                TakeSelector.Insert(1, title);
                            }));
                    }
                    else
                    {
                        TakeSelector.Insert(0, clbi);
                        TakeSelector.Insert(1, title);
                    }
                    TakeSelectorView.SelectedIndex = 0;
                    // IsSelected is set through a queued call so it runs after the queued inserts
                    // when this method was called off the UI thread.
                    TakeSelectorView.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            (Action)(() =>
                            {
                                clbi.IsSelected = true;
                            }));
            }
        }

        // Update selected item numbers

        private void UpdateSelectionUI()
        {
            // Counts checked thumbnails and switches between the single Delete button and the
            // delete-selected panel with a singular or plural label.
            int checkCount = 0;
            foreach (UserControl uc in TakeSelector)
            {
                if (uc is CustomListBoxItem)
                {
                    CustomListBoxItem item = uc as CustomListBoxItem;
                    if (item.IsChecked)
                    {
                        checkCount++;
                    }
                }
            }
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            // Example: two checked takes use the plural resource formatted with 2; none hides the
            // panel and shows the Delete button.
            if (checkCount > 0)
            {
                if (checkCount == 1)
                {
                    SelectedRecordingNum.Text = String.Format(resourceManager.GetString("DeleteRecordingText"), checkCount);
                    DeleteSelectedVideoTooltip = resourceManager.GetString("MsgDeleteSelectedVideo");
                }
                else
                {
                    SelectedRecordingNum.Text = String.Format(resourceManager.GetString("DeleteRecordingsText"), checkCount);
                    DeleteSelectedVideoTooltip = resourceManager.GetString("MsgDeleteSelectedVideos");
                }
                DeleteSelectedPanel.Visibility = Visibility.Visible;
                DeleteButton.Visibility = Visibility.Hidden;
            }
            else
            {
                DeleteSelectedPanel.Visibility = Visibility.Hidden;
                DeleteButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Flips the checkbox of the clicked thumbnail, redraws it and refreshes the selection
        /// counts.
        /// </summary>
        private void toggleCheckboxButton_Click(object sender, RoutedEventArgs e)
        {
            CustomListBoxItem clbi = sender as CustomListBoxItem;            
            if (clbi != null) 
            {
                clbi.IsChecked = !clbi.IsChecked;
                clbi.MakeChecked(clbi.IsChecked);                
                UpdateSelectionUI();
            }
        }

        // disable/enable the buttons and disactivate/reactivate the player
        private void ChangePreviewToMultipleSelectionState(bool isMultipleSelection)
        {
            // With several takes checked the player is cleared and hidden, editing and upload
            // details are disabled and greyed, and the estimates show zero; leaving the state only
            // re-enables the playback panel.
            if (isMultipleSelection)
            {
                ClearPreviewBar();
                previewImage.Visibility = Visibility.Hidden;
                previewInfo.Visibility = Visibility.Visible;
                PreviewBar.IsEnabled = false;
                UploadDetails.IsEnabled = false;
                EditVideoTitle.IsEnabled = false;
                PlaybackPannel.IsEnabled = false;
                PlayPauseButton.IsEnabled = false;
                ShareTimeLabel.Foreground = (Brush)new BrushConverter().ConvertFrom("#C8CFD5");
                txt_progress_time.Foreground = (Brush)new BrushConverter().ConvertFrom("#C8CFD5");
                txt_file_size.Foreground = (Brush)new BrushConverter().ConvertFrom("#C8CFD5");
                FileSizeLabel.Foreground = (Brush)new BrushConverter().ConvertFrom("#C8CFD5");
                txt_video_duration.Foreground = (Brush)new BrushConverter().ConvertFrom("#C8CFD5");
                UploadTime = "00:00";
                FileSize = "0";
                TimeTracker = "00:00:00" + "/" + "00:00:00";
            }
            else
            {
                PlaybackPannel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Deletes the selected take after confirmation; also reached from the Delete key through
        /// OnKeyPressed.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            // confirm
            var dialog = new CommonErrorMessageBox(resourceManager.GetString("ConfirmDelete"), resourceManager.GetString("MsgAreYouWantDeleteOneRecord"));
            dialog.yesBtn.ButtonBackgroundNormal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F2"));
            dialog.yesBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5353"));
            dialog.yesBtn.Text = resourceManager.GetString("DeleteText");
            dialog.yesBtn.HoverBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0"));
            dialog.noBtn.Text = resourceManager.GetString("CancelText");
            dialog.Title = resourceManager.GetString("ConfirmDelete");
            bool? result = dialog.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue)
            {
                // Skipped while a batch deletion is running so row indices are not changed under
                // it.
                if (!deleteWorker.IsBusy)
                {
                    // The index comes from the list view; the cast assumes the selected row is a
                    // thumbnail, as a title row would throw here.
                    int index = TakeSelectorView.SelectedIndex;
                    DeleteTake(index, ((CustomListBoxItem)TakeSelector.ElementAt(index)).IsChecked);
                    ResetTakeSelector();
                }
            }
        }

        /// <summary>
        /// Removes the pair starting at index from the list and deletes the job through the
        /// controller.
        /// </summary>
        private void DeleteTake(int index, bool uncheck)
        {
            var currentApp = (App)Application.Current;

            int currentIndex = TakeSelectorView.SelectedIndex;
            // The job id comes from the thumbnail's Id, set in JobToListBoxItem.
            long jobId = ((CustomListBoxItem)TakeSelector.ElementAt(index)).Id;

            // Ui data
            TakeSelector.RemoveAt(index + 1);
            // The title row at index + 1 is removed first so that index still points at the
            // thumbnail when it is removed.
            TakeSelector.RemoveAt(index);

            // delete file
            currentApp.m_nxLiveController.DeleteTake(jobId);
        }

        /// <summary>
        /// Collects indices of checked thumbnails in list order, asks for confirmation with a
        /// count-aware message, then hands the indices to deleteWorker.
        /// </summary>
        private void DeleteSelectedTakes(object sender, RoutedEventArgs e)
        {
            var currentApp = (Application.Current as App);
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            List<int> checkList = new List<int>();
            foreach (UserControl uc in TakeSelector)
            {
                if (uc is CustomListBoxItem && (uc as CustomListBoxItem).IsChecked)
                {
                    // Indices are collected in ascending order because the list is enumerated from
                    // the start.
                    checkList.Add(TakeSelector.IndexOf(uc));
                }
            }

            string titles = "";
            // One checked take uses the single-record message, any other count the formatted
            // plural one.
            if (checkList.Count() == 1)
            {
                titles = resourceManager.GetString("MsgAreYouWantDeleteOneRecord");
            }
            else
            {
                titles = String.Format(resourceManager.GetString("MsgAreYouWantDeleteManyRecords"), checkList.Count());
            }

            var dialog = new CommonErrorMessageBox(resourceManager.GetString("ConfirmDelete"), titles);
            dialog.yesBtn.ButtonBackgroundNormal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F2"));
            dialog.yesBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5353"));
            dialog.yesBtn.Text = resourceManager.GetString("DeleteText");
            dialog.yesBtn.HoverBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0"));
            dialog.noBtn.Text = resourceManager.GetString("CancelText");
            dialog.Title = resourceManager.GetString("ConfirmDelete");
            bool? result = dialog.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue)
            {
                // A batch already running is not restarted; the confirmed request is then dropped.
                if( !deleteWorker.IsBusy )
                {
                    deleteWorker.RunWorkerAsync(checkList);
                }
            }
        }

        /// <summary>
        /// Reports each checked index back to the UI thread, where DeleteTakes_ProgressChanged
        /// removes the pair; this thread never touches the list.
        /// </summary>
        private void DeleteTakes_Work(object sender, DoWorkEventArgs e)
        {
            var currentApp = (Application.Current as App);
            try
            {
                _backgroundWorkerThreadDeletion = Thread.CurrentThread;
                List<int> checkList = (List<int>)e.Argument;
                int numCheckedItem = 0;
                // Reversing makes the highest index go first, so earlier removals never shift
                // later ones. Example: checked [0, 4] becomes [4, 0]: rows 4 and 5 go, then rows 0
                // and 1; in the other order the second pair would have moved to 2.
                checkList.Reverse();
                foreach (int item in checkList)
                {
                    // The percentage is unused and the row index travels in UserState.
                    deleteWorker.ReportProgress(0, item);
                }
            }
            catch (Exception ec) // resource releasing in frontend main thread may generate exception
            {
                if (null != currentApp.m_logger)
                {
                    currentApp.m_logger.Log(Severity.WARNING, String.Format("Exception in DeleteTakes_Work, maybe due to hot quit the app."));
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread for each index reported by DeleteTakes_Work, in the order
        /// reported.
        /// </summary>
        private void DeleteTakes_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int index = (int)(e.UserState);
            DeleteTake(index, true);
        }

        /// <summary>
        /// After the batch the single Delete button returns and the selection is reset, closing the
        /// window if nothing is left.
        /// </summary>
        private void DeleteTakes_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            DeleteSelectedPanel.Visibility = Visibility.Hidden;
            DeleteButton.Visibility = Visibility.Visible;
            ResetTakeSelector();
        }

        /// <summary>
        /// Selects the first row when the selection was lost, and closes the window when the list
        /// is empty.
        /// </summary>
        private void ResetTakeSelector()
        {
            if (TakeSelectorView.SelectedIndex < 0)
            {
                TakeSelectorView.SelectedIndex = 0;
            }
            if (TakeSelector.Count <= 0)
            {
                this.Close(); // Currently, we do not allow startup with nothing in preview
            }
        }

        /// <summary>
        /// Returns the job's title, replacing the stored untitled sentinel with localized text; a
        /// null job gives an empty string.
        /// </summary>
        private string GetJobTitle( NuvixaLive.EncJob job )
        {
            string title = "";
            if (null != job)
            {
                title = job.GetTitle();
                if( title.Equals(UNTITLED_VIDEO_STR))
                {
                    title = (new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly())).GetString("Preview_Untitled");
                }
            }
            return title;
        }

        /// <summary>
        /// Loads the take for the newly selected row, moves the highlight, resets the timeline and
        /// throttling, and shows its title and position; e may be null when called from
        /// PopulateTakes_Work.
        /// </summary>
        private void TakeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           ListBox lb = sender as ListBox;
           // Any open title edit is closed without saving when the selection changes.
           StopEditing();
            
           // Trim throttling restarts so the first five trims on the new take are handled at once.
           _needSomeFirstTrim = 0;
           _prevTimeSlider = new DateTime(1971, 1, 1);
           _prevTime = new DateTime(1971, 1, 1);

           if (lb.SelectedIndex >= 0)
           {
               // Maps the row to a job index: (Count - SelectedIndex + 1) / 2 - 1. Example: 3
               // takes, Count 6; rows 0 and 1 give job 2, the newest; rows 4 and 5 give job 0.
               prev.LoadTake((int)(TakeSelector.Count - lb.SelectedIndex + 1) / 2 - 1);
               CustomListBoxItem clbi = (CustomListBoxItem)TakeSelector[lb.SelectedIndex];
               // clear previous selected listboxitem
               foreach (UserControl uc in TakeSelector)
               {
                   if (uc is CustomListBoxItem)
                   {
                       CustomListBoxItem clbiToBeSelectedClear = (CustomListBoxItem)uc;
                       // Only the first highlighted thumbnail found is cleared, which is enough
                       // while at most one is highlighted.
                       if(clbiToBeSelectedClear.IsSelected)
                       {
                           clbiToBeSelectedClear.IsSelected = false;
                           break;
                       }
                   }
               }
               clbi.IsSelected = true;
               ClearPreviewBar();
               InitPreviewBar();

               // The same row-to-job formula selects the job whose title is shown.
               NuvixaLive.EncJob job = m_encJobs.GetJob((int)(TakeSelector.Count - TakeSelectorView.SelectedIndex + 1) / 2 - 1);
               if (null != job)
               {
                   SetTitle(GetJobTitle(job));
               }
               SetTakeIndex();
            }
        }

        /// <summary>
        /// Stores the number of checked items under checkLock and enables DeleteSelectedButton only
        /// when it is positive.
        /// </summary>
        private void AllItemsChecked(int num)
        {
            lock (checkLock)
            {
                checkCount = num;
                if (checkCount > 0)
                {
                    DeleteSelectedButton.IsEnabled = true;
                }
                else
                {
                    DeleteSelectedButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Recomputes the trimmed length text, size estimate and upload-time estimate from the
        /// thumb positions; a negative range counts as zero.
        /// </summary>
        private void SetUploadDetails()
        {
            //get length of video
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            int ms = (int)(PreviewBar.EndTime - PreviewBar.StartTime);
            if (ms < 0) ms = 0;
            TimeSpan t = TimeSpan.FromMilliseconds(ms);
            _videoLength = string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds);

            //calculate file size
            int fileSizeInMB = ms / 3300;
            // Size assumes about 1 MB per 3.3 s. Example: 66000 ms gives 20 MB; under 3300 ms
            // gives 0 and shows "< 1 MB".
            if (fileSizeInMB > 0)
            {
                FileSize = fileSizeInMB + " MB";
            }
            else
            {
                FileSize = "< 1 MB";
            }

            //calculate upload time
            int estimatedTime = (fileSizeInMB * 8 / 5 + ms / 3000) / 60;
            
            // estimatedTime is (MB * 8 / 5 + ms / 3000) / 60 in integer math. Example: 600000 ms
            // gives 181 MB, (289 + 200) / 60 = 8 minutes; 66000 ms gives (32 + 22) / 60 = 0, shown
            // as under one minute.
            if (estimatedTime > 1)
            {
                UploadTime = estimatedTime + " " + resourceManager.GetString("MinutesText");
            }
            else if (estimatedTime == 1)
            {
                UploadTime = "1 " + resourceManager.GetString("MinuteText");
            }
            else
            {
                UploadTime = "< 1 " + resourceManager.GetString("MinuteText");
            }
        }

        // Sets default title
        private void SetTitle(string t)
        {
            // Queues itself on the UI thread when needed, so VideoTitle changes only there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => SetTitle(t)));
            }
            else
                VideoTitle = t;
        }

        /// <summary>
        /// Shows the new title and writes it into the selected take's title row.
        /// </summary>
        private void ModifyTitle(string newName)
        {
            if( !this.Dispatcher.CheckAccess() )
            {
                this.Dispatcher.BeginInvoke(new Action(
                    () => ModifyTitle(newName)));
            }
            else
            {
                VideoTitle = newName;
                // The row after the selection is the title of a selected thumbnail; when that
                // would pass the end of the list, the selected row itself is used.
                int index = TakeSelectorView.SelectedIndex + 1;
                if (index >= TakeSelector.Count) index = index - 1;
                ((TakeSelector.ElementAt(index) as CustomListBoxItemTitle).Title) = VideoTitle;
            }
        }

        /// <summary>
        /// Shows the take's position and resets the elapsed time. Example: Count 6 and
        /// SelectedIndex 2 give "2 / 3"; an empty list clears the text.
        /// </summary>
        private void SetTakeIndex()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(
                    () => SetTakeIndex()));
            }
            else
            {
                if (TakeSelector.Count > 0)
                {
                    TakeIndex = (TakeSelectorView.SelectedIndex / 2 + 1) + " / " + (TakeSelector.Count / 2);
                }
                else
                {
                    TakeIndex = "";
                }
                UpdateTrackTime(0);
            }
        }

        //Creates a take selctor list box item
        private CustomListBoxItem JobToListBoxItem(NuvixaLive.EncJob job)
        {
            // Builds the thumbnail image, falling back to the bundled bad-take image when the job
            // has no thumbnail file on disk.
            System.Windows.Media.Imaging.BitmapImage bmp = new System.Windows.Media.Imaging.BitmapImage();
            bmp.BeginInit();
            if (!String.IsNullOrEmpty(job.GetThumbFilename()) && File.Exists(job.GetThumbFilename()))
            {
                bmp.UriSource = new Uri(job.GetThumbFilename());
            }
            else
            {
                bmp.UriSource = new Uri("pack://application:,,,/LiveResources;component/Assets/Preview/bad_take.jpg");
            }
            // OnLoad reads the whole image into memory during EndInit, so the image does not
            // depend on the file after this call.
            bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bmp.EndInit();
            CustomListBoxItem clbi = new CustomListBoxItem();
            clbi.Id = job.GetId();
            clbi.Thumbnail = bmp;
            // Thumbnail rows are named "video_item_" plus the job id; only title rows are parsed
            // back by GetJobIdFromCustomListBoxItem.
            clbi.Name = "video_item_" + clbi.Id;
            return clbi;
        }

        /// <summary>
        /// The title row's Name carries the 17-character prefix that GetJobIdFromCustomListBoxItem
        /// strips to recover the job id.
        /// </summary>
        private CustomListBoxItemTitle JobToListBoxItemTitle(NuvixaLive.EncJob job)
        {
            CustomListBoxItemTitle title = new CustomListBoxItemTitle();
            title.Title = GetJobTitle(job);
            title.Date = job.GetDate();
            title.Name = "video_title_item_" + job.GetId();
            return title;
        }

        private void Mute_Click(object sender, RoutedEventArgs e)
        {
            // Mute state is kept by the player; the window keeps no copy.
            prev.ToggleMute();
        }

        /// <summary>
        /// Commits any open title edit, then either starts an upload or a save, or, when one is
        /// already running, cancels it, so the same toggle acts as start and stop.
        /// </summary>
        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            // disable editing
            if (EditVideoTitle.IsEnabled)
            {
                // A title holding characters not allowed in file names stops the whole click,
                // since the title becomes part of the saved file name.
                if (EditVideoTitle.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                {
                    MakeInvalidFileNameDialog();
                    return;
                }
                // The title is written only for an existing, valid job, and the title row is
                // refreshed from what the job list stored.
                long job = GetJobIdCurrentSelection();
                if (job >= 0)
                {
                    if( JobIsValid(job) )
                    {
                        if (m_encJobs.SetJobTitleByJobId(EditVideoTitle.Text, job))
                        {
                            NuvixaLive.EncJob theJob = m_encJobs.GetJobById(job);
                            if (null != theJob)
                            {
                                ModifyTitle(GetJobTitle(theJob));
                            }
                        }
                    }
                }
                else
                {
                    ShowErrorDialog("Error in saving video", "There is an error in mapping meta data.");
                }
                StopEditing();
            }
            // start upload
            CustomToggleButton tb = sender as CustomToggleButton;
            // Nothing is running, so this click starts work; otherwise it falls through to
            // cancelling.
            if (!uploadWorker.IsBusy && !saveWorker.IsBusy)
            {
                var currentApp = (App)Application.Current as App;
                StopEditing();
                tb.IsChecked = true;

                // Without the record-save capability the take is uploaded; the worker gets the
                // selected row index and maps it to a job index itself.
                if (!currentApp.loginResult.userCapabilities.recordSaveEnabled)
                {
                    StartUploading();
                    uploadWorker.RunWorkerAsync(TakeSelectorView.SelectedIndex);
                }
                else
                {
                    // Both struct fields are assigned before args is passed, as definite
                    // assignment requires for a struct declared without new.
                    SaveWorkArgs args;
                    CustomListBoxItemTitle title = GetRightCustomListBoxItemTitle();
                    if (null != title)
                    {
                        args.jobId = GetJobIdFromCustomListBoxItem(title);
                        if (args.jobId >= 0)
                        {
                            // The file name is the title, an underscore and a timestamp down to
                            // ten-thousandths of a second, then ".mp4", so repeated saves of one
                            // take get distinct names.
                            string time = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                            _savedVideosName = title.Title + "_" + time + ".mp4";
                            // With no folder configured, the user's Videos folder is stored and
                            // saved as the default; if that lookup throws, an empty path is
                            // stored.
                            if (String.IsNullOrEmpty(Settings.Default.RecordedFileLocation))
                            {
                                string path = "";
                                try
                                {
                                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                                }
                                catch { }
                                Launcher.Properties.Settings.Default.RecordedFileLocation = path;
                                Launcher.Properties.Settings.Default.Save();
                            }
                            // Path.Combine with an empty folder leaves just the file name, a path
                            // relative to the current directory.
                            args.filename = System.IO.Path.Combine(Settings.Default.RecordedFileLocation, _savedVideosName);
                            StartUploading();
                            saveWorker.RunWorkerAsync(args);
                        }
                        else
                        {
                            ShowErrorDialog("Error in saving video", "There is an error in getting file to save.");
                        }
                    }
                    else
                    {
                        ShowErrorDialog("Error in saving video", "There is an error in getting file to save - something is wrong in mapping meta data.");
                    }
                }
            }
            else if (!CancelWorker.IsBusy)
            {
                // true is passed as the checkMonitorPersona argument of CancelUploadTake; closing
                // the window passes false.
                CancelWorker.RunWorkerAsync(true);
                tb.IsChecked = false;
            }
        }

        /// <summary>
        /// Shows a modal error with a single OK button, queuing itself on the UI thread when
        /// needed.
        /// </summary>
        private void ShowErrorDialog(string msgTitle, string msgDetail)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(
                    () => ShowErrorDialog( msgTitle, msgDetail )));
            }
            else
            {
                CommonErrorMessageBox messageBox = new CommonErrorMessageBox(msgTitle, msgDetail, true);
                messageBox.yesBtn.Text = "OK";
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// The button toggles only when the player accepts the call, so its state follows the
        /// player rather than the click.
        /// </summary>
        private void PlayPause_Click(object sender, RoutedEventArgs e)
        {
            CustomToggleButton tb = (CustomToggleButton)sender;
            if (prev.Play())
            {
                tb.IsChecked = !tb.IsChecked;
            }
            // Blocks the UI thread for 100 ms after every click.
            System.Threading.Thread.Sleep(100);
        }

        // Select All button
        private string _selectAllText = "Select All";
        /// <summary>
        /// Checks or unchecks every thumbnail depending on IsSelectedAll, updates the label and the
        /// delete controls, then flips the flag.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            string m_selectAllText = SelectAll_tb.Text;
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            _selectAllText = resourceManager.GetString("SelectAllText");
            // Checking all also counts them to pick the singular or plural delete label, as
            // UpdateSelectionUI does.
            if (IsSelectedAll)
            {
                int checkCount = 0;
                SelectAll_tb.Text = resourceManager.GetString("UnselectAll");
                foreach (UserControl uc in TakeSelector)
                {
                    if(uc is CustomListBoxItem)
                    {
                        CustomListBoxItem item = uc as CustomListBoxItem;
                        item.IsChecked = true;
                        item.MakeChecked(true);
                        ++checkCount;
                    }
                }
                if (checkCount > 0)
                {
                    if (checkCount == 1)
                    {
                        SelectedRecordingNum.Text = String.Format(resourceManager.GetString("DeleteRecordingText"), checkCount);
                        DeleteSelectedVideoTooltip = resourceManager.GetString("MsgDeleteSelectedVideo");
                    }
                    else
                    {
                        SelectedRecordingNum.Text = String.Format(resourceManager.GetString("DeleteRecordingsText"), checkCount);
                        DeleteSelectedVideoTooltip = resourceManager.GetString("MsgDeleteSelectedVideos");
                    }
                    DeleteSelectedPanel.Visibility = Visibility.Visible;
                    DeleteButton.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Unchecking all restores the Select All label, hides the delete-selected panel
                // and moves the selection to the first row.
                SelectAll_tb.Text = _selectAllText;
                foreach (UserControl uc in TakeSelector)
                {
                    if (uc is CustomListBoxItem)
                    {
                        CustomListBoxItem item = uc as CustomListBoxItem;
                        item.IsChecked = false;
                        item.MakeChecked(false);
                    }
                }
                DeleteSelectedPanel.Visibility = Visibility.Hidden;
                DeleteButton.Visibility = Visibility.Visible;
                if (TakeSelector.Count > 0)
                {
                    TakeSelectorView.SelectedIndex = 0;
                }
            }
            // Flipped after either branch so the next click does the opposite.
            IsSelectedAll = !IsSelectedAll;
        }

        /// <summary>
        /// The Delete key runs the same confirm-and-delete path as the Delete button, with no
        /// routed event args.
        /// </summary>
        private void OnKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                this.Delete_Click(sender, null);
            }
        }

        // Edit Title
        private void StartEditing()
        {
            // Swaps the title text for the edit box; the placeholder untitled text opens as an
            // empty box.
            VideoTitleWrapper.Visibility = Visibility.Hidden;
            EditVideoTitle.Visibility = Visibility.Visible;
            if (VideoTitle == _untitledString)
            {
                EditVideoTitle.Text = "";
            }
            else
            {
                EditVideoTitle.Text = VideoTitle;
            }

            // The counter always shows the limit 80 next to the current length.
            TitleLength = EditVideoTitle.Text.Length + "/" + 80;

            // Focus is moved to the edit box through the application helper with this window's
            // dispatcher.
            App.SetFocusUIElement(EditVideoTitle, this.Dispatcher);
        }

        /// <summary>
        /// Only hides the edit box; the typed text is not written anywhere.
        /// </summary>
        private void StopEditing()
        {
            EditVideoTitle.Visibility = Visibility.Hidden;
            VideoTitleWrapper.Visibility = Visibility.Visible;
        }

        // Called when the user presses the upload button
        private void StartUploading()
        {
            // Shows the progress area at 0% and disables everything that could change the take
            // while it is processed.
            UploaderContainer.Visibility = Visibility.Visible;
            ProgressValue = 0;
            ProgressText = "0%";
            // The delete-selected button state is saved so StopUploading can put it back.
            _wasEnabled = DeleteSelectedButton.IsEnabled;
            DeleteSelectedButton.IsEnabled = false;
            DeleteButton.IsEnabled = false;
            VideoTitleWrapper.IsEnabled = false;
            VideoTitleTextBlock.IsEnabled = false;
            PreviewBar.StartThumb.IsEnabled = false;
            PreviewBar.EndThumb.IsEnabled = false;
            TakeSelectorView.IsEnabled = false;
        }

        // Called when all of the stuff is done uploading
        private void StopUploading()
        {
            // Undoes StartUploading; the Delete button is always re-enabled and the
            // delete-selected button gets its saved state.
            UploaderContainer.Visibility = Visibility.Hidden;
            DeleteSelectedButton.IsEnabled = _wasEnabled;
            DeleteButton.IsEnabled = true;
            VideoTitleWrapper.IsEnabled = true;
            VideoTitleTextBlock.IsEnabled = true;
            PreviewBar.StartThumb.IsEnabled = true;
            PreviewBar.EndThumb.IsEnabled = true;
            TakeSelectorView.IsEnabled = true;
        }

        // Event handlers
        private void Upload_Work(object sender, DoWorkEventArgs e)
        {
            // Runs on uploadWorker's thread, records it for ForceQuitBgrWorkers, and maps the row
            // index with the same formula as TakeSelector_SelectionChanged.
            _backgroundWorkerThreadUpload = Thread.CurrentThread;
            int index = (int)e.Argument;
            var currentApp = (App)Application.Current;
            currentApp.m_nxLiveController.UploadTake((int)(TakeSelector.Count - index + 1) / 2 - 1);
        }

        /// <summary>
        /// Saves the job to args.filename when the job is still valid and a controller exists;
        /// exceptions are only logged.
        /// </summary>
        private void Save_Work(object sender, DoWorkEventArgs e)
        {
            var currentApp = (Application.Current as App);
            try
            {
                _backgroundWorkerThreadSave = Thread.CurrentThread;
                SaveWorkArgs args = (SaveWorkArgs)e.Argument;
                // Validity is checked by job id, so the long overload of JobIsValid is chosen.
                if (JobIsValid(args.jobId) && null != currentApp.m_nxLiveController)
                {
                    currentApp.m_nxLiveController.SaveTakeUseJobId(args.jobId, args.filename);
                }
            }
            catch (Exception ec) // resource releasing in frontend main thread may generate exception
            {
                if (null != currentApp.m_logger)
                {
                    currentApp.m_logger.Log(Severity.WARNING, String.Format("Exception in Save_Work, maybe due to hot quit the app."));
                }
            }
        }

        /// <summary>
        /// Cancels the running upload or save through the controller, then, for the listed encoder
        /// types, turns persona monitoring and UE checking back on.
        /// </summary>
        private void CancelUpload_Work(object sender, DoWorkEventArgs e)
        {
            var currentApp = (Application.Current as App);
            try
            {
                // true when cancelled from the upload button, false when cancelled while closing
                // the window.
                bool checkMonitorPersona = (bool)e.Argument;
                if (null != currentApp.m_nxLiveController)
                {
                    currentApp.m_nxLiveController.CancelUploadTake(checkMonitorPersona);
                }
                // If m_nxLiveController is null this line throws, and the exception ends up in the
                // warning log below.
                uint type = currentApp.m_nxLiveController.GetVideoEncoderType();
                if (type == (uint)SetupData.Video_Encoder_Type.UnifiedExtractor || type == (uint)SetupData.Video_Encoder_Type.AltControl)
                {
                    currentApp.MonitorPersona = true;
                    currentApp.m_liveController.SetCheckingUE(true);
                }
            }
            catch (Exception ec) // resource releasing in frontend main thread may generate exception
            {
                if (null != currentApp.m_logger)
                {
                    currentApp.m_logger.Log(Severity.WARNING, String.Format("Exception in CancelUpload_Work, maybe due to hot quit the app."));
                }
            }
        }

        /// <summary>
        /// Shared by upload and save; it updates the bound values only when the percentage changes,
        /// avoiding repeated notifications.
        /// </summary>
        private void Upload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int percentDone = e.ProgressPercentage;
            // Both bound values change together, so the bar and its text never disagree.
            if (percentDone != ProgressValue)
            {
                ProgressValue = percentDone;
                ProgressText = percentDone.ToString() + "%";
            }
        }

        /// <summary>
        /// Public entry for upload progress; ReportProgress on uploadWorker makes
        /// Upload_ProgressChanged run on the thread that started the worker.
        /// </summary>
        public void UploadProgress(int percentDone)
        {
            uploadWorker.ReportProgress(percentDone);
        }

        /// <summary>
        /// Shows the upload-complete box on the UI thread, with copy-link and my-videos links only
        /// when the cloud object has those URLs, then restores the controls.
        /// </summary>
        public void UploadSuccess()
       {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => UploadSuccess()));
            }
            else
            {
                //Show the upload complete dialog
                FlatMessageBox newImageBox = new FlatMessageBox(_panel, "#3B86B0", "#016BA5", "Upload Complete", "Your recording has been uploaded to milerelinc.com!", FlatMessageBox.MessageType.YesOnly);
                var currentApp = (App)Application.Current;
                if (!String.IsNullOrWhiteSpace(currentApp.m_cloud.SharedVideoURL))
                {
                    newImageBox.CopyLinkVisibility = Visibility.Visible;
                    newImageBox.SharedURL = currentApp.m_cloud.SharedVideoURL;
                }
                if (!String.IsNullOrWhiteSpace(currentApp.m_cloud.Url))
                {
                    newImageBox.MyVideosVisibility = Visibility.Visible;
                    newImageBox.AutoLoginUrl = currentApp.m_cloud.Url;
                }
                newImageBox.ShowDialog();
                // Controls return only after the modal box is dismissed.
                this.StopUploading();
            }
        }

        /// <summary>
        /// Shows the saved file's full path; choosing the dialog's button opens the save folder in
        /// Explorer, then the toggle and controls are reset.
        /// </summary>
        public void SaveSuccess()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => SaveSuccess()));
            }
            else
            {
                ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
                var result = new CustomDialog(356) {
                    MessageTitle = resourceManager.GetString("MsgSaveSuccessfully"),
                    Message = Path.Combine(Launcher.Properties.Settings.Default.RecordedFileLocation, _savedVideosName),
                    ButtonContent = resourceManager.GetString("Recording_Open_File_Localtion"),
                    ButtonContentMargin = new Thickness(79, 0, 0, 0)
                }.ShowDialog();
                // ShowDialog gives null, false or true; only true opens the folder, and a failure
                // to start Explorer shows its message.
                if (result.GetValueOrDefault() && result.HasValue)
                {
                    try
                    {
                        Process.Start("explorer.exe", Launcher.Properties.Settings.Default.RecordedFileLocation);
                    }
                    catch (Exception ec)
                    {
                        System.Windows.MessageBox.Show(ec.Message, "Milerel Presenter", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                // The upload toggle is unchecked because a finished save leaves it checked.
                UploadButton.IsChecked = false;
                this.StopUploading();
            }
        }

        /// <summary>
        /// Closes whichever dialog raised the event.
        /// </summary>
        private void completeSave_CloseClick(object sender, RoutedEventArgs e)
        {
            CustomDialog window = sender as CustomDialog;
            window.Close();
        }

        /// <summary>
        /// Maps an error key to a localized dialog title, shows the key's own resource text as the
        /// message, and always restores the controls; an empty key skips the dialog.
        /// </summary>
        public void UploadError(string error)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => UploadError(error)));
            }
            else
            {
                if (!error.Equals(""))
                {
                    ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
                    string title;
                    // Keys not listed here get the unknown-error title, but the message is still
                    // looked up under the key itself.
                    switch(error)
                    {
                        case "MsgSavingCanceled":
                            title = resourceManager.GetString("MsgSaveCancel");
                            break;
                        case "MsgUploadingCanceled":
                            title = resourceManager.GetString("MsgUploadCanceled");
                            break;
                        case "MsgSavingErrorAbort":
                            title = resourceManager.GetString("MsgTitleSavingError");
                            break;
                        case "MsgUploadingErrorAbort":
                            title = resourceManager.GetString("MsgTitleUploadingError");
                            break;
                        case "MsgCannotConnectMilerelServer":
                            title = resourceManager.GetString("MsgTitleCannotConnectToServer");
                            break;
                        default:
                            title = resourceManager.GetString("MsgTitleUnknownError");
                            break;
                    }
                    new CustomDialog(356)
                    {
                        MessageTitle = title,
                        Title = title,
                        Message = resourceManager.GetString(error),
                        ButtonContent = "OK",
                        ButtonContentMargin = new Thickness(119, 0, 0, 0)
                    }.ShowDialog();
                }
                // Runs whether or not a dialog was shown, so the controls are restored after any
                // reported error.
                this.StopUploading();
            }
        }

        // Navigation

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // On close, an active upload or save needs confirmation; confirming starts a cancel
            // and tears down the preview, declining cancels the close. With neither running it
            // tears down directly.
            var currentApp = (App)(Application.Current);
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            // CancellationPending is tested alongside IsBusy so a worker already asked to cancel
            // does not prompt again.
            if (!uploadWorker.CancellationPending && uploadWorker.IsBusy)
            {
                Window windowOwner;
                // The confirmation is owned by the panel while it is open, otherwise by this
                // window.
                if (_panel != null && !_panel._closing)
                {
                    windowOwner = _panel;
                }
                else
                {
                    windowOwner = this;
                }

                //Make the upload stop confirmation dialog
                FlatMessageBox newImageBox = new FlatMessageBox(windowOwner, "#B48186", "#B42C39", "Upload Stop Confirmation", "Are you sure you would like to stop uploading?", FlatMessageBox.MessageType.TwoChoice);
                bool? result = newImageBox.ShowDialog();
                // Only an explicit true continues; the cancel worker is started only when idle.
                if (result.GetValueOrDefault() && result.HasValue)
                {
                    if (!CancelWorker.IsBusy)
                    {
                        CancelWorker.RunWorkerAsync(false);
                    }
                    // Teardown order: unload the take, detach the timeline and player events, then
                    // clear the app's reference to this panel.
                    prev.UnloadTake();
                    ClearPreviewEvents();
                    currentApp.m_previewPanel = null;
                }
                else
                {
                    // Setting Cancel keeps the window open, though the UE and monitoring code
                    // after the branches still runs.
                    e.Cancel = true;
                }
            }
            else if (!saveWorker.CancellationPending && saveWorker.IsBusy)
            {
                var dialog = new CommonErrorMessageBox(resourceManager.GetString("StopSavingConfirmation"), resourceManager.GetString("MsgStopSaving"));
                dialog.Title = resourceManager.GetString("StopSavingConfirmation");
                bool? result = dialog.ShowDialog();
                if (result.GetValueOrDefault() && result.HasValue)
                {
                    if (!CancelWorker.IsBusy)
                    {
                        CancelWorker.RunWorkerAsync(false);
                    }
                    prev.UnloadTake();
                    ClearPreviewEvents();
                    currentApp.m_previewPanel = null;
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                // Nothing is running, so the preview is torn down without asking.
                prev.UnloadTake();
                ClearPreviewEvents();
                currentApp.m_previewPanel = null;
            }

            //Make sure UE is turned on for UE users
            if (currentApp.m_newControlPanel != null && !currentApp.m_newControlPanel._closing && _wasShowingUE && currentApp.m_newControlPanel.CameraStarted == true)
            {
                // The UE toggle the constructor checked is unchecked again when the panel is
                // alive, the preview was opened while showing UE, the camera started, and
                // App.StopCam is false.
                if (!App.StopCam)
                {
                    currentApp.m_newControlPanel.ToggleUeBtnChecked = false;
                }
            }
            // For the listed encoder types, persona monitoring and UE checking are turned back on,
            // as CancelUpload_Work also does.
            if (currentApp.m_nxLiveController != null)
            {
                // Refresh checking situation
                uint type = currentApp.m_nxLiveController.GetVideoEncoderType();
                if (type == (uint)SetupData.Video_Encoder_Type.UnifiedExtractor || type == (uint)SetupData.Video_Encoder_Type.AltControl)
                {
                    currentApp.MonitorPersona = true;

                    if (currentApp.m_liveController != null)
                    {
                        currentApp.m_liveController.SetCheckingUE(true);
                    }
                }
            }
        }

        /// <summary>
        /// Reports the upload worker as busy from RunWorkerAsync until its DoWork returns.
        /// </summary>
        public bool IsUploading()
        {
            return uploadWorker.IsBusy;
        }

        /// <summary>
        /// Same as IsUploading, for the save worker.
        /// </summary>
        public bool IsSaving()
        {
            return saveWorker.IsBusy;
        }

        /// <summary>
        /// Lets the header drag the window; WndProc only allows moves while the left button is
        /// held, which a drag keeps.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Closes on the UI thread, queuing the close when called from another thread;
        /// Window_Closing then runs its checks.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => { this.Close(); }));
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Minimizes only; workers keep running.
        /// </summary>
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Clicking the title opens the edit box.
        /// </summary>
        private void VideoTitle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            StartEditing();
        }

        /// <summary>
        /// Updates the length counter after each key while the box is enabled.
        /// </summary>
        private void EditVideoTitle_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null && tb.IsEnabled)
            {
                TitleLength = EditVideoTitle.Text.Length + "/" + 80;
            }
        }

        /// <summary>
        /// Tells the user the title holds characters not allowed in file names; shared by
        /// Upload_Click and the Return key.
        /// </summary>
        private void MakeInvalidFileNameDialog()
        {
            ResourceManager resourceManager = new ResourceManager("Launcher.Lang", System.Reflection.Assembly.GetExecutingAssembly());
            new CustomDialog(356)
            {
                MessageTitle = resourceManager.GetString("MsgRecordingNameInvalid"),
                Message = resourceManager.GetString("MsgRecordingNameGuide"),
                ButtonContentMargin = new Thickness(119, 0, 0, 0),
                ButtonContent = "OK"
            }.ShowDialog();
        }

        /// <summary>
        /// Escape closes the edit without saving; Return validates, writes the title to the
        /// selected job and closes it, leaving the box open only for an invalid name.
        /// </summary>
        private void EditVideoTitle_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null && tb.IsEnabled)
            {
                if (e.Key == Key.Escape)
                {
                    StopEditing();
                }
                else if (e.Key == Key.Return)
                {
                    // Same file-name check as Upload_Click, since the title later forms the saved
                    // file name.
                    if (EditVideoTitle.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    {
                        MakeInvalidFileNameDialog();
                    }
                    else
                    {
                        // A negative id means no title row was found for the selection, so an
                        // error box is shown; a valid id for an invalid job saves nothing and
                        // shows nothing.
                        long job = GetJobIdCurrentSelection();
                        if (job >= 0)
                        {
                            if (JobIsValid(job))
                            {
                                if (m_encJobs.SetJobTitleByJobId(EditVideoTitle.Text, job))
                                {
                                    NuvixaLive.EncJob theJob = m_encJobs.GetJobById(job);
                                    if (null != theJob)
                                    {
                                        ModifyTitle(GetJobTitle(theJob));
                                    }
                                }
                            }
                        }
                        else
                        {
                            ShowErrorDialog("Error in modifying title", "There is an error in mapping meta data.");
                        }
                        StopEditing();
                    }
                }
            }
        }

        /// <summary>
        /// Centers the window on the screen under the mouse and installs the message hook that
        /// blocks moves unless dragging.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var currentApp = (App)Application.Current;
            System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Control.MousePosition);

            currentApp.GetTransformMatrix(this);

            // M11 of the transform matrix is the horizontal scale; scales below 1 are treated as
            // 1.
            double zoomScale = currentApp.CurrentMatrix.M11;
            if (zoomScale < 1)
                zoomScale = 1;

            // Screen bounds are in device pixels, so they are divided by the scale before
            // centering. Example: left 0, width 2560, scale 1.5 gives 1706.67 units; a 1000-wide
            // window gets Left about 353.3.
            Left = currentScreen.WorkingArea.Left / zoomScale + ((currentScreen.WorkingArea.Width / zoomScale - Width) / 2);
            Top = currentScreen.WorkingArea.Top / zoomScale + (currentScreen.WorkingArea.Height / zoomScale - Height) / 2;
            
            if (currentApp.loginResult.userCapabilities.recordSaveEnabled)
            {
            }

            // The hook needs the native handle, which exists once the window is loaded.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            source.AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Sizing waits for the first render so the work area and layout are known.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            SizeWindowToScreen();
        }

        // Utility Code
        private bool IsJobValid(NuvixaLive.EncJob job)
        {
            // A job counts as valid when it exists, its status is not invalid and it names a
            // thumbnail file; anything else logs a warning with the job count.
            if (null != job && job.GetStatus() != (int)NuvixaLive.EncJob.Status.ENCJOB_STATUS_INVALID && !String.IsNullOrEmpty(job.GetThumbFilename()))
                return true;
            // else
            var currentApp = (App)Application.Current;
            if (null != currentApp.m_logger)
            {
                currentApp.m_logger.Log(Severity.WARNING, String.Format("Job is invalid with check job != null && job.GetStatus() != 3 && !String.IsNullOrEmpty(job.GetThumbFilename()), with total-job={0}", m_encJobs.GetJobCount()));
            }
            return false;
        }

        /// <summary>
        /// Looks a job up by id, chosen when the argument is a long.
        /// </summary>
        private bool JobIsValid(long jid)
        {
            NuvixaLive.EncJob job = m_encJobs.GetJobById(jid);
            return IsJobValid(job);
        }

        /// <summary>
        /// Looks a job up by list position, chosen when the argument is an int.
        /// </summary>
        private bool JobIsValid(int idx)
        {
            NuvixaLive.EncJob job = m_encJobs.GetJob(idx);
            return IsJobValid(job);
        }

        /// <summary>
        /// Argument for saveWorker; it is boxed by RunWorkerAsync and unboxed in Save_Work.
        /// </summary>
        private struct SaveWorkArgs
        {
            public long jobId;
            public string filename;
        }

        #region WindowPosition Windows Message Constants

        /// <summary>
        /// SetWindowPos flag that keeps the current position, added by WndProc to block moves.
        /// </summary>
        private const uint SWP_NOMOVE = 0x0002;

        /// <summary>
        /// Sequential layout matches the native WINDOWPOS structure so Marshal can copy it to and
        /// from lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        #endregion

        /// <summary>
        /// Hook for this window's native messages; only WM_WINDOWPOSCHANGING is changed and
        /// everything else passes through untouched.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 70:    /*WM_WINDOWPOSCHANGING*/

                    {
                        // While the left button is up, SWP_NOMOVE is added so the system ignores
                        // any position change; while it is held, as during DragMove, moves go
                        // through.
                        if (System.Windows.Input.Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                        {
                            WINDOWPOS wndPos;
                            wndPos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));

                            // The changed structure is written back to lParam; false means the old
                            // contents are not released first.
                            wndPos.flags |= SWP_NOMOVE;
                            Marshal.StructureToPtr(wndPos, lParam, false);
                        }

                        // handled is left false, so WPF still processes the message after this
                        // hook.
                        return IntPtr.Zero;
                    }
            }
            return IntPtr.Zero;
        }
    }
}
