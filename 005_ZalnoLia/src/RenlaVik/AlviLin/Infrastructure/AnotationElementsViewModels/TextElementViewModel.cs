/*
 * Text annotation element carrying its content and the font, brush and border settings used to
 * show it. The constructor places it at a point with a given font size and color and sets fixed
 * defaults. The text tool toggles IsEnabled to open and close the element for editing, and
 * ResizeThumb keeps Width between MinWidth and MaxWidth.
 */
using System.Windows;
using System.Windows.Media;

namespace RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels
{
    public class TextElementViewModel : AnnotationElementViewModel
    {
        private Thickness _margin;
        private string _text;
        private Brush _background;
        private double _fontSize;
        private FontFamily _fontFamily;
        private FontStyle _fontStyle;
        private FontWeight _fontWeight;
        private FontStretch _fontStretch;
        private Brush _foreground;
        private Thickness _borderThickness;
        private bool _isEnabled;

        /// <summary>
        /// ResizeThumb's left handle changes this by the same step as Width.
        /// </summary>
        private double _actualWidth;
        private double _minWidth;
        private double _maxWidth;

        public Thickness Margin { get { return _margin; } set { SetProperty(ref _margin, value); } }
        public string Text { get { return _text; } set { SetProperty(ref _text, value); } }
        public Brush Background { get { return _background; } set { SetProperty(ref _background, value); } }
        public double FontSize { get { return _fontSize; } set { SetProperty(ref _fontSize, value); } }
        public FontFamily FontFamily { get { return _fontFamily; } set { SetProperty(ref _fontFamily, value); } }
        public FontStyle FontStyle { get { return _fontStyle; } set { SetProperty(ref _fontStyle, value); } }
        public FontWeight FontWeight { get { return _fontWeight; } set { SetProperty(ref _fontWeight, value); } }
        public FontStretch FontStretch { get { return _fontStretch; } set { SetProperty(ref _fontStretch, value); } }
        public Brush Foreground { get { return _foreground; } set { SetProperty(ref _foreground, value); } }
        public Thickness BorderThickness { get { return _borderThickness; } set { SetProperty(ref _borderThickness, value); } }
        public bool IsEnabled { get { return _isEnabled; } set { SetProperty(ref _isEnabled, value); } }

        public double ActualWidth { get { return _actualWidth; } set { SetProperty(ref _actualWidth, value); } }
        public double MinWidth { get { return _minWidth; } set { SetProperty(ref _minWidth, value); } }
        public double MaxWidth { get { return _maxWidth; } set { SetProperty(ref _maxWidth, value); } }

        public TextElementViewModel(Point point, double size, Color color)
        {
            ElementType = "Text";
            Left = point.X;
            Top = point.Y;
            Margin = new Thickness(0, 0, 0, 0);
            // Starts empty; the text tool removes a still-empty element when input ends or the
            // tool is deactivated.
            Text = string.Empty;
            Background = Brushes.Transparent;
            FontSize = size;
            FontFamily = new FontFamily("Verdana");
            FontStyle = FontStyles.Normal;
            FontWeight = FontWeights.Light;
            FontStretch = FontStretches.Condensed;
            Foreground = new SolidColorBrush(color);
            BorderThickness = new Thickness(1, 1, 1, 1);
            // Created enabled; the text tool sets it to false on the next press or on
            // deactivation.
            IsEnabled = true;
            // Width bounds for resizing: a shrink past the current width snaps to 40, growth past
            // 500 snaps to 500, and the left handle stops before reaching 40.
            MinWidth = 40;
            MaxWidth = 500;
        }
    }
}
