/*
 * Serializable record pairing a shortcut name with its key character and WPF key code.
 */
using System;
using System.Windows.Input;

namespace Launcher.Studio.Models.Project
{
   [Serializable]
   public  class ShortcutEntityModel
    {
       public string Name { get; set; }
       public string KeyChar { get; set; }
       public Key KeyCode { get; set; }
    }
}
