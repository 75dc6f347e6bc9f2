/*
 * Holds the string keys that name the views of the user preset feature. Several members share a
 * name with a member of RegionNames, such as PresetModules and RepositoryDeviceMemory, but their
 * values differ, so a view key and a region key are never interchangeable. Callers must take view
 * names from this class and region names from RegionNames.
 */
using System;

namespace Daltetia.UserModulePreset.Features.Module.Views
{
    internal static class ViewNames
    {
        /// <summary>
        /// The EQ and crossover graphing views have separate keys.
        /// </summary>
        public const string EqGraphing = "user.Preset.Eq.Graphing.View";
        public const string XOverGraphing = "user.Preset.XOver.Graphing.View";
        public const string BootStrap = "user.Preset.BootStrap.View";
        public const string Channel = "user.Preset.Channel.View";
        public const string AllChannels = "user.Preset.All.Channel.View";
        public const string Parameters = "user.Preset.Parameters.View";
        public const string LibraryProperties = "user.Preset.Library.View";
        public const string FolderProperties = "user.Preset.Folder.View";
        public const string DevicePresets = "user.Preset.Device.View";
        public const string ModulesPresets = "user.Preset.Modules.View";
        public const string PresetToolbar = "user.Preset.Toolbar.View";
        /// <summary>
        /// The repository views use a "user.Repo" prefix, while the other views here use
        /// "user.Preset".
        /// </summary>
        public const string RepoToolbar = "user.Repo.Preset.Toolbar.View";
        public const string RepoFolderLevels = "user.Repo.Folder.Levels.View";
        public const string NoLibrariesFound = "user.Repo.No.Libs.Found.View";
        public const string PresetModules = "user.Preset.Preset.Modules.View";

        /// <summary>
        /// These three repository keys all differ from each other, so each one names a different
        /// view.
        /// </summary>
        public const string RepositoryDeviceMemory = "user.Preset.Repository.Memory.View";
        public const string RepositoryDeviceMemoryApply = "user.Preset.Respository.Device.Memory.View";
        public const string RepositoryModulePresetApply = "user.Preset.Respository.Module.Presets.View";
    }
}
