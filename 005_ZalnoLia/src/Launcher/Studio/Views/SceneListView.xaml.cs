/*
 * Code-behind for a scene list that lets the user press on a scene and drag it to a new position.
 * A press records the scene under the pointer. Later moves first test a 20-unit threshold, then
 * shift the dragged scene and push its neighbours aside through their render offsets, while a
 * timer scrolls the list when the pointer nears an edge. Release turns the final offset into a
 * target index, reorders both the scene list and the project's clip list, and clears all render
 * state. Shared fields carry state between these handlers. The view also handles onboarding UI and
 * provides ancestor-search helpers.
 */
using Launcher.Manager;
using Launcher.Studio.Common;
using Launcher.Studio.Models.Project;
using Launcher.Studio.ViewModels;
using Launcher.Studio.Views.HomePage;
using psy;
using StudioResources.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Launcher.Studio.Views
{
    /// <summary>
    /// Interaction logic for SceneListView.xaml
    /// </summary>
    public partial class SceneListView : UserControl
    {
        /// <summary>
        /// Pointer position at the press, in lstScene coordinates; it is the origin for the drag
        /// threshold.
        /// </summary>
        private Point downPoint;
        /// <summary>
        /// Last pointer position seen. Move deltas are measured from it, and the scroll timer reads
        /// its Y to pick a scroll zone.
        /// </summary>
        private Point previousMovePoint;
        private int distance = 50;
        private int speed = 18;

        /// <summary>
        /// Created on first use and then reused, so the Tick handler is attached only once.
        /// </summary>
        private DispatcherTimer scrollTimer;
        /// <summary>
        /// Assigned by scrollViewer_Loaded; the timer does nothing until it is set.
        /// </summary>
        private ScrollViewer sv;
        /// <summary>
        /// Mouse moves are ignored unless a press inside the gesture grid came first.
        /// </summary>
        private bool hasMouseDown = false;

        /// <summary>
        /// Model of the scene under the press, or null when the press hit no list item; every drag
        /// step acts on it.
        /// </summary>
        private SceneEntityModel pageItemDataModel = null;
        /// <summary>
        /// Container of the pressed scene; its z-order and cursor change during a drag.
        /// </summary>
        private ListBoxItem currentPageItem;
        /// <summary>
        /// Scale applied to the dragged scene. Pointer deltas are divided by it to give render
        /// units, and render units are multiplied by it to give scroll pixels.
        /// </summary>
        private const double draggingRenderScale = 0.8625;
        /// <summary>
        /// Set when the press lands on a scene name; while true, no drag can start.
        /// </summary>
        private bool isEditingSceneName = false;
        private System.Threading.Thread clickdone = null;

        /// <summary>
        /// Bounds within which the dragged scene's horizontal offset is clamped.
        /// </summary>
        private const double MIN_RenderDistanceX = -8;
        private const double MAX_RenderDistanceX = 30;

        #region onboarding events
        /// <summary>
        /// Bubbling event raised when the first onboarding step's next button is clicked, so that
        /// an ancestor can advance the onboarding.
        /// </summary>
        public static readonly RoutedEvent Step1ToNextStepEvent = EventManager.RegisterRoutedEvent("Step1ToNextStepEvent", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventArgs<object>), typeof(SceneListView));

        public event RoutedEventHandler Step1
        {
            add { AddHandler(Step1ToNextStepEvent, value); }
            remove { RemoveHandler(Step1ToNextStepEvent, value); }
        }
        #endregion

        /// <summary>
        /// The global subscription is tied to Loaded and Unloaded, so the handler is registered
        /// only while the view is in the tree.
        /// </summary>
        public SceneListView()
        {
            InitializeComponent();
            Loaded += SceneListView_Loaded;

            Unloaded += SceneListView_Unloaded;
        }

        private void SceneListView_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.UnSubscribe(OnSubscribeGlobalEvent);
        }

        /// <summary>
        /// Reacts only to ResetSceneList events whose parameter text equals this view's project ID;
        /// events for other projects are ignored. Any exception, such as one from a missing view
        /// model, is logged and not rethrown.
        /// </summary>
        private void OnSubscribeGlobalEvent(GlobalEventArgs args)
        {
            try
            {
                if (args == null)
                    return;
                if (args.CommandType == EnumCommandType.ResetSceneList)
                {
                    if (args != null && args.Parameters != null && ViewModel.ProjectModel.ProjectID == args.Parameters.ToString())
                    {
                        RestAllPageRenderItems();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnSubscribeGlobalEvent error: " + ex);
            }
        }

        private void SceneListView_Loaded(object sender, RoutedEventArgs e)
        {
            Global.Subscribe(OnSubscribeGlobalEvent);
        }

        /// <summary>
        /// Null when the DataContext is not a SceneListViewModel.
        /// </summary>
        public SceneListViewModel ViewModel
        {
            get { return this.DataContext as SceneListViewModel; }
        }

        /// <summary>
        /// Opens the onboarding window at the main window's top-left corner. A maximized main
        /// window is restored first, and the onboarding window is told that it was maximized.
        /// </summary>
        public void ShowOnBoardingStep()
        {
            WindowManager.OnBoardingWindow = new OnBoardingView();

            //if current window size is max, also need restore to the normal for onboarding steps window
            if (WindowManager.CurrentStatus == WindowStatus.Maxmize)
            {
                (WindowManager.MainWindow as ProjectMainView).DoNormal();
                (WindowManager.OnBoardingWindow as OnBoardingView).IsNeedMaxmized = true;
            }
            // An owned window stays above its owner, so the onboarding window cannot fall behind
            // the main window.
            WindowManager.OnBoardingWindow.Owner = WindowManager.MainWindow;
            WindowManager.OnBoardingWindow.Left = WindowManager.MainWindow.Left;
            WindowManager.OnBoardingWindow.Top = WindowManager.MainWindow.Top;

            WindowManager.OnBoardingWindow.Show();
        }

        private void btnNextStep_Click(object sender, RoutedEventArgs e)
        {
            // The popup closes before the event is raised, so the next step does not appear under
            // it.
            popupOnBoardingStep1.IsOpen = false;
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(Step1ToNextStepEvent, this);
            RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// Marking the feedback as handled suppresses WPF's default boundary feedback when a touch
        /// pan reaches the end of the list.
        /// </summary>
        private void List_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        #region drag support
        /// <summary>
        /// The timer ticks every 10 ms. Calling this while the timer is running only starts it
        /// again.
        /// </summary>
        private void StartScrollTimer()
        {
            if (scrollTimer == null)
            {
                scrollTimer = new DispatcherTimer();
                scrollTimer.Interval = TimeSpan.FromSeconds(.01);
                scrollTimer.Tick += new EventHandler(timer_Tick);
            }
            scrollTimer.Start();
        }

        private void StopScrollTimer()
        {
            if (scrollTimer != null)
            {
                scrollTimer.Stop();
            }
        }

        /// <summary>
        /// Auto-scrolls while a scene is dragged near an edge. Each band is measured from the edge,
        /// and the step grows as the pointer gets closer. Beyond 235 the step is 2, beyond 205 it
        /// is 5, and beyond 185 it is 8. The bottom band is tested first, so it wins if a short
        /// container puts the pointer in both bands.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (sv != null)
                {
                    // Example: with a container 800 high and pointer Y at 610, 565 ≤ 610 holds and
                    // 615 ≤ 610 fails, while 595 ≤ 610 holds, so the list scrolls down by 5 per
                    // tick.
                    if ((container.ActualHeight - 235) <= previousMovePoint.Y)
                    {
                        if ((container.ActualHeight - 185) <= previousMovePoint.Y)
                        {
                            if (pageItemDataModel != null && pageItemDataModel.IsDragging)
                                ScrollToVerticalOffset(sv, 8);
                        }
                        else if ((container.ActualHeight - 205) <= previousMovePoint.Y)
                        {
                            if (pageItemDataModel != null && pageItemDataModel.IsDragging)
                                ScrollToVerticalOffset(sv, 5);
                        }
                        else
                        {
                            if (pageItemDataModel != null && pageItemDataModel.IsDragging)
                                ScrollToVerticalOffset(sv, 2);
                        }
                    }
                    else if (previousMovePoint.Y < 235)
                    {
                        if (previousMovePoint.Y < 185)
                        {
                            if (pageItemDataModel != null && pageItemDataModel.IsDragging)
                                ScrollToVerticalOffset(sv, -8, true);
                        }
                        else if (previousMovePoint.Y < 205)
                        {
                            if (pageItemDataModel != null && pageItemDataModel.IsDragging)
                                ScrollToVerticalOffset(sv, -5, true);
                        }
                        else
                        {
                            if (pageItemDataModel != null && pageItemDataModel.IsDragging)
                                ScrollToVerticalOffset(sv, -2, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var app = Application.Current as App;
                if (app != null && app.m_logger != null)
                {
                    app.m_logger.Log(Severity.Error, "Auto scroll timer_Tick error: " + ex);
                }
            }
        }

        /// <summary>
        /// Scrolls by the step times the drag scale, but adds the unscaled step to the dragged
        /// scene's RenderDistanceY, so the scene stays under the still pointer. Example: step 8
        /// scrolls 6.9 px and adds 8. A step that would pass either end is skipped in full, not
        /// clamped. Neighbours are not rearranged here; that waits for the next mouse move.
        /// </summary>
        private void ScrollToVerticalOffset(ScrollViewer sv, double distanceY, bool scrollUp = false)
        {
            double y = sv.VerticalOffset + draggingRenderScale * distanceY;
            if (scrollUp)
            {
                if (y >= 0)
                {
                    sv.ScrollToVerticalOffset(y);
                    pageItemDataModel.RenderDistanceY += distanceY;
                }
            }
            else
            {
                if (y <= sv.ExtentHeight - sv.ActualHeight)
                {
                    sv.ScrollToVerticalOffset(y);
                    pageItemDataModel.RenderDistanceY += distanceY;
                }
            }
        }

        /// <summary>
        /// Starts a drag once the button is still down, no name edit is active, and the Manhattan
        /// distance from the press exceeds 20. Example: press at (10,10) and pointer at (25,18)
        /// give 15 + 8 = 23, so the drag begins. The scene's X offset is reset, it is shrunk to the
        /// drag scale, and its cursor becomes the drag image with its hotspot at (14,14).
        /// </summary>
        private void CheckDraggingScene()
        {
            try
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed && isEditingSceneName == false)
                {
                    Point curContentPoint = Mouse.GetPosition(lstScene);
                    // This local, not the field of the same name, holds the threshold distance.
                    double distance = Math.Abs(curContentPoint.X - downPoint.X) + Math.Abs(curContentPoint.Y - downPoint.Y);
                    if (distance > 20)
                    {
                        ViewModel.CanThumbMove = true;
                        if (pageItemDataModel != null)
                        {
                            //change page item to be dragging
                            pageItemDataModel.IsDragging = true;
                            pageItemDataModel.RenderDistanceX = 0;
                            pageItemDataModel.DraggingScale = draggingRenderScale;
                            if (currentPageItem != null)
                            {
                                string path = StudioResources.UserControls.MouseManager.GetAbsolutePath("Images\\Cursors\\drag.png");
                                currentPageItem.Cursor = StudioResources.UserControls.MouseManager.CreateCursor(path, 14, 14);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("TouchDrag error: " + ex);
            }
        }

        /// <summary>
        /// The name-edit flag is cleared on every press; the scene-name handler sets it again when
        /// the press lands on a name.
        /// </summary>
        private void gestureGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isEditingSceneName = false;
            downPoint = e.GetPosition(lstScene);
            previousMovePoint = downPoint;
            hasMouseDown = true;

            SetCurrentPageItem(downPoint);
        }

        /// <summary>
        /// Hit-tests at the point and climbs the visual tree to the enclosing ListBoxItem, whose
        /// DataContext must be a scene model. The model is cleared first, so a press on empty space
        /// leaves no drag target. The found item gets the highest z-index so it draws over its
        /// neighbours while dragged.
        /// </summary>
        private void SetCurrentPageItem(Point hitPoint, bool isTouch = false)
        {
            pageItemDataModel = null;
            var mouseClickVisual = VisualTreeHelper.HitTest(lstScene, hitPoint);
            if (mouseClickVisual == null || mouseClickVisual.VisualHit == null)
                return;

            currentPageItem = mouseClickVisual.VisualHit.FindVisualParent<ListBoxItem>();
            if (currentPageItem == null)
                return;
            var clip = currentPageItem.DataContext as SceneEntityModel;
            if (currentPageItem == null || clip == null)
                return;

            Panel.SetZIndex(currentPageItem, Int32.MaxValue); //the show current page item at top
            pageItemDataModel = clip;
            currentPageItem.ReleaseMouseCapture();
        }

        /// <summary>
        /// Resets scale and offsets on every scene and renumbers PageIndex in list order. Later
        /// drags compute positions from PageIndex, so it must match the list after any move.
        /// </summary>
        private void RestAllPageRenderItems()
        {
            if (ViewModel != null && ViewModel.SceneList != null)
            {
                int pageIndex = 0;
                foreach (var pageSceneItem in ViewModel.SceneList)
                {
                    pageSceneItem.DraggingScale = 1;
                    pageSceneItem.RenderDistanceX = 0;
                    pageSceneItem.RenderDistanceY = 0;
                    pageSceneItem.PageIndex = pageIndex++;
                }
            }
        }

        /// <summary>
        /// Turns the final vertical offset into a count of slots crossed. Items in the drag
        /// direction are walked and their heights summed. Each item passed in full counts, and the
        /// item where the sum first exceeds the offset counts only if more than half of it was
        /// passed. Example: heights of 100, start 2, offset 160. Item 3 gives 100, so the count is
        /// 1; item 4 gives 200, and 200 - 160 = 40 &lt; 50, so the target is 4. With an offset of
        /// 130, 70 is not below 50 and the target is 3.
        /// </summary>
        private void EndDragging()
        {
            try
            {
                var end = pageItemDataModel;
                var start = end.PageIndex;
                int pageOffset = 0;
                double accuOffset = 0;
                var endTotalRenderY = end.RenderDistanceY;
                if (end.RenderDistanceY > 0)
                {
                    // The loop ends at the list bounds, so the computed index stays in range. An
                    // offset of exactly zero takes the upward branch and yields no move.
                    for (int i = start + 1; i < ViewModel.SceneList.Count; i++)
                    {
                        accuOffset += ViewModel.SceneList[i].PageHeight;
                        if (accuOffset > endTotalRenderY)
                        {
                            if (accuOffset - endTotalRenderY < 0.5 * ViewModel.SceneList[i].PageHeight)
                                pageOffset++;
                            break;
                        }
                        pageOffset++;
                    }
                }
                else
                {
                    for (int i = start - 1; i >= 0; i--)
                    {
                        accuOffset += ViewModel.SceneList[i].PageHeight;
                        if (accuOffset > -endTotalRenderY)
                        {
                            if (accuOffset + endTotalRenderY < 0.5 * ViewModel.SceneList[i].PageHeight)
                                pageOffset++;
                            break;
                        }
                        pageOffset++;
                    }
                }
                int pageIndex = end.RenderDistanceY > 0 ? end.PageIndex + pageOffset : end.PageIndex - pageOffset;
                var tempScene = ViewModel.SceneList[pageIndex];
                if (start != pageIndex)
                {
                    // The project's clip list is changed the same way: the clip at the old index
                    // is removed and reinserted at the target, clamped to the list's length. This
                    // happens only when the old index exists in the clip list. Index is then
                    // renumbered from 0.
                    ViewModel.SceneList.Move(start, pageIndex);
                    if (ViewModel.ProjectModel != null && start < ViewModel.ProjectModel.ClipLst.Count)
                    {
                        var clip = ViewModel.ProjectModel.ClipLst[start];
                        ViewModel.ProjectModel.ClipLst.Remove(clip);
                        ViewModel.ProjectModel.ClipLst.Insert(Math.Min(pageIndex, ViewModel.ProjectModel.ClipLst.Count), clip);
                    }
                    for (int i = 0; i < ViewModel.SceneList.Count; i++)
                        ViewModel.SceneList[i].Index = i;
                }
                // Runs whether or not the scene moved, so a drag dropped back in place still loses
                // its offsets and scale.
                RestAllPageRenderItems();
                currentPageItem.Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                var app = Application.Current as App;
                if (app != null && app.m_logger != null)
                {
                    app.m_logger.Log(Severity.Error, "DraggingPageItem error: " + ex);
                }
            }
        }

        /// <summary>
        /// Live preview during a drag. The offset is scaled, then items in the drag direction are
        /// walked; each item whose half-height is covered becomes the destination, and its height
        /// is used up. Items between the origin and the destination shift by the dragged scene's
        /// height against the drag, other items return to 0, and the dragged scene keeps its own
        /// offset. Example: dragged height 100 at index 1 with offset 120 gives 103.5. Item 2, 100
        /// high, passes the 50 test, and y drops to 3.5. Item 3 fails, so item 2 moves by -100.
        /// </summary>
        private void AdjustRenderPositionWhenDragging(SceneEntityModel dragPageItem)
        {
            try
            {
                if (ViewModel != null && ViewModel.SceneList != null)
                {
                    if (dragPageItem != null)
                    {
                        double y = dragPageItem.RenderDistanceY * draggingRenderScale;
                        int destPageIndex = dragPageItem.PageIndex;
                        if (dragPageItem.RenderDistanceY > 0)
                        {
                            for (int i = dragPageItem.PageIndex + 1; i < ViewModel.SceneList.Count; i++)
                            {
                                if (y < 0.5 * ViewModel.SceneList[i].PageHeight)
                                    break;
                                destPageIndex = i;
                                y -= ViewModel.SceneList[i].PageHeight;
                            }
                            foreach (var pageItem in ViewModel.SceneList)
                            {
                                if (pageItem.PageIndex != dragPageItem.PageIndex)
                                {
                                    if (pageItem.PageIndex > dragPageItem.PageIndex && pageItem.PageIndex <= destPageIndex)
                                        pageItem.RenderDistanceY = -dragPageItem.PageHeight;
                                    else
                                        pageItem.RenderDistanceY = 0;
                                }
                            }
                        }
                        else
                        {
                            for (int i = dragPageItem.PageIndex - 1; i >= 0; i--)
                            {
                                if (-y < 0.5 * ViewModel.SceneList[i].PageHeight)
                                    break;
                                destPageIndex = i;
                                y += ViewModel.SceneList[i].PageHeight;
                            }
                            foreach (var pageItem in ViewModel.SceneList)
                            {
                                if (pageItem.PageIndex != dragPageItem.PageIndex)
                                {
                                    if (pageItem.PageIndex >= destPageIndex && pageItem.PageIndex < dragPageItem.PageIndex)
                                        pageItem.RenderDistanceY = dragPageItem.PageHeight;
                                    else
                                        pageItem.RenderDistanceY = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var app = Application.Current as App;
                if (app != null && app.m_logger != null)
                {
                    app.m_logger.Log(Severity.Error, "DraggingPageItem error: " + ex);
                }
            }
        }

        /// <summary>
        /// Only moves made with the button pressed over a drag target count. Before the drag
        /// starts, each move re-tests the threshold. After that, the delta divided by the drag
        /// scale is added to the offsets. X is clamped to [-8, 30], while Y accumulates freely and
        /// drives the neighbour preview.
        /// </summary>
        private void gestureGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (hasMouseDown == false) return;

                if (pageItemDataModel != null && e.LeftButton == MouseButtonState.Pressed)
                {
                    Point curContentPoint = e.GetPosition(lstScene);
                    Vector previousOffset = curContentPoint - previousMovePoint;
                    previousMovePoint = curContentPoint;
                    if (pageItemDataModel.IsDragging)
                    {
                        // This fails only when the pointer lies in both bands, which needs a
                        // container 330 high or less. In that case the delta is dropped, because
                        // previousMovePoint was already updated.
                        if ((container.ActualHeight - 165) > curContentPoint.Y || curContentPoint.Y > 165)
                        {
                            double diffRenderDistanceX = pageItemDataModel.RenderDistanceX + previousOffset.X / draggingRenderScale;
                            pageItemDataModel.RenderDistanceX = Math.Max(MIN_RenderDistanceX, Math.Min(diffRenderDistanceX, MAX_RenderDistanceX));
                            pageItemDataModel.RenderDistanceY += previousOffset.Y / draggingRenderScale;
                            AdjustRenderPositionWhenDragging(pageItemDataModel);
                        }
                        // This band, at 245, is wider than the timer's 235 zones, so between 235
                        // and 245 the timer runs but does not scroll.
                        if ((container.ActualHeight - 245) <= curContentPoint.Y || curContentPoint.Y < 245)
                            StartScrollTimer();
                        else
                            StopScrollTimer();
                    }
                    else
                    {
                        CheckDraggingScene();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnGestureGrid_PreviewTouchMove error:" + ex);
            }
        }

        /// <summary>
        /// Ends the gesture. The z-order is restored and thumb movement turned off. An active drag
        /// stops the timer and clears IsDragging before committing the move. The pressed scene is
        /// then selected if another scene was selected, so a plain click without a drag also
        /// changes the selection.
        /// </summary>
        private void gestureGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                hasMouseDown = false;
                if (currentPageItem != null)
                {
                    Panel.SetZIndex(currentPageItem, 0);
                }

                ViewModel.CanThumbMove = false;
                if (pageItemDataModel != null)
                {
                    if (pageItemDataModel.IsDragging)
                    {
                        StopScrollTimer();
                        pageItemDataModel.IsDragging = false;
                        EndDragging();
                    }
                    if (ViewModel.SelectedScene != null && ViewModel.SelectedScene.ID != pageItemDataModel.ID)
                    {
                        lstScene.SelectedItem = pageItemDataModel;
                    }
                }
                if (currentPageItem != null)
                {
                    currentPageItem.ReleaseMouseCapture();
                }
            }
            catch (Exception ex)
            {
                Global.LogError("OnPreviewMouseLeftButtonUp error:" + ex);
            }
        }

        /// <summary>
        /// Records each item's measured height and list position when its container loads; the drag
        /// logic sums these heights. IndexOf gives -1 for a scene not in the list.
        /// </summary>
        private void pageItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is FrameworkElement sceneSlot) 
                {
                    if (sceneSlot.DataContext is SceneEntityModel sceneEntityModel)
                    {
                        sceneEntityModel.PageHeight = sceneSlot.ActualHeight;
                        sceneEntityModel.PageIndex = ViewModel.SceneList.IndexOf(sceneEntityModel);
                    }

                }
            }
            catch (Exception ex)
            {
                var app = Application.Current as App;
                if (app != null && app.m_logger != null)
                {
                    app.m_logger.Log(Severity.Error, "pageItem_Loaded error: " + ex);
                }
            }
        }

        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            sv = sender as ScrollViewer;
        }

        /// <summary>
        /// Sets the name-edit flag only when the press falls inside the control's rendered bounds,
        /// which blocks dragging until the next press.
        /// </summary>
        private void sceneName_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement control = sender as FrameworkElement;
            if (control != null)
            {
                Point point = e.GetPosition(control);
                if (point.X >= 0 && point.X <= control.RenderSize.Width && point.Y >= 0 && point.Y <= control.RenderSize.Height)
                {
                    isEditingSceneName = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Closes the first onboarding popup, clears the current onboarding steps, and invokes the
        /// rename handler, if any, with a null sender and args.
        /// </summary>
        private void BGTextButton_Click(object sender, RoutedEventArgs e)
        {
            popupOnBoardingStep1.IsOpen = false;
            Global.currentOnOnBoardingSteps = null;
            if (Global.RenameOnboardingProjectEvent != null)
                Global.RenameOnboardingProjectEvent.Invoke(null, null);
        }

        private void lstScene_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Up and Down as handled keeps the ListBox from moving its selection with the
            // arrow keys.
            if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }

        /// <summary>
        /// Each scene click runs the view model's delete-eligibility command with a null parameter.
        /// </summary>
        private void PageItem_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.SetSceneCanBeDeleteCommand.Execute(null);
            }
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Walks the logical Parent chain and returns the nearest ancestor of type T. The search
        /// stops with null at the first parent that is not a FrameworkElement.
        /// </summary>
        public static T FindParent<T>(this FrameworkElement element) where T : class
        {
            if (element != null)
            {
                FrameworkElement parent = element.Parent as FrameworkElement;

                while (parent != null)
                {
                    if (parent is T)
                        return parent as T;

                    parent = parent.Parent as FrameworkElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the visual tree through VisualTreeHelper.GetParent and returns the nearest
        /// ancestor of type T, or null at the root. With includeSelf, the element itself is checked
        /// first.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject element, bool includeSelf = false) where T : class
        {
            if (element != null)
            {
                if (includeSelf == true)
                {
                    if (element as T != null) return element as T;
                }
                DependencyObject parent = VisualTreeHelper.GetParent(element);

                while (parent != null)
                {
                    if (parent is T)
                        return parent as T;

                    parent = VisualTreeHelper.GetParent(parent);
                }
            }

            return null;
        }
    }
}
