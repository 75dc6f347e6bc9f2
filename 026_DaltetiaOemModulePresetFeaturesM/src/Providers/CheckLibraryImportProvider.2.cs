/*
 * Decides whether a library file may be imported into a given target library. The target must be a
 * master preset library, and the library found for the file path must also be a master library
 * with the same OemId. In every other case the answer is false.
 */
using System.ComponentModel.Composition;
using Daltetia.ModuleConfig;
using Daltetia.OemModulePreset.Features.Module.Providers;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    [Export(typeof(CheckLibraryImportProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CheckLibraryImportProvider
    {
        private readonly IDiscoveredPresetLibraries _discoveredLibraries;

        [ImportingConstructor]
        public CheckLibraryImportProvider(IDiscoveredPresetLibraries discoveredLibraries)
        {
            _discoveredLibraries = discoveredLibraries;
        }

        /// <summary>
        /// Any target that is not an IMasterDriveModulePresetLibraryProvider, such as a user
        /// library, gives false without looking up the file.
        /// </summary>
        public bool CheckFileCanBeImported(string filePath, IDriveModulePresetLibraryConnection libraryProvider)
        {
            if (libraryProvider is IMasterDriveModulePresetLibraryProvider masterDriveModulePresetLibraryProvider)
                return CheckFileCanBeImported(filePath, masterDriveModulePresetLibraryProvider.OemId);
            return false;
        }

        private bool CheckFileCanBeImported(string filePath, string oemId)
        {
            // If no discovered library matches the file path, the type pattern below fails and the
            // method returns false.
            var ddmplc = _discoveredLibraries.FindByFileName(filePath);
            return ddmplc is IMasterDriveModulePresetLibraryProvider masterDriveModulePresetLibraryProvider &&
                   masterDriveModulePresetLibraryProvider.OemId == oemId;
        }
    }
}
