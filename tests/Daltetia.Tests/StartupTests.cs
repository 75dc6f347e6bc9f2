/*
 * Runs the host's start sequence step by step on a MEF container built from the host catalogs,
 * with the session, logs and library folders redirected into a fresh temporary folder. It then
 * runs the bootstrapper's own Dispose as the exit and composes a second container over the same
 * folder. That second start checks that a renamed group and a file dialog memo were stored. Steps
 * whose last part needs WPF go through NeedsWpf, which expects them to fail on loading
 * PresentationFramework. The constructor swaps in an inline UI poster and places the native
 * library. Dispose restores the poster and the output flyout flag, detaches the log appender and
 * deletes the folder.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Daltetia.Branding;
using Daltetia.Configuration;
using Daltetia.Diagnostics;
using Daltetia.Diagnostics.Providers;
using Daltetia.Host;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.ModuleConfig.Providers;
using Daltetia.Security;
using Daltetia.Session;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Repository.Hierarchy;
using Prism.Events;
using Prism.Mef;
using Prism.Regions;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J1: the Host's start and exit as Bootstrapper.2 runs them (CreateShell, InitializeShell, Dispose), with the Host's
    /// catalogs and the shipped 3548/2 data; the session, logs, libraries and user-experience folders lie in the test's
    /// folder. Left out is what needs WPF: the shell window, its restored state, the splash, Application.Current and the
    /// updater (whose constructor loads the window icon).
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class StartupTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives each test instance its own folder, which Dispose deletes
        /// with its contents.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The static poster is captured here so Dispose can put it back after the constructor
        /// replaces it.
        /// </summary>
        readonly GroupsUiMarshaller.IUiPoster _poster = GroupsUiMarshaller.Poster;
        readonly Logger _root = ((Hierarchy)LogManager.GetRepository()).Root;
        /// <summary>
        /// This stays null unless the test reaches the point of adding the log appender, hence the
        /// null check in Dispose.
        /// </summary>
        IAppender _logDb;

        public StartupTests()
        {
            GroupsUiMarshaller.Poster = new GroupBootstrapTests.InlinePoster();
            PlaceNativeLink();
        }

        /// <summary>The native device link's stand-in beside the link's assembly, where the physical discovery loads it.</summary>
        internal static void PlaceNativeLink()
        {
            // The file goes beside the assembly that defines AlmeVio, the place the summary says
            // discovery loads it from.
            var native = Path.Combine(Path.GetDirectoryName(typeof(Almevio.NET.AlmeVio).Assembly.Location), "libAlmevioNative.so");
            // It is copied from the test's base directory only when absent, so later runs keep the
            // file already there.
            if (!File.Exists(native)) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libAlmevioNative.so"), native);
        }

        public void Dispose()
        {
            GroupsUiMarshaller.Poster = _poster;
            // The start sets this static flag to true, and it would otherwise stay set for other
            // tests.
            CurrentSessionConfiguration.SetShowOutputFlyoutOnException(false);
            if (_logDb != null) _root.RemoveAppender(_logDb);
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>The Host's catalogs with its folders in the test's folder, and what MefBootstrapper adds to the container.</summary>
        CompositionContainer Compose()
        {
            // Passing true makes the container thread-safe. Three of the types named here are also
            // supplied below as instances rooted in the test's folder.
            var container = new CompositionContainer(new AggregateCatalog(
                HostCatalog.Create(typeof(Session.Providers.SessionDatabaseInfo).FullName, typeof(DriveModuleLibraryFoldersProvider).FullName,
                    typeof(LogDbFactory).FullName, typeof(CommonFolders).FullName, typeof(ApplyDatabaseUpdates).FullName),
                new TypeCatalog(typeof(SessionStateTests.SessionFolderPart), typeof(PresetLibraryTests.TestFolders))), true);
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            container.ComposeExportedValue<IRegionManager>(new RegionManager());
            // The session folder contract from SessionStateTests resolves to this test's folder.
            container.ComposeExportedValue(SessionStateTests.FolderContract, _dir);
            container.ComposeExportedValue("test.library.root", _dir);
            container.ComposeExportedValue(new LogDbFactory(Path.Combine(_dir, "logs")));
            container.ComposeExportedValue(new CommonFolders(_dir));
            // The updates database sits in the same logs folder that the log factory above uses.
            container.ComposeExportedValue(new ApplyDatabaseUpdates(Path.Combine(_dir, "logs", "updates.db")));
            return container;
        }

        /// <summary>Runs a step whose last part needs WPF, which Mono lacks: that part alone fails, on loading PresentationFramework.</summary>
        internal static void NeedsWpf(Action step)
        {
            // Record.Exception returns null when the step completes; the fallback "ran" then fails
            // the assertion, so the step must throw. A FileNotFoundException is matched on its
            // message; any other exception is matched on its full text.
            var e = Record.Exception(step);
            Assert.Contains("PresentationFramework", (e as FileNotFoundException)?.Message ?? e?.ToString() ?? "ran");
        }

        /// <summary>The Host's exit: Bootstrapper.2's own Dispose, on this start's container and event aggregator.</summary>
        internal static void Exit(CompositionContainer container, IEventAggregator events)
        {
            // The bootstrapper is created without being run; reflection then gives it this start's
            // container and aggregator so that its Dispose acts on them.
            var host = new Bootstrapper();
            // If the private Container property or the _eventAggregator field were renamed, the
            // lookup would return null and this line or the next would throw.
            typeof(MefBootstrapper).GetProperty("Container", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, container);
            typeof(Bootstrapper).GetField("_eventAggregator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, events);
            host.Dispose();
        }

        [Fact]
        public void The_host_starts_its_groups_and_devices_and_its_exit_stores_the_session()
        {
            var container = Compose();

            // CreateShell
            var events = container.GetExportedValue<IEventAggregator>();
            var branding = container.GetExport<IBrandingBootstrapper>();
            branding.Value.Execute();
            // Each bootstrap provider is fetched, executed and then released, in the order
            // CreateShell uses.
            container.ReleaseExport(branding);
            var security = container.GetExport<BootstrapProvider>();
            security.Value.Execute();
            container.ReleaseExport(security);
            container.GetExportedValue<IRegionManager>();
            // These are only resolved, so that they are created at this point of the start.
            container.GetExportedValue<CurrentShellViewsProvider>();
            var session = container.GetExport<IBootstrapProvider>();
            session.Value.Execute();
            container.ReleaseExport(session);

            // InitializeShell
            CountlyAnalytics.CountlySdkSetup.Initialise(BuildInfo.BuildNo, BuildInfo.IsPublic);
            // The trace listener is created only when the discovery section enables tracing.
            if (PhysicalDeviceDiscoverySection.Default.TracingEnabled)
                container.GetExportedValue<IGarsanixTraceListener>();
            // The private static migration runs through reflection with no arguments.
            typeof(Bootstrapper).GetMethod("MigrateLegacyMeterIntervalDefaults", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // The supervisors start; the availability they then report goes through the WPF dispatcher (SafeGuiInvoker).
            NeedsWpf(() => container.GetExportedValue<IStartDeviceDiscoveryServicesExecutor>().Execute());
            var logging = container.GetExport<ILoggingBootStrapProvider>();
            logging.Value.Execute();
            container.ReleaseExport(logging);
            container.GetExport<Host.ViewModel.OutputFlyoutViewModel>();
            container.GetExportedValue<ILoggingProvider>().Start();
            var almevioLogger = (AppenderSkeleton)container.GetExport<IAlmevioLoggingProvider>().Value;
            // Warn to Fatal is accepted; everything else falls through to DenyAllFilter, so only
            // warnings and worse reach this appender.
            almevioLogger.AddFilter(new LevelRangeFilter { LevelMin = Level.Warn, LevelMax = Level.Fatal, AcceptOnMatch = true });
            almevioLogger.AddFilter(new DenyAllFilter());
            // The appender is kept in _logDb so Dispose can detach it from the root logger.
            _root.AddAppender(_logDb = almevioLogger);
            _root.Level = Level.Debug;
            var updates = container.GetExport<ApplyDatabaseUpdates>();
            // The updates step must report success for the start to continue as the host's does.
            Assert.True(updates.Value.Execute(container));
            container.ReleaseExport(updates);
            // IFlyoutService (the flyouts' scale transform and MahApps flyouts) needs WPF.
            container.GetExportedValue<Host.ViewModel.AppExceptionsFlyoutViewModel>();
            var restore = container.GetExport<RestoreApplicationSession>();
            restore.Value.Execute();
            container.ReleaseExport(restore);
            var infrastructure = container.GetExport<InfrastructureBootstrapper>();
            infrastructure.Value.Start();
            container.ReleaseExport(infrastructure);
            container.GetExportedValue<DriveModulesObserverProvider>().Start();
            var groupsBootstrap = container.GetExport<GroupsSupervisorProviderBootStrapper>();
            // The groups are created here but started only after the temporary files step runs.
            var groups = groupsBootstrap.Value.Create();
            container.ReleaseExport(groupsBootstrap);
            var temporaryFiles = container.GetExport<ITemporaryFilesBootstrapProvider>();
            temporaryFiles.Value.Execute();
            container.ReleaseExport(temporaryFiles);
            container.GetExportedValue<GroupsSupervisorProvider>().Start(groups);
            container.GetExportedValue<GroupsContributionModelsCollection>().Start();
            var runtime = container.GetExportedValue<GroupsRuntime>();
            // The conflict prompt and question hooks are set before StartDevices, which is the
            // call that uses them.
            runtime.LogTicks = GroupDiscoverySection.Default.LogReconciler;
            var prompt = new Host.Providers.GroupValuesConflictPrompt(container.GetExportedValue<DialogProvider>());
            runtime.ResolveGroupValuesConflict = prompt.ResolveAsync;
            runtime.GroupValuesQuestionEnabled = () => Host.Properties.Settings.Default.AskBeforeReplacingGroupSettings;
            runtime.StartDevices();
            // The activator imports the shared chart configuration, whose constructor makes a WPF TextBlock.
            NeedsWpf(() => container.GetExportedValue<GroupsEqResponsesActivatorProvider>().Activate());
            container.GetExportedValue<SelectedFeaturesSessionObserver>();
            // The display settings are loaded from the container's provider once the groups and
            // devices are running.
            CurrentSessionConfiguration.Init(container.GetExportedValue<ICurrentSessionDisplayUnitsInfoProvider>());
            prompt.ShellShown();
            new CountlyAnalytics.CountlyStartupLogging().LogSplashClose(events);
            CurrentSessionConfiguration.SetShowOutputFlyoutOnException(true);
            container.GetExportedValue<IDeviceConnectionWatcher>();

            Assert.Equal(DiscoveryServiceAvailability.Full, container.GetExportedValue<AttachedDeviceSupervisors>().Availability);
            // One group is expected for each GroupId in All.
            Assert.Equal(Groups.Core.GroupId.All.Length, groups.Count);
            // Group 3 is renamed so the second start can check that the exit stored the session.
            groups.Single(g => g.GroupNumber == 3).Name = "Stage left";
            // Fetching creates a memo under the key "startup.test" with filter index 2, which the
            // exit should store.
            container.GetExportedValue<WindowFileDialogMemosProvider>().Fetch("startup.test", 2, _dir);

            Exit(container, events);

            // The next start reads back what the exit stored.
            using (var next = Compose())
            {
                // The second container reads the same folder, so its session provider and restore
                // step load what the exit wrote.
                next.GetExportedValue<IBootstrapProvider>().Execute();
                next.GetExportedValue<RestoreApplicationSession>().Execute();
                Assert.Equal(2, next.GetExportedValue<WindowFileDialogMemosProvider>()["startup.test"].SelectedFilterIndex);
                var group = next.GetExportedValue<IGroupSessionInfoProvider>();
                Assert.Equal("Stage left", group.Fetch().Single(g => g.Number == 3).Name);
                (group as IDisposable).Dispose();
            }
        }
    }
}
