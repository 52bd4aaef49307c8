/*
 * Hosts the drive window with a newly created view model as its data context, and runs the model's
 * loaded command with the window as its argument. The maximize and normal buttons place the window
 * directly through User32Api.MoveWindow using the current screen's working area, and swap their
 * own visibility as they do. A static field limits Show to one open window, and the Closed handler
 * frees that field again. On close, focus returns to the studio main window if it can be found.
 */
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using Microsoft.WindowsAPICodePack.Shell;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for MilerelDriveWindow.xaml
    /// </summary>
    public partial class MilerelDriveWindow : Window
    {
        private static MilerelDriveWindow Instance;

        /// <summary>
        /// Size of the restored window in device-independent units, before it is scaled by the
        /// monitor DPI in btnNormal_Click.
        /// </summary>
        private const int W_WIDTH = 1092;
        private const int W_HEIGHT = 672;

        public MilerelDriveWindow()
        {
            InitializeComponent();
            this.DataContext = new MilerelDriveViewModel();
            StateChanged += ProjectMainWindow_StateChanged; ;
            // The command receives the window itself, so the view model can act on it once the
            // visual tree is ready.
            Loaded += (sender, e) => ((MilerelDriveViewModel)DataContext).DriveWindowLoadedCommand.Execute(this);
            Closed += (sender, e) => { if (Instance == this) Instance = null; };
        }

        private void ProjectMainWindow_StateChanged(object sender, EventArgs e)
        {
            // Only the maximized state resizes the inner container. Other states leave its size as
            // the layout last set it.
            if (this.WindowState == WindowState.Maximized)
            {
                this.container.Width = this.Width;
                this.container.Height = this.Height;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnMaxmize_Click(object sender, RoutedEventArgs e)
        {
            this.btnNormal.Visibility = Visibility.Visible;
            this.btnMaxmize.Visibility = Visibility.Hidden;

            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            // The screen is chosen from the native window handle, so the window fills whichever
            // monitor it currently sits on, not the primary one.
            System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            int left = currentScreen.WorkingArea.Left;
            int top = currentScreen.WorkingArea.Top;
            int width = currentScreen.WorkingArea.Width;
            int height = currentScreen.WorkingArea.Height;
            // The window is moved to the working area rather than the whole screen bounds, so the
            // taskbar stays uncovered.
            User32Api.MoveWindow(new WindowInteropHelper(this).Handle, left, top, width, height, true);
        }

        private void btnNormal_Click(object sender, RoutedEventArgs e)
        {
            Global.canMoveWindow = true;
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

            // The logical size is multiplied by the DPI scale to match the working-area units that
            // MoveWindow receives. At a scale of 1.5 this gives 1092×672 → 1638×1008.
            int width = (int)(W_WIDTH * dpi.DpiScaleX);
            int height = (int)(W_HEIGHT * dpi.DpiScaleY);
            // Centres the window in the working area, with Math.Max keeping the offset from going
            // negative when the window is larger than the area. Example: a working area 1920×1040
            // at (0,0) with a 1638×1008 window gives left (1920−1638)/2 = 141 and top
            // (1040−1008)/2 = 16.
            int left = (int)(Math.Max(currentScreen.WorkingArea.Width - W_WIDTH * dpi.DpiScaleX, 0) / 2) + currentScreen.WorkingArea.Left;
            int top = (int)(Math.Max(currentScreen.WorkingArea.Height - W_HEIGHT * dpi.DpiScaleY, 0) / 2) + currentScreen.WorkingArea.Top;

            User32Api.MoveWindow(new WindowInteropHelper(this).Handle, left, top, width, height, true);

            this.btnNormal.Visibility = Visibility.Hidden;
            this.btnMaxmize.Visibility = Visibility.Visible;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Instance = null;
            this.Close();
            // After closing, it looks up the main studio window by this title. If that window is
            // found, it is focused and activated so that input returns to it.
            Window mainWindow = Global.GetWindow("Milerel Presenter Studio");
            if (mainWindow != null)
            {
                mainWindow.Focus();
                mainWindow.Activate();
            }
        }

        private void List_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the touch-overscroll boundary feedback, which would
            // otherwise shift the whole window when a list is panned past its end.
            e.Handled = true;
        }

        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Controls.Primitives.Popup)sender).IsOpen = false;
        }

        new public void Show()
        {
            // A second Show call on any instance does nothing while one window is open; the Closed
            // handler set in the constructor clears the slot.
            if (Instance == null)
            {
                Instance = this;
                base.Show();
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            try
            {
                // When a rename box has focus and the press lands outside it, focus moves to the
                // hidden text box, which takes focus away from the rename box. Presses inside the
                // box leave focus alone.
                StudioResources.UserControls.RenameTextBox focusedControl = FocusManager.GetFocusedElement(this) as StudioResources.UserControls.RenameTextBox;
                if (focusedControl != null)
                {
                    if (!Global.IsDownInControl(focusedControl))
                    {
                        txtHidden.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that a failure here does not break normal
                // mouse handling, because base processing has already run.
                Global.LogError($"OnPreviewMouseDown error: {ex}");
            }
        }
    }
}
