// Stand-in for Prism 6 (not served by NuGet here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using Prism.Logging;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Mef.Modularity
{
    /// <summary>Exports the class as an IModule, with its name, type and initialization mode as metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleExportAttribute : ExportAttribute
    {
        public ModuleExportAttribute(Type moduleType) : this(moduleType?.Name, moduleType) { }

        public ModuleExportAttribute(string moduleName, Type moduleType) : base(typeof(IModule))
        {
            ModuleName = moduleName ?? throw new ArgumentNullException(nameof(moduleName));
            ModuleType = moduleType ?? throw new ArgumentNullException(nameof(moduleType));
        }

        public string ModuleName { get; }
        public Type ModuleType { get; }
        public InitializationMode InitializationMode { get; set; }
    }

    /// <summary>The catalogs added to the AggregateCatalog for modules whose assembly was not in it yet.</summary>
    public class DownloadedPartCatalogCollection
    {
        readonly Dictionary<ModuleInfo, ComposablePartCatalog> _catalogs = new Dictionary<ModuleInfo, ComposablePartCatalog>();

        public void Add(ModuleInfo moduleInfo, ComposablePartCatalog catalog)
        {
            lock (_catalogs) _catalogs[moduleInfo] = catalog;
        }

        public bool TryGet(ModuleInfo moduleInfo, out ComposablePartCatalog catalog)
        {
            lock (_catalogs) return _catalogs.TryGetValue(moduleInfo, out catalog);
        }
    }

    /// <summary>
    /// Initializes a module by taking its ModuleExport from the container (matched by module name
    /// or type) and calling Initialize. When the module's assembly is in no catalog yet, the file
    /// named by ModuleInfo.Ref is added to the AggregateCatalog first.
    /// </summary>
    public class MefModuleInitializer : IModuleInitializer
    {
        readonly IServiceLocator _serviceLocator;
        readonly ILoggerFacade _logger;
        readonly DownloadedPartCatalogCollection _downloadedPartCatalogs;
        readonly AggregateCatalog _aggregateCatalog;

        public MefModuleInitializer(IServiceLocator serviceLocator, ILoggerFacade loggerFacade,
            DownloadedPartCatalogCollection downloadedPartCatalogs, AggregateCatalog aggregateCatalog)
        {
            _serviceLocator = serviceLocator ?? throw new ArgumentNullException(nameof(serviceLocator));
            _logger = loggerFacade ?? throw new ArgumentNullException(nameof(loggerFacade));
            _downloadedPartCatalogs = downloadedPartCatalogs ?? throw new ArgumentNullException(nameof(downloadedPartCatalogs));
            _aggregateCatalog = aggregateCatalog ?? throw new ArgumentNullException(nameof(aggregateCatalog));
        }

        /// <summary>The container's module exports, kept current as catalogs are added.</summary>
        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<Lazy<IModule, IDictionary<string, object>>> ImportedModules { get; set; }

        public void Initialize(ModuleInfo moduleInfo)
        {
            if (moduleInfo == null) throw new ArgumentNullException(nameof(moduleInfo));
            moduleInfo.State = ModuleState.Initializing;
            try
            {
                var export = FindExport(moduleInfo);
                if (export == null && AddModuleCatalog(moduleInfo)) export = FindExport(moduleInfo);
                if (export == null)
                    throw new InvalidOperationException($"No IModule export was found for module '{moduleInfo.ModuleName}'.");
                export.Value.Initialize();
                moduleInfo.State = ModuleState.Initialized;
            }
            catch (Exception ex)
            {
                HandleModuleInitializationError(moduleInfo, AssemblyNameOf(moduleInfo), ex);
            }
        }

        /// <summary>Logs the failure and throws it as a ModuleInitializeException.</summary>
        public virtual void HandleModuleInitializationError(ModuleInfo moduleInfo, string assemblyName, Exception exception)
        {
            var failure = exception as ModuleInitializeException
                          ?? new ModuleInitializeException(moduleInfo?.ModuleName, assemblyName, exception.Message, exception);
            _logger.Log(failure.ToString(), Category.Exception, Priority.High);
            throw failure;
        }

        /// <summary>
        /// Prism's MefModuleInitializer matches an imported module only by its ModuleName metadata.
        /// This stub also accepts an export whose ModuleType metadata has an assembly-qualified
        /// name equal to ModuleInfo.ModuleType, so a module whose name differs can still be found.
        /// </summary>
        Lazy<IModule, IDictionary<string, object>> FindExport(ModuleInfo moduleInfo)
        {
            return (ImportedModules ?? Enumerable.Empty<Lazy<IModule, IDictionary<string, object>>>()).FirstOrDefault(e =>
                e.Metadata.TryGetValue(nameof(ModuleExportAttribute.ModuleName), out var name) && Equals(name, moduleInfo.ModuleName)
                || e.Metadata.TryGetValue(nameof(ModuleExportAttribute.ModuleType), out var type) && (type as Type)?.AssemblyQualifiedName == moduleInfo.ModuleType);
        }

        /// <summary>
        /// In Prism the initializer loads no file. It only adds a catalog that a module type loader
        /// already put in DownloadedPartCatalogCollection. This stub instead builds an
        /// AssemblyCatalog from the file named by Ref and records it there itself. It returns false
        /// when Ref is empty, was handled before, names no file, or is already in the
        /// AggregateCatalog.
        /// </summary>
        bool AddModuleCatalog(ModuleInfo moduleInfo)
        {
            if (string.IsNullOrEmpty(moduleInfo.Ref) || _downloadedPartCatalogs.TryGet(moduleInfo, out _)) return false;
            var uri = new Uri(moduleInfo.Ref, UriKind.RelativeOrAbsolute);
            var path = Path.GetFullPath(uri.IsAbsoluteUri ? uri.LocalPath : moduleInfo.Ref);
            if (!File.Exists(path) || Holds(_aggregateCatalog, path)) return false;
            var catalog = new AssemblyCatalog(path);
            _aggregateCatalog.Catalogs.Add(catalog);
            _downloadedPartCatalogs.Add(moduleInfo, catalog);
            return true;
        }

        static bool Holds(ComposablePartCatalog catalog, string path)
        {
            switch (catalog)
            {
                case AssemblyCatalog assembly:
                    return string.Equals(Path.GetFullPath(assembly.Assembly.Location), path, StringComparison.OrdinalIgnoreCase);
                case DirectoryCatalog directory:
                    return directory.LoadedFiles.Any(f => string.Equals(Path.GetFullPath(f), path, StringComparison.OrdinalIgnoreCase));
                case AggregateCatalog aggregate:
                    return aggregate.Catalogs.Any(c => Holds(c, path));
                default:
                    return false;
            }
        }

        static string AssemblyNameOf(ModuleInfo moduleInfo)
        {
            var type = moduleInfo.ModuleType ?? string.Empty;
            var comma = type.IndexOf(',');
            return comma < 0 ? null : type.Substring(comma + 1).Trim();
        }
    }
}

namespace Prism.Mef
{
    /// <summary>IServiceLocator over a MEF container: a service is the single export of its type (and contract name, when a key is given).</summary>
    public class MefServiceLocatorAdapter : ServiceLocatorImplBase
    {
        readonly CompositionContainer _container;

        public MefServiceLocatorAdapter(CompositionContainer compositionContainer)
        {
            _container = compositionContainer ?? throw new ArgumentNullException(nameof(compositionContainer));
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            var exports = _container.GetExports(serviceType, null, key).ToList();
            if (exports.Count != 1)
                throw new InvalidOperationException($"{exports.Count} exports match {serviceType} under contract '{key}'; exactly one is needed.");
            return exports[0].Value;
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            => _container.GetExports(serviceType, null, null).Select(e => e.Value).ToList();
    }

    /// <summary>
    /// Starts a MEF-composed application: logger, module catalog, AggregateCatalog, container with
    /// Prism's services, ServiceLocator, shell, modules. Prism's services (IEventAggregator,
    /// IRegionManager, IRegionBehaviorFactory, IModuleInitializer, IModuleManager) are added to
    /// the container only where the catalogs export none of their own.
    /// </summary>
    public abstract class MefBootstrapper
    {
        bool _useDefaultConfiguration;

        protected ILoggerFacade Logger { get; set; }
        protected IModuleCatalog ModuleCatalog { get; set; }
        protected DependencyObject Shell { get; set; }
        protected AggregateCatalog AggregateCatalog { get; set; }
        protected CompositionContainer Container { get; set; }

        public void Run() => Run(true);

        public virtual void Run(bool runWithDefaultConfiguration)
        {
            _useDefaultConfiguration = runWithDefaultConfiguration;

            Logger = CreateLogger() ?? throw new InvalidOperationException("CreateLogger returned null.");
            Logger.Log("Logger was created", Category.Debug, Priority.Low);

            ModuleCatalog = CreateModuleCatalog() ?? throw new InvalidOperationException("CreateModuleCatalog returned null.");
            ConfigureModuleCatalog();

            AggregateCatalog = CreateAggregateCatalog() ?? throw new InvalidOperationException("CreateAggregateCatalog returned null.");
            ConfigureAggregateCatalog();

            Logger.Log("Creating the MEF container", Category.Debug, Priority.Low);
            Container = CreateContainer() ?? throw new InvalidOperationException("CreateContainer returned null.");
            ConfigureContainer();
            ConfigureServiceLocator();
            // Prism's Run calls ConfigureRegionAdapterMappings just before this and
            // RegisterFrameworkExceptionTypes just after. This stub has neither step, and its
            // ConfigureDefaultRegionBehaviors adds none of the default region behaviours that
            // Prism's registers in the factory.
            ConfigureDefaultRegionBehaviors();

            Logger.Log("Creating the shell", Category.Debug, Priority.Low);
            Shell = CreateShell();
            if (Shell != null)
            {
                // Prism follows this with RegionManager.UpdateRegions() before InitializeShell.
                // This stub makes no such call.
                Prism.Regions.RegionManager.SetRegionManager(Shell, Container.GetExportedValue<IRegionManager>());
                InitializeShell();
            }

            if (Container.GetExports(typeof(IModuleManager), null, null).Any())
            {
                Logger.Log("Initializing modules", Category.Debug, Priority.Low);
                InitializeModules();
            }
            Logger.Log("Bootstrapper sequence completed", Category.Debug, Priority.Low);
        }

        protected virtual ILoggerFacade CreateLogger() => new TextLogger();

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        protected virtual void ConfigureModuleCatalog() { }

        protected virtual AggregateCatalog CreateAggregateCatalog() => new AggregateCatalog();

        /// <summary>Override point to add the application's catalogs; Prism's services are added by ConfigureContainer.</summary>
        protected virtual void ConfigureAggregateCatalog() { }

        /// <summary>
        /// Prism builds this container with CompositionOptions.DisableSilentRejection, so a part
        /// with unmet imports raises a composition error. This stub uses the default options, under
        /// which such a part is silently left out.
        /// </summary>
        protected virtual CompositionContainer CreateContainer() => new CompositionContainer(AggregateCatalog);

        protected virtual void ConfigureContainer()
        {
            var batch = new CompositionBatch();
            var serviceLocator = new MefServiceLocatorAdapter(Container);
            var downloaded = new DownloadedPartCatalogCollection();
            batch.AddExportedValue<ILoggerFacade>(Logger);
            batch.AddExportedValue<IModuleCatalog>(ModuleCatalog);
            batch.AddExportedValue(AggregateCatalog);
            batch.AddExportedValue<IServiceLocator>(serviceLocator);
            batch.AddExportedValue(downloaded);

            if (_useDefaultConfiguration)
            {
                // Created here, on the thread that runs the bootstrapper, whose context UIThread subscribers are posted to.
                var eventAggregator = new EventAggregator();
                AddIfMissing<IEventAggregator>(batch, () => eventAggregator);
                AddIfMissing<IRegionBehaviorFactory>(batch, () => new RegionBehaviorFactory());
                AddIfMissing<IRegionManager>(batch, () => new Prism.Regions.RegionManager(Container.GetExportedValue<IRegionBehaviorFactory>()));
                if (!HasExport<IModuleInitializer>())
                {
                    var initializer = new MefModuleInitializer(serviceLocator, Logger, downloaded, AggregateCatalog);
                    batch.AddPart(AttributedModelServices.CreatePart(initializer));
                    batch.AddExportedValue<IModuleInitializer>(initializer);
                }
                // Prism's MEF bootstrapper provides MefModuleManager, which also adds modules
                // found through ModuleExport to the module catalog. Here a ModuleManager built
                // from the initializer, ModuleCatalog and Logger is registered instead.
                AddIfMissing<IModuleManager>(batch, () => new ModuleManager(Container.GetExportedValue<IModuleInitializer>(), ModuleCatalog, Logger));
            }
            Container.Compose(batch);
        }

        /// <summary>
        /// Whether a catalog part exports T. The parts are read, not the container's exports: a
        /// part whose imports are not registered yet is hidden by the container at this point.
        /// </summary>
        bool HasExport<T>()
        {
            var contract = AttributedModelServices.GetContractName(typeof(T));
            return (Container.Catalog ?? AggregateCatalog).Parts.Any(p => p.ExportDefinitions.Any(d => d.ContractName == contract));
        }

        /// <summary>Adds a shared export of T, created on first use, unless the catalogs already export T.</summary>
        void AddIfMissing<T>(CompositionBatch batch, Func<object> create)
        {
            if (HasExport<T>()) return;
            var metadata = new Dictionary<string, object>
            {
                { CompositionConstants.ExportTypeIdentityMetadataName, AttributedModelServices.GetTypeIdentity(typeof(T)) }
            };
            batch.AddExport(new Export(AttributedModelServices.GetContractName(typeof(T)), metadata, create));
        }

        protected virtual void ConfigureServiceLocator()
        {
            var locator = Container.GetExportedValue<IServiceLocator>();
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        /// <summary>The factory whose behaviours are attached to every region; none are added by default.</summary>
        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
            => Container.GetExportedValueOrDefault<IRegionBehaviorFactory>();

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell() { }

        protected virtual void InitializeModules() => Container.GetExportedValue<IModuleManager>().Run();
    }
}
