/*
 * A WPF control that shows one picture on an annotation ink canvas, either as a full-canvas
 * background or as a placed image, and keeps its size and position in an ImageEntityModel. The
 * constructors attach the canvas and, where given, the model. The Loaded handler sizes the inner
 * grid, decodes the picture from Base64 text or a file path, and raises OpenCompletedEvent once.
 * Position and ViewSize write to both the model and the layout. SyncImageInfo copies the rendered
 * size back into the model before it is saved, and the Unloaded handler forces garbage collection
 * and trims the process working set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using Launcher.Studio.Annotation;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Launcher.Studio.Views.Interface;
using Launcher.Studio.Models.Project;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using System.Windows.Interop;
using System.Windows.Threading;


namespace Launcher.Studio.Views {
    /// <summary>
    /// Interaction logic for ImageView.xaml
    /// </summary>
    public partial class ImageView : UserControl, Launcher.Studio.Views.Interface.IView
    {
        
        #region Events
        /// <summary>
        /// Raised once per instance, from the first Loaded pass; the decoded image source is passed
        /// as the sender and this view as the argument.
        /// </summary>
        public event EventHandler<Launcher.Studio.Views.ImageView> OpenCompletedEvent = null;
        #endregion

        #region Win32 API to release memory
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);
        #endregion

        #region Private fields
        /// <summary>
        /// The ink canvas that hosts this view; it supplies the background size, MaxElementRect and
        /// the ancestor for GetPosition.
        /// </summary>
        private Launcher.Studio.Annotation.InkPadCanvas canvas = null;

        /// <summary>
        /// -1 marks that the first sizing pass in ImageView_Loaded has not run yet; after that pass
        /// canvasOrgHeight holds a real size, so the pass does not run again.
        /// </summary>
        private double canvasOrgHeight = -1;
        private double canvasOrgWidth = -1;
        #endregion

        /// <summary>
        /// Keeps OpenCompletedEvent to one firing, because Loaded fires again each time the control
        /// is re-added to the visual tree.
        /// </summary>
        private bool isloaded = false;

        #region Constructors
        /// <summary>
        /// Leaves ImageInfo null, so Position, ViewSize and the Loaded sizing need one of the other
        /// constructors (or a model) first.
        /// </summary>
        public ImageView(Launcher.Studio.Annotation.InkPadCanvas canvas)
        {
            InitializeComponent();
            this.canvas = canvas;
            this.Loaded += new RoutedEventHandler(ImageView_Loaded);
            this.Unloaded += new RoutedEventHandler(ImageView_Unloaded);
        }

        public ImageView(Launcher.Studio.Annotation.InkPadCanvas canvas, string imageSource)
            : this(canvas)
        {
            ImageInfo = new ImageEntityModel() { SourcePath = imageSource };
        }

        /// <summary>
        /// Setting Position writes the entity's own margin back into it and also sets
        /// InkCanvas.Left/Top, so the control appears where the model says.
        /// </summary>
        public ImageView(Launcher.Studio.Annotation.InkPadCanvas canvas, Launcher.Studio.Models.Project.ImageEntityModel entity) :this(canvas)
        {
            ImageInfo = entity;
            this.Position = new Point(entity.MarginLoc.Left, entity.MarginLoc.Top);
        }
        #endregion

        #region Object state serialization/restore
        #region Image to Model
        public Launcher.Studio.Models.Project.ImageEntityModel ImageInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Call this before saving: it copies the rendered ActualWidth/ActualHeight and the current
        /// position into the model and returns that same instance; if the template grid does not
        /// exist yet, the model is returned unchanged.
        /// </summary>
        public Launcher.Studio.Models.Project.ImageEntityModel SyncImageInfo()
        {
            if (gridImg != null)
            {
                ImageInfo.ImageWidth = this.ActualWidth;
                ImageInfo.ImageHeight = this.ActualHeight;
                ImageInfo.MarginLoc = new Thickness(this.Position.X, this.Position.Y, 0, 0);
            }
            return ImageInfo;
        }
        #endregion
        #endregion

        #region GetPosition
        /// <summary>
        /// Returns the element's top-left corner in canvas coordinates; on a null argument, a
        /// missing canvas or a failed transform (for example when the element is not under the
        /// canvas) it returns (0,0).
        /// </summary>
        public Point GetPosition(UIElement element)
        {
            Point point = new Point(0, 0);
            try
            {
                if (element == null || canvas == null)
                {
                    return point;
                }

                GeneralTransform trans = element.TransformToAncestor(this.canvas);
                point = trans.Transform(new Point(0, 0));
            }
            catch (Exception)
            {
            }
            return point;
        }
        #endregion

        #region Private routed events
        /// <summary>
        /// Any exception in here is swallowed, so a bad Base64 string or path leaves the view blank
        /// and skips OpenCompletedEvent.
        /// </summary>
        private void ImageView_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                if (this.canvasOrgHeight == -1 && this.canvasOrgWidth == -1) {
                    // A stored size of exactly 0×0 means "not sized yet": a background takes the
                    // canvas's current size (e.g. 800×600 gives an 800×600 grid), and other views
                    // take MaxElementRect's size; otherwise the saved ImageWidth/ImageHeight are
                    // reused.
                    if (ImageInfo != null && ImageInfo.ImageWidth == 0.0 && ImageInfo.ImageHeight == 0.0) {
                        if (this.TypeOfView == ViewType.BackgroundView) {
                            gridImg.Width = this.canvasOrgHeight = canvas.ActualWidth;
                            gridImg.Height = this.canvasOrgHeight = canvas.ActualHeight;
                        }
                        else {
                            gridImg.Width = this.canvasOrgHeight = canvas.MaxElementRect.Width;
                            gridImg.Height = this.canvasOrgHeight = canvas.MaxElementRect.Height;
                        }
                    }
                    else {
                        gridImg.Width  = this.canvasOrgHeight = ImageInfo.ImageWidth ;
                        gridImg.Height = this.canvasOrgHeight = ImageInfo.ImageHeight;
                    }

                    // Background views prefer the embedded Base64 data and fall back to a file
                    // path, and only when that file exists.
                    if (this.TypeOfView == ViewType.BackgroundView) {
                        if (!string.IsNullOrEmpty(this.ImageInfo.SourceBase64String)) {
                            image.Source = Launcher.Studio.Common.Global.Base64StringToBitmap(this.ImageInfo.SourceBase64String); ;
                        }
                        else if (!string.IsNullOrEmpty(this.ImageInfo.SourcePath)) {
                            if (File.Exists(this.ImageInfo.SourcePath)) {
                                System.Windows.Media.Imaging.BitmapImage image_ = new System.Windows.Media.Imaging.BitmapImage();
                                image_.BeginInit();
                                image_.UriSource = new Uri(this.ImageInfo.SourcePath);
                                // IgnoreImageCache forces a fresh read of the file, and OnLoad
                                // decodes all of it during EndInit, so the bitmap does not keep
                                // reading the file afterwards.
                                image_.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                                image_.CacheOption = BitmapCacheOption.OnLoad;
                                image_.EndInit();
                                image.Source = image_;
                            }
                        }
                    }
                    else if (this.TypeOfView == ViewType.ImageView) { 
                        // Plain image views load only from the Base64 data; a path is not
                        // consulted here.
                        System.Windows.Media.Imaging.BitmapImage image3 = Launcher.Studio.Common.Global.Base64StringToBitmap(this.ImageInfo.SourceBase64String);
                        image.Source = image3;

                    }

                }
                if(!this.isloaded) { 
                            if (OpenCompletedEvent != null)
                            {
                                OpenCompletedEvent(image.Source, this);
                            }
                            this.isloaded = true;
                        }
            }
            catch {

                }


        }

        /// <summary>
        /// Runs a full collection, waits for finalizers, then collects again so objects freed by
        /// finalizers are reclaimed too; passing -1 for both sizes asks Windows to trim as many
        /// pages as possible from the process working set.
        /// </summary>
        private void ImageView_Unloaded(object sender, RoutedEventArgs e)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            IntPtr pHandle = GetCurrentProcess();
            SetProcessWorkingSetSize(pHandle, -1, -1);
        }
        #endregion

        [DllImport("KERNEL32.DLL", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]

        internal static extern bool SetProcessWorkingSetSize(IntPtr pProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);
        [DllImport("KERNEL32.DLL", EntryPoint = "GetCurrentProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr GetCurrentProcess();


        #region IView Members
        #region Field
        /// <summary>
        /// Defaults to a placed image; set it to BackgroundView before Loaded to get canvas-sized
        /// background behaviour.
        /// </summary>
        private ViewType _TypeOfView = ViewType.ImageView;
        /// <summary>
        /// A new identifier per instance; SetViewID can overwrite it.
        /// </summary>
        private Guid _ViewID = Guid.NewGuid();
        private bool _IsLocked = false;
        private bool _IsVisable = true;
        private string _Description = null;

        #region TypeOfView
        public ViewType TypeOfView
        {
            get
            {
                return this._TypeOfView;
            }
            set
            {
                this._TypeOfView = value;
            }
        }
        #endregion
        #region ViewID
        public Guid ViewID
        {
            get
            {
                return this._ViewID;
            }
        }
        #endregion
        #region IsLocked
        public bool IsLocked
        {
            get
            {
                return this._IsLocked;
            }
            set
            {
                this._IsLocked = value;
            }
        }
        #endregion
        #region IsVisable
        public bool IsVisable
        {
            get
            {
                return this._IsVisable;
            }
            set
            {
                this._IsVisable = value;
            }
        }
        #endregion
        #region Description
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                this._Description = value;
            }
        }
        #endregion
        #endregion

        public event EventHandler Selected;

        #region Position
        /// <summary>
        /// The model's margin is the source of truth: the getter reads it, and the setter updates
        /// both it and the InkCanvas attached Left/Top that place the control.
        /// </summary>
        public Point Position
        {
            get
            {
                return new Point(this.ImageInfo.MarginLoc.Left, this.ImageInfo.MarginLoc.Top);
            }
            set 
            {
                this.ImageInfo.MarginLoc = new Thickness(value.X,value.Y,0,0);
                InkCanvas.SetLeft(this, value.X);
                InkCanvas.SetTop(this, value.Y);
            }
        }
        #endregion
        #region ViewSize
        /// <summary>
        /// The getter reports the rendered size, which can differ from a just-assigned value until
        /// layout runs; the setter writes the model, the control and the inner grid so all three
        /// agree.
        /// </summary>
        public Size ViewSize
        {
            get 
            {
                return new Size(this.ActualWidth, this.ActualHeight);
            }
            set 
            {
                this.ImageInfo.ImageWidth = value.Width;
                this.ImageInfo.ImageHeight = value.Height;
                this.Width = value.Width;
                this.Height = value.Height;
                this.gridImg.Width = value.Width;
                this.gridImg.Height = value.Height;
            }
        }
        #endregion

        #region CanEdit
        /// <summary>
        /// Reports that this view has no edit mode, while CanMovingWhenEdit still allows dragging
        /// it.
        /// </summary>
        public bool CanEdit
        {
            get { return false; }
        }
        #endregion

        #region CanMovingWhenEdit
        public bool CanMovingWhenEdit {  get { return true; } }
        #endregion 

        #region SetViewID
        /// <summary>
        /// Replaces the Guid generated when the view was created, so a caller can give the view an
        /// identifier it already has.
        /// </summary>
        public void SetViewID(Guid viewID)
        {
            _ViewID = viewID;
        }
        #endregion
        #endregion
        
    }
}
