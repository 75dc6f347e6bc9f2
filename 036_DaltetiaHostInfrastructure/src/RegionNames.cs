/*
 * Names the UI regions that views are placed into. Each value is the same text as its field name,
 * so code that registers a region and code that looks it up agree only while both use these fields
 * or the same text.
 */
namespace Daltetia.Host.Infrastructure
{
    public static class RegionNames
    {
        /// <summary>
        /// The regions for network and device explorers.
        /// </summary>
        public static readonly string NetworksExplorerRegion = "NetworksExplorerRegion";
        public static readonly string DevicesExplorerRegion = "DevicesExplorerRegion";

        public static readonly string DeviceFeatureDetailRegion = "DeviceFeatureDetailRegion";

        /// <summary>
        /// The detail regions for channel logs and for firmware updates across several devices.
        /// </summary>
        public static readonly string ChannelLogsFeatureDetailRegion = "ChannelLogsFeatureDetailRegion";
        public static readonly string MultiDeviceFirmwareUpdateRegion = "MultiDeviceFirmwareUpdateRegion";

        /// <summary>
        /// The regions for the drives explorer and its detail view.
        /// </summary>
        public static readonly string DrivesExplorerRegion = "DrivesExplorerRegion";
        public static readonly string DriveFeatureDetailRegion = "DriveFeatureDetailRegion";

        /// <summary>
        /// The regions for tuning, covering the explorer, its floating commands, feature details
        /// and group details.
        /// </summary>
        public static readonly string TuneExplorerRegion = "TuneExplorerRegion";
        public static readonly string TuneExplorerFloatingCommandsRegion = "TuneExplorerFloatingCommandsRegion";
        public static readonly string TuneFeatureDetailRegion = "TuneFeatureDetailRegion";
        public static readonly string TuneGroupDetailRegion = "TuneGroupDetailRegion";

        /// <summary>
        /// The regions for module presets, covering the explorer and its detail view.
        /// </summary>
        public static readonly string ModulePresetsExplorerRegion = "ModulePresetsExplorerRegion";
        public static readonly string ModulePresetsFeatureDetailRegion = "ModulePresetsFeatureDetailRegion";

        public static readonly string SessionsRegion = "SessionsRegion";

        public static readonly string FullModeRegion = "FullModeRegion";

        /// <summary>
        /// Shell-level regions for the toolbar and for flyouts.
        /// </summary>
        public static readonly string ToolbarRegion = "ToolbarRegion";
        public static readonly string FlyoutRegion = "FlyoutRegion";

        /// <summary>
        /// Command regions for the window's right and left sides and for the menu bar canvas.
        /// </summary>
        public static readonly string RightWindowCommandsRegion = "RightWindowCommandsRegion";
        public static readonly string LeftWindowCommandsRegion = "LeftWindowCommandsRegion";
        public static readonly string MenuBarCanvasCommandsRegion = "MenuBarCanvasCommandsRegion";
    }
}
