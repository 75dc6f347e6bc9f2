namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    /// <summary>
    /// The views the explorer can show.
    /// </summary>
    internal enum ExplorerViews
    {
        /// <summary>
        /// No discovery services were found.
        /// </summary>
        NoDiscoveryServicesFound = 0,

        /// <summary>
        /// No devices were found.
        /// </summary>
        NoDevicesFound = 1,

        /// <summary>
        /// No modules are configured.
        /// </summary>
        NoModulesConfigured = 2,

        /// <summary>
        /// Devices with configured modules.
        /// </summary>
        DevicesWithModulesConfigured = 3,

        /// <summary>
        /// The explorer is starting.
        /// </summary>
        Starting = 4,
    }
}
