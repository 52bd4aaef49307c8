/*
 * Backs a widget text-formatting toolbar and links it to the selected widget over the Global event
 * bus. Font family, font size and colour setters publish Widgets*Changed events. Incoming
 * View*Updated events instead write backing fields and raise notifications directly, so state
 * coming from the widget is not published straight back. Toolbar buttons arrive through
 * TextToolCommand as EnumTextCommandType names and are forwarded as WidgetsTextToolCommand. The
 * handler is attached on the Loaded command and removed on Unloaded or ReleaseResources; select,
 * unselect and reset events switch the tool's visibility and colour set or restore the defaults.
 */
using Launcher.Studio.Common;
using Launcher.Studio.Views;
using Launcher.Studio.Views.HomePage.ToolBars;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.ViewModels.HomePage
{
    public class WidgetsTextToolViewModel : ObservableObject
    {
        #region Private Members

        /// <summary>
        /// Initial link text, which ResetToDefault also restores.
        /// </summary>
        private const string DefaultToolLink = "https://";
        /// <summary>
        /// Default size, restored by ResetToDefault; it is one of the entries in FontSizeList.
        /// </summary>
        private const int DefaultSelectedFontSize = 12;
        private EnumAlignment _TextAlignment;
        /// <summary>
        /// Set by the popup's Loaded command and closed when a link is applied; it stays null until
        /// that command runs.
        /// </summary>
        private Popup _ToolLinkPopup = null;
        private List<int> _FontSizeList = null;
        private List<FontFamily> _FontFamilyList = null;
        /// <summary>
        /// -1 means no family is selected; the setter publishes nothing for -1.
        /// </summary>
        private int _SelectedFontFamilyIndex = -1;
        private int _SelectedFontSize = DefaultSelectedFontSize;
        private bool _EnableBold = false;
        private bool _EnableItalic = false;
        private bool _HasUnderLine = false;
        private bool _HasCrossOut = false;
        private bool _EnableBulletsPoint = false;
        private bool _EnableBulletsNumbers = false;
        /// <summary>
        /// Starting colour; ResetToDefault writes the same literal back to both colour fields.
        /// </summary>
        private string _WidgetsForeground = "#62B2A5";
        private string _WidgetsBackground = "#62B2A5";
        private string _ToolLink = DefaultToolLink;
        private bool _InWidgetsEditMode = false;
        /// <summary>
        /// Collapsed until a Sticky widget or a text widget is selected.
        /// </summary>
        private Visibility _StickyTextToolVisiblity = Visibility.Collapsed;
        private EnumColorSetsType _ColorSetsType = EnumColorSetsType.Others;

        #endregion Private Members

        #region Constructors
        /// <summary>
        /// Only the commands are created here; the bus subscription waits for the Loaded command.
        /// </summary>
        public WidgetsTextToolViewModel()
        {
            ApplyLinkCommand = new DelegateCommand<string>(OnApplyLinkCommand);
            TextToolCommand = new DelegateCommand<object>(OnTextToolCommand);
            ToolLinkPopupLoadedCommand = new DelegateCommand<object>(OnToolLinkPopupLoadedCommand);
            WidgetsTextToolLoaded = new DelegateCommand<object>(OnWidgetsTextToolLoaded);
            WidgetsTextToolUnloaded = new DelegateCommand<object>(OnWidgetsTextToolUnloaded);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// ICommand to be invoked when widgetsTextTool loaded.
        /// </summary>
        public ICommand WidgetsTextToolLoaded { get; private set; }

        /// <summary>
        /// ICommand to be invoked when widgetsTextTool unloaded.
        /// </summary>
        public ICommand WidgetsTextToolUnloaded { get; private set; }

        /// <summary>
        /// ICommand to be invoked when ToolLinkPopup loaded
        /// </summary>
        public ICommand ToolLinkPopupLoadedCommand { get; private set; }

        public ICommand ApplyLinkCommand { get; private set; }

        public ICommand TextToolCommand { get; private set; }

        /// <summary>
        /// Fixed choices built on first read. A size arriving from the widget that is not listed,
        /// such as 16, is still stored in SelectedFontSize.
        /// </summary>
        public List<int> FontSizeList
        {
            get
            {
                if (_FontSizeList == null)
                {
                    _FontSizeList = new List<int>() { 10, 12, 14, 18, 24, 36};
                }
                return _FontSizeList;
            }
        }

        /// <summary>
        /// Built from the system fonts on first read. Selecting index 0 goes through the setter,
        /// which publishes the first family; the setter's own read of FontFamilyList then finds the
        /// field already assigned, so the build is not re-entered.
        /// </summary>
        public List<FontFamily> FontFamilyList
        {
            get
            {
                if (_FontFamilyList == null)
                {
                    _FontFamilyList = Fonts.SystemFontFamilies.ToList();
                    if (_FontFamilyList.Count != 0)
                    {
                        SelectedFontFamilyIndex = 0;
                    }
                }
                return _FontFamilyList;
            }
        }

        public int SelectedFontFamilyIndex
        {
            get
            {
                return _SelectedFontFamilyIndex;
            }

            set
            {
                if (_SelectedFontFamilyIndex != value)
                {
                    _SelectedFontFamilyIndex = value;
                    OnPropertyChanged("SelectedFontFamilyIndex");
                    // An out-of-range value is still stored and notified, but no change event is
                    // published for it.
                    if ((value != -1) && (value < FontFamilyList.Count))
                    {
                        FontFamily ff = FontFamilyList[value];
                       Global.Publish(new GlobalEventArgs(EnumCommandType.WidgetsFontFamilyChanged, ff));
                    }
                }
            }
        }

        /// <summary>
        /// Toolbar changes publish the new size. Sizes reported by the widget bypass this setter so
        /// they are not echoed back.
        /// </summary>
        public int SelectedFontSize
        {
            get
            {
                return _SelectedFontSize;
            }

            set
            {
                if (_SelectedFontSize != value)
                {
                    _SelectedFontSize = value;
                    OnPropertyChanged("SelectedFontSize");
                    Global.Publish(new GlobalEventArgs(EnumCommandType.WidgetsFontSizeChanged, value));
                }
            }
        }

        /// <summary>
        /// The style flags below only notify bindings. Button presses reach the widget through
        /// TextToolCommand, not through these setters.
        /// </summary>
        public bool EnableBold
        {
            get
            {
                return _EnableBold;
            }

            set
            {
                if (_EnableBold != value)
                {
                    _EnableBold = value;
                    OnPropertyChanged("EnableBold");
                }
            }
        }

        public bool EnableItalic
        {
            get
            {
                return _EnableItalic;
            }

            set
            {
                if (_EnableItalic != value)
                {
                    _EnableItalic = value;
                    OnPropertyChanged("EnableItalic");
                }
            }
        }

        public bool HasUnderLine
        {
            get
            {
                return _HasUnderLine;
            }

            set
            {
                if (_HasUnderLine != value)
                {
                    _HasUnderLine = value;
                    OnPropertyChanged("HasUnderLine");
                }
            }
        }

        public bool HasCrossOut
        {
            get
            {
                return _HasCrossOut;
            }

            set
            {
                if (_HasCrossOut != value)
                {
                    _HasCrossOut = value;
                    OnPropertyChanged("HasCrossOut");
                }
            }
        }

        public EnumAlignment TextAlignment
        {
            get
            {
                return _TextAlignment;
            }

            set
            {
                if (_TextAlignment != value)
                {
                    _TextAlignment = value;
                    OnPropertyChanged("TextAlignment");
                }
            }
        }

        public bool EnableBulletsPoint
        {
            get
            {
                return _EnableBulletsPoint;
            }

            set
            {
                if (_EnableBulletsPoint != value)
                {
                    _EnableBulletsPoint = value;
                    OnPropertyChanged("EnableBulletsPoint");
                }
            }
        }

        public bool EnableBulletsNumbers
        {
            get
            {
                return _EnableBulletsNumbers;
            }

            set
            {
                if (_EnableBulletsNumbers != value)
                {
                    _EnableBulletsNumbers = value;
                    OnPropertyChanged("EnableBulletsNumbers");
                }
            }
        }

        /// <summary>
        /// Setting a colour publishes it to the widget; colours reported by the widget are written
        /// to the field instead.
        /// </summary>
        public string WidgetsForeground
        {
            get
            {
                return _WidgetsForeground;
            }

            set
            {
                if (_WidgetsForeground != value)
                {
                    _WidgetsForeground = value;
                    OnPropertyChanged("WidgetsForeground");
                    Global.Publish(new GlobalEventArgs(EnumCommandType.WidgetsForegroundChanged, value));
                }
            }
        }

        public string WidgetsBackground
        {
            get
            {
                return _WidgetsBackground;
            }

            set
            {
                if (_WidgetsBackground != value)
                {
                    _WidgetsBackground = value;
                    OnPropertyChanged("WidgetsBackground");
                   Global.Publish(new GlobalEventArgs(EnumCommandType.WidgetsBackgroundChanged, value));
                }
            }
        }

        /// <summary>
        /// Notifies only. The link is sent to the widget through ApplyLinkCommand.
        /// </summary>
        public string ToolLink
        {
            get
            {
                return _ToolLink;
            }

            set
            {
                if (_ToolLink != value)
                {
                    _ToolLink = value;
                    OnPropertyChanged("ToolLink");
                }
            }
        }

        /// <summary>
        /// Driven by the Enter and Exit edit-mode events.
        /// </summary>
        public bool InWidgetsEditMode
        {
            get
            {
                return _InWidgetsEditMode;
            }

            set
            {
                if (_InWidgetsEditMode != value)
                {
                    _InWidgetsEditMode = value;
                    OnPropertyChanged("InWidgetsEditMode");
                }
            }
        }

        public Visibility StickyTextToolVisiblity
        {
            get
            {
                return _StickyTextToolVisiblity;
            }

            set
            {
                if (_StickyTextToolVisiblity != value)
                {
                    _StickyTextToolVisiblity = value;
                    OnPropertyChanged("StickyTextToolVisiblity");
                }
            }
        }

        public EnumColorSetsType ColorSetsType
        {
            get
            {
                return _ColorSetsType;
            }

            set
            {
                if (_ColorSetsType != value)
                {
                    _ColorSetsType = value;
                    OnPropertyChanged("ColorSetsType");
                }
            }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// Restores toolbar defaults without publishing font or colour changes to the widget. The
        /// font family index itself is left unchanged.
        /// </summary>
        public void ResetToDefault()
        {
            if (FontFamilyList.Count > 0)
            {
                // Re-raises the notification so bound controls re-read the current index; reading
                // FontFamilyList here may also build the list.
                OnPropertyChanged("SelectedFontFamilyIndex");
            }
            // Writing the field instead of the property skips the WidgetsFontSizeChanged publish.
            _SelectedFontSize = DefaultSelectedFontSize;
            OnPropertyChanged("SelectedFontSize");
            EnableBold = false;
            EnableItalic = false;
            HasUnderLine = false;
            HasCrossOut = false;
            EnableBulletsNumbers = false;
            EnableBulletsPoint = false;
            _WidgetsForeground = "#62B2A5";
            OnPropertyChanged("WidgetsForeground");
            _WidgetsBackground = "#62B2A5";
            OnPropertyChanged("WidgetsBackground");
            // These setters notify only when a value actually changes.
            TextAlignment = EnumAlignment.Left;
            ToolLink = DefaultToolLink;
        }

        public void ReleaseResources()
        {
            // For owners tearing the view model down outside the Unloaded path.
            Global.UnSubscribe(OnGlobalEventSubscribe);
        }

        /// <summary>
        /// WidgetsTextTool Loaded
        /// </summary>
        /// <param name="obj"></param>
        private void OnWidgetsTextToolLoaded(object obj)
        {
            // Unsubscribing before subscribing keeps a repeated Loaded from attaching the handler
            // twice.
            Global.UnSubscribe(OnGlobalEventSubscribe);
            Global.Subscribe(OnGlobalEventSubscribe);
        }

        private void OnWidgetsTextToolUnloaded(object obj)
        {
            Global.UnSubscribe(OnGlobalEventSubscribe);
        }

        /// <summary>
        /// Global event handler.
        /// </summary>
        /// <param name="arg">GlobalEventArgs</param>
        private void OnGlobalEventSubscribe(GlobalEventArgs arg)
        {
            try
            {
                if (arg != null)
                {
                    if (arg.CommandType == EnumCommandType.ViewToolStatusUpdated)
                    {
                        // The parameter's string form must be an EnumTextCommandType name; for
                        // example "Italic" sets EnableItalic. These cases only switch flags on;
                        // they are cleared by ResetToDefault.
                        if (arg.Parameters != null && Enum.TryParse(arg.Parameters.ToString(), out EnumTextCommandType enumTextCommandType))
                        {
                            switch (enumTextCommandType)
                            {
                                case EnumTextCommandType.Bold:
                                    EnableBold = true;
                                    break;

                                case EnumTextCommandType.Italic:
                                    EnableItalic = true;
                                    break;

                                case EnumTextCommandType.UnderLine:
                                    HasUnderLine = true;
                                    break;

                                case EnumTextCommandType.CrossOut:
                                    HasCrossOut = true;
                                    break;

                                case EnumTextCommandType.AlignLeft:
                                    TextAlignment = EnumAlignment.Left;
                                    break;

                                case EnumTextCommandType.AlignCenter:
                                    TextAlignment = EnumAlignment.Center;
                                    break;

                                case EnumTextCommandType.AlignRight:
                                    TextAlignment = EnumAlignment.Right;
                                    break;

                                case EnumTextCommandType.BulletsPoint:
                                    // Point and number bullets are mutually exclusive, so the
                                    // other kind is cleared first.
                                    EnableBulletsNumbers = false;
                                    EnableBulletsPoint = true;
                                    break;

                                case EnumTextCommandType.BulletsNumbers:
                                    EnableBulletsPoint = false;
                                    EnableBulletsNumbers = true;
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                    else if (arg.CommandType == EnumCommandType.ViewLinkUpdated)
                    {
                        if (arg.Parameters != null)
                        {
                            ToolLink = arg.Parameters.ToString();
                        }
                    }
                    else if (arg.CommandType == EnumCommandType.ViewForegroundUpdated)
                    {
                        if (arg.Parameters != null)
                        {
                            // Written to the field so the setter does not publish the colour back
                            // to the widget.
                            _WidgetsForeground = arg.Parameters.ToString();
                            OnPropertyChanged("WidgetsForeground");
                        }
                    }
                    else if (arg.CommandType == EnumCommandType.ViewBackgroundUpdated)
                    {
                        if (arg.Parameters != null)
                        {
                            _WidgetsBackground = arg.Parameters.ToString();
                            OnPropertyChanged("WidgetsBackground");
                        }
                    }
                    else if (arg.CommandType == EnumCommandType.ViewFontFamilyUpdated)
                    {
                        if (arg.Parameters != null)
                        {
                            string ffstr = arg.Parameters.ToString();
                            // Font names are compared case-insensitively against
                            // FontFamily.Source; an unknown name sets the index to -1.
                            FontFamily ff = FontFamilyList.FirstOrDefault(p => p.Source.ToLower() == ffstr.ToLower());
                            if (ff != null)
                            {
                                _SelectedFontFamilyIndex = FontFamilyList.IndexOf(ff);
                            }
                            else
                            {
                                _SelectedFontFamilyIndex = -1;
                            }
                            OnPropertyChanged("SelectedFontFamilyIndex");
                        }
                    }
                    else if (arg.CommandType == EnumCommandType.ViewFontSizeUpdated)
                    {
                        // The size is parsed as a double and rounded by Convert.ToInt32, which
                        // rounds halves to even: 13.5 gives 14 and 12.5 gives 12.
                        if (arg.Parameters != null && double.TryParse(arg.Parameters.ToString(), out double realFontSzie))
                        {
                            _SelectedFontSize = Convert.ToInt32(realFontSzie);
                            OnPropertyChanged("SelectedFontSize");
                        }
                    }
                    else if (arg.CommandType == EnumCommandType.WidgetsViewUnselected)
                    {
                        // Unselecting a widget and an explicit reset both restore the defaults.
                        ResetToDefault();
                    }
                    else if (arg.CommandType == EnumCommandType.ResetWidgetsToolStatus)
                    {
                        ResetToDefault();
                    }
                    else if (arg.CommandType == EnumCommandType.EnterWidgetsEditMode)
                    {
                        InWidgetsEditMode = true;
                    }
                    else if (arg.CommandType == EnumCommandType.ExitWidgetsEditMode)
                    {
                        InWidgetsEditMode = false;
                    }
                    else if (arg.CommandType == EnumCommandType.WidgetsViewSelected)
                    {
                        if (arg.Parameters != null)
                        {
                            // Only the Sticky and LowerThird names change the layout; any other
                            // mode leaves visibility and colour set as they were.
                            if (arg.Parameters.ToString() == EnumWidgetsMode.Sticky.ToString())
                            {
                                StickyTextToolVisiblity = Visibility.Visible;
                                ColorSetsType = EnumColorSetsType.Sticky;
                            }
                            else if (arg.Parameters.ToString() == EnumWidgetsMode.LowerThird.ToString())
                            {
                                StickyTextToolVisiblity = Visibility.Collapsed;
                                ColorSetsType = EnumColorSetsType.Others;
                            }
                        }
                    }
                    //TextWidgets
                    if (arg.CommandType == EnumCommandType.TextViewSelected)
                    {
                        // This check sits outside the else-if chain. A selected text widget shows
                        // the sticky text tool but keeps the Others colour set.
                        StickyTextToolVisiblity = Visibility.Visible;
                        ColorSetsType = EnumColorSetsType.Others;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnGlobalEventSubscribe error: {ex}");
            }
        }

        /// <summary>
        /// ToolLinkPopup loaded command.
        /// </summary>
        /// <param name="obj">object</param>
        private void OnToolLinkPopupLoadedCommand(object obj)
        {
            try
            {
                // A non-Popup argument leaves the field null, so ApplyLink then skips closing the
                // popup.
                _ToolLinkPopup = obj as Popup;
            }
            catch (Exception ex)
            {
                Global.LogError($"OnToolLinkPopupLoadedCommand error: {ex}");
            }
        }

        private void OnApplyLinkCommand(string link)
        {
            try
            {
                if (_ToolLinkPopup != null)
                {
                    // The popup is closed and ToolLink cleared before the link is published to the
                    // widget.
                    _ToolLinkPopup.IsOpen = false;
                }
                ToolLink = null;
               Global.Publish(new GlobalEventArgs(EnumCommandType.ApplyWidgetsLink, link));
            }
            catch (Exception ex)
            {
                Global.LogError($"OnApplyLinkCommand error: {ex}");
            }
        }

        private void OnTextToolCommand(object args)
        {
            try
            {
                // The argument's string form must name an EnumTextCommandType; unparseable or null
                // arguments do nothing.
                if (args != null && Enum.TryParse(args.ToString(), out EnumTextCommandType c))
                {
                   // Publishing comes first. For bullet commands the opposite flag is then cleared
                   // locally; the chosen flag itself is not set here.
                   Global.Publish(new GlobalEventArgs(EnumCommandType.WidgetsTextToolCommand, c));
                    switch (c)
                    {
                        case EnumTextCommandType.BulletsNumbers:
                            EnableBulletsPoint = false;
                            break;

                        case EnumTextCommandType.BulletsPoint:
                            EnableBulletsNumbers = false;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError($"OnTextToolCommand error: {ex}");
            }
        }
        #endregion Methods
    }
}
