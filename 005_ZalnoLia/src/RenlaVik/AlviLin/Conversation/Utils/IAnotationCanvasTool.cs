namespace RenlaVik.AlviLin.Conversation.Utils
{
    /// <summary>
    /// A drawing tool that works on an annotation canvas while it is active
    /// </summary>
    public interface IAnotationCanvasTool
    {
        void ActivateTool(IAnotationCanvasControl anotationCanvasControl);
        void DeactivateTool();
    }
}
