/*
 * Prism MEF bootstrapper for the host. It fills the MEF catalog from this assembly, the
 * infrastructure assembly and DLLs in the current directory whose names match a pattern. It builds
 * the shell after the branding and security bootstraps. In InitializeShell it starts logging,
 * session restore, device discovery and group supervisors, then shows the shell and closes the
 * splash. The EventAggregator it exposes is set only once CreateShell has run, and Dispose tears
 * down the MEF container.
 */
namespace Daltetia.Host {
  using System;
  using System.ComponentModel.Composition.Hosting;
  using System.Windows;

  using Prism.Mef;
  using Prism.Modularity;
  using Prism.Regions;
  using Prism.Events;
  using Prism.Mef.Regions;

  using Session;
  using ViewModel;
  using Daltetia.Session;
  using Configuration;
  using Diagnostics;
  using Branding;
  using Infrastructure;
  using Infrastructure.Providers;
  using Daltetia.Security;
  using Infrastructure.Regions.Behaviors;

  using Views;

  public sealed class Bootstrapper : MefBootstrapper, IDisposable {
    private AppExceptionsFlyoutViewModel _exceptionVm;
    private IGarsanixTraceListener _garsanixTraceListener;
    private IEventAggregator _eventAggregator;

    public IEventAggregator EventAggregator { get { return _eventAggregator; } }
    public IRegionManager RegionManager { get; private set; }

    protected override void ConfigureAggregateCatalog() {
      base.ConfigureAggregateCatalog();
      //load from this assembly
      AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Bootstrapper).Assembly));
      //load from infrastrcture assembly
      AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Infrastructure.RegionNames).Assembly));
      // Each DirectoryCatalog scans '.' for file names that match its pattern, with * matching any
      // text, so 'daltetia*.module.dll' picks up every module assembly placed there. A pattern
      // that matches no file adds nothing.
      AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "Daltetia.ModulePreset.Infrastructure.dll"));

      //theview-model modules
      AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "daltetia*.module.dll"));
      AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "daltetia*.providers.dll"));

      //load from Security provider framework
      AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "daltetia.security.dll"));

      //load Charting library
      AggregateCatalog.Catalogs.Add(new DirectoryCatalog(".", "Daltetia.Tune.Charting.dll"));
    }

    /// <summary>
    /// Run calls this before InitializeShell. Branding and the security bootstrap execute before
    /// the event aggregator and region manager are resolved, and the last bootstrap provider runs
    /// before the ShellView export is created.
    /// </summary>
    protected override DependencyObject CreateShell() {
      var branding = Container.GetExport<IBrandingBootstrapper>();
      branding.Value.Execute();
      // Each one-off bootstrap export is released after Execute, which lets the container drop it,
      // and dispose it if it is a non-shared part.
      Container.ReleaseExport(branding);

      var securityBootStrap = Container.GetExport<BootstrapProvider>();
      securityBootStrap.Value.Execute();
      Container.ReleaseExport(securityBootStrap);

      _eventAggregator = Container.GetExportedValue<IEventAggregator>();
      RegionManager = Container.GetExportedValue<IRegionManager>();

      var provider = Container.GetExport<IBootstrapProvider>();
      provider.Value.Execute();
      Container.ReleaseExport(provider);

      var shell = Container.GetExportedValue<Views.ShellView>();
      return shell;
    }

    protected override void InitializeShell() {
      // The trace listener is resolved only when device-discovery tracing is enabled in
      // configuration; otherwise the field stays null.
      if (PhysicalDeviceDiscoverySection.Default.TracingEnabled) {
        _garsanixTraceListener = Container.GetExportedValue<IGarsanixTraceListener>();
      }

      var flyoutService = Container.GetExportedValue<IFlyoutService>();

      // Logging is bootstrapped and started before the exceptions view model, session restore and
      // supervisors are created.
      var loggingBootStrap = Container.GetExport<ILoggingBootStrapProvider>();
      loggingBootStrap.Value.Execute();
      Container.ReleaseExport(loggingBootStrap);

      var logger = Container.GetExportedValue<ILoggingProvider>();
      logger.Start();
      //logging-only app exceptions hub
      _exceptionVm = Container.GetExportedValue<AppExceptionsFlyoutViewModel>();

      //restore last session state
      var restoreState = Container.GetExportedValue<RestoreApplicationSession>();
      restoreState.Execute();

      var bs = Container.GetExport<InfrastructureBootstrapper>();
      bs.Value.Start();
      Container.ReleaseExport(bs);

      var startExecutor = Container.GetExportedValue<IStartDeviceDiscoveryServicesExecutor>();
      startExecutor.Execute();

      var drvModulesObserver = Container.GetExportedValue<DriveModulesObserverProvider>();
      drvModulesObserver.Start();

      //start various suppervisors
      var groupsSupervisorsBootStrap = Container.GetExport<GroupsSupervisorProviderBootStrapper>();
      // The groups created here are the input that GroupsSupervisorProvider.Start works on.
      var groups = groupsSupervisorsBootStrap.Value.Create();
      Container.ReleaseExport(groupsSupervisorsBootStrap);

      var groupEqResponseSupervisor = Container.GetExportedValue<GroupsSupervisorProvider>();
      groupEqResponseSupervisor.Start(groups);

      var gccSupervisor = Container.GetExportedValue<GroupsContributionModelsCollection>();
      gccSupervisor.Start();

      var geraSupervisor = Container.GetExportedValue<GroupsEqResponsesActivatorProvider>();
      geraSupervisor.Activate();

      // Resolved only so that the container constructs it; the return value is discarded.
      Container.GetExportedValue<SelectedFeaturesSessionObserver>();

      var shell = (ShellView)base.Shell;

      var store = Container.GetExport<IRestoreWindowStateProvider>();
      store.Value.Execute(shell);
      Container.ReleaseExport(store);

      // The window state is restored before the shell becomes MainWindow and is shown, and the
      // splash closes only after that.
      Application.Current.MainWindow = shell;
      if (Application.Current.MainWindow != null)
        Application.Current.MainWindow.Show();

      SplashWindow.CloseSplash();
    }

    protected override IRegionBehaviorFactory ConfigureDefaultRegionBehaviors() {
      var factory = base.ConfigureDefaultRegionBehaviors();
      return factory;
    }

    protected override IModuleCatalog CreateModuleCatalog() {
      // Modules are found by scanning the same '.' directory, and Initialize runs that scan here.
      var moduleCatalog = new DirectoryModuleCatalog() { ModulePath = ".", };
      moduleCatalog.Initialize();
      return moduleCatalog;
    }

    public void Dispose() {
      if (Container != null)
        Container.Dispose();
    }
  }
}
