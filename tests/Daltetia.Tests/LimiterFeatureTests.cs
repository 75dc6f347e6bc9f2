using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using Daltetia.TuneDriveModule.Module.Providers;
using Daltetia.TuneDriveModule.Module.ViewModel;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J14 (007): the limiter features of the tune crossover views. They wrap the channel's limiter
    /// entities through the preset editor's limiter view models, which hold WPF brushes that Mono
    /// cannot load, so only their way into the views' imports runs here.
    /// </summary>
    public class LimiterFeatureTests
    {
        [Fact]
        public void The_single_and_multiple_channel_crossover_imports_get_the_tmax_vx_and_xmax_limiters()
        {
            var catalog = HostCatalog.Create();
            using (var container = new CompositionContainer(catalog, true))
            {
                container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
                foreach (var importer in new[] { typeof(XOverEqCurveParamViewModelsFactory), typeof(MultipleOutputChannelsEqViewModel) })
                {
                    var import = catalog.Parts.Single(p => ReflectionModelServices.GetPartType(p).Value == importer).ImportDefinitions
                        .Where(ReflectionModelServices.IsExportFactoryImportDefinition).Select(ReflectionModelServices.GetExportFactoryProductImportDefinition)
                        .Single(i => i.ContractName.EndsWith("OutputDeviceLimiterFeature"));
                    var limiters = container.GetExports(import).Select(e => (e.Metadata["Type"].ToString(), e.Metadata["DisplayOrder"]));

                    Assert.Equal(new[] { ("Vx", (object)1), ("Tmax", 2), ("Xmax", 3) }, limiters.OrderBy(l => l.Item2));
                }
            }
        }
    }
}
