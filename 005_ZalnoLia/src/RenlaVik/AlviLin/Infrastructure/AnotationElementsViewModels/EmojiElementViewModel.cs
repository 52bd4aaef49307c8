/*
 * Emoji annotation placed at a point, showing a fixed image loaded from the application's pack
 * resources, and enabled from creation.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels
{
    public class EmojiElementViewModel : AnnotationElementViewModel
    {
        private double _width = 36;
        private double _height = 36;

        private bool _isEnabled;
        private ImageSource _source;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }


        /// <summary>
        /// Declared with new, so these hide the base Width and Height. Code typed as
        /// EmojiElementViewModel sees these fields, starting at 36. Code typed as the base class,
        /// such as the thumbs, sees the base values.
        /// </summary>
        public new double Width
        {
            get { return _width; }
            set { SetProperty(ref _width, value); }
        }
        public new double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); }
        }

        public ImageSource Source
        {
            get { return _source; }
            set { SetProperty(ref _source, value); }
        }

        public EmojiElementViewModel(Point point, double size, Color color)
        {
            ElementType = "Emoji";
            Left = point.X;
            Top = point.Y;
            IsEnabled = true;

            _source = new BitmapImage(
                        new Uri(
                            "pack://application:,,,/LiveResources;component/Assets/Annotation/e7.png", UriKind.Absolute));
        }
    }
}
