/*
 * Selects a color through preset radio buttons or an eyedropper. Choosing a preset writes
 * SelectedColor, whose change callback checks the matching button in the visible set and updates
 * the text and color chip. PanelType decides whether the text shows the color or a localized
 * label. The eyedropper swaps the system arrow cursor and starts a global mouse hook, which
 * records the pointer, and a 50 ms timer, which samples the pixel under it. The next hooked click
 * stops both, commits the last sample to SelectedColor and reloads the system cursors.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Common.ColorPicker;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Studio.Views.HomePage.ToolBars
{
    /// <summary>
    /// ColorPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ColorPanel : UserControl
    {
        /// <summary>
        /// Selects which container pair is shown and searched: Sticky uses container3 and
        /// container4, Others uses container1 and container2.
        /// </summary>
        public static readonly DependencyProperty ColorSetsTypeProperty = DependencyProperty.Register(
                "ColorSetsType", typeof(EnumColorSetsType), typeof(ColorPanel),
                new PropertyMetadata(EnumColorSetsType.Others, OnColorSetsTypeChanged));

        /// <summary>
        /// The change callback does not run for this default, so no button is checked from it until
        /// SetSelectedColor or a Normal pass of SetColorPanelType applies it.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
               "SelectedColor", typeof(string), typeof(ColorPanel),
               new PropertyMetadata("#F2D46D", OnSelectedColorChanged));

        public static readonly DependencyProperty PanelTypeProperty = DependencyProperty.Register(
                "PanelType", typeof(EnumColorPanelType), typeof(ColorPanel),
                new PropertyMetadata(EnumColorPanelType.Normal, OnPanelTypePropertyChanged));

        public static readonly DependencyProperty TransparentColorVisibilityProperty = DependencyProperty.Register(
            "TransparentColorVisibility", typeof(Visibility), typeof(ColorPanel),
            new PropertyMetadata(Visibility.Collapsed, OnTransparentColorVisibilityPropertyChanged));

        [DllImport("User32.DLL")]
        public static extern bool SetSystemCursor(IntPtr hcur, uint id);

        [DllImport("User32.DLL")]
        public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "LoadCursorFromFile")]
        private static extern IntPtr LoadCursorFromFile(string lpFileName);

        public const uint OCR_NORMAL = 32512; //默认的鼠标光标
        public const uint OCR_IBEAM = 32513; // I先光标
        public const uint SPI_SETCURSORS = 0x0057;//更改系统指针设定
        public const uint SPIF_SENDWININICHANGE = 0x0002; //向所有顶级窗口发送 WM_SETTINGSCHANGE 消息：

        /// <summary>
        /// Holds the last position reported by the mouse hook; time_Tick treats it as the screen
        /// point to sample.
        /// </summary>
        System.Drawing.Point point;
        MouseKeyHook mousekeyHook = new MouseKeyHook();
        System.Windows.Forms.Timer time = new System.Windows.Forms.Timer();

        /// <summary>
        /// Sets the side of the square captured around the pointer; time_Tick adds one pixel to
        /// each side so an exact center pixel exists.
        /// </summary>
        int width = 40;//获取颜色的区域大小
        int height = 40;//获取颜色的区域大小

        public ColorPanel()
        {
            InitializeComponent();
            chkChoosed.DataContext = this;
            txtContent.DataContext = this;

            mousekeyHook.MouseMoveEvent += new MouseKeyHook.MouseMoveHandler(Mouse_Move);
            mousekeyHook.MouseClickEvent += new MouseKeyHook.MouseClickHandler(Mouse_Click);
            time.Tick += new EventHandler(time_Tick);
            // 50 ms gives about 20 screen samples per second while picking.
            time.Interval = 50;
            this.IsVisibleChanged += ColorPanel_IsVisibleChanged;
            this.Loaded += (s, e) =>
            {
                // A fresh Guid per instance keeps two ColorPanels from sharing radio groups;
                // containers 1 and 2 form one group, and 3 and 4 another.
                Guid guidGroupName = Guid.NewGuid(); //规定多个 RadioButton ，在此控件下它们为一组
                InitGroupName(container1, guidGroupName + "_Group1");
                InitGroupName(container2, guidGroupName + "_Group1");

                InitGroupName(container3, guidGroupName + "_Group2");
                InitGroupName(container4, guidGroupName + "_Group2");
            };
        }

        void InitGroupName(StackPanel container, string groupName)
        {
            foreach (Object item in container.Children)
            {
                // Children that are not EllipseColorRadioButton are skipped.
                var ctl = item as StudioResources.UserControls.EllipseColorRadioButton;
                if (ctl != null)
                {
                    ctl.GroupName = groupName;
                }
            }
        }

        private void ColorPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reloading the system cursor set undoes the SetSystemCursor call made in
            // btnPipette_Click, so hiding the panel mid-pick still restores the arrow.
            if (!this.IsVisible)
            {
                // 关闭调色板  鼠标恢复为原来形状
                SystemParametersInfo(SPI_SETCURSORS, 0, IntPtr.Zero, SPIF_SENDWININICHANGE);
            }
        }

        void Mouse_Move(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Only stores the position; sampling happens on the timer tick.
                point.X = e.Location.X;
                point.Y = e.Location.Y;
            }
            catch (Exception ex)
            {
                Global.LogError("Mouse_Move Color error: " + ex);
            }
        }
        void Mouse_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // 获取颜色成功
            StopPickColor();
            btnPipette.IsEnabled = true;
            btnPipette.IsChecked = false;
        }

        void time_Tick(object sender, EventArgs e)
        {
            // The capture starts width/2 left of and above the pointer, so pixel (20,20) is the
            // pointer itself. For example, a pointer at (500,300) copies 41x41 pixels from
            // (480,280), and (20,20) maps back to (500,300).
            using (System.Drawing.Bitmap map = new System.Drawing.Bitmap(width + 1, height + 1))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(map))
                {
                    //拷贝光标区域  
                    graphics.CopyFromScreen(new System.Drawing.Point(point.X - width / 2, point.Y - height / 2), new System.Drawing.Point(0, 0), new System.Drawing.Size(map.Width, map.Height));
                    //获取区域颜色  
                    System.Drawing.Color currentColor = map.GetPixel(width / 2, height / 2);
                    // Text and chip act as a live preview on every tick; SelectedColor changes
                    // only in StopPickColor.
                    txtContent.Text = System.Drawing.ColorTranslator.ToHtml(currentColor);
                    chkChoosed.ColorString = txtContent.Text;
                }
            }
        }

        void StartPickColor()
        {
            try
            {
                // The hook starts before the timer; if starting the hook throws, the timer never
                // runs and the error is logged.
                mousekeyHook.Hook_Start();
                // 开始计时获取颜色
                time.Start();
            }
            catch (Exception ex)
            {
                Global.LogError("StartPickColor error: " + ex);
            }
        }

        void StopPickColor()
        {
            try
            {
                // The timer is stopped before txtContent is read, so the value committed is the
                // final sample. Assigning SelectedColor raises OnSelectedColorChanged, and any
                // exception here is discarded.
                time.Stop();
                mousekeyHook.Hook_Clear();
                // 设置当前Panel选中获得的颜色
                SelectedColor = txtContent.Text;
                SystemParametersInfo(SPI_SETCURSORS, 0, IntPtr.Zero, SPIF_SENDWININICHANGE);
            }
            catch (Exception)
            {
            }
        }

        private static void OnTransparentColorVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPanel colorPanel = d as ColorPanel;
            if ((colorPanel != null) && (e.NewValue != null))
            {
                colorPanel.chkTransparent.Visibility = (Visibility)e.NewValue;
            }
        }

        private static void OnPanelTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPanel colorPanel = d as ColorPanel;
            if ((colorPanel != null) && (e.NewValue != null))
            {
                EnumColorPanelType panelType = (EnumColorPanelType)e.NewValue;
                colorPanel.SetColorPanelType(panelType);
            }
        }

        private static void OnColorSetsTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPanel colorPanel = d as ColorPanel;
            if ((colorPanel != null) && (e.NewValue != null))
            {
                // Values that match neither case leave the containers' visibility as it was.
                if (Enum.TryParse<EnumColorSetsType>(e.NewValue.ToString(), out EnumColorSetsType colorSetsType))
                {
                    switch (colorSetsType)
                    {
                        case EnumColorSetsType.Sticky:
                            colorPanel.container1.Visibility = Visibility.Collapsed;
                            colorPanel.container2.Visibility = Visibility.Collapsed;
                            colorPanel.container3.Visibility = Visibility.Visible;
                            colorPanel.container4.Visibility = Visibility.Visible;
                            break;

                        case EnumColorSetsType.Others:
                            colorPanel.container1.Visibility = Visibility.Visible;
                            colorPanel.container2.Visibility = Visibility.Visible;
                            colorPanel.container3.Visibility = Visibility.Collapsed;
                            colorPanel.container4.Visibility = Visibility.Collapsed;
                            break;
                    }
                }
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPanel colorPanel = d as ColorPanel;
            if ((colorPanel != null) && (e.NewValue != null))
            {
                // The flag is raised around SetSelectedColor so that chkColor_Checked, fired when
                // CheckColorItem checks a button, returns instead of writing SelectedColor back.
                colorPanel.InSelectedColorChangedCallBack = true;
                colorPanel.SetSelectedColor(e.NewValue.ToString());
                colorPanel.InSelectedColorChangedCallBack = false;
            }
        }

        private bool InSelectedColorChangedCallBack = false;

        /// <summary>
        /// Assigning PanelType its current value raises no callback. A direct call with a new value
        /// runs this method once more through OnPanelTypePropertyChanged and then stops.
        /// </summary>
        public void SetColorPanelType(EnumColorPanelType panelType)
        {
            switch (panelType)
            {
                case EnumColorPanelType.Multitude:
                    this.PanelType = EnumColorPanelType.Multitude;
                    // In Multitude and OnlyPalette the label stays, because SetSelectedColor
                    // writes the text only in Normal; OnlyPalette also disables the eyedropper.
                    txtContent.Text = LocalText.Lang.colorPanel_Multitude;
                    btnPipette.IsEnabled = true;
                    break;

                case EnumColorPanelType.OnlyPalette:
                    this.PanelType = EnumColorPanelType.OnlyPalette;
                    txtContent.Text = LocalText.Lang.colorPanel_Onlypalette;
                    btnPipette.IsEnabled = false;
                    break;

                case EnumColorPanelType.Normal:
                    this.PanelType = EnumColorPanelType.Normal;
                    btnPipette.IsEnabled = true;
                    txtContent.Text = SelectedColor;
                    SetSelectedColor(this.SelectedColor);
                    break;
            }
        }

        private bool IsSameColor(string colorStringA, string colorStringB)
        {
            try
            {
                // Both strings are parsed before comparing, so "#F2D46D" and "#FFF2D46D" are
                // equal, since the six-digit form implies opaque alpha. Any string that fails to
                // parse is logged and counts as no match.
                var colorA = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorStringA);
                var colorB = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorStringB);
                return colorA == colorB;
            }
            catch (Exception ex)
            {
                Global.LogError("IsSameColor error: " + ex);
            }

            return false;
        }

        public void SetSelectedColor(string colorString)
        {
            try
            {
                switch (this.PanelType)
                {
                    case EnumColorPanelType.Normal:
                        txtContent.Text = colorString;
                        break;
                }

                // A null or empty string leaves the chip unchanged but still runs CheckColorItem,
                // where it matches no button, so every checked button is cleared.
                if (!string.IsNullOrEmpty(colorString))
                {
                    chkChoosed.ColorString = colorString;
                }

                // Only the containers of the active color set are searched; buttons in the hidden
                // set keep their state.
                switch (this.ColorSetsType)
                {
                    case EnumColorSetsType.Others:
                        {
                            CheckColorItem(container1, colorString);
                            CheckColorItem(container2, colorString);
                        }
                        break;

                    case EnumColorSetsType.Sticky:
                        {
                            CheckColorItem(container3, colorString);
                            CheckColorItem(container4, colorString);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Global.LogError("Color is invalid: " + ex);
            }
        }

        private void CheckColorItem(StackPanel container, String colorString)
        {
            foreach (Object item in container.Children)
            {
                var ctl = item as StudioResources.UserControls.EllipseColorRadioButton;
                if (ctl != null)
                {
                    // Buttons are unchecked only if they are currently checked, so unmatched
                    // buttons that are already clear are not touched.
                    if (IsSameColor(ctl.ColorString, colorString))
                        ctl.IsChecked = true;
                    else if (ctl.IsChecked == true)
                        ctl.IsChecked = false;
                }
            }
        }

        public string SelectedColor
        {
            get => this.GetValue(SelectedColorProperty) as string;
            set => this.SetValue(SelectedColorProperty, value);
        }

        public EnumColorPanelType PanelType
        {
            get => (EnumColorPanelType)this.GetValue(PanelTypeProperty);
            set => this.SetValue(PanelTypeProperty, value);
        }

        public EnumColorSetsType ColorSetsType
        {
            get => (EnumColorSetsType)this.GetValue(ColorSetsTypeProperty);
            set => this.SetValue(ColorSetsTypeProperty, value);
        }

        public Visibility TransparentColorVisibility
        {
            get => (Visibility)this.GetValue(TransparentColorVisibilityProperty);
            set => this.SetValue(TransparentColorVisibilityProperty, value);
        }
        private void chkColor_Checked(object sender, RoutedEventArgs e)
        {
            if (InSelectedColorChangedCallBack)
                return;
            var ctl = sender as StudioResources.UserControls.EllipseColorRadioButton;
            if (ctl != null)
            {
                // Writing SelectedColor raises OnSelectedColorChanged, which syncs the text, the
                // chip and the other buttons.
                this.SelectedColor = ctl.ColorString;
            }
        }

        private void btnPipette_Click(object sender, RoutedEventArgs e)
        {
            IntPtr cursorHand = LoadCursorFromFile(@"Images\Cursors\pipette.cur");    // 滴管鼠标指针
            // The cursor loaded from the file replaces the system-wide arrow until SPI_SETCURSORS
            // reloads the cursor set in StopPickColor or when the panel is hidden.
            SetSystemCursor(cursorHand, OCR_NORMAL);                    // 替代模式
            StartPickColor();
            // Disabled so picking cannot be restarted while active; Mouse_Click enables it again.
            btnPipette.IsEnabled = false;
        }
    }
}
