/*
 * Shows a given URL in a dialog that can be dragged by its header and closed with OK or Cancel,
 * which set DialogResult to true or false. The URL button copies the text to the clipboard and
 * shows a notification border. A one-shot timer hides that border five seconds later. The
 * animating flag is shared by the button handler and the timer callback, so clicks while the
 * notice is showing neither restart the timer nor extend the display.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Timers;


namespace LiveResources
{
    /// <summary>
    /// BroadcastURLDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BroadcastURLDialog : Window
    {
        private System.Timers.Timer animationTimer;
        private bool animating;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BroadcastURLDialog(string url)
        {
            InitializeComponent();

            URL.Text = url;

            animationTimer = new System.Timers.Timer();
            animationTimer.Interval = 5000;
            // Fires once per Start, so each shown notice gets exactly one hide callback.
            animationTimer.AutoReset = false;
            animationTimer.Elapsed += animationTimer_Elapsed;
        }

        /// <summary>
        /// 読み込み時イベントハンドラ
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void animationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler re-queues
            // itself on the UI dispatcher, because NotificationBorder may only be touched there.
            if (!Dispatcher.CheckAccess())
            {

                Dispatcher.BeginInvoke(new Action(
                    () => animationTimer_Elapsed(sender, e)));

                return;
            }
            StopAnimation();
        }

        private void StopAnimation()
        {
            NotificationBorder.Visibility = Visibility.Hidden;

            animating = false;
        }


        private void StartAnimation()
        {
            if (!animating)
            {

                animating = true;

                NotificationBorder.Visibility = Visibility.Visible;

                animationTimer.Start();
            }
        }



        /// <summary>
        /// OKボタンクリックイベントハンドラ
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// マウスダウンイベントハンドラ
        /// </summary>
        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so presses of other buttons are
            // ignored here.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        
        /// <summary>
        /// Cancelボタンクリックイベントハンドラ
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void CopyURL()
        {
            //リトライ回数
            const int threadSleepLoopMax = 10;

            // SetData can throw while another process holds the clipboard, so up to ten attempts
            // are made. After the last failure the copy is silently skipped.
            for (int index = 0; index < threadSleepLoopMax; index++)
            {
                try
                {
                    //クリップボードへ格納
                    System.Windows.Clipboard.SetData(DataFormats.UnicodeText, URL.Text);
                    //正常に保存できた場合ループを抜ける
                    break;
                }
                catch
                {
                    //失敗した場合、sleepしてループ内の処理をリトライ
                    System.Threading.Thread.Sleep(0x0A);
                }
            }
        }

        private void UrlButton_Click(object sender, RoutedEventArgs e)
        {
            this.CopyURL();
            StartAnimation();
        }
    }
}
