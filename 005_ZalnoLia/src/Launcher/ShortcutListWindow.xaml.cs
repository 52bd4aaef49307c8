using System.Windows;

namespace Launcher
{
    /// <summary>
    /// The list of keyboard shortcuts (the settings' Shortcuts page) in its own window
    /// </summary>
    public partial class ShortcutListWindow : Window
    {
        public ShortcutListWindow()
        {
            InitializeComponent();
        }
    }
}
