/*
 * Confirmation window for a camera initialization problem, offering yes and no buttons and a
 * draggable header. Yes and no close the window with a true or false result. The close button
 * depends on App.ExitApp: it either hands off to the App or closes with false.
 */
using LiveResources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Launcher
{
    /// <summary>
    /// CameraErrorInitializeMsg.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CameraErrorInitializeMsg : Window
    {
        public CameraErrorInitializeMsg()
        {
            InitializeComponent();
            Loaded += CameraErrorInitializeMsg_Loaded;
        }

        private void CameraErrorInitializeMsg_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the window has loaded, handing yesBtn and this window's Dispatcher to
            // App.SetFocusUIElement.
            App.SetFocusUIElement(yesBtn, this.Dispatcher);
        }

        private void CloseWindow(bool ret)
        {
            try
            {
                // WPF throws InvalidOperationException here when the window was opened with Show
                // rather than ShowDialog; swallowing it still lets Close run.
                DialogResult = ret;
            }
            catch (InvalidOperationException ex)
            {

            }
            Close();
        }

        private void yesBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(true);
        }

        private void noBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            // While App.ExitApp is false, this window does not close itself;
            // App.CloseCameraInitializationError is called instead.
            if (!App.ExitApp)
            {
                App app = App.Current as App;
                app.CloseCameraInitializationError();
            }
            else
            {
                CloseWindow(false);
            }
        }

        private void HeaderBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
