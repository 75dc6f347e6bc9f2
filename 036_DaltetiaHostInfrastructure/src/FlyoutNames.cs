/*
 * String keys used to pick a flyout view by name.
 */
namespace Daltetia.Host.Infrastructure
{
    public static class FlyoutNames
    {
        public static string AboutFlyout = "AboutFlyout";
        public static string UpdatesFlyout = "UpdatesFlyout";
        public static string ShellSettingsFlyout = "ShellSettingsFlyout";
        /// <summary>
        /// Matching uses the value, not the field name, so a view for this flyout must report its
        /// FlyoutName spelled exactly as this value.
        /// </summary>
        public static string OutputFlyout = "OuputFlyout";
        public static string VirtualDevicesSelectorFlyout = "VirtualDevicesSelectorFlyout";
        public static string GarsanixInspectorFlyout = "GarsanixInspectorFlyout";
        public static string AuthenticationFlyout = "AuthenticationFlyout";
        public static string BackgroundTasksFlyout = "BackgroundTasksFlyout";
    }
}
