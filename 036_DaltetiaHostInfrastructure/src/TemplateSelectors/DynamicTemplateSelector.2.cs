/*
 * Picks a data template by the item's runtime type from a list of type and template pairs attached
 * to the container or inherited from an ancestor, falling back to the base selector, which returns
 * null.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.TemplateSelectors
{
    public sealed class DynamicTemplateSelector : DataTemplateSelector
    {
        public static readonly DependencyProperty DynamicTemplatesProperty =
            DependencyProperty.RegisterAttached("DynamicTemplates", typeof (TemplateCollection),
                typeof (DynamicTemplateSelector),
                new FrameworkPropertyMetadata(new TemplateCollection(),
                    FrameworkPropertyMetadataOptions.Inherits));


        public static TemplateCollection GetDynamicTemplates(UIElement element)
        {
            return (TemplateCollection) element.GetValue(DynamicTemplatesProperty);
        }

        public static void SetDynamicTemplates(UIElement element, TemplateCollection collection)
        {
            element.SetValue(DynamicTemplatesProperty, collection);
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(container is UIElement))
                return base.SelectTemplate(item, container);

            var list = GetDynamicTemplates(container as UIElement);

            if (list == null || !list.Any())
                return base.SelectTemplate(item, container);


            // The first entry whose type the item is an instance of wins, subclasses included:
            // with object to A then string to B, a string item gets A, so list specific types
            // first.
            foreach (var item2 in list)
                if (item2.Value.IsInstanceOfType(item))
                    return item2.DataTemplate;


            return base.SelectTemplate(item, container);
        }
    }
}
