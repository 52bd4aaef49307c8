/*
 * Runs the annotation toolbar window. It places itself beside the application's control panel and
 * keeps the tool buttons, the second-level submenus and the view model's active tool, size and
 * color in step. It also tracks which monitor the toolbar sits on. Static fields keep the last
 * position, the moved flag, the last color index and the previous screen across instances, so a
 * new toolbar reopens where and how the old one was left. Dragging starts in the header handlers,
 * which hand the move to the sticky window and then snap through AutoSnap. Global hotkeys are
 * registered on the control panel's handle while the toolbar is in normal state, and released when
 * it is minimized or unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using LiveResources;
using System.Windows.Forms;
using System.Windows.Threading;
using Blue.Private.Win32Imports;
using Blue.Windows;
using System.Web.WebSockets;

namespace Launcher
{
    public partial class AnnotationTools : Window
    {
        /// <summary>
        /// Created in AnotationToolBarView_Loaded. Header_MouseDown and AutoSnap dereference it, so
        /// they rely on Loaded having run first.
        /// </summary>
        public StickyWindow _stickyWindow;
        /// <summary>
        /// Foreground window captured on header mouse down and handed focus back on mouse up, so
        /// dragging the toolbar does not keep focus away from it.
        /// </summary>
        IntPtr m_fgWin;

        /// <summary>
        /// Raised by CheckWorkingScreenChange with the previously recorded screen and the newly
        /// detected one.
        /// </summary>
        public delegate void AnnotationWorkingScreenChangedHandler(Screen oldScreen, Screen newScreen);
        public event AnnotationWorkingScreenChangedHandler AnnotationWorkingScreenChanged;

        private static Point _lastPosition = new Point(0,0); //store last position of this window to restore when Resize Control Panel window
        private static bool _hadMoving = false;//Unmoved or had moved?

        /// <summary>
        /// Last pointer position accepted by OnDrawing; nearer moves are dropped as jitter.
        /// </summary>
        private Point _previousPoint = new Point(0, 0);
        /// <summary>
        /// Maps a color index 0..5 to a pair: [0] is the circular image shown on the color tool,
        /// and [1] is the matching level-2 radio button. The same index selects from
        /// ColorSelector.AvalibleColors in anno_12_color_x_Click.
        /// </summary>
        private IDictionary<int, ArrayList> m_AllMixMap = new Dictionary<int, ArrayList>();

        #region Image
        private static BitmapImage COLOR_CIRCULAR_IMAGE_WHITE = new BitmapImage(new System.Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/anno_color_white.png"));
        private static BitmapImage COLOR_CIRCULAR_IMAGE_BLACK = new BitmapImage(new System.Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/anno_color_black.png"));
        private static BitmapImage COLOR_CIRCULAR_IMAGE_BLUE = new BitmapImage(new System.Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/anno_color_blue.png"));
        private static BitmapImage COLOR_CIRCULAR_IMAGE_RED = new BitmapImage(new System.Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/anno_color_red.png"));
        private static BitmapImage COLOR_CIRCULAR_IMAGE_GREEN = new BitmapImage(new System.Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/anno_color_green.png"));
        private static BitmapImage COLOR_CIRCULAR_IMAGE_YELLOW = new BitmapImage(new System.Uri("pack://application:,,,/LiveResources;component/Assets/ControlPanel/anno_color_yellow.png"));

        private static BitmapImage IMAGE_MOVE_AREA_PRESSING = new BitmapImage(new System.Uri("pack://application:,,,/LiveResources;component/Assets/Annotation/anno_bar_pressed.png"));
        private static BitmapImage IMAGE_MOVE_AREA_INACTIVE = new BitmapImage(new System.Uri("pack://application:,,,/LiveResources;component/Assets/Annotation/anno_bar_inactive.png"));
        #endregion

        private static int ANNOTOOL_AND_MAINPANEL_ALIGNMENT = 118;//a fix value, because space between Anno Toolbar and Param MainPanel is unable to define precisely
        public static int ANNO_TOOL_GAP = 6;
        public static int ANNO_TOOL_MARGIN = 65; // value based on UI interval. Must modify if any other part of UI add more pixels between annotools and other
        /// <summary>
        /// Static and shared by every toolbar instance. It stays null until the constructor first
        /// positions a toolbar or CheckWorkingScreenChange seeds it.
        /// </summary>
        public static Screen PrevScreen = null;

        public static bool HadMoving => _hadMoving;

        public AnnotationTools()
        {
            // Cleared so that RegisterAnnoHotkey does not skip; the hotkeys are registered before
            // InitializeComponent builds the visual tree.
            _IsAnnoHotkeyEnabled = false; 
            RegisterAnnoHotkey();
            InitializeComponent();

            this.DataContext = new RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolBarViewModel();

            // The map is a fresh instance field, so it is empty here. The named level-2 buttons it
            // stores exist only after InitializeComponent, which is why this runs after that call.
            if (m_AllMixMap.Count <= 0)
            {
                m_AllMixMap.Add(0, new ArrayList() { COLOR_CIRCULAR_IMAGE_WHITE, anno_l2_color_white });
                m_AllMixMap.Add(1, new ArrayList() { COLOR_CIRCULAR_IMAGE_BLACK, anno_l2_color_black });
                m_AllMixMap.Add(2, new ArrayList() { COLOR_CIRCULAR_IMAGE_BLUE, anno_l2_color_blue });
                m_AllMixMap.Add(3, new ArrayList() { COLOR_CIRCULAR_IMAGE_RED, anno_l2_color_red });
                m_AllMixMap.Add(4, new ArrayList() { COLOR_CIRCULAR_IMAGE_GREEN, anno_l2_color_green });
                m_AllMixMap.Add(5, new ArrayList() { COLOR_CIRCULAR_IMAGE_YELLOW, anno_l2_color_yellow });
            }

            this.Unloaded += new RoutedEventHandler(AnotationToolBarView_Unloaded);
            this.Loaded += new RoutedEventHandler(AnotationToolBarView_Loaded);

            // Until the toolbar has been dragged and snapped once, its position is computed from
            // the control panel. After that, every new instance reuses the stored static position.
            if (_hadMoving == false)
            {
                CorrectDisplayPosition();// set AnnoTools to the suitable position when this window appear first           
                App context = System.Windows.Application.Current as App;
                PrevScreen = App.GetScreen(context.m_newControlPanel);
            }
            else
            {
                Left = _lastPosition.X;
                Top = _lastPosition.Y;
            }
        }

        /// <summary>
        /// Puts the toolbar 118 units left of the control panel and 20 below its top, clamped to
        /// the monitor. Example: panel Left 100 gives Left -18; with screen Bounds.Left 0 and a
        /// scale ratio of 1, pos is 0. Since -18 &lt; 0, Left becomes 0 - 65 = -65, and the panel
        /// is moved to -65 + 118 = 53 so the two stay aligned.
        /// </summary>
        public void CorrectDisplayPosition()
        {
            App context = System.Windows.Application.Current as App;

            Screen currentScreen = App.GetScreen(context.m_newControlPanel);

            // the left should be the maximum of (main panel left - gap, left of current monitor).
            Left = context.m_newControlPanel.Left - ANNOTOOL_AND_MAINPANEL_ALIGNMENT;                
            // Ratio of the app matrix scale to this screen's scale; dividing the pixel Bounds.Left
            // by it gives the value compared with the window's Left.
            double scaleOfScreen = context.CurrentMatrix.M11 / context.GetScaleValueOfScreen(currentScreen);
            double pos = currentScreen.Bounds.Left / scaleOfScreen;
            if (Left < pos)
            {
                Left = pos;
                Left = Left - ANNO_TOOL_MARGIN;
                //Update the left of MainPanel for correcting the anno tootl position again
                context.m_newControlPanel.Left = Left + ANNOTOOL_AND_MAINPANEL_ALIGNMENT;
                context.m_newControlPanel.InvalidateVisual();

            }


            // When the license notification is shown, the toolbar is pushed down by that panel's
            // height so they do not overlap.
            Top = context.m_newControlPanel.Top + 20;

            if (context.m_newControlPanel.EnableLicenseNotification)
                Top += context.m_newControlPanel.License_Info_Panel.ActualHeight;

            this.InvalidateVisual();
        }

        /// <summary>
        /// Releases the hotkeys and tells the view model it is going away. The main panel is
        /// brought back on top only when the application is not exiting.
        /// </summary>
        private void AnotationToolBarView_Unloaded(object sender, RoutedEventArgs e)
        {
            UnRegisterAnnoHotkey();
            ViewModel.OnDisappearing();

            if (!App.ExitApp)
            {
                App context = System.Windows.Application.Current as App;
                context.MakeMainPanelTopAgain();
            }
        }

        public RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolBarViewModel ViewModel
        {
            get { return DataContext as RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolBarViewModel; }
        }

        private void Toolbar_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == Key.Z || e.Key == Key.Y) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
            }
        }

        /* AnnotationTools UI event handler*/
        #region title bar event

        private void Header_Click(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns only once the mouse button is released, so AutoSnap sees the final
            // dropped position.
            this.DragMove();
            AutoSnap();
        }

        private void AnnoTools_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }        

        /// <summary>
        /// Called while drawing. Squared distances of 5 or less are ignored: a move of (1,2) gives
        /// 5 and is dropped, while (2,2) gives 8 and proceeds. An accepted move closes submenus,
        /// minimizes the main panel, enables the restore button and keeps the toolbar on top.
        /// </summary>
        public void OnDrawing()
        {
            Point currentPoint = Mouse.GetPosition(this);
            double diffDis = System.Math.Pow((currentPoint.X - _previousPoint.X), 2) + System.Math.Pow((currentPoint.Y - _previousPoint.Y), 2);
            if (diffDis <= 5) return;

            _previousPoint = currentPoint;

            if (SelectedAnnotationControl == anno_text_tool)
                ViewModel.ActiveAnotationCanvas.UpdateButtonsEnabled();
            CloseSubmenu();


            App context = System.Windows.Application.Current as App;
            context.m_newControlPanel.WindowState = WindowState.Minimized;
            context.m_newControlPanel.InvalidateVisual();
            ViewModel.EnableRestoreMainPanel = true;

            ReTopThis();
        }

        private void RestoreAfterDrawing()
        {
        }

        private void AnnoTools_LocationChanged(object sender, EventArgs e)
        {
        }

        private void AnnoTools_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }


        private void anno_minimize_btn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void anno_exit_btn_Click(object sender, RoutedEventArgs e)
        {
            App context = System.Windows.Application.Current as App;
            context.DeactivateAnnotationFeature();
        }

        #endregion

        #region Anno btn

        /// <summary>
        /// Selecting the cursor tool clears SelectedAnnotationControl, so the canvas cursor is
        /// reset through ChangeCursorForAnnoCanvas with null.
        /// </summary>
        private void anno_cursor_tool_Click(object sender, RoutedEventArgs e)
        {
            DeSelectAllAnnoTools();
            anno_cursor_tool.IsChecked = true;
            CloseSubmenu();

            SelectedAnnotationControl = null;
            ViewModel.ActiveAnotationCanvas.UpdateButtonsEnabled();
        }

        private void ReverseSubmenuState(FrameworkElement aControl)
        {
            if (aControl.Visibility == Visibility.Visible)
            {
                aControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                aControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shared by the pencil, marker, text and color buttons. Clicking the already selected tool
        /// only toggles its submenu. Clicking another tool closes every submenu, unchecks all
        /// tools, selects the sender (the setter checks it) and opens its submenu.
        /// </summary>
        private void anno_x_tool_Click(object sender, FrameworkElement submenu)
        {
            if (SelectedAnnotationControl == sender)
            {
                ReverseSubmenuState(submenu);
            }
            else
            {
                CloseSubmenu();
                DeSelectAllAnnoTools();
                SelectedAnnotationControl = sender as ContentControl;
                submenu.Visibility = Visibility.Visible;
            }
        }

        private void anno_pencil_tool_Click(object sender, RoutedEventArgs e)
        {
            anno_x_tool_Click(sender, Anno_setting_level2_drawing);
        }

        private void anno_marker_tool_Click(object sender, RoutedEventArgs e)
        {
            anno_x_tool_Click(sender, Anno_setting_level2_marker);
        }

        private void anno_text_tool_Click(object sender, RoutedEventArgs e)
        {
            anno_x_tool_Click(sender, Anno_setting_level2_text);
        }

        private void anno_color_tool_Click(object sender, RoutedEventArgs e)
        {
            anno_x_tool_Click(sender, Anno_setting_level2_color);
        }

        /// <summary>
        /// Emoji selection is recognised by a control name starting with "e". A repeated click
        /// toggles the emoji submenu; otherwise the tool is checked, the selection falls back to
        /// e7, and the submenu opens.
        /// </summary>
        private void anno_emoji_tool_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedAnnotationControl != null && SelectedAnnotationControl.Name.StartsWith("e"))
            {
                ReverseSubmenuState(Anno_setting_level2_emoji);
            }
            else
            {
                CloseSubmenu();
                DeSelectAllAnnoTools();
                if (sender is ImageRadioButton)
                {
                    (sender as ImageRadioButton).IsChecked = true;
                }
                if (SelectedAnnotationControl == null || !SelectedAnnotationControl.Name.StartsWith("e"))
                {
                    SelectedAnnotationControl = e7;
                }
                Anno_setting_level2_emoji.Visibility = Visibility.Visible;
            }

            // Re-asserts topmost after either branch, so the opened emoji submenu is not hidden
            // behind other windows.
            ReTopThis();
        }

        #endregion

        #region sub level 2 UI click event

        /// <summary>
        /// Passes the size only to a pencil or text tool view model; any other active tool ignores
        /// it. The submenu closes in every case.
        /// </summary>
        private void anno_tool_SizeChanged(double newSize)
        {
            if(ViewModel.ActiveTool is RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels.PencilToolViewModel)
            {
                var pencilToolViewModel = ViewModel.ActiveTool as RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels.PencilToolViewModel;
                pencilToolViewModel.SelectedSize = newSize;
            }
            else if(ViewModel.ActiveTool is RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels.TextToolViewModel)
            {
                var textToolViewModel = ViewModel.ActiveTool as RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels.TextToolViewModel;
                textToolViewModel.SelectedSize = newSize;
            }
            CloseSubmenu();
        }

        /// <summary>
        /// Fixed sizes: pencil 2/5/8, marker 16/24/32, text 12/18/24.
        /// </summary>
        private void anno_pencil_weight_1_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(2d);
        }

        private void anno_pencil_weight_2_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(5d);
        }

        private void anno_pencil_weight_3_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(8d);
        }

        private void anno_marker_weight_1_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(16d);
        }

        private void anno_marker_weight_2_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(24d);
        }

        private void anno_marker_weight_3_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(32d);
        }

        private void anno_l2_text_level_1_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(12d);
        }

        private void anno_l2_text_level_2_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(18d);
        }

        private void anno_l2_text_level_3_Click(object sender, RoutedEventArgs e)
        {
            anno_tool_SizeChanged(24d);
        }

        private void anno_l2_shape_rect_Click(object sender, RoutedEventArgs e)
        {

        }

        private void anno_l2_shape_elipse_Click(object sender, RoutedEventArgs e)
        {

        }

        private void anno_l2_shape_line_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Static, so the chosen color outlives the window; -1 means no color has been picked yet,
        /// which AnnoTools_Loaded treats as nothing to restore.
        /// </summary>
        private static int _lastColorIndex = -1;
        /// <summary>
        /// The index must be a key of m_AllMixMap (0..5); the dictionary indexer throws for any
        /// other value.
        /// </summary>
        private void anno_12_color_x_Click(object sender, int index)
        {
            _lastColorIndex = index;
            ViewModel.ColorSelector.SelectedColor = ViewModel.ColorSelector.AvalibleColors[_lastColorIndex];

            BitmapImage img = m_AllMixMap[_lastColorIndex][0] as BitmapImage;
            anno_color_tool.NormalImage = img;
            // All three images get the chosen circle, so the color tool shows the current color
            // whether it is normal, checked or hovered.
            anno_color_tool.CheckedImage = anno_color_tool.HoverImageUnChecked = anno_color_tool.NormalImage;

            (sender as ImageRadioButton).IsChecked = true;
            CloseSubmenu();
        }

        private void anno_l2_color_white_Click(object sender, RoutedEventArgs e)
        {
            anno_12_color_x_Click(sender, 0);
        }

        private void anno_l2_color_black_Click(object sender, RoutedEventArgs e)
        {
            anno_12_color_x_Click(sender, 1);
        }

        private void anno_l2_color_blue_Click(object sender, RoutedEventArgs e)
        {
            anno_12_color_x_Click(sender, 2);
        }

        private void anno_l2_color_red_Click(object sender, RoutedEventArgs e)
        {
            anno_12_color_x_Click(sender, 3);
        }

        private void anno_l2_color_green_Click(object sender, RoutedEventArgs e)
        {
            anno_12_color_x_Click(sender, 4);
        }

        private void anno_l2_color_yellow_Click(object sender, RoutedEventArgs e)
        {
            anno_12_color_x_Click(sender, 5);
        }

        #endregion       

        #region common method

        /// <summary>
        /// Collapses all five second-level submenus regardless of which one is open.
        /// </summary>
        private void CloseSubmenu()
        {
            Anno_setting_level2_drawing.Visibility = Visibility.Collapsed;
            Anno_setting_level2_marker.Visibility = Visibility.Collapsed;
            Anno_setting_level2_text.Visibility = Visibility.Collapsed;
            Anno_setting_level2_color.Visibility = Visibility.Collapsed;
            Anno_setting_level2_emoji.Visibility = Visibility.Collapsed;
        }

        private void DeSelectAllAnnoTools()
        {
            anno_cursor_tool.IsChecked = false;

            anno_pencil_tool.IsChecked = anno_marker_tool.IsChecked = anno_text_tool.IsChecked = false;

            anno_color_tool.IsChecked = anno_emoji_tool.IsChecked = false;
        }

        /// <summary>
        /// With withoutCondition set, a visible submenu is always collapsed. Otherwise it collapses
        /// only when the mouse is not over it.
        /// </summary>
        private void CheckToCollapseSubmenu(Grid aSubmenu, bool withoutCondition)
        {
            if (aSubmenu.Visibility == Visibility.Visible)
            {
                if (withoutCondition || !aSubmenu.IsMouseOver)
                    aSubmenu.Visibility = Visibility.Collapsed;
            }
        }

        private void AnnoTool_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void AnnoTool_Level2_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Toggling Topmost off and on forces the window back to the top of the z-order. Any
        /// exception is logged rather than thrown.
        /// </summary>
        public void ReTopThis()
        {
            try
            {
                Topmost = false;
                Topmost = true;
                Activate();
                InvalidateVisual();
                Show();
            }
            catch (Exception ex)
            {
                (System.Windows.Application.Current as App).m_logger.Log(psy.Severity.Error,$"Exception in ReTopThis with detail {ex.Message}");
            }
        }
        #endregion

        private void anno_emoji_item_Click(object sender, RoutedEventArgs e)
        {
            SelectedAnnotationControl = sender as ContentControl;
            CloseSubmenu();
        }

        private ContentControl _selectedAnnotationControl = null;
        /// <summary>
        /// The setter returns early on an unchanged value, so the cursor is not recomputed. A null
        /// value is allowed and is still passed to ChangeCursorForAnnoCanvas.
        /// </summary>
        public ContentControl SelectedAnnotationControl
        {
            get
            {
                return _selectedAnnotationControl;

            }
            set
            {
                if (_selectedAnnotationControl == value)
                    return;
                _selectedAnnotationControl = value;
                if (_selectedAnnotationControl != null)
                {
                    if (_selectedAnnotationControl is ImageRadioButton)
                    {
                        (_selectedAnnotationControl as ImageRadioButton).IsChecked = true;
                    }
                }
                (System.Windows.Application.Current as App).ChangeCursorForAnnoCanvas(_selectedAnnotationControl);
            }
        }

        private void anno_save_btn_Click(object sender, RoutedEventArgs e)
        {
            App context = System.Windows.Application.Current as App;
            // Captures the screen recorded in PrevScreen, which is the monitor the toolbar was
            // last seen on.
            context.AnnotationScreenCapture(PrevScreen, "");
        }


        /// <summary>
        /// Replays a click on the radio button of the last chosen color, so a new toolbar reapplies
        /// that color through anno_12_color_x_Click. It does this only when the stored index is
        /// within the map.
        /// </summary>
        private void AnnoTools_Loaded(object sender, RoutedEventArgs e)
        {
            //show the previous annotation status
            if (_lastColorIndex >= 0 && _lastColorIndex < m_AllMixMap.Count)
            {
                (m_AllMixMap[_lastColorIndex][1] as ImageRadioButton).RaiseEvent(new RoutedEventArgs(ImageRadioButton.ClickEvent));
            }
        }

        /// <summary>
        /// The sticky window snaps the toolbar to screen edges within ANNO_TOOL_GAP while moving,
        /// but not to other windows or on resize.
        /// </summary>
        private void AnotationToolBarView_Loaded(object sender, RoutedEventArgs e)
        {
            _stickyWindow = new StickyWindow(this);
            _stickyWindow.StickToScreen = true;          //Stick to screen
            _stickyWindow.StickToOther = false;          //Stick to other window  
            _stickyWindow.StickOnResize = false;
            _stickyWindow.StickOnMove = true;
            _stickyWindow.StickGap = ANNO_TOOL_GAP;
        }

        /// <summary>
        /// The first call only seeds PrevScreen from the window centre and raises nothing. With a
        /// single monitor no change is ever reported. Otherwise the current screen's Bounds are
        /// compared with PrevScreen's, and a difference raises the event.
        /// </summary>
        public void CheckWorkingScreenChange(bool fromMe = false)
        {
            if (PrevScreen == null)
                PrevScreen = System.Windows.Forms.Screen.FromPoint(App.CenterOfWindow(this));
            else if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                var curScreen = App.GetScreen(this);
                bool screenGBMapChanged = !(curScreen.Bounds.Equals(PrevScreen.Bounds));
                if (screenGBMapChanged == false && fromMe)
                {
                    // If user grab screen along edge of two screens,don't change the monitor property 
                    // Tips: why don't just check AnnoTools center pos, cause if user on edge of two screens, the center point always belong to primary screen
                    Point pos = App.MousePointToScreenPoint(anno_text_tool);
                    curScreen = App.GetScreenFromByPos((int)(pos.X), (int)(pos.Y));
                    screenGBMapChanged = !(curScreen.Bounds.Equals(PrevScreen.Bounds));

                    App applicationObj = System.Windows.Application.Current as App;
                    if (screenGBMapChanged == false && applicationObj.CurrentMatrix.M11 > 1)
                    {
                        if (PrevScreen.Primary == true)
                        {
                            // Example: a working area 1920 wide with pos.X 1800 gives 0.9375 >
                            // 0.93, so X becomes 1950 and the lookup is retried past the edge.
                            // This nudging only happens when the matrix scale exceeds 1 and the
                            // previous screen is primary.
                            if ((pos.X / PrevScreen.WorkingArea.Width) > 0.93)//If across screens are too large, act like they are across screen boundaries.
                            {
                                pos.X += 150;
                            }
                            else if (pos.X < PrevScreen.WorkingArea.Left)//If across screens are too large, act like they are across screen boundaries.
                            {
                                pos.X -= 120;
                            }
                            curScreen = App.GetScreenFromByPos((int)(pos.X), (int)(pos.Y));
                            screenGBMapChanged = !(curScreen.Bounds.Equals(PrevScreen.Bounds));
                        }
                    }
                }
                // The event receives the old screen before PrevScreen is overwritten, so handlers
                // see both.
                if (screenGBMapChanged)
                {
                    AnnotationWorkingScreenChanged?.Invoke(PrevScreen, curScreen);
                    PrevScreen = curScreen;
                }
            }
        }

        /// <summary>
        /// Records the foreground window, activates the toolbar, shows the pressed bar image, then
        /// sends two messages to the sticky window's handle built from the absolute cursor
        /// position, so the move is driven natively.
        /// </summary>
        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPoint = Mouse.GetPosition(this);
                m_fgWin = WinAPI.GetForegroundWindow();
                this.Activate();
                move_area_ctrl.Source = IMAGE_MOVE_AREA_PRESSING;
                
                // Bypass MouseDown
                Point p = Mouse.GetPosition(this);// relative point to window
                Point absolutP = this.PointToScreen(p); // absolute point on screen
                Win32.SendMessage(_stickyWindow.Handle, 0xA1, 2, Win32.MakeLParam(Convert.ToInt32(absolutP.X), Convert.ToInt32(absolutP.Y)));
                Win32.SendMessage(_stickyWindow.Handle, 0x112, 0xF012, new IntPtr(0));
            }
        }

        /// <summary>
        /// Snaps the window to the left or right screen side and re-enables sticking. It then
        /// stores Left and Top in the statics and sets the moved flag, so later instances open here
        /// instead of calling CorrectDisplayPosition.
        /// </summary>
        private void AutoSnap()
        {
            App.AutoSnapWindowToLeftOrRight(this,
                26, //this is a value to adjust window position, it aims to aligh with start anchor of taskbar
                ANNO_TOOL_MARGIN);
            _stickyWindow.StickToScreen = true;          //Stick to screen
            _stickyWindow.StickOnMove = true;
            _lastPosition.X = this.Left;
            _lastPosition.Y = this.Top;
            _hadMoving = true;
        }

        /// <summary>
        /// Returns focus to the window saved on mouse down. The jitter test compares against
        /// _prevMovePoint, which is updated only here, so it measures from the last snapped
        /// mouse-up, not from the mouse-down.
        /// </summary>
        private void Header_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Released)
            {
                // return focus back to foreground window before AnnotationTools moving
                WinAPI.SetForegroundWindow(m_fgWin);

                Point currentPoint = Mouse.GetPosition(this);
                double diffDis = System.Math.Pow((currentPoint.X - _prevMovePoint.X), 2) + System.Math.Pow((currentPoint.Y - _prevMovePoint.Y), 2);
                if (diffDis <= 5) return; //give a moving threthold, and ignore the slightly sliding when mouse up.
                _prevMovePoint = currentPoint;

                AutoSnap();
            }
        }

        private Point _prevMovePoint = new Point(0, 0);
        /// <summary>
        /// Acts on the app's m_annoTools instance. When its cursor tool is enabled, it both raises
        /// the button's click and runs its command, leaving cursor mode before the main panel
        /// returns and the restore button is disabled.
        /// </summary>
        private void anno_mainpanel_restore_btn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!App.ExitApp)
            {
                App context = System.Windows.Application.Current as App;

                if(context.m_annoTools.anno_cursor_tool.IsEnabled)
                {
                    (context.m_annoTools.anno_cursor_tool).RaiseEvent(new RoutedEventArgs(ImageRadioButton.ClickEvent));

                    context.m_annoTools.anno_cursor_tool.Command.Execute(context.m_annoTools.anno_cursor_tool.CommandParameter);
                }

                context.MakeMainPanelTopAgain();
                ViewModel.EnableRestoreMainPanel = false;
            }

        }

        /// <summary>
        /// Swaps between the inactive and pressed bar images as the pointer leaves and enters the
        /// move area.
        /// </summary>
        private void move_area_ctrl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            move_area_ctrl.Source = IMAGE_MOVE_AREA_INACTIVE;
        }

        private void move_area_ctrl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            move_area_ctrl.Source = IMAGE_MOVE_AREA_PRESSING;
        }

        /// <summary>
        /// Hands sending to the application unless it is shutting down.
        /// </summary>
        private void anno_btn_funtion_send_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!App.ExitApp)
            {
                App context = System.Windows.Application.Current as App;
                context.AnnotationSend();
            }
        }

        #region Register Hotkey

        /// <summary>
        /// Tracks whether the hotkeys are currently registered, keeping register and unregister
        /// paired so neither runs twice in a row.
        /// </summary>
        private bool _IsAnnoHotkeyEnabled
        {
            get; set;
        }

        //Register AnnoToolbar ResHotKey(Undo, Redo, Restore main panel, generate new AnnoPage)
        private void RegisterAnnoHotkey()
        {
            if (_IsAnnoHotkeyEnabled)//ignore if exit is Enabled
                return;
            // The hotkeys are bound to the control panel's window handle, not this toolbar's, so
            // the hotkey messages are delivered to the control panel.
            var _helper = new WindowInteropHelper((System.Windows.Application.Current as App).m_newControlPanel);
            LiveResources.WinAPI.RegisterHotKey(_helper.Handle, (int)LiveResources.WinAPI.HotkeyId.ResColorPage, 0, 0x1B);//esc
            LiveResources.WinAPI.RegisterHotKey(_helper.Handle, (int)LiveResources.WinAPI.HotkeyId.ResAnnotationUndo, (uint)(LiveResources.WinAPI.EventModifierKeys.MOD_CONTROL | LiveResources.WinAPI.EventModifierKeys.MOD_SHIFT), 0x5A);//z
            LiveResources.WinAPI.RegisterHotKey(_helper.Handle, (int)LiveResources.WinAPI.HotkeyId.ResAnnotationRedo, (uint)(LiveResources.WinAPI.EventModifierKeys.MOD_CONTROL | LiveResources.WinAPI.EventModifierKeys.MOD_SHIFT), 0x59);//y  
            _IsAnnoHotkeyEnabled = true;
        }

        /// <summary>
        /// Removes the same three hotkey ids that RegisterAnnoHotkey registered, using the control
        /// panel's handle.
        /// </summary>
        private void UnRegisterAnnoHotkey()
        {
            if (!_IsAnnoHotkeyEnabled)//ignore if exit isn't Enabled
                return;
            var _helper = new WindowInteropHelper((System.Windows.Application.Current as App).m_newControlPanel);
            LiveResources.WinAPI.UnregisterHotKey(_helper.Handle, (int)LiveResources.WinAPI.HotkeyId.ResColorPage);//esc
            LiveResources.WinAPI.UnregisterHotKey(_helper.Handle, (int)LiveResources.WinAPI.HotkeyId.ResAnnotationRedo);//y  
            LiveResources.WinAPI.UnregisterHotKey(_helper.Handle, (int)LiveResources.WinAPI.HotkeyId.ResAnnotationUndo);//z
            _IsAnnoHotkeyEnabled = false;
        }
        #endregion

        /// <summary>
        /// Only the Normal state keeps the hotkeys. Minimized and Maximized both release them, and
        /// restoring to Normal registers them again.
        /// </summary>
        private void anno_toolbar_StateChanged(object sender, EventArgs e)
        {            
            var state = this.WindowState;
            switch (state)
            {
                case WindowState.Normal:
                    RegisterAnnoHotkey();
                    break;
                default:
                    UnRegisterAnnoHotkey();
                    break;
            }
        }
    }
}
