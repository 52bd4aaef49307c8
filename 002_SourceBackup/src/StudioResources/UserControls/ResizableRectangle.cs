/*
 * Declares enums for four resize corners and three edit modes.
 */
using System.Windows;

using System.Windows.Controls;

namespace StudioResources.UserControls
{
    public enum EnumResizeType
    {
        TopLeft,
        BottomLeft,
        TopRight,
        BottomRight
    } 
    /// <summary>
    /// None is declared last, so default(EditMode) is Dragging (0), not None.
    /// </summary>
    public enum EditMode
    {
        Dragging,
        Stretching,
        None
    }
}
