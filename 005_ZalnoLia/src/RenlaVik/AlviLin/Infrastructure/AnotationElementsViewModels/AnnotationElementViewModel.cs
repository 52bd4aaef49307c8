/*
 * Base view model for annotation elements, holding position, size, bounds and a type tag, each a
 * field behind SetProperty. MoveThumb and ResizeThumb move and resize elements by writing Left,
 * Top, Width and Height. ResizeThumb reads MinLeft, MaxLeft, MinTop and MaxTop as a pencil
 * stroke's extent. For text, it compares LastChangedHeight with InitialHeight. Subclass
 * constructors set ElementType to Text, Pencil or Emoji.
 */
using System.Windows;

namespace RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels
{
    public class AnnotationElementViewModel : TestAnn.Common.ObservableObject
    {
        private double _left;
        private double _top;
        private double _minLeft;
        private double _minTop;
        private double _maxLeft;
        private double _maxTop;
        private double _width;
        private double _height;
        private double _initialWidth;
        private double _initialHeight;
        private double _lastChangedHeight;
        private string _elementType;

        public double Left { get { return _left; } set { SetProperty(ref _left, value); } }
        public double Top { get { return _top; } set { SetProperty(ref _top, value); } }
        public double MinLeft { get { return _minLeft; } set { SetProperty(ref _minLeft, value); } }
        public double MinTop { get { return _minTop; } set { SetProperty(ref _minTop, value); } }
        public double MaxLeft { get { return _maxLeft; } set { SetProperty(ref _maxLeft, value); } }
        public double MaxTop { get { return _maxTop; } set { SetProperty(ref _maxTop, value); } }
        public double Width { get { return _width; } set { SetProperty(ref _width, value); } }
        public double Height { get { return _height; } set { SetProperty(ref _height, value); } }
        public double InitialWidth { get { return _initialWidth; } set { SetProperty(ref _initialWidth, value); } }
        public double InitialHeight { get { return _initialHeight; } set { SetProperty(ref _initialHeight, value); } }
        public double LastChangedHeight { get { return _lastChangedHeight; } set { SetProperty(ref _lastChangedHeight, value); } }
        public string ElementType { get { return _elementType; } set { SetProperty(ref _elementType, value); } }
    }
}
