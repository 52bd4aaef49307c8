using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Launcher.Studio.Annotation.Adorners
{
    /// <summary>
    /// The frame drawn around the selection, with a resize thumb at each corner.
    /// The selected content sits inside it at the Total* margins.
    /// </summary>
    public class CursorSelectionBox : Grid
    {
        public const double CornerThumbWidthValue = 12.0;

        private readonly Border moveThumb;
        private readonly Rectangle[] cornerThumbs = new Rectangle[4];

        public CursorSelectionBox()
        {
            Brush frameBrush = new SolidColorBrush(Color.FromRgb(0x2D, 0x8C, 0xFF));
            Children.Add(new Border()
            {
                BorderBrush = frameBrush,
                BorderThickness = new Thickness(1),
                Margin = new Thickness(CornerThumbWidthValue / 2.0),
                IsHitTestVisible = false
            });
            moveThumb = new Border()
            {
                Background = Brushes.Transparent,
                Margin = new Thickness(CornerThumbWidthValue / 2.0)
            };
            Children.Add(moveThumb);

            HorizontalAlignment[] horizontal = { HorizontalAlignment.Left, HorizontalAlignment.Right, HorizontalAlignment.Left, HorizontalAlignment.Right };
            VerticalAlignment[] vertical = { VerticalAlignment.Top, VerticalAlignment.Top, VerticalAlignment.Bottom, VerticalAlignment.Bottom };
            for (int i = 0; i < cornerThumbs.Length; i++)
            {
                cornerThumbs[i] = new Rectangle()
                {
                    Width = CornerThumbWidthValue,
                    Height = CornerThumbWidthValue,
                    Fill = Brushes.White,
                    Stroke = frameBrush,
                    StrokeThickness = 1,
                    HorizontalAlignment = horizontal[i],
                    VerticalAlignment = vertical[i]
                };
                Children.Add(cornerThumbs[i]);
            }
        }

        public double CornerThumbWidth
        {
            get { return CornerThumbWidthValue; }
        }

        public EnumResizeType ReSizeType { get; set; }

        public Visibility MoveThumbVisibility
        {
            get { return moveThumb.Visibility; }
            set { moveThumb.Visibility = value; }
        }

        public Visibility CornerThumbVisibility
        {
            get { return cornerThumbs[0].Visibility; }
            set
            {
                foreach (Rectangle thumb in cornerThumbs)
                {
                    thumb.Visibility = value;
                }
            }
        }

        public double TotalMarginLeft
        {
            get { return CornerThumbWidthValue / 2.0; }
        }

        public double TotalMarginTop
        {
            get { return CornerThumbWidthValue / 2.0; }
        }

        public double TotalMarginRight
        {
            get { return CornerThumbWidthValue / 2.0; }
        }

        public double TotalMarginBottom
        {
            get { return CornerThumbWidthValue / 2.0; }
        }

        public double TotalMarginHorizontal
        {
            get { return TotalMarginLeft + TotalMarginRight; }
        }

        public double TotalMarginVertical
        {
            get { return TotalMarginTop + TotalMarginBottom; }
        }
    }
}
