using System;
using System.Windows.Input;

namespace LiveResources
{
    public class NoCameraFoundPopupViewModel
    {
        public event EventHandler Closed;

        public NoCameraFoundPopupViewModel(string title, string content, string buttonContent)
        {
            Title = title;
            Content = content;
            ButtonContent = buttonContent;
            CloseCommand = new RelayCommand(o => Closed?.Invoke(this, EventArgs.Empty));
        }

        public string Title { get; private set; }
        public string Content { get; private set; }
        public string ButtonContent { get; private set; }
        public ICommand CloseCommand { get; private set; }
    }
}
