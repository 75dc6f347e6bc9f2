/*
 * Reports how a master library install ended: a status from InstallLibraryResult, the resulting
 * library provider, a denial reason, and two account ids that can be compared.
 */
using System.Xml.Schema;
using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    public enum InstallLibraryResult { Installed, Failed, Denied, NotSupported, FileNotFound, InUseByAnotherProcess, UnauthorizedFileAccess, Canceled }

    public interface IInstallMasterLibraryResult
    {
        InstallLibraryResult Result { get; }
        IMasterDriveModulePresetLibraryProvider Provider { get; }
        InstallDeniedReason DeniedReason { get; }
        string LibraryAccountId { get; }
        string ExpectedAccountId { get; }
    }
}
