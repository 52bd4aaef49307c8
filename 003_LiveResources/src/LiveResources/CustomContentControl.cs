using System.Windows;
using System.Windows.Controls;

namespace LiveResources
{
    /// <summary>
    /// カスタマイズされたコンテンツコントロール
    /// </summary>
    public class CustomContentControl : ContentControl
    {
        #region Public変数

        /// <summary>
        /// 木組み表示部(StackPanel)の座標を指定する依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty MainStackPanelMarginProperty =
            DependencyProperty.Register(
            "MainStackPanelMargin",
             typeof(Thickness),
             typeof(CustomContentControl),
             new FrameworkPropertyMetadata(
                 new Thickness(5),
                 FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// 描画する矢印のマージンを指定する依存関係プロパティを登録
        /// </summary>
        public static readonly DependencyProperty AnchorMarginProperty =
            DependencyProperty.Register(
             "AnchorMargin",
             typeof(Thickness),
             typeof(CustomContentControl));

        /// <summary>
        /// Defaults to false and redraws the control when it changes through AffectsRender, whereas
        /// MainStackPanelMargin above defaults to a uniform 5 and re-runs measure and arrange.
        /// </summary>
        public static readonly DependencyProperty IsHorizontalArrowProperty =
            DependencyProperty.Register(
            "IsHorizontalArrow",
             typeof(bool),
             typeof(CustomContentControl),
             new FrameworkPropertyMetadata(
                false,
                 FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region メソッド

        /// <summary>
        /// スタティックコンストラクタ
        /// </summary>
        static CustomContentControl()
        {
            // Points the default style key at this type so WPF applies a theme style keyed by
            // CustomContentControl rather than the ContentControl one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomContentControl),
                new FrameworkPropertyMetadata(typeof(CustomContentControl)));
        }

        #endregion

        #region アクセサ

        /// <summary>
        /// 木組み部(StackPanel)の座標(アクセサ)
        /// </summary>
        public Thickness MainStackPanelMargin {
            get {
                // These wrappers only forward to the property system. Bindings and styles bypass
                // them, so validation or side effects belong in property metadata callbacks, not
                // here.
                return (Thickness)base.GetValue(MainStackPanelMarginProperty);
            }
            set {
                base.SetValue(MainStackPanelMarginProperty, value);
            }
        }

        /// <summary>
        /// 描画する矢印のマージン(アクセサ)
        /// </summary>
        public Thickness AnchorMargin {
            get {
                // AnchorMargin was registered without metadata, so it reads as a zero Thickness
                // until set, and a change starts no layout or render pass by itself.
                return (Thickness)base.GetValue(AnchorMarginProperty);
            }
            set {
                base.SetValue(AnchorMarginProperty, value);
            }
        }


        /// <summary>
        /// 矢印を横向きにするか否か
        /// </summary>
        public bool IsHorizontalArrow {
            get {
                return (bool)base.GetValue(IsHorizontalArrowProperty);
            }
            set {
                base.SetValue(IsHorizontalArrowProperty, value);
            }
        }

        #endregion
    }
}
