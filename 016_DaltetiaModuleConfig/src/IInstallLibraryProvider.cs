/*
 * Installs a master or user preset library from a file name, and the install can be cancelled
 * through a token. Each Execute returns an InstallLibraryResult status together with a provider of
 * the matching library kind.
 */
using System.Threading;
using Daltetia.Data;
using Daltetia.IO;

namespace Daltetia.ModuleConfig
{
    public interface IInstallMasterLibraryResult
    {
        InstallLibraryResult Result { get; }
        IMasterDriveModulePresetLibraryProvider Provider { get; }
    }
    public interface IInstallUserLibraryResult
    {
        InstallLibraryResult Result { get; }
        IUserDriveModulePresetLibraryProvider Provider { get; }
    }

    public interface IInstallMasterDriveModulePresetLibraryProvider
    {
        IInstallMasterLibraryResult Execute(string filename, CancellationToken token);
    }
    public interface IInstallUserDriveModulePresetLibraryProvider
    {
        IInstallUserLibraryResult Execute(string filename, CancellationToken token);
    }

    /// <summary>
    /// Both install result types report their status through this enum. Installed has no explicit
    /// value, so it is zero and is also the default value of the enum.
    /// </summary>
    public enum InstallLibraryResult
    {
        Installed,
        Failed,
        Denied,
        NotSupported,
        FileNotFound,
        InUseByAnotherProcess,
        UnauthorizedFileAccess,
        Canceled
    }
}
