/*
 * Manages one trim range slider and any number of cut range sliders over a shared timeline. It
 * keeps StartTime/EndTime and the active slider's CurrentStartTime/CurrentEndTime in step, and
 * re-raises thumb activity as this control's own bubbling routed events. InitPreviewSliders must
 * run first: it fills _previewSliders and CutSliderGrid, which all later queries read. After a
 * drag, cuts that leave the trim range raise a popup event whose handler decides between deleting
 * them and undoing the drag. Duration queries clip and merge cuts before subtracting them, and a
 * lone cut spanning exactly StartTime..EndTime counts as the initial state, which removes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace LiveResources
{
    public partial class PreviewSlider : UserControl
    {
        /// <summary>
        /// Lower bound of the timeline. Cut sliders bind their own Minimum to it one-way, so they
        /// follow later changes. The trim slider only copies it into MinLowerValue during
        /// InitTrimSlider, so it sees a new value only after the next init.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// Upper bound of the timeline, default 1.0. It is the default end of the trim range and of
        /// the initial cut slider, and InitPreviewSliders sets CurrentEndTime to it. As with
        /// Minimum, cut sliders track it by binding while the trim slider copies it only at init.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(1.0));

        /// <summary>
        /// Start of the trim range. It is set directly by InitTrimSlider and ResetToDefaultState,
        /// and by ProcessLowerValueChanged while the trim slider is active. IsCutSliderInInitState
        /// compares the lone cut slider against this value and EndTime.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register(nameof(StartTime),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// End of the trim range, kept the same way as StartTime but from the trim slider's higher
        /// value; it is written before StartTime in InitTrimSlider.
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register(nameof(EndTime),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(0.0));

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double StartTime
        {
            get => (double)GetValue(StartTimeProperty);
            set => SetValue(StartTimeProperty, value);
        }

        public double EndTime
        {
            get => (double)GetValue(EndTimeProperty);
            set => SetValue(EndTimeProperty, value);
        }

        /// <summary>
        /// Lower value of whichever slider, trim or cut, is currently active. InitPreviewSliders
        /// resets it to 0, and the lower-thumb drag-start handlers copy it into CurrentTime.
        /// </summary>
        public static readonly DependencyProperty CurrentStartTimeProperty = DependencyProperty.Register(nameof(CurrentStartTime),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// Higher value of the active slider. InitPreviewSliders resets it to Maximum, and the
        /// higher-thumb drag-start handlers copy it into CurrentTime.
        /// </summary>
        public static readonly DependencyProperty CurrentEndTimeProperty = DependencyProperty.Register(nameof(CurrentEndTime),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// Playhead position. Each lower or higher thumb drag start moves it to CurrentStartTime or
        /// CurrentEndTime before ScrubBegin is raised. GetCutAvaiableSpaceFromActivedSlider
        /// compares it with the active cut's midpoint to choose which side to search first.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register(nameof(CurrentTime),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// Registered without default metadata, so it starts out null.
        /// </summary>
        public static readonly DependencyProperty PreviewThumbnailImageProperty = DependencyProperty.Register(nameof(PreviewThumbnailImage),
            typeof(ImageSource),
            typeof(PreviewSlider));

        /// <summary>
        /// Brush for the active slider's range. ProcessActivedSlider copies it from that slider's
        /// CurrentActivedColor and sets it to Transparent when nothing is active, as
        /// InitPreviewSliders also does. The setter is private, so only this control changes it.
        /// </summary>
        public static readonly DependencyProperty SelectionRangeColorProperty = DependencyProperty.Register(nameof(SelectionRangeColor),
            typeof(Brush),
            typeof(PreviewSlider),
            new UIPropertyMetadata(Brushes.Transparent));

        public double CurrentStartTime
        {
            get => (double)GetValue(CurrentStartTimeProperty);
            set => SetValue(CurrentStartTimeProperty, value);
        }

        public double CurrentEndTime
        {
            get => (double)GetValue(CurrentEndTimeProperty);
            set => SetValue(CurrentEndTimeProperty, value);
        }

        public double CurrentTime
        {
            get => (double)GetValue(CurrentTimeProperty);
            set => SetValue(CurrentTimeProperty, value);
        }

        public ImageSource PreviewThumbnailImage
        {
            get => (ImageSource)GetValue(PreviewThumbnailImageProperty);
            set => SetValue(PreviewThumbnailImageProperty, value);
        }

        public Brush SelectionRangeColor
        {
            get => (Brush)GetValue(SelectionRangeColorProperty);
            private set => SetValue(SelectionRangeColorProperty, value);
        }

        /// <summary>
        /// Step sizes handed to every cut slider through one-way bindings created in AddCutSlider.
        /// The trim slider is given no binding to them here.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(nameof(SmallChange),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(0.1));

        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register(nameof(LargeChange),
            typeof(double),
            typeof(PreviewSlider),
            new UIPropertyMetadata(1.0));

        public double SmallChange
        {
            get => (double)GetValue(SmallChangeProperty);
            set => SetValue(SmallChangeProperty, value);
        }

        public double LargeChange
        {
            get => (double)GetValue(LargeChangeProperty);
            set => SetValue(LargeChangeProperty, value);
        }

        /// <summary>
        /// Raised with this control as source whenever a wired slider, trim or cut, reports a
        /// lower-value change. It carries no value.
        /// </summary>
        public static readonly RoutedEvent PreviewMoveLeftEvent  = EventManager.RegisterRoutedEvent(name: nameof(PreviewMoveLeft),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(PreviewSlider));

        public event RoutedEventHandler PreviewMoveLeft 
        {
            add => AddHandler(PreviewMoveLeftEvent, value);
            remove => RemoveHandler(PreviewMoveLeftEvent, value);
        }

        /// <summary>
        /// Counterpart of PreviewMoveLeftEvent for higher-value changes of any wired slider.
        /// </summary>
        public static readonly RoutedEvent PreviewMoveRightEvent = EventManager.RegisterRoutedEvent(name: nameof(PreviewMoveRight),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(PreviewSlider));

        public event RoutedEventHandler PreviewMoveRight 
        {
            add => AddHandler(PreviewMoveRightEvent, value);
            remove => RemoveHandler(PreviewMoveRightEvent, value);
        }

        /// <summary>
        /// Raised at the start of each thumb drag on a wired slider, after CurrentTime has moved to
        /// the dragged edge. The args are rebuilt with this control as Source.
        /// </summary>
        public static readonly RoutedEvent ScrubBeginEvent = EventManager.RegisterRoutedEvent(name: nameof(ScrubBegin),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(DragStartedEventHandler),
            ownerType: typeof(PreviewSlider));

        public event DragStartedEventHandler ScrubBegin
        {
            add => AddHandler(ScrubBeginEvent, value);
            remove => RemoveHandler(ScrubBeginEvent, value);
        }

        /// <summary>
        /// Raised for every drag delta that PreviewThumb_DragDelta receives; the horizontal and
        /// vertical changes are copied over.
        /// </summary>
        public static readonly RoutedEvent PreviewScrubUpdateEvent = EventManager.RegisterRoutedEvent(name: nameof(PreviewScrubUpdate),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(DragDeltaEventHandler),
            ownerType: typeof(PreviewSlider));

        public event DragDeltaEventHandler PreviewScrubUpdate
        {
            add => AddHandler(PreviewScrubUpdateEvent, value);
            remove => RemoveHandler(PreviewScrubUpdateEvent, value);
        }

        /// <summary>
        /// Raised when a trim or cut thumb is released. For those sliders it is raised after any
        /// popup, removal or undo, so handlers already see the final slider values.
        /// </summary>
        public static readonly RoutedEvent ScrubEndEvent = EventManager.RegisterRoutedEvent(name: nameof(ScrubEnd),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(DragCompletedEventHandler),
            ownerType: typeof(PreviewSlider));

        public event DragCompletedEventHandler ScrubEnd
        {
            add => AddHandler(ScrubEndEvent, value);
            remove => RemoveHandler(ScrubEndEvent, value);
        }

        /// <summary>
        /// Raised from PreviewThumb_Seek with a copy of the mouse button args.
        /// </summary>
        public static readonly RoutedEvent PreviewScrubSeekEvent = EventManager.RegisterRoutedEvent(name: nameof(PreviewScrubSeek),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(MouseButtonEventHandler),
            ownerType: typeof(PreviewSlider));

        public event MouseButtonEventHandler PreviewScrubSeek
        {
            add => AddHandler(PreviewScrubSeekEvent, value);
            remove => RemoveHandler(PreviewScrubSeekEvent, value);
        }

        /// <summary>
        /// Reports whether adding a cut is possible, using IsCutSliderActivedAndCanAdd. It is
        /// raised after init, after reset, after every thumb release and on each activation change.
        /// </summary>
        public static readonly RoutedEvent SetAddCutSliderVisibleEvent = EventManager.RegisterRoutedEvent(name: nameof(SetAddCutSliderVisible),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(BooleanEventHandler),
            ownerType: typeof(PreviewSlider));

        /// <summary>
        /// Handler type shared by SetAddCutSliderVisible and SetRemoveAllEditsVisible; the args
        /// carry a single bool.
        /// </summary>
        public delegate void BooleanEventHandler(object sender, BooleanEventArgs e);
        public event BooleanEventHandler SetAddCutSliderVisible
        {
            add => AddHandler(SetAddCutSliderVisibleEvent, value);
            remove => RemoveHandler(SetAddCutSliderVisibleEvent, value);
        }

        /// <summary>
        /// Carries !IsInInitState(), so it reports true once the trim range or the cuts differ from
        /// their initial layout.
        /// </summary>
        public static readonly RoutedEvent SetRemoveAllEditsVisibleEvent = EventManager.RegisterRoutedEvent(name: nameof(SetRemoveAllEditsVisible),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(BooleanEventHandler),
            ownerType: typeof(PreviewSlider));

        public event BooleanEventHandler SetRemoveAllEditsVisible
        {
            add => AddHandler(SetRemoveAllEditsVisibleEvent, value);
            remove => RemoveHandler(SetRemoveAllEditsVisibleEvent, value);
        }

        /// <summary>
        /// Raised when one or more cut sliders end up outside the trim range after a drag. The int
        /// is the number of affected cuts. A true ReturnValue deletes them; false undoes the drag.
        /// WPF raises routed events synchronously, so ReturnValue can be read as soon as RaiseEvent
        /// returns.
        /// </summary>
        public static readonly RoutedEvent BreakCutRulePopupEvent = EventManager.RegisterRoutedEvent(name: nameof(BreakCutRulePopup),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(IntBooleanEventHandler),
            ownerType: typeof(PreviewSlider));

        /// <summary>
        /// Handler type for the two popup events; their args carry a count in and a ReturnValue
        /// back.
        /// </summary>
        public delegate void IntBooleanEventHandler(object sender, IntBooleanEventArgs e);
        public event IntBooleanEventHandler BreakCutRulePopup
        {
            add => AddHandler(BreakCutRulePopupEvent, value);
            remove => RemoveHandler(BreakCutRulePopupEvent, value);
        }

        /// <summary>
        /// Raised when a cut's close button is clicked, always with a count of 1. Only a true
        /// ReturnValue removes the cut.
        /// </summary>
        public static readonly RoutedEvent RemoveCutSliderPopupEvent = EventManager.RegisterRoutedEvent(name: nameof(RemoveCutSliderPopup),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(IntBooleanEventHandler),
            ownerType: typeof(PreviewSlider));

        public event IntBooleanEventHandler RemoveCutSliderPopup
        {
            add => AddHandler(RemoveCutSliderPopupEvent, value);
            remove => RemoveHandler(RemoveCutSliderPopupEvent, value);
        }

        /// <summary>
        /// Label bound one-way onto the trim slider's PreviewName in InitTrimSlider; the default is
        /// "trim". CutName plays the same role for every cut slider.
        /// </summary>
        public static readonly DependencyProperty TrimNameProperty = DependencyProperty.Register(nameof(TrimName),
            typeof(string),
            typeof(PreviewSlider),
            new UIPropertyMetadata("trim"));

        public static readonly DependencyProperty CutNameProperty = DependencyProperty.Register(nameof(CutName),
            typeof(string),
            typeof(PreviewSlider),
            new UIPropertyMetadata("cut"));

        public string TrimName
        {
            get => (string)GetValue(TrimNameProperty);
            set => SetValue(TrimNameProperty, value);
        }

        public string CutName
        {
            get => (string)GetValue(CutNameProperty);
            set => SetValue(CutNameProperty, value);
        }

        /// <summary>
        /// Raised after cut sliders are removed in answer to a popup, whether from the close button
        /// or from leaving the trim range. Plain drags of cut thumbs do not raise it.
        /// </summary>
        public static readonly RoutedEvent UpdateApplyTimeEvent = EventManager.RegisterRoutedEvent(name: nameof(UpdateApplyTime),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(PreviewSlider));

        public event RoutedEventHandler UpdateApplyTime
        {
            add => AddHandler(UpdateApplyTimeEvent, value);
            remove => RemoveHandler(UpdateApplyTimeEvent, value);
        }

        public PreviewSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every wired slider: after init the trim slider comes first, then cut sliders in creation
        /// order. GetActivedSlider and EnableEditSliders walk this list, while cut-only queries
        /// walk CutSliderGrid.Children. Every removal therefore updates both.
        /// </summary>
        private List<PreviewRangeSlider> _previewSliders = new List<PreviewRangeSlider>();
        /// <summary>
        /// Captured at each trim drag start as the lone cut slider if it still spans exactly
        /// StartTime..EndTime, otherwise null. The trim drag-completed handlers move that cut's
        /// edge to the new trim edge, so it keeps matching the trim range.
        /// </summary>
        private PreviewRangeSlider _followTrimCutSlider = null;
        /// <summary>
        /// True from a trim drag start to its completion when the cuts were in their init state at
        /// the start. During the drag StartTime or EndTime moves away from the cut's edges.
        /// GetCorrectCutSlidersTime and IsCutInInitState read this flag so they keep treating cuts
        /// as the init state meanwhile.
        /// </summary>
        private bool _isTrimStartWithInitCutSlider = false;
        /// <summary>
        /// Settings copy used for min durations, focused controls, the initial cut and error
        /// logging. ResetToDefaultState sets it to null so that the following
        /// InitPreviewSliders(null) builds a default instance.
        /// </summary>
        private InitPreviewSliderInfo _initPreviewSliderInfo = new InitPreviewSliderInfo();

        /// <summary>
        /// Rebuilds all editing state. A non-null info is cloned and stored; with null the previous
        /// copy is reused, or a default instance is made if none is stored. CurrentThumb's focused
        /// controls are replaced and the display range is reset. The trim slider is then rebuilt
        /// from trimRange, or from the full timeline, and the cut sliders are recreated. Both
        /// visibility events are raised last, since each check reads the new sliders.
        /// </summary>
        public void InitPreviewSliders(InitPreviewSliderInfo initPreviewSliderInfo)
        {
            if(initPreviewSliderInfo != null)
            {
                _initPreviewSliderInfo = initPreviewSliderInfo.Clone();
            }

            if (_initPreviewSliderInfo == null)
            {
                _initPreviewSliderInfo = new InitPreviewSliderInfo();
            }

            // Cleared first so that repeated inits do not stack focused controls from earlier
            // calls.
            CurrentThumb.FocusedControls.Clear();
            if(_initPreviewSliderInfo.FocusedPreviewControls != null && _initPreviewSliderInfo.FocusedPreviewControls.Count > 0)
            {
                foreach(var control in _initPreviewSliderInfo.FocusedPreviewControls)
                {
                    CurrentThumb.FocusedControls.Add(control);
                }
            }

            SelectionRangeColor = Brushes.Transparent;
            CurrentStartTime = 0.0;
            // CurrentEndTime starts at Maximum even when trimRange is narrower; it changes once a
            // slider becomes active or a value changes.
            CurrentEndTime = Maximum;


            // Emptied before InitTrimSlider re-adds the trim slider, which keeps the trim slider
            // first in the list. CutSliderGrid is cleared separately, in AddInitCutSlider.
            _previewSliders.Clear();

            InitTrimSlider(_initPreviewSliderInfo.trimRange);
            AddInitCutSlider(_initPreviewSliderInfo.cutRanges);

            RaiseBooleanEvent(SetAddCutSliderVisibleEvent, IsCutSliderActivedAndCanAdd());
            RaiseBooleanEvent(SetRemoveAllEditsVisibleEvent, !IsInInitState());
        }

        /// <summary>
        /// Removes all cut sliders and hides the unnamed trim slider. It does not unhook the trim
        /// slider's handlers or touch StartTime, EndTime or CutName bindings. InitPreviewSliders
        /// brings the control back into use.
        /// </summary>
        public void ResetPreviewSliders()
        {
            CutSliderGrid.Children.Clear();

            _previewSliders.Clear();
            TrimSlider.Visibility = Visibility.Hidden;
            TrimSlider.PreviewName = string.Empty;
        }

        /// <summary>
        /// Affects only sliders in _previewSliders at the time of the call; cut sliders created
        /// afterwards are not changed by it.
        /// </summary>
        public void EnableEditSliders(bool isEnabled)
        {
            foreach(var previewSlider in _previewSliders)
            {
                previewSlider.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Wires one slider to this control. Each handler is removed before it is added, so calling
        /// this again for the same slider leaves one subscription per handler rather than
        /// duplicates; InitTrimSlider does this on every init. Trim sliders also get
        /// StartTime/EndTime value handlers and trim drag handlers. Cut sliders get cut drag
        /// handlers, neighbour-bound callbacks, activation and close-button handlers. Both kinds
        /// get focus display, visibility refresh and move-left/right forwarding.
        /// </summary>
        private void InitSliderEvents(PreviewRangeSlider slider, bool isCutSlider)
        {
            if (slider == null)
                return;

            if(!isCutSlider)
            {
                slider.LowerValueChanged -= OnTrimLowerValueChanged;
                slider.HigherValueChanged -= OnTrimHigherValueChanged;
                slider.LowerValueChanged += OnTrimLowerValueChanged;
                slider.HigherValueChanged += OnTrimHigherValueChanged;
            }

            slider.LowerThumbDragStarted -= Thumb_DragStarted_ForcusPreviewThumb;
            slider.LowerThumbDragStarted += Thumb_DragStarted_ForcusPreviewThumb;
            
            slider.HigherThumbDragStarted -= Thumb_DragStarted_ForcusPreviewThumb;
            slider.HigherThumbDragStarted += Thumb_DragStarted_ForcusPreviewThumb;

            slider.LowerThumbDragCompleted -= Thumb_DragCompleted_UnForcusPreviewThumb;
            slider.LowerThumbDragCompleted += Thumb_DragCompleted_UnForcusPreviewThumb;
            
            slider.HigherThumbDragCompleted -= Thumb_DragCompleted_UnForcusPreviewThumb;
            slider.HigherThumbDragCompleted += Thumb_DragCompleted_UnForcusPreviewThumb;

            if(isCutSlider)
            {
                slider.LowerThumbDragStarted -= CutLowerThumb_DragStarted;
                slider.LowerThumbDragStarted += CutLowerThumb_DragStarted;

                slider.HigherThumbDragStarted -= CutHigherThumb_DragStarted;
                slider.HigherThumbDragStarted += CutHigherThumb_DragStarted;

                slider.LowerThumbDragCompleted -= CutLowerThumb_DragCompleted;
                slider.LowerThumbDragCompleted += CutLowerThumb_DragCompleted;

                slider.HigherThumbDragCompleted -= CutHigherThumb_DragCompleted;
                slider.HigherThumbDragCompleted += CutHigherThumb_DragCompleted;
            }
            else
            {
                slider.LowerThumbDragStarted -= TrimLowerThumb_DragStarted;
                slider.LowerThumbDragStarted += TrimLowerThumb_DragStarted;

                slider.HigherThumbDragStarted -= TrimHigherThumb_DragStarted;
                slider.HigherThumbDragStarted += TrimHigherThumb_DragStarted;

                slider.LowerThumbDragCompleted -= TrimLowerThumb_DragCompleted;
                slider.LowerThumbDragCompleted += TrimLowerThumb_DragCompleted;

                slider.HigherThumbDragCompleted -= TrimHigherThumb_DragCompleted;
                slider.HigherThumbDragCompleted += TrimHigherThumb_DragCompleted;
            }

            // Added after the trim and cut completion handlers, so when handlers run in
            // subscription order the visibility flags are computed after any removal or undo those
            // handlers made.
            slider.LowerThumbDragCompleted -= Thumb_DragCompleted_SetAddCutSliderVisible;
            slider.LowerThumbDragCompleted += Thumb_DragCompleted_SetAddCutSliderVisible;

            slider.HigherThumbDragCompleted -= Thumb_DragCompleted_SetAddCutSliderVisible;
            slider.HigherThumbDragCompleted += Thumb_DragCompleted_SetAddCutSliderVisible;

            if(isCutSlider)
            {
                slider.LowerValueChanged -= OnCutLowerValueChanged;
                slider.HigherValueChanged -= OnCutHigherValueChanged;
                slider.LowerValueChanged += OnCutLowerValueChanged;
                slider.HigherValueChanged += OnCutHigherValueChanged;

                slider.ActivedChanged -= OnCutSliderActived;
                slider.ActivedChanged += OnCutSliderActived;

                // The cut slider calls these to get its movement limits; both derive the limits
                // from the other cut sliders' current values.
                slider.MinLowerValueHandler -= GetCutMinLowerValue;
                slider.MaxHigherValueHandler -= GetCutMaxHigherValue;

                slider.MinLowerValueHandler += GetCutMinLowerValue;
                slider.MaxHigherValueHandler += GetCutMaxHigherValue;

                slider.PreviewXButtonClick -= OnRemoveCutSlider;
                slider.PreviewXButtonClick += OnRemoveCutSlider;
            }

            slider.LowerValueChanged -= SliderMoveLeft;
            slider.HigherValueChanged -= SliderMoveRight;

            slider.LowerValueChanged += SliderMoveLeft;
            slider.HigherValueChanged += SliderMoveRight;
        }

        /// <summary>
        /// Mirror of InitSliderEvents for the same isCutSlider flag. Removing a handler that was
        /// never added has no effect, so this is also harmless before the first wiring.
        /// </summary>
        private void ClearSliderEvents(PreviewRangeSlider slider, bool isCutSlider)
        {
            if (slider == null)
                return;

            if(!isCutSlider)
            {
                slider.LowerValueChanged -= OnTrimLowerValueChanged;
                slider.HigherValueChanged -= OnTrimHigherValueChanged;
            }

            slider.LowerThumbDragStarted -= Thumb_DragStarted_ForcusPreviewThumb;
            slider.HigherThumbDragStarted -= Thumb_DragStarted_ForcusPreviewThumb;

            slider.LowerThumbDragCompleted -= Thumb_DragCompleted_UnForcusPreviewThumb;
            slider.HigherThumbDragCompleted -= Thumb_DragCompleted_UnForcusPreviewThumb;

            if(isCutSlider)
            {
                slider.LowerThumbDragStarted -= CutLowerThumb_DragStarted;
                slider.HigherThumbDragStarted -= CutHigherThumb_DragStarted;

                slider.LowerThumbDragCompleted -= CutLowerThumb_DragCompleted;
                slider.HigherThumbDragCompleted -= CutHigherThumb_DragCompleted;
            }
            else
            {
                slider.LowerThumbDragStarted -= TrimLowerThumb_DragStarted;
                slider.HigherThumbDragStarted -= TrimHigherThumb_DragStarted;

                slider.LowerThumbDragCompleted -= TrimLowerThumb_DragCompleted;
                slider.HigherThumbDragCompleted -= TrimHigherThumb_DragCompleted;
            }

            slider.LowerThumbDragCompleted -= Thumb_DragCompleted_SetAddCutSliderVisible;
            slider.HigherThumbDragCompleted -= Thumb_DragCompleted_SetAddCutSliderVisible;

            if(isCutSlider)
            {
                slider.LowerValueChanged -= OnCutLowerValueChanged;
                slider.HigherValueChanged -= OnCutHigherValueChanged;

                slider.ActivedChanged -= OnCutSliderActived;
                slider.MinLowerValueHandler -= GetCutMinLowerValue;
                slider.MaxHigherValueHandler -= GetCutMaxHigherValue;
                slider.PreviewXButtonClick -= OnRemoveCutSlider;
            }

            slider.LowerValueChanged -= SliderMoveLeft;
            slider.HigherValueChanged -= SliderMoveRight;
        }

        /// <summary>
        /// Resets the trim slider to initRange, or to 0..Maximum when none is given. Its
        /// value-change events stay switched off while the values are assigned, so StartTime and
        /// EndTime are set directly here rather than through OnTrim*ValueChanged. The slider is
        /// then re-wired, shown and appended to _previewSliders.
        /// </summary>
        private void InitTrimSlider(Tuple<double, double> initRange = null)
        {
            ClearSliderEvents(TrimSlider, false);
            TrimSlider.ClearValueChangedEvents();

            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(TrimSlider), null);
            Keyboard.ClearFocus();

            // Unlike cut sliders, the trim slider's bounds are copied once rather than bound to
            // Minimum and Maximum.
            TrimSlider.MinDuration = _initPreviewSliderInfo.minTrimDuration;
            TrimSlider.MinLowerValue = Minimum;
            TrimSlider.MaxHigherValue = Maximum;

            var startTime = 0.0;
            var endTime = Maximum;

            if(initRange != null)
            {
                startTime = initRange.Item1;
                endTime = initRange.Item2;
            }

            EndTime = endTime;
            StartTime = startTime;

            // Widening to the full range first means each assignment below moves an edge inward
            // from an extreme. For example, going from 5..8 to 2..4 passes through
            // Minimum..Maximum, then lower 2, then higher 4, and lower never rises above higher
            // along the way.
            TrimSlider.LowerValue = Minimum;
            TrimSlider.HigherValue = Maximum;

            TrimSlider.LowerValue = startTime;
            TrimSlider.HigherValue = endTime;

            var nameBinding = new Binding(nameof(TrimName)) { Source = this, Mode = BindingMode.OneWay };
            TrimSlider.SetBinding(PreviewRangeSlider.PreviewNameProperty, nameBinding);

            // Value-change events come back only after the final values are in place, and the
            // handlers are wired just after.
            TrimSlider.InitValueChangedEvents();

            InitSliderEvents(TrimSlider, false);

            TrimSlider.Visibility = Visibility.Visible;

            _previewSliders.Add(TrimSlider);
        }

        /// <summary>
        /// Adds a cut that fills a whole free gap of the trim range, chosen next to the active cut
        /// when there is one, and focuses its lower thumb. Returns false when the trim range is
        /// empty, a single cut covers it, no gap exists, or creation failed. It raises neither
        /// visibility event itself.
        /// </summary>
        public bool AddCutSlider()
        {
            var emptyRange = GetCutAvaiableSpaceFromActivedSlider();
            if(emptyRange == null)
            {
                return false;
            }

            var cutSlider = AddCutSlider(emptyRange.Item1, emptyRange.Item2, true);

            if(cutSlider != null)
            {
                return true;                
            }

            return false;
        }

        /// <summary>
        /// Recreates cut sliders from cutRanges. When none are given and addInitCutSlider is set,
        /// it makes one cut spanning 0..Maximum, which counts as the init state only if the trim
        /// range is also 0..Maximum. With ranges given, the result reports that ranges were
        /// supplied, not how many sliders were created.
        /// </summary>
        private bool AddInitCutSlider(List<Tuple<double, double>> cutRanges = null)
        {
            // Dispatcher.Invoke runs the delegate on the UI thread and waits for it, so the grid
            // is empty before any slider is added.
            Dispatcher.Invoke(() => CutSliderGrid.Children.Clear());
            var slidersAdded = false;

            if (cutRanges != null && cutRanges.Count > 0)
            {
                foreach(var cutRange in cutRanges)
                {
                    AddCutSlider(cutRange.Item1, cutRange.Item2, false);
                }

                slidersAdded = true;
            }
            else if(_initPreviewSliderInfo != null)
            {
                if(_initPreviewSliderInfo.addInitCutSlider)
                {
                    var lowerTime = 0.0;
                    var higherTime = Maximum;
                    var cutSlider = AddCutSlider(lowerTime, higherTime, false);
                    if(cutSlider != null)
                    {
                        slidersAdded = true;
                    }
                }
            }

            return slidersAdded;
        }

        /// <summary>
        /// Builds one cut slider inside Dispatcher.Invoke, which waits for completion, so cutSlider
        /// is assigned before it is returned. Minimum, Maximum, SmallChange, LargeChange and
        /// CutName are bound one-way from this control. On any exception the stack trace goes to
        /// errorLogAction when set, a partly added slider is taken out of the grid and the list,
        /// and null is returned.
        /// </summary>
        private PreviewRangeSlider AddCutSlider(double lowerValue, double higherValue, bool forcusAfterAdd)
        {
            PreviewRangeSlider cutSlider = null;
            
            Dispatcher.Invoke(() =>
            {
                try
                {
                    cutSlider = new PreviewRangeSlider()
                    {
                        ActivedColor = PreviewRangeSlider.DefaultActivedCutColor,
                        ThumbType = THUMB_TYPE.TRIANGLE_UP,

                        LowerValue = lowerValue,
                        HigherValue = higherValue,
                        FocusLowerThumbAfterCreate = forcusAfterAdd,
                        MinDuration = _initPreviewSliderInfo.minCutDuration,
                        IsShowCloseButton = true
                    };

                    var minBinding = new Binding(nameof(Minimum)) { Source = this, Mode = BindingMode.OneWay };
                    var maxBinding = new Binding(nameof(Maximum)) { Source = this, Mode = BindingMode.OneWay };
                    var smallChangeBinding = new Binding(nameof(SmallChange)) { Source = this, Mode = BindingMode.OneWay };
                    var largeChangeBinding = new Binding(nameof(LargeChange)) { Source = this, Mode = BindingMode.OneWay };
                    var nameBinding = new Binding(nameof(CutName)) { Source = this, Mode = BindingMode.OneWay };

                    cutSlider.SetBinding(PreviewRangeSlider.MinimumProperty, minBinding);
                    cutSlider.SetBinding(PreviewRangeSlider.MaximumProperty, maxBinding);
                    cutSlider.SetBinding(PreviewRangeSlider.SmallChangeProperty, smallChangeBinding);
                    cutSlider.SetBinding(PreviewRangeSlider.LargeChangeProperty, largeChangeBinding);
                    cutSlider.SetBinding(PreviewRangeSlider.PreviewNameProperty, nameBinding);

                    // Appending makes the new cut the last grid child, so it draws above earlier
                    // cuts it overlaps.
                    CutSliderGrid.Children.Add(cutSlider);
                    _previewSliders.Add(cutSlider);

                    InitSliderEvents(cutSlider, true);
                }
                catch(Exception exception)
                {
                    _initPreviewSliderInfo.errorLogAction?.Invoke("Error occur when add cut slider: " + exception.StackTrace);

                    if (cutSlider != null)
                    {
                        CutSliderGrid.Children.Remove(cutSlider);
                        _previewSliders.Remove(cutSlider);
                        cutSlider = null;
                    }
                }                
            });

            return cutSlider;
        }

        /// <summary>
        /// Re-raises a drag start as ScrubBegin without moving CurrentTime.
        /// </summary>
        public void Thumb_DragStarted(object sender, DragStartedEventArgs args)
        {
            RaiseEvent(ScrubBeginEvent, args);
        }

        /// <summary>
        /// Checks for the init-state cut before the drag moves EndTime, because afterwards the cut
        /// no longer matches. TrimHigherThumb_DragCompleted then stretches that cut to the new
        /// edge.
        /// </summary>
        public void TrimHigherThumb_DragStarted(object sender, DragStartedEventArgs args)
        {
            _followTrimCutSlider = IsCutSliderInInitState();
            _isTrimStartWithInitCutSlider = _followTrimCutSlider != null;

            CurrentTime = CurrentEndTime;
            RaiseEvent(ScrubBeginEvent, args);
        }

        /// <summary>
        /// Same capture as the higher-thumb handler, with CurrentTime moved to the lower edge.
        /// </summary>
        public void TrimLowerThumb_DragStarted(object sender, DragStartedEventArgs args)
        {
            _followTrimCutSlider = IsCutSliderInInitState();
            _isTrimStartWithInitCutSlider = _followTrimCutSlider != null;

            CurrentTime = CurrentStartTime;
            RaiseEvent(ScrubBeginEvent, args);
        }

        /// <summary>
        /// Moves the playhead to CurrentEndTime, the active slider's higher edge, before
        /// ScrubBegin.
        /// </summary>
        public void CutHigherThumb_DragStarted(object sender, DragStartedEventArgs args)
        {
            CurrentTime = CurrentEndTime;
            RaiseEvent(ScrubBeginEvent, args);
        }

        public void CutLowerThumb_DragStarted(object sender, DragStartedEventArgs args)
        {
            CurrentTime = CurrentStartTime;
            RaiseEvent(ScrubBeginEvent, args);
        }

        /// <summary>
        /// Only switches a display flag on CurrentThumb; Thumb_DragCompleted_UnForcusPreviewThumb
        /// switches it back on release.
        /// </summary>
        public void Thumb_DragStarted_ForcusPreviewThumb(object sender, DragStartedEventArgs args)
        {
            CurrentThumb.IsThumbDisplayAsFocused = true;
        }

        /// <summary>
        /// Checks whether the released cut now reaches outside the trim range; for example, trim
        /// 2..8 and a cut dragged to 1..4 exceeds it. The popup is then raised with a count of 1.
        /// True removes the cut from both grid and list and raises UpdateApplyTime. False restores
        /// the lower value the drag started from. ScrubEnd follows in every case.
        /// </summary>
        public void CutLowerThumb_DragCompleted(object sender, DragCompletedEventArgs args)
        {
            if (sender is PreviewRangeSlider curSlider)
            {
                // Always false while the lone init-state cut exists, so that cut never triggers
                // the popup.
                var exceedLimit = IsSliderExceedLimit(curSlider);
                if (exceedLimit)
                {
                    var popupArgs = new IntBooleanEventArgs(BreakCutRulePopupEvent, 1);
                    RaiseIntBooleanEvent(popupArgs);

                    if (popupArgs.ReturnValue)
                    {
                        CutSliderGrid.Children.Remove(curSlider);
                        _previewSliders.Remove(curSlider);

                        RaiseEvent(UpdateApplyTimeEvent);
                    }
                    else
                    {
                        curSlider.LowerValue = curSlider.DragStartedLowerValue;
                    }
                }
            }

            RaiseEvent(ScrubEndEvent, args);
        }

        /// <summary>
        /// Same flow as CutLowerThumb_DragCompleted, but an answer of false restores the higher
        /// value the drag started from.
        /// </summary>
        public void CutHigherThumb_DragCompleted(object sender, DragCompletedEventArgs args)
        {
            if (sender is PreviewRangeSlider curSlider)
            {
                var exceedLimit = IsSliderExceedLimit(curSlider);
                if (exceedLimit)
                {
                    var popupArgs = new IntBooleanEventArgs(BreakCutRulePopupEvent, 1);
                    RaiseIntBooleanEvent(popupArgs);

                    if (popupArgs.ReturnValue)
                    {
                        CutSliderGrid.Children.Remove(curSlider);
                        _previewSliders.Remove(curSlider);

                        RaiseEvent(UpdateApplyTimeEvent);
                    }
                    else
                    {
                        curSlider.HigherValue = curSlider.DragStartedHigherValue;
                    }
                }
            }

            RaiseEvent(ScrubEndEvent, args);
        }

        /// <summary>
        /// First moves the followed init-state cut's lower edge to the new StartTime, so it still
        /// matches the trim range and nothing is flagged. Otherwise every cut partly outside the
        /// trim range is collected and one popup reports their count. For example, trim 0..10 with
        /// cuts 1..3 and 6..9, dragged to 2..10, flags 1..3 only. True deletes them all; false
        /// restores the trim's lower value.
        /// </summary>
        public void TrimLowerThumb_DragCompleted(object sender, DragCompletedEventArgs args)
        {
            if (sender is PreviewRangeSlider curSlider)
            {
                if(_followTrimCutSlider != null)
                {
                    _followTrimCutSlider.LowerValue = StartTime;
                }

                var sliders = GetSlidersExceedLimit();

                if (sliders != null && sliders.Count > 0)
                {
                    var popupArgs = new IntBooleanEventArgs(BreakCutRulePopupEvent, sliders.Count);
                    RaiseIntBooleanEvent(popupArgs);

                    if (popupArgs.ReturnValue)
                    {
                        foreach (var slider in sliders)
                        {
                            CutSliderGrid.Children.Remove(slider);
                            _previewSliders.Remove(slider);
                        }
                        RaiseEvent(UpdateApplyTimeEvent);
                    }
                    else
                    {
                        curSlider.LowerValue = curSlider.DragStartedLowerValue;
                    }
                }

                // The init-state flag only spans the drag, so it is cleared once the drag
                // completes, whatever the answer.
                _isTrimStartWithInitCutSlider = false;
            }

            RaiseEvent(ScrubEndEvent, args);
        }

        /// <summary>
        /// Higher-edge counterpart of TrimLowerThumb_DragCompleted. The followed cut takes EndTime,
        /// and an answer of false restores the trim's higher value.
        /// </summary>
        public void TrimHigherThumb_DragCompleted(object sender, DragCompletedEventArgs args)
        {
            if (sender is PreviewRangeSlider curSlider)
            {
                if (_followTrimCutSlider != null)
                {
                    _followTrimCutSlider.HigherValue = EndTime;
                }

                var sliders = GetSlidersExceedLimit();

                if (sliders != null && sliders.Count > 0)
                {
                    var popupArgs = new IntBooleanEventArgs(BreakCutRulePopupEvent, sliders.Count);
                    RaiseIntBooleanEvent(popupArgs);

                    if (popupArgs.ReturnValue)
                    {
                        foreach (var slider in sliders)
                        {
                            CutSliderGrid.Children.Remove(slider);
                            _previewSliders.Remove(slider);
                        }

                        RaiseEvent(UpdateApplyTimeEvent);
                    }
                    else
                    {
                        curSlider.HigherValue = curSlider.DragStartedHigherValue;
                    }
                }

                _isTrimStartWithInitCutSlider = false;
            }

            RaiseEvent(ScrubEndEvent, args);
        }

        public void PreviewThumb_DragCompleted(object sender, DragCompletedEventArgs args)
        {
            RaiseEvent(ScrubEndEvent, args);
        }

        /// <summary>
        /// Recomputes both visibility flags after each thumb release on a wired slider.
        /// </summary>
        public void Thumb_DragCompleted_SetAddCutSliderVisible(object sender, DragCompletedEventArgs args)
        {
            RaiseBooleanEvent(SetAddCutSliderVisibleEvent, IsCutSliderActivedAndCanAdd());
            RaiseBooleanEvent(SetRemoveAllEditsVisibleEvent, !IsInInitState());
        }

        public void Thumb_DragCompleted_UnForcusPreviewThumb(object sender, DragCompletedEventArgs args)
        {
            CurrentThumb.IsThumbDisplayAsFocused = false;
        }

        /// <summary>
        /// Forwards drag deltas from the preview thumb unchanged as PreviewScrubUpdate.
        /// </summary>
        public void PreviewThumb_DragDelta(object sender, DragDeltaEventArgs args)
        {
            RaiseEvent(PreviewScrubUpdateEvent, args);
        }

        public void PreviewThumb_Seek(object sender, MouseButtonEventArgs args)
        {
            RaiseEvent(PreviewScrubSeekEvent, args);
        }

        /// <summary>
        /// Activation of the trim slider takes the trim branch of ProcessActivedSlider, which
        /// clears the sub-selection ranges on CurrentThumb.
        /// </summary>
        private void OnTrimSliderActived(object sender, RoutedEventArgs e)
        {
            ProcessActivedSlider(true);
        }

        private void OnCutSliderActived(object sender, RoutedEventArgs e)
        {
            ProcessActivedSlider(false);
        }

        /// <summary>
        /// The four value handlers differ only in the edge they follow and in the trim flag. The
        /// flag decides whether StartTime or EndTime follow as well as the Current* properties.
        /// </summary>
        private void OnTrimLowerValueChanged(object sender, RoutedEventArgs e)
        {
            ProcessLowerValueChanged(sender, true);
        }

        private void OnCutLowerValueChanged(object sender, RoutedEventArgs e)
        {
            ProcessLowerValueChanged(sender, false);
        }

        private void OnTrimHigherValueChanged(object sender, RoutedEventArgs e)
        {
            ProcessHigherValueChanged(sender, true);
        }

        private void OnCutHigherValueChanged(object sender, RoutedEventArgs e)
        {
            ProcessHigherValueChanged(sender, false);
        }

        private void SliderMoveLeft(object sender, RoutedEventArgs e)
        {
            RaiseEvent(PreviewMoveLeftEvent);
        }

        private void SliderMoveRight(object sender, RoutedEventArgs e)
        {
            RaiseEvent(PreviewMoveRightEvent);
        }

        /// <summary>
        /// Close-button path for a cut. The cut is removed from both grid and list only on a true
        /// answer, and the visibility events are not raised here.
        /// </summary>
        private void OnRemoveCutSlider(object sender, RoutedEventArgs e)
        {
            if (sender is PreviewRangeSlider curSlider)
            {
                var popupArgs = new IntBooleanEventArgs(RemoveCutSliderPopupEvent, 1);
                RaiseIntBooleanEvent(popupArgs);

                if(popupArgs.ReturnValue)
                { 
                    CutSliderGrid.Children.Remove(curSlider);                
                    _previewSliders.Remove(curSlider);

                    RaiseEvent(UpdateApplyTimeEvent);
                }
            }
        }

        /// <summary>
        /// Plain routed event with this control as source; used for events that carry no data.
        /// </summary>
        private void RaiseEvent(RoutedEvent evt)
        {
            var newEventArgs = new RoutedEventArgs(evt, this);
            RaiseEvent(newEventArgs);
        }

        private void RaiseBooleanEvent(RoutedEvent evt, bool value)
        {
            var evtArgs = new BooleanEventArgs(evt, value);
            RaiseEvent(evtArgs);
        }

        private void RaiseIntBooleanEvent(IntBooleanEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Copies the drag offsets into fresh args carrying the new RoutedEvent and this control as
        /// Source, leaving the incoming args untouched.
        /// </summary>
        private void RaiseEvent(RoutedEvent evt, DragDeltaEventArgs e)
        {
            var newEventArgs = new DragDeltaEventArgs(e.HorizontalChange, e.VerticalChange)
            {
                Source = this,
                RoutedEvent = evt
            };

            RaiseEvent(newEventArgs);
        }

        private void RaiseEvent(RoutedEvent evt, DragStartedEventArgs e)
        {
            var newEventArgs = new DragStartedEventArgs(e.HorizontalOffset, e.VerticalOffset)
            {
                Source = this,
                RoutedEvent = evt
            };

            RaiseEvent(newEventArgs);
        }

        private void RaiseEvent(RoutedEvent evt, DragCompletedEventArgs e)
        {
            var newEventArgs = new DragCompletedEventArgs(e.HorizontalChange, e.VerticalChange, e.Canceled)
            {
                Source = this,
                RoutedEvent = evt
            };

            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Copies only device, timestamp and changed button; unlike the drag copies, Source is not
        /// set here.
        /// </summary>
        private void RaiseEvent(RoutedEvent evt, MouseButtonEventArgs e)
        {
            var newEventArgs = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
            {
                RoutedEvent = evt
            };

            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Returns the first active slider in _previewSliders order, so if the trim slider and a
        /// cut are both active, the trim slider is returned.
        /// </summary>
        private PreviewRangeSlider GetActivedSlider()
        {
            foreach(var slider in _previewSliders)
            {
                if(slider.IsActived)
                {
                    return slider;
                }
            }

            return null;
        }

        /// <summary>
        /// Same walk, but skips the trim slider by reference.
        /// </summary>
        private PreviewRangeSlider GetActivedCutSlider()
        {
            foreach (var slider in _previewSliders)
            {
                if (slider.IsActived && slider != TrimSlider)
                {
                    return slider;
                }
            }

            return null;
        }

        /// <summary>
        /// Ranges of all inactive cuts in list order, unsorted; ProcessActivedSlider hands them to
        /// CurrentThumb as sub-selection ranges.
        /// </summary>
        private List<Tuple<double, double>> GetInActivedCutRanges()
        {
            var cutRanges = new List<Tuple<double, double>>();
            foreach (var slider in _previewSliders)
            {
                if(!slider.IsActived && slider != TrimSlider)
                {
                    cutRanges.Add(new Tuple<double, double>(slider.LowerValue, slider.HigherValue));
                }
            }

            return cutRanges;
        }

        /// <summary>
        /// Runs on each cut activation change, and for the trim slider through OnTrimSliderActived.
        /// The active slider's colour and edges become SelectionRangeColor and
        /// CurrentStartTime/CurrentEndTime. The branch taken depends on isTrimSlider, not on which
        /// slider is active. For a cut, the other cuts go to CurrentThumb and the active cut moves
        /// to the top of the grid. With nothing active the colour turns transparent.
        /// </summary>
        private void ProcessActivedSlider(bool isTrimSlider)
        {
            RaiseBooleanEvent(SetAddCutSliderVisibleEvent, IsCutSliderActivedAndCanAdd());

            var curSlider = GetActivedSlider();
            if (curSlider != null)
            {
                SelectionRangeColor = curSlider.CurrentActivedColor;

                CurrentEndTime = curSlider.HigherValue;
                CurrentStartTime = curSlider.LowerValue;

                if (!isTrimSlider)
                {
                    var inactivedCutRanges = GetInActivedCutRanges();
                    CurrentThumb.InitSubSelectionRanges(inactivedCutRanges);

                    Dispatcher.Invoke(() =>
                    {
                        // Moving the slider to the last child puts it above overlapping cuts in
                        // the grid. The check skips sliders that are not children or already last.
                        // Only grid order changes; _previewSliders keeps creation order.
                        var index = CutSliderGrid.Children.IndexOf(curSlider);
                        if(index != -1 && index != CutSliderGrid.Children.Count - 1)
                        {
                            CutSliderGrid.Children.RemoveAt(index);
                            CutSliderGrid.Children.Add(curSlider);
                        }
                    });
                }
                else
                {
                    CurrentThumb.ClearSubSelectionRanges();
                }
            }
            else
            {
                SelectionRangeColor = Brushes.Transparent;
                CurrentThumb.ClearSubSelectionRanges();
            }
        }

        /// <summary>
        /// Lowest value allowed for the cut's lower thumb: the largest HigherValue among other cuts
        /// that end at or before its current lower value, or Minimum if none do. With cuts 1..3 and
        /// 5..6, a cut at 7..9 gets 6 and one at 4..4.5 gets 3. The trim range plays no part here;
        /// leaving it is handled when the drag completes.
        /// </summary>
        private double GetCutMinLowerValue(PreviewRangeSlider cutSlider)
        {
            var min = Minimum;
            var lowerValue = cutSlider.LowerValue;
            
            var cutSliders = GetCutSliders();

            foreach (var slider in cutSliders)
            {
                if (slider != cutSlider && slider.HigherValue <= lowerValue && slider.HigherValue > min)
                {
                    min = slider.HigherValue;
                }
            }

            return min;
        }

        /// <summary>
        /// Highest value allowed for the higher thumb: the smallest LowerValue among other cuts
        /// starting at or after its current higher value, or Maximum. With Maximum 10 and cuts 2..3
        /// and 5..6, a cut at 0..1 gets 2.
        /// </summary>
        private double GetCutMaxHigherValue(PreviewRangeSlider cutSlider)
        {
            var max = Maximum;
            var higherValue = cutSlider.HigherValue;

            var cutSliders = GetCutSliders();

            foreach (var slider in cutSliders)
            {
                if (slider != cutSlider && slider.LowerValue >= higherValue && slider.LowerValue < max)
                {
                    max = slider.LowerValue;
                }
            }

            return max;
        }

        /// <summary>
        /// Only an active slider updates the Current* properties. For the trim slider, StartTime
        /// follows as well, which is the value IsCutSliderInInitState compares against.
        /// </summary>
        private void ProcessLowerValueChanged(object sender, bool isTrimSlider)
        {
            if (sender is PreviewRangeSlider newSlider)
            {
                if (newSlider.IsActived)
                {
                    if (isTrimSlider)
                    {
                        StartTime = newSlider.LowerValue;
                    }

                    CurrentStartTime = newSlider.LowerValue;
                }
            }
        }

        private void ProcessHigherValueChanged(object sender, bool isTrimSlider)
        {
            if (sender is PreviewRangeSlider newSlider)
            {
                if (newSlider.IsActived)
                {
                    if (isTrimSlider)
                    {
                        EndTime = newSlider.HigherValue;
                    }

                    CurrentEndTime = newSlider.HigherValue;
                }
            }
        }

        /// <summary>
        /// Reads the grid's children rather than _previewSliders, so the trim slider is never
        /// included and the order follows grid order, not creation order.
        /// </summary>
        private List<PreviewRangeSlider> GetCutSliders()
        {
            var list = new List<PreviewRangeSlider>();

            foreach(var child in CutSliderGrid.Children)
            {
                if(child is PreviewRangeSlider slider)
                {
                    list.Add(slider);
                }
            }

            return list;
        }

        /// <summary>
        /// Builds (lower, higher) pairs. They are sorted ascending by start, or descending by end
        /// when sortEndTimeDesc is set, or left in input order when sorting is off. Null or empty
        /// input returns an empty list rather than null.
        /// </summary>
        private List<Tuple<double, double>> GetSlidersTime(List<PreviewRangeSlider> sliders, bool sorting, bool sortEndTimeDesc = false)
        {
            var timePairs = new List<Tuple<double, double>>();
            if (sliders == null || sliders.Count == 0)
            {
                return timePairs;
            }

            timePairs = sliders.Select(o => new Tuple<double, double>(o.LowerValue, o.HigherValue)).ToList();

            if(sorting)
            {
                if (sortEndTimeDesc)
                {
                    timePairs = timePairs.OrderByDescending(o => o.Item2).ToList();
                }
                else
                {
                    timePairs = timePairs.OrderBy(o => o.Item1).ToList();
                }
            }

            return timePairs;
        }

        /// <summary>
        /// Cut ranges that actually remove time. Each is clipped to the trim range and dropped if
        /// nothing remains, then merged with the previous one when they touch or overlap. Sorting
        /// by start first means a new pair can only overlap the last merged one, so one pass is
        /// enough. For example, trim 2..10 with cuts 1..4, 3..5 and 7..12 gives 2..5 and 7..10. The
        /// result is empty in the init state, during an init-state trim drag, and when the trim
        /// range is empty.
        /// </summary>
        private List<Tuple<double, double>> GetCorrectCutSlidersTime()
        {
            var timePairs = new List<Tuple<double, double>>();
            if (IsCutSliderInInitState() != null || _isTrimStartWithInitCutSlider)
            {
                return timePairs;
            }

            var lowerTime = TrimSlider.LowerValue;
            var higherTime = TrimSlider.HigherValue;
            if(lowerTime >= higherTime)
            {
                return timePairs;
            }

            var sliders = GetCutSliders();
            var timePairsRaw = GetSlidersTime(sliders, true);

            // Every branch advances i itself; the loop header has no increment.
            for (var i = 0; i < timePairsRaw.Count;)
            {
                var timePairCorrect = GetCorrectTimePair(timePairsRaw[i], lowerTime, higherTime);
                if (timePairCorrect == null)
                {
                    ++i;
                    continue;
                }

                if(timePairs.Count == 0)
                {
                    timePairs.Add(timePairCorrect);
                    ++i;
                    continue;
                }

                var lastTime = timePairs.Last();
                var lastStartTime = lastTime.Item1;
                var lastEndTime = lastTime.Item2;

                var curStartTime = timePairCorrect.Item1;
                var curEndTime = timePairCorrect.Item2;

                // Touching pairs, where start equals the last end, merge too. A pair ending inside
                // the last one is absorbed without change.
                if(curStartTime <= lastEndTime)
                {
                    if(curEndTime > lastEndTime)
                    {
                        var timePairNew = new Tuple<double, double>(lastStartTime, curEndTime);
                        timePairs[timePairs.Count - 1] = timePairNew;
                    }

                    ++i;
                }
                else
                {
                    timePairs.Add(new Tuple<double, double>(curStartTime, curEndTime));
                    ++i;
                }
            }

            return timePairs;
        }

        /// <summary>
        /// Clips a pair to minTime..maxTime and returns null if the result is empty or inverted.
        /// For example, 1..4 clipped to 2..10 gives 2..4, while 0..1 becomes 2..1 and yields null.
        /// </summary>
        private Tuple<double, double> GetCorrectTimePair(Tuple<double, double> pair, double minTime, double maxTime)
        {
            var time1 = pair.Item1;
            var time2 = pair.Item2;

            if(time1 < minTime)
            {
                time1 = minTime;
            }

            if(time2 > maxTime)
            {
                time2 = maxTime;
            }

            if(time1 >= time2)
            {
                return null;
            }

            return new Tuple<double, double>(time1, time2);
        }

        /// <summary>
        /// Returns the first stretch of the trim range, scanning from its start, that no cut
        /// covers. With no cuts it returns the whole trim range. It returns null when the trim
        /// range is empty, a single cut spans it, or no gap remains. For example, with trim 0..10,
        /// cuts 2..4 and 3..6 give 0..2, while cuts 0..4 and 4..10 give null.
        /// </summary>
        private Tuple<double, double> GetCutAvaiableSpaceFromAny()
        {
            var lowerTime = TrimSlider.LowerValue;
            var higherTime = TrimSlider.HigherValue;

            if (lowerTime >= higherTime)
            {
                return null;
            }

            var sliders = GetCutSliders();
            if(sliders.Count == 0)
            {
                return new Tuple<double, double>(lowerTime, higherTime);
            }

            var timePairs = GetSlidersTime(sliders, true);
            if(timePairs == null || timePairs.Count == 0)
            {
                return null;
            }

            // A single cut that spans the whole trim range leaves no room, so this is checked
            // before the gap scan.
            foreach (var pair in timePairs)
            {
                if(pair.Item1 <= lowerTime && pair.Item2 >= higherTime)
                {
                    return null;
                }
            }

            var curTime = lowerTime;
            foreach (var pair in timePairs)
            {
                if(pair.Item1 > curTime)
                {
                    return new Tuple<double, double>(
                        curTime, 
                        pair.Item1);
                }

                curTime = pair.Item2;
            }

            if(curTime < higherTime)
            {
                return new Tuple<double, double>(curTime, higherTime);
            }

            return null;
        }

        /// <summary>
        /// Same preconditions as GetCutAvaiableSpaceFromAny, but it searches beside the active cut.
        /// If CurrentTime is at or before the cut's midpoint, it looks left of the cut first, then
        /// right; otherwise right first, then left. For example, with trim 0..10 and one active cut
        /// 4..6, CurrentTime 4 gives 0..4 and CurrentTime 6 gives 6..10. Without an active cut it
        /// falls back to the first gap from the left.
        /// </summary>
        private Tuple<double, double> GetCutAvaiableSpaceFromActivedSlider()
        {
            var lowerTime = TrimSlider.LowerValue;
            var higherTime = TrimSlider.HigherValue;

            if (lowerTime >= higherTime)
            {
                return null;
            }

            var sliders = GetCutSliders();

            if (sliders.Count == 0)
            {
                return new Tuple<double, double>(lowerTime, higherTime);
            }

            var timePairs = GetSlidersTime(sliders, true);
            if (timePairs == null || timePairs.Count == 0)
            {
                return null;
            }

            foreach (var pair in timePairs)
            {
                if (pair.Item1 <= lowerTime && pair.Item2 >= higherTime)
                {
                    return null;
                }
            }

            var curSlider = GetActivedCutSlider();

            if(curSlider == null)
            {
                return GetCutAvaiableSpaceFromAny();
            }

            // For a cut 4..6 this is 5, and a CurrentTime of exactly 5 searches the left side
            // first.
            var sliderMidTime = (curSlider.LowerValue + curSlider.HigherValue) / 2.0;

            Tuple<double, double> returnTimePair = null;
            if(CurrentTime <= sliderMidTime)
            {
                // The right-to-left search needs pairs ordered by end, descending, so it walks
                // toward lowerTime from the nearest cut.
                var sortedDescByEndTime = GetSlidersTime(sliders, true, true);
                returnTimePair = FindSpaceFromRightToLeft(lowerTime, curSlider.LowerValue, sortedDescByEndTime);
                if (returnTimePair == null)
                {
                    returnTimePair = FindSpaceFromLeftToRight(curSlider.HigherValue, higherTime, timePairs);
                }
            }
            else
            {
                returnTimePair = FindSpaceFromLeftToRight(curSlider.HigherValue, higherTime, timePairs);
                if (returnTimePair == null)
                {
                    var sortedDescByEndTime = GetSlidersTime(sliders, true, true);
                    returnTimePair = FindSpaceFromRightToLeft(lowerTime, curSlider.LowerValue, sortedDescByEndTime);
                }
            }

            return returnTimePair;
        }

        /// <summary>
        /// Walks pairs sorted by start and ignores those ending at or before leftTime. It returns
        /// the first uncovered stretch from leftTime onward, ending at maxTime if nothing blocks
        /// it, or null when coverage reaches maxTime. For example, leftTime 6, maxTime 10 and pairs
        /// 4..6 and 7..8 give 6..7.
        /// </summary>
        private Tuple<double, double> FindSpaceFromLeftToRight(double leftTime, double maxTime, List<Tuple<double, double>> times)
        {
            var curTime = leftTime;
            foreach (var timePair in times)
            {
                if (timePair.Item2 <= leftTime)
                {
                    continue;
                }

                if (timePair.Item1 > curTime)
                {
                    return new Tuple<double, double>(curTime, timePair.Item1);
                }

                curTime = timePair.Item2;
            }

            if (curTime < maxTime)
            {
                return new Tuple<double, double>(curTime, maxTime);
            }
            return null;
        }

        /// <summary>
        /// Mirror of FindSpaceFromLeftToRight over pairs sorted by end, descending. Pairs starting
        /// after rightTime are skipped. It returns the nearest uncovered stretch that ends at
        /// rightTime or below, floored at minTime. For example, minTime 0, rightTime 4 and pairs
        /// 4..6 and 1..2 give 2..4.
        /// </summary>
        private Tuple<double, double> FindSpaceFromRightToLeft(double minTime, double rightTime, List<Tuple<double, double>> times)
        {
            var curTime = rightTime;
            foreach(var timePair in times)
            {
                if(timePair.Item1 > rightTime)
                {
                    continue;
                }

                if(timePair.Item2 < curTime)
                {
                    return new Tuple<double, double>(timePair.Item2, curTime);
                }

                curTime = timePair.Item1;
            }

            if(curTime > minTime)
            {
                return new Tuple<double, double>(minTime, curTime);
            }
            return null;
        }

        private bool IsEmptyCutSliders()
        {
            var sliders = GetCutSliders();
            if(sliders == null || sliders.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only cut sliders in the grid are checked, so an active trim slider alone gives false.
        /// </summary>
        private bool IsCutSliderActived()
        {
            var sliders = GetCutSliders();
            foreach(var slider in sliders)
            {
                if(slider.IsActived)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when there are no cuts yet, or when a cut is active and some gap exists anywhere in
        /// the trim range. False when cuts exist but none is active. The gap test scans from the
        /// left and does not depend on which cut is active.
        /// </summary>
        private bool IsCutSliderActivedAndCanAdd()
        {
            var emptyCutSliders = IsEmptyCutSliders();
            if(emptyCutSliders)
            {
                return true;
            }

            var cutSliderActived = IsCutSliderActived();
            if(cutSliderActived)
            {
                var timePair = GetCutAvaiableSpaceFromAny();
                if (timePair == null)
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the only grid child when there is exactly one, it is a PreviewRangeSlider, and
        /// it spans exactly StartTime..EndTime; otherwise null. The comparison is exact
        /// floating-point equality, so the cut must hold the very values assigned to StartTime and
        /// EndTime. Most callers use the result only as a test.
        /// </summary>
        private PreviewRangeSlider IsCutSliderInInitState()
        {
            var cutSlider = CutSliderGrid.Children.Count == 1 &&
                (CutSliderGrid.Children[0] as PreviewRangeSlider) != null &&
                (CutSliderGrid.Children[0] as PreviewRangeSlider).LowerValue == StartTime &&
                (CutSliderGrid.Children[0] as PreviewRangeSlider).HigherValue == EndTime;

            return cutSlider ? (CutSliderGrid.Children[0] as PreviewRangeSlider) : null;
        }

        /// <summary>
        /// True when the slider reaches below the trim slider's lower value or above its higher
        /// value; touching either edge is allowed.
        /// </summary>
        private bool IsSliderExceedLimit(PreviewRangeSlider slider)
        {
            if(IsCutSliderInInitState() != null)
            {
                return false;
            }

            var startTime = TrimSlider.LowerValue;
            var endTime = TrimSlider.HigherValue;

            if (slider.LowerValue < startTime || slider.HigherValue > endTime)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null rather than an empty list in the init state; both callers test for null and
        /// for a zero count.
        /// </summary>
        private List<PreviewRangeSlider> GetSlidersExceedLimit()
        {
            if (IsCutSliderInInitState() != null)
            {
                return null;
            }

            var sliders = new List<PreviewRangeSlider>();
            var startTime = TrimSlider.LowerValue;
            var endTime = TrimSlider.HigherValue;

            var cutSliders = GetCutSliders();

            foreach (var cutSlider in cutSliders)
            {
                if (cutSlider.LowerValue < startTime || cutSlider.HigherValue > endTime)
                {
                    sliders.Add(cutSlider);
                }
            }

            return sliders;
        }

        /// <summary>
        /// Same result as the overload below, without the cut list.
        /// </summary>
        public double GetApplyDurationSeconds()
        {
            return GetApplyDurationSeconds(out _);
        }

        /// <summary>
        /// Trim length minus the merged, clipped cut lengths, so overlapping cuts count once. For
        /// example, trim 2..10 with merged cuts 2..5 and 7..10 gives 8 − 3 − 3 = 2. In the init
        /// state the cut list is empty and the whole trim length is returned. The merged list is
        /// also handed back through cutTimePairs.
        /// </summary>
        public double GetApplyDurationSeconds(out List<Tuple<double, double>> cutTimePairs)
        {
            cutTimePairs = GetCorrectCutSlidersTime();
            var totalDuration = TrimSlider.HigherValue - TrimSlider.LowerValue;

            foreach(var pair in cutTimePairs)
            {
                totalDuration -= (pair.Item2 - pair.Item1);
            }

            return totalDuration;
        }

        /// <summary>
        /// Tests time against the merged cut ranges, start inclusive and end exclusive. With a
        /// merged cut 2..5, time 2 is inside and returns that pair, while time 5 is outside. The
        /// returned pair is a new tuple.
        /// </summary>
        public bool IsInsideCutRange(double time, out Tuple<double, double> cutTimePair)
        {
            if (IsCutSliderInInitState() != null)
            {
                cutTimePair = null;
                return false;
            }

            var cutTimePairs = GetCorrectCutSlidersTime();

            foreach(var pair in cutTimePairs)
            {
                if(time >= pair.Item1 && time < pair.Item2)
                {
                    cutTimePair = new Tuple<double, double>(pair.Item1, pair.Item2);
                    return true;
                }
            }

            cutTimePair = null;
            return false;
        }

        /// <summary>
        /// In the init state this is the full StartTime..EndTime. Otherwise it is the first
        /// uncovered gap from the trim start, or null when none remains.
        /// </summary>
        public Tuple<double, double> GetAvaiableRange()
        {
            if(IsCutSliderInInitState() != null)
            {
                return new Tuple<double, double>(StartTime, EndTime);
            }

            var timePairs = GetCutAvaiableSpaceFromAny();
            return timePairs;
        }

        public Tuple<double, double> GetTrimRange()
        {
            var trimRange = new Tuple<double, double>(TrimSlider.LowerValue, TrimSlider.HigherValue);
            return trimRange;
        }

        /// <summary>
        /// Raw cut values, unclipped and unmerged, in grid child order; that order changes as
        /// activated cuts move to the end.
        /// </summary>
        public List<Tuple<double, double>> GetCutRanges()
        {
            var cutSliders = GetCutSliders();
            var timePairsRaw = GetSlidersTime(cutSliders, false);

            return timePairsRaw;
        }

        /// <summary>
        /// True when the trim slider spans exactly 0..Maximum and the lone cut is in its init
        /// state. It drives SetRemoveAllEditsVisible.
        /// </summary>
        public bool IsInInitState()
        {
            if(TrimSlider.LowerValue == 0 &&
                TrimSlider.HigherValue == Maximum &&
                IsCutSliderInInitState() != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts StartTime and EndTime on the full range and drops the stored settings, so
        /// InitPreviewSliders(null) rebuilds from a default instance with no cut ranges. Init
        /// already raises both visibility events, and this raises them once more afterwards.
        /// </summary>
        public void ResetToDefaultState()
        {
            StartTime = 0;
            EndTime = Maximum;

            _initPreviewSliderInfo = null;
            InitPreviewSliders(null);

            RaiseBooleanEvent(SetAddCutSliderVisibleEvent, IsCutSliderActivedAndCanAdd());
            RaiseBooleanEvent(SetRemoveAllEditsVisibleEvent, !IsInInitState());
        }

        /// <summary>
        /// Unlike IsInInitState, this ignores the trim range and also stays true during a trim drag
        /// that began in the init state.
        /// </summary>
        public bool IsCutInInitState()
        {
            if(IsCutSliderInInitState() != null || _isTrimStartWithInitCutSlider)
            {
                return true;
            }
            return false;
        }
    }
}
