/*
 * Lists message box outcomes; values start at 1, so the default value 0 names none of them.
 */
namespace StudioResources.UserControls 
{ 
    public enum PresenterMessageBoxResult 
    { 
        FirstOption = 1, 
        SecondOption = 2,
        OK = 3,
        Cancel = 4,
        Yes = 5,
        No = 6
    } 
}
