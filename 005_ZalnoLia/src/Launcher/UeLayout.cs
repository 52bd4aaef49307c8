using System;

namespace Launcher
{
    /// <summary>
    /// Where and how large the persona window was placed; -1 means not set.
    /// </summary>
    [Serializable]
    public class UeLayout
    {
        public double Left { get; set; } = -1;
        public double Top { get; set; } = -1;
        public double Scale { get; set; } = -1;
        public double DPI { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string DeviceName { get; set; }
        public int WorkAreaLeft { get; set; }
        public int WorkAreaTop { get; set; }
        public int WorkAreaWidth { get; set; }
        public int WorkAreaHeight { get; set; }
        public bool IsDefault { get; set; } = true;
    }
}
