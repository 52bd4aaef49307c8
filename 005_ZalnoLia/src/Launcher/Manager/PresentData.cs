using System.Runtime.InteropServices;

namespace Launcher.Manager
{
    /// <summary>
    /// One frame for the virtual camera driver: ShareMemoryHelper packs the numbers into a text header, then Data and Canvas.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PresentData
    {
        public int Width;
        public int Height;
        public int PersonaWidth;
        public int PersonaHeight;
        public int PersonaLeft;
        public int PersonaTop;
        public int CanvasWidth;
        public int CanvasHeight;
        public int Action;
        public int BufferSize;
        public bool PersonaOn;
        public string Background;
        public string Id;
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        public byte[] Data;
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        public byte[] Canvas;
        public double Opacity;
        public int FlipMode;
        public int ShowSplashBg;
    }
}
