/*
 * Code-behind for a panel that offers a sticky-note toggle button and a list of six lower-third
 * styles. It turns user clicks into delegate callbacks for the host and into commands published on
 * the Global bus. The list selection and the sticky button exclude each other: checking the button
 * clears the selection, and selecting a style unchecks the button, with each change publishing the
 * matching enter or exit command. While loaded, the panel also listens on the same bus to reselect
 * styles, clear the selection, uncheck the button or build sticky models from a drag rectangle.
 * The color set through SelectedColor is copied into the template sticky and reused for every
 * sticky the panel builds.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;

namespace Launcher.Studio.Views
{

    /// <summary>
    /// Payload for NewStickyEvent. IsDragToAdd is true when the sticky comes from a drag, with
    /// position and size taken from the drag rectangle, and false when it comes from
    /// double-clicking the sticky button, with no position or size set.
    /// </summary>
    public class NewStickyEventArgs
    {
        public NewStickyEventArgs(StickyEntityModel entity,bool isDragToAdd) {
            Entity = entity;
            IsDragToAdd = isDragToAdd;
        }

        public StickyEntityModel Entity { get; private set; }
        public bool IsDragToAdd { get; private set; }
    }

    /// <summary>
    /// WidgetsPanelView.xaml 的交互逻辑
    /// </summary>
    public partial class WidgetsPanelView : UserControl
    {
        #region Value

        public delegate void WidgetsModeChangedEventHander(EnumWidgetsMode mode);
        /// <summary>
        /// Host callback raised when a list selection change switches WidgetsMode; it receives
        /// LowerThird when a style is picked and Sticky when the selection is cleared.
        /// </summary>
        public WidgetsModeChangedEventHander WidgetsModeChangedEvent;

        /// <summary>
        /// Raised by the close button, which passes its own sender and event args on unchanged.
        /// </summary>
        public EventHandler ClosedWidgetsPanelEvent;

        public delegate void NewStickyEventHander(NewStickyEventArgs args);
        public NewStickyEventHander NewStickyEvent;

        public delegate void NewLowerThirdEventHander(LowerThirdType lowerThirdType);
        /// <summary>
        /// Raised on double-click in the style list with the selected style's type; it is not
        /// raised when nothing is selected.
        /// </summary>
        public NewLowerThirdEventHander NewLowerThirdEvent;

        /// <summary>
        /// Backing field for Sticky, created on first read with a default name and color.
        /// </summary>
        private StickyEntityModel _sticky;
        private ObservableCollection<LowerThridStyleMode> _lowerThirdList;

        #endregion

        #region Init

        public WidgetsPanelView()
        {
            InitializeComponent();
            // The list is filled before DataContext is set, so bindings to LowerThirdList see the
            // six styles from the start.
            InitLowerThirdList();
            DataContext = this;
            WidgetsMode = EnumWidgetsMode.None;
            // The bus handler is subscribed on Loaded and removed on Unloaded, so it is active
            // only while the panel is in the visual tree.
            Loaded += WidgetsPanelView_Loaded;
            Unloaded += WidgetsPanelView_Unloaded;
        }

        #endregion

        #region IEvent

        private void WidgetsPanelView_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnGlobalSubscribe);
        }

        private void WidgetsPanelView_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnGlobalSubscribe);
        }

        /// <summary>
        /// Dispatches global bus commands. Any exception is logged rather than rethrown, including
        /// a failed Rect cast when a drag command carries another parameter type.
        /// </summary>
        private void OnGlobalSubscribe(GlobalEventArgs args) {
            try {
                if (args == null) { return; }
                if (args.CommandType == EnumCommandType.RefreshLowerThirdStyle) { /*刷新下三分之一的样式*/
                    if (args.Parameters != null && args.Parameters is LowerThridEntityModel entity) {
                        // Selecting the matching style re-enters lstLowerThird_SelectionChanged,
                        // which unchecks the sticky button, sets WidgetsMode to LowerThird and
                        // publishes ChangeLowerThirdStyle for that type. If no style has the
                        // entity's type, the selection is left as it is.
                        foreach (LowerThridStyleMode item in this._lowerThirdList) {
                            if (item.Type == entity.Type) {
                                lstLowerThird.SelectedItem = item;
                                lstLowerThird.ScrollIntoView(item);
                                break;
                            }
                        }
                    }
                } else if (args.CommandType == EnumCommandType.RefreshWidgetsMode) { /*刷新模式 EnumWidgetsMode*/
                    if (args.Parameters != null && args.Parameters is EnumWidgetsMode mode) {
                        if (mode == EnumWidgetsMode.None) { /*代表着选中已选中的下三分之一资源*/
                            // If an item was selected, clearing the selection runs the else branch
                            // of lstLowerThird_SelectionChanged. A None request therefore ends
                            // with ExitLowerThirdMode published and WidgetsMode set to Sticky.
                            lstLowerThird.SelectedIndex = -1;
                        }
                    }
                } else if(args.CommandType == EnumCommandType.UnCheckStickyButton) {
                    btnSticky.IsChecked = false;
                } else if(args.CommandType == EnumCommandType.DragToAddNewSticky) {
                    // The drag rectangle gives the sticky's place and size. For a Rect at (10, 20)
                    // of 200 by 150, Position is (10, 20), Width is 200 and Height is 150. The
                    // color comes from the template Sticky.
                    Rect rect = (Rect)args.Parameters;
                    StickyEntityModel sticky = new StickyEntityModel { Name = "Sticky note", ThumbColor = Sticky.ThumbColor, Position = rect.TopLeft, Width = rect.Width, Height = rect.Height };
                    NewStickyEvent?.Invoke(new NewStickyEventArgs(sticky,true));
                }else if (args.CommandType == EnumCommandType.InitDragStickyEntity) {
                    // Builds the same model as the drag-to-add branch, but sends it back on the
                    // bus as InitDragStickyView instead of raising NewStickyEvent.
                    Rect rect = (Rect)args.Parameters;
                    StickyEntityModel sticky = new StickyEntityModel { Name = "Sticky note", ThumbColor = Sticky.ThumbColor, Position = rect.TopLeft, Width = rect.Width, Height = rect.Height };
                    Global.Publish(new GlobalEventArgs(EnumCommandType.InitDragStickyView, sticky));
                }
            } catch (Exception ex) {
                Global.LogError("OnGlobalSubscribe error: " + ex);
            }
        }

        #endregion

        #region CLR

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; in this code only the Sticky setter calls
        /// it.
        /// </summary>
        public void OnProertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Theme color string; OnSelectedColorChanged copies each non-null change into the template
        /// sticky's ThumbColor.
        /// </summary>
        public string SelectedColor
        {
            get { return GetValue(SelectedColorProperty) as string; }
            set { SetValue(SelectedColorProperty, value); }
        }
        public static readonly DependencyProperty SelectedColorProperty =
           DependencyProperty.Register(nameof(SelectedColor), typeof(string), typeof(WidgetsPanelView), new PropertyMetadata(OnSelectedColorChanged));

        /// <summary>
        /// 便签
        /// </summary>
        public StickyEntityModel Sticky
        {
            // Reading never yields null. A null field, even after null was assigned, is replaced
            // by a new default model.
            get
            {
                if (_sticky == null)
                {
                    _sticky = new StickyEntityModel
                    {
                        Name = LocalText.Lang.StickyNote,
                        ThumbColor = "#E56145",
                    };
                }
                return _sticky;
            }
            set
            {
                // Assigning the same instance returns early without raising PropertyChanged.
                if (_sticky == value)
                {
                    return;
                }
                _sticky = value;
                OnProertyChanged("Sticky");
            }
        }

        /// <summary>
        /// 下三分之一集合
        /// </summary>
        public ObservableCollection<LowerThridStyleMode> LowerThirdList
        {
            get
            {
                // Fallback creation only; the constructor has already filled the field through
                // InitLowerThirdList.
                if (_lowerThirdList == null)
                {
                    _lowerThirdList = new ObservableCollection<LowerThridStyleMode>();
                }
                return _lowerThirdList;
            }
        }
        /// <summary>
        /// Builds the six lower-third styles, each showing one combination of logo, header and
        /// text. They are added in the order the list shows them, and each entry's Type is the
        /// value the panel matches against and publishes.
        /// </summary>
        private void InitLowerThirdList()
        {
            _lowerThirdList = new ObservableCollection<LowerThridStyleMode>();

            _lowerThirdList.Add(new LowerThridStyleMode
            {
                Name = LocalText.Lang.LogoHeaderText,
                LogoVisibility = Visibility.Visible,
                HeaderVisibility = Visibility.Visible,
                TextVisibility = Visibility.Visible,
                Thumb = @"pack://application:,,,/StudioResources;component/Images/LowerThird/Logo-header-text.png",
                Type = LowerThirdType.LogoHeaderText
            });
            _lowerThirdList.Add(new LowerThridStyleMode
            {
                Name = LocalText.Lang.LogoHeader,
                LogoVisibility = Visibility.Visible,
                HeaderVisibility = Visibility.Visible,
                Thumb = @"pack://application:,,,/StudioResources;component/Images/LowerThird/Logo-header.png",
                Type = LowerThirdType.LogoHeader
            });
            _lowerThirdList.Add(new LowerThridStyleMode
            {
                Name = LocalText.Lang.LogoText,
                LogoVisibility = Visibility.Visible,
                TextVisibility = Visibility.Visible,
                Thumb = @"pack://application:,,,/StudioResources;component/Images/LowerThird/Logo-text.png",
                Type = LowerThirdType.LogoText
            });
            _lowerThirdList.Add(new LowerThridStyleMode
            {
                Name = LocalText.Lang.HeaderText,
                HeaderVisibility = Visibility.Visible,
                TextVisibility = Visibility.Visible,
                Thumb = @"pack://application:,,,/StudioResources;component/Images/LowerThird/Header-text.png",
                Type = LowerThirdType.HeaderText
            });
            _lowerThirdList.Add(new LowerThridStyleMode
            {
                Name = LocalText.Lang.Header,
                HeaderVisibility = Visibility.Visible,
                Thumb = @"pack://application:,,,/StudioResources;component/Images/LowerThird/Header.png",
                Type = LowerThirdType.Header
            });
            _lowerThirdList.Add(new LowerThridStyleMode
            {
                Name = LocalText.Lang.Text,
                TextVisibility = Visibility.Visible,
                Thumb = @"pack://application:,,,/StudioResources;component/Images/LowerThird/Text.png",
                Type = LowerThirdType.Text
            });
        }

        /// <summary>
        /// 窗口打开模式
        /// </summary>
        public EnumWidgetsMode WidgetsMode { get; private set; }

        #endregion

        #region Function

        /// <summary>
        /// 主题颜色发生改变的时候
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null values are ignored, so clearing SelectedColor leaves the last thumbnail color
            // in place.
            if (d is WidgetsPanelView view)
            {
                if (e.NewValue != null)
                {
                    view.SetNewThumb(e.NewValue.ToString());
                }
            }
        }

        /// <summary>
        /// 设置便签缩略图的颜色
        /// </summary>
        /// <param name="color"></param>
        public void SetNewThumb(string color)
        {
            // Changes the template sticky in place; stickies already built keep the color copied
            // when they were created.
            Sticky.ThumbColor = color;
        }

        #endregion

        #region UI Event

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            ClosedWidgetsPanelEvent?.Invoke(sender, e);
        }

        #region Sticky

        private void btnSticky_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing the selection first lets SelectionChanged publish ExitLowerThirdMode and
            // switch WidgetsMode to Sticky before EnterStickyMode is published.
            lstLowerThird.SelectedIndex = -1;


            Global.Publish(new GlobalEventArgs(EnumCommandType.EnterStickyMode));
        }

        private void lstLowerThird_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 means the selection was cleared, either by the sticky button or by a
            // RefreshWidgetsMode None command.
            if (lstLowerThird.SelectedIndex != -1)
            {
                // Unchecking the sticky button fires btnSticky_Unchecked, so ExitStickyMode is
                // published before the mode switch and the style change below.
                btnSticky.IsChecked = false;

                WidgetsMode = EnumWidgetsMode.LowerThird;
                WidgetsModeChangedEvent?.Invoke(EnumWidgetsMode.LowerThird);

                // The direct cast relies on the list holding only the LowerThridStyleMode items
                // added by InitLowerThirdList.
                LowerThridStyleMode mode = (LowerThridStyleMode)lstLowerThird.SelectedItem;
                Global.Publish(new GlobalEventArgs(EnumCommandType.ChangeLowerThirdStyle, mode.Type));
            }
            else
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.ExitLowerThirdMode));

                WidgetsMode = EnumWidgetsMode.Sticky;
                WidgetsModeChangedEvent?.Invoke(EnumWidgetsMode.Sticky);
            }
        }


        private void btnSticky_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Creates a sticky with no position or size, copies the current template color, and
            // flags it as not dragged.
            if (NewStickyEvent != null)
            {
                StickyEntityModel sticky = new StickyEntityModel
                {
                    Name = LocalText.Lang.StickyNote,
                    ThumbColor = Sticky.ThumbColor,
                };
                NewStickyEvent.Invoke(new NewStickyEventArgs(sticky,false));
            }
        }
        #endregion

        #region LowerThird

        private void lstLowerThird_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (NewLowerThirdEvent != null)
            {
                LowerThridStyleMode mode = lstLowerThird.SelectedItem as LowerThridStyleMode;
                if (mode == null)
                {
                    return;
                }
                LowerThirdType type = mode.Type;

                NewLowerThirdEvent.Invoke(type);
            }

        }

        private void GridContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when nothing is selected, and the command is then published
            // with null as its parameter.
            LowerThridStyleMode type = lstLowerThird.SelectedItem as LowerThridStyleMode;
            Global.Publish(new GlobalEventArgs(EnumCommandType.EnterLowerThirdMode, type));
        }

        #endregion

        private void btnSticky_Unchecked(object sender, RoutedEventArgs e) {
            // Runs when the user unchecks the button, when a style is selected, or when
            // UnCheckStickyButton arrives on the bus.
            Global.Publish(new GlobalEventArgs(EnumCommandType.ExitStickyMode));

        }

        #endregion

    }
}
