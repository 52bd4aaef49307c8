/*
 * Runs a WPF window that lists saved recordings, plays the chosen one and lets the user trim, cut,
 * rename, delete, sync and save it. The list TakeSelector holds two controls per recording: a
 * thumbnail item at an even index and its title row at the next odd index, and almost every
 * handler relies on that pairing to map a selection or deletion back to a recording Id. Filling
 * the list, batch deletion and saving run on BackgroundWorker instances, and their results reach
 * the controls through Dispatcher calls; Drive sync results arrive as global events handled in
 * OnSubscribeGlobalEvent. Trim and cut edits live in PreviewBar and are copied into the open
 * recording's EditData when the selection changes or the window closes. Saving hands the ranges to
 * the recording manager, polls for the temporary output, moves it to the user's folder and reports
 * progress, success, failure or cancellation.
 */
using Launcher;
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels.Drive;
using LiveResources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using StudioResources.UserControls;
using Orientation = System.Windows.Controls.Orientation;

namespace Launcher
{
	/// <summary>
	/// Preview.xaml 的互動邏輯
	/// </summary>
	public partial class Preview : Window, INotifyPropertyChanged
	{
		#region Members
		/// <summary>
		/// Shortest kept duration in seconds, after trims and cuts, that Save_Click accepts; it is
		/// also passed to PreviewBar as the minimum trim length. A 10 s clip cut down to 1.5 s is
		/// refused with a message that quotes this value.
		/// </summary>
		private static double TIME_TO_SKIP_TRIM = 2;
		/// <summary>
		/// Minimum cut length in seconds, handed to PreviewBar through InitPreviewSliderInfo in
		/// MediaEL_MediaOpened.
		/// </summary>
		private static double TIME_TO_SKIP_CUT = 0.1;	// ffmpeg cut seems like not accuracy when cut duration is too small

		/// <summary>
		/// Control panel that opened this window, possibly null; its _cameraStarting flag is read
		/// in the constructor and its _closing flag when this window closes.
		/// </summary>
		private ControlPanel _panel = null;
		/// <summary>
		/// Recording manager given to the constructor and used only to find and generate preview
		/// images; saving goes through app.recordingManager instead.
		/// </summary>
		private Launcher.Manager.RecordingManager _recordManager;
		private bool isLoadingRecordingControls = false;
		/// <summary>
		/// True while the playhead thumb is dragged; timer_Tick skips all position updates during
		/// that time so the drag is not overwritten.
		/// </summary>
		public bool IsDragging = false;
		/// <summary>
		/// Backing collection of the list view. Each recording adds a CustomListBoxItem followed by
		/// its CustomListBoxItemTitle, so pair k sits at indexes 2k and 2k+1; every add, remove and
		/// index calculation must keep this order.
		/// </summary>
		private ObservableCollection<UserControl> TakeSelector = new ObservableCollection<UserControl>();

		/// <summary>
		/// _wasEnabled keeps the batch-delete button's enabled state across a save so StopUploading
		/// can restore it; _wasShowingUE keeps the constructor flag for use when closing.
		/// </summary>
		private bool _wasEnabled, _wasShowingUE;
		/// <summary>
		/// Full path of the last saved output, shown by SaveSuccess and used to open its folder;
		/// Save_Work points it at the temporary file when the final move fails.
		/// </summary>
		private string _savedVideosName = null;
		/// <summary>
		/// Localized untitled text, compared with VideoTitle in StartEditing so a placeholder title
		/// opens the editor empty.
		/// </summary>
		private string _untitledString = "";

		private CustomDialog emptyConfirmInfo = null;		// 增加此变量判断列表为空提示弹窗是否在显示

		/// <summary>
		/// Created in InitBackgroundWorkers: saveWorker performs a save, CancelWorker stops it,
		/// populateWorker fills the list and deleteWorker hands batch deletions back to the UI
		/// thread through progress reports.
		/// </summary>
		public BackgroundWorker CancelWorker = null;
		public BackgroundWorker uploadWorker = null;
		public BackgroundWorker saveWorker = null;
		private BackgroundWorker populateWorker = null;
		private BackgroundWorker deleteWorker = null;

		/// <summary>
		/// Size in bytes of the open video file, zero when none; SetDetails and Save_Click scale it
		/// by the kept share of the duration to estimate the output size.
		/// </summary>
		private double currentVideoSize = 0;
		/// <summary>
		/// Playback timer; OpenFile sets its interval to one frame of the opened video, and
		/// PlayPause_Click starts and stops it.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
		private Thread _backgroundWorkerThreadUpload = null;
		private Thread _backgroundWorkerThreadSave = null;
		/// <summary>
		/// Recordings stored locally, reloaded from RecordingDatasManager on population, rename and
		/// sync. Recordings still waiting for download from Drive are kept in DriveSyncTrigger's
		/// result instead, so lookups by Id often fall back to that list.
		/// </summary>
		private List<Launcher.Manager.RecordingData> recordingDatas = new List<Launcher.Manager.RecordingData>();
		private App app = (App)Application.Current;
		/// <summary>
		/// Recording whose video is loaded in the player; edits are written into its EditData, and
		/// it is null when nothing is open.
		/// </summary>
		private Launcher.Manager.RecordingData currentData = null;
		/// <summary>
		/// Last list index chosen by the user, restored by SelectAll_Click when everything is
		/// unchecked.
		/// </summary>
		private int currentSelectedIndex = 0;
		/// <summary>
		/// Expected output size in bytes for the current edits, computed by SetDetails and used by
		/// Save_Work to turn the temporary file's length into a percentage.
		/// </summary>
		private double currentFileSize = 0;

		/// <summary>
		/// 进度条状态文本
		/// </summary>
		private int _progressValue = 0;
		/// <summary>
		/// Bound to the save progress bar; Upload_ProgressChanged sets it together with
		/// ProgressText.
		/// </summary>
		public int ProgressValue
		{
			get
			{
				return _progressValue;
			}
			set
			{
				_progressValue = value;
				OnPropertyChanged("ProgressValue");
			}
		}

		/// <summary>
		/// 进度条状态文本
		/// </summary>
		private string _deleteSelectedVideoTooltip = "It will be replaced in runtime";
		/// <summary>
		/// Tooltip of the batch-delete button, switched between singular and plural text by
		/// UpdateSelectionUI and SelectAll_Click.
		/// </summary>
		public string DeleteSelectedVideoTooltip
		{
			get
			{
				return _deleteSelectedVideoTooltip;
			}
			set
			{
				_deleteSelectedVideoTooltip = value;
				OnPropertyChanged("DeleteSelectedVideoTooltip");
			}
		}

		/// <summary>
		/// 进度条状态文本
		/// </summary>
		private string _progressText = "0%";
		public string ProgressText
		{
			get
			{
				return _progressText;
			}
			set
			{
				_progressText = value;
				OnPropertyChanged("ProgressText");
			}
		}

		/// <summary>
		/// 文件大小文本
		/// </summary>
		private string _fileSize = "< 1 MB";
		/// <summary>
		/// Estimated output size text from SetDetails, either whole megabytes or the fixed
		/// under-one-megabyte text.
		/// </summary>
		public string FileSize
		{
			get
			{
				return _fileSize;
			}
			set
			{
				_fileSize = value;
				OnPropertyChanged("FileSize");
			}
		}

		/// <summary>
		/// 估计上传时间文本
		/// </summary>
		private string _uploadTime = "< 1 min";
		/// <summary>
		/// Estimated duration text from SetDetails; the constructor replaces the initial value with
		/// the localized minute word.
		/// </summary>
		public string UploadTime
		{
			get
			{
				return _uploadTime;
			}
			set
			{
				_uploadTime = value;
				OnPropertyChanged("UploadTime");
			}
		}

		/// <summary>
		/// 时间轴文本
		/// </summary>
		private string _timeTracker = "00:00:00 / 00:00:00";
		/// <summary>
		/// Length display built by UpdateTrackTime from the trim handles, not from the playhead
		/// position.
		/// </summary>
		public string TimeTracker
		{
			get
			{
				return _timeTracker;
			}

			set
			{
				_timeTracker = value;
				OnPropertyChanged("TimeTracker");
			}
		}

		/// <summary>
		/// Take Index
		/// </summary>
		private string _takeIndex;
		public string TakeIndex
		{
			get
			{
				return _takeIndex;
			}

			set
			{
				_takeIndex = value;
				OnPropertyChanged("TakeIndex");
			}
		}

		/// <summary>
		/// 标题长度
		/// </summary>
		private string _titleLength = "0/80";
		/// <summary>
		/// Character counter shown while editing the title, written as count/80 by StartEditing and
		/// EditVideoTitle_KeyUp.
		/// </summary>
		public string TitleLength
		{
			get
			{
				return _titleLength;
			}

			set
			{
				_titleLength = value;
				OnPropertyChanged("TitleLength");
			}
		}

		/// <summary>
		/// 视频标题
		/// </summary>
		private string _videoTitle = "Untitled";
		/// <summary>
		/// Title shown above the player, set from the selected recording and compared with
		/// _untitledString to decide whether editing starts empty.
		/// </summary>
		public string VideoTitle
		{
			get
			{
				return _videoTitle;
			}

			set
			{
				_videoTitle = value;
				OnPropertyChanged("VideoTitle");
			}
		}

		/// <summary>
		/// Path of the preview image last chosen for the open recording; the background generation
		/// thread reloads the image from this field.
		/// </summary>
		private string _previewThumbnailImagePath;

		private System.Windows.Media.ImageSource _previewThumbnailImage;
		public System.Windows.Media.ImageSource PreviewThumbnailImage
		{
			get
			{
				return _previewThumbnailImage;
			}

			set
			{
				_previewThumbnailImage = value;
				OnPropertyChanged("PreviewThumbnailImage");
			}
		}

		/// <summary>
		/// 是否显示 Remove All Edits 按钮
		/// </summary>
		private bool _removeAllEditsVisible = false;
		/// <summary>
		/// Shows the Remove All Edits button; set from PreviewBar.IsInInitState after loading and
		/// after a save, and forced off while a save runs.
		/// </summary>
		public bool RemoveAllEditsVisible
		{
			get
			{
				return _removeAllEditsVisible;
			}

			set
			{
				_removeAllEditsVisible = value;
				OnPropertyChanged("RemoveAllEditsVisible");
			}
		}

		/// <summary>
		/// 是否显示 + CUT 按钮
		/// </summary>
		private bool _addCutSliderVisible = false;
		/// <summary>
		/// Shows the + CUT button; OpenFile hides it and PreviewBar changes it through
		/// OnSetAddCutSliderVisible.
		/// </summary>
		public bool AddCutSliderVisible
		{
			get
			{
				return _addCutSliderVisible;
			}

			set
			{
				_addCutSliderVisible = value;
				OnPropertyChanged("AddCutSliderVisible");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="name"></param>
		protected virtual void OnPropertyChanged(string name)
		{
			// Copying the delegate to a local first means a handler removed on another thread
			// between the null check and the call cannot leave a null to invoke.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion Members

		#region Constructor

		/// <summary>
		/// Wires the window to a control panel, a camera-view flag and a recording manager, then
		/// starts filling the list in the background.
		/// </summary>
		public Preview(ControlPanel panel, bool wasShowingUE, Launcher.Manager.RecordingManager recordManager)
		{
			// Localized defaults are set first, and the untitled text is remembered so
			// StartEditing can recognise a placeholder title.
			_untitledString = VideoTitle = LocalText.Lang.Preview_Untitled;
			UploadTime = $"< 1 {LocalText.Lang.MinuteText}";

			InitializeComponent();

			// The list view binds to TakeSelector, so every later change to the collection shows
			// up without further calls.
			TakeSelectorView.ItemsSource = TakeSelector;

			_panel = panel;
			_wasShowingUE = wasShowingUE;
			_recordManager = recordManager;

			// The application-wide previewer flag simply mirrors the wasShowingUE argument.
			if (_wasShowingUE)
			{
				app.m_openingPreviewer = true;
			}
			else
			{
				app.m_openingPreviewer = false;
			}
			// Only when a panel was given and its camera is not starting is the application
			// control panel's toggle set checked.
			if (_panel != null && !panel._cameraStarting)
			{
				app.m_newControlPanel.ToggleUeBtnChecked = true;
			}

			InitBackgroundWorkers();

			// The timer gets its Tick handler here; its interval is set per video in OpenFile.
			dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
			dispatcherTimer.Tick += timer_Tick;

			// The batch-delete panel stays hidden until UpdateSelectionUI counts at least one
			// checked recording.
			DeleteSelectedPanel.Visibility = Visibility.Hidden;

			// Population runs on populateWorker, so the constructor returns before the list is
			// filled.
			PopulateTakes();
		}

		/// <summary>
		/// 读取/检测本地化语言文件
		/// </summary>
		public void OnLanguageChanged()
		{
			// The title is reset to the new placeholder first; UpdatePreviewLanguage then
			// overwrites it with the selected recording's title when a title row can be found.
			VideoTitle = _untitledString = LocalText.Lang.Preview_Untitled;
			SetDetails();
			UpdateSelectionUI();
			// IsSelectedAll true means the button currently offers Select All, so the text follows
			// that meaning.
			SelectAll_tb.Text = (IsSelectedAll) ? LocalText.Lang.SelectAllText : LocalText.Lang.UnselectAll;
			UpdatePreviewLanguage();
		}

		/// <summary>
		/// 读取/检测本地化语言文件
		/// </summary>
		private void UpdatePreviewLanguage()
		{
			// Calls from other threads are re-posted to the UI thread and return at once, since
			// the list controls may only be touched there.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => UpdatePreviewLanguage()));
				return;
			}
			List<Launcher.Manager.RecordingData> myRecordingDatas = Launcher.Manager.RecordingDatasManager.GetRecordingDatas();
			// Titles and delete tooltips are refreshed only when the manager returns at least one
			// recording.
			if (myRecordingDatas != null && myRecordingDatas.Any())
			{
				foreach (UserControl clbi in TakeSelector)
				{
					if (clbi is CustomListBoxItemTitle)
					{
						// The Id is parsed from the control's name; only a negative result, from a
						// missing or too-short name, skips the update.
						long jid = GetJobIdFromCustomListBoxItem(clbi as CustomListBoxItemTitle);
						if (jid >= 0)
						{
							(clbi as CustomListBoxItemTitle).Title = GetJobTitle(myRecordingDatas.Find(p => p.Id == jid));
						}
					}

					if (clbi is CustomListBoxItem)
					{
						(clbi as CustomListBoxItem).ButtonToolTip = LocalText.Lang.DeleteVideo;
					}
				}
			}
			// After the rows are updated, the header title is copied from the title row of the
			// selected pair.
			UserControl curr = GetRightCustomListBoxItemTitle();
			if (curr is CustomListBoxItemTitle)
			{
				VideoTitle = (curr as CustomListBoxItemTitle).Title;
			}
		}

		/// <summary>
		/// Get Job id from listbox
		/// </summary>
		/// <returns></returns>
		private long GetJobIdCurrentSelection()
		{
			// Returns -1 when no title row matches the selection, logging an error only in that
			// case; a parsed Id is returned as is.
			CustomListBoxItemTitle item = GetRightCustomListBoxItemTitle();
			if (item != null)
			{
				return GetJobIdFromCustomListBoxItem(item);
			}
			else
			{
				(Application.Current as App).m_logger.Log(psy.Severity.Error, string.Format("GetRightCustomListBoxItemTitle return null."));
			}
			return -1;
		}
		/// <summary>
		/// Get Job id from listbox
		/// </summary>
		/// <returns></returns>
		private CustomListBoxItemTitle GetRightCustomListBoxItemTitle()
		{
			// Maps the selection to its pair's title row: an odd index is already the title, an
			// even index is a thumbnail whose title follows at the next index, and -1 gives null.
			if (TakeSelectorView.SelectedIndex == -1)
			{
				return null;
			}
			UserControl curr = TakeSelector.ElementAt(TakeSelectorView.SelectedIndex);
			if (curr is CustomListBoxItemTitle)
				return curr as CustomListBoxItemTitle;

			UserControl next = TakeSelector.ElementAt(TakeSelectorView.SelectedIndex + 1);
			if (next is CustomListBoxItemTitle)
				return next as CustomListBoxItemTitle;
			return null;
		}
		/// <summary>
		/// Get Job id from listbox item.
		/// Name rule:
		/// TakeSelector.Add(cla);
		/// TakeSelector.Add(cla_title);
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		private long GetJobIdFromCustomListBoxItem(CustomListBoxItemTitle item)
		{
			// Title rows are named video_title_item_ followed by the Id; that prefix is 17
			// characters, so removing them leaves the digits, and video_title_item_42 gives 42. A
			// null or empty name or one of 17 characters or fewer gives -1, while a non-numeric
			// rest makes TryParse set the result to 0.
			var name = item.Name;
			long jid = -1;
			if (!string.IsNullOrEmpty(name) && name.Length > 17)
			{
				string jidstring = name.Remove(0, 17);
				long.TryParse(jidstring, out jid);
			}
			return jid;
		}
		#endregion Constructor

		#region Background Workers

		private void InitBackgroundWorkers()
		{
			// The upload and save workers report into the same Upload_ProgressChanged handler,
			// which drives the one shared progress bar.
			uploadWorker = new BackgroundWorker();
			uploadWorker.WorkerSupportsCancellation = true;
			uploadWorker.WorkerReportsProgress = true;
			uploadWorker.DoWork += new DoWorkEventHandler(Upload_Work);
			uploadWorker.ProgressChanged += new ProgressChangedEventHandler(Upload_ProgressChanged);

			saveWorker = new BackgroundWorker();
			saveWorker.WorkerSupportsCancellation = true;
			saveWorker.WorkerReportsProgress = true;
			saveWorker.DoWork += new DoWorkEventHandler(Save_Work);
			saveWorker.ProgressChanged += new ProgressChangedEventHandler(Upload_ProgressChanged);

			// The cancel worker neither reports progress nor supports cancellation; it only runs
			// CancelUpload_Work.
			CancelWorker = new BackgroundWorker();
			CancelWorker.DoWork += new DoWorkEventHandler(CancelUpload_Work);

			populateWorker = new BackgroundWorker();
			populateWorker.WorkerReportsProgress = true;
			populateWorker.DoWork += new DoWorkEventHandler(PopulateTakes_Work);

			// Batch deletion only enumerates indexes on the worker thread. The deleting is done in
			// DeleteTakes_ProgressChanged, which runs on the thread that started the worker, and
			// DeleteTakes_Completed restores the single Delete button.
			deleteWorker = new BackgroundWorker();
			deleteWorker.WorkerReportsProgress = true;
			deleteWorker.DoWork += new DoWorkEventHandler(DeleteTakes_Work);
			deleteWorker.ProgressChanged += new ProgressChangedEventHandler(DeleteTakes_ProgressChanged);
			deleteWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeleteTakes_Completed);
		}

		public void ForceQuitBgrWorkers()
		{
		}

		/// <summary>
		/// Set by CancelUpload_Work and polled by Save_Work's wait loop; StopUploading clears it
		/// when the save ends.
		/// </summary>
		private bool isCancelingSaveWorker = false;

		/// <summary>
		/// Rebuilds the list from RecordingDatasManager, marshalling UI work with Dispatcher.Invoke
		/// because DoWork runs on a pool thread. Being async void, the handler returns to the
		/// worker at its first incomplete await, so with Drive enabled the worker counts as
		/// finished while the sync is still running. Afterwards the first or current pair is
		/// selected; with an empty list and no Drive a dialog is shown, and the window closes if
		/// the list is still empty when the dialog is dismissed.
		/// </summary>
		private async void PopulateTakes_Work(object sender, DoWorkEventArgs e)
		{
			try
			{
				// reset TakeSelector
				Dispatcher.Invoke(new Action(() =>
				{
					// Clearing the list and leaving title editing happen together on the UI thread
					// before any new pair is added.
					loadingView.Visibility = Visibility.Visible;

					TakeSelector.Clear();

					StopEditing();
				}));

				recordingDatas = Launcher.Manager.RecordingDatasManager.GetRecordingDatas();

				foreach (var recordingItem in recordingDatas)
				{
					// A recording that has an entry in the Drive cache is marked as synced before
					// its rows are built, so its title row shows the sync icon.
					var syncItemInfo = Launcher.Studio.ViewModels.Drive.DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.LocalItemID == recordingItem.Id.ToString());
					if (syncItemInfo != null)
					{
						recordingItem.SyncItemStatus = Studio.Models.Drive.EnumSyncItemStatus.Sync;
					}

					// Trashed recordings stay in the data but get no rows.
					if (recordingItem.IsTrash)
					{
						continue;
					}

					Dispatcher.Invoke(new Action(() =>
					{
						var cla = JobToListBoxItem(recordingItem);
						cla.OnDeleteClick += recording_OnDeleteClick;
						cla.OnCheckboxClick += toggleCheckboxButton_Click;

						var cla_title = JobToListBoxItemTitle(recordingItem);

						// The thumbnail row is added before its title row, keeping the even/odd
						// pairing that every index calculation depends on.
						TakeSelector.Add(cla);
						TakeSelector.Add(cla_title);
					}));
				}

				UpdateSelectionUI();

				// With Drive enabled the loading view stays up here; the SyncRecordingsCommand
				// handler that this publish reaches hides it later.
				if (Global.EnableDriveFeature)
				{
					await DriveSyncTrigger.Instance.SyncRecordings();
					Global.Publish(new GlobalEventArgs(EnumCommandType.SyncRecordingsCommand));
				}
				else
				{
					Dispatcher.Invoke(new Action(() =>
					{
						loadingView.Visibility = Visibility.Collapsed;
					}));
				}
				UpdateSelectionUI();

				// A selection is forced onto the first row when none exists, and its recording is
				// flagged as first-loaded, so a selection change does not write its edits back
				// until MediaEL_MediaOpened clears the flag.
				if (TakeSelector.Count > 0)
				{
					Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						if (TakeSelectorView.SelectedIndex < 0)
						{
							TakeSelectorView.SelectedIndex = 0;
						}

						// The cast expects the selected index to point at a thumbnail row, that
						// is, an even index.
						CustomListBoxItem currItem = (CustomListBoxItem)TakeSelector[TakeSelectorView.SelectedIndex];

						//set to first load recording , fixed the problem that load invalid thumainal issue
						Launcher.Manager.RecordingData currRecordingItem = null;
						if (currItem != null)
						{
							currItem.IsSelected = true;
							currRecordingItem = recordingDatas.Find(p => p.Id == currItem.Id);
						}

						if (currRecordingItem != null)
						{
							currRecordingItem.IsFirstLoadedProcess = true;
						}

						TakeSelector_SelectionChanged(TakeSelectorView, null);
					}));
				}
				else
				{
					if (!Global.EnableDriveFeature)
					{
						Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
						{
							// The empty-list dialog is created only when no earlier one is still
							// visible, so repeated triggers do not stack dialogs.
							if ((emptyConfirmInfo == null) || (!emptyConfirmInfo.IsVisible))
							{
								emptyConfirmInfo = new CustomDialog(356)
								{
									MessageTitle = LocalText.Lang.MsgRecordingsAreEmpty,
									Message = LocalText.Lang.MsgRecordingsAreEmptyNotif,
									ButtonContentMargin = new Thickness(119, 0, 0, 0),
									ButtonContent = LocalText.Lang.OKTest,
								};
								emptyConfirmInfo.ShowDialog();
								// The list can be refilled while the modal dialog is open, so it
								// is checked again before the window closes.
								if (TakeSelector.Count == 0)
								{
									Close();
								}
							}
						}));
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including the window being torn down mid-run, is logged with its
				// stack trace and the loading view is hidden.
				if (app.m_logger != null)
				{
					app.m_logger.Log(psy.Severity.Warning, string.Format("Exception in PopulateTakes_Work, maybe due to hot quit the app. Error: {0}", ex.StackTrace));
				}

				Dispatcher.Invoke(new Action(() =>
				{
					loadingView.Visibility = Visibility.Collapsed;
				}));
			}
		}

		private void PopulateTakes()
		{
			// A request made while population, a save or a cancellation is running is dropped, not
			// queued.
			if (!populateWorker.IsBusy && !saveWorker.IsBusy && !CancelWorker.IsBusy)
			{
				populateWorker.RunWorkerAsync();
			}
		}

		public void AddTake()
		{
			// Blocks the calling thread for 1.5 s before asking for a repopulation.
			Thread.Sleep(1500);		// 此时是录像时，主播窗口显示时，typing 课上会进行 missing truck 问题分析
			PopulateTakes();
		}

		/// <summary>
		/// Flips the clicked row's check mark and recounts checked rows to update the batch-delete
		/// controls.
		/// </summary>
		private void toggleCheckboxButton_Click(object sender, RoutedEventArgs e)
		{
			CustomListBoxItem item = sender as CustomListBoxItem;
			if (item != null)
			{
				item.IsChecked = !item.IsChecked;
				item.MakeChecked(item.IsChecked);
				UpdateSelectionUI();
			}
		}

		/// <summary>
		/// Captures PreviewBar's cut ranges and trim range into currentData.EditData. OpenFile
		/// resets EndTime to zero until MediaEL_MediaOpened sets the real length, and in that state
		/// no trim range is stored.
		/// </summary>
		private void UpdateCurrentEditData()
		{
			if (currentData != null)
			{
				List<Tuple<double, double>> cutRanges = PreviewBar.GetCutRanges();
				Tuple<double, double> trimRange = null;
				if (PreviewBar.EndTime != 0)
				{
					trimRange = new Tuple<double, double>(PreviewBar.StartTime, PreviewBar.EndTime);
				}
				currentData.EditData = new Launcher.Manager.RecordingEditingData() { TrimRange = trimRange, CutRanges = cutRanges };
			}
		}

		/// <summary>
		/// Copies the in-memory EditData into the matching entry of recordingDatas and persists it
		/// by Id; call UpdateCurrentEditData first, or the latest PreviewBar changes are not
		/// included.
		/// </summary>
		private void SaveCurrentEditData()
		{
			if (currentData != null)
			{
				var recordItem = recordingDatas.Find(p => p.Id == currentData.Id);
				if (recordItem != null)
				{
					recordItem.EditData = currentData.EditData;
				}
				Launcher.Manager.RecordingDatasManager.SetEditDataById(currentData.EditData, currentData.Id);
			}
		}

		/// <summary>
		/// Called by the list view and directly with a null event argument. It stores the previous
		/// recording's edits, marks the chosen pair's thumbnail as selected and opens that
		/// recording; a recording still waiting for download from Drive only gets its title and
		/// preview image, with the player cleared.
		/// </summary>
		private void TakeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox lb = sender as ListBox;
			StopEditing();

			if (lb.SelectedIndex >= 0)
			{
				//titile & video
				int item_index = lb.SelectedIndex;
				// Both rows of a pair map to the thumbnail at the even index: choosing index 5
				// gives item_index 4.
				if (lb.SelectedIndex % 2 == 1)
				{
					item_index--;
				}

				currentSelectedIndex = lb.SelectedIndex;

				// Edits are written back only for a recording whose first load has finished; while
				// IsFirstLoadedProcess is true the PreviewBar values are not stored.
				if (currentData != null && !currentData.IsFirstLoadedProcess)
				{
					SaveCurrentEditData();
				}

				CustomListBoxItem currItem = (CustomListBoxItem)TakeSelector[item_index];

				// Only the first row found with the selected mark is cleared, which suffices while
				// at most one row carries it.
				foreach (UserControl uc in TakeSelector)
				{
					if (uc is CustomListBoxItem)
					{
						CustomListBoxItem thisControl = (CustomListBoxItem)uc;
						if (thisControl.IsSelected)
						{
							thisControl.IsSelected = false;
							break;
						}
					}
				}

				currItem.IsSelected = true;

				Launcher.Manager.RecordingData newData = recordingDatas.Find(p => p.Id == currItem.Id);
				if (newData != null)
				{
					SetTitle(GetJobTitle(newData));
					OpenFile(newData);
				}
				else if (Global.EnableDriveFeature)
				{
					// Recordings not yet downloaded live in the sync result's waiting list; such a
					// row shows its title but no video, plus its preview image if that file is
					// already on disk.
					List<Launcher.Manager.RecordingData> waitingDownloadingItems = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems;
					newData = waitingDownloadingItems.Find(p => p.Id == currItem.Id);
					if (newData != null)
					{
						SetTitle(GetJobTitle(newData));
					}
					else
					{
						SetTitle("");
					}
					OpenFile(null);
					if (newData != null && File.Exists(newData.PreviewThumbnailPath))
					{
						LoadExistedPreviewThumbnailFile(newData.PreviewThumbnailPath);
					}
					else
					{
						LoadLoadingPreviewThumbnailFile();
					}
				}
				else
				{
					// Without Drive, newData is null on this path, so the loading preview image is
					// always the one shown.
					SetTitle("");
					OpenFile(null);

					if (newData != null && File.Exists(newData.PreviewThumbnailPath))
					{
						LoadExistedPreviewThumbnailFile(newData.PreviewThumbnailPath);
					}
					else
					{
						LoadLoadingPreviewThumbnailFile();
					}
				}
			}
		}

		/// <summary>
		/// Shows the packaged loading image as the preview; the image is built and assigned on the
		/// calling thread.
		/// </summary>
		private void LoadLoadingPreviewThumbnailFile()
		{
			var previewThumbnailBitmap = new BitmapImage();
			previewThumbnailBitmap.BeginInit();
			previewThumbnailBitmap.UriSource = new Uri("pack://application:,,,/LiveResources;component/Assets/Preview/loading_preview.png");
			previewThumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
			previewThumbnailBitmap.EndInit();
			PreviewThumbnailImage = previewThumbnailBitmap;
		}

		/// <summary>
		/// Loads a preview image from disk and records its path; a missing file leaves the current
		/// image unchanged.
		/// </summary>
		private void LoadExistedPreviewThumbnailFile(string path)
		{
			if (File.Exists(path))
			{
				_previewThumbnailImagePath = path;
				var previewThumbnailBitmap = new BitmapImage();
				previewThumbnailBitmap.BeginInit();
				previewThumbnailBitmap.UriSource = new Uri(path);
				// OnLoad reads the whole file into memory during EndInit, so the file is not kept
				// open afterwards.
				previewThumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
				previewThumbnailBitmap.EndInit();
				PreviewThumbnailImage = previewThumbnailBitmap;
			}
		}

		/// <summary>
		/// Counts checked thumbnail rows on the caller's thread, then on the UI thread switches
		/// between the batch-delete panel and the single Delete button. Dispatcher.Invoke lets
		/// PopulateTakes_Work call this from its worker thread.
		/// </summary>
		private void UpdateSelectionUI()
		{
			int selectedItemCount = 0;
			foreach (UserControl uc in TakeSelector)
			{
				if (uc is CustomListBoxItem)
				{
					CustomListBoxItem thisControl = uc as CustomListBoxItem;
					if (thisControl.IsChecked)
					{
						selectedItemCount++;
					}
				}
			}

			Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
			{
				if (selectedItemCount > 0)
				{
					if (selectedItemCount == 1)
					{
						SelectedRecordingNum.Text = string.Format(LocalText.Lang.DeleteRecordingText, selectedItemCount);
						DeleteSelectedVideoTooltip = LocalText.Lang.MsgDeleteSelectedVideo;
					}
					else
					{
						SelectedRecordingNum.Text = string.Format(LocalText.Lang.DeleteRecordingsText, selectedItemCount);
						DeleteSelectedVideoTooltip = LocalText.Lang.MsgDeleteSelectedVideos;
					}
					DeleteSelectedPanel.Visibility = Visibility.Visible;
					DeleteButton.Visibility = Visibility.Collapsed;

					// Each recording has two rows, so half the row count is the number of
					// recordings: with 6 rows and 3 checked, everything is checked and the button
					// offers Unselect All.
					if (selectedItemCount == TakeSelector.Count / 2)
					{
						SelectAll_tb.Text = LocalText.Lang.UnselectAll;
						IsSelectedAll = false;
					}
				}
				else
				{
					// With nothing checked the single Delete button returns and the button offers
					// Select All again.
					DeleteSelectedPanel.Visibility = Visibility.Collapsed;
					DeleteButton.Visibility = Visibility.Visible;
					SelectAll_tb.Text = LocalText.Lang.SelectAllText;
					IsSelectedAll = true;
				}
			}));
		}

		/// <summary>
		/// Finds a title row by comparing its name with the title prefix plus the given Id; returns
		/// null for a null or empty Id or when no row matches.
		/// </summary>
		private CustomListBoxItemTitle GetCustomListBoxItemTitle(string jobId)
		{
			if (string.IsNullOrEmpty(jobId))
			{
				return null;
			}

			foreach (UserControl uc in TakeSelector)
			{
				CustomListBoxItemTitle titleControl = uc as CustomListBoxItemTitle;
				if (titleControl != null && titleControl.Name == "video_title_item_" + jobId)
				{
					return titleControl;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the thumbnail row for a recording, falling back to the packaged bad-take image
		/// when the thumbnail file is missing. A failure to load the image is logged and the row is
		/// still created.
		/// </summary>
		private CustomListBoxItem JobToListBoxItem(Launcher.Manager.RecordingData job)
		{
			string thumbnailPath = "pack://application:,,,/LiveResources;component/Assets/Preview/bad_take.jpg";
			if (!string.IsNullOrEmpty(job.ThumbnailFile) && File.Exists(job.ThumbnailFile))
			{
				thumbnailPath = job.ThumbnailFile;
			}

			BitmapImage thumbnailBitmap = null;
			try
			{
				thumbnailBitmap = new BitmapImage();
				thumbnailBitmap.BeginInit();
				thumbnailBitmap.UriSource = new Uri(thumbnailPath);
				thumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
				thumbnailBitmap.EndInit();
			}
			catch (Exception ex)
			{
				Global.LogError("BitmapImage init error: " + ex);
			}

			CustomListBoxItem item = new CustomListBoxItem();
			item.Id = job.Id;
			item.Thumbnail = thumbnailBitmap;
			// Thumbnail rows use a different name prefix, so lookups by video_title_item_ never
			// match them.
			item.Name = "video_item_" + item.Id;
			item.ButtonToolTip = LocalText.Lang.DeleteVideo;
			return item;
		}

		/// <summary>
		/// Builds the title row: the title falls back to the localized untitled text, the date is
		/// shown as day, abbreviated month and four-digit year, and the name carries the Id for
		/// GetJobIdFromCustomListBoxItem.
		/// </summary>
		private CustomListBoxItemTitle JobToListBoxItemTitle(Launcher.Manager.RecordingData job)
		{
			CustomListBoxItemTitle item = new CustomListBoxItemTitle()
			{
				Title = GetJobTitle(job),
				Date = job.StartRecodingTime.ToString("dd MMM yyyy"),
				Name = "video_title_item_" + job.Id
			};
			item.IsHitTestVisible = true;

			// The Drive panel and the sync button handler are attached only when Drive is enabled.
			if (Global.EnableDriveFeature)
			{
				item.DrivePanelVisiblity = Visibility.Visible;
				item.SyncStatusEvent += Clbi_SyncStatusEvent;
			}
			else
			{
				item.DrivePanelVisiblity = Visibility.Collapsed;
			}

			UpdateListBoxItemSyncStatus(item, job.SyncItemStatus);
			return item;
		}

		/// <summary>
		/// Maps a sync status to three icons: Ignore shows the upload icon, any Sync variant shows
		/// the synced icon and Download shows the download icon; every other status hides all
		/// three.
		/// </summary>
		private void UpdateListBoxItemSyncStatus(CustomListBoxItemTitle clbi, Studio.Models.Drive.EnumSyncItemStatus syncItemStatus)
		{
			clbi.UploadStatusVisiblity = syncItemStatus == Studio.Models.Drive.EnumSyncItemStatus.Ignore ? Visibility.Visible : Visibility.Collapsed;

			Visibility syncVisibility;
			switch (syncItemStatus)
			{
				case Studio.Models.Drive.EnumSyncItemStatus.Sync:
				case Studio.Models.Drive.EnumSyncItemStatus.Sync_Upload:
				case Studio.Models.Drive.EnumSyncItemStatus.Sync_Download:
				case Studio.Models.Drive.EnumSyncItemStatus.Sync_Upload_Download:
					syncVisibility = Visibility.Visible;
					break;
				default:
					syncVisibility = Visibility.Collapsed;
					break;
			}
			clbi.SyncStatusVisiblity = syncVisibility;

			clbi.DownloadStatusVisiblity = syncItemStatus == Studio.Models.Drive.EnumSyncItemStatus.Download ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Downloads a recording from Drive and makes it a local one. The start is published first
		/// so the row shows its spinner; if the item is no longer on Drive a message is shown and
		/// the method returns. After the download the recording is added to the manager and local
		/// list, reopened if its thumbnail row is selected, and FinishSyncDriveItem is published;
		/// an exception publishes SyncDriveItemFailed instead.
		/// </summary>
		private async Task DownloadRecordings(Launcher.Manager.RecordingData job)
		{
			try
			{
				Global.Publish(new GlobalEventArgs(EnumCommandType.StartSyncDriveItem, job.Id));

				await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
				var driveItem = DriveSyncTrigger.Instance.GetDriveRecordingItem(job);
				if (driveItem == null)
				{
					PresenterMessageBox.Show(this, LocalText.Lang.Drive_ChangesWillNotApplyTitle, LocalText.Lang.Drive_ChangesWillNotApplyContent, LocalText.Lang.OkayText, 1);
					return;
				}

				await DriveItemsSyncer.Instance.DownloadRecordingItem(job, true);
				job.FromDrive = false;
				Launcher.Manager.RecordingDatasManager.Add(job);
				recordingDatas.Add(job);

				// SelectedItem is a thumbnail row only when an even index is selected; with the
				// title row selected the video is not reopened here.
				CustomListBoxItem selectedListBoxItem = TakeSelectorView.SelectedItem as CustomListBoxItem;
				if (selectedListBoxItem != null && selectedListBoxItem.Id == job.Id)
				{
					SetTitle(job.Title);
					OpenFile(job);
				}

				Global.Publish(new GlobalEventArgs(EnumCommandType.FinishSyncDriveItem, job.Id));
			}
			catch (Exception ex)
			{
				Global.LogError("DownloadRecordingItem error: " + ex);
				Global.Publish(new GlobalEventArgs(EnumCommandType.SyncDriveItemFailed, job.Id));
			}
		}

		/// <summary>
		/// Handles a row's sync buttons: the button's Tag says Upload or Download, and the
		/// recording is found by matching the event's item name with the title prefix plus Id,
		/// first among local recordings, then among waiting downloads. Nothing happens when the
		/// subscription message is shown, and an upload is refused when Global.HasInvalidCharacters
		/// rejects the title.
		/// </summary>
		private async void Clbi_SyncStatusEvent(object sender, DriveSyncStatusEventArgs e)
		{
			try
			{
				object tag = (sender as Button).Tag;
				Launcher.Manager.RecordingData job = recordingDatas.FirstOrDefault(p => e.ItemName == "video_title_item_" + p.Id);
				if (job == null)
				{
					if (DriveSyncTrigger.Instance.SyncRecordingsResult != null)
					{
						job = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems.FirstOrDefault(p => e.ItemName == "video_title_item_" + p.Id);
					}
				}

				if (job != null && tag != null)
				{
					if (Global.ShowDriveSubscribeMessage())
					{
						return;
					}

					switch (tag.ToString())
					{
						case "Upload":
							if (Global.HasInvalidCharacters(job.Title))
							{
								CustomDialog uploadError = new CustomDialog(356)
								{
									MessageTitle = LocalText.Lang.RenameFailedTitle,
									Message = LocalText.Lang.InvalidCharacterMesssage,
									ButtonContent = LocalText.Lang.OKTest,
									ButtonContentMargin = new Thickness(119, 0, 0, 0),
								};
								uploadError.ShowDialog();
								return;
							}
							await DriveItemsSyncer.Instance.UploadRecordingItem(job.Id.ToString(), true);
							break;
						case "Download":
							await DownloadRecordings(job);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Global.LogError("Clbi_SyncStatusEvent error: " + ex);
			}
		}

		/// <summary>
		/// Both overloads return the localized untitled text for a missing, empty or
		/// whitespace-only title.
		/// </summary>
		private string GetJobTitle(Launcher.Manager.RecordingData job)
		{
			string title = LocalText.Lang.Preview_Untitled;
			if (job != null && !string.IsNullOrWhiteSpace(job.Title))
			{
				title = job.Title;
			}
			return title;
		}

		private string GetJobTitle(string title)
		{
			string result = LocalText.Lang.Preview_Untitled;
			if (!string.IsNullOrWhiteSpace(title))
			{
				result = title;
			}
			return result;
		}

		/// <summary>
		/// The Delete key goes through the same confirmation path as the Delete button.
		/// </summary>
		private void OnKeyPressed(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				Delete_Click(sender, null);
			}
		}

		/// <summary>
		/// True while the button offers Select All; SelectAll_Click checks or unchecks every
		/// thumbnail row accordingly and then flips it.
		/// </summary>
		private bool IsSelectedAll = true;
		private void SelectAll_Click(object sender, RoutedEventArgs e)
		{
			if (IsSelectedAll)
			{
				int selectedItemCount = 0;
				SelectAll_tb.Text = LocalText.Lang.UnselectAll;
				foreach (UserControl uc in TakeSelector)
				{
					if (uc is CustomListBoxItem)
					{
						CustomListBoxItem thisControl = (CustomListBoxItem)uc;
						thisControl.IsChecked = true;
						thisControl.MakeChecked(true);
						selectedItemCount++;
					}
				}
				// The count equals the number of recordings, so singular or plural text is chosen
				// the same way as in UpdateSelectionUI.
				if (selectedItemCount > 0)
				{
					if (selectedItemCount == 1)
					{
						SelectedRecordingNum.Text = string.Format(LocalText.Lang.DeleteRecordingText, selectedItemCount);
						DeleteSelectedVideoTooltip = LocalText.Lang.MsgDeleteSelectedVideo;
					}
					else
					{
						SelectedRecordingNum.Text = string.Format(LocalText.Lang.DeleteRecordingsText, selectedItemCount);
						DeleteSelectedVideoTooltip = LocalText.Lang.MsgDeleteSelectedVideos;
					}
					DeleteSelectedPanel.Visibility = Visibility.Visible;
					DeleteButton.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				SelectAll_tb.Text = LocalText.Lang.SelectAllText;
				foreach (UserControl uc in TakeSelector)
				{
					if (uc is CustomListBoxItem)
					{
						CustomListBoxItem thisControl = (CustomListBoxItem)uc;
						thisControl.IsChecked = false;
						thisControl.MakeChecked(false);
					}
				}
				DeleteSelectedPanel.Visibility = Visibility.Collapsed;
				DeleteButton.Visibility = Visibility.Visible;

				// Unchecking everything reselects the row last chosen by the user, or the first
				// row when that index is negative or past the row count.
				if (TakeSelector.Count > 0)
				{
					if (currentSelectedIndex >= 0 && currentSelectedIndex <= TakeSelector.Count)
					{
						TakeSelectorView.SelectedIndex = currentSelectedIndex;
					}
					else
					{
						TakeSelectorView.SelectedIndex = 0;
					}
				}
			}
			IsSelectedAll = !IsSelectedAll;
		}

		/// <summary>
		/// Event handler for an individual recording's Delete button. Mimics DeleteSelectedTakes().
		/// </summary>
		/// <param name="sender">The CustomListBoxItem requesting deletion.</param>
		/// <param name="e"></param>
		private async void recording_OnDeleteClick(object sender, RoutedEventArgs e)
		{
			// Deletes one recording from its row's own button: a recording known to Drive first
			// passes the subscription check, then a confirmation dialog is shown, and nothing is
			// deleted while a batch deletion is running.
			CustomListBoxItem delItem = sender as CustomListBoxItem;
			if (delItem != null && DriveCacheInfoManager.Instance.HasSyncItemInfo(delItem.Id.ToString()))
			{
				if (Global.ShowDriveSubscribeMessage())
					return;
			}

			CommonErrorMessageBox confirmDelete = new CommonErrorMessageBox(
				LocalText.Lang.ConfirmDelete,
				LocalText.Lang.MsgAreYouWantDeleteOneRecord,
				isShowCancelButton: false,
				messageType: CommonErrorMessageBox.ButtonMessageType.None);
			confirmDelete.yesBtn.ButtonBackgroundNormal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F2"));
			confirmDelete.yesBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5353"));
			confirmDelete.yesBtn.Text = LocalText.Lang.DeleteText;
			confirmDelete.yesBtn.HoverBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0"));
			confirmDelete.noBtn.Text = LocalText.Lang.CancelText;
			confirmDelete.Title = LocalText.Lang.ConfirmDelete;
			if (confirmDelete.ShowDialog() == true)
			{
				if (!deleteWorker.IsBusy)
				{
					// The row's index is looked up when the user confirms; ResetTakeSelector then
					// reselects, refreshes the counters and handles an emptied list.
					await DeleteTake(TakeSelector.IndexOf(delItem));
					ResetTakeSelector();
				}
			}
		}

		/// <summary>
		/// Event handler for the 'Delete This Recording' button. Mimics DeleteSelectedTakes().
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void Delete_Click(object sender, RoutedEventArgs e)
		{
			// Only a selected thumbnail row can be deleted here; with a title row selected
			// SelectedItem is not a CustomListBoxItem and nothing happens.
			CustomListBoxItem selectedListBoxItem = TakeSelectorView.SelectedItem as CustomListBoxItem;
			if (selectedListBoxItem == null)
				return;

			if (DriveCacheInfoManager.Instance.HasSyncItemInfo(selectedListBoxItem.Id.ToString()))
			{
				if (Global.ShowDriveSubscribeMessage())
				{
					return;
				}
			}

			CommonErrorMessageBox confirmDelete = new CommonErrorMessageBox(
				LocalText.Lang.ConfirmDelete,
				LocalText.Lang.MsgAreYouWantDeleteOneRecord,
				isShowCancelButton: false,
				messageType: CommonErrorMessageBox.ButtonMessageType.None);
			confirmDelete.yesBtn.ButtonBackgroundNormal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F2"));
			confirmDelete.yesBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5353"));
			confirmDelete.yesBtn.Text = LocalText.Lang.DeleteText;
			confirmDelete.yesBtn.HoverBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0"));
			confirmDelete.noBtn.Text = LocalText.Lang.CancelText;
			confirmDelete.Title = LocalText.Lang.ConfirmDelete;
			if (confirmDelete.ShowDialog() == true)
			{
				if (!deleteWorker.IsBusy)
				{
					await DeleteTake(TakeSelectorView.SelectedIndex);
					ResetTakeSelector();
				}
			}
		}

		/// <summary>
		/// Before a batch delete, checks whether any selected Drive-synced recording has vanished
		/// from Drive. Rows show spinners while the Drive listing is refreshed; the first such
		/// recording with no Drive item brings up a message and a true result. Recordings with
		/// Ignore status are not checked, exceptions are logged and give false, and the finally
		/// block hides the spinners on every path.
		/// </summary>
		private async Task<bool> CheckChangesWillNotApply(List<int> selectedItems)
		{
			if (Global.EnableDriveFeature)
			{
				try
				{
					foreach (int selectIndex in selectedItems)
					{
						// Indexes come from DeleteSelectedTakes and must point at thumbnail rows,
						// since each is cast to CustomListBoxItem.
						long takeId = ((CustomListBoxItem)TakeSelector.ElementAt(selectIndex)).Id;
						Global.Publish(new GlobalEventArgs(EnumCommandType.ShowLoadingForRecording, takeId));
					}

					await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();

					foreach (int selectIndex in selectedItems)
					{
						long takeId = ((CustomListBoxItem)TakeSelector.ElementAt(selectIndex)).Id;
						Launcher.Manager.RecordingData recordingItem = recordingDatas.FirstOrDefault(p => p.Id == takeId);
						if (recordingItem == null)
						{
							List<Launcher.Manager.RecordingData> waitingDownloadingItems = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems;
							recordingItem = waitingDownloadingItems.FirstOrDefault(p => p.Id == takeId);
						}

						if (recordingItem == null)
						{
							Global.LogWarning(string.Format("Can not find recording item, Id: {0}, so can not add to trash...", takeId));
							continue;
						}

						if (recordingItem.SyncItemStatus != Studio.Models.Drive.EnumSyncItemStatus.Ignore)
						{
							var driveItem = DriveSyncTrigger.Instance.GetDriveRecordingItem(recordingItem);
							if (driveItem == null)
							{
								PresenterMessageBox.Show(this, LocalText.Lang.Drive_ChangesWillNotApplyTitle, LocalText.Lang.Drive_ChangesWillNotApplyContent, LocalText.Lang.OkayText, 1);
								return true;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Global.LogError("ShowChangesWillNotApplyMessage error: " + ex);
				}
				finally
				{
					foreach (int selectIndex in selectedItems)
					{
						long takeId = ((CustomListBoxItem)TakeSelector.ElementAt(selectIndex)).Id;
						Global.Publish(new GlobalEventArgs(EnumCommandType.HideLoadingForRecording, takeId));
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Deletes the pair whose thumbnail is at index. With Drive enabled the recording may also
		/// be a waiting download, and a synced or Drive-sourced one has its Drive folder deleted
		/// after an optional presence check that aborts with a message. Both rows are then removed,
		/// the stored data deleted by Id and a trash event published. Passing false for
		/// showChangesWillNotApplyMessage is the batch mode: no presence check, no spinner, and a
		/// ResetTakeSelector in the finally block.
		/// </summary>
		private async Task DeleteTake(int index, bool showChangesWillNotApplyMessage = true)
		{
			Launcher.Manager.RecordingData recordingItem = null;

			try
			{
				CustomListBoxItem listBoxItem = (CustomListBoxItem)TakeSelector.ElementAt(index);
				if (listBoxItem == null)
				{
					Global.LogWarning("Can not find CustomListBoxItem by index: " + index);
					return;
				}

				long takeId = listBoxItem.Id;
				recordingItem = recordingDatas.FirstOrDefault(p => p.Id == takeId);

				if (Global.EnableDriveFeature)
				{
					if (recordingItem == null)
					{
						List<Launcher.Manager.RecordingData> waitingDownloadingItems = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems;
						recordingItem = waitingDownloadingItems.FirstOrDefault(p => p.Id == takeId);
					}

					if (recordingItem == null)
					{
						Global.LogWarning(string.Format("Can not find recording item, Id: {0}, so can not add to trash...", takeId));
						return;
					}

					// Only recordings known to the Drive cache or sourced from Drive have a remote
					// folder to delete; purely local ones go straight to local removal.
					if (DriveCacheInfoManager.Instance.HasSyncItemInfo(recordingItem.LocalItemID) || recordingItem.FromDrive)
					{
						if (showChangesWillNotApplyMessage)
						{
							Global.Publish(new GlobalEventArgs(EnumCommandType.ShowLoadingForRecording, recordingItem.Id));

							await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
							var driveItem = DriveSyncTrigger.Instance.GetDriveRecordingItem(recordingItem);
							if (driveItem == null)
							{
								PresenterMessageBox.Show(this, LocalText.Lang.Drive_ChangesWillNotApplyTitle, LocalText.Lang.Drive_ChangesWillNotApplyContent, LocalText.Lang.OkayText, 1);
								return;
							}
						}

						var syncDriveItem = DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.LocalItemID == takeId.ToString());
						if (syncDriveItem != null)
						{
							// The Drive folder sits under the recordings folder on the WebDAV base
							// path and is named by the cached display name, or by the recording's
							// own folder name when the cache has no entry.
							string folderHref = Global.UrlPathEncode(Studio.Common.WebDAVClient.WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + syncDriveItem.DisplayName + "/");
							await Studio.Common.WebDAVClient.WebdavLib.Instance.Delete(folderHref);
						}
						else
						{
							string folderName = recordingItem.GetDriveFolderName();
							string folderHref = Global.UrlPathEncode(Studio.Common.WebDAVClient.WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + folderName + "/");
							await Studio.Common.WebDAVClient.WebdavLib.Instance.Delete(folderHref);
						}
					}
				}
				else
				{
					// Without Drive, a recording missing from the local list is left untouched.
					if (recordingItem == null)
					{
						Global.LogWarning(string.Format("Can not find recording item, Id: {0}, so ignore DeleteTake...", takeId));
						return;
					}
				}

				// The index is looked up again because the awaits above let other handlers change
				// the list; the title row at index+1 is removed first so index still points at the
				// thumbnail.
				index = TakeSelector.IndexOf(listBoxItem);
				if (index != -1)
				{
					TakeSelector.RemoveAt(index + 1);
					TakeSelector.RemoveAt(index);
				}

				Launcher.Manager.RecordingDatasManager.DeleteById(takeId);

				if (recordingItem != null)
				{
					Global.Publish(new GlobalEventArgs(EnumCommandType.TrashRecordingItem, recordingItem));
				}
			}
			catch (Exception ex)
			{
				Global.LogError("DeleteTake error: " + ex);
			}
			finally
			{
				// In batch mode the list is reset after every deletion; single deletions are reset
				// by their caller instead.
				if (showChangesWillNotApplyMessage)
				{
					if (recordingItem != null)
					{
						Global.Publish(new GlobalEventArgs(EnumCommandType.HideLoadingForRecording, recordingItem.Id));
					}
				}
				else
				{
					ResetTakeSelector();
				}
			}
		}

		/// <summary>
		/// Event handler for the 'Delete Selected' button. Iterates over checked CustomListBoxItems and feeds them to DeleteTakes_Work().
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void DeleteSelectedTakes(object sender, RoutedEventArgs e)
		{
			// Collects the indexes of checked thumbnail rows in list order and notes whether any
			// is known to Drive, which brings up the subscription check.
			bool hasSyncItems = false;
			List<int> selectedItems = new List<int>();
			foreach (UserControl clbi in TakeSelector)
			{
				CustomListBoxItem listBoxItem = clbi as CustomListBoxItem;
				if (listBoxItem != null && listBoxItem.IsChecked)
				{
					selectedItems.Add(TakeSelector.IndexOf(clbi));
					if (DriveCacheInfoManager.Instance.HasSyncItemInfo(listBoxItem.Id.ToString()))
					{
						hasSyncItems = true;
					}
				}
			}

			if (hasSyncItems)
			{
				if (Global.ShowDriveSubscribeMessage())
					return;
			}

			// With 3 checked rows the plural message is formatted with 3; with one, the
			// single-recording text is used.
			string message = selectedItems.Count() == 1 ? LocalText.Lang.MsgAreYouWantDeleteOneRecord : string.Format(LocalText.Lang.MsgAreYouWantDeleteManyRecords, selectedItems.Count());
			CommonErrorMessageBox confirmDelete = new CommonErrorMessageBox(
				LocalText.Lang.ConfirmDelete, message, isShowCancelButton: false,
				messageType: CommonErrorMessageBox.ButtonMessageType.None);
			confirmDelete.yesBtn.ButtonBackgroundNormal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F2"));
			confirmDelete.yesBtn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF5353"));
			confirmDelete.yesBtn.Text = LocalText.Lang.DeleteText;
			confirmDelete.yesBtn.HoverBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0"));
			confirmDelete.noBtn.Text = LocalText.Lang.CancelText;
			confirmDelete.Title = LocalText.Lang.ConfirmDelete;
			if (confirmDelete.ShowDialog() == true)
			{
				// Deletion starts only if every checked synced recording is still on Drive and no
				// batch is running; the index list becomes the worker's argument.
				bool changesWillNotApply = await CheckChangesWillNotApply(selectedItems);
				if (!changesWillNotApply && !deleteWorker.IsBusy)
				{
					deleteWorker.RunWorkerAsync(selectedItems);
				}
			}
		}

		private void DeleteTakes_Work(object sender, DoWorkEventArgs e)
		{
			try
			{
				List<int> selectedItems = (List<int>)e.Argument;
				// Indexes are reversed so the highest pair is removed first: deleting rows 4-5
				// before 0-1 leaves the lower indexes valid for the reports that follow.
				selectedItems.Reverse();

				foreach (int deleteIndex in selectedItems)
				{
					// Each index travels back as UserState, and the progress handler on the UI
					// thread performs the deletion.
					deleteWorker.ReportProgress(0, deleteIndex);
				}
			}
			catch (Exception ex)
			{
				if (app.m_logger != null)
				{
					app.m_logger.Log(psy.Severity.Warning, string.Format("Exception in DeleteTakes_Work, maybe due to hot quit the app. Error:{0}", ex.Message));
				}
			}
		}

		/// <summary>
		/// Runs DeleteTake in batch mode for one reported index, so no presence check is made and
		/// the list is reset after each deletion.
		/// </summary>
		private async void DeleteTakes_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			int deleteIndex = (int)e.UserState;
			await DeleteTake(deleteIndex, false);
		}

		/// <summary>
		/// Once all indexes are reported, the batch-delete panel is hidden and the single Delete
		/// button shown again.
		/// </summary>
		private void DeleteTakes_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			DeleteSelectedPanel.Visibility = Visibility.Collapsed;
			DeleteButton.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Reselects the first row when nothing is selected and refreshes the counters; when the
		/// list is empty it clears the player and shows the empty-list dialog, closing the window
		/// if the list is still empty after the dialog is dismissed.
		/// </summary>
		private void ResetTakeSelector()
		{
			if (TakeSelectorView.SelectedIndex < 0)
			{
				TakeSelectorView.SelectedIndex = 0;
			}
			UpdateSelectionUI();

			if (TakeSelector.Count == 0)
			{
				SetTitle("");
				OpenFile(null);
				Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					if ((emptyConfirmInfo == null) || (!emptyConfirmInfo.IsVisible))
					{
						emptyConfirmInfo = new CustomDialog(356)
						{
							MessageTitle = LocalText.Lang.MsgRecordingsAreEmpty,
							Message = LocalText.Lang.MsgRecordingsAreEmptyNotif,
							ButtonContentMargin = new Thickness(119, 0, 0, 0),
							ButtonContent = LocalText.Lang.OKTest,
						};
						emptyConfirmInfo.ShowDialog();
						if (TakeSelector.Count == 0)
						{
							Close();
						}
					}
				}));
			}
		}

		#endregion Background Workers

		#region Upload/Save

		/// <summary>
		/// Shows the progress overlay at 0% and disables deleting, renaming, list selection and the
		/// edit sliders for the duration of a save; StopUploading undoes each of these.
		/// </summary>
		private void StartUploading()
		{
			UploaderContainer.Visibility = Visibility.Visible;
			ProgressValue = 0;
			ProgressText = "0%";
			// The batch-delete button's state is kept because it depends on the selection; the
			// other controls are simply re-enabled later.
			_wasEnabled = DeleteSelectedButton.IsEnabled;
			DeleteSelectedButton.IsEnabled = false;
			DeleteButton.IsEnabled = false;
			VideoTitleWrapper.IsEnabled = false;
			VideoTitleTextBlock.IsEnabled = false;
			TakeSelectorView.IsEnabled = false;
			PreviewBar.EnableEditSliders(false);
			RemoveAllEditsVisible = false;
		}

		/// <summary>
		/// Hides the overlay, re-enables the controls, resets the save button and clears the cancel
		/// flag. Every end of a save, including cancel and error, reaches this through SaveSuccess
		/// or UploadError.
		/// </summary>
		private void StopUploading()
		{
			UploaderContainer.Visibility = Visibility.Hidden;
			DeleteSelectedButton.IsEnabled = _wasEnabled;
			DeleteButton.IsEnabled = true;
			VideoTitleWrapper.IsEnabled = true;
			VideoTitleTextBlock.IsEnabled = true;
			TakeSelectorView.IsEnabled = true;
			SaveButton.IsChecked = false;
			SaveButton.IsEnabled = true;
			RemoveAllEditsVisible = !PreviewBar.IsInInitState();
			isCancelingSaveWorker = false;
			PreviewBar.EnableEditSliders(true);
		}

		#region Save

		/// <summary>
		/// Starts a save, or cancels one when saveWorker is already busy. Playback is stopped, the
		/// kept duration is checked against TIME_TO_SKIP_TRIM, the output path is built in the
		/// configured folder and free space is checked before the worker starts; each failure after
		/// the button is checked unchecks it and shows an error.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void Save_Click(object sender, RoutedEventArgs e)
		{
			if (MediaEL.Source == null)
			{
				app.m_logger.Log(psy.Severity.Info, "video file is not exist, so ignore...");
				return;
			}

			app.m_logger.Log(psy.Severity.Info, "start to Save_Click.");
			SetMediaStatus(MediaStatus.Stopped, false, true);
			PlayPauseButton.IsChecked = false;

			double applyDurationSeconds = 0;
			List<Tuple<double, double>> cutTimePairs;
			// GetApplyDurationSeconds also returns the cut ranges that the save must apply.
			applyDurationSeconds = PreviewBar.GetApplyDurationSeconds(out cutTimePairs);

			//原始视频的剩余时长计算（考虑到trim和cutout）
			if (applyDurationSeconds < TIME_TO_SKIP_TRIM)
			{
				//如果剩余视频小于2秒（TIME_TO_SKIP_TRIM）,则弹提示框
				CommonErrorMessageBox msgBox = new CommonErrorMessageBox(LocalText.Lang.Error_in_saving_video,
					string.Format(LocalText.Lang.Recordings_SmallSaveDurationErrorMessage, TIME_TO_SKIP_TRIM),
					isShowCancelButton: true, messageType: CommonErrorMessageBox.ButtonMessageType.OkayCancelButtonType);
				msgBox.ShowDialog();
				return;
			}

			try
			{
				if (!saveWorker.IsBusy)
				{
					app.m_logger.Log(psy.Severity.Info, "start to Save_Click.");
					SaveButton.IsChecked = true;

					SaveWorkArgs workArgs = new SaveWorkArgs();
					CustomListBoxItemTitle recordingItem = GetRightCustomListBoxItemTitle();
					if (recordingItem != null)
					{
						//db
						workArgs.jobId = GetJobIdFromCustomListBoxItem(recordingItem);
						if (workArgs.jobId >= 0)
						{
							// The output name is the title, an underscore, an 18-digit timestamp
							// down to ten-thousandths of a second and .mp4, so a title Demo gives
							// Demo_ plus 18 digits plus .mp4.
							var ss = DateTime.Now.ToString("yyyyMMddHHmmssffff");
							_savedVideosName = recordingItem.Title + "_" + ss + ".mp4";

							app.m_logger.Log(psy.Severity.Info, "Save_Click to process RecordedFileLocation: " + Properties.Settings.Default.RecordedFileLocation);
							// If file location is empty, set default save path to Videos Library.
							if (string.IsNullOrEmpty(Properties.Settings.Default.RecordedFileLocation))
							{
								string myVideos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
								// The chosen folder is written back to the settings, so later
								// saves use it too.
								Properties.Settings.Default.RecordedFileLocation = myVideos;
								Properties.Settings.Default.Save();
							}

							app.m_logger.Log(psy.Severity.Info, "Save_Click to build SaveWorkArgs.");
							_savedVideosName = Path.Combine(Properties.Settings.Default.RecordedFileLocation, _savedVideosName);

							workArgs.trimLeft = PreviewBar.StartTime;
							workArgs.trimRight = PreviewBar.EndTime;
							workArgs.cutTimePairs = cutTimePairs;
							workArgs.filename = _savedVideosName;
							workArgs.inputFile = MediaEL.Source.LocalPath;
							workArgs.duration = applyDurationSeconds;
							app.m_logger.Log(psy.Severity.Info, "Save_Click SaveWorkArgs-> trimLeft: " + (int)(workArgs.trimLeft) + " trimLeft: " + (int)(workArgs.trimRight - workArgs.trimLeft) + " inputFile: " + workArgs.inputFile + " outFile: " + workArgs.filename);

							// Output size is estimated by scaling the source size by kept duration
							// over full duration: a 300 MB file of 120 s with 40 s kept gives
							// about 100 MB.
							double appliedPreviewDuration = Math.Max(applyDurationSeconds, 0);
							double currentVideoFileSize = appliedPreviewDuration * currentVideoSize / PreviewBar.CurrentThumb.Maximum;
							if (File.Exists(workArgs.inputFile) && currentVideoFileSize > 0)
							{
								// A network share has no drive letter to measure: its save goes on unchecked.
								int driveEnd = workArgs.filename.IndexOf(':');
								// For D:\Videos\out.mp4 the drive name is D; a path without a
								// colon gets infinite free space, so the size check below always
								// passes.
								string driveName = driveEnd < 0 ? null : workArgs.filename.Substring(0, driveEnd);
								var currentDiskDrive = driveName == null ? double.PositiveInfinity : Global.GetHardDiskFreeSpace(driveName);
								// Free space is multiplied by 1024³, so the value from
								// Global.GetHardDiskFreeSpace is treated as gibibytes; the
								// estimate plus a 1,000,000-byte margin must fit, and a 100 MiB
								// estimate needs about 0.099 of that unit.
								if (currentVideoFileSize + 1000000 < currentDiskDrive * 1024 * 1024 * 1024)
								{
									StartUploading();
									saveWorker.RunWorkerAsync(workArgs);
								}
								else
								{
									SaveButton.IsChecked = false;
									// The dialog quotes the estimate rounded up to whole
									// megabytes.
									CommonErrorMessageBox msgBox = new CommonErrorMessageBox(LocalText.Lang.fullDiskSpace,
										string.Format(LocalText.Lang.SaveRecordingFullDiskSpace, (int)Math.Ceiling(currentVideoFileSize / 1024 / 1024)),
										isShowCancelButton: true, messageType: CommonErrorMessageBox.ButtonMessageType.None);
									msgBox.yesBtn.Text = LocalText.Lang.OKTest;
									msgBox.ShowDialog();
								}
							}
							else
							{
								// Reached when the source video is missing or the size estimate is
								// zero or less.
								SaveButton.IsChecked = false;
								app.m_logger.Log(psy.Severity.Info, "Save_Click SaveWorkArgs-> inputFile is not exists. ");
								ShowErrorDialog(LocalText.Lang.Error_in_saving_video, LocalText.Lang.Getting_file_to_save_error);
							}
						}
						else
						{
							SaveButton.IsChecked = false;
							ShowErrorDialog(LocalText.Lang.Error_in_saving_video, LocalText.Lang.Getting_file_to_save_error);
						}
					}
					else
					{
						SaveButton.IsChecked = false;
						ShowErrorDialog(LocalText.Lang.Error_in_saving_video, LocalText.Lang.Getting_file_to_save_error_meta);
					}
				}
				else if (!CancelWorker.IsBusy)
				{
					// A click while saving acts as cancel: the recording manager is told to stop,
					// the button stays disabled until StopUploading, and CancelWorker runs.
					app.recordingManager.ForceStopProcessing = true;
					SaveButton.IsEnabled = false;
					CancelWorker.RunWorkerAsync(true);
				}
			}
			catch (Exception ex)
			{
				app.m_logger.Log(psy.Severity.Warning, string.Format("Exception in Save_Click, Error: {0}", ex.Message));
			}
			app.m_logger.Log(psy.Severity.Info, "end to Save_Click.");
		}

		/// <summary>
		/// Process the upload.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Upload_Work(object sender, DoWorkEventArgs e)
		{
			int item = (int)e.Argument;
		}

		/// <summary>
		/// 
		/// 查找本地视频的皮囊，以及源文件，删除暂存的文件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[HandleProcessCorruptedStateExceptions]
		private void Save_Work(object sender, DoWorkEventArgs e)
		{
			// Runs on saveWorker's thread. It asks the recording manager to trim and cut into a
			// temporary file, identifies the ffmpeg process that appeared, then polls every 200 ms
			// until that process is gone and the file exists, moves the file to the target path
			// and reports success. A timeout, a missing manager or an exception reports failure,
			// and a cancellation deletes partial output and reports it as canceled.
			try
			{
				int percentDone = 0;
				// Progress never goes backwards and stays at 98 until 100 is reported exactly:
				// reports of 40, 30 and 99 show 40, 40 and 98.
				Action<int> percentFunc = percent =>
				{
					if (percent > percentDone)
					{
						percentDone = percent;
					}
					if (percentDone > 98)
					{
						//无论是本地模式还是非离线模式，都不返回最后一个100%，因为还有push，或者压缩机上传
						if (percentDone != 100)
						{
							percentDone = 98;
						}
					}
					UploadProgress(percentDone);
				};

				percentFunc(0);
				app.m_logger.Log(psy.Severity.Info, "start to Save_Work.");
				SaveWorkArgs saveWorkArgs = (SaveWorkArgs)e.Argument;
				percentFunc(5);

				_backgroundWorkerThreadSave = Thread.CurrentThread;

				percentFunc(10);
				app.m_logger.Log(psy.Severity.Info, "Save_Work paramters-> trimLeft: " + (int)(saveWorkArgs.trimLeft) + " trimLeft: " + (int)(saveWorkArgs.trimRight - saveWorkArgs.trimLeft) + " inputFile: " + saveWorkArgs.inputFile + " outFile: " + saveWorkArgs.filename);
				// 合成临时文件mp4路径
				string tempFileName = DateTime.Now.ToString("yyyyMMddHHmmssffff") + "_temp.mp4";
				// The same temporary file name is used under two base paths: the CmdVar form goes
				// to the recording manager, and the loop below watches the RecordingsPath form.
				string saveDestTemp = Path.Combine(Launcher.Manager.RecordingDatasManager.RecordingsPath, tempFileName);
				string tempFileLocation = Path.Combine(Launcher.Manager.RecordingDatasManager.CmdVarRecordingsPath, tempFileName);
				if (app.recordingManager != null)
				{
					// ffmpeg processes are listed before and after the call; a process present
					// only afterwards is taken as this save's, or the first one listed when none
					// ran before.
					Process[] pre_ProcessList = Process.GetProcessesByName("ffmpeg");
					app.recordingManager.TrimCutRecordWithTempFiles(saveWorkArgs.trimLeft, saveWorkArgs.trimRight, saveWorkArgs.cutTimePairs, saveWorkArgs.inputFile, tempFileLocation, percentFunc);
					Process[] ProcessList = Process.GetProcessesByName("ffmpeg");
					int currentFFmpegProcessId = -1;
					if (pre_ProcessList != null && pre_ProcessList.Any())
					{
						if (ProcessList != null && ProcessList.Any())
						{
							//get currently started ffmegprocess
							Process pp = ProcessList.FirstOrDefault(p => pre_ProcessList.FirstOrDefault(q => q.Id == p.Id) == null);
							if (pp != null)
							{
								currentFFmpegProcessId = pp.Id;
							}
						}
					}
					else
					{
						if (ProcessList != null && ProcessList.Any())
						{
							currentFFmpegProcessId = ProcessList[0].Id;
						}
					}

					percentFunc(15);
					int count = 0;
					int count2 = 0;
					int percentDelayTime = 100;
					bool saveResult = false;
					// The timeout comes from settings in seconds, with 900 s when it is zero or
					// negative. Each pass sleeps 200 ms, so timout*5 passes span about the
					// timeout: 900 s gives 4,500 passes, not counting the longer waits below.
					double timout = Properties.Settings.Default.Recordings_SaveTimeouts;
					if (timout <= 0)
					{
						//for debug info:if file lost,set default time out;
						timout = 15 * 60;
					}
					double paramOnesecond = timout * 5;
					// Caps the retries of a failed move at 100*5 = 500 tries of 200 ms each, every
					// try also counting towards the timeout.
					int paramOne = percentDelayTime * 5;
					int timesx = 200;
					while (count < paramOnesecond)
					{
						//如果取消掉此次保存，则直接跳出while循环
						if (isCancelingSaveWorker)
						{
							break;
						}

						if (File.Exists(saveDestTemp))
						{
							try
							{
								var fileinfo = new FileInfo(saveDestTemp);
								var cfileSize = fileinfo.Length;
								// Progress is the temporary file's length against the estimate
								// from SetDetails: 50 MB written of a 100 MB estimate reports 50.
								int percent = (int)(cfileSize / currentFileSize * 100.0);
								percentFunc(percent);
							}
							catch (Exception)
							{
								// When reading the file size fails, the current percentage is sent
								// again.
								UploadProgress(percentDone);
							}
						}

						if (File.Exists(saveDestTemp)) //files
						{
							//check file stream is locked by application ?
							if (currentFFmpegProcessId > 0)
							{
								// While the identified ffmpeg process is still running, the file
								// is treated as incomplete and the loop waits another 200 ms.
								Process[] ProcessCurList = Process.GetProcessesByName("ffmpeg");
								if (ProcessCurList != null && ProcessCurList.Any(p => p.Id == currentFFmpegProcessId))
								{
									Thread.Sleep(timesx);
									count++;
									continue;
								}
							}

							try
							{
								// A fixed two-second pause precedes the move, and the target
								// folder is created when missing.
								Thread.Sleep(2000);
								// 复制目标文件
								if (!Directory.Exists(Path.GetDirectoryName(saveWorkArgs.filename)))
								{
									Directory.CreateDirectory(Path.GetDirectoryName(saveWorkArgs.filename));
								}
								try
								{
									// A failed move is retried every 200 ms up to paramOne times;
									// after that the exception is rethrown to the enclosing catch,
									// which logs it, points _savedVideosName at the temporary file
									// and still counts the save as done.
									File.Move(saveDestTemp, saveWorkArgs.filename);
								}
								catch (Exception ex)
								{
									//fisrt time not error, sencond time to move video may be error because of wmv get ,so for debug info: add count 2 to reloop move file and wait for video file get
									if (count2 < paramOne)
									{
										Thread.Sleep(timesx);
										count2++;
										count++;
										continue;
									}
									else
									{
										throw ex;
									}
								}
							}
							catch (Exception ex)
							{
								if (app.m_logger != null)
								{
									app.m_logger.Log(psy.Severity.Warning, string.Format("Exception in Save_Work, file move. Error: {0}", ex.Message));
								}
								_savedVideosName = saveDestTemp;
							}

							// 保存文件成功
							saveResult = true;
							break;
						}
						Thread.Sleep(timesx);
						count++;
					}

					//如果取消掉此次保存，则产生保存canceld的弹框，不会出勾
					if (!isCancelingSaveWorker)
					{
						// 删除临时文件
						percentFunc(100);

						// Unless canceled, progress reaches 100, the manager's temporary paths are
						// removed and success or failure is reported, depending on whether the
						// loop found and moved the file before the timeout.
						app.recordingManager.DeleteTempPaths();

						if (saveResult)
						{
							// 保存成功
							SaveSuccess();
						}
						else
						{
							// 保存失败
							UploadError("MsgSavingErrorAbort");
						}
					}
				}
				else
				{
					// With no recording manager nothing was processed, so a save that was not
					// canceled is reported as failed.
					if (!isCancelingSaveWorker)
					{
						percentFunc(100);
						UploadError("MsgSavingErrorAbort");
					}
				}

				//如果取消保存
				if (isCancelingSaveWorker)
				{
					//将没有做完的temporary文件删掉，也要将保存的文件删除
					try
					{
						// On cancel the target and temporary files and the manager's temporary
						// paths are deleted; errors here are ignored and the canceled message is
						// shown either way.
						if (File.Exists(saveWorkArgs.filename))
						{
							File.Delete(saveWorkArgs.filename);
						}
						if (File.Exists(saveDestTemp))
						{
							File.Delete(saveDestTemp);
						}
						app.recordingManager.DeleteTempPaths();
					}
					catch (Exception)
					{
					}

					UploadError("MsgSavingCanceled");
				}
			}
			catch (Exception ex)
			{
				//清除临时文件
				app.recordingManager.DeleteTempPaths();

				// An unexpected failure removes temporary paths, pushes progress to 100 and
				// reports canceled or failed according to the cancel flag.
				UploadProgress(100);
				if (app.m_logger != null)
				{
					app.m_logger.Log(psy.Severity.Warning, string.Format("Exception in Save_Work, maybe due to hot quit the app. Error: {0}", ex.Message));
				}

				UploadError(isCancelingSaveWorker ? "MsgSavingCanceled" : "MsgSavingErrorAbort");
			}
			app.m_logger.Log(psy.Severity.Info, "end to Save_Work.");
		}

		/// <summary>
		/// 取消上传
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CancelUpload_Work(object sender, DoWorkEventArgs e)
		{
			// Cancels a running save: the manager's stop flag and isCancelingSaveWorker are set,
			// every process named ffmpeg is killed and temporary paths are deleted. Save_Work sees
			// the flag on its next pass and performs its cancel cleanup.
			try
			{
				_backgroundWorkerThreadUpload = Thread.CurrentThread;
				app.recordingManager.ForceStopProcessing = true;
				isCancelingSaveWorker = true;
				Process[] ProcessList = Process.GetProcessesByName("ffmpeg");
				foreach (var item in ProcessList)
				{
					item.Kill();
				}
				app.recordingManager.DeleteTempPaths();
			}
			catch (Exception ex)
			{
				if (app.m_logger != null)
				{
					app.m_logger.Log(psy.Severity.Warning, string.Format("Exception in CancelUpload_Work, maybe due to hot quit the app. Error: {0}", ex.Message));
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Upload_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Shared by both workers; the bound properties change only when the percentage does,
			// so repeated reports of one value raise no notifications.
			var currentProgress = e.ProgressPercentage;
			if (currentProgress != ProgressValue)
			{
				ProgressValue = currentProgress;
				ProgressText = currentProgress.ToString() + "%";
			}
		}

		/// <summary>
		/// 上传进度
		/// </summary>
		/// <param name="percentDone"></param>
		public void UploadProgress(int percentDone)
		{
			// Progress from Save_Work is reported through uploadWorker, whose ProgressChanged is
			// the same Upload_ProgressChanged handler.
			uploadWorker.ReportProgress(percentDone);
		}

		/// <summary>
		/// 上传成功
		/// </summary>
		public void UploadSuccess()
		{
			// Re-posts itself to the UI thread when called elsewhere. The completion box offers a
			// copy-link button only when the cloud object has a shared video URL and a my-videos
			// button only when it has a login URL, and the controls are restored afterwards.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => UploadSuccess()));
				return;
			}

			FlatMessageBox msgBox = new FlatMessageBox(_panel, "#3B86B0", "#016BA5", "Upload Complete", "Your recording has been uploaded to videos.example!", FlatMessageBox.MessageType.Info);
			if (!string.IsNullOrWhiteSpace(app.m_cloud.SharedVideoURL))
			{
				msgBox.CopyLinkVisibility = Visibility.Visible;
				msgBox.SharedURL = app.m_cloud.SharedVideoURL;
			}

			if (!string.IsNullOrWhiteSpace(app.m_cloud.Url))
			{
				msgBox.MyVideosVisibility = Visibility.Visible;
				msgBox.AutoLoginUrl = app.m_cloud.Url;
			}

			msgBox.ShowDialog();
			StopUploading();
		}

		/// <summary>
		/// 保存成功
		/// </summary>
		public void SaveSuccess()
		{
			// Marshals to the UI thread and shows the saved path; when the dialog returns true
			// Explorer is opened on the containing folder, and a launch failure is shown in a
			// message box. The save controls are restored in every case.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => SaveSuccess()));
				return;
			}

			CustomDialog errorDlg = new CustomDialog(356)
			{
				MessageTitle = LocalText.Lang.MsgSaveSuccessfully,
				Message = _savedVideosName,
				ButtonContent = LocalText.Lang.Recording_Open_File_Localtion,
				ButtonContentMargin = new Thickness(79, 0, 0, 0),
			};
			if (errorDlg.ShowDialog() == true)
			{
                try
                {
					Process.Start("explorer.exe", Path.GetDirectoryName(_savedVideosName));
				}
                catch (Exception ex)
                {
					MessageBox.Show(ex.Message, "Milerel Presenter", MessageBoxButton.OK, MessageBoxImage.Error);
                }

			}

			StopUploading();
		}

		/// <summary>
		/// 上传失败
		/// </summary>
		/// <param name="error"></param>
		public void UploadError(string error)
		{
			// Maps a message key to a localized title and detail; an unknown key gets the
			// unknown-error texts and an empty key shows no dialog. The controls are restored
			// either way, so every failure or cancel path of a save ends here or in SaveSuccess.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => UploadError(error)));
				return;
			}

			if (!error.Equals(""))
			{
				string msgTitle, msgDetail = "";

				switch (error)
				{
					case "MsgSavingCanceled":
						msgTitle = LocalText.Lang.MsgSaveCancel;
						msgDetail = LocalText.Lang.MsgSavingCanceled;
						break;
					case "MsgUploadingCanceled":
						msgTitle = LocalText.Lang.MsgUploadCanceled;
						msgDetail = LocalText.Lang.MsgUploadingCanceled;
						break;
					case "MsgSavingErrorAbort":
						msgTitle = LocalText.Lang.MsgTitleSavingError;
						msgDetail = LocalText.Lang.MsgSavingErrorAbort;
						break;
					case "MsgUploadingErrorAbort":
						msgTitle = LocalText.Lang.MsgTitleUploadingError;
						msgDetail = LocalText.Lang.MsgUploadingErrorAbort;
						break;
					case "MsgCannotConnectMilerelServer":
						msgTitle = LocalText.Lang.MsgTitleCannotConnectToServer;
						msgDetail = LocalText.Lang.MsgCannotConnectMilerelServer;
						break;
					default:
						msgTitle = LocalText.Lang.MsgTitleUnknownError;
						msgDetail = LocalText.Lang.MsgUnknownError;
						break;
				}

				CustomDialog errorMessageBox = new CustomDialog(356)
				{
					MessageTitle = msgTitle,
					Title = msgTitle,
					Message = msgDetail,
					ButtonContent = LocalText.Lang.OKTest,
					ButtonContentMargin = new Thickness(119, 0, 0, 0),
				};
				errorMessageBox.ShowDialog();
			}
			StopUploading();
		}

		/// <summary>
		/// IsUploading
		/// </summary>
		/// <returns></returns>
		public bool IsUploading()
		{
			// IsUploading and IsSaving report whether the corresponding worker is still running.
			return uploadWorker.IsBusy;
		}

		public bool IsSaving()
		{
			return saveWorker.IsBusy;
		}
		#endregion Upload/Save

		#endregion		#region

		#region Title
		/// <summary>
		/// VideoTitle TextBlock
		/// </summary>
		private void VideoTitle_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking the title starts editing, and marking the event handled keeps the bubbling
			// mouse event from reaching the window's MouseDown handler, which commits the title.
			StartEditing();
			e.Handled = true;
		}

		/// <summary>
		/// Edit title textbox
		/// </summary>
		private void EditVideoTitle_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			var titleTextBlock = sender as TextBox;
			if (titleTextBlock == null || !titleTextBlock.IsEnabled)
			{
				return;
			}
			// The counter shows typed characters against the limit of 80; a 12-character title
			// reads 12/80.
			TitleLength = EditVideoTitle.Text.Length + "/" + 80;
		}

		private void MakeInvalidFileNameDialog()
		{
			CustomDialog errorDlg = new CustomDialog(356)
			{
				MessageTitle = LocalText.Lang.RenameFailedTitle,
				Message = LocalText.Lang.InvalidCharacterMesssage,
				ButtonContentMargin = new Thickness(119, 0, 0, 0),
				ButtonContent = LocalText.Lang.OKTest,
			};
			// Shown modelessly, so SaveVideoTitle can return and refocus the editor while the
			// message is up.
			errorDlg.Show();
		}
		/// <summary>
		/// Edit title textbox
		/// </summary>
		private async void EditVideoTitle_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			var titleTextBlock = sender as TextBox;
			if (titleTextBlock == null || !titleTextBlock.IsEnabled)
			{
				return;
			}
			// Escape leaves editing without saving; Return commits through SaveVideoTitle.
			if (e.Key == Key.Escape)
			{
				// cancel
				StopEditing();
			}
			else if (e.Key == Key.Return)
			{
				// save
				await SaveVideoTitle();
			}
		}
		/// <summary>
		/// Commits the edited title. Returns true when nothing needs saving or the save finished,
		/// and false for invalid characters, a vanished Drive copy or an exception. A blank title
		/// becomes the untitled text and is dropped if the row already has it. Local recordings are
		/// renamed through RecordingDatasManager and their Drive folder, named title_Id, is moved
		/// when it differs; waiting downloads only have their Drive folder and row renamed.
		/// </summary>
		private async Task<bool> SaveVideoTitle()
		{
			try
			{
				if (EditVideoTitle.Visibility != Visibility.Visible)
				{
					return true;
				}

				if (string.IsNullOrWhiteSpace(EditVideoTitle.Text))
				{
					EditVideoTitle.Text = LocalText.Lang.Preview_Untitled;
					// Takes the row after the selection, clamped to the last index, as the title
					// row to compare against.
					int idx = TakeSelectorView.SelectedIndex + 1;
					if (idx >= TakeSelector.Count)
					{
						idx = idx - 1;
					}
					string jobTitle = ((CustomListBoxItemTitle)TakeSelector.ElementAt(idx)).Title;
					if (jobTitle == EditVideoTitle.Text)
					{
						StopEditing();
						return true;
					}
				}

				if (Global.HasInvalidCharacters(EditVideoTitle.Text))
				{
					MakeInvalidFileNameDialog();
					EditVideoTitle.Focus();
					return false;
				}

				long jid = GetJobIdCurrentSelection();
				if (jid >= 0)
				{
					Launcher.Manager.RecordingData job = recordingDatas.FirstOrDefault(p => p.Id == jid);
					// For a recording synced to Drive the listing is refreshed first; if the
					// recording is gone, the box reverts to the stored title, a message is shown
					// and false is returned.
					if (Global.EnableDriveFeature && job != null && DriveCacheInfoManager.Instance.HasSyncItemInfo(job.LocalItemID))
					{
						await DriveSyncTrigger.Instance.RefreshOnlyDriveItems();
						var driveItem = DriveSyncTrigger.Instance.GetDriveRecordingItem(job);
						if (driveItem == null)
						{
							PresenterMessageBox.Show(this, LocalText.Lang.Drive_ChangesWillNotApplyTitle, LocalText.Lang.Drive_ChangesWillNotApplyContent, LocalText.Lang.OkayText, 1);
							if (job != null)
							{
								EditVideoTitle.Text = job.Title;
							}
							else
							{
								List<Launcher.Manager.RecordingData> waitingDownloadingItems = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems;
								var waitingDownloadingItem = waitingDownloadingItems.Find(p => p.Id == jid);
								if (waitingDownloadingItem != null)
								{
									EditVideoTitle.Text = waitingDownloadingItem.Title;
								}
							}

							StopEditing();
							return false;
						}
					}

					// SetTitleById returning false means the Id is not a local recording, so the
					// waiting-download list is tried next.
					if (Launcher.Manager.RecordingDatasManager.SetTitleById(EditVideoTitle.Text, jid))
					{
						recordingDatas = Launcher.Manager.RecordingDatasManager.GetRecordingDatas();
						ModifyTitle(GetJobTitle(EditVideoTitle.Text));

						if (Global.EnableDriveFeature)
						{
							var syncItemInfo = DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.LocalItemID == jid.ToString());
							if (syncItemInfo != null)
							{
								// A recording's Drive folder is its title, an underscore and its
								// Id: renaming recording 42 to Demo targets Demo_42.
								string folderName = EditVideoTitle.Text + "_" + jid;
								if (folderName != syncItemInfo.DisplayName)
								{
									ChangeDriveRecordingsFolderName(syncItemInfo.DisplayName, folderName);
									ModifyTitle(EditVideoTitle.Text.Trim());
									CustomListBoxItemTitle titleControl = GetCustomListBoxItemTitle(jid.ToString());
									if (titleControl != null)
									{
										titleControl.Title = EditVideoTitle.Text.Trim();
									}
								}
							}
						}
					}
					else
					{
						List<Launcher.Manager.RecordingData> waitingDownloadingItems = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems;
						var currentDataItem = waitingDownloadingItems.Find(p => p.Id == jid);
						if (currentDataItem != null)
						{
							if (EditVideoTitle.Text.Trim() != currentDataItem.Title)
							{
								ChangeDriveRecordingsFolderName(currentDataItem.Title + "_" + currentDataItem.Id, EditVideoTitle.Text.Trim() + "_" + currentDataItem.Id);
								ModifyTitle(EditVideoTitle.Text.Trim());
								CustomListBoxItemTitle titleControl = GetCustomListBoxItemTitle(jid.ToString());
								if (titleControl != null)
								{
									titleControl.Title = EditVideoTitle.Text.Trim();
								}
							}
						}
					}
				}
				else
				{
					// cannot map the gobId to the gui?
					ShowErrorDialog(LocalText.Lang.Error_in_modifying_title, LocalText.Lang.Mapping_meta_error);
				}
				StopEditing();
				return true;
			}
			catch (Exception ex)
			{
				Global.LogError("SaveVideoTitle error: " + ex);
				StopEditing();
			}
			return false;
		}

		/// <summary>
		/// Moves a recording folder on Drive from one name to another under the recordings path.
		/// The move is not awaited, and only a successful move starts a new Drive sync.
		/// </summary>
		private void ChangeDriveRecordingsFolderName(string fromFolderName, string toFolderName)
		{
			string fromFolderHref = Global.UrlPathEncode(Studio.Common.WebDAVClient.WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + fromFolderName);
			string toFolderHref = Global.UrlPathEncode(Studio.Common.WebDAVClient.WebdavLib.Instance.BasePath + "Milerel Presenter/Presenter Recordings/Windows/" + toFolderName);
			Studio.Common.WebDAVClient.WebdavLib.Instance.MovePath(fromFolderHref, toFolderHref).ContinueWith(async t =>
			{
				if (t.Result)
				{
					await DriveSyncTrigger.Instance.SyncRecordings();
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// SetTitle and ModifyTitle re-post themselves to the UI thread when needed; ModifyTitle
		/// also writes the title into the selected pair's title row.
		/// </summary>
		private void SetTitle(string t)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => SetTitle(t)));
				return;
			}

			VideoTitle = t;
		}

		private void ModifyTitle(string newName)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => ModifyTitle(newName)));
				return;
			}

			VideoTitle = newName;
			// The title row is the selected index when odd, else the next one: selecting 4 or 5
			// both update row 5.
			int idx = (TakeSelectorView.SelectedIndex % 2 == 1) ? TakeSelectorView.SelectedIndex : TakeSelectorView.SelectedIndex + 1;
			((CustomListBoxItemTitle)TakeSelector.ElementAt(idx)).Title = VideoTitle;
		}

		#endregion Tilte

		#region Edit title textbox
		/// <summary>
		/// Swaps the title text for the edit box, unless nothing is selected or a Drive-known
		/// recording is stopped by the subscription message. A placeholder title opens an empty
		/// box, and focus is moved to it through App.SetFocusUIElement.
		/// </summary>
		private void StartEditing()
		{
			if (TakeSelectorView.SelectedIndex == -1)
			{
				return;
			}

			var currentSelectedListBoxItem = TakeSelectorView.SelectedItem as CustomListBoxItem;
			if (currentSelectedListBoxItem != null)
			{
				var currentSelectedListBoxItemId = currentSelectedListBoxItem.Id.ToString();
				if (DriveCacheInfoManager.Instance.HasSyncItemInfo(currentSelectedListBoxItemId))
				{
					if (Global.ShowDriveSubscribeMessage())
					{
						return;
					}
				}
			}

			VideoTitleWrapper.Visibility = Visibility.Collapsed;
			EditVideoTitle.Visibility = Visibility.Visible;

			if (VideoTitle == _untitledString)
			{
				EditVideoTitle.Text = "";
			}
			else
			{
				EditVideoTitle.Text = VideoTitle;
			}

			TitleLength = EditVideoTitle.Text.Length + "/" + 80;
			App.SetFocusUIElement(EditVideoTitle, Dispatcher);
		}

		/// <summary>
		/// Only swaps the controls back; the typed text is neither saved nor cleared here.
		/// </summary>
		private void StopEditing()
		{
			EditVideoTitle.Visibility = Visibility.Collapsed;
			VideoTitleWrapper.Visibility = Visibility.Visible;
		}
		#endregion Edit title textbox

		#region Media Element

	 	/// <summary>
	 	/// Toggles playback. On start, a playhead at or past the trim end returns to the trim
	 	/// start, consecutive cuts are skipped, and if that passes the trim end play begins at the
	 	/// first available range. Audio muted by this code is unmuted, the frame timer and player
	 	/// start, the handler flips PlayPauseButton.IsChecked itself and the UI thread sleeps 100
	 	/// ms.
	 	/// </summary>
	 	private void PlayPause_Click(object sender, RoutedEventArgs e)
		{
			if (PlayPauseButton.IsChecked.HasValue && PlayPauseButton.IsChecked.Value)
			{
				// switch plausing
				dispatcherTimer.Stop();
				SetMediaStatus(MediaStatus.Stopped, true);
			}
			else
			{
				double endTime = TimeSpan.FromSeconds(PreviewBar.EndTime).TotalSeconds;
				double startTime = TimeSpan.FromSeconds(PreviewBar.StartTime).TotalSeconds;

				// Playing from the trim end would stop on the first timer tick, since timer_Tick
				// stops at EndTime.
				if (MediaEL.Position.TotalSeconds >= endTime)
				{
					//reset position to start time and start playing
					PreviewBar.CurrentTime = PreviewBar.StartTime;
					MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.StartTime);
				}

				double currentTime = PreviewBar.CurrentTime;
				Tuple<double, double> cutRange = null;
				// Cuts can touch, so the skip repeats: with cuts 10-12 and 12-15, a playhead at 11
				// moves to 12 and then to 15.
				while (PreviewBar.IsInsideCutRange(currentTime, out cutRange) && cutRange != null)
				{
					currentTime = cutRange.Item2;
				}

				if (currentTime != PreviewBar.CurrentTime)
				{
					PreviewBar.CurrentTime = currentTime;
					MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentTime);


					// If skipping cuts runs past the trim end, play starts at the first available
					// range, or at the trim start when PreviewBar reports none.
					if (MediaEL.Position.TotalSeconds >= endTime)
					{
						// jump to non cutted range
						Tuple<double, double> avaiableRange = PreviewBar.GetAvaiableRange();
						double jumpCurrentTime = PreviewBar.StartTime;
						if (avaiableRange != null)
						{
							jumpCurrentTime = avaiableRange.Item1;
						}
						PreviewBar.CurrentTime = jumpCurrentTime;
						MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentTime);
					}
				}

				if (isDidMuted)
				{
					MediaEL.IsMuted = false;
					isDidMuted = false;
				}
				dispatcherTimer.Start();
				SetMediaStatus(MediaStatus.Playing, true);
			}
			PlayPauseButton.IsChecked = !PlayPauseButton.IsChecked;
			System.Threading.Thread.Sleep(100);
		}

		private void Mute_Click(object sender, RoutedEventArgs e)
		{
			MediaEL.IsMuted = !MediaEL.IsMuted;
		}

		/// <summary>
		/// Loads a recording into the player, or clears it for null. Sliders are reset unless the
		/// same recording is reopened; the player is stopped and emptied, a loading image shown,
		/// track values zeroed and audio muted, then the source is set if the file exists.
		/// MediaEL_MediaOpened finishes the setup once the media reports its length.
		/// </summary>
		private void OpenFile(Launcher.Manager.RecordingData data)
		{
			try
			{
				// Short-circuiting compares currentData.Id with data.Id only when both are
				// non-null; any case with a null resets the sliders.
				if (((currentData == null && data != null) || (currentData != null && data == null)) || (currentData == null && data == null) || (currentData.Id != data.Id))
				{
					PreviewBar.ResetPreviewSliders();
				}

				currentData = data;

				AddCutSliderVisible = false;
				RemoveAllEditsVisible = false;

				MediaEL.Stop();
				PlayPauseButton.IsChecked = false;
				MediaEL.Source = null;
				MediaEL.Position = TimeSpan.FromSeconds(0);
				LoadPreviewThumnailImage(data);
				previewImage.Visibility = Visibility.Visible;
				var previewBitmap = new BitmapImage();
				previewBitmap.BeginInit();
				previewBitmap.UriSource = new Uri("pack://application:,,,/LiveResources;component/Assets/Preview/loading_image.png");
				previewBitmap.CacheOption = BitmapCacheOption.OnLoad;
				previewBitmap.EndInit();
				previewImage.Source = previewBitmap;

				// The UI thread sleeps 200 ms after the player is emptied and before the track
				// values are reset.
				Thread.Sleep(200);

				// Reset track time
				PreviewBar.EndTime = 0;
				PreviewBar.StartTime = 0;
				PreviewBar.Minimum = 0;
				PreviewBar.Maximum = 0;
				PreviewBar.CurrentTime = 0;
				PreviewBar.SmallChange = 1;

				currentVideoSize = 0;

				// Mutes only when not already muted and records that in isDidMuted, so
				// PlayPause_Click unmutes only what this code muted.
				if (!MediaEL.IsMuted)
				{
					MediaEL.IsMuted = true;
					isDidMuted = true;
				}

				if (data != null && File.Exists(data.FilePath))
				{
					// The timer ticks once per frame: a 30 fps video gives about 33 ms. A frame
					// rate of 0 makes the interval infinite, TimeSpan.FromSeconds throws and the
					// catch below logs it, leaving no source set.
					uint frameRate = Launcher.Manager.RecordingManager.GetVideoFrameRate(data.FilePath);
					double time = 1.0 / frameRate;
					dispatcherTimer.Interval = TimeSpan.FromSeconds(time);
					currentVideoSize = new FileInfo(data.FilePath).Length;
					MediaEL.Source = new Uri(data.FilePath);
				}

				// summary
				SetDetails();

				UpdateTrackTime();
			}
			catch (Exception ex)
			{
				Global.LogError("OpenFile occured error: " + ex.Message + ", " + ex.InnerException?.Message + ", " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Runs once the video reports its length. The track is set to the full duration, then
		/// stored trim and cut ranges are applied through InitPreviewSliders, with a default cut
		/// slider when no cuts are stored, and the playhead moves to the start of the first
		/// available range. Playing for 100 ms then pausing leaves the player paused on that frame.
		/// </summary>
		private void MediaEL_MediaOpened(object sender, RoutedEventArgs e)
		{
			try
			{
				if (MediaEL.NaturalDuration.HasTimeSpan)
				{
					// turn off img
					previewImage.Visibility = Visibility.Collapsed;
					// get duration
					var span = MediaEL.NaturalDuration.TimeSpan;
					PreviewBar.Minimum = 0;
					PreviewBar.Maximum = span.TotalSeconds;
					PreviewBar.CurrentTime = 0;
					PreviewBar.StartTime = 0;
					PreviewBar.EndTime = span.TotalSeconds;
					PreviewBar.LargeChange = span.TotalSeconds;

					if (currentData != null)
					{
						Tuple<double, double> trimRange = null;
						List<Tuple<double, double>> cutRanges = null;
						// A stored cut list, even an empty one, suppresses the initial cut slider;
						// only a recording with no stored cuts gets it.
						bool addInitCutSlider = true;
						if (currentData != null)
						{
							if (currentData.EditData != null)
							{
								trimRange = currentData.EditData.TrimRange;
								cutRanges = currentData.EditData.CutRanges;
								if (cutRanges != null)
								{
									addInitCutSlider = false;
								}
							}
						}

						InitPreviewSliderInfo info = new InitPreviewSliderInfo()
						{
							minTrimDuration = TIME_TO_SKIP_TRIM,
							minCutDuration = TIME_TO_SKIP_CUT,
							FocusedPreviewControls = new List<System.Windows.Controls.Control> { PlayPauseButton },
							errorLogAction = Global.LogError,
							trimRange = trimRange,
							cutRanges = cutRanges,
							addInitCutSlider = addInitCutSlider
						};

						PreviewBar.InitPreviewSliders(info);

						Tuple<double, double> av = PreviewBar.GetAvaiableRange();
						if (av != null)
						{
							PreviewBar.CurrentTime = av.Item1;
						}
						RemoveAllEditsVisible = !PreviewBar.IsInInitState();
					}
					else
					{
						RemoveAllEditsVisible = false;
					}
					SetDetails();
					UpdateTrackTime();

					// Clearing the first-load flag here lets later selection changes store this
					// recording's edits.
					if (currentData.IsFirstLoadedProcess)
					{
						currentData.IsFirstLoadedProcess = false;
					}

					MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentTime);
					MediaEL.Play();
					MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentTime);
					System.Threading.Thread.Sleep(100);
					MediaEL.Pause();
				}
			}
			catch (Exception ex)
			{
				Global.LogError("MediaEL_MediaOpened occured error: " + ex.Message + ", " + ex.InnerException?.Message + ", " + ex.StackTrace);
			}
		}

		/// <summary>
		/// At the end of the media the player is paused, the playhead returns to the trim start and
		/// the button shows play again.
		/// </summary>
		private void MediaEL_MediaEnded(object sender, RoutedEventArgs e)
		{
			SetMediaStatus(MediaStatus.Stopped);
			// clear current time
			PreviewBar.CurrentTime = PreviewBar.StartTime;
			MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.StartTime);
			//还原stop的暂停图片
			PlayPauseButton.IsChecked = false;
		}

		/// <summary>
		/// Logs the failure together with the source and shows a message; errors while doing so are
		/// only logged.
		/// </summary>
		private void MediaEL_MediaFailed(object sender, ExceptionRoutedEventArgs e)
		{
			try
			{
				app.m_logger.Log(psy.Severity.Error, e.ErrorException.Message + " " + MediaEL.Source);

				CommonErrorMessageBox msgBox = new CommonErrorMessageBox(LocalText.Lang.OpenRecordingFail,
						LocalText.Lang.OpenRecordingFailMsg,
						isShowCancelButton: true, messageType: CommonErrorMessageBox.ButtonMessageType.None);
				msgBox.ShowDialog();
			}
			catch (Exception ex)
			{
				app.m_logger.Log(psy.Severity.Error, ex.Message);
			}
		}

		/// <summary>
		/// Runs once per frame while not dragging. While playing, a playhead inside a cut jumps
		/// past it, or stops at the cut start when the cut reaches the trim end, and reaching the
		/// trim end stops play. Otherwise, before the one-second mark the player position is
		/// stepped by one interval by hand; from then on the player's own position is used, and
		/// PreviewBar is set to that position.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			if (!IsDragging)
			{
				if (PlayPauseButton.IsChecked.HasValue && PlayPauseButton.IsChecked.Value)
				{
					bool updateCurrentFrame = false;
					Tuple<double, double> cutRange = null;
					if (PreviewBar.IsInsideCutRange(PreviewBar.CurrentTime, out cutRange) && cutRange != null)
					{
						updateCurrentFrame = true;
						if (cutRange.Item2 < PreviewBar.EndTime)
						{
							PreviewBar.CurrentTime = cutRange.Item2;
							MediaEL.Position = TimeSpan.FromSeconds(cutRange.Item2);
							SetMediaStatus(MediaStatus.Playing, false);
						}
						else
						{
							//play to end
							PlayPauseButton.IsChecked = false;
							MediaEL.Position = TimeSpan.FromSeconds(cutRange.Item1);
							SetMediaStatus(MediaStatus.Stopped, false);
						}
					}

					if (MediaEL.Position.TotalSeconds >= PreviewBar.EndTime)
					{
						PlayPauseButton.IsChecked = false;
						SetMediaStatus(MediaStatus.Stopped, false);
					}

					if (!updateCurrentFrame)
					{
						// sync frame
						double time = PreviewBar.CurrentTime + dispatcherTimer.Interval.TotalSeconds;
						// Example: at 0.5 s with a 33 ms interval the position is set to about
						// 0.533 s, while at 1.2 s the player's position is taken as is.
						if (time >= 1)
						{
							time = MediaEL.Position.TotalSeconds;
						}
						else
						{
							MediaEL.Position = TimeSpan.FromSeconds(time);
						}

						// check if time is in cut part, move to end part of cut if yes
						Tuple<double, double> timeCutRange;
						if (PreviewBar.IsInsideCutRange(time, out timeCutRange) && timeCutRange != null)
						{
							time = timeCutRange.Item1;
						}
						PreviewBar.CurrentTime = MediaEL.Position.TotalSeconds;
					}
				}
				// The length text is refreshed on every tick, also while paused.
				UpdateTrackTime();
			}
		}

		/// <summary>
		/// True when this code, not the user, muted the player; it starts as true.
		/// </summary>
		private bool isDidMuted = true;
		/// <summary>
		/// Seeks to the clicked point on the playhead slider, pausing first. The click x is
		/// stretched past a 7-unit margin on each side, so on a 214-wide slider x 7 maps to 0 and x
		/// 207 to 214, and the result is scaled to seconds by Maximum over width. Clicks outside
		/// the trim range or the track are ignored; otherwise the player plays for 100 ms and
		/// pauses to show the frame.
		/// </summary>
		private void Seek(object sender, MouseButtonEventArgs e)
		{
			if (PlayPauseButton.IsChecked.HasValue && PlayPauseButton.IsChecked.Value)
			{
				// pause it
				PlayPauseButton.IsChecked = false;
				SetMediaStatus(MediaStatus.Stopped, true);
			}

			// query the current position via the mouse position 
			var xx = e.GetPosition(PreviewBar.CurrentThumb);
			double mX = xx.X;
			var track = PreviewBar.CurrentThumb.Template.FindName("PART_Track", PreviewBar.CurrentThumb) as Track;
			Thumb _dragThumb = track.Thumb;
			double trackWidth = _dragThumb.ActualWidth;

			mX = PreviewBar.CurrentThumb.ActualWidth / (PreviewBar.CurrentThumb.ActualWidth - 14) * (mX - 7);
			var destinationVal = mX * (PreviewBar.CurrentThumb.Maximum / PreviewBar.CurrentThumb.ActualWidth);
			if (destinationVal < PreviewBar.StartTime || destinationVal > PreviewBar.EndTime)
			{
				return;
			}
			double percent = destinationVal / PreviewBar.Maximum;
			if (percent < 0 || percent > 1)
			{
				// invalid seek request
				return;
			}

			PreviewBar.CurrentTime = destinationVal;
			MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentTime);
			MediaEL.Play();
			System.Threading.Thread.Sleep(100);
			SetMediaStatus(MediaStatus.Stopped, true);

			UpdateTrackTime();

		}

		/// <summary>
		/// Starting a drag shows the frame at the playhead, sets IsDragging so timer ticks leave
		/// the playhead alone, mutes the player and pauses play if it was running.
		/// </summary>
		private void ScrubBegin(object sender, DragStartedEventArgs e)
		{
			MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentTime);
			MediaEL.Play();
			System.Threading.Thread.Sleep(100);
			SetMediaStatus(MediaStatus.Stopped, false, true);
			IsDragging = true;

			if (!MediaEL.IsMuted)
			{
				MediaEL.IsMuted = true;
				isDidMuted = true;
			}

			if (PlayPauseButton.IsChecked.HasValue && PlayPauseButton.IsChecked.Value)
			{
				// pause it
				PlayPauseButton.IsChecked = false;
				SetMediaStatus(MediaStatus.Stopped, false, true);
			}
		}

		/// <summary>
		/// Ending a drag syncs the player to the final playhead, then stores the edits and
		/// refreshes the size and time estimates.
		/// </summary>
		private void ScrubEnd(object sender, DragCompletedEventArgs e)
		{
			IsDragging = false;
			MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentTime);
			UpdateCurrentEditData();
			SetDetails();
		}

		/// <summary>
		/// Keeps the dragged playhead inside the trim range and shows the frame under it with a
		/// brief play and pause.
		/// </summary>
		private void ScrubUpdate(object sender, DragDeltaEventArgs e)
		{
			if (PreviewBar.CurrentTime < PreviewBar.StartTime)
			{
				PreviewBar.CurrentTime = PreviewBar.StartTime;
			}
			else if (PreviewBar.CurrentTime >= PreviewBar.EndTime)
			{
				PreviewBar.CurrentTime = PreviewBar.EndTime;
			}
			else
			{
				UpdateTrackTime();
			}
			// sync media
			MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentTime);
			MediaEL.Play();
			System.Threading.Thread.Sleep(1);
			SetMediaStatus(MediaStatus.Stopped);

		}

		private void OnSetAddCutSliderVisible(object sender, BooleanEventArgs e)
		{
			AddCutSliderVisible = e.Value;
		}

		private void OnSetRemoveAllEditsVisible(object sender, BooleanEventArgs e)
		{
			RemoveAllEditsVisible = e.Value;
		}

		/// <summary>
		/// TrimLeft and TrimRight move the playhead and player to the trim edge being set and
		/// refresh the estimates; without a loaded video they do nothing.
		/// </summary>
		private void TrimLeft(object sender, RoutedEventArgs e)
		{
			if (MediaEL.Source == null)
			{
				return;
			}

			PreviewBar.CurrentTime = PreviewBar.CurrentStartTime;
			MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentStartTime);
			MediaEL.Play();
			System.Threading.Thread.Sleep(1);
			SetMediaStatus(MediaStatus.Stopped, false, true);
			SetDetails();
			UpdateTrackTime();
		}

		private void TrimRight(object sender, RoutedEventArgs e)
		{
			if (MediaEL.Source == null)
			{
				return;
			}

			PreviewBar.CurrentTime = PreviewBar.CurrentEndTime;
			MediaEL.Position = TimeSpan.FromSeconds(PreviewBar.CurrentEndTime);
			MediaEL.Play();
			System.Threading.Thread.Sleep(1);
			SetMediaStatus(MediaStatus.Stopped, false, true);
			SetDetails();
			UpdateTrackTime();
		}

		/// <summary>
		/// Shows the length kept by the trim handles, without subtracting cuts. Hours appear only
		/// when the full video lasts an hour or more: an untrimmed 3,700 s video shows 01:01:40, a
		/// 90 s one shows 01:30.
		/// </summary>
		private void UpdateTrackTime()
		{
			TimeSpan runSecond = TimeSpan.FromSeconds(Math.Max(PreviewBar.EndTime - PreviewBar.StartTime, 0));
			TimeSpan durationSecond = TimeSpan.FromSeconds(Math.Max(PreviewBar.Maximum, 0));
			string displayTime = string.Empty;

			if (durationSecond.Hours > 0)
			{
				displayTime = "" + String.Format("{0:D2}:{1:D2}:{2:D2}", runSecond.Hours, runSecond.Minutes, runSecond.Seconds);
			}
			else
			{
				displayTime = "" + String.Format("{0:D2}:{1:D2}", runSecond.Minutes, runSecond.Seconds);
			}

			TimeTracker = displayTime;
		}

		/// <summary>
		/// Estimates output size and transfer time from the kept duration after trims and cuts. The
		/// displayed size uses whole seconds, while currentFileSize keeps the fraction for
		/// Save_Work: a 100 MiB file of 200 s with 50.7 s kept shows 25 MB. For time, 150 s gives 3
		/// minutes, 60 s gives 1 minute, 45 s gives under a minute, and 2 s, under 2 s and 0 s each
		/// get their own text.
		/// </summary>
		private void SetDetails()
		{
			var previewDuration = PreviewBar.GetApplyDurationSeconds();
			double appliedPreviewDuration = Math.Max(previewDuration, 0);
			double currentVideoFileSize = (int)(appliedPreviewDuration) * currentVideoSize / PreviewBar.CurrentThumb.Maximum;
			currentFileSize = appliedPreviewDuration * currentVideoSize / PreviewBar.CurrentThumb.Maximum;
			int fileSizeMB = (int)(Math.Ceiling(currentVideoFileSize / 1024 / 1024));
			if (fileSizeMB > 0)
			{
				FileSize = fileSizeMB + " MB";
			}
			else
			{
				FileSize = "< 1 MB";
			}

			//预计时间
			double totalMinutesNum = ((int)appliedPreviewDuration) / 60.0;
			if (totalMinutesNum > 1)
			{
				UploadTime = (int)(Math.Ceiling(totalMinutesNum)) + " " + LocalText.Lang.MinutesText;
			}
			else if (totalMinutesNum == 1)
			{
				UploadTime = "1 " + LocalText.Lang.MinuteText;
			}
			else if (appliedPreviewDuration > 2)
			{
				UploadTime = "< 1 " + LocalText.Lang.MinuteText;
			}
			else if (appliedPreviewDuration == 2)
			{
				UploadTime = "2 " + LocalText.Lang.SecondsText;
			}
			else if (appliedPreviewDuration > 0)
			{
				UploadTime = "< 2 " + LocalText.Lang.SecondsText;
			}
			else
			{
				UploadTime = "0 " + LocalText.Lang.SecondText;
			}
		}
		/// <summary>
		/// Re-posts itself to the UI thread if needed and shows a modal error box with an OK
		/// button.
		/// </summary>
		private void ShowErrorDialog(string msgTitle, string msgDetail)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => ShowErrorDialog(msgTitle, msgDetail)));
				return;
			}

			CommonErrorMessageBox msgBox = new CommonErrorMessageBox(msgTitle,
					msgDetail, isShowCancelButton: true, messageType: CommonErrorMessageBox.ButtonMessageType.None);
			msgBox.yesBtn.Text = LocalText.Lang.OKTest;
			msgBox.ShowDialog();
		}
		#endregion Media Element

		
		/// <summary>
		/// Subscribes to global events, centres the window on the monitor under the mouse, hooks
		/// the window procedure and switches this window to software rendering. Screen units are
		/// divided by the DPI scale, floored at 1: a 1920-pixel work area at scale 1.5 is 1280
		/// units, so a 1000-unit window lands 140 units from its left edge.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Global.Subscribe(OnSubscribeGlobalEvent);

			System.Windows.Forms.Screen current = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Control.MousePosition);
			app.GetTransformMatrix(this);
			double dpiX = app.CurrentMatrix.M11;
			if (dpiX < 1) dpiX = 1;
			this.Left = current.WorkingArea.Left / dpiX + ((current.WorkingArea.Width / dpiX) - this.Width) / 2;
			this.Top = current.WorkingArea.Top / dpiX + ((current.WorkingArea.Height / dpiX) - this.Height) / 2;

			HwndSource hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			hwndSource.AddHook(WndProc);

			HwndSource hwndSource2;
			if ((hwndSource2 = (PresentationSource.FromVisual(this) as HwndSource)) != null && hwndSource2.CompositionTarget != null)
			{
				hwndSource2.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
			}
		}

		#region Top bar

		/// <summary>
		/// Dragging the header is the way the window moves, since WndProc blocks moves made without
		/// the left button held.
		/// </summary>
		private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void MinimizeButton_Click(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					Close();
				}));
				return;
			}
			Close();
		}

		/// <summary>
		/// Stores the open recording's edits, then asks before closing while an upload or save
		/// runs: declining cancels the close, confirming starts CancelWorker. The application's
		/// preview reference is cleared whenever the close goes ahead, the camera-view toggle is
		/// released when this window was opened from it, and for two encoder type values UE
		/// checking is switched back on.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// save edit datas

			UpdateCurrentEditData();
			SaveCurrentEditData();

			if (!uploadWorker.CancellationPending && uploadWorker.IsBusy)
			{
				// stop uploading
				Window mainWindow;
				// The confirmation box is owned by the control panel unless that panel is closing,
				// in which case this window owns it.
				if (_panel != null && !_panel._closing)
				{
					mainWindow = _panel;
				}
				else
				{
					mainWindow = this;
				}
				FlatMessageBox msgBox = new FlatMessageBox(mainWindow, "#B48186", "#B42C39", "Upload Stop Confirmation", "Are you sure you would like to stop uploading?", FlatMessageBox.MessageType.Alert);
				bool? result = msgBox.ShowDialog();

				if (result == true)
				{
					if (!CancelWorker.IsBusy)
					{
						// 取消上传
						CancelWorker.RunWorkerAsync(false);
					}
					app.m_previewPanel = null;
				}
				else
				{
					e.Cancel = true;
				}
			}
			else if (!saveWorker.CancellationPending && saveWorker.IsBusy)
			{
				// stop saving
				CommonErrorMessageBox msgBox = new CommonErrorMessageBox(LocalText.Lang.StopSavingConfirmation, LocalText.Lang.MsgStopSaving, isShowCancelButton: false, messageType: CommonErrorMessageBox.ButtonMessageType.None)
				{
					Title = LocalText.Lang.StopSavingConfirmation
				};
				bool? result = msgBox.ShowDialog();
				if (result == true)
				{
					if (!CancelWorker.IsBusy)
					{
						// 取消保存
						CancelWorker.RunWorkerAsync(false);
					}
					app.m_previewPanel = null;
				}
				else
				{
					e.Cancel = true;
				}
			}
			else
			{
				app.m_previewPanel = null;
			}
			if ((app.m_newControlPanel != null) && !app.m_newControlPanel._closing)
			{
				if ((_wasShowingUE) && (app.m_newControlPanel.CameraStarted))
				{
					if (!App.StopCam)
					{
						app.m_newControlPanel.ToggleUeBtnChecked = false;
					}
				}
			}
			if (app.m_nxLiveController != null)
			{
				uint vetValue = app.m_nxLiveController.GetVideoEncoderType();
				if ((4u == vetValue) ||
					(2u == vetValue))
				{
					app.MonitorPersona = true;
					if (app.m_liveController != null)
					{
						app.m_liveController.SetCheckingUE(true);
					}
				}
			}
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			SizeWindowToScreen();
		}

		/// <summary>
		/// Fits the preview area to the work-area width, capped at 1312, keeping the 1312:734
		/// shape: a 1024-wide work area gives 1024 by about 573.
		/// </summary>
		private void SizeWindowToScreen()
		{
			double screenWidth = SystemParameters.WorkArea.Width;
			if (screenWidth > 1312)
				screenWidth = 1312;

			this.PreviewViewbox.Width = screenWidth;
			this.PreviewViewbox.Height = screenWidth * 734 / 1312;
		}

		/// <summary>
		/// For each WM_WINDOWPOSCHANGING sent while the left button is up, SWP_NOMOVE is added to
		/// the structure in place, so the position is kept while size and z-order changes still
		/// pass.
		/// </summary>
		private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
			case 0x0046: // WM_WINDOWPOSCHANGING
				if (Mouse.LeftButton != MouseButtonState.Pressed)
				{
					WINDOWPOS wp = (WINDOWPOS)Marshal.PtrToStructure(
						lParam, typeof(WINDOWPOS));
					wp.flags = wp.flags | 0x0002u; // SWP_NOMOVE
					Marshal.StructureToPtr(wp, lParam, false);
				}
				break;
			}

			return IntPtr.Zero;
		}

		private void Window_Activated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Clicking elsewhere in the window commits a title being edited; when it is rejected the
		/// click is marked handled.
		/// </summary>
		private async void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var saveResult = await SaveVideoTitle();
			if (!saveResult)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Removes the subscription made in Window_Loaded.
		/// </summary>
		private void window_Unloaded(object sender, RoutedEventArgs e)
		{
			Global.UnSubscribe(OnSubscribeGlobalEvent);
		}

		/// <summary>
		/// Reacts to global events. SyncRecordingsCommand reconciles the list with the latest Drive
		/// sync result on a pool thread; the loading and sync commands show or hide a row's spinner
		/// and refresh its sync icons; RecoverRecordingItems adds rows for restored recordings.
		/// Exceptions on this thread are logged, while those inside the pool task are not caught
		/// here.
		/// </summary>
		private void OnSubscribeGlobalEvent(GlobalEventArgs args)
		{
			try
			{
				if (args != null)
				{
					if (args.CommandType == EnumCommandType.SyncRecordingsCommand)
					{
						// When Drive data cannot be synced, only the selection, the empty-list
						// dialog and the loading view are settled.
						if (!Global.canSyncDriveData)
						{
							this.Dispatcher.Invoke(new Action(() =>
							{
								if (TakeSelector.Count != 0 && TakeSelectorView.SelectedIndex == -1)
								{
									((CustomListBoxItem)TakeSelector[0]).IsSelected = true;
									TakeSelectorView.SelectedIndex = 0;
									TakeSelector_SelectionChanged(TakeSelectorView, null);
								}
								ResetTakeSelector();
								loadingView.Visibility = Visibility.Collapsed;
								if (TakeSelector.Count != 0)
								{
									if (emptyConfirmInfo != null && emptyConfirmInfo.IsVisible)
									{
										emptyConfirmInfo.Close();
									}
								}
							}));
							return;
						}

						// Runs on a pool thread and touches controls only through
						// Dispatcher.Invoke. Order: reload data, leave a focused title edit and
						// reload the selection, restore trashed recordings still on Drive, add
						// rows for waiting downloads, trash and remove what the result lists, drop
						// their rows and files, update sync icons and titles, then settle the
						// selection.
						Task.Run(async () =>
						{
							recordingDatas = Launcher.Manager.RecordingDatasManager.GetRecordingDatas();
							this.Dispatcher.Invoke(new Action(() =>
							{
								if (EditVideoTitle.Visibility == Visibility.Visible && EditVideoTitle.IsFocused)
								{
									StopEditing();
									TakeSelector_SelectionChanged(TakeSelectorView, null);
								}
							}));
							foreach (var syncItem in DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo)
							{
								// A trashed local recording whose synced item is still on Drive is
								// restored and given rows again.
								if (DriveSyncTrigger.Instance.ItemInDrive(syncItem))
								{
									var trashJob = recordingDatas.FirstOrDefault(p => p.LocalItemID == syncItem.LocalItemID);
									if (trashJob != null && trashJob.IsTrash)
									{
										Launcher.Manager.RecordingDatasManager.RecoverByData(trashJob);

										this.Dispatcher.Invoke(new Action(() =>
										{
											var cla = JobToListBoxItem(trashJob);
											cla.OnDeleteClick += recording_OnDeleteClick;
											cla.OnCheckboxClick += toggleCheckboxButton_Click;

											var cla_title = JobToListBoxItemTitle(trashJob);

											TakeSelector.Add(cla);
											TakeSelector.Add(cla_title);
										}));
									}
								}
							}
							if (DriveSyncTrigger.Instance.SyncRecordingsResult != null)
							{
								List<Launcher.Manager.RecordingData> waitingDownloadingItems = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems;
								foreach (var recordingItem in waitingDownloadingItems)
								{
									{
										// A waiting download that already has a row only gets its
										// title refreshed; otherwise its thumbnail is downloaded
										// and the row pair is added from the download's callback.
										CustomListBoxItemTitle titleControl = null;
										this.Dispatcher.Invoke(new Action(() =>
										{
											titleControl = GetCustomListBoxItemTitle(recordingItem.Id.ToString());
											if (titleControl != null)
											{
												titleControl.Title = GetJobTitle(recordingItem.Title);
												TakeSelector_SelectionChanged(TakeSelectorView, null);
											}
										}));
										if (titleControl != null)
										{
											continue;
										}
									}

									var thumbnailItem = DriveSyncTrigger.Instance.GetDriveThumbnailItem(recordingItem);
									if (thumbnailItem != null)
									{
										{
											await Studio.Common.WebDAVClient.WebdavLib.Instance.Download(thumbnailItem.Href, recordingItem.ThumbnailFile, true, () =>
											{
												{
													this.Dispatcher.Invoke(new Action(() =>
													{
														var cla = JobToListBoxItem(recordingItem);
														cla.OnDeleteClick += recording_OnDeleteClick;
														cla.OnCheckboxClick += toggleCheckboxButton_Click;

														var cla_title = JobToListBoxItemTitle(recordingItem);

														TakeSelector.Add(cla);
														TakeSelector.Add(cla_title);
													}));
												}
											});
										}
									}

									// The preview image is fetched as well when the recording has
									// a local path for it; no row changes follow.
									var previewThumbnailItem = DriveSyncTrigger.Instance.GetDrivePreviewThumbnailItem(recordingItem);
									if (previewThumbnailItem != null && recordingItem.PreviewThumbnailFile != null)
									{
										await Studio.Common.WebDAVClient.WebdavLib.Instance.Download(previewThumbnailItem.Href, recordingItem.PreviewThumbnailFile, true, () =>
										{
										});
									}
								}
								// Ids listed for trash are deleted in the manager unless already
								// trashed; ids listed for removal leave the sync list, and their
								// video, thumbnail and preview paths are collected for deletion.
								List<string> needTrashItems = DriveSyncTrigger.Instance.SyncRecordingsResult.NeedTrashItems;
								foreach (var id in needTrashItems)
								{
									var removeItem = recordingDatas.FirstOrDefault(p => p.Id.ToString() == id);
									if (removeItem != null && !removeItem.IsTrash)
									{
										Launcher.Manager.RecordingDatasManager.DeleteById(removeItem.Id);
									}
								}

								List<string> removeFileList = new List<string>();
								List<string> needRemoveItems = DriveSyncTrigger.Instance.SyncRecordingsResult.NeedRemovedItems;
								foreach (var id in needRemoveItems)
								{
									var removeItem = recordingDatas.FirstOrDefault(p => p.Id.ToString() == id);
									if (removeItem != null)
									{
										DriveCacheInfoManager.Instance.RemoveFromSyncList(removeItem.Id.ToString());
										removeFileList.Add(removeItem.FilePath);
										removeFileList.Add(removeItem.ThumbnailFile);
										removeFileList.Add(removeItem.PreviewThumbnailFile);
									}
								}

								this.Dispatcher.Invoke(new Action(() =>
								{
									int count = TakeSelector.Count;
									// Walks backwards so removals do not shift rows still to
									// visit: for a title row at i both it and its thumbnail at i-1
									// are removed and the loop goes on at i-2. A pair is dropped
									// when the result lists its Id, or when the Id matches neither
									// a local nor a waiting recording by LocalItemID.
									for (int i = count - 1; i >= 0; i--)
									{
										var clbi_title = TakeSelector[i] as CustomListBoxItemTitle;
										if (clbi_title != null)
										{
											string jobId = clbi_title.Name.Replace("video_title_item_", "");
											var removedItem = recordingDatas.FirstOrDefault(p => p.LocalItemID == jobId);
											var removing = waitingDownloadingItems.FirstOrDefault(p => p.LocalItemID == jobId);
											bool removed = removedItem == null && removing == null;

											if (needRemoveItems.Contains(jobId) || needTrashItems.Contains(jobId) || removed)
											{
												if (TakeSelector.Count > 1)
												{
													TakeSelector.RemoveAt(i--);
													TakeSelector.RemoveAt(i);
												}
											}
										}
									}
								}));
								// Files are deleted only after their rows have left the list.
								foreach (var file in removeFileList)
								{
									File.Delete(file);
								}
								removeFileList = null;

								// Each title row's sync icon follows the result's status map. A
								// synced row whose Drive folder name, minus its _Id suffix, gives
								// a different title is renamed in the list and in storage, and the
								// selection is reloaded; for Id 42 the folder Demo_42 gives Demo.
								Dictionary<string, Studio.Models.Drive.EnumSyncItemStatus> dicSyncItemsStatus = DriveSyncTrigger.Instance.SyncRecordingsResult.DicSyncItemsStatus;
								this.Dispatcher.Invoke(new Action(() =>
								{
									foreach (var clbi in TakeSelector)
									{
										var clbi_title = clbi as CustomListBoxItemTitle;
										if (clbi_title != null)
										{
											string jobId = clbi_title.Name.Replace("video_title_item_", "");
											if (dicSyncItemsStatus.ContainsKey(jobId))
											{
												UpdateListBoxItemSyncStatus(clbi_title, dicSyncItemsStatus[jobId]);
											}

											var syncItem = DriveCacheInfoManager.Instance.CacheInfo.SyncItemsInfo.FirstOrDefault(p => p.LocalItemID == jobId);
											if (syncItem != null)
											{
												var newTitle = GetJobTitle(syncItem.DisplayName.Replace("_" + jobId, ""));
												if (newTitle != clbi_title.Title)
												{
													clbi_title.Title = GetJobTitle(newTitle);
													long longJobId;
													if (long.TryParse(jobId, out longJobId))
													{
														Launcher.Manager.RecordingDatasManager.SetTitleById(newTitle, longJobId);
													}
													TakeSelector_SelectionChanged(TakeSelectorView, null);
												}
											}
										}
									}
								}));
							}
							// Last step on the UI thread: a selected waiting download with a
							// preview file on disk gets that image, then a selection is forced,
							// the list state refreshed, the loading view hidden and an open
							// empty-list dialog closed.
							this.Dispatcher.Invoke(new Action(() =>
							{
								if (TakeSelector.Count != 0)
								{
									try
									{
										//load all the uploaded thumbnail
										CustomListBoxItem currItem = TakeSelectorView.SelectedItem as CustomListBoxItem;
										if (currItem != null)
										{
											var waitingDownloadItems = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems;
											Launcher.Manager.RecordingData currData = waitingDownloadItems.Find(p => p.Id == currItem.Id);
											if (currData != null && File.Exists(currData.PreviewThumbnailFile))
											{
												var previewThumbnailBitmap = new BitmapImage();
												previewThumbnailBitmap.BeginInit();
												previewThumbnailBitmap.UriSource = new Uri(currData.PreviewThumbnailFile);
												previewThumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
												previewThumbnailBitmap.EndInit();
												PreviewThumbnailImage = previewThumbnailBitmap;
											}
										}
									}
									catch(Exception error)
									{
										Global.LogError("OnSubscribeGlobalEvent load preview thumbnail error: "+error);
                                    }
								}
								if (TakeSelector.Count != 0 && TakeSelectorView.SelectedIndex == -1)
								{
									((CustomListBoxItem)TakeSelector[0]).IsSelected = true;
									TakeSelectorView.SelectedIndex = 0;
									TakeSelector_SelectionChanged(TakeSelectorView, null);
								}
								ResetTakeSelector();
								loadingView.Visibility = Visibility.Collapsed;
								if (TakeSelector.Count != 0)
								{
									if (emptyConfirmInfo != null && emptyConfirmInfo.IsVisible)
									{
										emptyConfirmInfo.Close();
									}
								}
							}));
						});
					}
					else if (args.CommandType == EnumCommandType.ShowLoadingForRecording)
					{
						// ShowLoadingForRecording and StartSyncDriveItem both show the row's
						// spinner; the event parameter is the recording Id.
						this.Dispatcher.Invoke(new Action(() =>
						{
							if (args.Parameters != null)
							{
								CustomListBoxItemTitle titleControl = GetCustomListBoxItemTitle(args.Parameters.ToString());
								if (titleControl != null)
								{
									titleControl.LoadingStatusVisiblity = Visibility.Visible;
								}
							}
						}));
					}
					else if (args.CommandType == EnumCommandType.HideLoadingForRecording)
					{
						// Hiding the spinner also refreshes the sync icons from the recording's
						// status when Drive is enabled, looking in the local list and then the
						// waiting-download list.
						this.Dispatcher.Invoke(new Action(() =>
						{
							if (args.Parameters != null)
							{
								CustomListBoxItemTitle titleControl = GetCustomListBoxItemTitle(args.Parameters.ToString());
								if (titleControl != null)
								{
									titleControl.LoadingStatusVisiblity = Visibility.Collapsed;
									if (Global.EnableDriveFeature)
									{
										Launcher.Manager.RecordingData recordingData = recordingDatas.FirstOrDefault(p => p.Id.ToString() == args.Parameters.ToString());
										if (recordingData == null)
										{
											List<Launcher.Manager.RecordingData> waitingDownloadItems = DriveSyncTrigger.Instance.SyncRecordingsResult.WaitingDownloadItems;
											recordingData = waitingDownloadItems.FirstOrDefault(p => p.Id.ToString() == args.Parameters.ToString());
										}
										if (recordingData != null)
										{
											UpdateListBoxItemSyncStatus(titleControl, recordingData.SyncItemStatus);
										}
									}
								}
							}
						}));
					}
					else if (args.CommandType == EnumCommandType.StartSyncDriveItem)
					{
						this.Dispatcher.Invoke(new Action(() =>
						{
							if (args.Parameters != null)
							{
								CustomListBoxItemTitle titleControl = GetCustomListBoxItemTitle(args.Parameters.ToString());
								if (titleControl != null)
								{
									titleControl.LoadingStatusVisiblity = Visibility.Visible;
								}
							}
						}));
					}
					else if (args.CommandType == EnumCommandType.FinishSyncDriveItem)
					{
						// A finished sync marks both the row and the local recording as synced.
						this.Dispatcher.Invoke(new Action(() =>
						{
							if (args.Parameters != null)
							{
								CustomListBoxItemTitle titleControl = GetCustomListBoxItemTitle(args.Parameters.ToString());
								if (titleControl != null)
								{
									titleControl.LoadingStatusVisiblity = Visibility.Collapsed;
									UpdateListBoxItemSyncStatus(titleControl, Studio.Models.Drive.EnumSyncItemStatus.Sync);

									Launcher.Manager.RecordingData recordingData = recordingDatas.FirstOrDefault(p => p.Id.ToString() == args.Parameters.ToString());
									if (recordingData != null)
									{
										recordingData.SyncItemStatus = Studio.Models.Drive.EnumSyncItemStatus.Sync;
									}
								}
							}
						}));
					}
					else if (args.CommandType == EnumCommandType.SyncDriveItemFailed)
					{
						this.Dispatcher.Invoke(new Action(() =>
						{
							if (args.Parameters != null)
							{
								CustomListBoxItemTitle titleControl = GetCustomListBoxItemTitle(args.Parameters.ToString());
								if (titleControl != null)
								{
									titleControl.LoadingStatusVisiblity = Visibility.Collapsed;
									Launcher.Manager.RecordingData recordingData = recordingDatas.FirstOrDefault(p => p.Id.ToString() == args.Parameters.ToString());
									if (recordingData != null)
									{
										UpdateListBoxItemSyncStatus(titleControl, recordingData.SyncItemStatus);
									}
								}
							}
						}));
					}
					else if (args.CommandType == EnumCommandType.RecoverRecordingItems)
					{
						// Recovered recordings that already have a row only get their titles
						// refreshed; the rest get a new row pair appended.
						var recoveredDataItems = args.Parameters as List<Launcher.Manager.RecordingData>;
						if (recoveredDataItems != null)
						{
							foreach (var recordingItem in recoveredDataItems)
							{
								{
									CustomListBoxItemTitle titleControl = null;
									this.Dispatcher.Invoke(new Action(() =>
									{
										titleControl = GetCustomListBoxItemTitle(recordingItem.Id.ToString());
										if (titleControl != null)
										{
											titleControl.Title = GetJobTitle(recordingItem.Title);
											TakeSelector_SelectionChanged(TakeSelectorView, null);
										}
									}));
									if (titleControl != null)
									{
										continue;
									}
								}

								this.Dispatcher.Invoke(new Action(() =>
								{
									var cla = JobToListBoxItem(recordingItem);
									cla.OnDeleteClick += recording_OnDeleteClick;
									cla.OnCheckboxClick += toggleCheckboxButton_Click;

									var cla_title = JobToListBoxItemTitle(recordingItem);

									TakeSelector.Add(cla);
									TakeSelector.Add(cla_title);
								}));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Global.LogError("OnSubscribeGlobalEvent error: " + ex);
			}
		}

		/// <summary>
		/// Starts preview image generation for a video and returns the path it will be written to,
		/// or null if starting fails. A background thread checks once a second until the manager's
		/// status for that path is 2, then loads the image from _previewThumbnailImagePath and
		/// stops, or stops at once if the file is absent. If no file exists afterwards, generation
		/// is started again by a recursive call.
		/// </summary>
		private string LoadPreviewThumnailImageProcess(string inputPath)
		{
			string outputPath = _recordManager.GetPreviewThumbnailPath(inputPath);
			try
			{
				outputPath = _recordManager.GeneratePreviewThumbnailByPlayer(inputPath);

				var job = new Thread(() =>
				{
					while (true)
					{
						bool bindSuccess = false;
						if (_recordManager.GeneratingPreviewStatusList.ContainsKey(outputPath) && _recordManager.GeneratingPreviewStatusList[outputPath] == 2)
						{
							if (File.Exists(outputPath))
							{
								// Invoke is synchronous, so bindSuccess set inside it is visible
								// right after.
								this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
								{
									// 写preview截图
									try
									{
										var previewThumbnailBitmap = new BitmapImage();
										previewThumbnailBitmap.BeginInit();
										previewThumbnailBitmap.UriSource = new Uri(_previewThumbnailImagePath);
										previewThumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
										previewThumbnailBitmap.EndInit();
										PreviewThumbnailImage = previewThumbnailBitmap;
										bindSuccess = true;
									}
									catch (Exception ex)
									{
										Global.LogError("LoadPreviewThumnailImage: Can't set preview thumbnail image: " + ex.StackTrace);
									}
								}));
								if (bindSuccess)
								{
									break;
								}
							}
							else
							{
								break;
							}
						}
						Thread.Sleep(1000);
					}

					// 没有手动保存的preview就使用会保存到临时文件夹里的
					if (!File.Exists(outputPath))
					{
						LoadPreviewThumnailImageProcess(inputPath);
					}
				})
				{ IsBackground = true };
				job.Start();
			}
			catch (Exception ex)
			{
				Global.LogError("LoadPreviewThumnailImageProcess fail: " + ex.StackTrace);
				outputPath = null;
			}
			return outputPath;
		}

		/// <summary>
		/// Chooses the preview image for a recording: its stored preview file, else the manager's
		/// generated path, else the loading image while generation starts. A background thread then
		/// waits up to 30 s in 1 s steps for the file, shows it and uploads it to Drive, and if
		/// still missing waits up to 200 s more the same way. Any exception here clears the image.
		/// </summary>
		private void LoadPreviewThumnailImage(Launcher.Manager.RecordingData data)
		{
			try
			{
				if (data == null)
				{
					return;
				}
				var recordID = data.Id;
				PreviewThumbnailImage = null;
				string generatedPreviewThumbnailFilePath = _recordManager.GetPreviewThumbnailPath(data.FilePath);

				_previewThumbnailImagePath = data.PreviewThumbnailFile;

				if (!File.Exists(_previewThumbnailImagePath))
				{
					_previewThumbnailImagePath = generatedPreviewThumbnailFilePath;

					//may be preview has running by background
					if (File.Exists(_previewThumbnailImagePath))
					{
						// A generated file found at the manager's path is recorded on the
						// recording for later loads.
						data.PreviewThumbnailFile = _previewThumbnailImagePath;
					}
				}

				if (!File.Exists(_previewThumbnailImagePath))
				{
					//set a default screenshot
					var previewThumbnailBitmap = new BitmapImage();
					previewThumbnailBitmap.BeginInit();
					previewThumbnailBitmap.UriSource = new Uri("pack://application:,,,/LiveResources;component/Assets/Preview/loading_preview.png");
					previewThumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
					previewThumbnailBitmap.EndInit();
					PreviewThumbnailImage = previewThumbnailBitmap;

					// Without a source video nothing can be generated, so the loading image stays.
					if (!File.Exists(data.FilePath))
					{
						return;
					}

					Global.LogInfo("LoadPreviewThumnailImage: Preview thumbnail image not exists, generating preview thumbnail image: " + data.PreviewThumbnailFile);
					_previewThumbnailImagePath = LoadPreviewThumnailImageProcess(data.FilePath);
					data.PreviewThumbnailFile = _previewThumbnailImagePath;
					Global.LogInfo("LoadPreviewThumnailImage: Preview thumbnail image not exists, generating preview thumbnail image: " + data.PreviewThumbnailFile);

					var t = new Thread(() =>
					{
						int times = 30;

						while (times > 0)
						{
							try
							{
								if (File.Exists(data.PreviewThumbnailFile))
								{
									this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
									{
										previewThumbnailBitmap = new BitmapImage();
										previewThumbnailBitmap.BeginInit();
										previewThumbnailBitmap.UriSource = new Uri(data.PreviewThumbnailFile);
										previewThumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
										previewThumbnailBitmap.EndInit();
										this.PreviewThumbnailImage = previewThumbnailBitmap;
									}));

									break;
								}
								else
								{
									Thread.Sleep(1000);
									times--;
								}
							}
							catch (Exception ex)
							{
								Global.LogError("LoadPreviewThumnailImage: Can't set preview thumbnail image: " + ex.StackTrace);
								break;
							}
						}


						if (File.Exists(data.PreviewThumbnailFile))
						{
							Task.Run(async () =>
							{
								await Launcher.Studio.ViewModels.Drive.DriveItemsSyncer.Instance.UploadPreviewThumbnailItem(recordID.ToString(), data.PreviewThumbnailFile, false);
							});
						}

						if (!File.Exists(data.PreviewThumbnailFile))
						{
							Global.LogError("LoadPreviewThumnailImage: Generating preview thumbnail image time out");

							Global.LogError("LoadPreviewThumnailImage: Try load preview thumbnail image by long loop");


							times = 200;

							while (times > 0)
							{
								if (File.Exists(data.PreviewThumbnailFile))
								{
									this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
									{
										previewThumbnailBitmap = new BitmapImage();
										previewThumbnailBitmap.BeginInit();
										previewThumbnailBitmap.UriSource = new Uri(data.PreviewThumbnailFile);
										previewThumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
										previewThumbnailBitmap.EndInit();
										this.PreviewThumbnailImage = previewThumbnailBitmap;
									}));

									break;
								}

								times--;
								Thread.Sleep(1000);
							}


							if (File.Exists(data.PreviewThumbnailFile))
							{
								Task.Run(async () =>
								{
									await Launcher.Studio.ViewModels.Drive.DriveItemsSyncer.Instance.UploadPreviewThumbnailItem(recordID.ToString(), data.PreviewThumbnailFile, false);
								});
							}

							if (!File.Exists(data.PreviewThumbnailFile))
							{
								Global.LogError("LoadPreviewThumnailImage: Generating preview thumbnail fail because of time out");
							}
						}

					})
					{ IsBackground = true };
					t.Start();
				}
				else
				{
					var previewThumbnailBitmap = new BitmapImage();
					previewThumbnailBitmap.BeginInit();
					previewThumbnailBitmap.UriSource = new Uri(_previewThumbnailImagePath);
					previewThumbnailBitmap.CacheOption = BitmapCacheOption.OnLoad;
					previewThumbnailBitmap.EndInit();
					PreviewThumbnailImage = previewThumbnailBitmap;
				}
			}
			catch (Exception ex)
			{
				Global.LogError("Can't set preview thumbnail image: " + ex.StackTrace);
				PreviewThumbnailImage = null;
			}
		}

		/// <summary>
		/// Sets the playhead thumb's status, optionally focuses it, marks it inactive when
		/// deactiveSlider is true, and pauses or plays the player to match; other statuses leave
		/// the player alone.
		/// </summary>
		private void SetMediaStatus(MediaStatus status, bool setSliderFocus = false, bool deactiveSlider = false)
		{
			PreviewBar.CurrentThumb.Status = status;

			if (setSliderFocus)
			{
				PreviewBar.CurrentThumb.Focus();
			}

			PreviewBar.CurrentThumb.IsActived = !deactiveSlider;
			switch (status)
			{
				case MediaStatus.Stopped:
					MediaEL.Pause();
					break;
				case MediaStatus.Playing:
					MediaEL.Play();
					break;
			}
		}
		#endregion Window events

		#region

		/// <summary>
		/// Each edit action on the bar stores the edits and refreshes the estimates at once, as
		/// RemoveAll_Click and OnUpdateSaveTime do too.
		/// </summary>
		private void AddCutSlider_Click(object sender, RoutedEventArgs e)
		{
			PreviewBar.AddCutSlider();
			UpdateCurrentEditData();
			SetDetails();
		}

		private void RemoveAll_Click(object sender, RoutedEventArgs e)
		{
			PreviewBar.ResetToDefaultState();
			UpdateCurrentEditData();
			SetDetails();
		}

		/// <summary>
		/// Asks before removing a cut; ReturnValue is true only when the dialog returns true, and
		/// false when it closes any other way.
		/// </summary>
		private void PreviewSliderRemoveCut_Popup(object sender, IntBooleanEventArgs args)
		{
			// 当连cut的时候，弹出一次确认删除的弹出框 pop up #1
			string normalMessage = LocalText.Lang.Recordings_BreakCutRuleActionMessage;
			CommonErrorMessageBox msgBox = new CommonErrorMessageBox(string.Empty,
					normalMessage,
					isShowCancelButton: false, messageType: CommonErrorMessageBox.ButtonMessageType.RemoveCancelButtonType);
			msgBox.yesBtn.Text = LocalText.Lang.RemoveText;
			msgBox.noBtn.Text = LocalText.Lang.CancelText;
			bool? result = msgBox.ShowDialog();

			args.ReturnValue = false;
			if (result.HasValue)
			{
				args.ReturnValue = result.Value;
			}
		}
		/// <summary>
		/// 用户拖动CutSlider之后，由于beforeCutRange + afterCutRange < duration TIME_TO_SKIP_CUT时，则弹出弹窗
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void PreviewSliderBreakCutRule_Popup(object sender, IntBooleanEventArgs args)
		{
			//indexOfID = cut number 1, 2, 3...
			// 当连cut的时候，弹出一次确认删除的弹出框 pop up #1
			string normalMessage = LocalText.Lang.Recordings_BreakCutRuleErrorMessage;
			string normalActionMessage = LocalText.Lang.Recordings_BreakCutRuleActionMessage;
			// An InputValue above 1 switches both messages to their plural forms. The first box
			// only informs, and the second box's answer becomes ReturnValue as in
			// PreviewSliderRemoveCut_Popup.
			if (args.InputValue > 1)
			{
				normalMessage = LocalText.Lang.Recordings_BreakCutsRuleErrorMessage;
				normalActionMessage = LocalText.Lang.Recordings_BreakCutsRuleActionMessage;
			}
			CommonErrorMessageBox msgBox = new CommonErrorMessageBox(string.Empty,
					normalMessage,
					isShowCancelButton: true, messageType: CommonErrorMessageBox.ButtonMessageType.OkayButtonType);
			msgBox.yesBtn.Text = LocalText.Lang.Recordings_OkayText;
			msgBox.ShowDialog();


			CommonErrorMessageBox secondMsgBox = new CommonErrorMessageBox(string.Empty,
				normalActionMessage,
				isShowCancelButton: false, messageType: CommonErrorMessageBox.ButtonMessageType.RemoveCancelButtonType);
			secondMsgBox.yesBtn.Text = LocalText.Lang.RemoveText;
			secondMsgBox.noBtn.Text = LocalText.Lang.CancelText;
			bool? result = secondMsgBox.ShowDialog();

			args.ReturnValue = false;
			if (result.HasValue)
			{
				args.ReturnValue = result.Value;
			}
		}

		private void OnUpdateSaveTime(object sender, RoutedEventArgs e)
		{
			UpdateCurrentEditData();
			SetDetails();
		}
		#endregion

		/// <summary>
		/// Everything Save_Work needs, captured on the UI thread in Save_Click: trim edges and cuts
		/// in seconds, source and target paths, the kept duration and the recording Id.
		/// </summary>
		private struct SaveWorkArgs
		{
			public long jobId;
			public string filename;
			public double trimLeft;
			public double trimRight;
			public List<Tuple<double, double>> cutTimePairs;
			public string inputFile;
			public double duration;
		}

		/// <summary>
		/// Managed copy of the Win32 WINDOWPOS structure read and written in WndProc; field order
		/// and types must stay as they are for Marshal to map it.
		/// </summary>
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
	}
}
