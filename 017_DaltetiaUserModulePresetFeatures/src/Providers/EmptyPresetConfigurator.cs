/*
 * Creates a blank placeholder preset for an unused device slot. It stores the preset in the
 * folder's root library, adds a matching folder entry at the given slot and returns the stored
 * preset.
 */
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.UserModulePreset.Features.Module.Properties;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    internal sealed class EmptyPresetConfigurator
    {
        internal static IDriveModuleLibraryPreset Create(INewDriveModuleLibraryPresetFactory factory, int defaultOutputCount, AuthorisationInfo defaultAuth, Folder folder, int slotNumber)
        {
            NewDriveModuleLibraryPreset newPreset = factory.Create(Properties.Resources.DspDefaultName, defaultOutputCount, defaultAuth);
            newPreset.Name = string.Empty; // Leave the placeholder name empty - it looks better!
            var destinationPersistence = (IDriveModulePresetLibraryAmendable)folder.Root.Provider;
            var preset = destinationPersistence.Insert(newPreset);
            // The entry keeps the blanked name with no uniqueness pass, so placeholders are not
            // renamed the way copied presets are.
            folder.AddPreset(newPreset.Name, defaultOutputCount, preset.Id, slotNumber);
            return preset;
        }
    }
}
