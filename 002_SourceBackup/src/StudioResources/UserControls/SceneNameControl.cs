/*
 * Shows a scene name in a templated TextBox that becomes editable on a double-click and commits on
 * Enter or when focus leaves. A double-click on the template's container turns CanEdit on, and its
 * change callback focuses the box and selects the text. Pressing Return, or leaving the box,
 * copies the text into SceneName and turns CanEdit off; the callback then moves focus on and
 * scrolls the text back to its start. The txtSceneName field is cached in OnApplyTemplate and
 * shared by the event handlers and the delayed start of editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace StudioResources.UserControls
{
    /// <summary>
    /// 场景名称编辑控件
    /// </summary>
    public class SceneNameControl : UserControl
    {
        /// <summary>
        /// The committed name. It receives the TextBox text only when an edit ends, not on each
        /// keystroke.
        /// </summary>
        public static readonly DependencyProperty SceneNameProperty =
         DependencyProperty.Register("SceneName", typeof(string), typeof(SceneNameControl));


        /// <summary>
        /// Edit-mode flag. Every change runs OnCanEditChanged, which drives focus and selection.
        /// </summary>
        public static readonly DependencyProperty CanEditProperty = DependencyProperty.Register("CanEdit",
            typeof(bool), typeof(SceneNameControl), new PropertyMetadata(OnCanEditChanged));

        private TextBox txtSceneName;

        static SceneNameControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SceneNameControl), new FrameworkPropertyMetadata(typeof(SceneNameControl)));
        }

        #region properties
        /// <summary>
        /// 场景名称
        /// </summary>
        public string SceneName
        {
            get { return (string)GetValue(SceneNameProperty); }
            set { SetValue(SceneNameProperty, value); }
        }
        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool CanEdit
        {
            get { return (bool)GetValue(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            Grid container = this.Template.FindName("container", this) as Grid;
            if (container != null)
            {
                container.PreviewMouseLeftButtonDown += container_PreviewMouseLeftButtonDown;
            }

            txtSceneName = this.Template.FindName("txtSceneName", this) as TextBox;

            if (txtSceneName != null)
            {
                txtSceneName.LostFocus += txtSceneName_LostFocus;
                txtSceneName.KeyDown += txtSceneName_KeyDown;
            }

        }

        private void txtSceneName_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                // Return commits only in edit mode, so pressing it while not editing leaves
                // SceneName untouched.
                if(CanEdit)
                {
                    SceneName = txtSceneName.Text;
                    // Turning CanEdit off moves focus away and raises LostFocus. CanEdit is
                    // already false by then, so that handler does not commit a second time.
                    CanEdit = false;
                }
            }
           
        }

        private void txtSceneName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (CanEdit)
            {
                SceneName = txtSceneName.Text;
                CanEdit = false;
            }
        }

        private static void OnCanEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SceneNameControl control = d as SceneNameControl;
            if (control != null)
            {
                bool isCanEdit = (bool)e.NewValue;
                // The static callback has no access to the instance field, so it looks the TextBox
                // up in the template. It returns early if no template has been applied yet.
                TextBox txtBox = control.Template == null ? null : control.Template.FindName("txtSceneName", control) as TextBox;
                if (txtBox == null) return;

                if (isCanEdit)
                {
                    //设置光标显示到名称的最后
                    txtBox.Focus();
                    // The SelectAll call right after this replaces the caret-only position with a
                    // selection of the whole name.
                    txtBox.CaretIndex = txtBox.Text.Length;
                    //设置选择整体文字
                    txtBox.SelectAll();
                }
                else
                {
                    //设置光标失去焦点
                    //将横向滚动条设置在最左边
                    txtBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    // After focus has moved on, a long name is scrolled back so that its start is
                    // visible.
                    txtBox.ScrollToHorizontalOffset(0);
                }
            }
        }




        //双击控件显示编辑功能
        private void container_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            // A single click starts a 500 ms one-shot timer kept in the element's Tag. When it
            // elapses on a pool thread, the Dispatcher stops and disposes it on the UI thread.
            if (e.ClickCount == 1)
            {
                System.Timers.Timer timer = new System.Timers.Timer(500);
                timer.AutoReset = false;
                timer.Elapsed += (o, ex) =>
                    element.Dispatcher.Invoke(new Action(() =>
                    {
                        System.Timers.Timer delayTimer = (System.Timers.Timer)element.Tag;
                        delayTimer.Stop();
                        delayTimer.Dispose();
                    }));
                timer.Start();
                element.Tag = timer;
            }
            // On a double-click, the pending timer is disposed. After a 200 ms sleep on a
            // background task, the UI thread focuses the box and turns editing on. If Tag holds no
            // timer, nothing happens.
            if (e.ClickCount > 1)
            {
                System.Timers.Timer delayTimer = element.Tag as System.Timers.Timer;
                if (delayTimer != null)
                {
                    delayTimer.Stop();
                    delayTimer.Dispose();
                    System.Threading.Tasks.Task.Factory.StartNew(new Action(() =>
                    {
                        System.Threading.Thread.Sleep(200);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (txtSceneName != null)
                            {

                                txtSceneName.Focus();
                                CanEdit = true;
                               
                            }
                        }), System.Windows.Threading.DispatcherPriority.Normal, null);
                    }));
                }
            }
        }



    }

}
