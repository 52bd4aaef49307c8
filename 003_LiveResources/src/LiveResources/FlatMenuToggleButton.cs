/*
 * Implements a menu button whose template is expected to contain a ToggleButton named tgButton.
 * Clicking that inner toggle flips this control's IsChecked and raises the direct
 * OnToggleChangedState event. Before the flip, the click handler scans the other children of this
 * control's visual parent and raises Click on any CustomToggleButton or RoundCornerButton there
 * that is currently checked, so the handlers on those siblings run first. The remaining dependency
 * properties only hold text, hint, size and spacing values for the template to bind. No click is
 * handled until OnApplyTemplate has found tgButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace LiveResources
{
    public class FlatMenuToggleButton : Button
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
        /// Registered with Direct routing, so only handlers added on this control hear it, and
        /// ancestors do not.
        /// </summary>
        public static RoutedEvent OnToggleChangedStateEvent;

        /// <summary>
        /// The inner toggle found in the template. It stays null when the template has no
        /// ToggleButton named tgButton.
        /// </summary>
        private System.Windows.Controls.Primitives.ToggleButton _toggleButton;

        #endregion //Dependency properties

        #region Constructors

        static FlatMenuToggleButton()
        {
            IsAnimatedToggleButtonEnableProperty = DependencyProperty.Register(nameof(IsAnimatedToggleButtonEnable), typeof(bool), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
            BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(FlatMenuToggleButton));
            // Thickness values are flagged to re-measure and re-arrange when they change. The
            // double sizes below only flag a re-render, so any layout effect they have comes
            // through whatever in the template binds to them.
            AnimatedSwitchMarginProperty = DependencyProperty.Register(nameof(AnimatedSwitchMargin), typeof(Thickness), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(new Thickness(0, 0, 10, 0), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
            // Text, EnableHint, Hint and Hotkey have no metadata, so they start as null or false.
            TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(FlatMenuToggleButton));
            EnableHintProperty = DependencyProperty.Register(nameof(EnableHint), typeof(bool), typeof(FlatMenuToggleButton));
            HintProperty = DependencyProperty.Register(nameof(Hint), typeof(string), typeof(FlatMenuToggleButton));
            HotkeyProperty = DependencyProperty.Register(nameof(Hotkey), typeof(string), typeof(FlatMenuToggleButton));
            // IsChecked is this control's own bool, separate from the inner ToggleButton's
            // nullable IsChecked. It starts false, and within this class only the click handler
            // changes it.
            IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            ThisItemHeightProperty = DependencyProperty.Register(nameof(ThisItemHeight), typeof(double), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(50.0, FrameworkPropertyMetadataOptions.AffectsRender));
            ThisItemWidthProperty = DependencyProperty.Register(nameof(ThisItemWidth), typeof(double), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(120.0, FrameworkPropertyMetadataOptions.AffectsRender));
            HintHeightProperty = DependencyProperty.Register(nameof(HintHeight), typeof(double), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(29.0, FrameworkPropertyMetadataOptions.AffectsRender));
            HintWidthProperty = DependencyProperty.Register(nameof(HintWidth), typeof(double), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(120.0, FrameworkPropertyMetadataOptions.AffectsRender));
            PopupHOffsetProperty = DependencyProperty.Register(nameof(PopupHOffset), typeof(double), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(-40.0, FrameworkPropertyMetadataOptions.AffectsRender));
            PaddingProperty = DependencyProperty.Register(nameof(Padding), typeof(Thickness), typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(new Thickness(8, 0, 0, 0), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

            OnToggleChangedStateEvent = EventManager.RegisterRoutedEvent("OnToggleChangedState", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(FlatMenuToggleButton));
            // Points the default style lookup at this type, so a style keyed by this type, not
            // Button's, supplies the template that OnApplyTemplate searches.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatMenuToggleButton), new FrameworkPropertyMetadata(typeof(FlatMenuToggleButton)));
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
        /// Runs each time a template is applied. The base call comes first, then the handler is
        /// hooked to the inner toggle. If tgButton is missing or is not a ToggleButton, the cast
        /// yields null and clicks are never forwarded.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _toggleButton = GetTemplateChild("tgButton") as System.Windows.Controls.Primitives.ToggleButton;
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
        /// Order matters here. Checked siblings receive Click before this control flips, so their
        /// handlers run while IsChecked still holds its old value. OnToggleChangedState listeners
        /// run last, after both steps.
        /// </summary>
        protected void _toggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the immediate visual parent is searched, so buttons nested deeper or under
            // another panel are not touched. With no UIElement parent, the sibling step is skipped
            // and the toggle still happens.
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(this) as UIElement;
            if (parent != null)
            {
                // This control matches neither type and is skipped, and so are other
                // FlatMenuToggleButton instances. Only CustomToggleButton and RoundCornerButton
                // siblings are acted on.
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var c = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                    if (c is CustomToggleButton)
                    {
                        CustomToggleButton otherToggleButton = c as CustomToggleButton;
                        // This IsChecked is nullable, so a null state counts as unchecked and the
                        // sibling is left alone.
                        if (otherToggleButton.IsChecked.HasValue && otherToggleButton.IsChecked.Value == true)
                        {
                            // RaiseEvent only routes the Click event to handlers, starting on the
                            // sibling and bubbling up from it. It does not call the sibling's
                            // OnClick, so any state change there comes from those handlers.
                            otherToggleButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        }
                    }
                    else if (c is RoundCornerButton)
                    {
                        RoundCornerButton otherToggleButton = c as RoundCornerButton;
                        // Comparing with == true gives the same test whether IsChecked here is a
                        // bool or a nullable bool.
                        if (otherToggleButton.IsChecked == true)
                        {
                            otherToggleButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        }
                    }
                }
            }
            // For example, false becomes true on the first click and false again on the next. This
            // flip does not depend on the inner toggle's own state.
            IsChecked = !IsChecked;
            // Raised after the flip, so handlers that read IsChecked see the new value.
            RaiseEvent(new RoutedEventArgs(OnToggleChangedStateEvent));
        }

        #endregion //Methods
    }
}
