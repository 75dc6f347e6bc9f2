/*
 * Declares a Prism module that MEF exports for on-demand loading; its Initialize step does no
 * work.
 */
namespace Daltetia.ModulePreset.Explorer.Module
{
    using System.ComponentModel.Composition;

    using Prism.Mef.Modularity;
    using Prism.Modularity;
    using Prism.Regions;

    [ModuleExport(typeof(ModulePresetExplorerModule), InitializationMode = InitializationMode.OnDemand)]
    public sealed class ModulePresetExplorerModule : IModule
    {
        [Import] public IRegionManager RegionManager;

        public void Initialize()
        {
        }
    }
}
