/*
 * A timeline range slider built on the toolkit RangeSlider that adds focus-driven activation,
 * colour switching, a close button and drag bounds to the two value handles. OnApplyTemplate looks
 * up the inner sliders, thumbs, label and X button, subscribes to them and collects the focusable
 * ones into a list. Any focus change in those controls recomputes IsActived, whose callback swaps
 * the current brushes, updates the close button's visibility and raises ActivedChanged. Drag start
 * events snapshot the values and refresh the outer limits, and the value-changed handlers then
 * clamp LowerValue and HigherValue against those limits and MinDuration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LiveResources
{
    public partial class PreviewRangeSlider : Xceed.Wpf.Toolkit.RangeSlider
    {
        #region properties

        /// <summary>
        /// Names of template parts: the first four are looked up in this control's template, the
        /// last three inside each inner slider's template.
        /// </summary>
        private const string PART_HigherSlider = "PART_HigherSlider";
        private const string PART_LowerSlider = "PART_LowerSlider";
        private const string PART_LowerRange = "PART_LowerRange";
        private const string PART_HigherRange = "PART_HigherRange";
        private const string THUMB = "thumb";
        private const string PREVIEW_NAME = "PreviewName";
        private const string X_BUTTON = "RemoveButton";

        /// <summary>
        /// One shared converter parses the hex strings below into brushes while the static fields
        /// are initialised.
        /// </summary>
        private static System.Windows.Media.BrushConverter DefaultBrushConverter = new System.Windows.Media.BrushConverter();
        private const string DefaultActivedTrimColorHex = "#F2D46D";
        private const string DefaultActivedCutColorHex = "#E53535";
        private const string DefaultInActivedColorHex = "#ABB0BE";
        public static Brush DefaultActivedColor = (Brush)DefaultBrushConverter.ConvertFromString(DefaultActivedTrimColorHex);
        public static Brush DefaultActivedCutColor = (Brush)DefaultBrushConverter.ConvertFromString(DefaultActivedCutColorHex);
        public static Brush DefaultInActivedColor = (Brush)DefaultBrushConverter.ConvertFromString(DefaultInActivedColorHex);
        /// <summary>
        /// The selection range brushes are cloned, so they are separate instances from the thumb
        /// brushes though they start with the same colours.
        /// </summary>
        public static Brush DefaultActivedSelectionRangeColor = DefaultActivedColor.Clone();
        public static Brush DefaultInActivedSelectionRangeColor = DefaultInActivedColor.Clone();

        public static readonly DependencyProperty TrackBarVisibilityProperty = DependencyProperty.Register("TrackBarVisibility", typeof(bool), typeof(PreviewRangeSlider), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ThumbVisibilityProperty = DependencyProperty.Register("ThumbVisibility", typeof(bool), typeof(PreviewRangeSlider), new UIPropertyMetadata(true));

        /// <summary>
        /// Changing IsShowCloseButton recomputes CloseButtonVisibility at once through
        /// OnOnIsShowCloseButton, not only on the next activation change.
        /// </summary>
        public static readonly DependencyProperty IsShowCloseButtonProperty = DependencyProperty.Register("IsShowCloseButton", typeof(bool), typeof(PreviewRangeSlider), new PropertyMetadata(false, OnIsShowCloseButtonProperty));
        public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(PreviewRangeSlider), new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty SelectionRangeVisibilityProperty = DependencyProperty.Register("SelectionRangeVisibility", typeof(bool), typeof(PreviewRangeSlider), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ThumbTypeProperty = DependencyProperty.Register("ThumbType", typeof(THUMB_TYPE), typeof(PreviewRangeSlider), new UIPropertyMetadata(THUMB_TYPE.TRIANGLE_DOWN));
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(PreviewRangeSlider), new UIPropertyMetadata(1.0));
        /// <summary>
        /// The default small step is 0.1, a tenth of the default large step of 1.0.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(PreviewRangeSlider), new UIPropertyMetadata(100.0/1000.0));

        public static readonly DependencyProperty ActivedColorProperty = DependencyProperty.Register("ActivedColor", typeof(Brush), typeof(PreviewRangeSlider), new UIPropertyMetadata(DefaultActivedColor));
        public static readonly DependencyProperty InActivedColorProperty = DependencyProperty.Register("InActivedColor", typeof(Brush), typeof(PreviewRangeSlider), new UIPropertyMetadata(DefaultInActivedColor));
        /// <summary>
        /// CurrentActivedColor starts as the inactive brush to match IsActived's default of false;
        /// it is only reassigned when IsActived changes, so editing ActivedColor or InActivedColor
        /// alone leaves it as it was.
        /// </summary>
        public static readonly DependencyProperty CurrentActivedColorProperty = DependencyProperty.Register("CurrentActivedColor", typeof(Brush), typeof(PreviewRangeSlider), new UIPropertyMetadata(DefaultInActivedColor));
        public static readonly DependencyProperty ActiveSelectionRangeColorProperty = DependencyProperty.Register("ActiveSelectionRangeColor", typeof(Brush), typeof(PreviewRangeSlider), new UIPropertyMetadata(DefaultActivedSelectionRangeColor));
        public static readonly DependencyProperty InActiveSelectionRangeColorProperty = DependencyProperty.Register("InActiveSelectionRangeColor", typeof(Brush), typeof(PreviewRangeSlider), new UIPropertyMetadata(DefaultInActivedSelectionRangeColor));
        public static readonly DependencyProperty CurrentSelectionRangeColorProperty = DependencyProperty.Register("CurrentSelectionRangeColor", typeof(Brush), typeof(PreviewRangeSlider), new UIPropertyMetadata(DefaultInActivedSelectionRangeColor));

        public static readonly DependencyProperty SelectionRangeMarginProperty = DependencyProperty.Register("SelectionRangeMargin", typeof(Thickness), typeof(PreviewRangeSlider), new UIPropertyMetadata(new Thickness(0,0,0,0)));
        public static readonly DependencyProperty SelectionRangeThicknessProperty = DependencyProperty.Register("SelectionRangeThickness", typeof(Thickness), typeof(PreviewRangeSlider), new UIPropertyMetadata(new Thickness(5)));
        public static readonly DependencyProperty SelectionRangeHeightProperty = DependencyProperty.Register("SelectionRangeHeight", typeof(double), typeof(PreviewRangeSlider), new UIPropertyMetadata(40.0));

        /// <summary>
        /// The callback runs only when the stored value really changes, so ActivedChanged is raised
        /// once per transition, not every time focus moves between the inner controls.
        /// </summary>
        public static readonly DependencyProperty IsActivedProperty = DependencyProperty.Register("IsActived", typeof(bool), typeof(PreviewRangeSlider), new PropertyMetadata(false, OnIsActivedProperty));

        /// <summary>
        /// No metadata is given, so PreviewName defaults to null.
        /// </summary>
        public static readonly DependencyProperty PreviewNameProperty = DependencyProperty.Register("PreviewName", typeof(string), typeof(PreviewRangeSlider));
        #endregion

		#region event
        /// <summary>
        /// Bubbling event raised from OnIsActived after the brushes and close button visibility
        /// have been updated.
        /// </summary>
        public static readonly RoutedEvent ActivedChangedEvent =
                EventManager.RegisterRoutedEvent("ActivedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreviewRangeSlider)
		);
		
        public event RoutedEventHandler ActivedChanged
        {
            add { AddHandler(ActivedChangedEvent, value); }
            remove { RemoveHandler(ActivedChangedEvent, value); }
        }
        /// <summary>
        /// These drag and click events are re-raised with this slider as the sender instead of the
        /// inner thumb or button.
        /// </summary>
        public event DragStartedEventHandler LowerThumbDragStarted;
        public event DragStartedEventHandler HigherThumbDragStarted;
        public event DragCompletedEventHandler LowerThumbDragCompleted;
        public event DragCompletedEventHandler HigherThumbDragCompleted;
        public event RoutedEventHandler PreviewXButtonClick;
        #endregion

        #region Members
        /// <summary>
        /// Filled by OnApplyTemplate; each stays null when the template has no matching part of
        /// that type, and every later use checks for that.
        /// </summary>
        private Slider _lowerSlider;
        private Slider _higherSlider;
        private RepeatButton _lowerRange;
        private RepeatButton _higherRange;

        // Can be used outside to set thumb focus right after creation on CanvasItemsManager.Create method.
        // If thumb is focused we can set focus back to the thumb when selecting it by keyboard
        // It's needed to provide proper thumb focus behavior through all client application.
        public bool FocusLowerThumbAfterCreate = false;

        /// <summary>
        /// Smallest gap kept between LowerValue and HigherValue by the value-changed handlers; with
        /// the default 0 the two values may meet but not cross.
        /// </summary>
        public double MinDuration = 0;

        /// <summary>
        /// Outer bound for LowerValue. It starts at double.MinValue, so the lower limit has no
        /// effect before the first drag; each lower drag resets it to Minimum or to what
        /// MinLowerValueHandler returns, and that value stays until the next drag.
        /// </summary>
        public double MinLowerValue = double.MinValue;
        public System.Func<PreviewRangeSlider, double> MinLowerValueHandler;
        /// <summary>
        /// Mirror of MinLowerValue for HigherValue: double.MaxValue until the first higher drag,
        /// then Maximum or the result of MaxHigherValueHandler.
        /// </summary>
        public double MaxHigherValue = double.MaxValue;
        public System.Func<PreviewRangeSlider, double> MaxHigherValueHandler;

        // Provide IsActiveProperty based on underlying thumbs focus state and additional controls for editing item's properties
        // We can't use bindings here since FocusWithinProperty has no setter although it cleared automatically
        // when nothing is focused
        private List<Control> _activeControls = new List<Control>();
        #endregion

        #region Constructors

        static PreviewRangeSlider()
        {
            // Makes the control pick up the default style keyed to PreviewRangeSlider rather than
            // the base RangeSlider style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviewRangeSlider), new FrameworkPropertyMetadata(typeof(PreviewRangeSlider)));
        }

        public PreviewRangeSlider()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Set when a thumb is found in an inner slider's template; a later template pass without a
        /// thumb leaves the previous reference.
        /// </summary>
        public PreviewThumb LowerThumb { get; private set; }
        public PreviewThumb HigherThumb { get; private set; }

        /// <summary>
        /// Values captured when a drag begins, so drag listeners can compare them with the values
        /// at the end of the drag.
        /// </summary>
        public double DragStartedLowerValue { get; private set; }
        public double DragStartedHigherValue { get; private set; }

        public bool TrackBarVisibility
        {
            get { return (bool)GetValue(TrackBarVisibilityProperty); }
            set { SetValue(TrackBarVisibilityProperty, value); }
        }
        public bool ThumbVisibility
        {
            get { return (bool)GetValue(ThumbVisibilityProperty); }
            set { SetValue(ThumbVisibilityProperty, value); }
        }
        public bool IsShowCloseButton
        {
            get { return (bool)GetValue(IsShowCloseButtonProperty); }
            set { SetValue(IsShowCloseButtonProperty, value); }
        }
        /// <summary>
        /// Set only by OnOnIsShowCloseButton; Hidden keeps the button's layout space while
        /// inactive, Collapsed drops it when the button is turned off.
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            private set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        public bool SelectionRangeVisibility
        {
            get { return (bool)GetValue(SelectionRangeVisibilityProperty); }
            set { SetValue(SelectionRangeVisibilityProperty, value); }
        }

        public THUMB_TYPE ThumbType
        {
            get { return (THUMB_TYPE)GetValue(ThumbTypeProperty); }
            set { SetValue(ThumbTypeProperty, value); }
        }
        public double LargeChange
        {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }
        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public Brush ActivedColor
        {
            get { return (Brush)GetValue(ActivedColorProperty); }
            set { SetValue(ActivedColorProperty, value); }
        }
        public Brush InActivedColor
        {
            get { return (Brush)GetValue(InActivedColorProperty); }
            set { SetValue(InActivedColorProperty, value); }
        }
        /// <summary>
        /// Read-only from outside: it always mirrors ActivedColor or InActivedColor depending on
        /// IsActived.
        /// </summary>
        public Brush CurrentActivedColor
        {
            get { return (Brush)GetValue(CurrentActivedColorProperty); }
            private set { SetValue(CurrentActivedColorProperty, value); }
        }

        public Brush ActiveSelectionRangeColor
        {
            get { return (Brush)GetValue(ActiveSelectionRangeColorProperty); }
            set { SetValue(ActiveSelectionRangeColorProperty, value); }
        }
        public Brush InActiveSelectionRangeColor
        {
            get { return (Brush)GetValue(InActiveSelectionRangeColorProperty); }
            set { SetValue(InActiveSelectionRangeColorProperty, value); }
        }
        public Brush CurrentSelectionRangeColor
        {
            get { return (Brush)GetValue(CurrentSelectionRangeColorProperty); }
            private set { SetValue(CurrentSelectionRangeColorProperty, value); }
        }

        public Thickness SelectionRangeMargin
        {
            get { return (Thickness)GetValue(SelectionRangeMarginProperty); }
            set { SetValue(SelectionRangeMarginProperty, value); }
        }
        public Thickness SelectionRangeThickness
        {
            get { return (Thickness)GetValue(SelectionRangeThicknessProperty); }
            set { SetValue(SelectionRangeThicknessProperty, value); }
        }
        public double SelectionRangeHeight
        {
            get { return (double)GetValue(SelectionRangeHeightProperty); }
            set { SetValue(SelectionRangeHeightProperty, value); }
        }

        public bool IsActived
        {
            get { return (bool)GetValue(IsActivedProperty); }
            set { SetValue(IsActivedProperty, value); }
        }

        public string PreviewName
        {
            get { return (string)GetValue(PreviewNameProperty); }
            set { SetValue(PreviewNameProperty, value); }
        }

        // Link to thumbs and SelectionRange
        public override void OnApplyTemplate()
        {
            // Handlers are always removed before they are added, so applying the template again,
            // or reusing the control, never subscribes the same handler twice.
            base.OnApplyTemplate();

            // Remove any possible event binders if current item is reused
            this.LowerValueChanged -= OnLowerValueChanged;

            // Attach events
            this.LowerValueChanged += OnLowerValueChanged;

            // Remove any possible event binders if current item is reused
            this.HigherValueChanged -= OnHigherValueChanged;

            // Attach events
            this.HigherValueChanged += OnHigherValueChanged;

            _lowerSlider = this.Template.FindName(PART_LowerSlider, this) as Slider;
            _higherSlider = this.Template.FindName(PART_HigherSlider, this) as Slider;

            _lowerRange = this.Template.FindName(PART_LowerRange, this) as RepeatButton;
            _higherRange = this.Template.FindName(PART_HigherRange, this) as RepeatButton;

            // The list is rebuilt from the current template each time, so controls from a previous
            // template stop counting toward IsActived.
            _activeControls.Clear();

            if (_lowerSlider != null) // works when Visibility=Collapsed
            {
                _lowerSlider.Loaded -= Slider_Loaded;
                _lowerSlider.Loaded += Slider_Loaded;

                // Forces the inner slider to build its template now, so FindName can reach its
                // thumb before the slider has been loaded or laid out.
                _lowerSlider.ApplyTemplate();
                // Only the lower slider's template is searched for the name label and the X
                // button; the higher slider contributes just its thumb.
                PreviewThumb thumb = _lowerSlider.Template.FindName(THUMB, _lowerSlider) as PreviewThumb;
                if (thumb != null)
                {
                    LowerThumb = thumb;

                    thumb.DragStarted -= LowerThumb_DragStarted;
                    thumb.DragStarted += LowerThumb_DragStarted;

                    thumb.DragCompleted -= LowerThumb_DragCompleted;
                    thumb.DragCompleted += LowerThumb_DragCompleted;

                    thumb.ActivedChanged -= OnIsControlActived;
                    thumb.ActivedChanged += OnIsControlActived;

                    _activeControls.Add(thumb);
                }

                PreviewText label = _lowerSlider.Template.FindName(PREVIEW_NAME, _lowerSlider) as PreviewText;
                if (label != null)
                {
                    label.ActivedChanged -= OnIsControlActived;
                    label.ActivedChanged += OnIsControlActived;

                    _activeControls.Add(label);
                }

                PreviewXButton btn = _lowerSlider.Template.FindName(X_BUTTON, _lowerSlider) as PreviewXButton;
                if (btn != null)
                {
                    btn.ActivedChanged -= OnIsControlActived;
                    btn.ActivedChanged += OnIsControlActived;

                    btn.Click -= PreviewXButton_Click;
                    btn.Click += PreviewXButton_Click;

                    _activeControls.Add(btn);
                }
            }

            if (_higherSlider != null)
            {
                _higherSlider.Loaded -= Slider_Loaded;
                _higherSlider.Loaded += Slider_Loaded;

                _higherSlider.ApplyTemplate();
                // The higher thumb takes part in activation and drag tracking but has no label or
                // close button.
                PreviewThumb thumb = _higherSlider.Template.FindName(THUMB, _higherSlider) as PreviewThumb;
                if (thumb != null)
                {
                    HigherThumb = thumb;

                    thumb.DragStarted -= HigherThumb_DragStarted;
                    thumb.DragStarted += HigherThumb_DragStarted;

                    thumb.DragCompleted -= HigherThumb_DragCompleted;
                    thumb.DragCompleted += HigherThumb_DragCompleted;

                    thumb.ActivedChanged -= OnIsControlActived;
                    thumb.ActivedChanged += OnIsControlActived;

                    _activeControls.Add(thumb);
                }
            }

            // Focusing the thumb raises its activation change, which runs OnIsControlActived and
            // can set IsActived to true.
            if (LowerThumb != null && FocusLowerThumbAfterCreate)
            {
                // Focus lower thumb as a default option since clients are designed around it.
                LowerThumb.Focus();
            }
        }

        /// <summary>
        /// Detaches the clamping handlers, so while they are off LowerValue and HigherValue can be
        /// set to any value without MinDuration or the outer bounds being applied.
        /// </summary>
        public void ClearValueChangedEvents()
        {
            this.LowerValueChanged -= OnLowerValueChanged;
            this.HigherValueChanged -= OnHigherValueChanged;
        }

        /// <summary>
        /// Re-attaches the clamping handlers with the same remove-then-add pattern as
        /// OnApplyTemplate, so calling it repeatedly still leaves one subscription each.
        /// </summary>
        public void InitValueChangedEvents()
        {
            // Remove any possible event binders if current item is reused
            this.LowerValueChanged -= OnLowerValueChanged;

            // Attach events
            this.LowerValueChanged += OnLowerValueChanged;

            // Remove any possible event binders if current item is reused
            this.HigherValueChanged -= OnHigherValueChanged;

            // Attach events
            this.HigherValueChanged += OnHigherValueChanged;
        }
        #endregion

        #region private

        // Loaded event is the only place where templated properties could be changed safely.
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs for each inner slider's Loaded, so margins and range visibility are applied
            // twice; both steps only assign fixed values, so repeating them is harmless.
            SetSlidersMargins();
            SetRangesVisibility();
        }

        private static void OnIsActivedProperty(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Static DP callback that forwards to the instance; the cast guards against the
            // property being set on another type.
            PreviewRangeSlider pSlider = obj as PreviewRangeSlider;
            if (pSlider != null)
            {
                pSlider.OnIsActived();
            }
        }
        private static void OnIsShowCloseButtonProperty(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PreviewRangeSlider pSlider = obj as PreviewRangeSlider;
            if (pSlider != null)
            {
                pSlider.OnOnIsShowCloseButton();
            }
        }

        /// <summary>
        /// Convenience overload that raises a routed event with this control as the source and no
        /// extra data.
        /// </summary>
        private void RaiseEvent(RoutedEvent evt)
        {
            RoutedEventArgs args = new RoutedEventArgs(evt, this);
            RaiseEvent(args);
        }

        // Allow to override RangeValue.MinLowerValue value provided by RangeSlider
        // (to change dragging bounds while dragging is already in progress)
        private void LowerThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // The bound is recomputed at the start of every drag, so a handler can return a limit
            // based on the current state of other items; without a handler the lower value may go
            // down to Minimum.
            DragStartedLowerValue = this.LowerValue;
            MinLowerValue = this.Minimum;

            if (this.MinLowerValueHandler != null)
            {
                MinLowerValue = this.MinLowerValueHandler(this);
            }

            // External listeners run after the snapshot and bound are set, so they can read
            // DragStartedLowerValue and MinLowerValue.
            if (LowerThumbDragStarted != null)
            {
                LowerThumbDragStarted(this, e);
            }
        }

        private void HigherThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            DragStartedHigherValue = this.HigherValue;
            // Same pattern as the lower drag: Maximum is the fallback and MaxHigherValueHandler
            // may narrow it.
            MaxHigherValue = this.Maximum;

            if (this.MaxHigherValueHandler != null)
            {
                MaxHigherValue = this.MaxHigherValueHandler(this);
            }

            if (HigherThumbDragStarted != null)
            {
                HigherThumbDragStarted(this, e);
            }
        }

        /// <summary>
        /// The outer bound is applied first and the gap second, so the gap wins on conflict: with
        /// MinLowerValue 5, HigherValue 6 and MinDuration 2, a LowerValue of 4.5 is raised to 5 and
        /// then lowered to 4.
        /// </summary>
        private void OnLowerValueChanged(object sender, RoutedEventArgs e)
        {
            if (this.LowerValue < MinLowerValue)
            {
                this.LowerValue = MinLowerValue;
            }

            // Example: HigherValue 10 and MinDuration 2 turn a requested LowerValue of 9 into 8; a
            // value of exactly 8 satisfies the test too but is reassigned to the same number.
            if (this.LowerValue >= this.HigherValue - this.MinDuration)
            {
                this.LowerValue = this.HigherValue - this.MinDuration;
            }
        }

        /// <summary>
        /// Mirror of OnLowerValueChanged: the gap check runs last and overrides MaxHigherValue, so
        /// with MaxHigherValue 10, LowerValue 9 and MinDuration 2 the result is 11.
        /// </summary>
        private void OnHigherValueChanged(object sender, RoutedEventArgs e)
        {
            if (this.HigherValue > MaxHigherValue)
            {
                this.HigherValue = MaxHigherValue;
            }

            // Example: LowerValue 3 and MinDuration 2 raise a requested HigherValue of 4 to 5.
            if (this.HigherValue <= this.LowerValue + this.MinDuration)
            {
                this.HigherValue = this.LowerValue + this.MinDuration;
            }
        }

        private void LowerThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The null check means nothing happens when no one has subscribed.
            if (LowerThumbDragCompleted != null)
            {
                LowerThumbDragCompleted(this, e);
            }
        }

        private void HigherThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (HigherThumbDragCompleted != null)
            {
                HigherThumbDragCompleted(this, e);
            }
        }

        private void PreviewXButton_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the inner X button click with this slider as the sender, so subscribers can
            // tell which range item was asked to close.
            if (PreviewXButtonClick != null)
            {
                PreviewXButtonClick(this, e);
            }
        }

        private void SetSlidersMargins()
        {
            // Margins are zeroed only for the two triangle thumb types; other thumb types keep
            // whatever margins the template sets.
            if (ThumbType == THUMB_TYPE.TRIANGLE_DOWN || ThumbType == THUMB_TYPE.TRIANGLE_UP)
            {
                if (_lowerSlider != null)
                {
                    _lowerSlider.Margin = new Thickness(0,0,0,0);
                }

                if (_higherSlider != null)
                {
                    _higherSlider.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }

        private void SetRangesVisibility()
        {
            // Hidden rather than Collapsed, so the repeat buttons stop drawing but keep their
            // layout slots for the triangle thumb types.
            if (ThumbType == THUMB_TYPE.TRIANGLE_DOWN || ThumbType == THUMB_TYPE.TRIANGLE_UP)
            {
                if (_lowerRange != null)
                {
                    _lowerRange.Visibility = Visibility.Hidden;
                }
                if (_higherRange != null)
                {
                    _higherRange.Visibility = Visibility.Hidden;
                }
            }
        }

        // Called when thumb's focus changed
        private void OnIsControlActived(object sender, bool e)
        {
            // Activation events from the thumbs, label and X button all land here; the event's
            // flag is ignored and every tracked control is checked again.
            OnIsControlActived();
        }

        private void OnIsControlActived()
        {
            // IsActived is true if at least one tracked control reports IsFocused; an empty list,
            // as when no template parts were found, always gives false.
            bool focused = false;
            foreach (Control ctrl in _activeControls)
            {
                if (ctrl.IsFocused)
                {
                    focused = true;
                    break;
                }
            }

            IsActived = focused;
        }

        private void OnIsActived()
        {
            // Close button visibility is updated first and the brushes second, so handlers of
            // ActivedChanged already see the final state.
            OnOnIsShowCloseButton();
            CurrentActivedColor = IsActived ? ActivedColor : InActivedColor;
            CurrentSelectionRangeColor = IsActived ? ActiveSelectionRangeColor : InActiveSelectionRangeColor;

            RaiseEvent(ActivedChangedEvent);
        }

        private void OnOnIsShowCloseButton()
        {
            if (IsShowCloseButton)
            {
                // Only an active slider shows its close button; an inactive one keeps the space
                // with Hidden.
                CloseButtonVisibility = IsActived ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                CloseButtonVisibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
