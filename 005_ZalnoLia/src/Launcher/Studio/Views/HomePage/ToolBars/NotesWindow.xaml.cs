/*
 * Hosts a draggable notes window bound to a scene-list view model, placed either where it was last
 * moved or at the top-right corner of CenterPanelWindow. LocationChanged writes Left and Top into
 * two fields that hold -99999999 until a position exists. Loaded, and a ResetToolbarPosition event
 * received through the Global subscription, decide whether to recompute that position; the
 * subscription lasts from Loaded to Unloaded. Any mouse press inside the window publishes
 * HideSelectionAdorner, and each load hands focus back to CenterPanelWindow after a short delay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Launcher.Studio.Models.Project;
using Launcher.Studio.Common;
using System.Resources;
using Launcher.Studio.ViewModels;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    public partial class NotesWindow : Window
    {
        private System.Windows.Forms.Screen currentScreen;
        private DpiScale dpiScale;
        /// <summary>
        /// -99999999 marks "no position yet" for both coordinates, and Loaded repositions the
        /// window only when both still hold it.
        /// </summary>
        private double locationTop = -99999999;
        private double locationLeft = -99999999;

        public NotesWindow(SceneListViewModel sceneListViewModel)
        {
            InitializeComponent();
            DataContext = sceneListViewModel;

            Loaded += NotesWindow_Loaded;
            Unloaded += NotesWindow_Unloaded;
            LocationChanged += new EventHandler(NotesWindow_LocationChanged);

            // This is a preview (tunnelling) handler, so the publish happens before any child
            // control handles the press.
            PreviewMouseDown += (s, e) =>
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner, null));
            };
        }

        private void NotesWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnReceiveGlobalEvent);
        }

        private void NotesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnReceiveGlobalEvent);

            if (locationTop == -99999999 && locationLeft == -99999999)
            {
                ResetLocation();
            }

            // Waits 500 ms on a worker thread, then goes through the UI dispatcher to focus and
            // activate CenterPanelWindow, so focus returns there after this window has appeared.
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

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            popupNoteInfo.IsOpen = !popupNoteInfo.IsOpen;
        }

        public void Show(System.Windows.Forms.Screen screen, DpiScale temp)
        {
            if (screen != null)
            {
                // Only the first non-null screen is kept, together with its DPI; later calls show
                // the window without replacing them.
                if (currentScreen == null)
                {
                    currentScreen = screen;
                    this.dpiScale = temp;
                }
            }
            this.Show();
        }

        private void GirdNotes_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void NotesWindow_LocationChanged(object sender, EventArgs e)
        {
            locationLeft = this.Left;
            locationTop = this.Top;
        }

        private void OnReceiveGlobalEvent(GlobalEventArgs ages)
        {
            if (ages != null)
            {
                if (ages.CommandType == EnumCommandType.ResetToolbarPosition)
                {
                    // When visible, the window is repositioned at once, but only if Show was given
                    // a screen earlier. When hidden, the marker is restored so that the next
                    // Loaded repositions it.
                    if (this.IsVisible)
                    {
                        if (currentScreen != null)
                        {
                            this.ResetLocation();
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

        /// <summary>
        /// Places the window 24 units below the parent's top and 24 units in from its right edge,
        /// converting through both windows' DPI. For example, a parent Top of 100 at DpiScaleY 1.5
        /// and this window at 1.0 give Top = (100 + 24) × 1.5 / 1.0 = 186. Left uses ActualWidth,
        /// so it is only meaningful once layout has run.
        /// </summary>
        private void ResetLocation()
        {
            DpiScale dpiScale = VisualTreeHelper.GetDpi(this);
            DpiScale parentScreenDpi = VisualTreeHelper.GetDpi(CenterPanelWindow.Instance);
            this.Top = ((CenterPanelWindow.Instance.Top + 24) * parentScreenDpi.DpiScaleY) / dpiScale.DpiScaleY;
            this.Left = ((CenterPanelWindow.Instance.Left + CenterPanelWindow.Instance.ActualWidth - 24 - this.ActualWidth) * parentScreenDpi.DpiScaleX) / dpiScale.DpiScaleX;
        }
    }
}
