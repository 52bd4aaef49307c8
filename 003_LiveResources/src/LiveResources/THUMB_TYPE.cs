namespace LiveResources
{
    public enum THUMB_TYPE
    {
        TRIANGLE_DOWN,
        TRIANGLE_UP
    }
}
