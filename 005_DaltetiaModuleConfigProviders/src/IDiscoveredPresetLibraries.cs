/*
 * Read side of the discovered-library registry. It offers the current state, the user, public and
 * master lists, all libraries together, and lookups by file name or by library id.
 */
using System;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig.Providers
{
    public interface IDiscoveredPresetLibraries
    {
        DriveModulePresetLibraryState State { get; }
        IReadOnlyList<IUserDriveModulePresetLibraryProvider> UserLibraries { get; }
        IReadOnlyList<IPublicDriveModulePresetLibraryProvider> PublicLibraries { get; }
        IReadOnlyList<IMasterDriveModulePresetLibraryProvider> MasterLibraries { get; }
        IEnumerable<IDriveModulePresetLibraryConnection> AllLibraries { get; }
        IDriveModulePresetLibraryConnection FindByFileName(string filename);
        IDriveModulePresetLibraryConnection FindByLibraryId( Guid libraryId );
    }
}
