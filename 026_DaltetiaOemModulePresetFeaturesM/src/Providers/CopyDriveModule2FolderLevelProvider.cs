namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Daltetia.Host.Infrastructure;
    using Daltetia.Host.Infrastructure.Providers;
    using Daltetia.ModuleConfig;
    using Daltetia.ModulePreset.Infrastructure;

    /// <summary>The copy drive module 2 folder level provider.</summary>
    [Export(typeof(CopyDriveModule2FolderLevelProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class CopyDriveModule2FolderLevelProvider
    {
        /// <summary>The new drive module preset factory.</summary>
        [Import]
        private INewDriveModuleLibraryPresetFactory _factoryProvider;

        /// <summary>The naming provider.</summary>
        [Import]
        private ObjectNamingStrategyProvider _namingProvider;

        /// <summary>A preset has been copied to a library.</summary>
        public event EventHandler<DriveModule> CompleteDriveModule;

        /// <summary>Event handler completion event.</summary>
        public event EventHandler Complete;

        /// <summary>Provider title.</summary>
        /// <returns>The <see cref="string" />.</returns>
        public override string ToString()
        {
            return "Copy Preset -> Folder Level";
        }

        /// <summary>The apply.</summary>
        /// <param name="source">Source of the copy.</param>
        /// <param name="folder">Target folder.</param>
        public void Apply(DriveModuleDragDropPayload source, Folder folder)
        {
            // This cast throws if the library cannot be amended. Nothing here catches it, and no
            // event is raised.
            IDriveModulePresetLibraryAmendable target = (IDriveModulePresetLibraryAmendable)folder.Root.Provider;
            // A blank or whitespace name becomes "New Preset". Any other name is trimmed, so "
            // Bass " becomes "Bass".
            string newName = string.IsNullOrWhiteSpace(source.ActualName) ? "New Preset" : source.ActualName.Trim();

            // The name is made unique only against presets directly in this folder.
            string actualPresetName = this._namingProvider.NextName(folder.SubItems.OfType<DriveModulePresetInfo>().Select(p => p.Name), newName);

            NewDriveModuleLibraryPreset newDriveModule = this._factoryProvider.Create(source.Module);

            // The preset is inserted first so the folder entry gets its stored id and channel
            // count.
            IDriveModuleLibraryPreset actualPreset = target.Insert(newDriveModule);

            folder.AddPreset(actualPresetName, actualPreset.OutputChannels.Count, actualPreset.Id, newDriveModule.SlotNumber);

            // CompleteDriveModule always fires before Complete.
            this.CompleteDriveModule?.Invoke(this, source.Module);
            this.Complete?.Invoke(this, null);
        }
    }
}
