/*
 * Installs a preset library file into the current user's roaming application data library folder.
 * It follows the same sequence as the master installer: audit, upgrade when fixable, open to vet,
 * copy under a new name, reopen and register. It needs no role or owner check and instead rejects
 * master libraries. Each dependency is made by its export factory for one step and disposed
 * afterwards, and a cancellation callback writes Cancelled into the shared result object.
 */
using Daltetia.Database;
using Daltetia.Host.Infrastructure;
using Daltetia.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(IInstallUserDriveModulePresetLibraryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class InstallUserDriveModulePresetLibraryProvider : IInstallUserDriveModulePresetLibraryProvider
    {
        private readonly ExportFactory<IDriveModuleLibraryFoldersProvider> _foldersFactory;
        private readonly IAmendDiscoveredPresetLibraryEntries _libraries;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _presetConnectorFactory;
        private readonly ExportFactory<ISecureLiteDatabaseConnectionAuditProvider> _dbAuditFactory;
        private readonly ExportFactory<IUpgradeDatabaseFormatProvider> _upgradeDbFactory;

        [ImportingConstructor]
        public InstallUserDriveModulePresetLibraryProvider(ExportFactory<IDriveModuleLibraryFoldersProvider> foldersFactory, ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> presetConnectorFactory, ExportFactory<IUpgradeDatabaseFormatProvider> upgradeDbFactory, ExportFactory<ISecureLiteDatabaseConnectionAuditProvider> dbAuditFactory, IDiscoveredPresetLibraries discoveredPresetLibraries)
        {
            _dbAuditFactory = dbAuditFactory;
            _upgradeDbFactory = upgradeDbFactory;
            _presetConnectorFactory = presetConnectorFactory;
            _foldersFactory = foldersFactory;

            // The constructor throws InvalidCastException if the discovered-libraries instance
            // does not also implement the amend interface used to register new libraries.
            _libraries = (IAmendDiscoveredPresetLibraryEntries)discoveredPresetLibraries;
        }

        public IInstallUserLibraryResult Execute(string filename, CancellationToken token)
        {

            InstallationResult installOutcome = new InstallationResult();
            // If the token is already cancelled, Register runs this callback at once, so the early
            // return below hands back Cancelled.
            token.Register(() => installOutcome.Result = InstallLibraryResult.Cancelled);


            if (token.IsCancellationRequested) return installOutcome;

            IDriveModuleLibraryFolderInfo target;
            using (var foldersProvider = _foldersFactory.CreateExport())
            {
                IReadOnlyCollection<IDriveModuleLibraryFolderInfo> folders = foldersProvider.Value.Create();
                // First throws InvalidOperationException when no roaming application data folder
                // is offered.
                target = folders.First(i => i.FolderType == Environment.SpecialFolder.ApplicationData);
            }

            // Unlike the master installer, no account id is passed, because user libraries carry
            // no owner check.
            Execute(filename, target, token, installOutcome);

            return installOutcome;
        }

        /// <summary>
        /// Returns without writing a result on cancellation, except after the audit step, so the
        /// Cancelled value set by the callback stands.
        /// </summary>
        internal void Execute(string filename, IDriveModuleLibraryFolderInfo folder, CancellationToken token, InstallationResult outcome)
        {
            // Testing the token here avoids creating the audit export at all when already
            // cancelled.
            if (token.IsCancellationRequested) return;

            using (ExportLifetimeContext<ISecureLiteDatabaseConnectionAuditProvider> dbAuditor = _dbAuditFactory.CreateExport())
            {
                if (token.IsCancellationRequested) return;

                ConnectionAuditResult auditOutcome = dbAuditor.Value.Evaluate(filename);
                // Audit results map one to one onto install results. Only IsValid, and
                // IsInvalidFixable after a successful upgrade, continue; unlisted values give
                // NotInstalled.
                switch (dbAuditor.Value.Evaluate(filename))
                {
                    case ConnectionAuditResult.IsValid:
                        break;
                    case ConnectionAuditResult.IsInvalidFixable:
                        using (ExportLifetimeContext<IUpgradeDatabaseFormatProvider> upgradeDbProvider = _upgradeDbFactory.CreateExport())
                        {
                            List<UpgradeStepInfo> upgradeSteps = new List<UpgradeStepInfo>();
                            // The format upgrade is applied to the source path before anything is
                            // copied; its reported steps are gathered in upgradeSteps.
                            IUpgradeDatabaseResult upgradeDbOutput = upgradeDbProvider.Value.Upgrade(filename, upgradeSteps.Add);

                            // The failure is reported only while not cancelled, so a Cancelled
                            // result is kept.
                            if (!token.IsCancellationRequested && upgradeDbOutput.Result != UpgradeOperationResult.Success)
                            {
                                outcome.Result = InstallLibraryResult.NotInstalled;
                                return;
                            }
                        }
                        break;
                    case ConnectionAuditResult.IsNotValidDatabaseFormat:
                        outcome.Result = InstallLibraryResult.UnexpectedType;
                        return;
                    case ConnectionAuditResult.IsExpectedLastErrorStateButFailedToAmend:
                        outcome.Result = InstallLibraryResult.AmendFailed;
                        return;
                    case ConnectionAuditResult.IsIncompatibleLastErrorState:
                        outcome.Result = InstallLibraryResult.IncompatibleType;
                        return;
                    case ConnectionAuditResult.IsIncompatibleVersionForAmend:
                        outcome.Result = InstallLibraryResult.IncompatibleVersion;
                        return;
                    default:
                        outcome.Result = InstallLibraryResult.NotInstalled;
                        return;
                }
            }

            if (token.IsCancellationRequested)
            {
                // Cancelled is written here directly as well as by the callback, giving the same
                // value.
                outcome.Result = InstallLibraryResult.Cancelled;
                return;
            }

            using (ExportLifetimeContext<IDriveModulePresetLibraryConnectionFactoryProvider> presetConnector = _presetConnectorFactory.CreateExport())
            {
                bool openPresetOutcome = presetConnector.Value.TryOpen(filename, out IDriveModulePresetLibraryConnection alt);
                if (!token.IsCancellationRequested && !openPresetOutcome)
                {
                    outcome.Result = InstallLibraryResult.NotInstalled;
                    return;
                }

                // A master library may not be installed into the per-user folder; any other kind
                // passes this check.
                if (!token.IsCancellationRequested && alt is IMasterDriveModulePresetLibraryProvider)
                {
                    alt.DisposeOf();
                    outcome.Result = InstallLibraryResult.UnauthorisedForLocation;
                    return;
                }

                if (token.IsCancellationRequested)
                {
                    // The opened source is released before returning, so a cancellation here does
                    // not leave the file held open.
                    alt.DisposeOf();
                    return;
                }

                InternalPresetLibraryFileNamer namer = new InternalPresetLibraryFileNamer();
                String targetPath = namer.Format(folder);
                // The source connection is closed before the copy; only the path from the namer is
                // kept.
                alt.DisposeOf();

                if (token.IsCancellationRequested) return;

                // File.Copy is called without overwrite, which relies on the namer having found a
                // name that is not taken.
                File.Copy(filename, targetPath);

                //now open connection and register it

                openPresetOutcome = presetConnector.Value.TryOpen(targetPath, out IDriveModulePresetLibraryConnection conn);
                if (!token.IsCancellationRequested && !openPresetOutcome)
                {
                    // An unopenable copy is removed, so the folder does not keep a file that was
                    // never registered.
                    File.Delete(targetPath);

                    outcome.Result = InstallLibraryResult.NotInstalled;
                    return;
                }

                outcome.Result = InstallLibraryResult.Success;
                // The copy must open as a user library; otherwise this cast throws
                // InvalidCastException after the file has already been copied.
                outcome.Provider = (IUserDriveModulePresetLibraryProvider)conn;
                _libraries.Add(outcome.Provider);
            }
        }

        internal sealed class InstallationResult : IInstallUserLibraryResult
        {
            public IUserDriveModulePresetLibraryProvider Provider { get; internal set; }

            public InstallLibraryResult Result { get; internal set; }
        }
    }
}
