namespace RenlaVik.AlviLin.Conversation.Utils
{
    public enum ToolType
    {
        ToolTypePencil,
        ToolTypeMarker
    }
}
