namespace StudioResources.UserControls 
{ 
    public enum PresenterMessageBoxResult 
    { 
        FirstOption = 1, 
        SecondOption = 2 
    } 
}
