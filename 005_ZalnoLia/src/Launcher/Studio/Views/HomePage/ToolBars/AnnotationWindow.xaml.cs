/*
 * Runs a floating annotation toolbar window that is bound to an AnnotationViewModel and positioned
 * against CenterPanelWindow. On load it subscribes to global events and copies the view model's
 * color into the toolbar's color panel. On the first load it places itself, then after half a
 * second hands focus back to the center panel. Every move is recorded in locationLeft/locationTop.
 * A ResetToolbarPosition event either repositions a visible window at once or clears the record so
 * the next load repositions it. Unloaded removes the subscription that Loaded added.
 */
using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.Annotation;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// AnnotationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AnnotationWindow : Window
    {
        private System.Windows.Forms.Screen currentScreen;
        private System.Windows.DpiScale dpiScale;

        /// <summary>
        /// -99999999 in both fields marks "no position recorded yet"; Loaded and
        /// OnReceiveGlobalEvent test or restore this marker.
        /// </summary>
        private double locationTop = -99999999;
        private double locationLeft = -99999999;

        public AnnotationWindow(AnnotationViewModel viewModel)
        {
            InitializeComponent();

            // Loaded subscribes to Global and Unloaded unsubscribes, so the handler is registered
            // only while the window is loaded.
            Loaded += AnnotationWindow_Loaded;
            Unloaded += AnnotationWindow_Unloaded;

            AnnotationViewModel = viewModel;
            DataContext = viewModel;

            LocationChanged += AnnotationWindow_LocationChanged;
        }

        private void AnnotationWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnReceiveGlobalEvent);
        }

        public AnnotationViewModel AnnotationViewModel { get; private set; }

        private void AnnotationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnReceiveGlobalEvent);

            if (AnnotationViewModel != null)
                annotationBar.colorPanel.SetSelectedColor(AnnotationViewModel.PanelSelectedColor);
            // Runs only when no move has been recorded, either on the first load or after a reset
            // arrived while the window was hidden, so a position the user dragged to is kept.
            if (locationTop == -99999999 && locationLeft == -99999999) //首次加载
            {
                ResetLocation();
            }
            // The wait runs on a pool thread, then Dispatcher.Invoke returns to the UI thread,
            // where focus and activation go back to CenterPanelWindow rather than staying on this
            // toolbar.
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(500);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CenterPanelWindow.Instance.Focus();
                    CenterPanelWindow.Instance.Activate();
                });
            });
        }

        /// <summary>
        /// Keeps the first non-null screen and DPI it receives; later calls show the window but do
        /// not replace them.
        /// </summary>
        public void Show(System.Windows.Forms.Screen screen, DpiScale temp)
        {
            if (screen != null)
            {
                if (currentScreen == null)
                {
                    currentScreen = screen;
                    dpiScale = temp;
                }
            }
            base.Show();
        }

        private void GridAnnotation_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Fires for drags and for ResetLocation's own Top/Left assignments alike, so the marker is
        /// overwritten as soon as the window is placed.
        /// </summary>
        private void AnnotationWindow_LocationChanged(object sender, System.EventArgs e)
        {
            locationLeft = this.Left;
            locationTop = this.Top;
        }

        /// <summary>
        /// 响应主窗体是否发生变化
        /// </summary>
        private void OnReceiveGlobalEvent(GlobalEventArgs ages)
        {
            if (ages != null)
            {
                if (ages.CommandType == EnumCommandType.ResetToolbarPosition)
                {
                    // A visible window with a known screen is moved now, and a visible window
                    // without a screen is left alone. A hidden window gets the marker back, so its
                    // next Loaded repositions it.
                    if (this.IsVisible)
                    {
                        if (currentScreen != null)
                        {
                            ResetLocation();
                        }
                    }
                    else
                    {
                        locationTop = -99999999;
                        locationLeft = -99999999;
                    }
                }
            }
        }

        private void ResetLocation()
        {
            // Offsets are taken in the center panel's units and rescaled by the ratio of the two
            // windows' DPI. For example, Top 100, center DPI 1.5 and own DPI 1.0 give
            // (100+282)*1.5/1.0 = 573.
            DpiScale dpiScale1 = System.Windows.Media.VisualTreeHelper.GetDpi(this);
            DpiScale dpiScale2 = System.Windows.Media.VisualTreeHelper.GetDpi(CenterPanelWindow.Instance);

            this.Top = (CenterPanelWindow.Instance.Top + 282) * dpiScale2.DpiScaleY / dpiScale1.DpiScaleY;
            // Aligns this window's right edge 24 units inside the center panel's right edge. For
            // example, Left 200, width 800 and own width 60 at equal DPI give 200+800-24-60 = 916.
            this.Left = (CenterPanelWindow.Instance.Left + CenterPanelWindow.Instance.ActualWidth - 24 - this.ActualWidth) * dpiScale2.DpiScaleX / dpiScale1.DpiScaleX;
        }
    }
}
