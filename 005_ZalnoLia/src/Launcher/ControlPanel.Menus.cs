/*
 * Drives the control panel's menus and popups: a pulsing help icon and the audio warning popup,
 * hot key registration as the window state changes, desktop composition, custom layout presets,
 * the recording folder, version and license details, feedback and tutorial windows, and the switch
 * to studio mode. Several handlers write to Properties.Settings.Default and save it straight away,
 * so a change persists the moment it is made. The storyboard sb is shared between
 * AnimateQuestionMark and ShowAudioPopup, and feedbackWindow lives across clicks until its close
 * event releases it. The product info handler depends on DismissAllSubmenu and CheckForNewVersion
 * running before it flips its own toggle.
 */
using Launcher.LocalText;
using LiveResources;
using TextRadioButton = PresenterAvatar.Styles.TextRadioButton;
using RalbeRex;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WinAPI = LiveResources.WinAPI;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Timers;
using System.Net.Http;
using Microsoft.Win32;
using System.Web;
using System.Windows.Media.Effects;
using System.Diagnostics.Eventing.Reader;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Makes the shared storyboard pulse the icon's opacity from its current value down to 0.3
        /// over one second. AutoReverse brings it back up, and Forever repeats the cycle until the
        /// storyboard is stopped.
        /// </summary>
        private void AnimateQuestionMark()
        {
            DoubleAnimation opacityAnimation = new DoubleAnimation(StreamQuestionMark.Opacity, 0.3
                , new TimeSpan(0, 0, 0, 1));
            Storyboard.SetTargetName(opacityAnimation, "StreamQuestionMark");
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(Image.OpacityProperty));

            sb.AutoReverse = true;
            sb.RepeatBehavior = RepeatBehavior.Forever;
            // Clearing the children first means a repeat call replaces the animation on sb instead
            // of adding a second one beside it.
            sb.Children.Clear();
            sb.Children.Add(opacityAnimation);
            // Passing true makes the storyboard controllable, which ShowAudioPopup needs so that
            // sb.Stop(StreamQuestionMark) can end the pulse.
            sb.Begin(StreamQuestionMark, true);
        }

        private void ShowAudioPopup(object sender, MouseEventArgs e)
        {
            // The first hover while the icon is pulsing stops the animation and calls
            // StopQuestionMark, so the pulse does not come back on later hovers.
            if (m_animateQuestionMark)
            {
                sb.Stop(StreamQuestionMark);
                StopQuestionMark();
            }

            if (!AudioWarningPopup.IsOpen)
            {
                AudioWarningPopup.IsOpen = true;
            }
        }

        private void HideAudioPopup(object sender, MouseEventArgs e)
        {
            if (AudioWarningPopup.IsOpen)
            {
                AudioWarningPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// A click flips the popup either way, so a click that follows the mouse-enter open will
        /// close it again.
        /// </summary>
        private void ToggleAudioPopup(object sender, MouseButtonEventArgs e)
        {
            if (!AudioWarningPopup.IsOpen)
            {
                AudioWarningPopup.IsOpen = true;
            }
            else
            {
                AudioWarningPopup.IsOpen = false;
            }
        }

        private void ControlPanel_StateChanged(object sender, EventArgs e)
        {
            // Returning to Normal re-registers the hot key. Minimized and Maximized both fall to
            // default, which unregisters only when ToggleUeBtnChecked is set and the avatar is not
            // shown; in any other case the key stays registered.
            switch (this.WindowState)
            {
                case System.Windows.WindowState.Normal:
                    RegisterHotKey();
                    break;
                default:
                    if (ToggleUeBtnChecked && !IsShowAvatar)
                        UnregisterHotKey();
                    break;
            }
        }

        public bool useWithHangOuts
        {
            get
            {
                return _useWithHangOuts;
            }
            set
            {
                // The equality guard skips redundant updates. Setting IsChecked in code does not
                // raise Click, so syncing the checkbox here cannot call useWithHangOuts_chk_Click
                // again.
                if (_useWithHangOuts == value)
                {
                    return;
                }
                _useWithHangOuts = value;
                useWithHangOuts_chk.IsChecked = value;
            }
        }
        private void useWithHangOuts_chk_Click(object sender, RoutedEventArgs e)
        {
            WinAPI.CompositionAction actionToSet = WinAPI.CompositionAction.DWM_EC_DISABLECOMPOSITION;
            // Disable is the default, so an unchecked or indeterminate (null) checkbox both turn
            // composition off; only IsChecked == true turns it on.
            bool withHangOuts = false;
            if (useWithHangOuts_chk.IsChecked == true)
            {
                actionToSet = WinAPI.CompositionAction.DWM_EC_ENABLECOMPOSITION;
                withHangOuts = true;
            }
            useWithHangOuts = withHangOuts;
            WinAPI.DwmEnableComposition(actionToSet);
        }

        private void UseGoogleQuestionMark_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            useWithHangoutsPopup.IsOpen = true;
        }

        private void UseGoogleQuestionMark_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            useWithHangoutsPopup.IsOpen = false;
        }

        /// <summary>
        /// A click flips the hangouts help popup, which the enter and leave handlers above
        /// otherwise open and close.
        /// </summary>
        private void UseGoogleQuestionMark_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            useWithHangoutsPopup.IsOpen = !useWithHangoutsPopup.IsOpen;
        }

        /// <summary>
        /// There is no backing field: each read goes to the saved settings, and each write is saved
        /// at once.
        /// </summary>
        public bool enableMultiUserMode
        {
            get
            {
                return Properties.Settings.Default.EnableMultiUser;
            }
            set
            {
                Properties.Settings.Default.EnableMultiUser = value;
                Properties.Settings.Default.Save();
            }
        }

        public System.Windows.Window PreviewPanel
        {
            get { return _previewWindow; }
            set { _previewWindow = value; }
        }

        private void ControlPanelPreset_Clicked(object sender, RoutedEventArgs e)
        {
            // A preset click saves the current layout only while save mode is on. Otherwise the
            // radio button just selects its preset.
            if (ToggleSavePresetBtnChecked)
            {
                // Button names map to zero-based slots, so preset_custom_3 saves to slot 2. Any
                // other name saves nothing, but save mode is still turned off below.
                switch ((sender as TextRadioButton).Name)
                {
                    case "preset_custom_1":
                        SaveCustomLayout(0);
                        break;
                    case "preset_custom_2":
                        SaveCustomLayout(1);
                        break;
                    case "preset_custom_3":
                        SaveCustomLayout(2);
                        break;
                    case "preset_custom_4":
                        SaveCustomLayout(3);
                        break;
                }

                // Save mode is turned off after one save, so each save needs the toggle pressed
                // again.
                ToggleSavePresetBtnChecked = false;
            }
        }

        private void transparentSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is cut to an int, so 42.7 becomes 42.
            PersonaTransparentLevel = (int)e.NewValue;

            // Any change in transparency clears the sepia and grayscale effects, both on their
            // buttons and in the saved settings.
            EffectsSepiaSubMenuButton.IsChecked = false;
            EffectsGrayScaleSubMenuButton.IsChecked = false;
            Properties.Settings.Default.ProSepia = false;
            Properties.Settings.Default.ProScale = false;
            Properties.Settings.Default.Save();
        }

        private void AutoVideoFpsButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void hplChangeRecordLocation_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The dialog opens on the current folder. Only OK replaces RecordedLocation, so
                // Cancel keeps the old path.
                dialog.SelectedPath = RecordedLocation;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    RecordedLocation = dialog.SelectedPath;
                }
            }
        }

        private void OpenRecordedLocationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from launching Explorer on the folder is caught and shown as an
                // error box.
                Process.Start("explorer.exe", RecordedLocation);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Milerel Presenter",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CheckForNewVersion()
        {
            // App does the version check. This method copies its result into HasNewVersion and
            // builds the notice from it.
            var app = Application.Current as App;
            app.CheckForNewVersion();
            HasNewVersion = app.HasNewVersion;
            if (HasNewVersion)
            {
                // The architecture suffix comes from the pointer size: 8 bytes gives " (x64)",
                // anything else " (x86)".
                UpdateVersionNotice = string.Format(LocalText.Lang.NewVersionAvailable, app.CloudVersion,
                    app.CurrentVersion + (IntPtr.Size == 8 ? " (x64)" : " (x86)"));
                HasANewVersionPanel.Margin = new Thickness(0, -33, 0, 0);
            }
        }

        /// <summary>
        /// IsChecked is read before the handler flips it at the end, so false here means the info
        /// panel is about to open. On opening, the license panel follows IsTrialLicense; on
        /// closing, it follows EnableLicenseNotification.
        /// </summary>
        private void btn_product_info_Click(object sender, RoutedEventArgs e)
        {
            var s = sender as CustomToggleButton;
            bool showLicenseInfo;
            if (s.IsChecked == false)
            {
                // Closes every other open submenu. This button is still unchecked at this point,
                // so it does not receive a Click of its own.
                DismissAllSubmenu();
                showLicenseInfo = this.IsTrialLicense;
                // This test comes before CheckForNewVersion, so it uses HasNewVersion from any
                // earlier check. The plain version text is set only when that earlier result
                // showed no update.
                if (!HasNewVersion)
                {
                    var app = Application.Current as App;
                    this.version_info_tb.Text = string.Format(LocalText.Lang.VersionFormat,
                        app.CurrentVersion + (IntPtr.Size == 8 ? " (x64)" : " (x86)"));
                }
                CheckForNewVersion();

            }
            else
            {
                showLicenseInfo = this.EnableLicenseNotification;
            }
            if (showLicenseInfo)
            {
                RalbeRex.CheckSubscriptionResult checkSubscriptionResult = new CheckSubscriptionResult();

                var checkToDisableUpgrade = this.CheckToDisableUpgrade(ref checkSubscriptionResult);
                // The license panel is shown only when CheckToDisableUpgrade returns false. When
                // it returns true, the panel keeps whatever visibility it already had.
                if (!checkToDisableUpgrade)
                    this.License_Info_Panel.Visibility = Visibility.Visible;
            }
            else
            {
                this.License_Info_Panel.Visibility = Visibility.Collapsed;
            }

            // The toggle is flipped here by hand. A null IsChecked stays null, which skips the
            // height update below.
            s.IsChecked = !s.IsChecked;
            if (s.IsChecked == true)
            {
                UpdateInfoPanelHeight();
                if (this.EnableLicenseNotification)
                {
                    // When the license notification is enabled, its height is taken off both the
                    // rest height and the total height that UpdateInfoPanelHeight just computed.
                    this.InfoPanelRestHeight -= App.INFO_PANEL_HEIGHT_FOR_LICENSE_NOTIFICATION;
                    this.InfoPanelHeight -= App.INFO_PANEL_HEIGHT_FOR_LICENSE_NOTIFICATION;
                }
            }
            // The account name comes from Google first, then Azure, then the local user name. An
            // empty name hides both the account label and the name field; they are not shown again
            // here.
            if (Properties.Settings.Default.GoogleLogin == true)
            {
                var username = Properties.Settings.Default.GoogleUsername;
                if (!string.IsNullOrEmpty(username))
                    this.txtUserName.Text = username;
                else
                {
                    this.txtAccount.Visibility = Visibility.Collapsed;
                    this.txtUserName.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (Properties.Settings.Default.IsAzureLogin == true)
                {
                    var username = Properties.Settings.Default.AzureUserName;
                    if (!string.IsNullOrEmpty(username))
                        this.txtUserName.Text = username;
                    else
                    {
                        this.txtAccount.Visibility = Visibility.Collapsed;
                        this.txtUserName.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    var username = Properties.Settings.Default.UserName;
                    if (!string.IsNullOrEmpty(username))
                        this.txtUserName.Text = username;
                    else
                    {
                        this.txtAccount.Visibility = Visibility.Collapsed;
                        this.txtUserName.Visibility = Visibility.Collapsed;
                    }
                }

            }
        }

        private void DismissAllSubmenu()
        {
            // Walks the siblings of btn_effect in the visual tree. Each checked CustomToggleButton
            // or RoundCornerButton gets a Click, so its own handler closes its submenu; unchecked
            // ones are left alone.
            var parent = VisualTreeHelper.GetParent(this.btn_effect) as UIElement;
            if (parent != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child is CustomToggleButton)
                    {
                        var ch = child as CustomToggleButton;
                        if (ch.IsChecked.HasValue && ch.IsChecked.Value)
                        {
                            ch.RaiseEvent(new RoutedEventArgs(CustomToggleButton.ClickEvent));
                        }
                    }
                    else if (child is RoundCornerButton)
                    {
                        var ch = child as RoundCornerButton;
                        if (ch.IsChecked)
                        {
                            ch.RaiseEvent(new RoutedEventArgs(RoundCornerButton.ClickEvent));
                        }
                    }
                }
            }
            // PersonaPositionSubMenu_MouseMove runs on the UI thread: Dispatcher.Invoke is used
            // when the caller is on another thread, otherwise it is called directly.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    this.PersonaPositionSubMenu_MouseMove(null, null);
                }));
            }
            else
            {
                this.PersonaPositionSubMenu_MouseMove(null, null);
            }
        }

        private void Feedback_Click(object sender, RoutedEventArgs e)
        {

            // The window is created once and then reused. The close handler is attached only when
            // the window is created, so it is never attached twice.
            if (feedbackWindow == null)
            {
                feedbackWindow = new FeedbackWindow();
                feedbackWindow.CloseEvent += FeedbackWindow_CloseEvent;
            }

            // The owner is set again on every show, because the close handler clears it.
            feedbackWindow.Owner = Window.GetWindow(this);
            feedbackWindow.Show();

        }
        private void FeedbackWindow_CloseEvent(object sender, bool e)
        {
            // Only a true flag releases the window, so the next click creates a new one. With
            // false the instance is kept and shown again later.
            if (e)
            {
                Thread.Sleep(100);
                feedbackWindow.Owner = null;
                feedbackWindow = null;
            }
        }

        private void SupportCenter_Click(object sender, RoutedEventArgs e)
        {
            string url = "http://support.example/";
            // The support address is opened by starting it as a process with ProcessStartInfo.
            Process.Start(new ProcessStartInfo(url));
        }

        private void AboutTutorial_Click(object sender, RoutedEventArgs e)
        {
            var app = Application.Current as App;
            // The onboarding panel is kept on App and created on first use, so later clicks show
            // the same instance.
            if (app.m_onboardingPanel == null)
            {

                app.m_onboardingPanel = new Onboarding();

            }

            app.m_onboardingPanel.Show();
        }

        public void UpdateLicenseEndedText(LoginResult loginResult)
        {
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Control.MousePosition);
            // Moves the window to the screen under the mouse, with its left edge one third of the
            // way across the working area. A working area at Left 0 with Width 1920 gives Left
            // 640.
            this.Left = screen.WorkingArea.Left + screen.WorkingArea.Width / 3;
            // The renew button and paid notice are defaults. The enterprise and paid-expired cases
            // change only the main text, while Subscribed and any other status switch all three to
            // the trial texts.
            this.LicenseEndedBtnText = Lang.Renew;
            this.LicenseEndedGuide = Lang.Expired_Paid_Notif;
            switch (
            loginResult.subscriptionStatus)
            {

                case SubscriptionStatus.EnterpriseSubscription:
                    LicenseEndedText = Lang.Expired_Domain;
                    break;
                case SubscriptionStatus.PaidExpired:
                    LicenseEndedText = Lang.Expired_Paid;
                    break;
                case SubscriptionStatus.Subscribed:
                default:
                    LicenseEndedText = Lang.Expired_Trial;
                    LicenseEndedBtnText = Lang.Mp_UpgradePlan;
                    LicenseEndedGuide = Lang.Expired_Trial_Notif;
                    break;
            }
            this.btnSwitchToStudio.Visibility = Visibility.Hidden;
        }

        public bool IsEnabledSwitchToStudioButton
        {
            get { return _IsEnabledSwitchToStudioButton; }
            // PropertyChanged is raised on every set, even when the value has not changed.
            set { this._IsEnabledSwitchToStudioButton = value; OnPropertyChanged("IsEnabledSwitchToStudioButton"); }
        }

        private void btn_studio_mode_Click(object sender, RoutedEventArgs e)
        {
            // isBreak is set before the mode switch. The window is hidden and studio mode started
            // only when CloseProMode returns false; when it returns true, nothing more happens.
            isBreak = true;
            var app = Application.Current as App;
            if (app != null)
            {
                if (app.CloseProMode())
                {

                }
                else
                {
                    Hide();
                    app.StartStudioMode();
                }
            }

        }

        private void RememberLauncherMode_StateChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            FlatMenuToggleButton cb = sender as FlatMenuToggleButton;
            // The toggle state is saved as the remember flag. When it is on, "Pro" is stored as
            // the chosen mode; when it is off, the stored mode is left as it was.
            Properties.Settings.Default.RememberLauncherMode = cb.IsChecked;
            if (Properties.Settings.Default.RememberLauncherMode)
            {
                Properties.Settings.Default.ChoosenLauncherMode = "Pro";
            }
            Properties.Settings.Default.Save();
        }
    }
}
