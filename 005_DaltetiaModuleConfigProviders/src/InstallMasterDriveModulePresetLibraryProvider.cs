/*
 * Installs a preset library file into the shared, machine-wide library folder for master users.
 * The public Execute resolves the common application data folder and checks that the caller is a
 * master user. The internal Execute then audits the file, upgrades its format when the audit says
 * it can be fixed, and opens it to vet its kind and owner. It copies the file under a fresh name
 * into the folder, reopens the copy and adds it to the discovered libraries. Each dependency is
 * created from its export factory for one step and disposed at the end of that step, and all
 * outcomes go into one result object that a cancellation callback can also write.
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
    /// <summary>
    /// Exported as a non-shared part, so each import gets its own instance; between calls the class
    /// holds only its injected factories and the library list.
    /// </summary>
    [Export(typeof(IInstallMasterDriveModulePresetLibraryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class InstallMasterDriveModulePresetLibraryProvider : IInstallMasterDriveModulePresetLibraryProvider
    {
        private readonly ExportFactory<ISecureLiteDatabaseConnectionAuditProvider> _dbAuditFactory;
        private readonly IAmendDiscoveredPresetLibraryEntries _libraries;
        private readonly ExportFactory<IDriveModuleLibraryFoldersProvider> _foldersFactory;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _presetConnectorFactory;
        private readonly ExportFactory<IUpgradeDatabaseFormatProvider> _upgradeDbFactory;

        [ImportingConstructor]
        public InstallMasterDriveModulePresetLibraryProvider(ExportFactory<IDriveModuleLibraryFoldersProvider> foldersFactory, ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> presetConnectorFactory, ExportFactory<IUpgradeDatabaseFormatProvider> upgradeDbFactory, ExportFactory<ISecureLiteDatabaseConnectionAuditProvider> dbAuditFactory, IDiscoveredPresetLibraries discoveredLibraries)
        {
            _upgradeDbFactory = upgradeDbFactory;
            _presetConnectorFactory = presetConnectorFactory;
            _foldersFactory = foldersFactory;
            _dbAuditFactory = dbAuditFactory;

            // The discovered-libraries import is cast to its amend interface so installed
            // libraries can be added; the constructor throws InvalidCastException if the supplied
            // instance does not implement it.
            _libraries = (IAmendDiscoveredPresetLibraryEntries)discoveredLibraries;
        }

        public IInstallMasterLibraryResult Execute(string filename, CancellationToken token)
        {
            InstallationResult installOutcome = new InstallationResult();
            // If the token is already cancelled, Register runs the callback at once, so the early
            // return below yields Cancelled. A later cancellation also writes Cancelled, and the
            // failure branches below test the token first so they do not replace it.
            token.Register(() => installOutcome.Result = InstallLibraryResult.Cancelled);

            if (token.IsCancellationRequested) return installOutcome;

            IDriveModuleLibraryFolderInfo folder;

            using (var foldersProvider = _foldersFactory.CreateExport())
            {
                IReadOnlyCollection<IDriveModuleLibraryFolderInfo> folders = foldersProvider.Value.Create();
                // First throws InvalidOperationException if the folder provider offers no common
                // application data folder.
                folder = folders.First(i => i.FolderType == Environment.SpecialFolder.CommonApplicationData);
            }

            // The role check is skipped once cancelled; the inner Execute then returns at its
            // first token test, leaving Cancelled in place.
            if (!token.IsCancellationRequested && CurrentUserSecuityPrincipal.UserType != AuthorisedUserType.Master)
            {
                installOutcome.Result = InstallLibraryResult.UnauthorisedForLocation;
                return installOutcome;
            }

            // The caller's account id is passed on so that a master library is installed only by
            // the account whose id equals its OemId.
            Execute(filename, folder, token, CurrentUserSecuityPrincipal.AccountId, installOutcome);

            return installOutcome;
        }

        /// <summary>
        /// Works on the source file in place: audit, optional upgrade, vetting, copy and
        /// registration. It writes only outcome.Result and outcome.Provider, and on cancellation it
        /// returns without writing, so the callback's Cancelled value stands.
        /// </summary>
        internal void Execute(string sourceFileName, IDriveModuleLibraryFolderInfo folder, CancellationToken token, string expectedAccountId, InstallationResult outcome)
        {
            using (ExportLifetimeContext<ISecureLiteDatabaseConnectionAuditProvider> dbAuditProvider = _dbAuditFactory.CreateExport())
            {
                if (token.IsCancellationRequested) return;

                // Each audit result maps to one install result. Only IsValid, and IsInvalidFixable
                // followed by a successful upgrade, go on; any unlisted value is reported as
                // NotInstalled.
                ConnectionAuditResult auditOutcome = dbAuditProvider.Value.Evaluate(sourceFileName);
                switch (auditOutcome)
                {
                    case ConnectionAuditResult.IsValid:
                        break;
                    case ConnectionAuditResult.IsInvalidFixable:
                        using (ExportLifetimeContext<IUpgradeDatabaseFormatProvider> upgradeDbProvider = _upgradeDbFactory.CreateExport())
                        {
                            List<UpgradeStepInfo> upgradeSteps = new List<UpgradeStepInfo>();
                            // The upgrade runs against the source path itself, not a copy;
                            // upgradeSteps collects each step the provider reports through the
                            // callback.
                            IUpgradeDatabaseResult upgradeDbOutput = upgradeDbProvider.Value.Upgrade(sourceFileName, upgradeSteps.Add);

                            // A failed upgrade is reported only while not cancelled; after
                            // cancellation the flow breaks out and returns at the token check
                            // below.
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

            if (token.IsCancellationRequested) return;

            // One connection factory serves both for opening the source to vet it and for
            // reopening the installed copy.
            using (ExportLifetimeContext<IDriveModulePresetLibraryConnectionFactoryProvider> presetConnector = _presetConnectorFactory.CreateExport())
            {
                bool openPresetOutcome = presetConnector.Value.TryOpen(sourceFileName, out IDriveModulePresetLibraryConnection source);
                if (!token.IsCancellationRequested && !openPresetOutcome)
                {
                    outcome.Result = InstallLibraryResult.NotInstalled;
                    return;
                }

                // A user library may not go into the machine-wide folder. Libraries that are
                // neither user nor master pass both checks here.
                if (!token.IsCancellationRequested && (source is IUserDriveModulePresetLibraryProvider))
                {
                    source.DisposeOf();
                    outcome.Result = InstallLibraryResult.UnauthorisedForLocation;
                    return;
                }

                IMasterDriveModulePresetLibraryProvider overrideMaster = source as IMasterDriveModulePresetLibraryProvider;
                if (overrideMaster != null)
                {

                    // Example: a master library with OemId "A" installed by account "B" is
                    // rejected as UnauthorisedForLocation, and its source connection is released.
                    if (overrideMaster.OemId != expectedAccountId)
                    {
                        source.DisposeOf();
                        outcome.Result = InstallLibraryResult.UnauthorisedForLocation;
                        return;
                    }
                }

                // The namer returns a GUID-based .db path that does not exist yet. File.Copy needs
                // this because it is called without overwrite and throws IOException if the target
                // exists.
                InternalPresetLibraryFileNamer namer = new InternalPresetLibraryFileNamer();
                String targetPath = namer.Format(folder);

                // The source connection is released before the token check, so the cancelled
                // return leaves it closed, and before the file is copied.
                source.DisposeOf();
                if (token.IsCancellationRequested) return;

                File.Copy(sourceFileName, targetPath);

                //now open connection and register it

                openPresetOutcome = presetConnector.Value.TryOpen(targetPath, out IDriveModulePresetLibraryConnection conn);
                // If the copy cannot be opened, it is deleted so no unregistered file stays in the
                // library folder.
                if (!token.IsCancellationRequested && !openPresetOutcome)
                {
                    File.Delete(targetPath);
                    outcome.Result = InstallLibraryResult.NotInstalled;
                    return;
                }

                // The copy is taken to be a master library; the cast throws InvalidCastException
                // if the opened connection is of another kind.
                IMasterDriveModulePresetLibraryProvider master = (IMasterDriveModulePresetLibraryProvider)conn;
                outcome.Result = InstallLibraryResult.Success;
                outcome.Provider = master;
                // The opened connection is not disposed here; it is handed to the caller through
                // outcome.Provider and held in the discovered entries.
                _libraries.Add(master);
            }
        }

        /// <summary>
        /// Mutable result shared between the caller, this provider and the cancellation callback;
        /// its setters are internal, so only this assembly fills it in.
        /// </summary>
        internal sealed class InstallationResult : IInstallMasterLibraryResult
        {
            public IMasterDriveModulePresetLibraryProvider Provider { get; internal set; }

            public InstallLibraryResult Result { get; internal set; }
        }
    }
}
