/*
 * Copies a drive module dropped onto a folder level into that folder's library as a new preset.
 * Apply creates the preset from the module through the factory, inserts it via the folder's root
 * provider and adds a folder entry under a name made unique among the sibling presets. It then
 * raises CompleteDriveModule followed by Complete. Nothing is caught, so a failing cast, insert or
 * folder update propagates to the caller and neither event is raised.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;

using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    [Export(typeof(CopyDriveModule2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class CopyDriveModule2FolderLevelProvider
    {
        public event EventHandler<DriveModule> CompleteDriveModule;

        public event EventHandler Complete;

        #region Imports

        [Import] private INewDriveModuleLibraryPresetFactory _factoryProvider = null;

        [Import] private ExportFactory<ObjectNamingStrategyProvider> _namingProviderFactory = null;

        #endregion

        public override string ToString()
        {
            return "Copy Preset -> Folder Level";
        }

        public void Apply(DriveModuleDragDropPayload source, Folder folder)
        {
            var destinationPersistence = (IDriveModulePresetLibraryAmendable)folder.Root.Provider;
            // A blank or missing name falls back to "New Preset"; otherwise the trimmed name is
            // the base passed to NextName.
            var presetName = string.IsNullOrWhiteSpace(source.ActualName) ? "New Preset" : source.ActualName.Trim();
            using (var namingContext = _namingProviderFactory.CreateExport())
            {
                var nextName = namingContext.Value.NextName(folder.SubItems.OfType<DriveModulePresetInfo>().Select(p => p.Name), presetName);


                var newPreset = _factoryProvider.Create(source.Module);
                var actualPreset = destinationPersistence.Insert(newPreset);
                // The unique name goes only to the folder entry; the slot comes from the
                // factory-made preset, while the id and channel count come from the stored one.
                folder.AddPreset(nextName, actualPreset.OutputChannels.Count, actualPreset.Id, newPreset.SlotNumber);
            }
            CompleteDriveModule?.Invoke(this, source.Module);
            Complete?.Invoke(this, null);
        }

    }
}
