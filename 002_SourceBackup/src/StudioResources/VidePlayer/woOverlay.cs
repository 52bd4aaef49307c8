/*
 * Code-behind that only initializes the control's component and defines no state or handlers.
 */
using System.Windows.Controls;

namespace StudioResources.VidePlayer {
    
    
    /// <summary>
    /// woOverlay
    /// </summary>
    public partial class woOverlay : UserControl {
        
        public woOverlay() {
            InitializeComponent();
        }
    }
}
