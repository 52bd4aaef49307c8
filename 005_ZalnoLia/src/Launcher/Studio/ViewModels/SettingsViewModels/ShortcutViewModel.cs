/*
 * Holds a list of shortcut models; Shortcuts stays null until something assigns it.
 */
using System.Collections.Generic;
using Launcher.Studio.Models.Project;
namespace Launcher.Studio.ViewModels.SettingsViewModels
{
    public class ShortcutViewModel
    {
        public List<ShortcutEntityModel> Shortcuts { get; set; }
        public ShortcutViewModel()
        {
        }
    }
}
