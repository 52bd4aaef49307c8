/*
 * Picks one of three templates for a list item based on the item's AnimationState.
 */
using System.Windows;
using System.Windows.Controls;
using PresenterAvatar.Models;

namespace PresenterAvatar.Styles
{
    public class ListBoxActionDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The checks run in order. A state containing AvatarAction.TYPING_PRESET_STATE gets
            // ThirdCustomDataTemplate. A non-AvatarAction item, or a null or empty state, gets
            // FirstDefaultDataTemplate. Any other state gets SecondCustomDataTemplate.
            AvatarAction res = item as AvatarAction;

            if (res != null && res.AnimationState != null && res.AnimationState.Contains(AvatarAction.TYPING_PRESET_STATE))
            {
                return ThirdCustomDataTemplate;
            }
            else if (res == null || string.IsNullOrEmpty(res.AnimationState))
            {
                return FirstDefaultDataTemplate;
            }
            else
            {
                return SecondCustomDataTemplate;
            }
        }

        public DataTemplate FirstDefaultDataTemplate { get; set; }
        public DataTemplate SecondCustomDataTemplate { get; set; }
        public DataTemplate ThirdCustomDataTemplate { get; set; }
    }
}
