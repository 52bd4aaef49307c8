/*
 * Drives the control panel's four layout preset buttons, their hover and extend menus, the sepia
 * and grayscale effect toggles, and the avatar window with its saved settings. Each preset has a
 * row in m_PresetMixMap that links its extend-menu button [0], its radio button [1], its UeLayout
 * [2] and the string sent to the app on click [3]. A preset click applies the layout, refreshes
 * the hover state, and for default layouts repeats the layout and moves m_desktopUeWin after a
 * short delay. A dispatcher timer and the mouse-move checks close hover and extend menus once the
 * pointer leaves them. Avatars_Button_Click builds the avatar view model, wires its events to
 * Properties.Settings and app.m_liveController, and shows one avatar window under a lock.
 */
using Infralution.Localization.Wpf;
using LiveResources;
using Microsoft.Win32;
using Launcher;
using Launcher.LocalText;
using Launcher.Manager;
using Launcher.Studio.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using nQuant;
using PresenterAvatar;
using PresenterAvatar.ViewModels;
using FenvoZa;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Security.Principal;
using System.Threading;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;
using WinForms = System.Windows.Forms;
using WindowsInput;
using System.Security.Policy;
using System.Security.Cryptography;

namespace Launcher
{
    public partial class ControlPanel : Window
    {

        /// <summary>
        /// Shared click handler for presets 0 to 3. IsStillMouseOver is cleared on all four buttons
        /// first, so only the clicked one can be marked as hovered again by PresetMouseOver at the
        /// end.
        /// </summary>
        private void presetx_px_Click(Object sender, int index)
        {
            App app = Application.Current as App;

            preset_p1.IsStillMouseOver = preset_p2.IsStillMouseOver = preset_p3.IsStillMouseOver = preset_p4.IsStillMouseOver = false;

            currentPresetsXIndex = index;
            // The predefined layout is applied only when the saved layout is flagged IsDefault and
            // the desktop window exists. Custom layouts skip this step.
            if (Properties.Settings.Default.CustomLayouts.Layouts[index].IsDefault && m_desktopUeWin != null)
            {
                PresetPredefined(index, app.CurrentUeScreenRec);
            }

            // Element 3 of the preset row must be a string, because the cast throws if it holds
            // any other type.
            app.m_controlPanel_ButtonClicked((string)m_PresetMixMap[index][3]);

            CleanAllPresetPosition();
            PresetMouseOver(sender, index);
            // Default layouts get a second pass 500 ms later, after the click's other work has
            // run. A plain thread only waits, and all window work is marshalled back to the UI
            // thread through Dispatcher.Invoke.
            if (Properties.Settings.Default.CustomLayouts.Layouts[index].IsDefault)
            {
                new Thread(() =>
                {
                    Thread.Sleep(500);
                    this.Dispatcher.Invoke(() =>
                    {
                        // Checked again inside the delayed callback because m_desktopUeWin can
                        // become null during the wait.
                        if (m_desktopUeWin != null)
                        {
                            PresetPredefined(index, app.CurrentUeScreenRec);
                            // Only Top is scaled by m_desktopUeWin.dpi, and Left is passed
                            // unchanged. For example, Top 100 at dpi 1.5 gives y 150. The int
                            // casts truncate the values, so 150.9 becomes 150.
                            MoveWindow(new WindowInteropHelper(m_desktopUeWin).Handle, (int)Properties.Settings.Default.CustomLayouts.Layouts[index].Left, (int)(Properties.Settings.Default.CustomLayouts.Layouts[index].Top * m_desktopUeWin.dpi), (int)m_desktopUeWin._actually_width, (int)m_desktopUeWin._actually_height, true);
                            // Runs only after the window has been moved to the preset position.
                            m_desktopUeWin.ComputeToWorkWithUeScreen(0);
                        }
                    });
                }).Start();
            }
        }

        /// <summary>
        /// The four click wrappers differ only in the index they pass, which selects the row in
        /// m_PresetMixMap and in CustomLayouts.Layouts.
        /// </summary>
        private void preset_p1_Click(Object sender, RoutedEventArgs e)
        {
            presetx_px_Click(sender, 0);
        }
        private void preset_p2_Click(Object sender, RoutedEventArgs e)
        {
            presetx_px_Click(sender, 1);
        }
        private void preset_p3_Click(Object sender, RoutedEventArgs e)
        {
            presetx_px_Click(sender, 2);
        }
        private void preset_p4_Click(Object sender, RoutedEventArgs e)
        {
            presetx_px_Click(sender, 3);
        }
        /// <summary>
        /// Returns false for null, so callers can pass m_CurrentHoverMenu even when no extend menu
        /// is open.
        /// </summary>
        private bool MouseInAControl(FrameworkElement aControl)
        {
            if (aControl == null)
            {
                return false;
            }
            return aControl.IsMouseOver;
        }
        /*
       * extend menu should be hidden if 
       *  --- the mouse is not in by the current control or the extend menu
       */
        private void dispatcherTimerPresetExMenu_Tick(object sender, EventArgs e)
        {
            // The current hover menu is checked first, and the extend menu is checked only if the
            // pointer is not on it. Passing m_CurrentHoverMenu back means the reopen path sees the
            // same menu and does not close the popup first.
            bool b = this.MouseInAControl(m_CurrentHoverMenu);
            if (!b)
            {
                b = this.MouseInAControl(preset_hover_menu_extend_menu);
            }
            preset_hover_menu_extend_menu_Open(b, m_CurrentHoverMenu);
        }
        /// <summary>
        /// With b true the extend menu opens for hoverMenu and the timer keeps polling. With b
        /// false the menu is hidden, the timer stops and the current hover menu is forgotten.
        /// </summary>
        private void preset_hover_menu_extend_menu_Open(bool b, ContentControl hoverMenu)
        {
            if (b)
            {
                preset_hover_menu_hint.IsOpen = false;
                // When a different preset's hover menu asks for the popup, it is closed before
                // being reopened, so it opens afresh for the new menu.
                if (hoverMenu != m_CurrentHoverMenu)
                {
                    preset_hover_menu_extend_menu.IsOpen = false;
                }
                preset_hover_menu_extend_menu.IsOpen = true;
                preset_hover_menu_extend_menu.Visibility = Visibility.Visible;
                dispatcherTimerPresetExMenu.Start();
                m_CurrentHoverMenu = hoverMenu;
            }
            else
            {
                // Closing also hides the popup and stops the timer, so no ticks run while no
                // extend menu is shown.
                preset_hover_menu_extend_menu.IsOpen = false;
                preset_hover_menu_extend_menu.Visibility = Visibility.Hidden;
                dispatcherTimerPresetExMenu.Stop();
                m_CurrentHoverMenu = null;
                // The reset-to-default hint comes back only if PresetMouseOver chose a hint type
                // for the current preset.
                if (m_PresetX_Current != PresetHoverMenuType.PRESETX_HOVER_UNKNOWN)
                {
                    preset_hover_menu_hint.IsOpen = true;
                }
            }
        }
        /// <summary>
        /// mIsPresetHoverMenuExt is true only when PresetMouseOver found an unchecked preset with
        /// its custom layout enabled. Entering a hover menu opens the extend menu only in that
        /// case, and otherwise it closes it.
        /// </summary>
        private void preset_p1_hover_menu_MouseEnter(object sender, RoutedEventArgs e)
        {
            preset_hover_menu_extend_menu_Open(mIsPresetHoverMenuExt, sender as ContentControl);
        }
        private void preset_p2_hover_menu_MouseEnter(object sender, RoutedEventArgs e)
        {
            preset_hover_menu_extend_menu_Open(mIsPresetHoverMenuExt, sender as ContentControl);
        }
        private void preset_p3_hover_menu_MouseEnter(object sender, RoutedEventArgs e)
        {
            preset_hover_menu_extend_menu_Open(mIsPresetHoverMenuExt, sender as ContentControl);
        }
        private void preset_p4_hover_menu_MouseEnter(object sender, RoutedEventArgs e)
        {
            preset_hover_menu_extend_menu_Open(mIsPresetHoverMenuExt, sender as ContentControl);
        }
        /// <summary>
        /// Each mouse move checks all four preset and hover-menu pairs, so a hover menu left by the
        /// pointer is hidden even if its own leave event was missed.
        /// </summary>
        private void PersonaPositionSubMenu_MouseMove(object sender, RoutedEventArgs e)
        {
            CheckToDisableHoverMenu(preset_p1, preset_p1_hover_menu);
            CheckToDisableHoverMenu(preset_p2, preset_p2_hover_menu);
            CheckToDisableHoverMenu(preset_p3, preset_p3_hover_menu);
            CheckToDisableHoverMenu(preset_p4, preset_p4_hover_menu);
        }
        /// <summary>
        /// A Collapsed hover menu means PresetMouseOver chose no menu for that preset, so there is
        /// nothing to check. A Hidden menu is still checked on each move.
        /// </summary>
        private void CheckToDisableHoverMenu(ContentControl sourceControl, ContentControl hoverControl)
        {
            if (hoverControl.Visibility == Visibility.Collapsed)
            {
                return;
            }
            ImageRadioButton imgRadioBtn = sourceControl as ImageRadioButton;
            // sourceControl must be an ImageRadioButton, because the as-cast result is used
            // without a null check. Every caller here passes preset_p1 to preset_p4.
            if (imgRadioBtn.IsChecked.HasValue && imgRadioBtn.IsChecked.Value)
            {
                // A checked preset has no extend menu, so its hover menu closes as soon as the
                // pointer is outside both the button and the hover menu.
                if (!MouseInAControl(sourceControl) && !MouseInAControl(hoverControl))
                {
                    imgRadioBtn.IsStillMouseOver = false;
                    hoverControl.Visibility = Visibility.Hidden;
                    preset_hover_menu_hint.IsOpen = false;
                }
            }
            else
            {
                if (!MouseInAControl(sourceControl))
                {
                    // For an unchecked preset the hover menu closes at once if no extend menu is
                    // open. If one is open, the hover menu stays while the pointer is on the
                    // extend menu or on the hover menu.
                    if (m_CurrentHoverMenu == null || (!MouseInAControl(preset_hover_menu_extend_menu) && !MouseInAControl(hoverControl)))
                    {
                        imgRadioBtn.IsStillMouseOver = false;
                        hoverControl.Visibility = Visibility.Hidden;
                        preset_hover_menu_hint.IsOpen = false;
                        return;
                    }
                }
                // Reached while the pointer is still on the button or on one of its menus, so the
                // button keeps its hovered state.
                imgRadioBtn.IsStillMouseOver = true;
            }
        }

        /// <summary>
        /// The fixed count of 4 matches the four rows of m_PresetMixMap and the four preset
        /// buttons.
        /// </summary>
        private void UpdatePresetUICorespondingWithDataForAll()
        {
            for (int index = 0; index < 4; index++)
            {
                UpdatePresetUICorespondingWithPresetXData(index);
            }
        }

        /// <summary>
        /// Picks the images and image margin for one preset from its layout, then passes the same
        /// index and map to m_desktopUeWin, which must be set because it is used without a null
        /// check.
        /// </summary>
        private void UpdatePresetUICorespondingWithPresetXData(int index)
        {
            UeLayout layout = (UeLayout)m_PresetMixMap[index][2];
            ImageRadioButton btn = (ImageRadioButton)m_PresetMixMap[index][1];

            // The comparison is strict, so a Scale equal to App.UE_SCALE_CONSIDER_AS_STANDING gets
            // the sitting images.
            if (layout.Scale > App.UE_SCALE_CONSIDER_AS_STANDING)
            {
                btn.HoverImageUnChecked = IMG_STAND_UNCHECKED_HOVER;
                btn.NormalImage = IMG_STAND_INACTIVE;
                btn.CheckedImage = IMG_STAND_ACTIVE;
            }
            else
            {
                btn.HoverImageUnChecked = IMG_SITTING_UNCHECKED_HOVER;
                btn.NormalImage = IMG_SITTING_INACTIVE;
                btn.CheckedImage = IMG_SITTING_ACTIVE;
            }

            // A default layout at index 2 always gets the right margin, whatever its Left value.
            if (layout.IsDefault && index == 2)
            {
                btn.ImageMargin = App.PRESETX_MARGIN_RIGHT;
            }
            else
            {
                // Both bounds are exclusive, so a Left exactly equal to MiddleMinLeft or
                // MiddleMaxRight counts as middle.
                if (layout.Left < MiddleMinLeft)
                {
                    btn.ImageMargin = App.PRESETX_MARGIN_LEFT;
                }
                else if (layout.Left > MiddleMaxRight)
                {
                    btn.ImageMargin = App.PRESETX_MARGIN_RIGHT;
                }
                else
                {
                    btn.ImageMargin = App.PRESETX_MARGIN_MIDDLE;
                }
            }
            m_desktopUeWin.UpdatePresetUICorespondingWithPresetXData(index, m_PresetMixMap);
        }
        /// <summary>
        /// Resets both popup targets, the hint type and the extend flag first, so a preset that
        /// ends up with no menu leaves no state from the previous hover.
        /// </summary>
        private void PresetMouseOver(Object sender, int index)
        {
            preset_hover_menu_hint.PlacementTarget = null;
            preset_hover_menu_extend_menu.PlacementTarget = null;
            m_PresetX_Current = PresetHoverMenuType.PRESETX_HOVER_UNKNOWN;
            mIsPresetHoverMenuExt = false;
            CustomCircleImageButton extendMenuButton = (CustomCircleImageButton)m_PresetMixMap[index][0];
            App app = Application.Current as App;
            bool b = false;
            // Only presets whose custom layout is enabled in the app get any menu. Otherwise b
            // stays false and the extend button is collapsed.
            if (app.CustomLayoutEnabled(index))
            {
                ImageRadioButton imgRadioBtn = sender as ImageRadioButton;
                // sender must be an ImageRadioButton. Both the MouseEnter wrappers and
                // presetx_px_Click pass the preset button.
                if (imgRadioBtn.IsChecked.HasValue && imgRadioBtn.IsChecked.Value)
                {
                    // A checked preset that is already the default gets no menu. A checked custom
                    // preset gets the reset-to-default hint on its extend button.
                    if (!Properties.Settings.Default.CustomLayouts.Layouts[index].IsDefault)
                    {
                        extendMenuButton.ImageSourcePath = "pack://application:,,,/LiveResources;component/Assets/ControlPanel/preset_hover_menu_existing_item_inactive.png";
                        preset_hover_menu_hint.PlacementTarget = extendMenuButton;
                        // The hint text box gets a fixed 100 by 17 size with centred text.
                        preset_hover_menu_hint_tb.Height = 17;
                        preset_hover_menu_hint_tb.Width = 100;
                        preset_hover_menu_hint_tb.Text = LocalText.Lang.Persona_ResetToDefault;
                        preset_hover_menu_hint_tb.TextAlignment = System.Windows.TextAlignment.Center;
                        m_PresetX_Current = PresetHoverMenuType.PRESETX_HOVER_RESET_TO_DEFAULT;
                        b = true;
                    }
                }
                else
                {
                    // An unchecked preset gets the extend menu. Its index is stored in
                    // m_Current_PresetX_Hover_Menu_Ex and the flag is set that the hover-menu
                    // MouseEnter handlers read.
                    extendMenuButton.ImageSourcePath = "pack://application:,,,/LiveResources;component/Assets/ControlPanel/preset_hover_menu_existing_item_active.png";
                    preset_hover_menu_extend_menu.PlacementTarget = extendMenuButton;
                    m_Current_PresetX_Hover_Menu_Ex = index;
                    mIsPresetHoverMenuExt = true;
                    b = true;
                }
            }
            // Collapsed rather than Hidden, so no space is kept for the button when the preset has
            // no menu.
            extendMenuButton.Visibility = b ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// The four MouseEnter wrappers pass the fixed preset index 0 to 3.
        /// </summary>
        private void preset_p1_MouseEnter(object sender, RoutedEventArgs e)
        {
            PresetMouseOver(sender, 0);
        }
        private void preset_p2_MouseEnter(object sender, RoutedEventArgs e)
        {
            PresetMouseOver(sender, 1);
        }
        private void preset_p3_MouseEnter(object sender, RoutedEventArgs e)
        {
            PresetMouseOver(sender, 2);
        }
        private void preset_p4_MouseEnter(object sender, RoutedEventArgs e)
        {
            PresetMouseOver(sender, 3);
        }
        /// <summary>
        /// sender must be a FlatMenuToggleButton, because the result of the as-cast is used without
        /// a null check.
        /// </summary>
        private void Effects_Sepia_StateChanged(object sender, RoutedEventArgs e)
        {
            FlatMenuToggleButton btn = sender as FlatMenuToggleButton;

            setSepiaValue(btn.IsChecked);
        }

        /// <summary>
        /// Sepia and grayscale exclude each other. Turning sepia on unchecks grayscale and its
        /// ProScale setting, applies effect 0 and then 3, and resets transparency to 0.
        /// </summary>
        private void setSepiaValue(bool isChecked)
        {
            if (isChecked)
            {
                EffectsGrayScaleSubMenuButton.IsChecked = false;
                Properties.Settings.Default.ProScale = false;
                SetSelectedEffect(0);
                SetSelectedEffect(3);
                PersonaTransparentLevel = 0;
                // The slider handler is removed while the value is set to 0 and added back after,
                // so transparentSlider_ValueChanged does not run for this reset.
                PersonaTransparentSlider.ValueChanged -= transparentSlider_ValueChanged;
                PersonaTransparentSlider.Value = 0;
                PersonaTransparentSlider.ValueChanged += transparentSlider_ValueChanged;
            }
            else
            {
                // Turning sepia off returns to effect 0 only when grayscale is not on, so an
                // active grayscale effect is kept.
                if (!EffectsGrayScaleSubMenuButton.IsChecked)
                {
                    SetSelectedEffect(0);
                }
            }

            // ProSepia is saved on each change, whether the toggle was turned on or off.
            Properties.Settings.Default.ProSepia = isChecked;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The toggle state is flipped here by hand. A null IsChecked counts as false, which hides
        /// the submenu flags.
        /// </summary>
        private void Persona_Position_Click(object sender, RoutedEventArgs e)
        {
            CustomToggleButton btn = sender as CustomToggleButton;

            btn.IsChecked = !btn.IsChecked;

            mIsSubMenuShow = mIsHighSubMenu = btn.IsChecked ?? false;

            ToggleDisplay(PersonaPositionSubMenu);
        }
        private void Effects_GrayScale_StateChanged(object sender, RoutedEventArgs e)
        {
            FlatMenuToggleButton btn = sender as FlatMenuToggleButton;

            setGrayScale(btn.IsChecked);
        }
        /// <summary>
        /// Mirrors setSepiaValue with the roles swapped. Turning grayscale on unchecks sepia, uses
        /// effect 2 and saves ProScale instead of ProSepia.
        /// </summary>
        private void setGrayScale(bool isChecked)
        {
            if (isChecked)
            {
                EffectsSepiaSubMenuButton.IsChecked = false;
                Properties.Settings.Default.ProSepia = false;
                SetSelectedEffect(0);
                SetSelectedEffect(2);
                PersonaTransparentLevel = 0;
                PersonaTransparentSlider.ValueChanged -= transparentSlider_ValueChanged;
                PersonaTransparentSlider.Value = 0;
                PersonaTransparentSlider.ValueChanged += transparentSlider_ValueChanged;
            }
            else
            {
                if (!EffectsSepiaSubMenuButton.IsChecked)
                {
                    SetSelectedEffect(0);
                }
            }

            Properties.Settings.Default.ProScale = isChecked;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Same pattern as Persona_Position_Click, applied to the effects submenu.
        /// </summary>
        private void Effects_Button_Click(object sender, RoutedEventArgs e)
        {
            CustomToggleButton btn = sender as CustomToggleButton;

            btn.IsChecked = !btn.IsChecked;

            mIsSubMenuShow = mIsHighSubMenu = btn.IsChecked ?? false;

            ToggleDisplay(EffectsSubMenu);

        }

        #region Personas

        // Personas
        public bool IsShowAvatars
        {
            get { return _isShowAvatars; }
            set
            {
                // Change notification is raised on every set. Setting true also turns IsShowAvatar
                // on when a non-empty model path exists, but setting false leaves IsShowAvatar
                // unchanged.
                _isShowAvatars = value;
                OnPropertyChanged("IsShowAvatars");
                if (value && AvatarModelPath != null && AvatarModelPath != string.Empty && !IsShowAvatar)
                {
                    IsShowAvatar = true;
                }
            }
        }
        private bool PreviousToggleUeBtnChecked { get; set; }
        public bool IsShowAvatar
        {
            get { return _isShowAvatar; }
            set
            {
                // Repeated sets with the same value return early, so no notification is raised and
                // the avatar handling does not rerun.
                if (value == _isShowAvatar)
                {
                    return;
                }
                // IsShowAvatarEnable is false while the change is applied and true again
                // afterwards.
                IsShowAvatarEnable = false;
                if (value)
                {
                    if (mainmenu_video_on_off_check.Visibility == System.Windows.Visibility.Visible)
                    {
                        if (!VideoUnChecked && IsShowAvatar)
                        {
                            VideoUnChecked = true;
                        }
                    }
                    else
                    {
                        // When the video toggle is not visible, turning the avatar on clears
                        // ToggleUeBtnChecked.
                        if (ToggleUeBtnChecked)
                        {
                            ToggleUeBtnChecked = false;
                        }
                    }
                }
                _isShowAvatar = value;
                OnPropertyChanged("IsShowAvatar");
                // Runs after the field is stored, so OnOffAvatarUnity reads the new value.
                OnOffAvatarUnity();

                IsShowAvatarEnable = true;
            }
        }
        public bool IsShowAvatarEnable
        {
            get { return _isShowAvatarEnable; }
            set
            {
                _isShowAvatarEnable = value;
                OnPropertyChanged("IsShowAvatarEnable");
            }
        }
        public string AvatarModelPath
        {
            get { return _avatarModelPath; }
            set
            {
                _avatarModelPath = value;
                OnPropertyChanged("AvatarModelPath");
            }
        }

        public MainWindowViewModel AvatarsViewModel { get; set; }

        private MainWindow AvatarWindow { get; set; }

        /// <summary>
        /// Reads the same Pro settings that the AvatarAdjustmentApplying handler writes. AdjustType
        /// All marks every field as set.
        /// </summary>
        private AvatarAdjustment GetAvatarAdjustmentFromConfig()
        {
            AvatarCameraPosition camera = new AvatarCameraPosition()
            {
                CameraWidth = Properties.Settings.Default.AvatarCameraWidthPro,
                CameraHeight = Properties.Settings.Default.AvatarCameraHeightPro,
                CameraZoom = Properties.Settings.Default.AvatarCameraZoomPro
            };
            AvatarAdjustment avatarAdjustment = new AvatarAdjustment()
            {
                AdjustType = AvatarAdjustmentType.All,
                CameraPosition = camera,
                MouthSensitivity = Properties.Settings.Default.AvatarMouthSensitivityPro,
                EnableHandTracking = Properties.Settings.Default.AvatarEnableHandTrackingPro,
                LipSyncMicIndex = Properties.Settings.Default.AvatarLipSyncMicIndexPro,
                AutoAdjustHeightZoom = Properties.Settings.Default.AutoAvatarHeightZoomPro,
                EnableEyeTracking = Properties.Settings.Default.AvatarEnableEyeTrackingPro
            };
            return avatarAdjustment;
        }

        private void OnOffAvatarUnity()
        {
            // Unity event handling needs the camera started, the avatar on, an existing model file
            // and ProShowBackground off. For example, a model path whose file was deleted disables
            // it.
            bool isShowAvatar = IsShowAvatar && !string.IsNullOrEmpty(AvatarModelPath) && File.Exists(AvatarModelPath) && !Properties.Settings.Default.ProShowBackground;
            if ((CameraStarted && isShowAvatar))
            {
                AvatarHelper.EnableAvatarUnityEventHandle();
            }
            else
            {
                AvatarHelper.DisableAvatarUnityEventHandle();
            }
        }

        /// <summary>
        /// Returns true only when a visible window was closed through the view model command. The
        /// Closed handler below does the remaining cleanup.
        /// </summary>
        private bool CloseAvatarWindow()
        {
            if (AvatarsViewModel != null && AvatarWindow != null && AvatarWindow.IsVisible)
            {
                AvatarsViewModel.CloseWindowCommand.Execute(AvatarWindow);
                return true;
            }
            return false;
        }

        // Avatars_Button_Click
        private async void Avatars_Button_Click(object sender, RoutedEventArgs e)
        {
            // A real button click toggles the window, closing it if it is open. Calls with null
            // sender and args, as made by OnOffAvatar_StateChanged, skip this step and always go
            // on to open it.
            if (sender != null && e != null)
            {
                if (CloseAvatarWindow())
                    return;
            }
            // Without a working camera only the error dialog is shown and no avatar state changes.
            if (!_cameraSuccess)
            {
                ShowCameraErrorDialog();
                return;
            }

            // IsShowAvatars is set first, so its setter already sets IsShowAvatar when a model
            // path exists. The second assignment then returns early through the equality check.
            IsShowAvatars = IsShowAvatar = true;


            AvatarsViewModel = MainWindowViewModel.GetInstance(
                System.Threading.Thread.CurrentThread.CurrentCulture.ToString(),
                app.m_logger,
                Properties.Settings.Default.AvatarDownloadUrl,
                m_nxCloud,
                app.loginResult);

            // Attach info to viewmodel
            if (IsShowAvatar && !string.IsNullOrEmpty(AvatarModelPath))
            {
                // The saved model is preselected and sent to the live controller only if its file
                // exists and the version check passes. Otherwise the path is cleared in memory and
                // in settings.
                if (File.Exists(AvatarModelPath) && AvatarHelper.GetAvatarVersionIsValidate())
                {
                    AvatarsViewModel.SetDefaultAvatarSelected(AvatarModelPath);
                    app.m_liveController.SetEnableAvatar(IsShowAvatar);
                    app.m_liveController.SetAvatarModelPath(AvatarModelPath);
                }
                else
                {
                    Properties.Settings.Default.AvatarModelPathPro = AvatarModelPath = string.Empty;
                }
            }

            // One adjustment read from settings is applied globally and also given to the view
            // model as its starting values.
            AvatarAdjustment configAjustment = GetAvatarAdjustmentFromConfig();
            Global.AppyAvatarAdjustment(configAjustment);
            AvatarsViewModel.SetInitAvatarAdjustment(configAjustment);
            AvatarsViewModel.WindowConfig = Global.GetAvatarWindowConfigFromConfig();
            AvatarsViewModel.SetInitAvatarActionInfo(
                new AvatarActionInfo()
                {
                    AvatarActionState = Properties.Settings.Default.CurrentAnimationStatePro,
                    DefaultIdleAvatarActionState = Properties.Settings.Default.DefaultIdleAnimationPro
                });

            // Initialization is awaited before any handlers are attached or the window is created.
            await AvatarsViewModel.Initialization;

            // When the window closes, the avatar stays on only if a model file still exists. The
            // frame handlers added further down are removed and both references are nulled, so the
            // next click builds everything again.
            AvatarsViewModel.Closed += (s, ev) =>
            {
                IsShowAvatars = false;
                IsShowAvatar = !string.IsNullOrEmpty(AvatarModelPath) && File.Exists(AvatarModelPath);
                if (app.m_liveController != null)
                {
                    app.m_liveController.OnFrameReady -= m_liveController_OnFrameReady;
                    app.m_liveController.OnDxFrameReady -= m_liveController_OnFrameDxReady;
                    app.m_liveController.OnAvatarFrameReady -= m_liveController_OnAvatarFrameReady;
                }
                AvatarWindow = null;
                AvatarsViewModel = null;
            };

            // ev is the newly selected model path, and empty means no avatar. A non-empty path
            // marks the view model as waiting unless the background is shown. An empty path clears
            // the preview with UpdatePersona(null).
            AvatarsViewModel.AvatarSelectionChanged += (s, ev) =>
            {
                if (!string.IsNullOrEmpty(ev))
                {
                    AvatarsViewModel.IsWaitingAvatar = !Properties.Settings.Default.ProShowBackground;

                }
                else
                {
                    // ClearUIToNoneAvatar
                    AvatarsViewModel.UpdatePersona(null);
                }
                AvatarModelPath = ev;
                // The live controller always gets the new path. Avatar rendering is enabled only
                // if the file exists.
                bool isShowAvatar = !string.IsNullOrEmpty(AvatarModelPath) && File.Exists(AvatarModelPath);
                app.m_liveController.SetEnableAvatar(isShowAvatar);
                app.m_liveController.SetAvatarModelPath(AvatarModelPath);
                if (CameraStarted & isShowAvatar && !Properties.Settings.Default.ProShowBackground)
                {
                    AvatarHelper.EnableAvatarUnityEventHandle();
                }
            };
            AvatarsViewModel.AvatarSelectionApplying += (s, ev) =>
            {
                // Selection changes are written to settings only here. IsShowAvatarPro becomes
                // true for any path that is not exactly string.Empty.
                Properties.Settings.Default.IsShowAvatarPro = AvatarModelPath != string.Empty;
                Properties.Settings.Default.AvatarModelPathPro = AvatarModelPath;
                Properties.Settings.Default.Save();
            };
            // Writes back the fields GetAvatarAdjustmentFromConfig reads. A null adjustment is
            // ignored.
            AvatarsViewModel.AvatarAdjustmentApplying += (s, ev) =>
            {
                if (ev != null)
                {
                    Properties.Settings.Default.AvatarCameraWidthPro = ev.CameraPosition.CameraWidth;
                    Properties.Settings.Default.AvatarCameraHeightPro = ev.CameraPosition.CameraHeight;
                    Properties.Settings.Default.AvatarCameraZoomPro = ev.CameraPosition.CameraZoom;
                    Properties.Settings.Default.AvatarMouthSensitivityPro = ev.MouthSensitivity;
                    Properties.Settings.Default.AvatarEnableHandTrackingPro = ev.EnableHandTracking;
                    Properties.Settings.Default.AvatarLipSyncMicIndexPro = ev.LipSyncMicIndex;
                    Properties.Settings.Default.AutoAvatarHeightZoomPro = ev.AutoAdjustHeightZoom;
                    Properties.Settings.Default.AvatarEnableEyeTrackingPro = ev.EnableEyeTracking;
                    Properties.Settings.Default.Save();
                }
            };
            // Saves both the current animation and the default idle animation.
            AvatarsViewModel.AvatarActionApplying += (s, ev) =>
            {
                Properties.Settings.Default.CurrentAnimationStatePro = ev.AvatarActionState;
                Properties.Settings.Default.DefaultIdleAnimationPro = ev.DefaultIdleAvatarActionState;
                Properties.Settings.Default.Save();
            };

            // Forwards the calibration request to the live controller.
            AvatarsViewModel.AvatarCalibrateTrigger += (s, ev) =>
            {
                app.m_liveController.TriggerAvatarCalibration();
            };

            // Starts the avatar Unity process once a download has completed.
            AvatarsViewModel.AvatarDownloadCompleted += (s, ev) =>
            {
                AvatarHelper.RunAvatarUnity();
            };
            // The saved setting and the in-memory path are cleared separately, because the saved
            // path changes only on Applying and can differ from the current selection.
            AvatarsViewModel.AvatarSelectionDeleted += (s, ev) =>
            {
                if (Properties.Settings.Default.AvatarModelPathPro == ev)
                {
                    Properties.Settings.Default.AvatarModelPathPro = string.Empty;
                    Properties.Settings.Default.IsShowAvatarPro = false;
                    Properties.Settings.Default.Save();
                }

                // Rendering is switched off only when the deleted model is the one currently in
                // use.
                if (AvatarModelPath == ev)
                {
                    AvatarModelPath = string.Empty;
                    app.m_liveController.SetEnableAvatar(false);
                    app.m_liveController.SetAvatarModelPath(AvatarModelPath);
                }
            };
            // Clears both the saved and the in-memory model, whatever was selected.
            AvatarsViewModel.EmptyCollection += (s, ev) =>
            {
                Properties.Settings.Default.AvatarModelPathPro = string.Empty;
                Properties.Settings.Default.IsShowAvatarPro = false;
                Properties.Settings.Default.Save();

                AvatarModelPath = string.Empty;
                app.m_liveController.SetEnableAvatar(false);
                app.m_liveController.SetAvatarModelPath(AvatarModelPath);
            };
            // Turns Unity event handling on while an avatar is being imported.
            AvatarsViewModel.AvatarImporting += (s, ev) =>
            {
                AvatarHelper.EnableAvatarUnityEventHandle();
            };
            // Applies adjustments live without saving them. Only AvatarAdjustmentApplying writes
            // them to settings.
            AvatarsViewModel.AvatarAdjustmentChanged += (s, ev) =>
            {
                Global.AppyAvatarAdjustment(ev);
            };
            // Window placement changes are stored through Global.SetAvatarWindowConfigToConfig.
            AvatarsViewModel.AvatarWindowConfigApplying += (s, ev) =>
            {
                // Apply Setting screen position
                Global.SetAvatarWindowConfigToConfig(ev);
            };
            // Sends the chosen animation to the live controller and saves it at once as the
            // current state.
            AvatarsViewModel.AvatarActionSelectionChanged += (s, ev) =>
            {
                app.m_liveController.SetAnimationState(ev);
                Properties.Settings.Default.CurrentAnimationStatePro = ev;
                Properties.Settings.Default.Save();
                if (ev == Properties.Settings.Default.DefaultIdleAnimationPro)
                {
                    Properties.Settings.Default.CurrentAnimationStatePro = ev;
                    Properties.Settings.Default.Save();
                }
            };
            // Sends the new default idle animation to the live controller and saves it.
            AvatarsViewModel.AvatarActionDefaultIdleChanged += (s, ev) =>
            {
                app.m_liveController.SetDefaultIdleAnimation(ev);
                Properties.Settings.Default.DefaultIdleAnimationPro = ev;
                Properties.Settings.Default.Save();
            };

            // Setup eventhandle for run unity
            if (app.m_liveController != null)
            {
                // Subscribed on each opening and removed in the Closed handler above.
                app.m_liveController.OnFrameReady += m_liveController_OnFrameReady;
                app.m_liveController.OnDxFrameReady += m_liveController_OnFrameDxReady;
                app.m_liveController.OnAvatarFrameReady += m_liveController_OnAvatarFrameReady;
            }

            // Checked once before the async wait and again inside the dispatcher call. The
            // semaphore stops overlapping calls of this async method from creating two windows.
            if (AvatarWindow == null)
            {
                // The semaphore is released after the window-creation step below.
                await createAvatarWindowLock.WaitAsync();
                await this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (AvatarWindow == null)
                    {
                        AvatarWindow = new MainWindow(AvatarsViewModel);
                        AvatarWindow.Activate();
                        AvatarWindow.Show();
                        // Setting Topmost to true and then false brings the new window to the
                        // front without keeping it above other windows.
                        AvatarWindow.Topmost = true;
                        AvatarWindow.Topmost = false;
                        AvatarWindow.Focus();
                    }
                }));
                createAvatarWindowLock.Release();
            }

            // The model download check runs only after the window exists and when the view model
            // reports that an avatar is being shown.
            if (AvatarsViewModel.IsShowingAvatar)
            {
                await AvatarsViewModel.CheckAndDownloadAvatarModels();
            }
        }
        /// <summary>
        /// If the avatar window was open, closing it turns both flags off before the toggle's new
        /// state is handled.
        /// </summary>
        private void OnOffAvatar_StateChanged(object sender, RoutedEventArgs e)
        {
            if (CloseAvatarWindow())
            {
                IsShowAvatar = IsShowAvatars = false;
            }

            if (IsShowAvatar)
            {
                // A missing, absent or invalid model opens the avatar picker instead. That call is
                // not awaited, so the code below runs before the picker finishes setting up.
                if (string.IsNullOrEmpty(AvatarModelPath) || !File.Exists(AvatarModelPath) || !AvatarHelper.GetAvatarVersionIsValidate())
                    Avatars_Button_Click(null, null);
                else
                {
                    app.m_liveController.SetAvatarModelPath(AvatarModelPath);
                }
            }
            Global.AppyAvatarAdjustment(GetAvatarAdjustmentFromConfig());
            // The live controller and IsShowAvatarPro get the same check: avatar on, path
            // non-empty and file present.
            bool isShowAvatar = IsShowAvatar && !string.IsNullOrEmpty(AvatarModelPath) && File.Exists(AvatarModelPath);
            app.m_liveController.SetEnableAvatar(isShowAvatar);

            Properties.Settings.Default.IsShowAvatarPro = isShowAvatar;

            // When a default idle animation is saved, the current state is reset to it and both
            // are sent to the controller. A null current state passes the != "" test, and only an
            // empty string skips this step.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.DefaultIdleAnimationPro) && Properties.Settings.Default.CurrentAnimationStatePro != "")
            {
                app.m_liveController.SetAnimationState(Properties.Settings.Default.DefaultIdleAnimationPro);
                app.m_liveController.SetDefaultIdleAnimation(Properties.Settings.Default.DefaultIdleAnimationPro);

                Properties.Settings.Default.CurrentAnimationStatePro = Properties.Settings.Default.DefaultIdleAnimationPro;
            }
            Properties.Settings.Default.Save();
            // Called last, so it reads the final IsShowAvatar and ProShowBackground values.
            OnOffAvatarUnity();
        }
        /// <summary>
        /// The null-conditional call drops frames when no view model exists, for example after
        /// Closed has set it to null.
        /// </summary>
        public void m_liveController_OnFrameReady(BitmapSource ueFrame)
        {
            AvatarsViewModel?.UpdatePersona(ueFrame);
        }
        #endregion Personas
    }
}
