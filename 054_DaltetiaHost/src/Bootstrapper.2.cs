/*
 * Starts the desktop host as a Prism bootstrapper over a MEF container and takes it down again.
 * ConfigureAggregateCatalog and CreateContainer build the container. CreateShell runs branding,
 * security and session bootstrap steps and returns the shell. InitializeShell then sets up
 * analytics, logging, database updates, session restore, group supervision and devices, shows the
 * window and starts updates. Dispose stores the session, announces closing and disposes providers
 * before the container. Separately, DaltetiaModuleCatalog finds Prism modules by scanning files,
 * and DaltetiaModuleInitializer records composition root causes when a module fails to initialize.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Repository.Hierarchy;
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using Prism.Logging;
using Prism.Mef;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;
using Daltetia.Branding;
using Daltetia.Configuration;
using Daltetia.Diagnostics;
using Daltetia.Host.Events;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.Host.Views;
using Daltetia.Host.ViewModel;
using Daltetia.Security;
using Daltetia.Session;
using Daltetia.Updates;
using Daltetia.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Daltetia.Host
{
    /// <summary>
    /// Holds the composition container and the services it fetches for the whole application
    /// lifetime; Dispose is the only place they are released.
    /// </summary>
    public sealed class Bootstrapper : MefBootstrapper, IDisposable
    {
        #region Fields

        /// <summary>
        /// Kept only so the exceptions flyout view model stays referenced after it is composed
        /// during startup.
        /// </summary>
        AppExceptionsFlyoutViewModel _exceptionVm;
        IEventAggregator _eventAggregator;
        /// <summary>
        /// Stays null while a debugger is attached, because the update loop is only started without
        /// one; every later use goes through the null-conditional operator.
        /// </summary>
        IDaltetiaSparkleUpdate _sparkle;
        IDeviceConnectionWatcher _networkEventsWatcher;
        IGarsanixTraceListener _garsanixTraceListener;
        bool _isDisposed;
        /// <summary>
        /// Old stored default for both meter intervals, used to tell an untouched setting from one
        /// the user chose.
        /// </summary>
        const int LegacyMeterIntervalDefault = 10;

        #endregion

        #region Properties

        public IEventAggregator EventAggregator { get { return _eventAggregator; } }
        public IRegionManager RegionManager { get; private set; }

        #endregion

        protected override void ConfigureAggregateCatalog()
        {
            base.ConfigureAggregateCatalog();
            // Parts come from the host, infrastructure and updater assemblies directly, plus
            // plug-in files matched by name in the application directory.
            this.AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Bootstrapper).Assembly));
            this.AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(RegionNames).Assembly));
            this.AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(DaltetiaSparkleUpdater).Assembly));
            this.AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "Daltetia.Tune.Charting.dll"));
            this.AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "Daltetia.ModulePreset.Infrastructure.dll"));
            this.AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "daltetia*.module.dll"));
            this.AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "daltetia*.providers.dll"));
            this.AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "daltetia.security.dll"));
            this.AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "Daltetia.Cataloguing.dll"));
            this.AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "Daltetia.Firmware.Update.Module.ViewModel.dll"));
            
        }

        protected override CompositionContainer CreateContainer()
        {
            // The second argument makes the container thread-safe, since parts may be resolved
            // from threads other than the UI thread.
            return new CompositionContainer(AggregateCatalog, true);
        }

        protected override DependencyObject CreateShell()
        {
            // Fetched first so the aggregator field is set before any later step or handler can
            // read it.
            this._eventAggregator = this.Container.GetExportedValue<IEventAggregator>();
            var bootstrapBranding = this.Container.GetExport<IBrandingBootstrapper>();
            bootstrapBranding.Value.Execute();
            this.Container.ReleaseExport<IBrandingBootstrapper>(bootstrapBranding);

            var bootstrapSecurity = this.Container.GetExport<BootstrapProvider>();
            // Subscribing before the security step runs means a session change raised during
            // Execute is still logged.
            CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;
            bootstrapSecurity.Value.Execute();
            this.Container.ReleaseExport<BootstrapProvider>(bootstrapSecurity);

            this.RegionManager = this.Container.GetExportedValue<IRegionManager>();
            // Requested only so the part gets composed; the returned instance is discarded.
            this.Container.GetExportedValue<CurrentShellViewsProvider>();
            var bootstrapCurrentSession = Container.GetExport<IBootstrapProvider>();
            bootstrapCurrentSession.Value.Execute();
            this.Container.ReleaseExport<IBootstrapProvider>(bootstrapCurrentSession);
            ShellView window = this.Container.GetExportedValue<ShellView>();

            return window;
        }

        private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
        {
            // Builds a single text entry from the new account, user type and OEM name and sends it
            // as a "LoggedIn" analytics event.
            var params_ = string.Format("Authenticated as: {0}, UserType: {1}, OemInfo: {2}", 
                CurrentUserSecuityPrincipal.AccountName, CurrentUserSecuityPrincipal.UserType, CurrentUserSecuityPrincipal.OemInfo.OemName);
            CountlyAnalytics.ButtonPress.LogButtonPress("LoggedIn", params_);
        }

        /// <summary>
        /// Runs once per settings store: an interval still equal to the legacy 10 is replaced, so
        /// 10 becomes the rendering default for decay and 33 for peak hold, while a customised
        /// value such as 20 is kept.
        /// </summary>
        static void MigrateLegacyMeterIntervalDefaults()
        {
            if (Host.Properties.Settings.Default.MeterIntervalsMigrated) return;

            if (Host.Properties.Settings.Default.MeterDecayInterval == LegacyMeterIntervalDefault)
            {
                Host.Properties.Settings.Default.MeterDecayInterval = MeterRenderingConfiguration.DefaultMs;
            }
            if (Host.Properties.Settings.Default.MeterPeakHoldDecayInterval == LegacyMeterIntervalDefault)
            {
                Host.Properties.Settings.Default.MeterPeakHoldDecayInterval = 33;
            }

            // The flag is saved even when neither value changed, so the check never repeats.
            Host.Properties.Settings.Default.MeterIntervalsMigrated = true;
            Host.Properties.Settings.Default.Save();
        }

        protected override void InitializeShell()
        {
            // The shell's view model has set IsDebugMode by now, which picks the analytics key.
            CountlyAnalytics.CountlySdkSetup.Initialise(BuildInfo.BuildNo, BuildInfo.IsPublic);

            if (PhysicalDeviceDiscoverySection.Default.TracingEnabled)
            {
                // The trace listener is created and held only when discovery tracing is enabled in
                // configuration.
                _garsanixTraceListener = Container.GetExportedValue<IGarsanixTraceListener>();
            }

            MigrateLegacyMeterIntervalDefaults();

            var startDeviceDiscovery = Container.GetExportedValue<IStartDeviceDiscoveryServicesExecutor>();
            startDeviceDiscovery.Execute();

            var loggingBootstrapProvider = this.Container.GetExport<ILoggingBootStrapProvider>();
            loggingBootstrapProvider.Value.Execute();
            this.Container.ReleaseExport<ILoggingBootStrapProvider>(loggingBootstrapProvider);

            this.Container.GetExport<OutputFlyoutViewModel>();

            var logger = this.Container.GetExportedValue<Diagnostics.ILoggingProvider>();
            logger.Start();

            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

            var almevioLogger = this.Container.GetExport<IAlmevioLoggingProvider>().Value;
            // A provider that is not an AppenderSkeleton gets no filters and so receives every
            // event at Debug and above.
            AppenderSkeleton appender = almevioLogger as AppenderSkeleton;
            if (null != appender)
            {
                // The range filter accepts Warn through Fatal and the deny-all filter rejects what
                // is left, so an Info event is dropped while an Error event reaches this appender.
                LevelRangeFilter almevioLoggerFilteringIssues = new LevelRangeFilter { LevelMin = Level.Warn, LevelMax = Level.Fatal, AcceptOnMatch = true };
                appender.AddFilter(almevioLoggerFilteringIssues);
                appender.AddFilter(new DenyAllFilter());
            }

            hierarchy.Root.AddAppender(almevioLogger);
            // Root level Debug lets every other appender see debug output; only the filtered
            // appender is narrowed.
            hierarchy.Root.Level = Level.Debug;
            hierarchy.Configured = true;

            var updatesExecutor = this.Container.GetExport<ApplyDatabaseUpdates>();
            var updatedApplied = updatesExecutor.Value.Execute(this.Container);
            this.Container.ReleaseExport<ApplyDatabaseUpdates>(updatesExecutor);

            // A failed update aborts startup with an exception before the shell is shown.
            if (!updatedApplied)
            {
                throw new InvalidOperationException("Failed to apply database updates.");
            }            

            this.Container.GetExportedValue<IFlyoutService>();
            
            _exceptionVm = this.Container.GetExportedValue<AppExceptionsFlyoutViewModel>();

            var restoreApplicationSession = Container.GetExport<RestoreApplicationSession>();
            restoreApplicationSession.Value.Execute();
            this.Container.ReleaseExport<RestoreApplicationSession>(restoreApplicationSession);

            var bootStrapProvider = Container.GetExport<InfrastructureBootstrapper>();
            bootStrapProvider.Value.Start();

            this.Container.ReleaseExport<InfrastructureBootstrapper>(bootStrapProvider);

            var observeModules = Container.GetExportedValue<DriveModulesObserverProvider>();
            observeModules.Start();

            var bootStrapGroupSupervisorProvider = Container.GetExport<GroupsSupervisorProviderBootStrapper>();
            var groups = bootStrapGroupSupervisorProvider.Value.Create();
            this.Container.ReleaseExport<GroupsSupervisorProviderBootStrapper>(bootStrapGroupSupervisorProvider);

            // Temporary files are prepared after the groups are created and before the supervisor
            // starts on them.
            var bootstrapTemporaryFiles = Container.GetExport<ITemporaryFilesBootstrapProvider>();
            bootstrapTemporaryFiles.Value.Execute();
            this.Container.ReleaseExport<ITemporaryFilesBootstrapProvider>(bootstrapTemporaryFiles);
            var groupsSupervisor = Container.GetExportedValue<GroupsSupervisorProvider>();
            groupsSupervisor.Start(groups);

            var groupsContributionModels = Container.GetExportedValue<GroupsContributionModelsCollection>();
            groupsContributionModels.Start();

            var groupsRuntime = Container.GetExportedValue<GroupsRuntime>();
            groupsRuntime.LogTicks = GroupDiscoverySection.Default.LogReconciler;

            var groupValuesConflictPrompt = new Providers.GroupValuesConflictPrompt(
                Container.GetExportedValue<DialogProvider>());
            // Both delegates are assigned before StartDevices, so conflicts found while devices
            // start already reach the prompt; the lambda reads the setting at each call, so a
            // changed setting applies without a restart.
            groupsRuntime.ResolveGroupValuesConflict = groupValuesConflictPrompt.ResolveAsync;
            groupsRuntime.GroupValuesQuestionEnabled = () => Host.Properties.Settings.Default.AskBeforeReplacingGroupSettings;

            groupsRuntime.StartDevices();

            // Start devices that represent EQ applications.            
            var eqResponseActivator = Container.GetExportedValue<GroupsEqResponsesActivatorProvider>();
            eqResponseActivator.Activate();           
            
            Container.GetExportedValue<SelectedFeaturesSessionObserver>();

            var shellView = (ShellView)this.Shell;
            var restoreWindowState = Container.GetExport<IRestoreWindowStateProvider>();
            // Window state is restored before the shell is shown; the export is released only
            // after session units are initialised.
            restoreWindowState.Value.Execute(shellView);

            var sessionUnits = Container.GetExportedValue<ICurrentSessionDisplayUnitsInfoProvider>();
            CurrentSessionConfiguration.Init(sessionUnits);

            this.Container.ReleaseExport<IRestoreWindowStateProvider>(restoreWindowState);

            Application.Current.MainWindow = shellView;
            if (null != Application.Current.MainWindow)
            {
                Application.Current.MainWindow.Show();
            }

            // Told only after Show, so the prompt can rely on a visible owner window.
            groupValuesConflictPrompt.ShellShown();
            SplashWindow.CloseSplash();

            new CountlyAnalytics.CountlyStartupLogging().LogSplashClose(_eventAggregator);
            
            // Updates are not checked while debugging; this leaves _sparkle null for the handlers
            // below.
            if (!Debugger.IsAttached)
            {
                _sparkle = this.Container.GetExportedValue<IDaltetiaSparkleUpdate>();
                _sparkle.StartLoop(true, true);
            }
            

            if (!Debugger.IsAttached)
            {
                CurrentSessionConfiguration.SetShowOutputFlyoutOnException(true);
            }           
            
            // Both handlers do nothing when the updater was not started.
            _eventAggregator.GetEvent<CheckForUpdatesEvent>().Subscribe(CheckForUpdates);
            _eventAggregator.GetEvent<InstallPreviousEvent>().Subscribe(InstallPrevious);

            _networkEventsWatcher = this.Container.GetExportedValue<IDeviceConnectionWatcher>();
        }        

        void InstallPrevious()
        {
            IInstallerBackupInfo service = this.Container.GetExport<IInstallerBackupInfo>().Value;
            // Blocks on the lookup task; a failure surfaces from Wait wrapped in an
            // AggregateException and is only logged.
            var t = service.SelectPreviousVersion(BuildInfo.BuildNo);
            try
            {
                t.Wait();
                var previous = t.Result;
                // The installer runs only if the selected path exists on disk.
                if (System.IO.File.Exists(previous))
                {
                    _sparkle?.RunLocalInstaller(previous);
                }
            }
            catch (Exception ex)
            {
                CountlyAnalytics.CrashLogger.LogException(ex);
            }
        }

        void CheckForUpdates()
        {
            _sparkle?.CheckForUpdatesAtUserRequest(true);
        }


        protected override IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            return base.ConfigureDefaultRegionBehaviors();
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Initialize loads the catalog through InnerLoad and then validates it before Prism
            // uses it.
            var catalog = new DaltetiaModuleCatalog();
            catalog.Initialize();
            return catalog;
        }

        void ControlledDisposal<T>()
        {
            // A type with no export, or whose value is not IDisposable, is skipped.
            var disposable = this.Container.GetExportedValueOrDefault<T>() as IDisposable;
            if (null != disposable)
            {
                disposable.DisposeOf();
            }
        }

        void Dispose(bool disposing)
        {           
            if (!_isDisposed)
            {
                // The session is stored first, while every provider is still alive, then the
                // closing event is published, then providers are disposed, and the container goes
                // last because all those lookups need it.
                if (disposing)
                {
                    CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
                    _sparkle?.Dispose();
                    var store = Container.GetExport<StoreApplicationSession>();
                    store.Value.Execute();
                    Container.ReleaseExport<StoreApplicationSession>(store);
                    _eventAggregator?.GetEvent<Infrastructure.Events.ApplicationClosingEvent>().Publish();
                    ControlledDisposal<IGroupSessionInfoProvider>();
                    ControlledDisposal<ICurrentSessionDisplayUnitsInfoProvider>();
                    ControlledDisposal<IDriveModuleSessionInfoProvider>();
                    ControlledDisposal<IRackLocationSessionInfoProvider>();
                    ControlledDisposal<IEqToggleSessionInfoProvider>();
                    ControlledDisposal<IDeviceConnectionSessionInfoProvider>();
                    ControlledDisposal<INetworkConnectionSessionInfoProvider>();
                    ControlledDisposal<GroupsSupervisorProvider>();
                    ControlledDisposal<DriveModulesObserverProvider>();
                    Container.Dispose();
                }
                // Set whether or not managed cleanup ran, so repeated calls do nothing.
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Builds the Prism module list by reflecting over assemblies in the application base directory
    /// rather than from configuration.
    /// </summary>
    internal sealed class DaltetiaModuleCatalog : ModuleCatalog
    {
        const string ModuleFilePattern = "Daltetia.*.Module.dll";

        protected override void InnerLoad()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // Each file matching the pattern is loaded and each concrete IModule class in it
            // becomes one module entry.
            foreach (string assemblyFile in Directory.EnumerateFiles(baseDirectory, ModuleFilePattern))
            {
                foreach (Type moduleType in FindModuleTypes(assemblyFile))
                {
                    AddModule(CreateModuleInfo(moduleType));
                }
            }
        }

        static IEnumerable<Type> FindModuleTypes(string assemblyFile)
        {
            // Files that cannot be loaded yield no types, so one bad or native DLL matching the
            // pattern does not stop the scan.
            Type[] types;
            try
            {
                var assembly = Assembly.Load(AssemblyName.GetAssemblyName(assemblyFile));
                types = assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException rtle)
            {
                // A partial load still returns the types that did load; the failed ones appear as
                // null and are removed by the filter below.
                types = rtle.Types;
            }
            catch (BadImageFormatException)
            {
                return Enumerable.Empty<Type>();
            }
            catch (FileLoadException)
            {
                return Enumerable.Empty<Type>();
            }
            catch (FileNotFoundException)
            {
                return Enumerable.Empty<Type>();
            }

            return types.Where(t =>
                t != null &&
                typeof(IModule).IsAssignableFrom(t) &&
                t.IsClass &&
                !t.IsAbstract);
        }

        static ModuleInfo CreateModuleInfo(Type moduleType)
        {
            // The module name is the short type name, so two module classes with the same name in
            // different namespaces produce the same ModuleName.
            return new ModuleInfo(moduleType.Name, moduleType.AssemblyQualifiedName)
            {
                InitializationMode = InitializationMode.WhenAvailable,
                Ref = moduleType.Assembly.EscapedCodeBase
            };
        }
    }

    /// <summary>
    /// Exported under IModuleInitializer so the container supplies this initializer where Prism
    /// imports one.
    /// </summary>
    [Export(typeof(IModuleInitializer))]
    internal sealed class DaltetiaModuleInitializer : MefModuleInitializer
    {
        internal const string RootCauseTitle = "Module initialization composition root cause";
        internal const string ModuleNameKey = "ModuleName";
        /// <summary>
        /// Data keys are this prefix plus the root index, for example CompositionRootCause0 and
        /// CompositionRootCause1.
        /// </summary>
        internal const string RootCauseDataKeyPrefix = "CompositionRootCause";

        [ImportingConstructor]
        public DaltetiaModuleInitializer(
            IServiceLocator serviceLocator,
            ILoggerFacade loggerFacade,
            DownloadedPartCatalogCollection downloadedPartCatalogs,
            AggregateCatalog aggregateCatalog)
            : base(serviceLocator, loggerFacade, downloadedPartCatalogs, aggregateCatalog)
        {
        }

        public override void HandleModuleInitializationError(ModuleInfo moduleInfo, string assemblyName, Exception exception)
        {
            // An exception two layers deep usually tells the reader nothing about
            // whether packaging, version skew or state caused the failure. Report
            // the chain right where it surfaces and still raise Prism's usual.
            ReportCompositionRootCauses(moduleInfo, exception);
            // The Data entries are already attached to the exception when the base handler
            // receives it.
            base.HandleModuleInitializationError(moduleInfo, assemblyName, exception);
        }

        static void ReportCompositionRootCauses(ModuleInfo moduleInfo, Exception exception)
        {
            try
            {
                var roots = ExceptionParser.FindCompositionRootCauses(exception);
                // A missing module info is reported with an empty module name.
                var moduleName = moduleInfo?.ModuleName ?? string.Empty;

                for (int i = 0; i < roots.Count; i++)
                {
                    var root = roots[i];
                    // Each root cause is described in the exception's Data and also logged
                    // separately to the crash logger with the title and module name.
                    exception.Data[RootCauseDataKeyPrefix + i.ToString()] = DescribeChain(root);

                    CountlyAnalytics.CrashLogger.LogException(
                        root,
                        new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "Title", RootCauseTitle },
                            { ModuleNameKey, moduleName }
                        });
                }
            }
            catch
            {
                // Diagnostics must never turn one failure into two.
            }
        }

        /// <summary>
        /// Joins type name and message for an exception and each inner exception in turn, outermost
        /// first; for an InvalidOperationException wrapping a FileNotFoundException it gives
        /// "System.InvalidOperationException: … -&gt; System.IO.FileNotFoundException: …", and a
        /// null argument gives an empty string.
        /// </summary>
        internal static string DescribeChain(Exception exception)
        {
            var parts = new System.Collections.Generic.List<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                parts.Add(current.GetType().FullName + ": " + current.Message);
            }
            return string.Join(" -> ", parts);
        }
    }
}
