/*
 * A Slider subclass that adds no members or behavior of its own.
 */
using System.Windows.Controls;

namespace StudioResources.VidePlayer {
    
    
    /// <summary>
    /// PlayerSlider
    /// </summary>
    public class PlayerSlider : Slider {
        
        public PlayerSlider() {
        }
    }
}
