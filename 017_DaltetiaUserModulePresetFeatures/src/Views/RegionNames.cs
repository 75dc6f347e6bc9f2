/*
 * Holds the string keys that name layout regions for the user preset feature, so every piece of
 * code that uses a region refers to one shared constant instead of its own literal.
 */
namespace Daltetia.UserModulePreset.Features.Module.Views
{
    internal static class RegionNames
    {
        /// <summary>
        /// The top and bottom repository levels regions are a pair with separate keys, so each can
        /// hold its own content.
        /// </summary>
        public const string RepoLevelsTop = "user.preset.repo.levels.top";
        public const string RepoLevelsBottom = "user.preset.epo.levels.bottom";
        public const string PresetTop = "user.preset.toolbar.region";
        public const string PresetLeft = "user.preset.channel.strip.region";
        /// <summary>
        /// The two EQ graph regions need different values, or both would resolve to the same
        /// region.
        /// </summary>
        public const string PresetRight1 = "user.preset.eq.graph.region1";
        public const string PresetRight2 = "user.preset.eq.graph.region2";
        public const string PresetBottom = "user.preset.params.region";
        /// <summary>
        /// PresetAll and All are separate keys whose values differ only by the ending, so they name
        /// two different regions.
        /// </summary>
        public const string PresetAll = "user.preset.all";
        public const string PresetModules = "user.preset.modules";
        /// <summary>
        /// The device memory region and the two apply regions each have their own key.
        /// </summary>
        public const string RepositoryDeviceMemory = "user.preset.device.memory";
        public const string RepositoryDeviceMemoryApply = "user.preset.repository.device.apply";
        public const string RepositoryModulePresetsApply = "user.preset.repository.module.apply";

        public const string All = "user.preset.all.region";

        /// <summary>
        /// These four numbered keys give four separate selected-item property regions.
        /// </summary>
        public const string SelectedItemProperties1 = "user.selected.item.properties.region.1";
        public const string SelectedItemProperties2 = "user.selected.item.properties.region.2";
        public const string SelectedItemProperties3 = "user.selected.item.properties.region.3";
        public const string SelectedItemProperties4 = "user.selected.item.properties.region.4";
    }
}
