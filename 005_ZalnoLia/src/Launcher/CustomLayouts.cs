using System;

namespace Launcher
{
    /// <summary>
    /// The four custom persona layouts (P1-P4).
    /// </summary>
    [Serializable]
    public class CustomLayouts
    {
        public UeLayout[] Layouts { get; set; } = new UeLayout[] { new UeLayout(), new UeLayout(), new UeLayout(), new UeLayout() };
    }
}
