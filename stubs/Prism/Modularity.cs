// Stand-in for Prism 6 (not served by NuGet here): only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Prism.Logging;
using Prism.Mef.Modularity;

namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public enum InitializationMode
    {
        /// <summary>Initialized by IModuleManager.Run at startup.</summary>
        WhenAvailable,
        /// <summary>Initialized only through IModuleManager.LoadModule.</summary>
        OnDemand
    }

    public enum ModuleState { NotStarted, Initializing, Initialized }

    public class ModuleInfo
    {
        public ModuleInfo() { }

        public ModuleInfo(string name, string type)
        {
            ModuleName = name ?? throw new ArgumentNullException(nameof(name));
            ModuleType = type ?? throw new ArgumentNullException(nameof(type));
        }

        public string ModuleName { get; set; }

        /// <summary>Assembly-qualified name of the module type.</summary>
        public string ModuleType { get; set; }

        /// <summary>Where the module's assembly is (a file URI), when it may still need loading.</summary>
        public string Ref { get; set; }

        public InitializationMode InitializationMode { get; set; }

        public ModuleState State { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void Initialize();
        void AddModule(ModuleInfo moduleInfo);
    }

    /// <summary>
    /// A list of modules. Initialize loads it once (through InnerLoad, the override point) and
    /// checks that module names are unique.
    /// </summary>
    public class ModuleCatalog : IModuleCatalog
    {
        readonly List<ModuleInfo> _modules = new List<ModuleInfo>();
        bool _loaded;

        public IEnumerable<ModuleInfo> Modules
        {
            get { lock (_modules) return _modules.ToList(); }
        }

        public virtual void AddModule(ModuleInfo moduleInfo)
        {
            if (moduleInfo == null) throw new ArgumentNullException(nameof(moduleInfo));
            lock (_modules) _modules.Add(moduleInfo);
        }

        public virtual void Initialize()
        {
            if (!_loaded)
            {
                _loaded = true;
                InnerLoad();
            }
            // Only duplicate names are checked here, and with InvalidOperationException; Prism's
            // catalog also validates module dependencies and cycles, and throws
            // DuplicateModuleException for a repeated name.
            var duplicate = Modules.GroupBy(m => m.ModuleName).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null)
                throw new InvalidOperationException($"The module catalog holds more than one module named '{duplicate.Key}'.");
        }

        protected virtual void InnerLoad() { }
    }

    /// <summary>
    /// Finds the modules in the assemblies of a folder: every public concrete IModule class, named
    /// and moded by its ModuleExport attribute when it has one.
    /// </summary>
    public class DirectoryModuleCatalog : ModuleCatalog
    {
        public string ModulePath { get; set; }

        protected override void InnerLoad()
        {
            if (string.IsNullOrEmpty(ModulePath)) throw new InvalidOperationException("ModulePath is not set.");
            if (!Directory.Exists(ModulePath)) throw new InvalidOperationException($"The module directory '{ModulePath}' does not exist.");

            foreach (var file in Directory.GetFiles(ModulePath, "*.dll"))
            {
                foreach (var type in ModuleTypes(Path.GetFullPath(file)))
                {
                    var export = type.GetCustomAttribute<ModuleExportAttribute>(false);
                    AddModule(new ModuleInfo(export?.ModuleName ?? type.Name, type.AssemblyQualifiedName)
                    {
                        InitializationMode = export?.InitializationMode ?? InitializationMode.WhenAvailable,
                        Ref = new Uri(Path.GetFullPath(file)).AbsoluteUri
                    });
                }
            }
        }

        static IEnumerable<Type> ModuleTypes(string file)
        {
            Type[] types;
            try
            {
                // Assemblies are loaded into the running AppDomain here, unlike Prism's
                // DirectoryModuleCatalog, which inspects them in a separate AppDomain.
                types = Assembly.LoadFrom(file).GetExportedTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types;
            }
            catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException || ex is FileNotFoundException || ex is TypeLoadException)
            {
                return Enumerable.Empty<Type>();
            }
            return types.Where(t => t != null && t.IsClass && !t.IsAbstract && typeof(IModule).IsAssignableFrom(t));
        }
    }

    public interface IModuleInitializer
    {
        void Initialize(ModuleInfo moduleInfo);
    }

    public interface IModuleManager
    {
        void Run();
        void LoadModule(string moduleName);
    }

    /// <summary>Initializes the catalog's modules through the IModuleInitializer.</summary>
    public class ModuleManager : IModuleManager
    {
        readonly IModuleInitializer _initializer;
        readonly IModuleCatalog _catalog;
        readonly ILoggerFacade _logger;

        public ModuleManager(IModuleInitializer moduleInitializer, IModuleCatalog moduleCatalog, ILoggerFacade loggerFacade)
        {
            _initializer = moduleInitializer ?? throw new ArgumentNullException(nameof(moduleInitializer));
            _catalog = moduleCatalog ?? throw new ArgumentNullException(nameof(moduleCatalog));
            _logger = loggerFacade ?? throw new ArgumentNullException(nameof(loggerFacade));
        }

        /// <summary>Initializes every WhenAvailable module not started yet.</summary>
        public void Run()
        {
            _catalog.Initialize();
            foreach (var module in _catalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable))
                InitializeIfNotStarted(module);
        }

        public void LoadModule(string moduleName)
        {
            var module = _catalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName);
            // Prism throws ModuleNotFoundException for an unknown name; this stub throws
            // InvalidOperationException.
            if (module == null) throw new InvalidOperationException($"The module catalog holds no module named '{moduleName}'.");
            InitializeIfNotStarted(module);
        }

        void InitializeIfNotStarted(ModuleInfo module)
        {
            // This stub never changes State, so a module is skipped only if the initializer has
            // moved it off NotStarted; Prism's ModuleManager sets the state to Initializing before
            // the call and to Initialized after it.
            if (module.State != ModuleState.NotStarted) return;
            _logger.Log($"Initializing module '{module.ModuleName}'", Category.Debug, Priority.Low);
            _initializer.Initialize(module);
        }
    }

    public class ModuleInitializeException : Exception
    {
        public ModuleInitializeException() { }

        public ModuleInitializeException(string message) : base(message) { }

        public ModuleInitializeException(string message, Exception innerException) : base(message, innerException) { }

        public ModuleInitializeException(string moduleName, string assemblyName, string message, Exception innerException)
            : base(string.IsNullOrEmpty(assemblyName)
                    ? $"An exception occurred while initializing module '{moduleName}'. {message}"
                    : $"An exception occurred while initializing module '{moduleName}' of assembly '{assemblyName}'. {message}",
                   innerException)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; }
    }
}
