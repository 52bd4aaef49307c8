/*
 * Implements the same menu button as FlatMenuToggleButton, with the same properties, defaults and
 * tgButton template part. The difference is the click handler: it only flips its own IsChecked and
 * raises OnToggleChangedState, and never looks at or raises Click on sibling buttons. The text,
 * hint, size and spacing properties only store values for the template to bind. The toggle
 * behaviour depends on OnApplyTemplate finding a ToggleButton named tgButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Markup;

namespace LiveResources
{
    public class FlatMenuToggleButton2 : Button
    {
        #region Dependency properties

        public static readonly DependencyProperty IsAnimatedToggleButtonEnableProperty;
        public static readonly DependencyProperty BackgroundProperty;
        public static readonly DependencyProperty AnimatedSwitchMarginProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty EnableHintProperty;
        public static readonly DependencyProperty HintProperty;
        public static readonly DependencyProperty HotkeyProperty;
        public static readonly DependencyProperty IsCheckedProperty;
        public static readonly DependencyProperty ThisItemHeightProperty;
        public static readonly DependencyProperty ThisItemWidthProperty;
        public static readonly DependencyProperty HintHeightProperty;
        public static readonly DependencyProperty HintWidthProperty;
        public static readonly DependencyProperty PopupHOffsetProperty;
        public static readonly DependencyProperty PaddingProperty;

        /// <summary>
        /// Registered under the same name as in FlatMenuToggleButton but with this owner type, so
        /// the two are separate events. Direct routing keeps it on this control, so ancestors never
        /// receive it.
        /// </summary>
        public static RoutedEvent OnToggleChangedStateEvent;

        /// <summary>
        /// Template part found in OnApplyTemplate. It is null when the template lacks a
        /// ToggleButton named tgButton, and then clicks never reach the handler.
        /// </summary>
        private ToggleButton _toggleButton;

        #endregion //Dependency properties

        #region Constructors

        static FlatMenuToggleButton2()
        {
            IsAnimatedToggleButtonEnableProperty = DependencyProperty.Register(nameof(IsAnimatedToggleButtonEnable), typeof(bool), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
            BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(FlatMenuToggleButton2));
            // The margin and Padding values trigger measure and arrange when they change, while
            // the double sizes below only trigger a render.
            AnimatedSwitchMarginProperty = DependencyProperty.Register(nameof(AnimatedSwitchMargin), typeof(Thickness), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(new Thickness(0, 0, 10, 0), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
            // Text, EnableHint, Hint and Hotkey carry no metadata, so they default to null or
            // false.
            TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(FlatMenuToggleButton2));
            EnableHintProperty = DependencyProperty.Register(nameof(EnableHint), typeof(bool), typeof(FlatMenuToggleButton2));
            HintProperty = DependencyProperty.Register(nameof(Hint), typeof(string), typeof(FlatMenuToggleButton2));
            HotkeyProperty = DependencyProperty.Register(nameof(Hotkey), typeof(string), typeof(FlatMenuToggleButton2));
            // Starts false. This class changes it only in the click handler, independently of the
            // inner ToggleButton's nullable IsChecked.
            IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            ThisItemHeightProperty = DependencyProperty.Register(nameof(ThisItemHeight), typeof(double), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.AffectsRender));
            ThisItemWidthProperty = DependencyProperty.Register(nameof(ThisItemWidth), typeof(double), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(120.0, FrameworkPropertyMetadataOptions.AffectsRender));
            HintHeightProperty = DependencyProperty.Register(nameof(HintHeight), typeof(double), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(29.0, FrameworkPropertyMetadataOptions.AffectsRender));
            HintWidthProperty = DependencyProperty.Register(nameof(HintWidth), typeof(double), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(120.0, FrameworkPropertyMetadataOptions.AffectsRender));
            PopupHOffsetProperty = DependencyProperty.Register(nameof(PopupHOffset), typeof(double), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(-40.0, FrameworkPropertyMetadataOptions.AffectsRender));
            PaddingProperty = DependencyProperty.Register(nameof(Padding), typeof(Thickness), typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(new Thickness(8, 0, 0, 0), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

            OnToggleChangedStateEvent = EventManager.RegisterRoutedEvent("OnToggleChangedState", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(FlatMenuToggleButton2));
            // Without this line, WPF would apply Button's theme style instead of one keyed by this
            // type, and OnApplyTemplate would search that template instead.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatMenuToggleButton2), new FrameworkPropertyMetadata(typeof(FlatMenuToggleButton2)));
        }

        #endregion //Constructors

        #region Properties

        public bool IsAnimatedToggleButtonEnable
        {
            get { return (bool)GetValue(IsAnimatedToggleButtonEnableProperty); }
            set { SetValue(IsAnimatedToggleButtonEnableProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Thickness AnimatedSwitchMargin
        {
            get { return (Thickness)GetValue(AnimatedSwitchMarginProperty); }
            set { SetValue(AnimatedSwitchMarginProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool EnableHint
        {
            get { return (bool)GetValue(EnableHintProperty); }
            set { SetValue(EnableHintProperty, value); }
        }

        public string Hint
        {
            get { return (string)GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }

        public string Hotkey
        {
            get { return (string)GetValue(HotkeyProperty); }
            set { SetValue(HotkeyProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public double ThisItemHeight
        {
            get { return (double)GetValue(ThisItemHeightProperty); }
            set { SetValue(ThisItemHeightProperty, value); }
        }

        public double ThisItemWidth
        {
            get { return (double)GetValue(ThisItemWidthProperty); }
            set { SetValue(ThisItemWidthProperty, value); }
        }

        public double HintHeight
        {
            get { return (double)GetValue(HintHeightProperty); }
            set { SetValue(HintHeightProperty, value); }
        }

        public double HintWidth
        {
            get { return (double)GetValue(HintWidthProperty); }
            set { SetValue(HintWidthProperty, value); }
        }

        public double PopupHOffset
        {
            get { return (double)GetValue(PopupHOffsetProperty); }
            set { SetValue(PopupHOffsetProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// The base call runs first, then the handler is attached to the inner toggle. Each time a
        /// template is applied, the part is looked up again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _toggleButton = GetTemplateChild("tgButton") as ToggleButton;
            if (_toggleButton != null)
            {
                _toggleButton.Click += _toggleButton_Click;
            }
        }

        public event RoutedEventHandler OnToggleChangedState
        {
            add { AddHandler(OnToggleChangedStateEvent, value); }
            remove { RemoveHandler(OnToggleChangedStateEvent, value); }
        }

        /// <summary>
        /// Each click of tgButton inverts IsChecked, for example from false to true, and then
        /// notifies listeners. Unlike FlatMenuToggleButton, checked siblings are left alone, so
        /// several of these controls can be checked at once.
        /// </summary>
        protected void _toggleButton_Click(object sender, RoutedEventArgs e)
        {
            IsChecked = !IsChecked;
            // Raised after the flip, so listeners read the new IsChecked.
            RaiseEvent(new RoutedEventArgs(OnToggleChangedStateEvent));
        }

        #endregion //Methods
    }
}
