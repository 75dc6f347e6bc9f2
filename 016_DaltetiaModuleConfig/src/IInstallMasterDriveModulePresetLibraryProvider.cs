/*
 * Installs a master preset library from a file path, stops if the token is cancelled, and returns
 * the outcome.
 */
using System.Threading;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    public interface IInstallMasterDriveModulePresetLibraryProvider
    {
        IInstallMasterLibraryResult Execute(string filename, CancellationToken token);
    }
}
