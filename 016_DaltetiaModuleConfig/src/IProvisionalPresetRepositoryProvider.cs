using System;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    /// <summary>
    /// maintains person presets that are being actively modified.   This keeps track for the life of the app instance
    /// </summary>
    public interface IProvisionalPresetRepositoryProvider
    {
        /// <summary>
        /// Lock object shared by callers that read or change the provisional set, so
        /// FetchProviders, Clear and FetchKeyList see a consistent set of presets.
        /// </summary>
        object SyncObject { get; }
        /// <summary>
        /// returns the current preset being modified
        /// </summary>
        /// <param name="presetId">id of providional preset</param>
        /// <returns></returns>
        Tuple<IProvisionalDriveModuleLibraryPresetRecoveryProvider, IProvisionalAttachmentsRecoveryProvider> FetchProviders(Int32 presetId);

        /// <summary>
        /// Returns the preset currently held for this id, as opposed to the recovery providers that
        /// wrap it.
        /// </summary>
        IDriveModuleLibraryPreset FetchCurrent(int presetId);
        /// <summary>
        /// number of presets provisioned
        /// </summary>
        Int32 Count { get; }
        /// <summary>
        /// clear out the cache of provisional tasks
        /// </summary>
        void Clear();
        /// <summary>
        /// fetches current preset ids that are being modified
        /// </summary>
        /// <returns></returns>
        List<int> FetchKeyList();
        
    }

    
}
