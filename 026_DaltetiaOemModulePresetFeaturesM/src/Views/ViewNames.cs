/*
 * View keys for navigation. In the workspace only BootStrap is used, passed as a relative Uri to
 * the All region.
 */
namespace Daltetia.OemModulePreset.Features.Module.Views
{
    /// <summary>
    /// Centralized view name strings for the preset module.
    /// These are the keys used with IRegionManager.RequestNavigate().
    /// </summary>
    internal static class ViewNames
    {
        public const string EqGraphing = "Oem.Preset.Eq.Graphing.View";
        public const string XOverGraphing = "Oem.Preset.XOver.Graphing.View";
        /// <summary>
        /// Passed as a relative Uri, so the string must equal the registered view name character
        /// for character.
        /// </summary>
        public const string BootStrap = "Oem.Preset.BootStrap.View";
        public const string Channel = "Oem.Preset.Channel.View";
        public const string AllChannels = "Oem.Preset.All.Channel.View";
        public const string Parameters = "Oem.Preset.Parameters.View";
        public const string LibraryProperties = "Oem.Preset.Library.View";
        public const string FolderProperties = "Oem.Preset.Folder.View";
        public const string DevicePresets = "Oem.Preset.Device.View";
        public const string ModulesPresets = "Oem.Preset.Modules.View";
        public const string PresetToolbar = "Oem.Preset.Toolbar.View";
        public const string RepoToolbar = "Oem.Repo.Preset.Toolbar.View";
        public const string RepoFolderLevels = "Oem.Repo.Folder.Levels.View";
        public const string NoLibrariesFound = "Oem.Repo.No.Libs.Found.View";
        /// <summary>
        /// This shares its constant name with RegionNames.PresetModules, but the value is
        /// different, so a view key used where a region key is expected finds no region.
        /// </summary>
        public const string PresetModules = "Oem.Preset.Preset.Modules.View";
        public const string RepositoryDeviceMemory = "Oem.Preset.Repository.Memory.View";
        /// <summary>
        /// These values are matched exactly, so they must stay identical to the names the views are
        /// registered under.
        /// </summary>
        public const string RepositoryDeviceMemoryApply = "Oem.Preset.Respository.Device.Memory.View";
        public const string RepositoryModulePresetApply = "Oem.Preset.Respository.Module.Presets.View";
    }
}
