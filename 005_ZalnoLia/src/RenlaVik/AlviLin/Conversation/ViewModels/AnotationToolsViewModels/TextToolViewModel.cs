/*
 * Text annotation tool. Once activated on a canvas control, it turns presses on the canvas into
 * creating and finishing text elements, and double clicks on existing text elements into editing
 * them. Presses alternate through _isFirstTimeClicked. The first press creates a text element at
 * the press point and hands it to the canvas. The next press disables that element, removes it if
 * blank, and commits any pending edit as a text edit action. Size and color changes are pushed
 * into the canvas default drawing attributes, and deactivation removes empty text elements and
 * detaches the handlers.
 */
using RenlaVik.AlviLin.Conversation.Utils;
using RenlaVik.AlviLin.Infrastructure.Annotation;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels
{
    public class TextToolViewModel : TestAnn.Common.ObservableObject, IAnotationCanvasTool
    {
        private ColorSelectorViewModel _colorSelector = null;
        private readonly ObservableCollection<double> _avalibleSizes = new ObservableCollection<double>();
        private double _selectedSize;
        IAnotationCanvasControl _anotationCanvasControl;
        private TextElementViewModel _currentTextElement;
        private TextElementViewModel _editingElement;
        private string _textBeforeEditing;
        private bool _isFirstTimeClicked;
        private bool _isTouchStarted = false;
        private Cursor _cursor = null;

        public ColorSelectorViewModel ColorSelector { get { return _colorSelector; } }
        public ObservableCollection<double> AvalibleSizes { get { return _avalibleSizes; } }

        /// <summary>
        /// Ignores an unchanged value and any value of 0.1 or less. An accepted size is also stored
        /// in the static PrevSelectedSize and, while a canvas is active, in its default drawing
        /// height.
        /// </summary>
        public double SelectedSize
        {
            get { return _selectedSize; }
            set
            {
                if (value == _selectedSize || value <= 0.1) return;

                RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels.TextToolViewModel.PrevSelectedSize = value;

                if (_anotationCanvasControl != null)
                {
                    _anotationCanvasControl.DefaultDrawingAttributes.Height = value;
                }
                SetProperty(ref _selectedSize, value, "SelectedSize");
            }
        }

        /// <summary>
        /// Offers sizes 12, 18 and 24, with 12 selected; setting the field directly skips the
        /// setter, so PrevSelectedSize and the canvas are not touched.
        /// </summary>
        public TextToolViewModel()
        {
            _colorSelector = ColorSelectorViewModel.Instance;
            _selectedSize = 12;
            _avalibleSizes.Add(_selectedSize);
            _avalibleSizes.Add(18);
            _avalibleSizes.Add(24);

        }

        /// <summary>
        /// Each call subscribes the handlers again, so two calls without DeactivateTool between
        /// them run every handler twice; Initialize calls Cleanup first to avoid that.
        /// </summary>
        public void ActivateTool(IAnotationCanvasControl anotationCanvasControl)
        {
            _anotationCanvasControl = anotationCanvasControl;

            _anotationCanvasControl.MouseDown += AnotationCanvasControl_MouseDown;

            _anotationCanvasControl.TouchDown += AnotationCanvasControl_TouchDown;

            _anotationCanvasControl.TouchUp += AnotationCanvasControl_TouchUp;
            _anotationCanvasControl.ElementMouseDoubleClick += AnotationCanvasControl_MouseDoubleClick;
            _anotationCanvasControl.Cursor = _cursor;
            _anotationCanvasControl.EditingMode = EditingMode.Text;
            _anotationCanvasControl.DefaultDrawingAttributes.StylusTip = StylusTip.Rectangle;
            _anotationCanvasControl.DefaultDrawingAttributes.Width = 2.0;
            _anotationCanvasControl.DefaultDrawingAttributes.Height = SelectedSize;
        }

        public void DeactivateTool()
        {
            if (_anotationCanvasControl != null)
            {
                // Must run before the control reference is cleared, because it reads the control's
                // Elements.
                CheckForEmptyItems();
                // Resets the toggle so the first press after reactivation creates a new element.
                _isFirstTimeClicked = false;
                if (_currentTextElement != null)
                {
                    _currentTextElement.IsEnabled = false;
                }
                _anotationCanvasControl.MouseDown -= AnotationCanvasControl_MouseDown;
                _anotationCanvasControl.TouchDown -= AnotationCanvasControl_TouchDown;
                _anotationCanvasControl.TouchUp -= AnotationCanvasControl_TouchUp;
                _anotationCanvasControl.ElementMouseDoubleClick -= AnotationCanvasControl_MouseDoubleClick;
                _anotationCanvasControl.Cursor = null;
                _anotationCanvasControl.EditingMode = EditingMode.None;
                _anotationCanvasControl = null;
            }
        }

        public void OnDisappearing()
        {
            Cleanup();
        }


        public virtual void SubscribeSelf()
        {
            _colorSelector.PropertyChanged += ColorSelector_PropertyChanged;
        }

        public virtual void UnsubscribeSelf()
        {
            _colorSelector.PropertyChanged -= ColorSelector_PropertyChanged;
        }

        /// <summary>
        /// Static, so it keeps the last accepted size across every instance of the tool.
        /// </summary>
        public static double PrevSelectedSize = 0;

        private void Activate()
        {
            Initialize();
        }

        /// <summary>
        /// Also works when the tool is inactive: DeactivateTool does nothing without a control, and
        /// removing a handler that was never added leaves the event unchanged.
        /// </summary>
        private void Cleanup()
        {
            DeactivateTool();
            UnsubscribeSelf();
        }

        private void Initialize()
        {
            // Start with a clean slate
            Cleanup();

            // Activate annotation tool
            AnotationCanvasViewModel anotationCanvas = AnotationCanvasViewModel.Instance;
            ActivateTool(anotationCanvas);

            // Subscribe to changed
            SubscribeSelf();
        }

        private void ColorSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedColor changes reach the canvas, and only while a control is active.
            if (e.PropertyName == "SelectedColor")
            {
                if (_anotationCanvasControl != null)
                {
                    _anotationCanvasControl.DefaultDrawingAttributes.Color = _colorSelector.SelectedColor;
                }
            }
        }

        private void AnotationCanvasControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_anotationCanvasControl == null) return;
            // Skipped between touch down and touch up, so a mouse down raised for that same touch
            // does not toggle the state a second time.
            if (_isTouchStarted)
                return;
            Point point = e.GetPosition(sender as IInputElement);
            DownOnText(point);
        }

        private void AnotationCanvasControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (_anotationCanvasControl == null) return;
            if (sender is UIElement)
            {
                UIElement uiElement = sender as UIElement;
                // Capturing the touch device sends the matching TouchUp to this element even if
                // the finger leaves it.
                uiElement.CaptureTouch(e.TouchDevice);
            }

            Point point = e.GetTouchPoint(sender as IInputElement).Position;
            DownOnText(point);
            _isTouchStarted = true;
        }
        private void DownOnText(Point point)
        {
            // First press: creates a text element 140 wide at the point with the current size and
            // color, and passes it to RunAction with true.
            if (!_isFirstTimeClicked)
            {
                _isFirstTimeClicked = true;
                _currentTextElement = new TextElementViewModel(point, SelectedSize, ColorSelector.SelectedColor);
                _currentTextElement.Width = 140;
                _anotationCanvasControl.RunAction(_currentTextElement, true);
            }
            else
            {
                // Second press: ends input on that element and drops it from Elements if its text
                // is null, empty or whitespace.
                _isFirstTimeClicked = false;
                _currentTextElement.IsEnabled = false;
                if (string.IsNullOrWhiteSpace(_currentTextElement.Text) &&
                       _anotationCanvasControl.Elements.Contains(_currentTextElement))
                {
                    _anotationCanvasControl.Elements.Remove(_currentTextElement);
                }
                // An element opened by double click is committed here: a text edit action stores
                // the earlier text if it changed, and an emptied element is passed to RunAction
                // with false.
                if (_editingElement != null)
                {
                    _editingElement.IsEnabled = false;
                    if (_editingElement.Text != _textBeforeEditing)
                    {
                        _anotationCanvasControl.RunAction(new AnnotationActionTextEdit(_editingElement, _textBeforeEditing));
                    }

                    if (string.IsNullOrEmpty(_editingElement.Text))
                    {
                        _anotationCanvasControl.RunAction(_editingElement, false);
                    }
                    _editingElement = null;
                }
            }
        }
        private void AnotationCanvasControl_TouchUp(object sender, TouchEventArgs e)
        {
            if (sender is UIElement)
            {
                UIElement uiElement = sender as UIElement;
                uiElement.ReleaseTouchCapture(e.TouchDevice);
            }
            _isTouchStarted = false;
        }

        private void AnotationCanvasControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem listBoxItem &&
                    listBoxItem.DataContext is TextElementViewModel textElementViewModel)
            {

                // Sets the toggle so the next press takes the finishing branch of DownOnText for
                // the element opened here.
                _isFirstTimeClicked = true;

                // The element made by the last press is passed to RunAction with false if it is
                // still empty, and otherwise is only disabled.
                if (string.IsNullOrEmpty(_currentTextElement.Text))
                {
                    _anotationCanvasControl.RunAction(_currentTextElement, false);
                }
                else
                {
                    _currentTextElement.IsEnabled = false;
                }

                if (_editingElement != null)
                {
                    if (_editingElement.Text != _textBeforeEditing)
                    {
                        _anotationCanvasControl.RunAction(new AnnotationActionTextEdit(_editingElement, _textBeforeEditing));
                    }

                    if (string.IsNullOrEmpty(_editingElement.Text))
                    {
                        _anotationCanvasControl.RunAction(_editingElement, false);
                    }
                }

                // Enables the clicked element and saves its text; the next commit compares against
                // this text to decide whether to record a text edit.
                textElementViewModel.IsEnabled = true;
                _editingElement = textElementViewModel;
                _textBeforeEditing = textElementViewModel.Text;
            }
        }
        private void CheckForEmptyItems()
        {
            // Collects the empty text elements into a list first, because removing items from a
            // collection while enumerating it throws.
            List<AnnotationElementViewModel> elements =
                _anotationCanvasControl.Elements.Where(x =>
                x is TextElementViewModel textItem && string.IsNullOrEmpty(textItem.Text)).ToList();

            foreach (AnnotationElementViewModel element in elements)
            {
                _anotationCanvasControl.Elements.Remove(element);
            }
        }
    }
}
