/*
 * Installs preset library database files by copying them into a per-user or machine-wide library
 * folder, and provides a unique file namer, a folder and preset counter, and OEM account checks.
 * Both installers run one pipeline: audit the file's database format (upgrading it in place when
 * the audit returns ExpectingEncryption), identify it as a preset library, open it to check its
 * kind, copy it under a fresh name, reopen the copy to confirm, then add it to the shared
 * discovered-libraries collection. The master installer also checks the library's OEM id against a
 * PermittedOemAccountsProvider built from the expected account, that account's linked secondary
 * accounts and the default brand ids. It reports each denial on its result, as a warning event and
 * to the analytics logger. Cancellation is checked between steps, and the public entry points turn
 * an uninstalled, cancelled run into Canceled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using Daltetia.Database;
using Daltetia.Host.Infrastructure;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// Each import gets its own instance, and every collaborator comes through an ExportFactory, so
    /// each step creates a fresh part and disposes it when its using block ends.
    /// </summary>
    [Export(typeof(IInstallUserDriveModulePresetLibraryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class InstallUserDriveModulePresetLibraryProvider : IInstallUserDriveModulePresetLibraryProvider
    {
        private readonly ExportFactory<IDriveModuleLibraryFoldersProvider> _foldersFactory;
        private readonly IAmendDiscoveredPresetLibraryEntries _libraries;
        private readonly ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> _presetConnectorFactory;
        private readonly ExportFactory<ISecureLiteDatabaseConnectionAuditProvider> _dbAuditFactory;
        private readonly ExportFactory<IUpgradeDatabaseFormatProvider> _upgradeDbFactory;
        private readonly ExportFactory<IIdentifyPresetLibraryFileProvider> _identifyFactory;

        [ImportingConstructor]
        public InstallUserDriveModulePresetLibraryProvider(ExportFactory<IDriveModuleLibraryFoldersProvider> foldersFactory,
            ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> presetConnectorFactory,
            ExportFactory<IUpgradeDatabaseFormatProvider> upgradeDbFactory,
            ExportFactory<ISecureLiteDatabaseConnectionAuditProvider> dbAuditFactory,
            ExportFactory<IIdentifyPresetLibraryFileProvider> identifyFactory,
            IDiscoveredPresetLibraries discoveredPresetLibraries)
        {
            _dbAuditFactory = dbAuditFactory;
            _identifyFactory = identifyFactory;
            _upgradeDbFactory = upgradeDbFactory;
            _presetConnectorFactory = presetConnectorFactory;
            _foldersFactory = foldersFactory;
            // The injected discovered-libraries object must also implement
            // IAmendDiscoveredPresetLibraryEntries, or this cast throws InvalidCastException when
            // the part is composed.
            _libraries = (IAmendDiscoveredPresetLibraryEntries)discoveredPresetLibraries;
        }

        /// <summary>
        /// Targets the folder whose FolderType is ApplicationData; First throws
        /// InvalidOperationException if the folders provider returns no such folder.
        /// </summary>
        public IInstallUserLibraryResult Execute(string filename, CancellationToken token)
        {
            var outcome = new InstallationResult();

            if (token.IsCancellationRequested)
            {
                outcome.Result = InstallLibraryResult.Canceled;
                return outcome;
            }

            IDriveModuleLibraryFolderInfo folder;
            using (var factory = _foldersFactory.CreateExport())
            {
                var folders = factory.Value.Create();
                folder = folders.First(i => i.FolderType == Environment.SpecialFolder.ApplicationData);
            }

            Execute(filename, folder, token, outcome);

            // The pipeline often returns on cancellation without setting Result, so Canceled is
            // filled in here. A library that was already installed keeps Installed even if the
            // token was cancelled afterwards.
            if (outcome.Provider == null && token.IsCancellationRequested)
            {
                outcome.Result = InstallLibraryResult.Canceled;
            }

            return outcome;
        }

        /// <summary>
        /// Writes its verdict into the caller's outcome. If it returns early without setting
        /// Result, the result keeps its default InstallLibraryResult value for the caller to
        /// interpret.
        /// </summary>
        internal void Execute(string filename, IDriveModuleLibraryFolderInfo folder, CancellationToken token, InstallationResult outcome)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Database ok, Database upgradable?, Database is library, Database same version /newer
            using (var factory = _dbAuditFactory.CreateExport())
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var auditResult = factory.Value.Evaluate(filename);
                switch (factory.Value.Evaluate(filename))
                {
                    case ConnectionAuditResult.Supported:
                        break;

                    // The upgrade rewrites the source file before the later steps run. A failed
                    // upgrade is reported only when not cancelled; a cancelled run falls through
                    // to the cancellation check after the switch.
                    case ConnectionAuditResult.ExpectingEncryption:
                        using (var upgradexFactory = _upgradeDbFactory.CreateExport())
                        {
                            var steps = new List<UpgradeStepInfo>();
                            var result = upgradexFactory.Value.Upgrade(filename, steps.Add);
                            if (!token.IsCancellationRequested && result.Result != UpgradeDatabaseResults.Success)
                            {
                                outcome.Result = InstallLibraryResult.Failed;
                                return;
                            }
                        }
                        break;

                    case ConnectionAuditResult.NotSupported:
                        outcome.Result = InstallLibraryResult.NotSupported;
                        return;

                    // Any other audit value counts as a failure.
                    default:
                        outcome.Result = InstallLibraryResult.Failed;
                        return;
                }
            }

            if (token.IsCancellationRequested)
            {
                outcome.Result = InstallLibraryResult.Canceled;
                return;
            }

            // Identification runs after the audit and any upgrade, so it sees the file in its
            // upgraded format.
            if (!IsPresetLibrary(filename))
            {
                outcome.Result = InstallLibraryResult.NotSupported;
                return;
            }

            using (var factory = _presetConnectorFactory.CreateExport())
            {
                var opened = factory.Value.TryOpen(filename, out IDriveModulePresetLibraryConnection userConn);
                // A failed open is reported as Failed only when the token is not cancelled.
                if (!token.IsCancellationRequested && !opened)
                {
                    outcome.Result = InstallLibraryResult.Failed;
                    return;
                }

                // The user installer rejects master libraries as NotSupported, and it disposes the
                // source connection before every exit from this block.
                if (!token.IsCancellationRequested && userConn is IMasterDriveModulePresetLibraryProvider)
                {
                    userConn.DisposeOf();
                    outcome.Result = InstallLibraryResult.NotSupported;
                    return;
                }

                if (token.IsCancellationRequested)
                {
                    userConn.DisposeOf();
                    return;
                }
                // The target name is chosen inside the destination folder before the copy, so the
                // copy never overwrites an existing library.
                var fileNamer = new InternalPresetLibraryFileNamer();
                var newFileName = fileNamer.Format(folder);

                userConn.DisposeOf();

                if (token.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    // File.Copy without overwrite throws IOException if the target appeared in the
                    // meantime. IO and access errors become Failed, and any other exception
                    // propagates to the caller.
                    File.Copy(filename, newFileName);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    outcome.Result = InstallLibraryResult.Failed;
                    return;
                }

                // Reopening the copy confirms it is usable. If it cannot be opened, it is deleted
                // so no broken file is left in the library folder.
                if (!factory.Value.TryOpen(newFileName, out IDriveModulePresetLibraryConnection confirmConn))
                {
                    File.Delete(newFileName);
                    outcome.Result = InstallLibraryResult.Failed;
                    return;
                }

                outcome.Result = InstallLibraryResult.Installed;
                // The confirmed connection must be a user library provider, or this cast throws
                // InvalidCastException.
                outcome.Provider = (IUserDriveModulePresetLibraryProvider)confirmConn;
                // Registering the provider makes the new library visible through the shared
                // discovered-libraries collection.
                _libraries.Add(outcome.Provider);
            }
        }

        /// <summary>
        /// Any identity other than Unknown counts as a preset library.
        /// </summary>
        private bool IsPresetLibrary(string filename)
        {
            using (var factory = _identifyFactory.CreateExport())
            {
                var result = factory.Value.Identify(filename);
                return result != PresetLibraryFileIdentity.Unknown;
            }
        }

        /// <summary>
        /// Setters are internal, so only the installer fills in the result it hands back.
        /// </summary>
        internal sealed class InstallationResult : IInstallUserLibraryResult
        {
            public IUserDriveModulePresetLibraryProvider Provider { get; internal set; }
            public InstallLibraryResult Result { get; internal set; }
        }
    }

    /// <summary>
    /// Installs shared master libraries into the machine-wide application data folder, adding OEM
    /// ownership checks and denial reporting to the user installer's pipeline.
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
        private readonly ExportFactory<IIdentifyPresetLibraryFileProvider> _identifyFactory;
        /// <summary>
        /// Supplies the authorised brand entries whose ids are always permitted as library owners.
        /// </summary>
        private readonly ExportFactory<Daltetia.Security.AllAuthorisedBrandInfoCollection> _authorizedBrandsFactory;
        /// <summary>
        /// Carries the warning event raised whenever an installation is denied.
        /// </summary>
        private readonly Prism.Events.IEventAggregator _eva;

        [ImportingConstructor]
        public InstallMasterDriveModulePresetLibraryProvider(ExportFactory<IDriveModuleLibraryFoldersProvider> foldersFactory, ExportFactory<IDriveModulePresetLibraryConnectionFactoryProvider> presetConnectorFactory, ExportFactory<IUpgradeDatabaseFormatProvider> upgradeDbFactory, ExportFactory<ISecureLiteDatabaseConnectionAuditProvider> dbAuditFactory, ExportFactory<Daltetia.Security.AllAuthorisedBrandInfoCollection> authorizedBrandsFactory, ExportFactory<IIdentifyPresetLibraryFileProvider> identifyFactory, Prism.Events.IEventAggregator eventAggregator, IDiscoveredPresetLibraries discoveredLibraries)
        {
            _upgradeDbFactory = upgradeDbFactory;
            _presetConnectorFactory = presetConnectorFactory;
            _foldersFactory = foldersFactory;
            _dbAuditFactory = dbAuditFactory;
            _identifyFactory = identifyFactory;
            _authorizedBrandsFactory = authorizedBrandsFactory;
            _eva = eventAggregator;
            _libraries = (IAmendDiscoveredPresetLibraryEntries)discoveredLibraries;
        }

        /// <summary>
        /// Targets the CommonApplicationData folder. The current principal's account id is the
        /// expected owner for both the sign-in denial and the OEM check.
        /// </summary>
        public IInstallMasterLibraryResult Execute(string filename, CancellationToken token)
        {
            var outcome = new InstallationResult();

            if (token.IsCancellationRequested)
            {
                outcome.Result = InstallLibraryResult.Canceled;
                return outcome;
            }

            IDriveModuleLibraryFolderInfo folder;
            using (var factory = _foldersFactory.CreateExport())
            {
                var folders = factory.Value.Create();
                folder = folders.First(i => i.FolderType == Environment.SpecialFolder.CommonApplicationData);
            }

            // A denial here records UserTypeDenied with no library id, before the source file is
            // touched. If the token is cancelled, the denial is skipped, the internal Execute
            // returns at its first cancellation check, and the check below sets Canceled.
            if (!token.IsCancellationRequested && !InstallationUserSignedIn)
            {
                Deny(outcome, InstallDeniedReason.UserTypeDenied, libraryAccountId: null, expectedAccountId: Daltetia.Security.CurrentUserSecuityPrincipal.AccountId);
                return outcome;
            }

            Execute(filename, folder, token, Daltetia.Security.CurrentUserSecuityPrincipal.AccountId, outcome);

            if (outcome.Provider == null && token.IsCancellationRequested)
            {
                outcome.Result = InstallLibraryResult.Canceled;
            }

            return outcome;
        }

        /// <summary>
        /// Follows the same steps as the user installer, but after the audit a cancelled run
        /// returns without setting Canceled itself. Rejections of the library's kind or owner are
        /// recorded as Denied results rather than NotSupported.
        /// </summary>
        internal void Execute(string sourceFileName, IDriveModuleLibraryFolderInfo folder, CancellationToken token, string expectedAccountId, InstallationResult outcome)
        {
            // Database ok, Database upgradable?, Database is library, Database same version /newer
            using (var factory = _dbAuditFactory.CreateExport())
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var auditResult = factory.Value.Evaluate(sourceFileName);
                switch (auditResult)
                {
                    case ConnectionAuditResult.Supported:
                        break;

                    case ConnectionAuditResult.ExpectingEncryption:
                        using (var upgradexFactory = _upgradeDbFactory.CreateExport())
                        {
                            var steps = new List<UpgradeStepInfo>();
                            var result = upgradexFactory.Value.Upgrade(sourceFileName, steps.Add);
                            if (!token.IsCancellationRequested && result.Result != UpgradeDatabaseResults.Success)
                            {
                                outcome.Result = InstallLibraryResult.Failed;
                                return;
                            }
                        }
                        break;

                    case ConnectionAuditResult.NotSupported:
                        outcome.Result = InstallLibraryResult.NotSupported;
                        return;

                    default:
                        outcome.Result = InstallLibraryResult.Failed;
                        return;
                }
            }

            if (token.IsCancellationRequested)
            {
                return;
            }

            if (!IsPresetLibrary(sourceFileName))
            {
                outcome.Result = InstallLibraryResult.NotSupported;
                return;
            }

            using (var factory = _presetConnectorFactory.CreateExport())
            {
                var opened = factory.Value.TryOpen(sourceFileName, out IDriveModulePresetLibraryConnection userConn);
                if (!token.IsCancellationRequested && !opened)
                {
                    outcome.Result = InstallLibraryResult.Failed;
                    return;
                }

                // A user library offered to the master installer is denied as
                // UserLibraryNotInstallable, not reported as NotSupported, so it is also logged.
                if (!token.IsCancellationRequested && userConn is IUserDriveModulePresetLibraryProvider)
                {
                    userConn.DisposeOf();
                    Deny(outcome, InstallDeniedReason.UserLibraryNotInstallable, libraryAccountId: null, expectedAccountId: expectedAccountId);
                    return;
                }

                // Only master library connections are checked for ownership. A connection of
                // neither library kind reaches the copy without an OEM check.
                var library = userConn as IMasterDriveModulePresetLibraryProvider;
                if (library != null)
                {
                    var permittedAccounts = CreatePermittedAccounts(expectedAccountId);
                    // A null or empty OemId always passes. With expected account A linked to
                    // secondary account B, an OemId of B is allowed, while C is denied with
                    // OemAccountMismatch and C is recorded as the library id.
                    if (!permittedAccounts.IsAllowed(library.OemId))
                    {
                        userConn.DisposeOf();
                        Deny(outcome, InstallDeniedReason.OemAccountMismatch, library.OemId, expectedAccountId);
                        return;
                    }
                }

                var fileNamer = new InternalPresetLibraryFileNamer();
                var newFileName = fileNamer.Format(folder);

                userConn.DisposeOf();

                if (token.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    File.Copy(sourceFileName, newFileName);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    outcome.Result = InstallLibraryResult.Failed;
                    return;
                }

                if (!factory.Value.TryOpen(newFileName, out IDriveModulePresetLibraryConnection confirmConn))
                {
                    File.Delete(newFileName);
                    outcome.Result = InstallLibraryResult.Failed;
                    return;
                }

                // The confirmed copy must be a master library provider, or this cast throws
                // InvalidCastException.
                var installedLibrary = (IMasterDriveModulePresetLibraryProvider)confirmConn;
                outcome.Result = InstallLibraryResult.Installed;
                outcome.Provider = installedLibrary;
                _libraries.Add(installedLibrary);
            }
        }

        private bool IsPresetLibrary(string filename)
        {
            using (var factory = _identifyFactory.CreateExport())
            {
                var result = factory.Value.Identify(filename);
                return result != PresetLibraryFileIdentity.Unknown;
            }
        }

        /// <summary>
        /// AuthorisedUserType declares no installation user and no sign-in produces one, so master
        /// libraries are never installed through Execute(string, CancellationToken).
        /// </summary>
        private static bool InstallationUserSignedIn => false;

        /// <summary>
        /// The default ids are those of the authorised brand entries of type
        /// EvtalinAuthorisedBrandInfo. ToList reads them before the export is disposed at the end
        /// of the using block.
        /// </summary>
        private PermittedOemAccountsProvider CreatePermittedAccounts(string expectedAccountId)
        {
            using (var factory = _authorizedBrandsFactory.CreateExport())
            {
                var defaultBrandIds = factory.Value.OfType<Daltetia.Security.EvtalinAuthorisedBrandInfo>().Select(i => i.Id).ToList();
                return new PermittedOemAccountsProvider(expectedAccountId, defaultBrandIds);
            }
        }

        /// <summary>
        /// Records the denial on the result, publishes a warning whose details format the reason,
        /// library id and expected id into the resource text (a null id formats as empty), and then
        /// logs the same values to the analytics logger.
        /// </summary>
        private void Deny(InstallationResult outcome, InstallDeniedReason reason, string libraryAccountId, string expectedAccountId)
        {
            outcome.Deny(reason, libraryAccountId, expectedAccountId);

            _eva.GetEvent<Daltetia.Diagnostics.InsertWarningEvent>().Publish(new Daltetia.Diagnostics.LogInformation
            {
                Title = Daltetia.ModuleConfig.Providers.Properties.Resources.LibraryInstallDeniedLogTitle,
                Details = string.Format(Daltetia.ModuleConfig.Providers.Properties.Resources.LibraryInstallDeniedLogContent, reason, libraryAccountId, expectedAccountId)
            });
            CountlyAnalytics.LibraryInstallLogger.LogInstallDenied(reason.ToString(), libraryAccountId, expectedAccountId);
        }

        /// <summary>
        /// Getters hide values that do not apply: DeniedReason is None unless Result is Denied, and
        /// LibraryAccountId is null unless the reason is OemAccountMismatch. For example, after
        /// Deny(UserLibraryNotInstallable, null, "A"), DeniedReason is UserLibraryNotInstallable,
        /// LibraryAccountId is null and ExpectedAccountId is "A".
        /// </summary>
        internal sealed class InstallationResult : IInstallMasterLibraryResult
        {
            public IMasterDriveModulePresetLibraryProvider Provider { get; internal set; }
            public InstallLibraryResult Result { get; internal set; }

            public InstallDeniedReason DeniedReason { get => Result == InstallLibraryResult.Denied ? _deniedReason : InstallDeniedReason.None; }
            private InstallDeniedReason _deniedReason;

            public string LibraryAccountId { get => DeniedReason == InstallDeniedReason.OemAccountMismatch ? _libraryAccountId : null; }
            private string _libraryAccountId;

            public string ExpectedAccountId { get; private set; }

            internal void Deny(InstallDeniedReason reason, string libraryAccountId, string expectedAccountId)
            {
                Result = InstallLibraryResult.Denied;
                _deniedReason = reason;
                _libraryAccountId = libraryAccountId;
                ExpectedAccountId = expectedAccountId;
            }
        }
    }

    /// <summary>
    /// Produces a path in the folder's directory with a random GUID as its name, such as
    /// 3f2504e0-4f89-11d3-9a0c-0305e82c3301.db, and keeps drawing GUIDs until no file with that
    /// path exists.
    /// </summary>
    internal sealed class InternalPresetLibraryFileNamer
    {
        public string Format(IDriveModuleLibraryFolderInfo folder)
        {
            while (true)
            {
                var guid = Guid.NewGuid();
                var name = string.Format("{0}.db", guid);
                var filename = Path.Combine(folder.Directory.FullName, name);

                if (File.Exists(filename))
                {
                    continue;
                }

                return filename;
            }
        }
    }

    /// <summary>
    /// Counts the folders and presets in a folder tree by depth-first recursion into one shared
    /// result object.
    /// </summary>
    [Export(typeof(IFolderCountsProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class LibraryItemsCounterProvider : IFolderCountsProvider
    {
        /// <summary>
        /// A null folder throws ArgumentNullException. The root folder itself is stored on the
        /// result and included in the folder count.
        /// </summary>
        public IFolderCountsResult Parse(Folder folder)
        {
            if (folder == null) throw new ArgumentNullException("folder");

            var result = new LibraryItemsCountersProviderResult { Folder = folder };
            Parse(result, folder);

            return result;
        }

        private void Parse(LibraryItemsCountersProviderResult result, Folder folder)
        {
            // Each visited folder counts itself. A root holding one preset and one subfolder with
            // two presets yields FolderCount 2 and PresetCount 3, and items of other types are
            // ignored.
            result.FolderCount++;

            foreach (var item in folder.SubItems)
            {
                if (item is Folder subFolder)
                {
                    Parse(result, subFolder);
                    continue;
                }

                if (item is DriveModulePresetInfo)
                {
                    result.PresetCount++;
                }
            }
        }

        /// <summary>
        /// Setters are internal, so only the counter fills in the counts it returns.
        /// </summary>
        private sealed class LibraryItemsCountersProviderResult : IFolderCountsResult
        {
            public int FolderCount { get; internal set; }
            public int PresetCount { get; internal set; }
            public Folder Folder { get; internal set; }
        }
    }
    /// <summary>
    /// Guards library presets against foreign owners. The permitted accounts are the given OEM's
    /// id, that id's linked secondary accounts, and the ids of every Default or External OEM in
    /// allOems.
    /// </summary>
    internal sealed class OemLibraryGuardProvider
    {
        private Daltetia.Branding.IOemInfo _permittedBrand;
        private readonly PermittedOemAccountsProvider _permittedAccounts;

        public OemLibraryGuardProvider(Daltetia.Branding.IOemInfo oemInfos, System.Collections.Generic.IEnumerable<Daltetia.Branding.IOemInfo> allOems)
        {
            _permittedBrand = oemInfos;
            _permittedAccounts = new PermittedOemAccountsProvider(oemInfos.Id, allOems);
        }

        public bool IsBrandAllowed(string oemId)
        {
            return _permittedAccounts.IsAllowed(oemId);
        }

        /// <summary>
        /// Throws SecurityException with a message naming the permitted brand's OemName. A null or
        /// empty account id passes, because IsAllowed accepts it.
        /// </summary>
        private void Assert(string oemId)
        {
            if (!IsBrandAllowed(oemId))
            {
                throw new System.Security.SecurityException(string.Format(Daltetia.ModuleConfig.Providers.Properties.Resources.ExpectedOemBrandsExMsg, _permittedBrand.OemName));
            }
        }

        /// <summary>
        /// Both public overloads check the preset's authorisation account id.
        /// </summary>
        public void Assert(NewDriveModuleLibraryPreset preset, string paramName)
        {
            Assert(preset.Authorisation.AccountId);
        }

        public void Assert(IDriveModuleLibraryPreset preset, string paramName)
        {
            Assert(preset.Authorisation.AccountId);
        }
    }

    /// <summary>
    /// Holds the set of OEM account ids a library may belong to. The set is fixed at construction,
    /// where null and empty ids are skipped and duplicates collapse into one entry.
    /// </summary>
    internal sealed class PermittedOemAccountsProvider
    {
        private readonly System.Collections.Generic.HashSet<string> _permitted;

        public PermittedOemAccountsProvider(string accountId, System.Collections.Generic.IEnumerable<string> defaultBrandIds)
        {
            _permitted = new System.Collections.Generic.HashSet<string>();

            // The set is built in three parts: the account itself, the default brand ids, then the
            // secondary accounts linked to the account in either direction.
            Include(new[] { accountId });
            Include(defaultBrandIds);
            Include(SecondaryAccountsOf(accountId));
        }

        /// <summary>
        /// Derives the default brand ids from the OEM list, keeping only Default and External OEMs.
        /// </summary>
        public PermittedOemAccountsProvider(string accountId, System.Collections.Generic.IEnumerable<Daltetia.Branding.IOemInfo> allOems)
            : this(accountId, EvtalinBrandIdsOf(allOems))
        {
        }

        public System.Collections.Generic.IEnumerable<string> PermittedIds
        {
            get { return _permitted; }
        }

        /// <summary>
        /// Missing ownership is treated as permitted: a null or empty oemId returns true without
        /// checking the set.
        /// </summary>
        public bool IsAllowed(string oemId)
        {
            return string.IsNullOrEmpty(oemId) || _permitted.Contains(oemId);
        }

        private void Include(System.Collections.Generic.IEnumerable<string> accountIds)
        {
            // A null sequence adds nothing, so callers may pass null for any part.
            if (accountIds == null)
            {
                return;
            }

            foreach (var accountId in accountIds.Where(i => !string.IsNullOrEmpty(i)))
            {
                _permitted.Add(accountId);
            }
        }

        private static System.Collections.Generic.IEnumerable<string> EvtalinBrandIdsOf(System.Collections.Generic.IEnumerable<Daltetia.Branding.IOemInfo> allOems)
        {
            if (allOems == null)
            {
                return Enumerable.Empty<string>();
            }

            // The query is lazy; it is enumerated once, when the constructor passes it to Include.
            return allOems
                .Where(i => i.OemType == Daltetia.Branding.OemType.Default || i.OemType == Daltetia.Branding.OemType.External)
                .Select(i => i.Id);
        }

        /// <summary>
        /// Reads the current principal's secondary-account mapping at construction time and follows
        /// it both ways. For A with mapping {A: [B, C], D: [A]}, this returns B and C, which A
        /// owns, and D, which lists A.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> SecondaryAccountsOf(string accountId)
        {
            var mapping = Daltetia.Security.CurrentUserSecuityPrincipal.OemSecondaryAccountIds;
            if (mapping == null || string.IsNullOrEmpty(accountId))
            {
                return Enumerable.Empty<string>();
            }

            var gained = new System.Collections.Generic.List<string>();

            System.Collections.Generic.IEnumerable<string> owned;
            if (mapping.TryGetValue(accountId, out owned) && owned != null)
            {
                gained.AddRange(owned);
            }

            // Adds every key whose list contains the account, so an owning account is permitted
            // for its secondary accounts as well as the reverse.
            gained.AddRange(mapping.Where(i => i.Value != null && i.Value.Contains(accountId)).Select(i => i.Key));

            return gained;
        }
    }
}
