/*
 * Adds one new preset, built from a dragged drive module, to a library folder. Apply creates the
 * preset from the module through the factory, inserts it into the folder's library and adds a
 * folder entry under a name unique among the folder's presets. It then raises CompleteDriveModule
 * with the module, followed by Complete. Everything runs synchronously on the caller's thread.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModuleConfig;

namespace Daltetia.OemModulePreset.Features.Module.Providers

{
    [Export(typeof(CopyDriveModule2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class CopyDriveModule2FolderLevelProvider
    {
        [Import]
        private INewDriveModuleLibraryPresetFactory _factoryProvider;
        [Import]
        private ObjectNamingStrategyProvider _namingProvider;

        public event EventHandler<DriveModule> CompleteDriveModule;

        public event EventHandler Complete;

        public override string ToString()
        {
            return "Copy Preset -> Folder Level";
        }

        /// <summary>
        /// Exceptions from the cast, factory or insert are not caught here, so neither completion
        /// event is raised when they occur.
        /// </summary>
        public void Apply(DriveModuleDragDropPayload source, Folder folder)
        {
            var amendableLibrary = (IDriveModulePresetLibraryAmendable)folder.Root.Provider;
            // A blank or whitespace-only name falls back to "New Preset". For example, "  Bass "
            // becomes "Bass" before the uniqueness check.
            var name = string.IsNullOrWhiteSpace(source.ActualName) ? "New Preset" : source.ActualName.Trim();
            var names = folder.SubItems.OfType<DriveModulePresetInfo>().Select(p => p.Name);
            var nextName = _namingProvider.NextName(names, name);
            var newPreset = _factoryProvider.Create(source.Module);
            var actualPreset = amendableLibrary.Insert(newPreset);
            // The folder entry takes its channel count and Id from the stored preset, but its slot
            // number from the factory-made preset.
            folder.AddPreset(nextName, actualPreset.OutputChannels.Count,
                             actualPreset.Id, newPreset.SlotNumber);
            CompleteDriveModule?.Invoke(this, source.Module);
            Complete?.Invoke(this, null);
        }
    }
}
