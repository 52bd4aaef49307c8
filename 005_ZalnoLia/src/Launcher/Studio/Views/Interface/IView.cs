using System;
using System.Windows;

namespace Launcher.Studio.Views.Interface
{
    public interface IView
    {
        ViewType TypeOfView { get; }
        Guid ViewID { get; }
        bool IsLocked { get; set; }
        bool IsVisable { get; set; }
        string Description { get; set; }
        Point Position { get; set; }
        Size ViewSize { get; set; }
        bool CanEdit { get; }
        bool CanMovingWhenEdit { get; }
    }
}
