/*
 * Exposes discovered preset libraries grouped as master, public and user lists, with a combined
 * sequence, a shared State, and lookups by file name or library id.
 */
using System;
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.ModuleConfig;

/// <summary>
/// Provides a view of all preset libraries that have been discovered.
/// </summary>
public interface IDiscoveredPresetLibraries
{
    DriveModulePresetLibraryState State { get; }
    IReadOnlyList<IMasterDriveModulePresetLibraryProvider> MasterLibraries { get; }
    [Obsolete("Pending further analysis")]
    IReadOnlyList<IPublicDriveModulePresetLibraryProvider> PublicLibraries { get; }
    IReadOnlyList<IUserDriveModulePresetLibraryProvider> UserLibraries { get; }
    IEnumerable<IDriveModulePresetLibraryConnection> AllLibraries { get; }
    /// <summary>
    /// The nullable return type lets implementations return null when no library matches the given
    /// file name or id.
    /// </summary>
    IDriveModulePresetLibraryConnection? FindByFileName(string filename);
    IDriveModulePresetLibraryConnection? FindByLibraryId(Guid libraryId);
}
