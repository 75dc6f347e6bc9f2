/*
 * Builds a read-only collection of library folder infos in one Create call.
 */
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    public interface IDriveModuleLibraryFoldersProvider
    {
        IReadOnlyCollection<IDriveModuleLibraryFolderInfo> Create();
    }
}
