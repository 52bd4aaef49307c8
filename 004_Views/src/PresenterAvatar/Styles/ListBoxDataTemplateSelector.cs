/*
 * Chooses between two templates for Avatar items based on their thumbnail string.
 */
using PresenterAvatar.Models;
using System.Windows;
using System.Windows.Controls;

namespace PresenterAvatar.Styles
{
    public class ListBoxDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var avatar = item as Avatar;

            // string.Contains is ordinal and case-sensitive, so any thumbnail text containing
            // lowercase "add" anywhere takes FirstDefaultDataTemplate. Everything else takes
            // SecondCustomDataTemplate.
            if (avatar.ImageThumb.Contains("add"))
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
    }
}
