/*
 * Picks one of two list item templates from the RoleType string alone and ignores the item, so
 * every item in a list gets the same template.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScreenRecorderPlus.EasyPay.TemplateSelectors
{
    class ListBoxTemplateSelector : DataTemplateSelector
    {
        public string RoleType
        {
            get;
            set;
        }

        public DataTemplate OriginalDataTemplate
        {
            get;
            set;
        }

        public DataTemplate CurrentDataTemplate
        { 
            get; 
            set; 
        }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only the exact, case-sensitive text b selects CurrentDataTemplate; null or any other
            // value falls back to OriginalDataTemplate.
            if ("b".Equals(RoleType))
            {
                return CurrentDataTemplate;
            }
            else
            {
                return OriginalDataTemplate;

            }
        }

    }
}
