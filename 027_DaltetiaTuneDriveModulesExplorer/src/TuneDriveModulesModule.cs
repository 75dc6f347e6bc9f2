/*
 * Defines a Prism module that MEF builds through its importing constructor, which stores the
 * injected activator provider and region manager, while Initialize does nothing.
 */
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;
using System.ComponentModel.Composition;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.TuneDriveModules.Explorer.Module
{
    /// <summary>
    /// OnDemand keeps Prism from initializing this module at startup, so it loads only when
    /// explicitly requested.
    /// </summary>
    [ModuleExport(typeof(TuneDriveModulesModule), InitializationMode = InitializationMode.OnDemand)]
    public sealed class TuneDriveModulesModule:IModule
    {
		private readonly GroupsEqResponsesActivatorProvider _groupEqActivator;

		public IRegionManager RegionManager { get; }
		public void Initialize()
		{

		}
		[ImportingConstructor]
		public TuneDriveModulesModule(GroupsEqResponsesActivatorProvider groupEqActivator,IRegionManager regionManager)
		{
			this._groupEqActivator = groupEqActivator;
			this.RegionManager = regionManager;

		}
    }
}
