namespace Launcher
{
    /// <summary>
    /// Computes the left edge (in pixels) of a persona position preset
    /// </summary>
    public delegate double PresetFunction();
}
