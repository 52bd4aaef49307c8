/*
 * Drives a WPF side panel that lists layers, shows layer-order buttons while a layer is selected,
 * and lets a layer be dragged by a grip strip onto another row. Lock, visibility, reorder, drop
 * and description edits are sent as commands through Global.Publish, and most are followed by a
 * thumbnail timer restart. The Global subscription lives from Loaded to Unloaded and handles
 * select-by-id and language-change commands. Drag state (startPoint, hasDown, dragItem) is armed
 * on preview mouse down, used on preview mouse move to start DoDragDrop with the layer's ViewID,
 * and cleared on mouse up or after a drop.
 */
using Launcher.Studio.Annotation.Adorners;
using Launcher.Studio.Common;
using StudioResources.UserControls;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Payload of the DragLayerToIndex command: the ViewID of the dragged layer and the ViewID of
    /// the layer it was dropped on.
    /// </summary>
    public class DragLayerParameter
    {
        public DragLayerParameter(Guid dragLayerId, Guid dropLayerId)
        {
            DragLayerId = dragLayerId;
            DropLayerId = dropLayerId;
        }

        public Guid DragLayerId { get; private set; }
        public Guid DropLayerId { get; private set; }
    }
	/// <summary>
	/// Interaction logic for RightPanelView.xaml
	/// </summary>
	public partial class RightPanelView : UserControl
    {

        /// <summary>
        /// Bubbling event raised from this panel when the Next button of onboarding step 3 is
        /// pressed; ancestors attach through the Step3 event.
        /// </summary>
        public static readonly RoutedEvent Step3ToNextStepEvent = EventManager.RegisterRoutedEvent("Step3ToNextStepEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventArgs<object>), typeof(SceneListView));
        public event RoutedEventHandler Step3
        {
            add { this.AddHandler(Step3ToNextStepEvent, value); }
            remove { this.RemoveHandler(Step3ToNextStepEvent, value); }
        }

        /// <summary>
        /// Preview handlers on the panel run in the tunneling phase, so they see presses inside the
        /// list before the list items handle them.
        /// </summary>
        public RightPanelView()
        {
            InitializeComponent();
            this.Loaded += RightPanelView_Loaded;
            this.Unloaded += RightPanelView_Unloaded;
            this.PreviewMouseLeftButtonDown += RightPanelView_PreviewMouseLeftButtonDown;
            this.PreviewMouseLeftButtonUp += RightPanelView_PreviewMouseLeftButtonUp;
            this.PreviewMouseMove += RightPanelView_PreviewMouseMove;
            this.MouseLeftButtonDown += RightPanelView_MouseLeftButtonDown;
            listLayer.PreviewKeyDown += ListLayer_PreviewKeyDown;
            listLayer.SelectionChanged += ListLayer_SelectionChanged;
        }

        private void ListLayer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            layerButtonRefresh();
        }

        /// <summary>
        /// With a selection, the list shrinks from 340 to 300 and a 40 px bottom margin opens, so
        /// 300 + 40 keeps the same 340 of space while the operations bar is shown; scrolling to the
        /// bottom brings that bar into view. Without a selection the four order buttons are
        /// disabled and the bar collapses.
        /// </summary>
        private void layerButtonRefresh()
        {
            if (listLayer.SelectedIndex != -1)
            {
                cbxLayer.IsChecked = false;
                btnBack.IsEnabled = true;
                btnBackward.IsEnabled = true;
                btnFront.IsEnabled = true;
                btnForward.IsEnabled = true;
                rootScrollViewer.Margin = new Thickness(0, 0, 0, 40);
                listLayer.Height = 300;
                layerOperationsContainer.Visibility = Visibility.Visible;
                rootScrollViewer.ScrollToBottom();
            }
            else
            {
                btnBack.IsEnabled = false;
                btnBackward.IsEnabled = false;
                btnFront.IsEnabled = false;
                btnForward.IsEnabled = false;
                listLayer.Height = 340;
                rootScrollViewer.Margin = new Thickness(0, 0, 0, 0);
                layerOperationsContainer.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Marking Tab handled stops the list from acting on it.
        /// </summary>
        private void ListLayer_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Press position in listLayer coordinates; the mouse-move handler measures drag distance
        /// from here.
        /// </summary>
        Point startPoint;
        private void RightPanelView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A press outside both the list and the operations bar hides the selection
                // adorner; presses inside keep it.
                if (!Global.IsDownInControl(listLayer) && !Global.IsDownInControl(layerOperationsContainer))
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner));
                }

                startPoint = e.GetPosition(listLayer);
                // Only presses within the grip strip arm a drag. With dragAreaWidth 24, a press at
                // X = 10 arms it and one at X = 30 does not; before dragContainer has loaded the
                // width is 0, so only X = 0 passes.
                if (startPoint.X <= dragAreaWidth && startPoint.X >= 0)
                {
                    // dragItem stays null when the press is not inside a row, and the move handler
                    // then starts no drag.
                    dragItem = GetHitListBoxItem(startPoint);
                    hasDown = true;
                }
            }
            catch (Exception ex) { Global.LogError("RightPanelView_PreviewMouseLeftButtonDown error: " + ex); }
        }

        private void RightPanelView_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnGlobalSubscribe);
        }

        /// <summary>
        /// Refreshing here makes the buttons and list height match whatever selection exists when
        /// the panel appears.
        /// </summary>
        private void RightPanelView_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnGlobalSubscribe);
            layerButtonRefresh();
        }
        /// <summary>
        /// This bubbling handler only runs for presses no child has marked handled.
        /// </summary>
        private void RightPanelView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Global.Publish(new GlobalEventArgs(EnumCommandType.HideSelectionAdorner));
        }
        /// <summary>
        /// The open popup is recorded in Global.currentOnOnBoardingSteps so other code can reach
        /// the current onboarding step.
        /// </summary>
        public void ShowpopupOnBoardingStep3()
        {
            popupOnBoardingStep3.IsOpen = true;
            Global.currentOnOnBoardingSteps = popupOnBoardingStep3;
        }
        /// <summary>
        /// Closes the popup and raises the step-3 event from this panel; unlike BGTextButton_Click
        /// it leaves Global.currentOnOnBoardingSteps set.
        /// </summary>
        private void btnStep3Next_Click(object sender, RoutedEventArgs e)
        {
            popupOnBoardingStep3.IsOpen = false;
            RoutedEventArgs newEventArgs = new RoutedEventArgs(Step3ToNextStepEvent, this);
            this.RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// Closes the popup, clears the recorded step and invokes RenameOnboardingProjectEvent with
        /// null sender and args if a handler is attached.
        /// </summary>
        private void BGTextButton_Click(object sender, RoutedEventArgs e)
        {
            popupOnBoardingStep3.IsOpen = false;
            Global.currentOnOnBoardingSteps = null;
            Global.RenameOnboardingProjectEvent?.Invoke(null, null);
        }
        private void BtnPersonaOnOff_Checked(object sender, RoutedEventArgs e)
        {
            SleepControl(sender);
        }

        private void BtnPersonaOnOff_Unchecked(object sender, RoutedEventArgs e)
        {
            SleepControl(sender);
        }

        /// <summary>
        /// Disables the toggled checkbox for 500 ms to damp rapid toggling. The wait runs on a
        /// task, so re-enabling goes back through Dispatcher.Invoke to the UI thread, and the
        /// IsEnabled check means a toggle during that window schedules nothing more.
        /// </summary>
        private void SleepControl(object sender)
        {
            var cb = sender as CheckBox;
            if (cb.IsEnabled)
            {
                cb.IsEnabled = false;

                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(500);
                    this.Dispatcher.Invoke(() => { cb.IsEnabled = true; });
                });
            }
        }
        /// <summary>
        /// Copies the checkbox state into the LayerInfo held in Tag and publishes SetLockForLayer;
        /// an indeterminate (null) state changes nothing.
        /// </summary>
        private void CbxLock_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is CheckBox)
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null && cb.Tag is ViewModels.LayerInfo)
                {
                    ViewModels.LayerInfo model = cb.Tag as ViewModels.LayerInfo;
                    if (cb.IsChecked.HasValue)
                    {
                        model.IsLock = cb.IsChecked.Value;
                        Global.Publish(new GlobalEventArgs(EnumCommandType.SetLockForLayer, model));
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as CbxLock_Click, writing IsVisable and publishing SetVisableForLayer.
        /// </summary>
        private void CbxVisable_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is CheckBox)
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag != null && cb.Tag is ViewModels.LayerInfo)
                {
                    ViewModels.LayerInfo model = cb.Tag as ViewModels.LayerInfo;
                    if (cb.IsChecked.HasValue)
                    {
                        model.IsVisable = cb.IsChecked.Value;
                        Global.Publish(new GlobalEventArgs(EnumCommandType.SetVisableForLayer, model));
                        Global.StopGetThumbnailTimer();
                        Global.StartGetThumbnailTimer();
                    }
                }
            }
        }

        /// <summary>
        /// This and the three other order buttons publish their command with the selected LayerInfo
        /// and do nothing without a selection.
        /// </summary>
        private void BtnDown_Click(object sender, RoutedEventArgs e)
        {
            if (listLayer.SelectedIndex != -1)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.MovewLayerDown, listLayer.SelectedItem));
                Global.StopGetThumbnailTimer();
                Global.StartGetThumbnailTimer();
            }
        }

        private void BtnUP_Click(object sender, RoutedEventArgs e)
        {
            if (listLayer.SelectedIndex != -1)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.MoveLayerUp, listLayer.SelectedItem));
                Global.StopGetThumbnailTimer();
                Global.StartGetThumbnailTimer();
            }
        }

        /// <summary>
        /// Exceptions in this callback are swallowed, so a failure while handling one command is
        /// not reported.
        /// </summary>
        private void OnGlobalSubscribe(GlobalEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // The parameter is turned into a string and compared lowercase with each
                    // item's ViewID string; the matching item becomes selected, which in turn
                    // fires SelectionChanged and layerButtonRefresh. With no match the selection
                    // is left unchanged.
                    if (args.CommandType == EnumCommandType.LayerListSetSelectItem)
                    {
                        if (args.Parameters != null)
                        {
                            var strID = args.Parameters.ToString();
                            foreach (var item in this.listLayer.Items)
                            {
                                var li = item as ViewModels.LayerInfo;
                                if (li.ViewID.ToString().ToLower() == strID.ToLower())
                                {
                                    listLayer.SelectedItem = item;
                                }
                            }
                        }
                    }
                    // Items that are not LayerInfo are skipped.
                    if (args.CommandType == EnumCommandType.LanguageChanged)
                    {
                        foreach (var item in this.listLayer.Items)
                        {
                            ViewModels.LayerInfo li;
                            if ((li = item as ViewModels.LayerInfo) != null)
                            {
                                li.refreshLanguage();
                            }
                        }
                    }
                }
            }
            catch { }
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            if (listLayer.SelectedIndex != -1)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.MoveLayerToBottom, listLayer.SelectedItem));
                Global.StopGetThumbnailTimer();
                Global.StartGetThumbnailTimer();
            }
        }

        private void BtnFront_Click(object sender, RoutedEventArgs e)
        {
            if (listLayer.SelectedIndex != -1)
            {
                Global.Publish(new GlobalEventArgs(EnumCommandType.MoveLayerToTop, listLayer.SelectedItem));
                Global.StopGetThumbnailTimer();
                Global.StartGetThumbnailTimer();
            }
        }

        /// <summary>
        /// Hit-tests listLayer at a point in its own coordinates and walks up from the hit visual
        /// to the enclosing ListBoxItem; returns null when nothing is hit.
        /// </summary>
        private ListBoxItem GetHitListBoxItem(Point hitPoint)
        {
            var hitTestResult = VisualTreeHelper.HitTest(listLayer, hitPoint);
            if (hitTestResult == null || hitTestResult.VisualHit == null)
            {
                return null;
            }
            return hitTestResult.VisualHit.FindVisualParent<ListBoxItem>(false);
        }

        /// <summary>
        /// The data is the Guid passed to DoDragDrop in the mouse-move handler.
        /// </summary>
        private void listLayer_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var sourceData = (Guid)e.Data.GetData(typeof(Guid));
                var p = e.GetPosition(listLayer);
                var targetItem = GetHitListBoxItem(p);
                ViewModels.LayerInfo dropLi;
                // A drop over no row picks an end of the list: Y exactly 0 means the first layer,
                // any other point, such as blank space below the rows, means the last.
                if (targetItem == null)
                {
                    if (p.Y == 0)
                    {
                        dropLi = listLayer.Items[0] as ViewModels.LayerInfo;
                    }
                    else
                    {
                        dropLi = listLayer.Items[listLayer.Items.Count - 1] as ViewModels.LayerInfo;
                    }
                }
                else
                {
                    dropLi = targetItem.DataContext as ViewModels.LayerInfo;
                }

                // Dropping a layer onto itself publishes nothing.
                if (dropLi != null && sourceData != dropLi.ViewID)
                {
                    Global.Publish(new GlobalEventArgs(EnumCommandType.DragLayerToIndex, new DragLayerParameter(sourceData, dropLi.ViewID)));
                    Global.StopGetThumbnailTimer();
                    Global.StartGetThumbnailTimer();
                }
            }
            catch (Exception ex) { Global.LogError("listLayer_Drop error: " + ex); }
            finally
            {
                // Drag state is cleared whether the drop published, was skipped or failed.
                hasDown = false;
                dragItem = null;
            }
        }

        /// <summary>
        /// hasDown is set only by a press inside the grip strip; both fields are cleared on mouse
        /// up and after a drop.
        /// </summary>
        bool hasDown = false;
        ListBoxItem dragItem = null;
        private void RightPanelView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Point mpos = e.GetPosition(listLayer);
                Vector diff = this.startPoint - mpos;
                // A drag starts only when the left button is still down and the pointer has moved
                // beyond the system minimum drag distance on either axis.
                if (hasDown && e.LeftButton == MouseButtonState.Pressed
                    && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    if (dragItem != null)
                    {
                        ViewModels.LayerInfo li = dragItem.DataContext as ViewModels.LayerInfo;
                        if (li != null)
                        {
                            // DoDragDrop runs until the drag ends, carrying the layer's ViewID as
                            // the data that listLayer_Drop reads back.
                            DragDrop.DoDragDrop(dragItem, li.ViewID, DragDropEffects.Move);
                        }
                    }
                }
            }
            catch (Exception ex) { Global.LogError("RightPanelView_PreviewMouseMove" + ex); }
        }

        private void RightPanelView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            hasDown = false;
            dragItem = null;
        }

        /// <summary>
        /// Selects the whole text on focus and detaches the mouse-down hook, so clicks while
        /// focused place the caret normally.
        /// </summary>
        private void TxtDescription_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb;
            if ((tb = sender as TextBox) != null)
            {
                tb.SelectionLength = tb.Text.Length;
                tb.SelectAll();
                tb.PreviewMouseDown -= TxtDescription_PreviewMouseDown;
            }
        }

        /// <summary>
        /// While the box is unfocused, the first click only focuses it and is marked handled, so
        /// the select-all made in the focus handler is not replaced by a caret.
        /// </summary>
        private void TxtDescription_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb;
            if ((tb = sender as TextBox) != null)
            {
                tb.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Publishes the description change for the LayerInfo in Tag, then re-attaches the
        /// mouse-down hook so the next first click again only focuses.
        /// </summary>
        private void TxtDescription_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb;
            if ((tb = sender as TextBox) != null)
            {
                if (tb.Tag != null)
                {
                    ViewModels.LayerInfo li;
                    if ((li = tb.Tag as ViewModels.LayerInfo) != null)
                    {
                        Global.Publish(new GlobalEventArgs(EnumCommandType.SetLayerDescription, li));
                    }
                }
                tb.PreviewMouseDown += TxtDescription_PreviewMouseDown;
            }
        }

        private void TxtDescription_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void TxtDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The grip element gets the drag cursor, and its width at load becomes dragAreaWidth;
        /// later size changes are not picked up.
        /// </summary>
        private void dragContainer_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe;
            if ((fe = sender as FrameworkElement) != null)
            {
                fe.Cursor = CursorAdorner.DragCursor;
                dragAreaWidth = fe.ActualWidth;
            }
        }
        double dragAreaWidth = 0;
        /// <summary>
        /// Only an explicit false state scrolls the panel to the bottom; a null state does nothing.
        /// </summary>
        private void CbxLayer_Unchecked(object sender, RoutedEventArgs e)
        {
            UserCheckBox cbx;
            if (sender != null && (cbx = sender as UserCheckBox) != null)
            {
                if (cbx.IsChecked.HasValue && cbx.IsChecked.Value == false)
                {
                    rootScrollViewer.ScrollToBottom();
                }
            }
        }

        /// <summary>
        /// This and the three handlers below flip the checkbox when its element is pressed, reading
        /// IsChecked.Value as the current state.
        /// </summary>
        private void cbxNotes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.cbxNotes.IsChecked = !this.cbxNotes.IsChecked.Value;
        }

        private void cbxPersona_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.cbxPersona.IsChecked = !this.cbxPersona.IsChecked.Value;
        }

        private void cbxPersonaEffects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.cbxPersonaEffects.IsChecked = !this.cbxPersonaEffects.IsChecked.Value;
        }

        private void cbxLayer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.cbxLayer.IsChecked = !this.cbxLayer.IsChecked.Value;
        }
    }
}
