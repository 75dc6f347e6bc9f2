/*
 * Holds string constants used as Countly event, view and log names. In the shown code,
 * CloseSplash, VirtualDeviceAdded, BlackBoxData and DeviceStatistics are passed to the SDK. The
 * values are sent exactly as written, spaces and case included, so changing one changes the name
 * that gets reported.
 */
namespace CountlyAnalytics
{
    public static class Keys
    {
        public const string AddGroup = "AddGroup";
        public const string BlackBoxData = "BlackBoxData";
        public const string CloseSplash = "CloseSplash";
        public const string ConnectionRejected = "ConnectionRejected";
        public const string DeviceConnected = "DeviceConnected";
        public const string DeviceStatistics = "DeviceStatistics";
        /// <summary>
        /// The name and value differ here: the constant ExceptionTitle holds "Title".
        /// </summary>
        public const string ExceptionTitle = "Title";
        public const string FalloverSpeed = "FalloverSpeed";
        public const string FalloverStyle = "FalloverStyle";
        public const string FirmwareUpdate = "FirmwareUpdate";
        public const string GroupMixer = "GroupMixer";
        public const string GroupView = "GroupView";
        public const string LoadPresetsToMemory = "LoadPresetsToMemory";
        public const string LoggedIn = "LoggedIn";
        public const string MultiDeviceFirmwareUpdate = "MultiDeviceFirmwareUpdate";
        /// <summary>
        /// Several values contain spaces, so they do not always match their constant names.
        /// </summary>
        public const string OemModulePresets = "Oem Module Presets";
        public const string NetworkView = "Network view";
        public const string OldUserModulePresets = "OLD User Module Presets";
        public const string OldUserPresets = "OLD User Presets";
        public const string Sessions = "Sessions";
        public const string PerformView = "Perform View";
        public const string SavedDevicePresetMemory = "Saved Device Preset Memory";
        public const string SavedSnapshot = "Saved Snapshot";
        public const string SetupView = "SetupView";
        public const string ShowSplash = "ShowSplash";
        public const string SnapshotApplied = "Snapshot Applied";
        public const string SplashScreen = "SplashScreen";
        public const string TuneView = "Tune View";
        public const string UserModulePresets = "User Module Presets";
        public const string VirtualDeviceAdded = "VirtualDeviceAdded";

    }
}
