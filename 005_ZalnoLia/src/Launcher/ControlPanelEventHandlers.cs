namespace Launcher
{
    public delegate void ButtonClickedHandler(string name);

    public delegate bool PanelClosingHandler();

    public delegate void QuestionMarkClickHandler();

    public delegate void NetworkChangedHandler(bool isAvailable);

    public delegate void HideSilhouetteHandler();

    public delegate void SaveCustomLayoutHandler(int index);

    public delegate bool CustomLayoutEnabledHandler(int index);
}
