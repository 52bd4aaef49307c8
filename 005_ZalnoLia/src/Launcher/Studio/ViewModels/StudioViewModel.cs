/*
 * Two WPF template selectors give each tab its body and header templates. Each selector picks its
 * home template when the tab's content view model is a ProjectManageViewModel, and its project
 * template otherwise.
 */
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Launcher.Studio.ViewModels
{
    #region Template Selector Helper
    public class TabControlViewSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a TabItemModel. Any other type throws InvalidCastException, and a
            // null item throws when its content view model is read.
            TabItemModel tabModel = ((TabItemModel)item);
            if (tabModel.CurrentTabContentViewModel is ProjectManageViewModel)
            {
                return this.HomeTabTemplate;
            }
            return this.ProjectTemplate;
        }
        public DataTemplate HomeTabTemplate { get; set; }
        public DataTemplate ProjectTemplate { get; set; }
    }

    public class TabHeaderSelector : DataTemplateSelector
    {
        /// <summary>
        /// Uses the same test as TabControlViewSelector, so a tab's header and body stay matched.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            TabItemModel tabModel = ((TabItemModel)item);
            if (tabModel.CurrentTabContentViewModel is ProjectManageViewModel)
            {
                return this.HomeHeaderTemplate;
            }
            return this.ProjectHeaderTemplate;
        }
        /// <summary>
        /// Returns null if unset.
        /// </summary>
        public DataTemplate HomeHeaderTemplate { get; set; }
        public DataTemplate ProjectHeaderTemplate { get; set; }
    }
    #endregion
}
