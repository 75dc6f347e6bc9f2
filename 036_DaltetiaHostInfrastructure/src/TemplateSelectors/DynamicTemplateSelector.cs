/*
 * Picks a DataTemplate by matching the item's runtime type against a list of type-to-template
 * pairs taken from the container, falling back to the base selector when nothing applies.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Daltetia.Host.Infrastructure.TemplateSelectors {
    public sealed class DynamicTemplateSelector : DataTemplateSelector {
        /// <summary>
        /// Registered as inheriting, so a collection set on an ancestor element is seen by the
        /// containers below it.
        /// </summary>
        public static readonly DependencyProperty DynamicTemplatesProperty =
            DependencyProperty.RegisterAttached(
                "DynamicTemplates", typeof(TemplateCollection), typeof(DynamicTemplateSelector),
                new FrameworkPropertyMetadata(new TemplateCollection(), FrameworkPropertyMetadataOptions.Inherits));

        public static TemplateCollection GetDynamicTemplates(UIElement element) {
            return (TemplateCollection)element.GetValue(DynamicTemplatesProperty);
        }

        public static void SetDynamicTemplates(UIElement element, TemplateCollection collection) {
            element.SetValue(DynamicTemplatesProperty, collection);
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            // Only UI elements can carry the attached collection; other containers go straight to
            // the default.
            if(container is not UIElement) return base.SelectTemplate(item, container);
            var templates = GetDynamicTemplates(container as UIElement);
            if(templates == null || !templates.Any()) return base.SelectTemplate(item, container);
            // The first match in list order wins, and IsInstanceOfType also matches subclasses, so
            // a base-type entry listed first hides later derived-type entries.
            foreach(var t in templates)
                if(t.Value.IsInstanceOfType(item)) return t.DataTemplate;
            return base.SelectTemplate(item, container);
        }
    }
}
