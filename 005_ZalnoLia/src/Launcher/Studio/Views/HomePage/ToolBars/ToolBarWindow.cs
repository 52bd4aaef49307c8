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
    /// A small window of the presentation tool bar (persona, preview) that follows the editor's canvas window.
    /// </summary>
    public class ToolBarWindow : Window
    {
        private System.Windows.Forms.Screen currentScreen;
        private double locationTop = -99999999;
        private double locationLeft = -99999999;

        protected ToolBarWindow(SceneListViewModel sceneListViewModel)
        {
            DataContext = sceneListViewModel;

            Loaded += ToolBarWindow_Loaded;
            Unloaded += ToolBarWindow_Unloaded;
            LocationChanged += ToolBarWindow_LocationChanged;
        }

        private void ToolBarWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnReceiveGlobalEvent);
        }

        private void ToolBarWindow_Loaded(object sender, RoutedEventArgs e)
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
                }
            }
            Show();
        }

        protected void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ToolBarWindow_LocationChanged(object sender, EventArgs e)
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
