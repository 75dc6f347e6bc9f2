/*
 * Declares an attached string property, ZoneId, that XAML elements can carry to tag themselves as
 * drop zones.
 */
using System.Windows;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    public static class DropZone
    {
        /// <summary>
        /// The default is null, so GetZoneId returns null for untagged elements.
        /// </summary>
        public static readonly DependencyProperty ZoneIdProperty =
            DependencyProperty.RegisterAttached("ZoneId",
                                              typeof(string),
                                              typeof(DropZone),
                                              new PropertyMetadata(null));

        public static void SetZoneId(UIElement element, string value) => element.SetValue(ZoneIdProperty, value);
        public static string GetZoneId(UIElement element) => (string)element.GetValue(ZoneIdProperty);
    }
}
