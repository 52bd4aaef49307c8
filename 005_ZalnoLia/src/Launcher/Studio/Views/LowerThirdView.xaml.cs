/*
 * Edits a lower-third caption (an optional logo, a header rich text box and a body rich text box)
 * that sits on an ink canvas, keeping its entity model in step with what the user does. The
 * constructor applies the entity's layout type, wraps the entity in a view model used as
 * DataContext, and wires mouse, focus, selection and text events. While the control is loaded it
 * is subscribed to the Global publish/subscribe channel. Selection changes in either text box
 * publish the formatting state for the toolbar, and toolbar commands coming back are applied to
 * the text box that last took focus, but only while this view is the canvas's selected container.
 * Position and size are written back into the entity so they can be restored. Several handlers use
 * canvas directly, so the owner assigns canvas (and project, for save paths) before the view loads
 * or is clicked.
 */
using Launcher.Studio.Annotation;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.HomePage;
using Launcher.Studio.Views.HomePage;
using Launcher.Studio.Views.Interface;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Launcher.LocalText;
using StudioResources.UserControls;
using Launcher.Properties;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// LowerThirdView.xaml 的交互逻辑
    /// </summary>
    public partial class LowerThirdView : UserControl, INotifyPropertyChanged, ICloneable, IEditableView
    {
        public delegate void LowerThirdEventHander(string action);
        public LowerThirdEventHander LowerThirdEvent;

        public BlockingTextInputEventHander BlockingTextInputEvent;

        /// <summary>
        /// Built from the constructor's entity; its LowerThrid is what Position, ViewSize, the
        /// background colour, the logo and the stored default size are written to.
        /// </summary>
        private LowerThirdViewModel _viewModel;

        /// <summary>
        /// Entity passed to the constructor; its Type selects the layout in SetType and
        /// ResetTextBoxWidth, and Clone copies its properties.
        /// </summary>
        private LowerThridEntityModel _entityModel;

        /// <summary>
        /// Last hyperlink pressed in header1; UpdataToolBar compares the current selection against
        /// it to decide whether to publish its URI.
        /// </summary>
        private Hyperlink header1_Hyperlink;

        /// <summary>
        /// Last hyperlink pressed in text1, used the same way as header1_Hyperlink.
        /// </summary>
        private Hyperlink text1_Hyperlink;

        private bool isMouseDown = false;

        /// <summary>
        /// Text box that last received focus; every formatting command from the Global channel
        /// targets it, and those commands do nothing while it is still null.
        /// </summary>
        private MyRichTextBox currentTextBox;

        /// <summary>
        /// Host canvas; supplies the selection state (through its cursor adorner), edit-mode
        /// switching and the bounds used to clamp the position.
        /// </summary>
        private InkPadCanvas _canvas;
        public InkPadCanvas canvas
        {
            get { return _canvas; }
            set { _canvas = value; }
        }

        /// <summary>
        /// When set before Loaded, its project path becomes the save path of both text boxes.
        /// </summary>
        private ProjectEntityModel _project;
        public ProjectEntityModel project
        {
            get { return _project; }
            set { _project = value; }
        }

        /// <summary>
        /// True only when a canvas is assigned, its cursor adorner holds a selected container, and
        /// that container's ViewID equals this view's. With no canvas or no selection it is false,
        /// and OnGlobalEventSubscribe then ignores every command.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if ((canvas != null) && (canvas.CursorAdorner.SelectableViewContainer != null) && (canvas.CursorAdorner.SelectableViewContainer.ViewID == this.ViewID)) return true;
                return false;
            }
        }

        public LowerThridEntityModel EntityModel
        {
            get { return this._entityModel; }
        }

        /// <summary>
        /// Set in Loaded and cleared in Unloaded; Grid_SizeChanged writes the size back to the
        /// model only while this is true, so layout passes before Loaded has restored the stored
        /// size do not overwrite it.
        /// </summary>
        private bool isloaded = false;

        /// <summary>
        /// SetType runs before the view model is created, so the view model wraps an entity whose
        /// visibility flags are already set for its type. At that point canvas is still unassigned,
        /// so SetType's border refresh only raises the entity's property change.
        /// </summary>
        public LowerThirdView(LowerThridEntityModel entity, bool isSelected = true)
        {
            InitializeComponent();

            this._entityModel = entity;
            SetType(entity);

            _viewModel = new LowerThirdViewModel(entity);
            this.DataContext = _viewModel;

            this.Loaded += LowerThirdView_Loaded;
            this.Unloaded += LowerThirdView_Unloaded;
            this.LostFocus += LowerThirdView_LostFocus;

            this.ltGrid.MouseLeftButtonDown += LtGrid_MouseLeftButtonDown;
            this.ltGrid.MouseEnter += new MouseEventHandler(element_MouseEnter);
            this.ltGrid.MouseLeftButtonUp += new MouseButtonEventHandler(ltGrid_MouseLeftButtonUp);
            this.PreviewKeyDown += LowerThirdView_PreviewKeyDown;

            this.header1.SelectionChanged += header1_SelectionChanged;
            this.text1.SelectionChanged += text1_SelectionChanged;
            this.header1.GotKeyboardFocus += Text_GotKeyboardFocus;
            this.text1.GotKeyboardFocus += Text_GotKeyboardFocus;
            this.header1.GotFocus += Text_GotFocus;
            this.text1.GotFocus += Text_GotFocus;

            this.header1.TextChanged += Header1_TextChanged;
            this.text1.TextChanged += Text1_TextChanged;

            this.SizeChanged += Grid_SizeChanged;

            // Loaded handlers run in the order they were added, so this selection announcement
            // runs after LowerThirdView_Loaded has subscribed to the Global channel and restored
            // the size.
            if (isSelected)
            {
                this.Loaded += (s, e) => 
                {
                    ShowSeletcedBoard(); 
                };
            }
        }

        #region Window Events
        /// <summary>
        /// Returns false only for Backspace and true for every other key.
        /// </summary>
        public bool InBlockingKeys(Key key)
        {
            if (key == Key.Back)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Each load subscribes once and each unload unsubscribes, so a view that is removed and
        /// re-added does not receive events twice. The stored DefaultWidth/DefaultHeight are
        /// applied before the deferred position clamp in RefreshLowerThird runs.
        /// </summary>
        private void LowerThirdView_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnGlobalEventSubscribe);
            if (project != null)
            {
                // Both rich text boxes get the same save path under the project folder.
                string path = project.GetProjectPath();
                this.header1.SavePath = this.text1.SavePath = path;
            }
            if (_viewModel != null)
            {
                this.Height = _viewModel.LowerThrid.DefaultHeight;
                this.Width = _viewModel.LowerThrid.DefaultWidth;
            }
            RefreshLowerThird();
            isloaded = true;
            DisableEditMode();
        }

        /// <summary>
        /// Unsubscribes so a view removed from the canvas no longer reacts to toolbar commands.
        /// </summary>
        private void LowerThirdView_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnGlobalEventSubscribe);
            isloaded = false;
        }

        /// <summary>
        /// Records which box is being edited and switches the canvas adorner into edit mode so
        /// typing goes to the text rather than moving the view.
        /// </summary>
        private void Text_GotFocus(object sender, RoutedEventArgs e)
        {
            currentTextBox = sender as MyRichTextBox;
            this.canvas.CursorAdorner.EnterEditMode();
        }

        /// <summary>
        /// Remembers the pressed link, then waits 100 ms on a worker thread and marshals back to
        /// the UI thread to select the link's whole content. The selection is therefore made after
        /// the text box has finished handling this click.
        /// </summary>
        private void Header1_Hyperlink_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            this.header1_Hyperlink = link;
            Task.Factory.StartNew(new Action(() =>
            {
                System.Threading.Thread.Sleep(100);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.header1.Selection.Select(link.ContentStart, link.ContentEnd);
                }));
            }));
        }

        /// <summary>
        /// Same as the header handler, but for links in text1.
        /// </summary>
        private void Text1_Hyperlink_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            this.text1_Hyperlink = link;
            Task.Factory.StartNew(new Action(() =>
            {
                System.Threading.Thread.Sleep(100);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.text1.Selection.Select(link.ContentStart, link.ContentEnd);
                }));
            }));
        }

        private void header1_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdataToolBar(header1);
        }

        private void text1_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdataToolBar(text1);
        }

        /// <summary>
        /// Resets the toolbar, then publishes one ViewToolStatusUpdated per active attribute of the
        /// selection. Of the alignments only Left, Center and Right publish anything, and of the
        /// marker styles only Decimal (numbers) and Disc (bullets) do. The font family (its Source,
        /// or null), the font size string, the foreground (when not null) and the background colour
        /// are always re-published. Any exception from these reads or from the offset calls is
        /// swallowed, so the toolbar keeps whatever was published before it.
        /// </summary>
        private void UpdataToolBar(MyRichTextBox textBox)
        {
            try
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.ResetWidgetsToolStatus, null));

                bool isBold = textBox.SelectionIsBold;
                bool isItalic = textBox.SelectionIsItalic;
                bool isStrikethrough = textBox.SelectionIsStrikethrough;
                bool isUnderline = textBox.SelectionIsUnderline;
                TextAlignment align = textBox.SelectionAligment;
                TextMarkerStyle markStyle = textBox.SelectionMarkerStyle;
                FontFamily fontfamily = textBox.SelectionFontFamily;
                string fontsize = textBox.SelectionFontSizePoints;
                Brush foreground = textBox.SelectionForeground;
                if (isBold)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.Bold));
                if (isItalic)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.Italic));
                if (isStrikethrough)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.CrossOut));
                if (isUnderline)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.UnderLine));
                if (align == TextAlignment.Left)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.AlignLeft));
                if (align == TextAlignment.Center)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.AlignCenter));
                if (align == TextAlignment.Right)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.AlignRight));
                if (markStyle == TextMarkerStyle.Decimal)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.BulletsNumbers));
                if (markStyle == TextMarkerStyle.Disc)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.BulletsPoint));

                Global.Publish(new GlobalEventArgs(EnumCommandType.ViewFontFamilyUpdated, fontfamily?.Source));
                Global.Publish(new GlobalEventArgs(EnumCommandType.ViewFontSizeUpdated, fontsize));
                if (foreground != null)
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewForegroundUpdated, foreground.ToString()));
                if (_viewModel != null)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewBackgroundUpdated, _viewModel.LowerThrid.BGColor));
                }

                if (textBox == header1)
                {
                    if (header1_Hyperlink != null)
                    {
                        // start is the symbol offset from the link's opening tag to the selection
                        // start: 0 means the selection begins exactly there, and -1 means one
                        // symbol before it. end is the offset from the link's closing tag to the
                        // selection end: 0 means exactly at it, 1 means one symbol past it, and a
                        // negative value means inside or before the link.
                        int start = header1_Hyperlink.ElementStart.GetOffsetToPosition(textBox.Selection.Start);
                        int end = header1_Hyperlink.ElementEnd.GetOffsetToPosition(textBox.Selection.End);
                        // The URI is published when the selection begins at the link's start and
                        // ends anywhere from inside the link up to one symbol past it. Selections
                        // that begin inside or after the link leave the link field untouched.
                        if ((start == -1 || start == 0) && (end == 1 || end == 0))
                        {
                            if (this.header1_Hyperlink.NavigateUri != null) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewLinkUpdated, this.header1_Hyperlink.NavigateUri.AbsoluteUri));
                        }
                        else if ((start == -1 || start == 0) && end < 0)
                        {
                            if (this.header1_Hyperlink.NavigateUri != null) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewLinkUpdated, this.header1_Hyperlink.NavigateUri.AbsoluteUri));
                        }
                    }
                }

                if (textBox == text1)
                {
                    if (text1_Hyperlink != null)
                    {
                        // Same offset test as the header branch, applied to the last link pressed
                        // in text1.
                        int start = text1_Hyperlink.ElementStart.GetOffsetToPosition(textBox.Selection.Start);
                        int end = text1_Hyperlink.ElementEnd.GetOffsetToPosition(textBox.Selection.End);
                        if ((start == -1 || start == 0) && (end == 1 || end == 0))
                        {
                            Global.Publish(new GlobalEventArgs(EnumCommandType.ViewLinkUpdated, this.text1_Hyperlink.NavigateUri.AbsoluteUri));
                        }
                        else if ((start == -1 || start == 0) && end < 0)
                        {
                            Global.Publish(new GlobalEventArgs(EnumCommandType.ViewLinkUpdated, this.text1_Hyperlink.NavigateUri.AbsoluteUri));
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Tab passes through only when both boxes are shown and header1 has focus, which lets it
        /// move on to the body. In every other case it is marked handled, so Tab neither inserts a
        /// tab character nor moves focus out of the view.
        /// </summary>
        private void LowerThirdView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if (header1.Visibility == System.Windows.Visibility.Visible && text1.Visibility == System.Windows.Visibility.Visible && header1.IsFocused)
                {
                    return;
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Clears keyboard focus whenever a LostFocus event reaches this control, including one
        /// bubbling up from either text box.
        /// </summary>
        private void LowerThirdView_LostFocus(object sender, RoutedEventArgs e)
        {
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Focuses the inner grid rather than a text box.
        /// </summary>
        public void SetFocus()
        {
            grid.Focus();
        }
        #endregion

        #region Events
        /// <summary>
        /// Keyboard focus entering either box also announces this view as the selected layer before
        /// recording the box and entering edit mode.
        /// </summary>
        private void Text_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ShowSeletcedBoard();
            currentTextBox = sender as MyRichTextBox;
            this.canvas.CursorAdorner.EnterEditMode();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name.
        /// </summary>
        public void OnProertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns the view model's entity, which the position, size, colour and logo handlers
        /// update; the EntityModel property returns the constructor's field instead.
        /// </summary>
        public LowerThridEntityModel GetEntityModel()
        {
            return _viewModel.LowerThrid;
        }

        /// <summary>
        /// Lets the user pick an image and stores it as the logo. Cancelling leaves filePath empty,
        /// so nothing changes. Any failure in the dialog, the decoding or the conversion is
        /// reported in a message box whose owner is the center panel when it is visible, and
        /// otherwise the window found by that title.
        /// </summary>
        private void btnLogo_Click(object sender, RoutedEventArgs e)
        {
            string filePath = string.Empty;
            string ProjectLocation = string.Empty;
            try
            {
                using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog())
                {
                    dlg.AutoUpgradeEnabled = false;
                    dlg.Filter = "(*.jpg,*.png,*.jpeg,*.bmp)|*.jpg;*.png;*.jpeg;*.bmp";
                    // Starts browsing in the user's folder under the configured projects location.
                    dlg.InitialDirectory = System.IO.Path.Combine(Properties.Settings.Default.ProjectsLocation, "Milerel Presenter", Global.UserFolderName);
                    System.Windows.Forms.DialogResult dresult = dlg.ShowDialog();
                    if (dresult == System.Windows.Forms.DialogResult.OK)
                    {
                        filePath = dlg.FileName;
                    }

                    if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                    {
                        // Setting both decode dimensions scales the image to exactly 64×64,
                        // whatever its aspect ratio. OnLoad reads the whole file during EndInit,
                        // so the bitmap does not depend on the file afterwards.
                        var bi3 = new BitmapImage();
                        bi3.BeginInit();
                        bi3.DecodePixelHeight = 64;
                        bi3.DecodePixelWidth = 64;
                        bi3.UriSource = new Uri(filePath);
                        bi3.CacheOption = BitmapCacheOption.OnLoad;
                        bi3.EndInit();

                        // The logo is kept in the model as a Base64 string. The thumbnail timer is
                        // stopped and restarted so the project thumbnail is regenerated with the
                        // new logo.
                        this._viewModel.LowerThrid.Logo = Global.BitmapToBase64String(bi3);
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                Window owner = CenterPanelWindow.Instance.IsVisible ? CenterPanelWindow.Instance : Global.GetWindow("Milerel Presenter Studio");
                PresenterMessageBox.Show(owner, Lang.Change_icon_fail, ex.Message, Lang.OkayText, PresenterMessageBoxType.OK);
            }
        }


        /// <summary>
        /// Copies the listed entity properties into a new entity; properties not listed here are
        /// not carried over. The new view gets its own ViewID from the field initializer and uses
        /// the default isSelected of true, so it announces itself as selected when loaded. It has
        /// no canvas or project until the caller assigns them.
        /// </summary>
        public object Clone()
        {
            LowerThridEntityModel newModel = new LowerThridEntityModel()
            {
                Content = this._entityModel.Content,
                Header = this._entityModel.Header,
                HeaderVisibility = this._entityModel.HeaderVisibility,
                Logo = this._entityModel.Logo,
                LogoSource = this._entityModel.LogoSource,
                LogoVisibility = this._entityModel.LogoVisibility,
                Position = this._entityModel.Position,
                SizeType = this._entityModel.SizeType,
                TextVisibility = this._entityModel.TextVisibility,
                Thumb = this._entityModel.Thumb,
                Type = this._entityModel.Type,
                BGColor = this._entityModel.BGColor,
                DefaultHeight = this._entityModel.DefaultHeight,
                DefaultWidth = this._entityModel.DefaultWidth
            };
            LowerThirdView view = new LowerThirdView(newModel);
            return view;
        }

        /// <summary>
        /// For each known type, sets the three visibility flags, positions the logo and the text
        /// column, refreshes the selection border and restarts the thumbnail timer. A type not
        /// listed skips all of that, and only the text-box widths are recalculated.
        /// </summary>
        private void SetType(LowerThridEntityModel entity)
        {
            switch (entity.Type)
            {
                case LowerThirdType.LogoHeaderText:
                    {
                        entity.LogoVisibility = System.Windows.Visibility.Visible;
                        entity.HeaderVisibility = System.Windows.Visibility.Visible;
                        entity.TextVisibility = System.Windows.Visibility.Visible;
                        // With a logo the text column sits 11.75 from the logo, and without one it
                        // starts 17 from the left. The top offset is 15 when header and body are
                        // stacked, 25 for a header alone and 19 for a body alone, while the logo
                        // drops to 25 when only one line of text is shown.
                        this.btnLogo.Margin = new Thickness(17, 15, 0, 0);
                        this.headerAndText.Margin = new Thickness(11.75, 15, 0, 0);
                        SetSelectedBorder();
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                        break;
                    }
                case LowerThirdType.LogoHeader:
                    {
                        entity.LogoVisibility = System.Windows.Visibility.Visible;
                        entity.HeaderVisibility = System.Windows.Visibility.Visible;
                        entity.TextVisibility = System.Windows.Visibility.Collapsed;
                        this.btnLogo.Margin = new Thickness(17, 25, 0, 0);
                        this.headerAndText.Margin = new Thickness(11.75, 25, 0, 0);
                        SetSelectedBorder();
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                        break;
                    }
                case LowerThirdType.LogoText:
                    {
                        entity.LogoVisibility = System.Windows.Visibility.Visible;
                        entity.HeaderVisibility = System.Windows.Visibility.Collapsed;
                        entity.TextVisibility = System.Windows.Visibility.Visible;
                        this.btnLogo.Margin = new Thickness(17, 25, 0, 0);
                        this.headerAndText.Margin = new Thickness(11.75, 19, 0, 0);
                        SetSelectedBorder();
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                        break;
                    }
                case LowerThirdType.HeaderText:
                    {
                        entity.LogoVisibility = System.Windows.Visibility.Collapsed;
                        entity.HeaderVisibility = System.Windows.Visibility.Visible;
                        entity.TextVisibility = System.Windows.Visibility.Visible;
                        this.headerAndText.Margin = new Thickness(17, 15, 0, 0);
                        SetSelectedBorder();
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                        break;
                    }
                case LowerThirdType.Header:
                    {
                        entity.LogoVisibility = System.Windows.Visibility.Collapsed;
                        entity.HeaderVisibility = System.Windows.Visibility.Visible;
                        entity.TextVisibility = System.Windows.Visibility.Collapsed;
                        this.headerAndText.Margin = new Thickness(17, 25, 0, 0);
                        SetSelectedBorder();
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                        break;
                    }
                case LowerThirdType.Text:
                    {
                        entity.LogoVisibility = System.Windows.Visibility.Collapsed;
                        entity.HeaderVisibility = System.Windows.Visibility.Collapsed;
                        entity.TextVisibility = System.Windows.Visibility.Visible;
                        this.headerAndText.Margin = new Thickness(17, 19, 0, 0);
                        SetSelectedBorder();
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                        break;
                    }
            }
            // Runs for every type, so the widths always match the layout just chosen.
            this.ResetTextBoxWidth();
        }

        /// <summary>
        /// Changes the type and logo on the constructor's entity and reapplies the layout; it does
        /// nothing when that entity is null.
        /// </summary>
        public void SetType(LowerThirdType type, string logo)
        {
            if (_entityModel != null)
            {
                _entityModel.Type = type;
                _entityModel.Logo = logo;
                SetType(_entityModel);
            }
        }

        /// <summary>
        /// Raising "Root" on the entity makes anything bound to it re-evaluate. Refreshing the
        /// adorner resizes the selection box to the new layout; the adorner is skipped while no
        /// canvas is assigned.
        /// </summary>
        private void SetSelectedBorder()
        {
            if (_entityModel != null)
            {
                _entityModel.OnProertyChanged("Root");
            }
            if (canvas != null)
            {
                canvas.CursorAdorner.RefreshSelectionBox();
            }
        }
        #endregion

        #region 相關Global事件

        /// <summary>
        /// Stops only when a canvas exists and refuses selection; with no canvas it still
        /// publishes. It announces this view's entity for the style panel, its ViewID as the
        /// selected layer, a refresh of the delete state and the current background colour.
        /// </summary>
        public void ShowSeletcedBoard()
        {
            if (canvas != null && !canvas.CanSelectViewElement())
            {
                return;
            }
            if (_entityModel != null) Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshLowerThirdStyle, _entityModel));

            Global.Publish(new GlobalEventArgs(EnumCommandType.SelectedLayerChanged, ViewID));
            Global.Publish(new GlobalEventArgs(EnumCommandType.RefreshDeleteState));

            if (_viewModel != null)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.ViewBackgroundUpdated, _viewModel.LowerThrid.BGColor));
            }
        }

        /// <summary>
        /// Every command is ignored unless this view is selected, so when several lower thirds
        /// share the canvas only the selected one reacts.
        /// </summary>
        private void OnGlobalEventSubscribe(GlobalEventArgs args)
        {
            if (args != null && IsSelected)
            {
                if (args.CommandType == EnumCommandType.ChangeLowerThirdStyle)
                {
                    // Waits 10 ms on a worker thread before recalculating widths on the UI thread,
                    // so the calculation reads the sizes after the style change.
                    Task.Factory.StartNew(new Action(() =>
                    {
                        System.Threading.Thread.Sleep(10);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ResetTextBoxWidth();
                        }));
                    }));
                }

                else if (args.CommandType == EnumCommandType.WidgetsBackgroundChanged)
                {
                    if (args.Parameters != null)
                    {
                        // Stores the parameter's string form directly as the background colour.
                        this._viewModel.LowerThrid.BGColor = args.Parameters.ToString();
                    }
                }
                else if (args.CommandType == EnumCommandType.WidgetsFontFamilyChanged)
                {
                    if (args.Parameters != null)
                    {
                        // The parameter must be a FontFamily object; any other type, or an empty
                        // Source, is ignored.
                        FontFamily fontfamily = args.Parameters as FontFamily;
                        if (fontfamily != null)
                        {
                            string fonlookname = fontfamily.Source;
                            if (!string.IsNullOrEmpty(fonlookname))
                            {
                                if (this.currentTextBox != null)
                                {
                                    this.currentTextBox.Focus();
                                    this.currentTextBox.SetTextFontFamily(fonlookname);
                                }
                            }
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.WidgetsFontSizeChanged)
                {
                    if (args.Parameters != null)
                    {
                        // The size arrives as text and is parsed with the current culture. For
                        // example "12" becomes 12.0, while "12pt" throws, and the catch then drops
                        // the command without changing anything.
                        string fonlooksize = args.Parameters.ToString();
                        if (!string.IsNullOrEmpty(fonlooksize))
                        {
                            try
                            {
                                double size = double.Parse(fonlooksize);
                                if (this.currentTextBox != null)
                                {
                                    this.currentTextBox.Focus();
                                    this.currentTextBox.SetTextFontSize(size);
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.WidgetsForegroundChanged)
                {
                    if (args.Parameters != null)
                    {
                        string color = args.Parameters.ToString();
                        if (!string.IsNullOrEmpty(color))
                        {
                            try
                            {
                                // ColorConverter accepts forms such as "#FF0000" or a named
                                // colour; a string it cannot parse throws, and the command is
                                // dropped.
                                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
                                if (this.currentTextBox != null)
                                {
                                    this.currentTextBox.Focus();
                                    this.currentTextBox.SetTextForeground(brush);
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.WidgetsTextToolCommand)
                {
                    // Text-tool commands also require IsVisable; IsSelected is already known to be
                    // true here.
                    if (IsVisable && IsSelected)
                    {
                        // Each case refocuses currentTextBox and calls the matching formatting
                        // method on it; with no current box the command is dropped.
                        if (args.Parameters is EnumTextCommandType commandtype)
                        {
                            switch (commandtype)
                            {
                                case EnumTextCommandType.AlignCenter:
                                    {
                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextAlignment(TextAlignment.Center);
                                        }
                                        break;
                                    }
                                case EnumTextCommandType.AlignLeft:
                                    {
                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextAlignment(TextAlignment.Left);
                                        }
                                        break;
                                    }
                                case EnumTextCommandType.AlignRight:
                                    {

                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextAlignment(TextAlignment.Right);
                                        }
                                        break;
                                    }
                                case EnumTextCommandType.Bold:
                                    {

                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextBold();
                                        }
                                        break;
                                    }
                                case EnumTextCommandType.Italic:
                                    {

                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextItalic();
                                        }
                                        break;
                                    }
                                case EnumTextCommandType.BulletsNumbers:
                                    {

                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextNumbering();
                                        }
                                        break;
                                    }
                                case EnumTextCommandType.BulletsPoint:
                                    {
                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextBullets();
                                        }
                                        break;
                                    }
                                case EnumTextCommandType.CrossOut:
                                    {

                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextStrikethrough();
                                        }
                                        break;
                                    }
                                case EnumTextCommandType.UnderLine:
                                    {

                                        if (this.currentTextBox != null)
                                        {
                                            this.currentTextBox.Focus();
                                            this.currentTextBox.SetTextUnderline();
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
                else if (args.CommandType == EnumCommandType.ApplyWidgetsLink)
                {
                    if (args.Parameters != null)
                    {
                        // The link text is applied to both boxes, not only to the one being
                        // edited; focus then returns to the current box.
                        this.text1.SetTextLink(args.Parameters.ToString());
                        this.header1.SetTextLink(args.Parameters.ToString());

                        if (this.currentTextBox != null) this.currentTextBox.Focus();
                    }
                }
            }
        }

        #endregion


        #region SelectableViewContainer
        public event EventHandler Selected;

        /// <summary>
        /// The setter stores the point in the view model's entity and moves the control on the
        /// InkCanvas through its Left and Top attached properties.
        /// </summary>
        public Point Position
        {
            get
            {
                return _viewModel.LowerThrid.Position;
            }
            set
            {
                _viewModel.LowerThrid.Position = value;
                InkCanvas.SetLeft(this, value.X);
                InkCanvas.SetTop(this, value.Y);
            }
        }

        /// <summary>
        /// Reads the rendered size. The setter records only the width in the entity directly; the
        /// height reaches the stored defaults through Grid_SizeChanged once the view is loaded.
        /// </summary>
        public Size ViewSize
        {
            get
            {
                return new Size(this.ActualWidth, this.ActualHeight);
            }
            set
            {
                _viewModel.LowerThrid.width = value.Width;
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        private ViewType _TypeOfView = ViewType.LowerThirdView;
        public ViewType TypeOfView
        {
            get { return _TypeOfView; }
            set { _TypeOfView = value; }
        }

        /// <summary>
        /// A new GUID for each instance; SetViewID can replace it, and IsSelected compares the
        /// canvas selection against it.
        /// </summary>
        private Guid _ViewID = System.Guid.NewGuid();
        public Guid ViewID
        {
            get { return _ViewID; }
        }

        private bool _IsLocked = false;
        public bool IsLocked
        {
            get { return _IsLocked; }
            set { _IsLocked = value; }
        }

        private bool _IsVisable = true;
        public bool IsVisable
        {
            get
            {
                return _IsVisable;
            }
            set
            {
                _IsVisable = value;
            }
        }

        public bool CanEdit
        {
            get
            {
                return true;
            }
        }

        private string _Description = null;
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        public bool CanMovingWhenEdit
        {
            get
            {
                return true;
            }
        }

        public void EnableEditMode()
        {
        }

        /// <summary>
        /// Has no body; edit mode is switched through the canvas cursor adorner in the focus and
        /// mouse handlers.
        /// </summary>
        public void DisableEditMode()
        {
        }

        public void SetViewID(Guid viewID)
        {
            _ViewID = viewID;
        }

        /// <summary>
        /// A press on an unselected view, when the canvas allows selection, announces it as
        /// selected. Otherwise (already selected, or selection refused) the canvas leaves edit mode
        /// and takes focus back.
        /// </summary>
        private void LtGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsSelected && canvas.CanSelectViewElement())
            {
                ShowSeletcedBoard();
            }
            else
            {
                canvas.CursorAdorner.ExitEditMode(true);
                canvas.SetFocusToCanvas();
            }
        }

        /// <summary>
        /// Without a canvas the event is marked handled and nothing else happens. Otherwise the
        /// cursor becomes an arrow when the pointer, measured relative to the grid, lies inside the
        /// grid's width and height.
        /// </summary>
        void element_MouseEnter(object sender, MouseEventArgs e)
        {
            if (canvas == null)
            {
                e.Handled = true;
                return;
            }
            Grid ct = ltGrid;
            double width = ct.ActualWidth;
            double height = ct.ActualHeight;
            double x = Mouse.GetPosition((IInputElement)sender).X;
            double y = Mouse.GetPosition((IInputElement)sender).Y;
            if ((x < width) && (y < height)) this.Cursor = Cursors.Arrow;
        }

        private void ltGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// After 50 ms, on the UI thread, pulls the view back inside the canvas when its grid would
        /// reach past the right or bottom edge. For example, with a canvas 1280 wide, a grid 400
        /// wide and left at 1000, 1000 + 400 &gt;= 1280, so left becomes 880. The left and top
        /// edges are not checked. Position is then rewritten, the selection box is refreshed and
        /// the thumbnail is regenerated.
        /// </summary>
        private void RefreshLowerThird()
        {
            Task.Factory.StartNew(new Action(() =>
            {
                System.Threading.Thread.Sleep(50);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    double left = InkCanvas.GetLeft(this);
                    double top = InkCanvas.GetTop(this);
                    if (left + ltGrid.ActualWidth >= canvas.ActualWidth)
                    {
                        left = canvas.ActualWidth - ltGrid.ActualWidth;
                    }
                    if (top + ltGrid.ActualHeight >= canvas.ActualHeight)
                    {
                        top = canvas.ActualHeight - ltGrid.ActualHeight;
                    }
                    Position = new Point(left, top);
                    if (canvas != null)
                    {
                        canvas.CursorAdorner.RefreshSelectionBox();
                    }
                    Global.StopGetThumbnailTimer();
                    Global.StartGetThumbnailTimer();
                }));
            }));
        }

        /// <summary>
        /// The inner grid follows the root element minus 5 px, with floors of 67 and 219 when the
        /// control is smaller than 72 high or 224 wide; each floor equals the threshold minus 5.
        /// For example, a control 200 wide gets a grid 219 wide. Text widths are then recalculated,
        /// and once loaded the new size becomes the stored default that Loaded restores.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ActualHeight >= 72)
            {
                this.grid.Height = this.root.ActualHeight - 5;
            }
            else
            {
                this.grid.Height = 67;
            }

            if (this.ActualWidth >= 224)
            {
                this.grid.Width = this.root.ActualWidth - 5;
            }
            else
            {
                this.grid.Width = 219;
            }

            ResetTextBoxWidth();

            if (isloaded)
            {
                _viewModel.LowerThrid.DefaultHeight = this.ActualHeight;
                _viewModel.LowerThrid.DefaultWidth = this.ActualWidth;
            }
        }
        #endregion

        /// <summary>
        /// Gives the visible text boxes the width left over after the logo, the margins and
        /// padding; only the boxes shown for the current type are resized. For example, for
        /// LogoHeader with a grid 400 wide, a logo margin of 17, a logo 64 wide and a text margin
        /// of 11.75, header1 gets 400 − 17 − 64 − 11.75 − 10 = 297.25. LogoHeaderText measures from
        /// the control's own width and subtracts 20, while the other types use the grid width minus
        /// 10. A negative result is rejected by WPF with an exception, which the catch swallows,
        /// leaving the previous widths.
        /// </summary>
        private void ResetTextBoxWidth()
        {
            try
            {
                if (_entityModel != null)
                {
                    switch (_entityModel.Type)
                    {
                        case LowerThirdType.LogoHeaderText:
                            this.text1.Width = this.header1.Width = this.ActualWidth - btnLogo.Margin.Left - btnLogo.ActualWidth - headerAndText.Margin.Left - 20;
                            break;
                        case LowerThirdType.LogoHeader:
                            this.header1.Width = this.grid.ActualWidth - btnLogo.Margin.Left - btnLogo.ActualWidth - headerAndText.Margin.Left - 10;
                            break;
                        case LowerThirdType.LogoText:
                            this.text1.Width = this.grid.ActualWidth - btnLogo.Margin.Left - btnLogo.ActualWidth - headerAndText.Margin.Left - 10;
                            break;
                        case LowerThirdType.HeaderText:
                            this.text1.Width = this.header1.Width = this.grid.ActualWidth - headerAndText.Margin.Left - 10;
                            break;
                        case LowerThirdType.Header:
                            this.header1.Width = this.grid.ActualWidth - headerAndText.Margin.Left - 10;
                            break;
                        case LowerThirdType.Text:
                            this.text1.Width = this.grid.ActualWidth - headerAndText.Margin.Left - 10;
                            break;
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// TextRange.Text includes the paragraph's line break, so it is trimmed before testing. A
        /// blank box therefore gets no tooltip, while any other text is shown in full.
        /// </summary>
        private void Text1_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextRange range = new TextRange(text1.Document.ContentStart, text1.Document.ContentEnd);
            if (range.Text.Trim().Length > 0)
                text1.ToolTip = range.Text;
            else
                text1.ToolTip = null;
        }

        /// <summary>
        /// Same tooltip rule as text1, applied to header1.
        /// </summary>
        private void Header1_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextRange range = new TextRange(header1.Document.ContentStart, header1.Document.ContentEnd);
            if (range.Text.Trim().Length > 0)
                header1.ToolTip = range.Text;
            else
                header1.ToolTip = null;
        }

        /// <summary>
        /// Paste handler: when the clipboard holds an image, the command is swallowed and nothing
        /// is pasted. Otherwise the clipboard is replaced with its plain text alone, so the user's
        /// clipboard loses any other formats, and that text is pasted into the sending text box.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // block attempt to paste images
            if (Clipboard.ContainsImage())
            {
                e.Handled = true;
            }
            else
            {
                var txt = Clipboard.GetText();
                Clipboard.Clear();
                Clipboard.SetText(txt);

                // The paste only happens when the sender is a MyRichTextBox; the command is marked
                // handled either way, so the default paste never runs.
                if (sender is MyRichTextBox control)
                {
                    control.Paste();
                }

                // a hack to disable Bold/Italic/Underline attributes being inserted when pasting text
                e.Handled = true;
            }
        }
    }
}
