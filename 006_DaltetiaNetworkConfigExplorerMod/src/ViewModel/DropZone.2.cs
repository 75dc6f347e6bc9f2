/*
 * Registers an attached string property, ZoneId, whose default is null, with static methods that
 * set it on a UIElement or read it back as a string.
 */
using System.Windows;

namespace Daltetia.NetworkConfig.Explorer.Module.ViewModel
{
    public static class DropZone
    {
        public static readonly DependencyProperty ZoneIdProperty = DependencyProperty.RegisterAttached("ZoneId", typeof(string), typeof(DropZone), new PropertyMetadata(null));
        public static void SetZoneId(UIElement element, string value) => element.SetValue(ZoneIdProperty, value);
        public static string GetZoneId(UIElement element) => (string)element.GetValue(ZoneIdProperty);
    }
}
