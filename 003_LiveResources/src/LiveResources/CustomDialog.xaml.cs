/*
 * Shows a message window whose title, message, main and NG button texts and margins, and NG button
 * visibility are dependency properties the caller sets before showing it. The close, main and NG
 * buttons each raise their own Direct routed event on the dialog and then go through CloseWindow.
 * CloseWindow receives true for the main button and false for the other two. Because CloseWindow
 * tolerates a window that is not modal, the same handlers work whether the dialog was opened with
 * Show or ShowDialog.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using System.CodeDom;

namespace LiveResources
{
    /// <summary>
    ///  ダイアログ用ウィンドウ
    /// </summary>
    public partial class CustomDialog : Window
    {
        /// <summary>
        /// ダイアログヘッダーの依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty MessageTitleProperty =
            DependencyProperty.Register(
            "MessageTitle",
             typeof(string),
             typeof(CustomDialog));

        /// <summary>
        /// ダイアログメッセージの依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
            "Message",
             typeof(string),
             typeof(CustomDialog));

        /// <summary>
        /// ダイアログのボタンマージンの依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty ButtonContentMarginProperty =
            DependencyProperty.Register(
             "ButtonContentMargin",
             typeof(Thickness),
             typeof(CustomDialog));

        /// <summary>
        /// ダイアログのボタンの文字の依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register(
            "ButtonContent",
             typeof(string),
             typeof(CustomDialog));

        /// <summary>
        /// NG用のダイアログのボタンマージンの依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty NGButtonContentMarginProperty =
            DependencyProperty.Register(
             "NGButtonContentMargin",
             typeof(Thickness),
             typeof(CustomDialog));

        /// <summary>
        /// ダイアログのボタンの文字の依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty NGButtonContentProperty =
            DependencyProperty.Register(
            "NGButtonContent",
             typeof(string),
             typeof(CustomDialog));

        /// <summary>
        /// NG用のボタンの表示状態の依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty NGButtonVisibilityProperty =
            DependencyProperty.Register(
            "NGButtonVisibility",
             typeof(Visibility),
             typeof(CustomDialog),
             new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 自分が定義する新しいイベントを定義
        /// </summary>
        public static RoutedEvent CloseClickEvent =
            EventManager.RegisterRoutedEvent("CloseClick", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(CustomDialog));

        /// <summary>
        /// 自分が定義するボタンクリック時の新しいイベントを定義
        /// </summary>
        public static RoutedEvent DialogButtonClickEvent =
            EventManager.RegisterRoutedEvent("DialogButtonClick", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(CustomDialog));

        /// <summary>
        /// 自分が定義するボタンクリック時の新しいイベントを定義
        /// </summary>
        public static RoutedEvent NGDialogButtonClickEvent =
            EventManager.RegisterRoutedEvent("NGDialogButtonClick", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(CustomDialog));

        #region メッセージ管理アクセサ
        /// <summary>
        /// ダイアログ見出し文字列のアクセサ
        /// </summary>
        public string MessageTitle {
            get {
                // Title and message have no default metadata, so an unset one reads null.
                return (string)base.GetValue(MessageTitleProperty);
            }
            set {
                base.SetValue(MessageTitleProperty, value);
            }
        }

        /// <summary>
        /// ダイアログメッセージのアクセサ
        /// </summary>
        public string Message {
            get {
                return (string)base.GetValue(MessageProperty);
            }
            set {
                base.SetValue(MessageProperty, value);
            }
        }
        #endregion

        #region ボタンのコンテンツ管理アクセサ
        /// <summary>
        /// ダイアログのボタンのマージンのアクセサ
        /// </summary>
        public Thickness ButtonContentMargin {
            get {
                // Both button margins were registered without metadata and read as a zero
                // Thickness until set.
                return (Thickness)base.GetValue(ButtonContentMarginProperty);
            }
            set {
                base.SetValue(ButtonContentMarginProperty, value);
            }
        }

        /// <summary>
        /// ダイアログのボタンの文字列のアクセサ
        /// </summary>
        public string ButtonContent {
            get {
                return (string)base.GetValue(ButtonContentProperty);
            }
            set {
                base.SetValue(ButtonContentProperty, value);
            }
        }

        /// <summary>
        /// ダイアログのボタンのマージンのアクセサ
        /// </summary>
        public Thickness NGButtonContentMargin {
            get {
                return (Thickness)base.GetValue(NGButtonContentMarginProperty);
            }
            set {
                base.SetValue(NGButtonContentMarginProperty, value);
            }
        }

        /// <summary>
        /// ダイアログのボタンの文字列のアクセサ
        /// </summary>
        public string NGButtonContent {
            get {
                return (string)base.GetValue(NGButtonContentProperty);
            }
            set {
                base.SetValue(NGButtonContentProperty, value);
            }
        }

        /// <summary>
        /// NG用のボタンの表示状態のアクセサ
        /// </summary>
        public Visibility NGButtonVisibility {
            get {
                // Defaults to Collapsed through the registered metadata, so the NG button takes no
                // space unless the caller sets it to Visible.
                return (Visibility)base.GetValue(NGButtonVisibilityProperty);
            }
            set {
                base.SetValue(NGButtonVisibilityProperty, value);
            }
        }
        #endregion

        #region クロスリスナー
        // Provide CLR accessors for the event
        public event RoutedEventHandler CloseClick {
            // Direct routing means only handlers attached to this dialog instance receive the
            // event; it neither bubbles nor tunnels.
            add { AddHandler(CloseClickEvent, value); }
            remove { RemoveHandler(CloseClickEvent, value); }
        }

        protected void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised before closing, so subscribers still see an open window with its
            // properties intact. The close button reports false, the same as the NG button.
            RaiseEvent(new RoutedEventArgs(CloseClickEvent));
            CloseWindow(false);
        }
        #endregion

        #region ダイアログボタンクロスリスナー
        // Provide CLR accessors for the event
        public event RoutedEventHandler DialogButtonClick {
            add { AddHandler(DialogButtonClickEvent, value); }
            remove { RemoveHandler(DialogButtonClickEvent, value); }
        }

        protected void _dialogButton_Click(object sender, RoutedEventArgs e)
        {
            // Within this class, this is the one path that ends the dialog with true, so a modal
            // caller sees true only after the main button was clicked.
            RaiseEvent(new RoutedEventArgs(DialogButtonClickEvent));
            CloseWindow(true);
        }
        #endregion

        #region NG用ダイアログボタンクロスリスナー
        // Provide CLR accessors for the event
        public event RoutedEventHandler NGDialogButtonClick {
            add { AddHandler(NGDialogButtonClickEvent, value); }
            remove { RemoveHandler(NGDialogButtonClickEvent, value); }
        }

        protected void _ngdialogButton_Click(object sender, RoutedEventArgs e)
        {
            // Same order as the other buttons: first notify NGDialogButtonClick handlers, then
            // close with false. Callers can tell NG from close only by which event fired, not by
            // DialogResult.
            RaiseEvent(new RoutedEventArgs(NGDialogButtonClickEvent));
            CloseWindow(false);
        }
        #endregion

        #region クロスリスナー
        private void CustomDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing the main button on load lets Enter or Space act on it without a click.
            this.DialogButton.Focus();
        }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CustomDialog(double mainGridWidth = 356)
        {
            // The width argument defaults to 356. It is applied to main_grid only after
            // InitializeComponent, because that call creates the named element.
            InitializeComponent();

            // main_gridの幅を変更する
            this.main_grid.Width = mainGridWidth;
            InitializeComponent();

            // Focus is set in Loaded rather than here because the button cannot take focus before
            // the window is shown.
            this.Loaded += CustomDialog_Loaded;
        }

        #endregion

        #region イベントハンドラ

        /// <summary>
        /// ダイアログ終了処理
        /// </summary>
        /// <param name="ret">ダイアログ終了結果</param>
        private void CloseWindow(bool ret)
        {
            // ダイアログを閉じる
            try
            {
                // Setting DialogResult throws InvalidOperationException when the window was not
                // opened with ShowDialog; catching it lets the same close path serve modeless use.
                this.DialogResult = ret;
            }
            catch (System.InvalidOperationException) { }

            // Close also covers the modeless case, where the assignment threw and nothing else
            // closed the window.
            this.Close();
        }

        #endregion

        #region コントロールのクリックイベント

        /// <summary>
        /// マウスダウンイベントハンドラ
        /// </summary>
        private void HeaderBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging its header border.
            DragMove();
        }

        #endregion
    }
}
