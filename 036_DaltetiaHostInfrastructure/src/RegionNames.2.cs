/*
 * Names of the Prism regions that the shell's views are placed into; a region is found by its
 * name, so the view host and the code that navigates into it must use the same constant.
 */
using Prism.Regions;

namespace Daltetia.Host.Infrastructure
{
    public static class RegionNames
    {
        /// <summary>
        /// Fields are static readonly, so the names stay fixed once the class is initialized.
        /// </summary>
        public static readonly string NetworksExplorerRegion = "NetworksExplorerRegion";

        public static readonly string DevicesExplorerRegion = "DevicesExplorerRegion";

        public static readonly string DeviceFeatureDetailRegion = "DeviceFeatureDetailRegion";

        public static readonly string ChannelLogsFeatureDetailRegion = "ChannelLogsFeatureDetailRegion";

        public static readonly string MultiDeviceFirmwareUpdateRegion = "MultiDeviceFirmwareUpdateRegion";

        public static readonly string DrivesExplorerRegion = "DrivesExplorerRegion";

        public static readonly string DriveFeatureDetailRegion = "DriveFeatureDetailRegion";

        public static readonly string TuneExplorerRegion = "TuneExplorerRegion";

        public static readonly string TuneExplorerFloatingCommandsRegion = "TuneExplorerFloatingCommandsRegion";

        public static readonly string TuneFeatureDetailRegion = "TuneFeatureDetailRegion";

        public static readonly string TuneGroupDetailRegion = "TuneGroupDetailRegion";

        public static readonly string ModulePresetsExplorerRegion = "ModulePresetsExplorerRegion";

        public static readonly string ModulePresetsFeatureDetailRegion = "ModulePresetsFeatureDetailRegion";

        public static readonly string SessionsRegion = "SessionsRegion";

        public static readonly string FullModeRegion = "FullModeRegion";

        public static readonly string ToolbarRegion = "ToolbarRegion";

        /// <summary>
        /// FlyoutService looks up this region to find flyout views by name; a view in it must
        /// implement IFlyoutView and derive from the MahApps Flyout to be toggled.
        /// </summary>
        public static readonly string FlyoutRegion = "FlyoutRegion";

        public static readonly string RightWindowCommandsRegion = "RightWindowCommandsRegion";

        public static readonly string LeftWindowCommandsRegion = "LeftWindowCommandsRegion";

        public static readonly string MenuBarCanvasCommandsRegion = "MenuBarCanvasCommandsRegion";
    }
}
