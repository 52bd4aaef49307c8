using System;
using System.Windows;
using Launcher.Studio.Common.MockDatas;

namespace Launcher
{
    /// <summary>
    /// The list of keyboard shortcuts (the settings' Shortcuts page) in its own window
    /// </summary>
    public partial class ShortcutListWindow : Window
    {
        public ShortcutListWindow()
        {
            // the Shortcuts page reads Settings.Default.Shortcuts: filled as the Studio settings window fills it
            ShortcutMockData.GetDataShortcuts();
            InitializeComponent();
        }

        // closed by its own close button: the control panel opens a new one next time
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ControlPanel controlPanel = ((App)Application.Current).m_newControlPanel;
            if (controlPanel != null && controlPanel._shortcutListWindow == this)
            {
                controlPanel._shortcutListWindow = null;
                controlPanel.btn_system_keys.IsChecked = false;
            }
        }
    }
}
