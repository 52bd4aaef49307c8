/*
 * Error window tied to the owner passed in, showing whatever message the caller supplies through
 * SetErrorContent. Its header can be dragged, and its close button either defers to the App or
 * closes the window depending on App.ExitApp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Launcher
{
    /// <summary>
    /// CameraErrorMsg.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CameraErrorMsg : Window
    {
        public CameraErrorMsg(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Loaded += CameraErrorMsg_Loaded;
        }

        private void CameraErrorMsg_Loaded(object sender, RoutedEventArgs e)
        {
            App.SetFocusUIElement(CloseButton, this.Dispatcher);

        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The window closes itself only when App.ExitApp is true; otherwise
            // App.CloseCameraError is called and the window is left as it is.
            if (!App.ExitApp)
            {
                App app = App.Current as App;
                app.CloseCameraError();
            }
            else
            {
                Close();
            }
        }

        public void SetErrorContent(string errMsg)
        {
            txtErrorContent.Text = errMsg;
        }

        private void HeaderBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
