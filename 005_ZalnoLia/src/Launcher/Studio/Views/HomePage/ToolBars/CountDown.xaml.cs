/*
 * Counts down when loaded: a background task shows 3, 2 and 1 one second apart, then replaces the
 * text with an image, and a second later closes the window that hosts the control.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// CountDown.xaml 的交互逻辑
    /// </summary>
    public partial class CountDown : UserControl
    {
        public CountDown()
        {
            InitializeComponent();
            this.Loaded += CountDown_Loaded;
        }

        private void CountDown_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                // Starting at 4 and decrementing before each UI update gives 3, 2, 1, then 0 for
                // the image and -1 for the close.
                int count = 4;
                while (true)
                {
                    if (count < -1)
                        return;

                    count = count - 1;
                    // Invoke blocks until the UI thread finishes, so the captured count is read
                    // before the next decrement.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (count == -1)
                        {
                            Window window = Window.GetWindow(this);
                            if (window != null)
                                window.Close();
                        }
                        else if (count == 0)
                        {
                            txtCount.Visibility = Visibility.Collapsed;
                            imgCount.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            txtCount.Text = count.ToString();
                        }
                    });

                    Thread.Sleep(1000);
                }
            });
        }
    }
}
