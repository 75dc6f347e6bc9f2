/*
 * Region keys that views are registered into and navigated within. All is the region the workspace
 * resets to the bootstrap view, and RepoLevelsBottom is checked for an active repository view
 * before Start navigates.
 */
namespace Daltetia.OemModulePreset.Features.Module.Views
{
    /// <summary>
    /// Centralized region name strings for the preset module.
    /// </summary>
    internal static class RegionNames
    {
        public const string RepoLevelsTop = "oem.preset.repo.levels.top";
        public const string RepoLevelsBottom = "oem.preset.repo.levels.bottom";
        public const string PresetTop = "oem.preset.toolbar.region";
        public const string PresetLeft = "oem.preset.channel.strip.region";
        public const string PresetRight1 = "oem.preset.eq.graph.region1";
        public const string PresetRight2 = "oem.preset.eq.graph.region2";
        public const string PresetBottom = "oem.preset.params.region";
        /// <summary>
        /// PresetAll and All are distinct keys, and the workspace navigates only All.
        /// </summary>
        public const string PresetAll = "oem.preset.all";
        public const string PresetModules = "oem.preset.modules";
        public const string RepositoryDeviceMemory = "oem.preset.device.memory";
        public const string RepositoryDeviceMemoryApply = "oem.preset.repository.device.apply";
        public const string RepositoryModulePresetsApply = "oem.preset.repository.module.apply";
        public const string All = "oem.preset.all.region";
        /// <summary>
        /// These four property regions differ only in their trailing digit, which must match the
        /// registered name exactly.
        /// </summary>
        public const string SelectedItemProperties1 = "oem.selected.item.properties.region.1";
        public const string SelectedItemProperties2 = "oem.selected.item.properties.region.2";
        public const string SelectedItemProperties3 = "oem.selected.item.properties.region.3";
        public const string SelectedItemProperties4 = "oem.selected.item.properties.region.4";
    }
}
