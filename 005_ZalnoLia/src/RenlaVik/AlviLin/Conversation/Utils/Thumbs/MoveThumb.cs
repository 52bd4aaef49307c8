/*
 * Moves an annotation element by changing the Left and Top of the AnnotationElementViewModel in
 * its DataContext, and ignores a DataContext of any other type. The mouse path works in three
 * steps: DragStarted saves the start position, each DragDelta adds its step, and DragCompleted
 * hands a move action with the old and new positions to the shared canvas view model. The touch
 * path also works in three steps: TouchDown saves the touch point and captures the touch device,
 * TouchMove offsets the element, and TouchUp releases the capture.
 */
using RenlaVik.AlviLin.Conversation.ViewModels;
using RenlaVik.AlviLin.Infrastructure.Annotation;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RenlaVik.AlviLin.Conversation.Utils.Thumbs
{
    public class MoveThumb : Thumb
    {
        /// <summary>
        /// Singleton canvas view model that receives the move action when a mouse drag finishes.
        /// </summary>
        private AnotationCanvasViewModel _activeAnotationCanvas;
        /// <summary>
        /// Element position when a drag starts; it becomes the old position of the move action.
        /// </summary>
        private Point _oldPoint;
        /// <summary>
        /// Touch point at TouchDown, in the sender's coordinates; TouchMove measures every offset
        /// from it.
        /// </summary>
        private Point _startTouchPosition;

        public MoveThumb()
        {
            DragDelta += new DragDeltaEventHandler(MoveThumb_DragDelta);
            DragCompleted += OnDragCompleted;
            DragStarted += OnDragStarted;

            TouchDown += MoveThumb_TouchDown;
            TouchMove += MoveThumb_TouchMove;
            TouchUp += MoveThumb_TouchUp;

            _activeAnotationCanvas = AnotationCanvasViewModel.Instance;
        }

        private void MoveThumb_TouchUp(object sender, TouchEventArgs e)
        {
            if (sender is UIElement)
            {
                UIElement uiElement = sender as UIElement;
                uiElement.ReleaseTouchCapture(e.TouchDevice);
            }
        }

        private void MoveThumb_TouchMove(object sender, TouchEventArgs e)
        {
            if (DataContext is AnnotationElementViewModel)
            {
                AnnotationElementViewModel element = DataContext as AnnotationElementViewModel;

                Point point = e.GetTouchPoint(sender as IInputElement).Position;
                // Adds the offset between the current touch point and the touch-down point; a
                // start of (10,10) and a current point of (15,12) shift the element by 5 and 2.
                element.Left += point.X - _startTouchPosition.X;
                element.Top += point.Y - _startTouchPosition.Y;
            }
        }

        private void MoveThumb_TouchDown(object sender, TouchEventArgs e)
        {
            if (DataContext is AnnotationElementViewModel)
            {
                AnnotationElementViewModel element = DataContext as AnnotationElementViewModel;
                _oldPoint = new Point(element.Left, element.Top);

                _startTouchPosition = e.GetTouchPoint(sender as IInputElement).Position;

                if (sender is UIElement)
                {
                    UIElement uiElement = sender as UIElement;
                    uiElement.CaptureTouch(e.TouchDevice);
                }
            }
        }

        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            if (DataContext is AnnotationElementViewModel)
            {
                AnnotationElementViewModel element = DataContext as AnnotationElementViewModel;
                _oldPoint = new Point(element.Left, element.Top);
            }
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (DataContext is AnnotationElementViewModel)
            {
                AnnotationElementViewModel element = DataContext as AnnotationElementViewModel;

                // At completion these changes are the totals since the drag began, so a press and
                // release without movement records no action.
                if (e.HorizontalChange != 0 || e.VerticalChange != 0)
                    _activeAnotationCanvas.RunAction(new AnnotationActionMove(DataContext as AnnotationElementViewModel, _oldPoint, new Point(element.Left, element.Top)));
            }
        }

        private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (DataContext is AnnotationElementViewModel)
            {
                AnnotationElementViewModel element = DataContext as AnnotationElementViewModel;
                element.Left += e.HorizontalChange;
                element.Top += e.VerticalChange;
            }
        }
    }
}
