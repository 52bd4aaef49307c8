/*
 * Code-behind for the annotation canvas. It binds the control to the shared
 * AnotationCanvasViewModel instance and passes mouse, canvas touch and unload events to it. The
 * per-item handlers work on each item's DataContext directly: a double-click puts a text element
 * into editing, size changes store its size, and touch drags the element. Touch-down on an item
 * sets _startTouchPosition, and every later touch-move reads it.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RenlaVik.AlviLin.Conversation.ViewModels;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;

namespace RenlaVik.AlviLin.Conversation.Views
{
    using System.Windows.Controls;

    public partial class AnotationCanvasView : Control
    {
        /// <summary>
        /// Touch point relative to the touched item at touch-down; item touch-move computes its
        /// drag offset from it.
        /// </summary>
        private Point _startTouchPosition;

        public AnotationCanvasView()
        {
            InitializeComponent();
            // Every canvas view shares the single Instance, so state held in the view model
            // outlives any one control.
            DataContext = AnotationCanvasViewModel.Instance;
            // Lets the shared view model react when this control leaves the visual tree.
            Unloaded += AnotationCanvasView_Unloaded;
        }


        private void AnotationCanvasView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.OnDisappearing();
        }

        private AnotationCanvasViewModel ViewModel
        {
            get
            {
                return DataContext as AnotationCanvasViewModel;
            }
        }

        private void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OnMouseDown(sender, e);
        }

        private void ListBox_MouseMove(object sender, MouseEventArgs e)
        {
            ViewModel.OnMouseMove(sender, e);
        }

        private void ListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OnMouseUp(sender, e);
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Arrow and Tab presses are marked handled so handlers further along the route skip
            // them and do not move selection or focus.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab)
            {
                e.Handled = true;
            }

        }

        private void ListBoxItem_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab)
            {
                e.Handled = true;
            }

            // Only text elements matter here, and the button refresh is skipped while the text is
            // empty.
            if (sender is ListBoxItem && (sender as ListBoxItem)?.DataContext is TextElementViewModel)
            {
                var element = (sender as ListBoxItem)?.DataContext as TextElementViewModel;
                if (!string.IsNullOrEmpty(element.Text))
                {
                    this.ViewModel.UpdateButtonsEnabled();
                }
            }
        }

        private void ListBoxItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            if (sender is ListBoxItem && (sender as ListBoxItem)?.DataContext is TextElementViewModel)
            {
                var listBoxItem = sender as ListBoxItem;
                var textBoxElement = listBoxItem?.DataContext as TextElementViewModel;
                // Looks up the text box named in the item's control template; items whose template
                // has none are ignored.
                var container = (listBoxItem?.Template.FindName("TextBoxContent", listBoxItem));
                if (container is System.Windows.Controls.TextBox)
                {
                    var textBox = container as System.Windows.Controls.TextBox;
                    // An element that is already enabled keeps its caret and selection: the event
                    // is marked handled and nothing else runs.
                    if ((textBoxElement?.IsEnabled) ?? false)
                    {
                        e.Handled = true;
                        return;
                    }
                    if (textBoxElement != null) textBoxElement.IsEnabled = true;
                    textBox.Focus();
                    // Selecting the whole text, e.g. start 0 and length 5 for "Hello", lets the
                    // first keystroke replace it.
                    textBox.SelectionStart = 0;
                    textBox.SelectionLength = textBox.Text.Length;
                    ViewModel.OnElementMouseDoubleClick(sender, e);
                }

            }
        }

        private void ListBoxItem_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (((ListBoxItem)sender).DataContext is TextElementViewModel)
            {
                var textElementViewModel = ((ListBoxItem)sender).DataContext as TextElementViewModel;
                // Initial size is captured while the text is empty, or shorter than 3 characters
                // with no width stored yet. For example, "ab" with InitialWidth 0 records the new
                // size, while "abc" only updates LastChangedHeight.
                if (String.IsNullOrEmpty(textElementViewModel.Text) || (textElementViewModel.Text.Length < 3 && textElementViewModel.InitialWidth == 0))
                {
                    textElementViewModel.InitialWidth = e.NewSize.Width;
                    textElementViewModel.InitialHeight = e.NewSize.Height;
                }
                else
                {
                    textElementViewModel.LastChangedHeight = e.NewSize.Height;
                }
            }
        }
        private void ListBoxCanvas_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            ViewModel.OnTouchDown(sender, e);
        }

        private void ListBoxCanvas_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
            ViewModel.OnTouchMove(sender, e);
        }

        private void ListBoxCanvas_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            ViewModel.OnTouchUp(sender, e);
        }

        private void ListBoxItem_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is AnnotationElementViewModel)
            {
                var element = (sender as FrameworkElement).DataContext as AnnotationElementViewModel;

                // Measured relative to the touched item, not the canvas.
                _startTouchPosition = e.GetTouchPoint(sender as System.Windows.IInputElement).Position;

                if (sender is System.Windows.UIElement)
                {
                    var temp = sender as System.Windows.UIElement;
                    // Capturing keeps move and up events routed to this item when the finger
                    // leaves its bounds.
                    temp.CaptureTouch(e.TouchDevice);
                }
            }
        }


        private void ListBoxItem_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if (sender is System.Windows.UIElement)
            {
                var temp = sender as System.Windows.UIElement;
                // Ends the capture taken at touch-down.
                temp.ReleaseTouchCapture(e.TouchDevice);
            }
        }


        private void ListBoxItem_TouchMove(object sender, System.Windows.Input.TouchEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is AnnotationElementViewModel)
            {
                var element = (sender as FrameworkElement).DataContext as AnnotationElementViewModel;

                var touchPoint = e.GetTouchPoint(sender as System.Windows.IInputElement).Position;

                // The finger's offset from the grab point moves the element. For example, start
                // (10,5) and current (14,2) add 4 to Left and subtract 3 from Top. The start point
                // is not updated, because the position is measured relative to the item, which
                // follows the finger.
                element.Left += touchPoint.X - _startTouchPosition.X;
                element.Top += touchPoint.Y - _startTouchPosition.Y;
            }
        }
    }
}
