/*
 * Chooses between two templates depending on whether the bound item is a sequence of more than one
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.TemplateSelectors {
    public sealed class SingleOrMultipleTemplateSelector : DataTemplateSelector {
        public override DataTemplate? SelectTemplate(object item, DependencyObject container) {
            IEnumerable<object>? items = item as IEnumerable<object>;
            DataTemplate? selectedTemplate = SingleItemTemplate;
            // Only reference-type sequences match IEnumerable<object>: a List<int> of 3 items, a
            // one-item list and a non-sequence all get the single-item template.
            if(items != null && items.Count() > 1) {
                selectedTemplate = MultipleItemTemplate;
            }
            return selectedTemplate;
        }

        public DataTemplate? SingleItemTemplate { get; set; }
        public DataTemplate? MultipleItemTemplate { get; set; }
    }
}
