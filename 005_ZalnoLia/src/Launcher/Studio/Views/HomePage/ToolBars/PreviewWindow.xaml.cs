using Launcher.Studio.Common;
using Launcher.Studio.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// The preview window of the presentation tool bar.
    /// </summary>
    public partial class PreviewWindow : Window
    {
        private System.Windows.Forms.Screen currentScreen;
        private DpiScale dpiScale;
        private double locationTop = -99999999;
        private double locationLeft = -99999999;

        public PreviewWindow(SceneListViewModel sceneListViewModel)
        {
            InitializeComponent();
            DataContext = sceneListViewModel;

            Loaded += PreviewWindow_Loaded;
            Unloaded += PreviewWindow_Unloaded;
            LocationChanged += PreviewWindow_LocationChanged;
        }

        private void PreviewWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnReceiveGlobalEvent);
        }

        private void PreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnReceiveGlobalEvent);

            if (locationTop == -99999999 && locationLeft == -99999999)
            {
                ResetLocation();
            }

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
            Show();
        }

        private void GridPreview_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void PreviewWindow_LocationChanged(object sender, EventArgs e)
        {
            locationLeft = Left;
            locationTop = Top;
        }

        private void OnReceiveGlobalEvent(GlobalEventArgs ages)
        {
            if (ages != null && ages.CommandType == EnumCommandType.ResetToolbarPosition)
            {
                if (IsVisible)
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

        private void ResetLocation()
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            DpiScale parentScreenDpi = VisualTreeHelper.GetDpi(CenterPanelWindow.Instance);
            Top = ((CenterPanelWindow.Instance.Top + CenterPanelWindow.Instance.ActualHeight - 24 - ActualHeight) * parentScreenDpi.DpiScaleY) / dpi.DpiScaleY;
            Left = ((CenterPanelWindow.Instance.Left + 24) * parentScreenDpi.DpiScaleX) / dpi.DpiScaleX;
        }
    }
}
