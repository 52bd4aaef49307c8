/*
 * Draws freehand strokes on the annotation canvas with mouse or touch. A press creates a
 * PencilElementViewModel at the pointer and passes it to the canvas with RunAction; each move adds
 * a point and resizes it, and the release adds the last point and records its extents. Points are
 * kept relative to the element's Left and Top, and the origin shifts when the pointer goes left of
 * or above it. Mouse and touch handlers share DownOnPoint, MoveToPoint and UpOnPoint, with
 * _isTouchStarted keeping the mouse path out of a touch stroke. Initialize runs Cleanup, binds to
 * AnotationCanvasViewModel.Instance and subscribes to the color selector; OnDisappearing and
 * Dispose undo this through Cleanup.
 */
using RenlaVik.AlviLin.Conversation.Utils;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using TestAnn.Common;

namespace RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels
{
    public class PencilToolViewModel : ObservableObject, IAnotationCanvasTool
    {
        #region Fields

        private ColorSelectorViewModel _colorSelector = null;
        private readonly ObservableCollection<double> _avalibleSizes = new ObservableCollection<double>();
        private double _selectedSize;
        private float _transparancy;
        /// <summary>
        /// Static, so every pencil tool shares it; it is the key SelectedSize writes under in
        /// PrevSelectedSize.
        /// </summary>
        public static ToolType SelectedToolType;

        /// <summary>
        /// Static and shared by every instance; SelectedSize stores the newly chosen size under
        /// SelectedToolType.
        /// </summary>
        public static IDictionary<ToolType, double> PrevSelectedSize = new Dictionary<ToolType, double>();
        public IAnotationCanvasControl _anotationCanvasControl;
        /// <summary>
        /// The stroke in progress; null between strokes, which makes the move and up handlers
        /// return early.
        /// </summary>
        private PencilElementViewModel _currentPencilElement;
        private Cursor _cursor = null;
        private bool _isTouchStarted = false;

        #endregion



        #region .ctor

        public PencilToolViewModel()
        {
            _colorSelector = ColorSelectorViewModel.Instance;
            // The dictionary is static, so only the first instance seeds it; a second Add of the
            // same key would throw ArgumentException.
            if (!(PrevSelectedSize.Count > 0)) {
                PrevSelectedSize.Add(ToolType.ToolTypePencil, 0);
                PrevSelectedSize.Add(ToolType.ToolTypeMarker, 0);
            }
            // The default size of 2 is also the first entry of AvalibleSizes.
            _selectedSize = 2;
            _avalibleSizes.Add(_selectedSize);
            _avalibleSizes.Add(5);
            _avalibleSizes.Add(8);
            _avalibleSizes.Add(16);
            _avalibleSizes.Add(24);
            _avalibleSizes.Add(32);
        }

        ~PencilToolViewModel()
        {
            // Runs the same Cleanup from the finalizer path, so a tool that was never disposed
            // still unhooks the canvas and color selector.
            Dispose(false);
        }

        #endregion

        #region Methods

        public void ActivateTool(IAnotationCanvasControl anotationCanvasControl)
        {
            _anotationCanvasControl = anotationCanvasControl;

            _anotationCanvasControl.MouseDown += AnotationCanvasControl_MouseDown;
            _anotationCanvasControl.MouseMove += AnotationCanvasControl_MouseMove;
            _anotationCanvasControl.MouseUp += AnotationCanvasControl_MouseUp;
            _anotationCanvasControl.TouchDown += AnotationCanvasControl_TouchDown;
            _anotationCanvasControl.TouchMove += AnotationCanvasControl_TouchMove;
            _anotationCanvasControl.TouchUp += AnotationCanvasControl_TouchUp;

            _anotationCanvasControl.EditingMode = EditingMode.Ink;
            _anotationCanvasControl.Cursor = Cursor;
            _anotationCanvasControl.DefaultDrawingAttributes.StylusTip = StylusTip.Ellipse;
            _anotationCanvasControl.DefaultDrawingAttributes.Color = ColorSelector.SelectedColor;
            _anotationCanvasControl.DefaultDrawingAttributes.Height = SelectedSize;
            _anotationCanvasControl.DefaultDrawingAttributes.Width = SelectedSize;
        }

        private void AnotationCanvasControl_TouchDown(object sender, TouchEventArgs e)
        {
            if (_anotationCanvasControl == null) return;
            // Only touches whose original source is a ScrollViewer start a stroke; touches that
            // start on any other element are ignored.
            if (!(e.OriginalSource is System.Windows.Controls.ScrollViewer)) return;
            // Set before the stroke begins so the mouse handlers skip their share of this contact.
            _isTouchStarted = true;

            if (sender is UIElement) {
                UIElement uie = sender as UIElement;
                uie.CaptureTouch(e.TouchDevice);
            }

            var point = e.GetTouchPoint(sender as IInputElement).Position;
            DownOnPoint(point);
        }

        private void AnotationCanvasControl_TouchMove(object sender, TouchEventArgs e)
        {
            if (_currentPencilElement == null) return;
            var point = e.GetTouchPoint(sender as IInputElement).Position;
            MoveToPoint(point);
        }

        private void AnotationCanvasControl_TouchUp(object sender, TouchEventArgs e)
        {
            if (_currentPencilElement == null) return;
            var point = e.GetTouchPoint(sender as IInputElement).Position;
            UpOnPoint(point);

            if (sender is UIElement) {
                UIElement uie = sender as UIElement;
                uie.ReleaseTouchCapture(e.TouchDevice);
            }
            // Clearing the stroke makes later TouchMove events no-ops until the next TouchDown.
            _currentPencilElement = null;
            _isTouchStarted = false;
        }

        public void DeactivateTool()
        {
            if (_anotationCanvasControl != null)
            {
                _anotationCanvasControl.EditingMode = EditingMode.None;
                _anotationCanvasControl.MouseDown -= AnotationCanvasControl_MouseDown;
                _anotationCanvasControl.MouseMove -= AnotationCanvasControl_MouseMove;
                _anotationCanvasControl.MouseUp -= AnotationCanvasControl_MouseUp;
                _anotationCanvasControl.TouchDown -= AnotationCanvasControl_TouchDown;
                _anotationCanvasControl.TouchMove -= AnotationCanvasControl_TouchMove;
                _anotationCanvasControl.TouchUp -= AnotationCanvasControl_TouchUp;
                _anotationCanvasControl.Cursor = null;
                // Clearing the reference makes repeat calls no-ops, and TouchDown and MouseDown
                // then return early.
                _anotationCanvasControl = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposed makes cleanup run only once, whether reached through Dispose or the
            // finalizer.
            if (!Disposed)
            {
                Cleanup();
                Disposed = true;
            }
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
                // Repeated values and sizes at or below 0.1 are ignored, so the canvas attributes
                // and PrevSelectedSize change only for a real positive size.
                if (value == _selectedSize || value <= 0.1)
                    return;
                PrevSelectedSize[SelectedToolType] = value;
                if (_anotationCanvasControl != null)
                {
                    _anotationCanvasControl.DefaultDrawingAttributes.Height = value;
                    // Height and width are set together because the pencil draws with an
                    // elliptical tip of equal sides.
                    _anotationCanvasControl.DefaultDrawingAttributes.Width = value;
                }
                SetProperty(ref _selectedSize, value);
            }
        }

        public float Transparancy
        {
            get { return _transparancy; }
            set
            {
                SetProperty(ref _transparancy, value);
            }
        }

        public Cursor Cursor
        {
            get
            {
                return _cursor;
            }
            set
            {
                SetProperty(ref _cursor, value);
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
            Cleanup();

            var anotationCanvasViewModel = AnotationCanvasViewModel.Instance;
            ActivateTool(anotationCanvasViewModel);
            SubscribeSelf();
        }

        private void ColorSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedColor changes matter; they are copied to the canvas's default drawing
            // color while the tool is active.
            switch (e.PropertyName)
            {
                case "SelectedColor":
                    {
                        if (_anotationCanvasControl != null) {
                            _anotationCanvasControl.DefaultDrawingAttributes.Color = _colorSelector.SelectedColor;
                        }
                    }; break;

            }
        }

        #endregion




        private void AnotationCanvasControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_isTouchStarted)
                return;
            if (_anotationCanvasControl == null) return;
            if (sender is UIElement) {
                UIElement uie = sender as UIElement;
                // Capturing the mouse keeps MouseMove and MouseUp coming to this element after the
                // pointer leaves it, so the stroke can still finish.
                uie.CaptureMouse();
            }

            var point = e.GetPosition(sender as IInputElement);
            DownOnPoint(point);
        }

        private void DownOnPoint(Point firstPoint)
        {
            // The element's origin is the press point, and every stored point is relative to it,
            // starting with (0,0).
            _currentPencilElement = new PencilElementViewModel();
            _currentPencilElement.Left = firstPoint.X;
            _currentPencilElement.Top = firstPoint.Y;
            _currentPencilElement.StrokeThickness = SelectedSize;
            _currentPencilElement.Width = SelectedSize;
            _currentPencilElement.Height = SelectedSize;

            var color = ColorSelector.SelectedColor;
            // Color is a struct, so only this copy gets the alpha; ScA comes straight from
            // Transparancy (0 to 1), which is 0 until it is set.
            color.ScA = Transparancy;
            _currentPencilElement.Stroke = new SolidColorBrush(color);

            _currentPencilElement.Points.Add(new Point(0, 0));


            _anotationCanvasControl.RunAction(_currentPencilElement, true);
        }

        private void AnotationCanvasControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isTouchStarted)
                return;
            if (_currentPencilElement == null)
                return;
            var point = e.GetPosition(sender as IInputElement);
            MoveToPoint(point);
        }

        private void MoveToPoint(Point nextPoint)
        {
            PointCollection points = _currentPencilElement.Points;
            var updatedPoints = new PointCollection(points); //since we don't need to keep all previous states (we could just remember pointsCount) let's keep it simple

            // A point left of the origin moves Left to it and shifts every stored point right by
            // the same amount, keeping all X values at or above zero. Example: Left 100 with
            // points (0,0) and a move to X 90 gives deltaLeft -10, Left 90, the old point (10,0),
            // and the new X 0.
            var deltaLeft = nextPoint.X - _currentPencilElement.Left;
            if (deltaLeft < 0)
            {
                _currentPencilElement.Left += deltaLeft;
                nextPoint.X = 0;
                for (int i = 0; i < updatedPoints.Count; i++)
                {
                    var point = updatedPoints[i];
                    updatedPoints[i] = new Point(point.X - 1 * deltaLeft, point.Y);
                }
            }
            else
                nextPoint.X -= _currentPencilElement.Left;

            // The same shift is applied vertically; nextPoint.Y is still absolute here, as only
            // its X was changed above.
            var deltaTop = nextPoint.Y - _currentPencilElement.Top;
            if (deltaTop < 0)
            {
                _currentPencilElement.Top += deltaTop;
                nextPoint.Y = 0;
                for (int i = 0; i < updatedPoints.Count; i++)
                {
                    var point = updatedPoints[i];
                    updatedPoints[i] = new Point(point.X, point.Y - 1 * deltaTop);
                }
            }
            else
                nextPoint.Y -= _currentPencilElement.Top;

            updatedPoints.Add(nextPoint);

            // Size is half the stroke thickness plus the span of the points. Continuing the
            // example with thickness 2 and a move to Y 60 with Top 50, the points are (10,0) and
            // (0,10), giving a width and height of 1 + 10 = 11.
            _currentPencilElement.Points = updatedPoints;
            var minleft = updatedPoints.Min(o => o.X);
            var mintop = updatedPoints.Min(o => o.Y);
            var maxleft = updatedPoints.Max(o => o.X);
            var maxtop = updatedPoints.Max(o => o.Y);
            // An element narrower than half the thickness is set to that half; otherwise it takes
            // half the thickness plus the X span.
            if (_currentPencilElement.Width < _currentPencilElement.StrokeThickness / 2)
                _currentPencilElement.Width = _currentPencilElement.StrokeThickness / 2;
            else
                _currentPencilElement.Width = _currentPencilElement.StrokeThickness / 2 + (maxleft - minleft);
            if (_currentPencilElement.Height < _currentPencilElement.StrokeThickness / 2)
                _currentPencilElement.Height = _currentPencilElement.StrokeThickness / 2;
            else
                _currentPencilElement.Height = _currentPencilElement.StrokeThickness / 2 + (maxtop - mintop);
        }

        private void AnotationCanvasControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isTouchStarted)
                return;
            if (_currentPencilElement == null)
                return;

            var point = e.GetPosition(sender as IInputElement);
            UpOnPoint(point);


            if (sender is UIElement) {
                UIElement uie = sender as UIElement;
                uie.ReleaseMouseCapture();
            }
            _currentPencilElement = null;
        }

        private void UpOnPoint(Point lastPoint)
        {
            // The release point is made relative without moving the origin, so a release left of
            // or above it keeps a negative coordinate, and MinLeft or MinTop shows that.
            lastPoint.X -= _currentPencilElement.Left;
            lastPoint.Y -= _currentPencilElement.Top;

            var points = _currentPencilElement.Points;
            var updatedPoints = new PointCollection(points); //since we don't need to keep all previous states (we could just remember pointsCount) let's keep it simple
            updatedPoints.Add(lastPoint);

            _currentPencilElement.Points = updatedPoints;
            // The final extents of the stroke, in element-relative coordinates, are stored on the
            // element once the stroke ends.
            _currentPencilElement.MinLeft = updatedPoints.Min(o => o.X);
            _currentPencilElement.MinTop = updatedPoints.Min(o => o.Y);
            _currentPencilElement.MaxLeft = updatedPoints.Max(o => o.X);
            _currentPencilElement.MaxTop = updatedPoints.Max(o => o.Y);
        }
    }


}
