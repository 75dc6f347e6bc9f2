/*
 * Installs a user preset library from a file path; cancellable and returns the outcome.
 */
using System.Threading;

namespace Daltetia.ModuleConfig
{
    public interface IInstallUserDriveModulePresetLibraryProvider
    {
        IInstallUserLibraryResult Execute(string filename, CancellationToken token);
    }
}
