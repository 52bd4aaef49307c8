/*
 * Places an emoji image on the annotation canvas at each mouse or touch press. ActivateTool hooks
 * the canvas's press and release events and sets its drawing attributes; DeactivateTool unhooks
 * them. Initialize wires the tool to the shared AnotationCanvasViewModel.Instance and subscribes
 * to the shared color selector, while OnDisappearing tears both down through Cleanup. Each press
 * goes through DownOnEmoji, which builds an EmojiElementViewModel from the pointer position,
 * SelectedSize and the selected color, then hands it to the canvas with RunAction.
 */
using RenlaVik.AlviLin.Conversation.Utils;
using RenlaVik.AlviLin.Infrastructure;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using TestAnn.Common;

namespace RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels
{
    public class EmojiToolViewModel : ObservableObject, IAnotationCanvasTool
    {
        #region Fields

        private ColorSelectorViewModel _colorSelector = null;
        private readonly ObservableCollection<double> _avalibleSizes = new ObservableCollection<double>();
        private double _selectedSize;
        /// <summary>
        /// Static, so every instance shares it; SelectedSize stores the size being replaced here,
        /// so after changing 36 to 44 it holds 36.
        /// </summary>
        public static double PrevSelectedSize = 0;

        private IAnotationCanvasControl _anotationCanvasControl;

        /// <summary>
        /// Set by TouchDown and cleared by TouchUp so that MouseDown ignores presses while a touch
        /// contact is held, and one contact does not place two emojis.
        /// </summary>
        private bool _isTouchStarted = false;
        private Cursor _cursor = null;

        #endregion



        #region .ctor

        public EmojiToolViewModel()
        {
            _colorSelector = ColorSelectorViewModel.Instance;
            _avalibleSizes.Add(28);
            _avalibleSizes.Add(36);
            _avalibleSizes.Add(44);
            // Starts at 36, the middle entry of AvalibleSizes.
            _selectedSize = 36;
        }

        #endregion

        #region Properties

        public ColorSelectorViewModel ColorSelector { get { return _colorSelector; } }
        public ObservableCollection<double> AvalibleSizes { get { return _avalibleSizes; } }

        public double SelectedSize
        {
            get { return _selectedSize; }
            set
            {
                // Rejects a repeated value or anything at or below 0.1, so PrevSelectedSize and
                // the canvas change only on a real change to a positive size.
                if (value == _selectedSize || value <= 0.1)
                    return;
                PrevSelectedSize = _selectedSize;
                if (_anotationCanvasControl != null)
                {
                    // Only the height follows the size here; ActivateTool fixes the width at 2.
                    _anotationCanvasControl.DefaultDrawingAttributes.Height = value;
                }
                SetProperty(ref _selectedSize, value);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Canvas events are added without checking for an earlier subscription, which is why
        /// Initialize runs Cleanup before calling this.
        /// </summary>
        public void ActivateTool(IAnotationCanvasControl anotationCanvasControl)
        {
            _anotationCanvasControl = anotationCanvasControl;

            _anotationCanvasControl.MouseDown += AnotationCanvasControl_MouseDown;
            _anotationCanvasControl.TouchDown += AnotationCanvasControl_TouchDown;
            _anotationCanvasControl.TouchUp += AnotationCanvasControl_TouchUp;
            _anotationCanvasControl.Cursor = _cursor;

            _anotationCanvasControl.EditingMode = EditingMode.Emoji;
            _anotationCanvasControl.DefaultDrawingAttributes.StylusTip = StylusTip.Rectangle;
            _anotationCanvasControl.DefaultDrawingAttributes.Width = 2; ;
            _anotationCanvasControl.DefaultDrawingAttributes.Height = SelectedSize;
        }

        public void DeactivateTool()
        {
            if (_anotationCanvasControl != null)
            {
                _anotationCanvasControl.MouseDown -= AnotationCanvasControl_MouseDown;
                _anotationCanvasControl.TouchDown -= AnotationCanvasControl_TouchDown;
                _anotationCanvasControl.TouchUp -= AnotationCanvasControl_TouchUp;
                _anotationCanvasControl.Cursor = null;
                _anotationCanvasControl.EditingMode = EditingMode.None;
                // Clearing the reference makes a second call a no-op and makes the input handlers
                // return early.
                _anotationCanvasControl = null;
            }
        }
        #endregion

        public void OnDisappearing()
        {
            Cleanup();
        }
        #region Members
        public virtual void SubscribeSelf()
        {
            _colorSelector.PropertyChanged += ColorSelector_PropertyChanged;
        }

        public virtual void UnsubscribeSelf()
        {
            _colorSelector.PropertyChanged -= ColorSelector_PropertyChanged;
        }


        private void Activate()
        {
            Initialize();
        }
        private void Cleanup()
        {
            DeactivateTool();
            UnsubscribeSelf();
        }
        private void Initialize()
        {
            // Cleanup first keeps repeated activation from attaching the same handlers twice.
            Cleanup();

            var anotationCanvasViewModel = AnotationCanvasViewModel.Instance;
            ActivateTool(anotationCanvasViewModel);
            SubscribeSelf();
        }

        private void ColorSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        #endregion




        private void AnotationCanvasControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_anotationCanvasControl == null) return;
            if (_isTouchStarted)
                return;
            var point = e.GetPosition(sender as IInputElement);
            DownOnEmoji(point);
        }

        private void AnotationCanvasControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (_anotationCanvasControl == null) return;
            if (sender is UIElement) {
                UIElement uie = sender as UIElement;
                // Capturing the touch device keeps the matching TouchUp coming to this element, so
                // _isTouchStarted is cleared even if the finger leaves it.
                uie.CaptureTouch(e.TouchDevice);
            }

            var point = e.GetTouchPoint(sender as IInputElement).Position;
            DownOnEmoji(point);
            _isTouchStarted = true;
        }


        private void DownOnEmoji(Point point)
        {
            var emojiElement = new EmojiElementViewModel(point, SelectedSize, ColorSelector.SelectedColor);

            var app = Application.Current as Launcher.App;
            // The emoji asset is named after the selected annotation control; with no selection,
            // or a name that does not start with "e", the asset "e7" is used.
            string emojiName = app.m_annoTools.SelectedAnnotationControl != null ? app.m_annoTools.SelectedAnnotationControl.Name : "e7";

            if (!emojiName.StartsWith("e"))
                emojiName = "e7";

            // Loads the PNG from the LiveResources assembly's Annotation assets through a WPF pack
            // URI, for example "e3" gives Assets/Annotation/e3.png.
            emojiElement.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(String.Format("pack://application:,,,/LiveResources;component/Assets/Annotation/{0}.png", emojiName)));

            _anotationCanvasControl.RunAction(emojiElement, true);
        }

        private void AnotationCanvasControl_TouchUp(object sender, TouchEventArgs e)
        {
            if (sender is UIElement) {
                UIElement uie = sender as UIElement;
                uie.ReleaseTouchCapture(e.TouchDevice);
            }
            _isTouchStarted = false;
        }
    }
}
