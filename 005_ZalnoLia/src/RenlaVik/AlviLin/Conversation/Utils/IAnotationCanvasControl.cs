using System;
using System.Collections.ObjectModel;
using System.Windows.Ink;
using System.Windows.Input;
using RenlaVik.AlviLin.Infrastructure.Annotation;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;

namespace RenlaVik.AlviLin.Conversation.Utils
{
    /// <summary>
    /// The annotation canvas as the drawing tools see it
    /// </summary>
    public interface IAnotationCanvasControl
    {
        DrawingAttributes DefaultDrawingAttributes { get; }
        EditingMode EditingMode { get; set; }
        Cursor Cursor { get; set; }
        ObservableCollection<AnnotationElementViewModel> Elements { get; }

        void RunAction<T>(T element, bool isAdding = true) where T : AnnotationElementViewModel;
        void RunAction<T>(T action) where T : AnnotationAction;

        event MouseButtonEventHandler MouseDown;
        event MouseEventHandler MouseMove;
        event MouseButtonEventHandler MouseUp;
        event EventHandler<TouchEventArgs> TouchDown;
        event EventHandler<TouchEventArgs> TouchMove;
        event EventHandler<TouchEventArgs> TouchUp;
        event MouseButtonEventHandler ElementMouseDoubleClick;
    }
}
