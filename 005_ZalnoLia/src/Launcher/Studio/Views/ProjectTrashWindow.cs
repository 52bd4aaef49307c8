/*
 * Shows the project trash in a window bound to the shared ProjectManageViewModel, with its own
 * title-bar buttons for minimize, maximize, restore and close. Maximize and restore skip
 * WindowState and resize through User32Api.MoveWindow: maximize fills the screen's working area,
 * and restore centers a DPI-scaled fixed size. A static Instance records the open window: Show
 * opens one only while Instance is null, and closing clears it again.
 */
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using StudioResources.UserControls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Forms = System.Windows.Forms;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for ProjectTrashWindow.xaml
    /// </summary>
    public partial class ProjectTrashWindow : Window
    {
        /// <summary>
        /// Set by Show and cleared by btnClose_Click or the Closed handler; a non-null value makes
        /// Show do nothing.
        /// </summary>
        public static ProjectTrashWindow Instance { get; private set; }
        /// <summary>
        /// Restored size in device-independent units; btnNormal_Click multiplies it by the DPI
        /// scale because MoveWindow takes pixels.
        /// </summary>
        private const int W_WIDTH = 1092;
        private const int W_HEIGHT = 672;
        private const int SKIP_RECORDING = 2;

        public ProjectTrashWindow()
        {
            this.InitializeComponent();
            this.DataContext = ProjectManageViewModel.Instance;
            this.StateChanged += new System.EventHandler(ProjectMainWindow_StateChanged);
            // Only clears Instance if it still points at this window, so closing some other
            // ProjectTrashWindow leaves the tracked one in place.
            this.Closed += (s, e) => { if (Instance == this) Instance = null; };
        }
        void ProjectMainWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                container.Width = this.Width;
                container.Height = this.Height;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnMaxmize_Click(object sender, RoutedEventArgs e)
        {
            btnNormal.Visibility = Visibility.Visible;
            btnMaxmize.Visibility = Visibility.Hidden;
            
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            // WorkingArea leaves out the taskbar and is in pixels, the same unit MoveWindow uses.
            var screen = Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            int x = screen.WorkingArea.Left;
            int y = screen.WorkingArea.Top;
            int w = screen.WorkingArea.Width;
            int h = screen.WorkingArea.Height;
            
            User32Api.MoveWindow(new WindowInteropHelper(this).Handle, x, y, w, h, true);

        }

        private void btnNormal_Click(object sender, RoutedEventArgs e)
        {
            
            Global.canMoveWindow = true;
            
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            var screen = Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            int w = (int)(W_WIDTH * dpi.DpiScaleX);
            int h = (int)(W_HEIGHT * dpi.DpiScaleY);
            // At 150% scaling, w = 1092 × 1.5 = 1638, and on a 1920-wide working area at left 0, x
            // = (1920 − 1638) / 2 = 141; Math.Max stops a window wider than the area from starting
            // left of it.
            int x = (int)Math.Max((screen.WorkingArea.Width - W_WIDTH * dpi.DpiScaleX) / 2, 0) + screen.WorkingArea.Left;
            int y = (int)Math.Max((screen.WorkingArea.Height - W_HEIGHT * dpi.DpiScaleY) / 2, 0) + screen.WorkingArea.Top;
            
            User32Api.MoveWindow(new WindowInteropHelper(this).Handle, x, y, w, h, true);
            btnNormal.Visibility = Visibility.Hidden;
            btnMaxmize.Visibility = Visibility.Visible;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Instance = null;
            this.Close();
            // Once the window is closed, focus goes back to the window found under this title, if
            // there is one.
            var lsMainWindow = Global.GetWindow("Milerel Presenter Studio");
            if(lsMainWindow != null)
            {
                lsMainWindow.Focus();
                lsMainWindow.Activate();
            }
        }

        private void List_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handling the event keeps WPF from shifting the whole window when touch scrolling
            // passes the list's end.
            e.Handled = true;
        }

        private void TrashWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Delete)
            {
                // PreviewKeyDown runs before child controls see the key, so Delete works wherever
                // focus is inside the window.
                ProjectManageViewModel.Instance.DeleteFromTrash();
            }
        }

        /// <summary>
        /// Because `new` hides Window.Show, this check applies only to calls made through a
        /// ProjectTrashWindow reference.
        /// </summary>
        public new void Show()
        {
            if(Instance == null)
            {
                Instance = this;
                base.Show();
            }           
        }
    }
}
