/*
 * Hosts a CenterPanelView in one shared overlay window that sits exactly over a panel of another
 * window. It follows that window as it moves, minimizes or restores, and can switch to a black
 * full-screen presentation and back. Instance creates the window on demand, ShowOnUIElement
 * records the owner window and the anchor panel, and CenterPanelWindow_RefreshSizeOrLocation
 * places the window through the native MoveWindow in device pixels. Hide and Show do not hide the
 * window; they park it at an off-screen Top, and IsVisible reports that state. Global events hide
 * it, lay it out again or forward key presses, and Close is refused unless CloseInstance asked for
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Launcher.LocalText;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using StudioResources;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;

namespace Launcher.Studio.Views.HomePage
{
    /// <summary>
    /// Interaction logic for CenterPanelWindow.xaml
    /// </summary>
    public partial class CenterPanelWindow : Window
    {
        /// <summary>
        /// Top value that marks the window as hidden; Hide, Show and IsVisible compare Top to it
        /// exactly.
        /// </summary>
        private const double TopWhenHide = 10000;
        /// <summary>
        /// Set only by CloseInstance so that OnClosing lets exactly one close through; OnClosing
        /// resets it.
        /// </summary>
        private static bool CanCloseInstance = false;

        /// <summary>
        /// Backing field for Instance; CloseInstance and OnClosed set it back to null, so the next
        /// access builds a new window.
        /// </summary>
        private static CenterPanelWindow _Instance = null;
        /// <summary>
        /// The constructor is private so windows come only through Instance; the global
        /// subscription made here is removed in OnClosed.
        /// </summary>
        private CenterPanelWindow()
        {
            InitializeComponent();

            Global.Subscribe(OnSubscribeGlobalEvent);

            // This reacts to the WPF visibility of the window, not to the Top-based IsVisible
            // property declared below.
            this.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    // The owner is attached again on every show because FullScreenMode and
                    // CenterPanelWindow_Loaded clear it.
                    Owner = RelyWindow;
                    CenterPanelWindow_RefreshSizeOrLocation(null, null);
                    // The window is redrawn once the dispatcher is idle, and a background task
                    // then runs a second placement pass about 20 ms later on the UI thread.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(() =>
                    {
                        this.InvalidateVisual();
                    }));
                    Task.Factory.StartNew(() =>
                    {
                        Thread.Sleep(20);
                        this.Dispatcher.Invoke(new Action((() =>
                        {
                            CenterPanelWindow_RefreshSizeOrLocation(null, null);
                        })));
                    });
                }
            };

            this.KeyUp += CenterPanelWindow_KeyUp;
        }

        private void CenterPanelWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // While a TextBox has keyboard focus, key-up events are ignored, so typing cannot
            // trigger the exit or scene navigation.
            if (System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.TextBox)
            {
                //Do nothing.
            }
            else
            {
                // Escape publishes the exit-present-mode command and passes the key event along as
                // its parameters.
                if (e.Key == Key.Escape)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ExitPresentMode, e));
                }
                // Arrow keys change scenes only outside widgets mode: Up and Left go to the
                // previous scene, Down and Right to the next. The key name is passed as the
                // sender, and nothing happens if no handler is attached.
                if (!Global.isInWidgetsMode)
                {
                    if (e.Key == Key.Up)
                    {
                        Global.ShowPreviousSceneEvent?.Invoke(Key.Up.ToString(), null);
                    }
                    if (e.Key == Key.Down)
                    {
                        Global.ShowNextSceneEvent?.Invoke(Key.Down.ToString(), null);
                    }
                    if (e.Key == Key.Left)
                    {
                        Global.ShowPreviousSceneEvent?.Invoke(Key.Left.ToString(), null);
                    }
                    if (e.Key == Key.Right)
                    {
                        Global.ShowNextSceneEvent?.Invoke(Key.Right.ToString(), null);
                    }
                }
            }
        }

        /// <summary>
        /// singleton instance
        /// </summary>
        public static CenterPanelWindow Instance
        {
            // Builds the window on first access and returns the same one until it is closed.
            get
            {
                if (_Instance == null)
                {
                    _Instance = new CenterPanelWindow();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// the current view in this center panel
        /// </summary>
        public CenterPanelView CenterPanelView { get; private set; }

        /* the panel to align CenterPanel */
        public FrameworkElement RelativePanel { get; private set; }

        /* the left and top point of this window */
        public Point RelativeLeftTopBeforePresent { get; private set; }

        /* the size of this windows */
        public Size SizeBeforePresent { get; private set; }

        /// <summary>
        /// Window whose panel this overlay covers; it is set in ShowOnUIElement and used both as
        /// the Owner and as the base for coordinates.
        /// </summary>
        public Window RelyWindow { get; private set; }

        /// <summary>
        /// Delegates the check to the hosted view and returns false when no view has been set.
        /// </summary>
        public bool IsClickOnPersona()
        {
            if (this.CenterPanelView != null)
            {
                return this.CenterPanelView.IsClickOnPersona();
            }
            return false;
        }

        /// <summary>
        /// Close only succeeds because CanCloseInstance is set first; otherwise OnClosing would
        /// cancel it.
        /// </summary>
        public static void CloseInstance()
        {
            if (_Instance != null)
            {
                CanCloseInstance = true;
                _Instance.Close();
                _Instance = null;
            }
        }

        /* handle subscribe global event logic */
        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // Hide path: the hosted content is cleared, rendering is flushed at idle, and
                    // the window is parked about 20 ms later from a background task.
                    if (args.CommandType == EnumCommandType.HideCenterPanelWindow)
                    {
                        container.Children.Clear();
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(() =>
                        {
                            this.InvalidateVisual();
                        }));
                        Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(20);
                            this.Dispatcher.Invoke(new Action((() =>
                            {
                                Hide();
                            })));
                        });
                    }
                    else if (args.CommandType == EnumCommandType.RefreshCenterPanelViewLayout)
                    {
                        CenterPanelWindow_RefreshSizeOrLocation(null, null);
                    }
                    else if (args.CommandType == EnumCommandType.KeyUpInPresentMode)
                    {
                        // Key presses made in present mode go through the same handler as local
                        // key-up events, with a null sender.
                        CenterPanelWindow_KeyUp(null, args.Parameters as System.Windows.Input.KeyEventArgs);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from these handlers is logged here and not rethrown.
                Global.LogError("OnSubscribeGlobalEvent error: " + e);
            }
        }

        /* show the center panel in full screen */
        public void FullScreenMode()
        {
            // If the window is already shown, the anchor panel's offset inside RelyWindow and its
            // size are saved for ExitPresentMode. The window is then detached from its owner and
            // made to cover the screen that contains it.
            if (this.IsVisible)
            {
                if (this.RelativePanel != null)
                {
                    this.RelativeLeftTopBeforePresent = this.RelativePanel.TranslatePoint(new Point(0, 0), this.RelyWindow);
                    this.SizeBeforePresent = this.RelativePanel.RenderSize;
                }

                // With no owner, the window no longer stays above RelyWindow or minimizes together
                // with it.
                this.Owner = null;

                CenterPanelWindow_RefreshSizeOrLocation(null, null);
                IntPtr mWindowHandle = new WindowInteropHelper(this).Handle; // get the handle of the window;
                ShowInTaskbar = true;
                container.Background = new SolidColorBrush(Colors.Black);
                Screen screen = Screen.FromHandle(mWindowHandle);
                if (screen != null)
                {
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                    Point topLeftPoint = new Point(screen.Bounds.Left / dpi.DpiScaleX, screen.Bounds.Top / dpi.DpiScaleY);
                    Size size = new Size(screen.Bounds.Width / dpi.DpiScaleX, screen.Bounds.Height / dpi.DpiScaleY);
                    // MoveWindow takes device pixels, so the screen bounds are passed unscaled;
                    // for example a 1920x1080 screen is covered exactly at any DPI scale. The last
                    // argument asks for no repaint.
                    User32Api.MoveWindow(mWindowHandle, screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width, screen.Bounds.Height, false);
                }
            }
            else
            {
                // If the window is not shown yet, it starts empty on black, and full-screen sizing
                // waits until the window handle exists, which happens once the window has loaded.
                container.Children.Clear();
                container.Background = new SolidColorBrush(Colors.Black);
                if (IsLoaded)
                {
                    // An already loaded window will not raise Loaded again, so the handler is
                    // called directly.
                    Show();
                    CenterPanelWindow_Loaded(this, null);
                }
                else
                {
                    Loaded += CenterPanelWindow_Loaded;
                    Show();
                }
            }
        }

        private void CenterPanelWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself so that it runs once per full-screen request.
            Loaded -= CenterPanelWindow_Loaded;
            Owner = null;
            IntPtr mWindowHandle = new WindowInteropHelper(this).Handle; // get the handle of the window;
            ShowInTaskbar = true;
            container.Background = new SolidColorBrush(Colors.Black);
            Screen screen = Screen.FromHandle(mWindowHandle);
            if (screen != null)
            {
                var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                Point topLeftPoint = new Point(screen.Bounds.Left / dpi.DpiScaleX, screen.Bounds.Top / dpi.DpiScaleY);
                Size size = new Size(screen.Bounds.Width / dpi.DpiScaleX, screen.Bounds.Height / dpi.DpiScaleY);
                User32Api.MoveWindow(mWindowHandle, screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width, screen.Bounds.Height, false);
            }
        }

        /* restore the center panel leave full screen */
        public void ExitPresentMode(Window owner)
        {
            // Restores the overlay from the offset saved by FullScreenMode plus the owner's
            // current Left/Top in DIPs, then scales the result to pixels. For example, an offset
            // of (100,50) with the owner at (200,100) and a scale of 1.5 moves the window to
            // (450,225).
            container.Background = null;
            this.Owner = owner;

            Point topLeftPoint = new Point(this.RelativeLeftTopBeforePresent.X + owner.Left, this.RelativeLeftTopBeforePresent.Y + owner.Top);
            Size size = this.SizeBeforePresent;

            var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
            IntPtr mWindowHandle = new WindowInteropHelper(this).Handle; // get the handle of the window;
            User32Api.MoveWindow(mWindowHandle, (int)(topLeftPoint.X * dpi.DpiScaleX), (int)(topLeftPoint.Y * dpi.DpiScaleY), (int)(size.Width * dpi.DpiScaleX), (int)(size.Height * dpi.DpiScaleY), false);

            this.Activate(); // if a center panel on the top of another control and it is treeview, the parent window will lose the border highlight after leave full screen preview, so add this code.
        }

        /// <summary>
        /// Resets the project-switch flag so that layout refreshes work again, then replaces the
        /// hosted content. If view is null, the container stays empty while CenterPanelView keeps
        /// its previous view.
        /// </summary>
        public async void ShowOnUIElement(CenterPanelView view, FrameworkElement relativePanel, Window owner)
        {
            Global.isSwitchingProject = false;
            container.Children.Clear();
            RelyWindow = owner;
            RelativePanel = relativePanel;
            if (view != null)
            {
                this.CenterPanelView = view;
                container.Children.Add(view);
            }
            // This checks WPF Visibility, so a window parked off-screen by Hide still counts as
            // Visible and takes the refresh branch.
            if (this.Visibility != Visibility.Visible)
            {
                if (RelyWindow != null)
                {
                    this.DataContext = owner.DataContext;
                    // Handlers are removed before being added so that repeated calls do not attach
                    // them twice.
                    RelyWindow.LocationChanged -= RelyWindow_LocationChanged;
                    RelyWindow.LocationChanged += RelyWindow_LocationChanged;
                    RelyWindow.StateChanged -= RelyWindow_StateChanged;
                    RelyWindow.StateChanged += RelyWindow_StateChanged;
                }
                // Placement waits until the dispatcher is idle so the anchor panel has been laid
                // out, and it uses DIP-based Left/Top/Width/Height because the handle may not
                // exist yet. CheckDialog runs only after this completes.
                await this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(() =>
                {
                    Point pos = this.GetLeftTopPoint();
                    Size size = this.GetRelativePanelSize();
                    this.ChangeViewLocation(pos);
                    this.ChangeViewSize(size);
                    Show();
                }));
            }
            else
            {
                // If the window is already visible, it is repositioned, then redrawn and its
                // visual image refreshed at idle.
                CenterPanelWindow_RefreshSizeOrLocation(null, null);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(() =>
                {
                    this.InvalidateVisual();
                    Launcher.Manager.PPCanvasHelper.UpdateVisualImage();
                }));
            }
            // Named popups that are already visible are brought back in front of the overlay.
            CheckDialog();
        }

        private void CheckDialog()
        {
            ShowPopupTopmost("PresenterMessageBox");
            ShowPopupTopmost("CameraErrorWin");
            ShowPopupTopmost("NoCameraFoundPopup");
        }

        /// <summary>
        /// Setting Topmost to true and then false raises the window above others without leaving it
        /// topmost. Only visible windows found by that title are affected.
        /// </summary>
        private void ShowPopupTopmost(string title)
        {
            var window = Global.GetWindow(title);
            if (window != null && window.IsVisible)
            {
                window.WindowState = WindowState.Normal;
                window.Activate();
                window.Topmost = true;
                window.Topmost = false;
                window.Focus();
            }
        }

        /* change the view size and location relative to panel */
        private void RelyWindow_LocationChanged(object sender, EventArgs e)
        {
            // In full screen the overlay does not follow the owner, so moving the owner does not
            // undo the presentation layout.
            if (Global.IsinFullscreen)
            {
                return;
            }
            CenterPanelWindow_RefreshSizeOrLocation(null, null);
        }

        private void RelyWindow_StateChanged(object sender, EventArgs e)
        {
            // These calls use this class's Top-based Hide and Show, so restoring the owner also
            // calls base.Show.
            if (RelyWindow != null && RelyWindow.WindowState == WindowState.Minimized)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        private void CenterPanelWindow_RefreshSizeOrLocation(object sender, EventArgs e)
        {
            // Skipped while a project switch is in progress; ShowOnUIElement clears that flag.
            if (Global.isSwitchingProject)
            {
                return;
            }
            if (this.Visibility == Visibility.Visible)
            {
                container.Background = null;

                var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(RelyWindow);
                IntPtr mWindowHandle = new WindowInteropHelper(this).Handle; // get the handle of the window;

                if (!Global.IsinFullscreen)
                {
                    if (RelyWindow != null)
                    {
                        // Position and size are in DIPs and are converted to device pixels with
                        // the owner's DPI scale, truncated to int; for example a 400-wide panel at
                        // scale 1.25 becomes 500 pixels.
                        Point topLeftPoint = this.GetLeftTopPoint();
                        Size size = this.GetRelativePanelSize();
                        User32Api.MoveWindow(mWindowHandle, (int)(topLeftPoint.X * dpi.DpiScaleX), (int)(topLeftPoint.Y * dpi.DpiScaleY), (int)(size.Width * dpi.DpiScaleX), (int)(size.Height * dpi.DpiScaleY), false);
                    }
                }
            }
        }
        private Size GetRelativePanelSize()
        {
            return RelativePanel.RenderSize;
        }
        private Point GetLeftTopPoint()
        {
            // The panel's offset inside RelyWindow is added to RelyWindow's Left/Top, both in
            // DIPs. This requires both RelativePanel and RelyWindow to be set.
            Point TopLeft = RelativePanel.TranslatePoint(new Point(0, 0), RelyWindow);
            return new Point(RelyWindow.Left + TopLeft.X, RelyWindow.Top + TopLeft.Y);
        }
        public void ChangeViewSize(Size size)
        {
            this.Width = size.Width;
            this.Height = size.Height;
        }

        public void ChangeViewLocation(Point leftTop)
        {
            this.Left = leftTop.X;
            this.Top = leftTop.Y;
        }

        /// <summary>
        /// Any close not requested through CloseInstance is cancelled; the flag allows a single
        /// close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (CanCloseInstance)
            {
                CanCloseInstance = false;
            }
            else
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Detaches from the owner's events and the global subscription, and clears the shared
        /// instance.
        /// </summary>
        protected override void OnClosed(EventArgs e) 
        {
            if (RelyWindow != null)
            {
                RelyWindow.LocationChanged -= RelyWindow_LocationChanged;
                RelyWindow.StateChanged -= RelyWindow_StateChanged;
            }

             Global.UnSubscribe(OnSubscribeGlobalEvent);
            _Instance = null;
            base.OnClosed(e);
        }

        //When hide the panel. set the top parameter far away, to make the window do not break win12 presentation.
        /* hide the center panel */
        public void Hide()
        {
            // The real Top is saved only when the window is not already parked, so repeated Hide
            // calls cannot overwrite it with the marker. The window stays shown, just off-screen.
            if (Top != TopWhenHide)
            {
                topBeforeHide = this.Top;
                Top = TopWhenHide;
            }
        }


        /* show the center panel */
        public void Show()
        {
            // Puts back the Top saved by the last Hide before showing the window.
            if (Top == TopWhenHide)
            {
                Top = topBeforeHide;
            }
            base.Show();
        }

        /// <summary>
        /// Returns false while Top is still NaN (never placed) or while the window is parked;
        /// otherwise it returns true whether or not the window has actually been shown.
        /// </summary>
        public new bool IsVisible
        {
            get
            {
                if (double.IsNaN(Top))
                    return false;
                else
                    return Top != TopWhenHide;
            }
        }

        //General on deactivated for center panel
        protected override void OnDeactivated(EventArgs e)
        {
            // When the window loses activation, focus goes back to the hosted view's canvas.
            if(this.CenterPanelView != null)
            {
                this.CenterPanelView.SetFocusToCanvas();
            }
            base.OnDeactivated(e);
        }

        /// <summary>
        /// Top from before the last Hide; it stays 0 until Hide runs once.
        /// </summary>
        double topBeforeHide = 0;

        /* when preview mouse down reset deleteing scene flag */
        private void Window_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Every mouse press anywhere in the window publishes a reset of the delete-scene flag.
            Global.Publish(new GlobalEventArgs(EnumCommandType.ResetDeleteSceneFlag, null));
        }

    }
}
