/*
 * A CheckBox whose OnKeyDown drops the numeric-pad and main-keyboard plus and minus keys before
 * the base handler sees them, so those keys cannot set or clear the check. Every other key reaches
 * the base handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StudioResources.UserControls
{
    public class UserCheckBox : CheckBox
    {
        static UserCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserCheckBox), new FrameworkPropertyMetadata(typeof(UserCheckBox)));
        }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            if(e.Key == Key.Add || e.Key == Key.Subtract || e.Key == Key.OemMinus ||  e.Key == Key.OemPlus)
            {
                return;
            }
            else
            {
                base.OnKeyDown(e);
            }
            
        }
    }
}
