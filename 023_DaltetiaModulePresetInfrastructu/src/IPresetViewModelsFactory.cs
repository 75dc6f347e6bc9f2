/*
 * Creates a preset view model from a provisional preset recovery provider, a provisional
 * attachments recovery provider and a read-only preset library.
 */
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.ModulePreset.Infrastructure
{
    public interface IPresetViewModelsFactory
    {
        PresetViewModel Create(
            IProvisionalDriveModuleLibraryPresetRecoveryProvider presetProvider,
            IProvisionalAttachmentsRecoveryProvider attachmentsProvider,
            IPresetLibraryReadOnly presetLibraryReadOnly);
    }
}
