namespace Launcher.Studio.Annotation
{
    /// <summary>
    /// 0-6 are the values of InkCanvasEditingMode; the others are the canvas' own modes.
    /// </summary>
    public enum InkPadEditingMode
    {
        None = 0,
        Ink = 1,
        GestureOnly = 2,
        InkAndGesture = 3,
        Select = 4,
        EraseByPoint = 5,
        EraseByStroke = 6,
        EraseByRect,
        CursorSelect,
        Drag,
        Shape,
        Sticky,
        LowerThird,
        Magnifier
    }
}
