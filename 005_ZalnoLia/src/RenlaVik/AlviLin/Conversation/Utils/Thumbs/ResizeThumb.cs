/*
 * Resizes an annotation element from a handle on one of its edges, and the thumb's
 * HorizontalAlignment and VerticalAlignment pick that edge. DragStarted saves the element's bounds
 * and, for a pencil stroke, its point collection. Each DragDelta changes the bounds, and
 * DragCompleted passes the saved values to the shared canvas view model as one resize action.
 * Pencil strokes resize on both axes and have their points rescaled to the new size. Text elements
 * resize only in width, kept within their MinWidth and MaxWidth.
 */
using RenlaVik.AlviLin.Conversation.ViewModels;
using RenlaVik.AlviLin.Infrastructure.Annotation;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RenlaVik.AlviLin.Conversation.Utils.Thumbs
{
    public class ResizeThumb : Thumb
    {
        private AnotationCanvasViewModel _activeAnotationCanvas;
        private double _oldWidth;
        private double _oldHeight;

        /// <summary>
        /// Pencil Width and Height just before the current DragDelta changed them; Resize scales
        /// points by the new size over these.
        /// </summary>
        private double _previousWidth;
        private double _previousHeight;
        private double _oldLeft;
        private double _oldTop;
        private bool _wasResized;
        /// <summary>
        /// Assigned only for pencil elements. Resize replaces Points with a new collection instead
        /// of editing it, so this reference keeps the pre-drag coordinates.
        /// </summary>
        PointCollection _oldPoints;

        public ResizeThumb()
        {
            DragDelta += new DragDeltaEventHandler(ResizeThumb_DragDelta);
            DragCompleted += OnDragCompleted;
            DragStarted += OnDragStarted;

            _activeAnotationCanvas = AnotationCanvasViewModel.Instance;
        }
        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            if (DataContext is AnnotationElementViewModel)
            {
                AnnotationElementViewModel element = DataContext as AnnotationElementViewModel;
                _oldWidth = element.Width;
                _oldHeight = element.Height;
                _oldLeft = element.Left;
                _oldTop = element.Top;
                if (element is PencilElementViewModel)
                {
                    PencilElementViewModel pencilElement = element as PencilElementViewModel;
                    _oldPoints = pencilElement.Points;
                }
            }
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (DataContext is AnnotationElementViewModel)
            {
                AnnotationElementViewModel element = DataContext as AnnotationElementViewModel;
                // Records an action on every drag completion, even one with no movement;
                // _oldPoints holds whatever was last saved and stays null until a pencil drag has
                // started.
                _activeAnotationCanvas.RunAction(new AnnotationActionResize(element, new Point(_oldLeft, _oldTop), _oldPoints, _oldWidth, _oldHeight));
            }
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (DataContext is PencilElementViewModel)
            {
                PencilElementViewModel PencilElement = DataContext as PencilElementViewModel;

                double maxMinLeftDistance = PencilElement.MaxLeft - PencilElement.MinLeft;
                // An axis is resized only when the stroke's extent along it exceeds half the
                // stroke thickness. With a thickness of 4 and a span of 1, that axis stays
                // unchanged, so a nearly straight line is not stretched across its flat axis.
                if (maxMinLeftDistance > PencilElement.StrokeThickness / 2)
                {
                    _wasResized = true;
                    _previousWidth = PencilElement.Width;
                    switch (HorizontalAlignment)
                    {
                        case HorizontalAlignment.Right:
                            // The right handle changes Width only while the result stays positive.
                            if (PencilElement.Width + e.HorizontalChange > 0)
                            {
                                PencilElement.Width += e.HorizontalChange;
                            }
                            break;
                        case HorizontalAlignment.Left:
                            // The left handle moves Left by the drag and takes the same amount
                            // from Width, so the right edge stays in place. Width 100 dragged by
                            // -20 becomes 120, and Left drops by 20.
                            if (PencilElement.Width - e.HorizontalChange > 0)
                            {
                                PencilElement.Left += e.HorizontalChange;
                                PencilElement.Width -= e.HorizontalChange;
                            }
                            break;
                    }
                }
                double maxMinTopDistance = PencilElement.MaxTop - PencilElement.MinTop;
                if (maxMinTopDistance > PencilElement.StrokeThickness / 2)
                {
                    _wasResized = true;
                    _previousHeight = PencilElement.Height;
                    // Bottom and Top mirror the right and left cases, using Height and Top.
                    switch (VerticalAlignment)
                    {
                        case VerticalAlignment.Bottom:
                            if (PencilElement.Height + e.VerticalChange > 0)
                            {
                                PencilElement.Height += e.VerticalChange;
                            }
                            break;
                        case VerticalAlignment.Top:
                            if (PencilElement.Height - e.VerticalChange > 0)
                            {
                                PencilElement.Top += e.VerticalChange;
                                PencilElement.Height -= e.VerticalChange;
                            }
                            break;
                    }
                }

                if (_wasResized)
                {
                    Resize(PencilElement);
                }
                // Marking the routed DragDelta as handled stops it from bubbling further.
                e.Handled = true;

            }
            else
            {
                if (DataContext is TextElementViewModel)
                {
                    TextElementViewModel textElement = DataContext as TextElementViewModel;
                    switch (HorizontalAlignment)
                    {
                        case HorizontalAlignment.Right:
                            // On text, the right handle snaps a shrink larger than the current
                            // width to MinWidth and a growth past MaxWidth to MaxWidth. Width 490
                            // dragged by +20 gives 500; any other change is added as is.
                            if (e.HorizontalChange < 0 && e.HorizontalChange < -1 * textElement.Width)
                            {
                                textElement.Width = textElement.MinWidth;
                            }
                            else if (e.HorizontalChange > 0 && e.HorizontalChange + textElement.Width > textElement.MaxWidth)
                            {
                                textElement.Width = textElement.MaxWidth;
                            }
                            else
                            {
                                textElement.Width += e.HorizontalChange;
                            }
                            break;
                        case HorizontalAlignment.Left:
                            // On text, the left handle ignores outward drags while
                            // LastChangedHeight is at most 1.8 times InitialHeight; with an
                            // InitialHeight of 20 they stay blocked until LastChangedHeight passes
                            // 36.
                            if (e.HorizontalChange < 0 &&
                                    (textElement.LastChangedHeight <= 1.8 * textElement.InitialHeight))
                            {
                                break;
                            }
                            // It also ignores drags that would bring Width to MinWidth or below.
                            if (textElement.Width - e.HorizontalChange <= textElement.MinWidth)
                            {
                                break;
                            }
                            textElement.Left += e.HorizontalChange;
                            textElement.Width -= e.HorizontalChange;
                            textElement.ActualWidth -= e.HorizontalChange;
                            break;
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rescales each point by the ratio of new to previous size on each axis. With a previous
        /// Width of 100 and a new Width of 120, a point at X 50 moves by 20 × 0.5 = 10 to X 60. A
        /// previous size of 0 gives ratio 0 and leaves that coordinate unchanged.
        /// </summary>
        private void Resize(PencilElementViewModel pencilItem)
        {
            // Works on a copy and assigns it at the end, so Points gets a new collection through
            // its setter and the collection saved at drag start is left untouched.
            PointCollection newPoints = new PointCollection(pencilItem.Points);
            for (int i = 0; i < pencilItem.Points.Count; i++)
            {
                Point p = pencilItem.Points[i];

                double ratio = _previousWidth != 0 ? p.X / _previousWidth : 0;
                double ratioh = _previousHeight != 0 ? p.Y / _previousHeight : 0;

                double deltaX = (pencilItem.Width - _previousWidth) * ratio;
                double deltaY = (pencilItem.Height - _previousHeight) * ratioh;

                Point point = new Point(p.X + deltaX, p.Y + deltaY);
                newPoints[i] = point;
            }
            pencilItem.Points = newPoints;
        }
    }
}
