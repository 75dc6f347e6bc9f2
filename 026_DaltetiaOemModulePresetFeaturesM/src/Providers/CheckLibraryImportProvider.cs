namespace Daltetia.OemModulePreset.Features.Module.Providers
{
    using System.ComponentModel.Composition;

    using Daltetia.ModuleConfig;

    /// <summary>The check library import provider.</summary>
    [Export(typeof(CheckLibraryImportProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class CheckLibraryImportProvider
    {
        /// <summary>The discovered libraries .</summary>
        private readonly IDiscoveredPresetLibraries _discoveredLibraries;

        /// <summary>Initializes a new instance of the <see cref="CheckLibraryImportProvider" /> class.</summary>
        /// <param name="discoveredLibraries">The discovered libraries.</param>
        [ImportingConstructor]
        public CheckLibraryImportProvider(IDiscoveredPresetLibraries discoveredLibraries)
        {
            this._discoveredLibraries = discoveredLibraries;
        }

        /// <summary>The check file can be imported.</summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="libraryProvider">The library provider.</param>
        /// <returns>The <see cref="bool" />.</returns>
        public bool CheckFileCanBeImported(string filePath, IDriveModulePresetLibraryConnection libraryProvider)
        {
            // Only a master library can take an import. Any other connection returns false without
            // looking up the file.
            return libraryProvider is IMasterDriveModulePresetLibraryProvider masterConnection && this.CheckFileCanBeImported(filePath, masterConnection.OemId);
        }

        /// <summary>The check file can be imported.</summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="oemId">The OEM id for the target library provider.</param>
        /// <returns>True if the preset can be imported and false if not.</returns>
        private bool CheckFileCanBeImported(string filePath, string oemId)
        {
            // A file that matches no discovered library gives null, so the check below returns
            // false.
            IDriveModulePresetLibraryConnection existing = this._discoveredLibraries.FindByFileName(filePath);

            // The file's own library must also be a master library with the same OEM id as the
            // target. A user library or a different OEM gives false.
            return existing is IMasterDriveModulePresetLibraryProvider masterConnection && masterConnection.OemId == oemId;
        }
    }
}
