namespace Launcher
{
    /// <summary>
    /// Data context of the control panel's stream expander list
    /// </summary>
    public class ExpanderListViewModel
    {
    }
}
