/*
 * Runs a two-step onboarding window. Step picks the tour button's caption from a map that
 * OnLanguageChanged fills, so the map must be filled before Step or Loaded reads it. On load, the
 * window centres itself on the screen under the mouse and installs a message hook that stops it
 * moving unless the left button is held. Skip, exit and finishing the tour all go through CloseMe,
 * which stores DontShowHelp and asks the App to close the panel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Launcher.LocalText;
using Launcher.Properties;
using WinInterop = System.Windows.Interop;


namespace Launcher
{
    /// <summary>
    /// Onboarding.xaml 的交互逻辑
    /// </summary>
    public partial class Onboarding : Window, System.Windows.Markup.IComponentConnector
    {

        #region 构造函数

        /// <summary>
        /// Setting the current value does nothing. Any other value refreshes the caption from
        /// mBtnTextMap, which only has keys 0 and 1, so any other value makes the dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public int Step
        {
            get { return _currentStepIndex; }
            set
            {
                if (_currentStepIndex == value)
                    return;
                _currentStepIndex = value;
                onboarding_tour_btn.Text = mBtnTextMap[_currentStepIndex];
            }
        }
        Dictionary<int, string> mBtnTextMap = new Dictionary<int, string>();
        int _currentStepIndex = 0;

        public Onboarding()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because it writes to onboarding_tour_btn and
            // fills the map that Loaded reads.
            this.OnLanguageChanged();
            this.Topmost = true;
        }

        #endregion

        #region 事件相关

        public void OnLanguageChanged()
        {
            mBtnTextMap[0] = Lang.NextText;
            mBtnTextMap[1] = Lang.StartUsingPresenterText;
            // The map is updated on the calling thread. The caption update is sent to the window's
            // dispatcher when the call comes from another thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    onboarding_tour_btn.Text = mBtnTextMap[_currentStepIndex];
                }));
            }
            else
            {
                this.onboarding_tour_btn.Text = mBtnTextMap[_currentStepIndex];

            }
        }

        /// <summary>
        /// Saves DontShowHelp as true before asking the App to close the onboarding panel.
        /// Window_Closed also calls this method.
        /// </summary>
        private void CloseMe()
        {
            Settings.Default.DontShowHelp = true;
            Settings.Default.Save();
            var app = Application.Current as App;
            app.CloseOnBoardingPanel();
        }

        #endregion


        #region UI Thread

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Control.MousePosition);
            var app = (Application.Current as App);
            app.GetTransformMatrix(this);
            // M11 is the horizontal scale. It is clamped to at least 1, so the working area is
            // never enlarged. For example, a 2880-pixel-wide area at 1.5 becomes 1920 units, so a
            // 600-wide window gets Left = (1920 - 600) / 2 = 660.
            var scaling = app.CurrentMatrix.M11;
            if (scaling < 1)
                scaling = 1;
            Left = screen.WorkingArea.Left / scaling + ((screen.WorkingArea.Width / scaling) - Width) / 2;
            Top = screen.WorkingArea.Top / scaling + ((screen.WorkingArea.Height / scaling) - Height) / 2;

            // This sets the field directly, bypassing the setter's equality check, so the caption
            // is refreshed explicitly.
            _currentStepIndex = 0;
            onboarding_tour_btn.Text = mBtnTextMap[_currentStepIndex];
            var source = HwndSource.FromHwnd(new WinInterop.WindowInteropHelper(this).Handle);
            source.AddHook(new HwndSourceHook(WndProc));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            CloseMe();
        }


        private void onboarding_tour_btn_Click(object sender, RoutedEventArgs e)
        {
            // On step 0 the button acts like the second toggle: it sets Step to 1 and checks that
            // toggle. On step 1 it closes the window.
            if (Step <= 0)
            {
                onboarding_toggle_showcase_step2_Click(onboarding_toggle_showcase_step2, e);
                onboarding_toggle_showcase_step2.IsChecked = true;
                return;
            }
            CloseMe();
        }

        private void onboarding_toggle_showcase_step2_Click(object sender, RoutedEventArgs e)
        {
            Step = 1;
        }

        private void onboarding_hpl_skip_Click(object sender, RoutedEventArgs e)
        {
            CloseMe();
        }

        private void onboarding_btn_minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void onboarding_btn_exit_Click(object sender, RoutedEventArgs e)
        {
            CloseMe();
        }

        private void Header_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void onboarding_hpl_learnmore_Click(object sender, RoutedEventArgs e)
        {
            var url = Settings.Default.CloudServerPrefix + "products/presenter";
            var ps = new System.Diagnostics.ProcessStartInfo(url);
            System.Diagnostics.Process.Start(ps);
        }

        private void onboarding_toggle_showcase_step1_Click(object sender, RoutedEventArgs e)
        {
            Step = 0;
        }

        const int WM_WINDOWPOSCHANGING = 0x0046;
        const uint SWP_NOMOVE = 0x0002;
        /// <summary>
        /// While the left mouse button is up, SWP_NOMOVE is added to every pending position change,
        /// so the window moves only during a held-button DragMove. The struct is written back in
        /// place. handled stays false, so default processing still runs.
        /// </summary>
        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_WINDOWPOSCHANGING:
                    if (System.Windows.Input.Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                    {
                        var windowPos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                        windowPos.flags |= SWP_NOMOVE;
                        Marshal.StructureToPtr(windowPos, lParam, false);
                    }
                    break;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Sequential layout keeps the fields in the native WINDOWPOS order, because lParam is read
        /// and rewritten through this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }
        #endregion
    }
}
