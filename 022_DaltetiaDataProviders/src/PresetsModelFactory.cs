/*
 * Builds read-only preset models from a device map's saved presets and resolves each preset's item
 * ids through the parser; MEF creates a new factory for each import.
 */
namespace Daltetia.Data.Providers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;


    /// <summary>
    /// Provides state/preset/snapshot model objects
    /// </summary>
    [Export(typeof(PresetsModelFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PresetsModelFactory
    {
        internal IReadOnlyList<IDevicePreset> Create(DeviceLogicalMap map, EntitiesParserProvider parser)
        {
            var presets = new List<DevicePreset>();

            // The list keeps the order of map.DevicePresets, Index is copied unchanged, and a map
            // with no presets yields an empty list.
            foreach (var preset in map.DevicePresets)
            {
                var model = new DevicePreset()
                {
                    Index = preset.Index,
                    Items = parser.Select(preset.Items)
                };

                presets.Add(model);
            }

            return presets.AsReadOnly();
        }
    }
}
