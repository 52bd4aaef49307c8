/*
 * Shows a rich-text sticky note, or a text view, placed on an InkPadCanvas and backed by a
 * StickyEntityModel wrapped in a StickyViewModel. While loaded it listens on the global event bus.
 * When it is the canvas's current selection, it applies formatting, font, colour, background and
 * link commands to its rich text box. On every selection change in the box, it publishes the
 * formatting at the caret so the toolbar mirrors it. Editing is switched by the text box's
 * hit-test visibility, and focusing the box puts the canvas cursor adorner into edit mode on this
 * view. Position and size setters write through to the entity and to the control's layout.
 */
using Launcher.Studio.Annotation;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.ViewModels;
using Launcher.Studio.ViewModels.HomePage;
using Launcher.Studio.Views.Interface;
using StudioResources.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for StickyView.xaml
    /// </summary>
    public partial class StickyView : UserControl, ICloneable, IEditableView
    {
        private static Guid latestFocusViewId = Guid.Empty;
        /// <summary>
        /// Shared by all instances and used only to choose the content foreground when the note has
        /// no background colour.
        /// </summary>
        private static SolidColorBrush BlackSolidColorBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
        private static SolidColorBrush WhiteSolidColorBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
        public ViewType TypeOfView { get; set; } = ViewType.StickyNoteView;
        private Hyperlink text_Hyperlink;

        private StickyViewModel _viewModel;
        private StickyEntityModel _entityModel;
        private InkPadCanvas canvas;
        /// <summary>
        /// With isDefaultSize true, the constructor overwrites the passed entity's Width and Height
        /// with the global default for its kind before sizing the control. The caller's entity is
        /// therefore changed.
        /// </summary>
        public StickyView(InkPadCanvas canvas, StickyEntityModel entity, bool isDefaultSize = false)
        {
            InitializeComponent();
            this.canvas = canvas;
            this._entityModel = entity;
            _viewModel = new StickyViewModel(entity);
            this.DataContext = _viewModel;
            if (isDefaultSize)
            {
                entity.Width = entity.IsTextView ? Global.TextViewDefaultSize.Width : Global.StickyDefaultSize.Width;
                entity.Height = entity.IsTextView ? Global.TextViewDefaultSize.Height : Global.StickyDefaultSize.Height;
            }
            this.Width = entity.Width;
            this.Height = entity.Height;

            // This must run after _viewModel is created, because the ViewSize and Position setters
            // write into _viewModel.Sticky. The Position setter also places the control with
            // InkCanvas.SetLeft and SetTop.
            ViewSize = new Size(entity.Width, entity.Height);
            this.Position = entity.Position;

            SetContentForegroundd(entity);

            if (entity.RelatedProject != null)
            {
                // SavePath is set only when a related project exists; otherwise it keeps whatever
                // the text box defaults to.
                txtSticky.SavePath = entity.RelatedProject.GetProjectPath();
            }

            if (entity.IsTextView)
            {
                TypeOfView = ViewType.TextView;
            }

            // The remaining wiring happens in Loaded and Unloaded, so the event-bus subscription
            // lasts only while the control is in the visual tree.
            Loaded += StickyView_Loaded;
            Unloaded += StickyView_Unloaded;
        }
        private void TxtSticky_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdataToolBar(txtSticky);
        }

        /// <summary>
        /// These back the IEditableView members below. They live only on the view and are not
        /// written to the entity.
        /// </summary>
        bool _IsLocked = false;
        bool _IsVisable = true;
        string _Description = null;

        /// <summary>
        /// First publishes a reset so the toolbar clears every toggle, then publishes only the
        /// states that are active. An inactive state is therefore signalled by its absence after
        /// the reset, not by a false value. Any exception is swallowed, so a selection change never
        /// fails.
        /// </summary>
        private  void UpdataToolBar(MyRichTextBox textBox)
        {
            try
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.ResetWidgetsToolStatus));

                bool fBold = textBox.SelectionIsBold;
                bool fItalic = textBox.SelectionIsItalic;
                bool fStrikethrough = textBox.SelectionIsStrikethrough;
                bool fUnderline = textBox.SelectionIsUnderline;
                var fAlignment = textBox.SelectionAligment;
                TextMarkerStyle listStyle = textBox.SelectionMarkerStyle;
                // When the selection mixes fonts the selection family is null, and the box's own
                // family is reported instead.
                FontFamily fFamily = textBox.SelectionFontFamily ?? textBox.FontFamily;
                string fSize = textBox.SelectionFontSizePoints;
                Brush fColor = textBox.SelectionForeground;

                if (fBold) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.Bold));
                if (fItalic) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.Italic));
                if (fStrikethrough) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.CrossOut));
                if (fUnderline) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.UnderLine));
                if (fAlignment == TextAlignment.Left) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.AlignLeft));
                if (fAlignment == TextAlignment.Center) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.AlignCenter));
                if (fAlignment == TextAlignment.Right) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.AlignRight));
                if (listStyle == TextMarkerStyle.Decimal) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.BulletsNumbers));
                if (listStyle == TextMarkerStyle.Disc) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewToolStatusUpdated, EnumTextCommandType.BulletsPoint));
                // A null family would publish a null source, which subscribers must tolerate.
                Global.Publish(new GlobalEventArgs(EnumCommandType.ViewFontFamilyUpdated, fFamily?.Source));

                Global.Publish(new GlobalEventArgs(EnumCommandType.ViewFontSizeUpdated, fSize));
                if (fColor != null) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewForegroundUpdated, fColor.ToString()));
                if (_viewModel != null)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.ViewBackgroundUpdated, this._viewModel.Sticky.BackgroundColor));
                }

                if (text_Hyperlink != null)
                {
                    // GetOffsetToPosition counts symbols from the hyperlink's element boundary to
                    // the selection edge; the count is negative when the edge lies before the
                    // boundary. For example, a selection exactly covering the link gives 0 and 0.
                    // One starting one symbol before the link and ending inside it gives -1 and a
                    // negative end.
                    var startStart = text_Hyperlink.ElementStart.GetOffsetToPosition(textBox.Selection.Start);
                    var endEnd = text_Hyperlink.ElementEnd.GetOffsetToPosition(textBox.Selection.End);
                    if ((startStart == -1 || startStart == 0) && (endEnd == 1 || endEnd == 0))
                    {
                        if (text_Hyperlink.NavigateUri != null) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewLinkUpdated, text_Hyperlink.NavigateUri.AbsoluteUri));
                    }
                    else if ((startStart == -1 || startStart == 0) && endEnd < 0)
                    {
                        if (text_Hyperlink.NavigateUri != null) Global.Publish(new GlobalEventArgs(EnumCommandType.ViewLinkUpdated, text_Hyperlink.NavigateUri.AbsoluteUri));
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs only when the entity has no background colour. The two listed thumb colours get
        /// white text and every other thumb colour gets black. With a background colour set, the
        /// foreground is left as the box has it.
        /// </summary>
        private void SetContentForegroundd(StickyEntityModel entity)
        {
            if (string.IsNullOrWhiteSpace(entity.BackgroundColor))
            {
                if (entity.ThumbColor == "#244466" ||
                    entity.ThumbColor == "#000000")
                {
                    txtSticky.SetContentForeground(WhiteSolidColorBrush);
                }
                else
                {
                    txtSticky.SetContentForeground(BlackSolidColorBrush);
                }
            }
        }
        /// <summary>
        /// Every loaded view subscribes, but only the view the canvas adorner has selected acts. A
        /// command therefore reaches one note. Parameters are stringified without a null check in
        /// several branches, so a null there throws. The same goes for a colour string
        /// ColorConverter cannot parse. In both cases the catch below logs the error and nothing
        /// changes.
        /// </summary>
        private void OnGlobalEventSubscribe(GlobalEventArgs arg)
        {
            try
            {
                if (arg != null)
                {
                    if (this.IsSelected)
                    {
                        if (arg.CommandType == EnumCommandType.WidgetsTextToolCommand)
                        {
                            // Enum.TryParse accepts the enum member's name, and also a numeric
                            // string. Anything else is ignored.
                            if (arg.Parameters != null && Enum.TryParse(arg.Parameters.ToString(), out EnumTextCommandType type))
                            {
                                switch (type)
                                {
                                    case EnumTextCommandType.Bold:
                                        txtSticky.SetTextBold();
                                        SetFocusToRichTextbox();
                                        break;
                                    case EnumTextCommandType.Italic:
                                        txtSticky.SetTextItalic();
                                        SetFocusToRichTextbox();
                                        break;
                                    case EnumTextCommandType.UnderLine:
                                        txtSticky.SetTextUnderline();
                                        SetFocusToRichTextbox();
                                        break;
                                    case EnumTextCommandType.CrossOut:
                                        txtSticky.SetTextStrikethrough();
                                        SetFocusToRichTextbox();
                                        break;
                                    case EnumTextCommandType.AlignLeft:
                                        txtSticky.SetTextAlignment(TextAlignment.Left); SetFocusToRichTextbox();
                                        break;
                                    case EnumTextCommandType.AlignCenter:
                                        txtSticky.SetTextAlignment(TextAlignment.Center);
                                        SetFocusToRichTextbox();
                                        break;
                                    case EnumTextCommandType.AlignRight:
                                        txtSticky.SetTextAlignment(TextAlignment.Right);
                                        SetFocusToRichTextbox();
                                        break;
                                    case EnumTextCommandType.BulletsPoint:
                                        txtSticky.SetTextBullets();
                                        SetFocusToRichTextbox();
                                        break;
                                    case EnumTextCommandType.BulletsNumbers:
                                        txtSticky.SetTextNumbering();
                                        SetFocusToRichTextbox();
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else if (arg.CommandType == EnumCommandType.WidgetsFontFamilyChanged)
                        {
                            // The font must arrive as a FontFamily instance; a plain string name
                            // is ignored.
                            if (arg.Parameters is FontFamily font)
                            {
                                txtSticky.SetTextFontFamily(font.Source);
                                SetFocusToRichTextbox();
                            }
                        }
                        else if (arg.CommandType == EnumCommandType.WidgetsFontSizeChanged)
                        {
                            // Parsing uses the current culture, so a size like 12.5 depends on the
                            // culture's decimal separator.
                            if (double.TryParse(arg.Parameters.ToString(), out double fontsize))
                            {
                                txtSticky.SetTextFontSize(fontsize);
                                SetFocusToRichTextbox();
                            }
                        }
                        else if (arg.CommandType == EnumCommandType.WidgetsForegroundChanged)
                        {
                            txtSticky.SetTextForeground(new SolidColorBrush((Color)ColorConverter.ConvertFromString(arg.Parameters.ToString())));
                            SetFocusToRichTextbox();
                        }
                        else if (arg.CommandType == EnumCommandType.WidgetsBackgroundChanged)
                        {
                            // A background change only updates the view model and does not refocus
                            // the text box.
                            this._viewModel.Sticky.BackgroundColor = arg.Parameters.ToString();
                        }
                        else if (arg.CommandType == EnumCommandType.ApplyWidgetsLink)
                        {
                            txtSticky.SetTextLink(arg.Parameters.ToString());
                            SetFocusToRichTextbox();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.LogError("OnGlobalEventSubscribe error: " + e);
            }
        }

        /// <summary>
        /// Focusing raises GotFocus, which puts the canvas adorner into edit mode on this view.
        /// Checking hit-test visibility first keeps a view that is not in edit mode from entering
        /// it just because a toolbar command was applied.
        /// </summary>
        private void SetFocusToRichTextbox()
        {
            if (txtSticky.IsHitTestVisible)
            {
                txtSticky.Focus();
            }
        }

        /// <summary>
        /// Detaches the border and selection handlers and leaves the bus, so a view taken off the
        /// canvas stops reacting to toolbar commands.
        /// </summary>
        private void StickyView_Unloaded(object sender, RoutedEventArgs e)
        {
            border.MouseLeftButtonDown -= Border_MouseLeftButtonDown;

            txtSticky.SelectionChanged -= TxtSticky_SelectionChanged;

            Global.UnSubscribe(OnGlobalEventSubscribe);
        }

        private void StickyView_Loaded(object sender, RoutedEventArgs e)
        {
            // Each load starts out non-editable and scrolled to the top; edit mode has to be
            // entered again afterwards.
            DisableEditMode();
            txtSticky.SelectionChanged += TxtSticky_SelectionChanged;
            txtSticky.GotFocus += TxtSticky_GotFocus;
            border.MouseLeftButtonDown += Border_MouseLeftButtonDown;
            Global.Subscribe(OnGlobalEventSubscribe);
        }
        private void TxtSticky_GotFocus(object sender, RoutedEventArgs e)
        {
            canvas.CursorAdorner.EnterEditMode();
            canvas.CursorAdorner.ShowView(this);
        }
        /// <summary>
        /// A click on an unselected view raises Selected, provided the canvas allows selection. Any
        /// other click, including one on the view that is already selected, exits edit mode and
        /// returns focus to the canvas. When called from StartSelect, both sender and e are null.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.canvas != null)
            {
                if (!this.IsSelected && canvas.CanSelectViewElement())
                {
                    Selected?.Invoke(sender, e);
                }
                else
                {
                    canvas.CursorAdorner.ExitEditMode();
                    canvas.SetFocusToCanvas();
                }
            }
        }

        public StickyEntityModel GetEntityModel()
        {
            return _viewModel.Sticky;
        }

        public bool IsSelected
        {
            // Selection is decided by ID: the view is selected when the adorner's current
            // container has the same ViewID as this entity.
            get { return this.canvas != null && this.canvas.CursorAdorner.SelectableViewContainer != null && this.canvas.CursorAdorner.SelectableViewContainer.ViewID == this.ViewID; }
        }

        public event EventHandler Selected;

        public int StickyNo
        {
            get
            {
                return this._viewModel.Sticky.StickyNo;
            }
            set
            {
                this._viewModel.Sticky.StickyNo = value;
            }
        }
        /// <summary>
        /// Copies only the listed fields into a fresh entity, and isDefaultSize stays false so the
        /// copied size is kept. EntityID, StickyNo and RelatedProject are not carried over, so the
        /// clone gets no SavePath from a project.
        /// </summary>
        public object Clone()
        {
            var entity = new StickyEntityModel
            {
                Content = this._entityModel.Content,
                Name = this._entityModel.Name,
                Position = this._entityModel.Position,
                ThumbColor = this._entityModel.ThumbColor,
                BackgroundColor = this._entityModel.BackgroundColor,
                Width = this._entityModel.Width,
                Height = this._entityModel.Height,
                IsTextView = this._entityModel.IsTextView,
            };
            var cloneObj = new StickyView(canvas, entity);
            return cloneObj;
        }

        public void CopyRichTextBoxContent(string filePath)
        {
            txtSticky.CopyContent(filePath);
        }

        /// <summary>
        /// Returns plain text only; all formatting and link targets are dropped.
        /// </summary>
        public string StringFromRichTextBox()
        {
            TextRange textRange = new TextRange(txtSticky.Document.ContentStart, txtSticky.Document.ContentEnd);
            return textRange.Text;
        }

        public bool IsEmptySelectionOnRichTextBox()
        {
            return txtSticky.Selection.IsEmpty;
        }

        public void StartSelect()
        {
            // Makes the view select itself once it enters the visual tree by simulating a border
            // click. The lambda is never removed, so it also runs on every later load.
            Loaded += (s, e) => { Border_MouseLeftButtonDown(null, null); };
        }

        #region IEditableView members
        public Guid ViewID
        {
            // The ID is read from the entity passed to the constructor, while Position and
            // StickyNo go through the view model's Sticky.
            get { return this._entityModel.EntityID; }
        }

        public bool IsLocked
        {
            get => _IsLocked;
            set => _IsLocked = value;
        }
        public bool IsVisable
        {
            get => _IsVisable;
            set => _IsVisable = value;
        }
        public string Description
        {
            get => _Description;
            set => _Description = value;
        }

        public Point Position
        {
            get { return this._viewModel.Sticky.Position; }
            set
            {
                this._viewModel.Sticky.Position = value;
                InkCanvas.SetLeft(this, value.X);
                InkCanvas.SetTop(this, value.Y);
            }
        }
        public Size ViewSize
        {
            // The getter reports the laid-out ActualWidth and ActualHeight. Before layout these
            // are 0, so reading the size right after setting it can return a different value.
            get { return new Size(ActualWidth, ActualHeight); }
            set
            {
                this._viewModel.Sticky.Width = value.Width;
                this._viewModel.Sticky.Height = value.Height;
                Width = value.Width;
                Height = value.Height;
            }
        }

        public bool CanEdit
        {
            get { return true; }
        }

        public bool CanMovingWhenEdit
        {
            get { return true; }
        }

        public void EnableEditMode()
        {
            // Edit mode is represented purely by whether the text box receives mouse input.
            if (!txtSticky.IsHitTestVisible)
            {
                txtSticky.IsHitTestVisible = true;
            }
        }
        public void DisableEditMode()
        {
            if (txtSticky.IsHitTestVisible)
            {
                txtSticky.IsHitTestVisible = false;
            }
            // Scrolling home on every exit means a long note always shows its start when not being
            // edited.
            txtSticky.ScrollToHome();
        }

        public void SetViewID(Guid viewID)
        {
            // Changing the entity ID also changes ViewID, and with it which adorner selection
            // IsSelected matches.
            this._entityModel.EntityID = viewID;
        }
        #endregion

        /// <summary>
        /// Pasting an image is suppressed: the command is marked handled without pasting. Any other
        /// clipboard content is pasted into the sending MyRichTextBox. Both branches mark the
        /// command handled, so the default paste does not also run.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            if (Clipboard.ContainsImage())
            {
                e.Handled = true;
            }
            else
            {
                if (sender != null && sender is MyRichTextBox richTextBox) richTextBox.Paste();
                e.Handled = true;
            }
        }
    }
}
