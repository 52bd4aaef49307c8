namespace Launcher.Studio.Common.Extensions
{
    public static class LongExtensions
    {
        public static double ToMegabytes(this long bytes)
        {
            return bytes / 1024.0 / 1024.0;
        }
    }
}
