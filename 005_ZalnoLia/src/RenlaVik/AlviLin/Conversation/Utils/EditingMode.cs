namespace RenlaVik.AlviLin.Conversation.Utils
{
    public enum EditingMode
    {
        None,
        Ink,
        Text,
        Emoji
    }
}
