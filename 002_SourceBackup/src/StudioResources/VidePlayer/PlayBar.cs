/*
 * Code-behind that only loads the control's component, with no logic of its own.
 */
using System.Windows.Controls;

namespace StudioResources.VidePlayer {
    
    
    /// <summary>
    /// PlayBar
    /// </summary>
    public partial class PlayBar : UserControl {
        
        public PlayBar() {
            InitializeComponent();
        }
    }
}
