/*
 * Shows one video or GIF on an InkPadCanvas through a MediaElement, with a position bar, and binds
 * a VideoViewModel built from the entity model. The file extension decides the mode: GIFs autoplay
 * and skip the timer and bar, while videos are driven manually through PlayVideo. A 0.1 s timer in
 * that mode copies the playback position into the view model. Media opening fixes the view size
 * once and publishes the duration. Position and ViewSize write straight into the entity, so
 * SyncVideoInfo can return it with current layout values. Unloading schedules a delayed hide and
 * close of the player, which a reload before the delay ends cancels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Launcher.Studio.Common;
using Launcher.Studio.Annotation;
using Launcher.Studio.Annotation.Utility;
using System.Xml.Serialization;
using StudioResources.UserControls;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Studio.Models.Project;
using Launcher.Studio.Views.Interface;
using Launcher.Studio.ViewModels;
using Color = System.Windows.Media.Color;

namespace Launcher.Studio.Views
{
	/// <summary>
	/// 定义主Window为ProjectMainWindow中一个视图(View)的VideoView。可挂接VideoViewModel,在ProjectMainWindow需要Play,Pause,SeekTo的时候
	/// 通过创建和挂接VideoViewModel对应的Model运行所需的操作。ViewModel和MOdel之间的数据更新通过DataBind。
	/// </summary>
	public partial class VideoView : UserControl,IView
	{
        /// <summary>
        /// Raised once on the first successful open, with the player as sender, and also on media
        /// failure, where the sender is null.
        /// </summary>
        public event EventHandler<VideoView> OpenCompletedEvent = null;
        private bool isMediaOpened = false;
        /// <summary>
        /// Invoked with null arguments after each non-GIF MediaOpened, once the duration has been
        /// written to the view model.
        /// </summary>
        public EventHandler videoLoaded;
        /// <summary>
        /// 定义一个定时器,以0.1s的间隔发送一个Tick事件
        /// </summary>
        DispatcherTimer timerVideoTime;
        /// <summary>
		/// ViewModel属性,在InitializeComponent()后挂到DataContext
		/// </summary>
		public VideoViewModel _viewModel = null;
        /// <summary>
        /// 在ProjectMainWindow中,用于global指定当前的绘图Canvas
        /// </summary>
        InkPadCanvas canvas = null;
        /// <summary>
        /// 视图(View)的Dpi
        /// </summary>
        double dpi = 1d;

        /// <summary>
        /// −1 works as a sentinel meaning the size has not been fixed yet. UpdateViewSize only
        /// changes the size while both fields still hold it.
        /// </summary>
        double canvasOrgHeight = -1d;

        double canvasOrgWidth = -1d;

        public bool isGif = false;

        /// <summary>
        /// Edit while the left button is held on gridVideo and View otherwise; CanMovingWhenEdit
        /// reads this value.
        /// </summary>
        private EditMode currentMode = EditMode.View;
        

		/// <summary>
		/// 异步执行对象
		/// </summary>
		CancellationTokenSource tokenSource;

		/// <summary>
        /// 创建视图(View)中会初始化一个VideoViewModel挂到DataContext
        /// 包括播放按钮的事件,超出输入区域取消播放的事件
        /// </summary>
        public VideoView(InkPadCanvas canvas,VideoEntityModel entity)
        {
            InitializeComponent();
            _viewModel = new VideoViewModel(entity);
            this.DataContext = _viewModel;

            // A GIF is detected only by a case-insensitive .gif extension; a null SourcePath is
            // treated as a normal video.
            if(_viewModel.Video.SourcePath != null && _viewModel.Video.SourcePath.ToLower().EndsWith(".gif"))
            {
                isGif = true;
                // GIFs start by themselves on load. Videos need Manual behaviour, because
                // MediaElement only obeys Play, Pause and Stop calls in that mode.
                this.videoPlayer.LoadedBehavior = MediaState.Play;
            }
            else
            {
                // Manual control for video playback
                this.videoPlayer.LoadedBehavior = MediaState.Manual;
                this.videoPlayer.UnloadedBehavior = MediaState.Manual;
            }

            this.canvas = canvas;
            this.gridVideo.MouseLeftButtonUp += GridVideo_MouseLeftButtonUp;//仅在视频拖动时候使用
            this.gridVideo.MouseLeftButtonDown += GridVideo_MouseLeftButtonDown;//仅在视频拖动时候使用
            this.videoPlayer.MediaFailed += VideoPlayer_MediaFailed; //播放失败时调用事件
            // The bar's play and pause buttons go through PlayVideo, which also switches the
            // position timer on and off.
            this.sbarPosition.PlayClicked += delegate { PlayVideo(VideoAction.Play); };
            this.sbarPosition.PauseClicked += delegate { PlayVideo(VideoAction.Pause); };
            this.Loaded += VideoView_Loaded;
            this.Unloaded += VideoView_Unloaded;

            MenuDropAlignmentHelper.DisableSystemMenuAlignment();
        }

        private void VideoPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (OpenCompletedEvent != null)
            {
                // A null sender tells subscribers the open failed, unlike the success call in
                // videoPlayer_MediaOpened.
                OpenCompletedEvent(null, this);
            }
        }

        private void GridVideo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            currentMode = EditMode.View;
        }

        private void GridVideo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            currentMode = EditMode.Edit;
        }

        /// <summary>
		/// 用来给VideoViewModel提供Play,Pause,Stop服务
		/// </summary>
		/// <param name="action">提供的动作(Play,Pause,Stop)</param>
        private void PlayVideo(VideoAction action)
        {
            // Each action calls the player and the position bar together so the two stay in step.
            // Stop also resets the elapsed label to "00:00".
            switch (action)
            {
                case VideoAction.Play:
                    videoPlayer.Play();
                    sbarPosition.Play();
                    break;
                case VideoAction.Pause:
                    videoPlayer.Pause();
                    sbarPosition.Pause();
                    break;
                case VideoAction.Stop:
                    videoPlayer.Stop();
                    sbarPosition.Stop();
                    _viewModel.TimeSpan = "00:00";
                    break;
                default:
                    break;
            }

            // For videos the timer runs only while playing, so the slider stops updating on pause
            // or stop. This branch needs timerVideoTime to exist already, which Window_Loaded
            // provides.
            if (!isGif)
            {
                this.timerVideoTime.IsEnabled = (action == VideoAction.Play ? true : false);
            }
        }

        /// <summary>
		/// WPF Window的Loaded为最适合做Window初始化的事件,在触发时候初始化控件,其他部分和构造函数中的一样
		/// </summary>
		/// <param name="sender">object sender</param>
		/// <param name="e">EventArgs e</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // GIFs never get a timer, which is why PlayVideo skips the timer for them.
            if (isGif)
            {
                return;
            }
            timerVideoTime = new DispatcherTimer();
            timerVideoTime.Interval = TimeSpan.FromSeconds(0.1);
            timerVideoTime.Tick += new EventHandler(timer_Tick);
            // The initial Stop leaves a video at its start with the label showing "00:00" and the
            // timer off.
            PlayVideo(VideoAction.Stop);

        }

        private void videoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            // The flag limits OpenCompletedEvent to the first open, even if the media opens again
            // later.
            if(!isMediaOpened)
            {
                if (OpenCompletedEvent != null)
                {
                    OpenCompletedEvent(sender, this);
                }
                isMediaOpened = true;
            }

            if (isGif)
            {

                UpdateViewSize(videoPlayer.NaturalVideoWidth, videoPlayer.NaturalVideoHeight);
                return;
            }
            UpdateViewSize(videoPlayer.NaturalVideoWidth, videoPlayer.NaturalVideoHeight);
            // The slider range is in seconds, matching SliderPos in ShowPosition. A 2 min 5 s clip
            // gives SliderMax 125 and TotalTime "02:05".
            _viewModel.SliderMax = videoPlayer.NaturalDuration.TimeSpan.TotalSeconds;
            this._viewModel.TotalTime = videoPlayer.NaturalDuration.TimeSpan.ToString(@"mm\:ss");
            if (videoLoaded != null)
            {
				videoLoaded(null, null);
			}            
        }

        private void videoPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            // At the end of a GIF the position is moved on by 1 ms and the handler returns. A GIF
            // never goes through PlayVideo(Stop), so the hidden bar and the missing timer are not
            // touched.
            if(isGif)
            {
                MediaElement media = sender as MediaElement;
                media.Position = media.Position.Add(TimeSpan.FromMilliseconds(1));
                return;
            }
            PlayVideo(VideoAction.Stop);
        }

        private void videoPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            if(isGif)
            {
                this.sbarPosition.Visibility = Visibility.Collapsed;
                return;
            }
			this.sbarPosition.Visibility = Visibility.Visible;
			// Cancels a close that an earlier unload still has pending, so reattaching within two
			// seconds keeps the player open.
			if (tokenSource != null)
			{
				tokenSource.Cancel();
			}

			videoPlayer.Stop();
			videoPlayer.Visibility = Visibility.Hidden;
			// The player stays hidden for one second on a background task, then it is shown again
			// and Global's thumbnail timer is restarted on the UI thread.
			Task.Factory.StartNew(() =>
			{
				Thread.Sleep(1000);
				this.Dispatcher.Invoke(new Action(() =>
				{
					videoPlayer.Visibility = Visibility.Visible;
					Global.StopGetThumbnailTimer();
					Global.StartGetThumbnailTimer();
				}));
			});
        }

        private void VideoView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.videoPlayer.MediaFailed -= VideoPlayer_MediaFailed;
            // Cancellation is checked only once, after the first two-second wait. Once that check
            // has passed, the hide, close and re-show steps run even if the token is cancelled
            // later.
            tokenSource = new CancellationTokenSource();
			CancellationToken ct = tokenSource.Token;
			Task task = Task.Run(() =>
			{
				// All UI access goes through Dispatcher.Invoke because this code runs on a
				// thread-pool thread.
				Thread.Sleep(2000);
				if (ct.IsCancellationRequested)
				{
					ct.ThrowIfCancellationRequested();
                }
				this.Dispatcher.Invoke(new Action(() =>
				{
					videoPlayer.Visibility = Visibility.Hidden;
				}));
				this.Dispatcher.Invoke(new Action(() =>
				{
					if (!isGif)
					{
						// GIFs are not closed here; they are only hidden for a second and then
						// shown again.
						videoPlayer.Close();
					}
				}));
				Thread.Sleep(1000);
				this.Dispatcher.Invoke(new Action(() =>
				{
					videoPlayer.Visibility = Visibility.Visible;
				}));
			}, ct);
		}

        public void Dispose()
        {
            // This only stops a video. It does not close it, and a GIF is left playing.
            if (!isGif) this.videoPlayer.Stop();
        }

		public void ReleaseMediaResources()
		{
			this.videoPlayer.MediaFailed -= VideoPlayer_MediaFailed;
		}

		/// <summary>
		/// 更新滚动条以响应当前视频播放的位置
		/// </summary>
		private void ShowPosition()
        {
            // Called on each 0.1 s tick. A position of 75.4 s gives SliderPos 75.4 and the label
            // "01:15".
            _viewModel.SliderPos = videoPlayer.Position.TotalSeconds;
            _viewModel.TimeSpan = videoPlayer.Position.ToString(@"mm\:ss");
            
          
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            ShowPosition();
        }

        private bool _IsSelected = false;
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }
            set
            {
                this._IsSelected = value;
                
            }
        }

        public bool IsFirstGetPos = false;
        /// <summary>
        /// 视图(View)中挂接的Video实体对象
        /// </summary>
        public VideoEntityModel VideoInfo
        {
            get { return _viewModel.Video; }
        }

        /// <summary>
        /// 根据viewModel的数据返回一个数据更新的Video实体对象
        /// </summary>
        /// <returns>Video实体类型包含插入Video到Canvas的信息</returns>
        public VideoEntityModel SyncVideoInfo()
        {
            if (gridVideo != null)
            {
                // Writes the current rendered size and position back into the entity before
                // returning it. Position is read from the entity's own margin, so the margin is
                // rebuilt with the same coordinates.
                VideoInfo.VideoWidth = this.ActualWidth;
                VideoInfo.VideoHeight = this.ActualHeight;
                VideoInfo.MarginLoc = new Thickness(Position.X, Position.Y, 0, 0);

            }
            return VideoInfo;
        }

        /// <summary>
        /// 计算传入UI控件的绝对位置(相当于Canvas)
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public Point GetPosition(UIElement element)
        {
            //得到当前UI控件到Canvas的距离
            Point p = new Point(0, 0);
            try
            {
                // Returns (0,0) when the element or canvas is null, or when the transform throws,
                // for example when canvas is not an ancestor of element.
                if (element == null || canvas == null)
                {
                    return p;
                }
                GeneralTransform gT = element.TransformToAncestor(canvas);
                p = gT.Transform(new Point(0, 0));
            }
            catch (Exception)
            {
            }
            return p;
        }

        private void VideoView_Loaded(object sender, RoutedEventArgs e)
        {
            // Stores only the horizontal DPI scale, read once the control is in a visual tree.
            dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
        }

        /// <summary>
		/// 传入图像(Image)的实际宽度和高度,并根据canvas当前窗体尺寸等比例计算图片的大小
		/// </summary>
		/// <param name="natureWidth">图像的实际宽度</param>
		/// <param name="natureHeight">图像的实际高度</param>
		private void UpdateViewSize(double natureWidth, double natureHeight)
        {
            // This runs only while the size has not been fixed. Once both sentinel fields are set,
            // later calls change nothing.
            if (canvasOrgHeight == -1 && canvasOrgWidth == -1)
            {
                // A size already saved in the entity has priority over the media's natural size,
                // so a resized video keeps its stored dimensions.
                if(VideoInfo.VideoWidth > 0 && VideoInfo.VideoHeight > 0)
                {
                    this.gridVideo.Width = this.canvasOrgWidth = VideoInfo.VideoWidth;
                    this.gridVideo.Height = this.canvasOrgHeight = VideoInfo.VideoHeight;
                    return;
                }
                //意味着这是第一次获取的高度和宽度,那么将这个值保存为初始高度，等比例缩放
                if (canvas != null)//可以获取最大尺寸
                {
                    try
                    {
                        double ratioW = canvas.MaxElementRect.Width / natureWidth;
                        double ratioH = canvas.MaxElementRect.Height / natureHeight;
                        // Fits the media inside canvas.MaxElementRect while keeping its aspect
                        // ratio, and never scales it up. Example: 1920×1080 in a 960×720 area
                        // gives ratios 0.5 and 0.667, so 0.5 → 960×540; a 640×360 clip gives
                        // ratios above 1, capped at 1, so it stays 640×360.
                        double ratio = Math.Min(ratioW, ratioH);
                        ratio = ratio >= 1 ? 1 : ratio;
                        this.gridVideo.Width = this.canvasOrgWidth = natureWidth * ratio;
                        this.gridVideo.Height = this.canvasOrgHeight = natureHeight * ratio;
                    }
                    catch
                    {
                    }
                }

            }
        }

        #region Attributes

        private Launcher.Studio.Views.Interface.ViewType _TypeOfView = Launcher.Studio.Views.Interface.ViewType.VideoView;
        /// <summary>
        /// 该可视对象的业务类型
        /// </summary>
        public Launcher.Studio.Views.Interface.ViewType TypeOfView
        {
            get { return _TypeOfView; }
            set { _TypeOfView = value; }

        }



        /// <summary>
        /// Every instance starts with a new Guid; SetViewID replaces it to match the model's ID.
        /// </summary>
        private Guid _ViewID = Guid.NewGuid();
        /// <summary>
        /// 视图标识符
        /// </summary>
        public Guid ViewID
        {
            get { return _ViewID; }
        }

        private bool _IsLocked = false;
        /// <summary>
        /// 视图是否被锁定
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return _IsLocked;
            }
            set
            {
                _IsLocked = value;

            }
        }

        private bool _IsVisable = true;
        /// <summary>
        /// 视图是否被隐藏
        /// </summary>
        public bool IsVisable
        {
            get
            {
                return _IsVisable;
            }
            set
            {
                _IsVisable = value;

            }
        }

        private string _Description = null;
        /// <summary>
        /// 视图的附加描述
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;

            }
        }

        public event EventHandler Selected;


        /// <summary>
        /// Canvas中对象的位置
        /// </summary>
        public Point Position
        {
            get
            {
                return new Point(this.VideoInfo.MarginLoc.Left, this.VideoInfo.MarginLoc.Top);
            }
            set
            {
                // Keeps the entity margin and the InkCanvas Left/Top attached properties in sync,
                // so the getter reads back the value set here.
                this.VideoInfo.MarginLoc = new Thickness(value.X, value.Y, 0, 0);
                InkCanvas.SetLeft(this, value.X);
                InkCanvas.SetTop(this, value.Y);
            }
        }

        /// <summary>
        /// Canvas中对象的大小
        /// </summary>
        public System.Windows.Size ViewSize
        {
            get
            {
                return new Size(this.ActualWidth, this.ActualHeight);
            }

            set
            {
                // The entity size is set before UpdateViewSize runs. On the first call its
                // saved-size branch therefore adopts this size and records it as the original.
                this.VideoInfo.VideoWidth = value.Width;
                this.VideoInfo.VideoHeight = value.Height;
                this.Width = value.Width;
                this.Height = value.Height;
                this.gridVideo.Width = value.Width;
                this.gridVideo.Height = value.Height;
                UpdateViewSize(value.Width, value.Height);
            }
        }

        /// <summary>
		/// 对应的视图是否可以编辑
		/// </summary>
        public bool CanEdit
        {
            get { return true; }
            
        }

        /// <summary>
		/// 在编辑状态下对应的视图是否可以移动
		/// </summary>
        public bool CanMovingWhenEdit
        {
            get
            {
                // True only between a left-button press and release on gridVideo.
                return currentMode == EditMode.Edit;
            }
        }

        /// <summary>
        /// 设置当前对应的视图的唯一ID,外部使用该方法创建和对应的Model一样的ID
        /// </summary>
        /// <param name="viewID"></param>
        public void SetViewID(Guid viewID)
        {
            _ViewID = viewID;
        }

        #endregion Attributes

    }
}
