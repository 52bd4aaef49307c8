/*
 * Borderless window shown for a camera problem. On load it shows the previously selected camera's
 * name and plays a GIF from the application folder. Its buttons close the window or open the
 * Windows camera privacy settings.
 */
using StudioResources.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using Launcher.Studio.Common;

namespace Launcher.Studio.Views.SettingsViews
{    
    public partial class CameraErrorWin : Window
    {
        public CameraErrorWin()
        {
            InitializeComponent();
            this.Loaded += CameraErrorWin_Loaded;
        }

        private void CameraErrorWin_Loaded(object sender, RoutedEventArgs e)
        {
            camereaName.Text = Global.GetPreviousSelectedCameraName();
            // Path is the application base directory plus videoFile\camera.gif.
            fileGif.Source = new Uri(String.Format(@"{0}videoFile\camera.gif", AppDomain.CurrentDomain.BaseDirectory));
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnChangeCamera_Click(object sender, RoutedEventArgs e)
        {
            // The ms-settings URI opens the webcam privacy page in Windows Settings.
            Process.Start("ms-settings:privacy-webcam");
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement ele = sender as MediaElement;
            ele.Position = ele.Position.Add(TimeSpan.FromMilliseconds(1));
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging only starts while the left button is held, which lets the borderless window
            // be moved.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
