using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.TemplateSelectors
{
    /// <summary>
    /// Picks MultipleItemTemplate only for an IEnumerable&lt;object&gt; item with more than one
    /// element; anything else uses SingleItemTemplate.
    /// </summary>
    public sealed class SingleOrMultipleTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        ///     Gets or sets the single item template.
        /// </summary>
        /// <value>The single item template.</value>
        public DataTemplate SingleItemTemplate { get; set; }

        /// <summary>
        ///     Gets or sets the multiple item template.
        /// </summary>
        /// <value>The multiple item template.</value>
        public DataTemplate MultipleItemTemplate { get; set; }

        /// <summary>
        ///     When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate"></see> based on custom
        ///     logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        ///     Returns a <see cref="T:System.Windows.DataTemplate"></see> or null. The default value is null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var enumerableItem = item as IEnumerable<object>;

            var template = SingleItemTemplate;
            // Count() enumerates the whole sequence; an item that is not IEnumerable<object>, such
            // as a value-type list, counts as a single item.
            if (enumerableItem != null && enumerableItem.Count() > 1)
            {
                template = MultipleItemTemplate;
            }

            return template;
        }
    }
}
