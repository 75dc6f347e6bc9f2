/*
 * Tests the start-value providers. Each test composes a new MEF container over the assembly that
 * holds `DeviceInitialValues` and takes the device or channel-layer provider from it. The tests
 * pass model and interface numbers plus an entity array to `Parse`. They check argument
 * validation, the early return for an empty array, resource errors for unknown models, and the
 * behaviour of a cached layer index.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using Daltetia.Data;
using Daltetia.Data.Init.Providers;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.Data.Init.Providers: start values are read from the part's embedded resources, found by MEF as the Host composes the providers.</summary>
    public class DataInitTests
    {
        /// <summary>
        /// The catalog covers only that one assembly, so the providers and the resources they read
        /// both come from it. Each test disposes its own container.
        /// </summary>
        static CompositionContainer Compose() =>
            new CompositionContainer(new AssemblyCatalog(typeof(DeviceInitialValues).Assembly));

        [Fact]
        public void Device_start_values_load_for_a_shipped_model_and_interface_and_an_unknown_pair_is_a_resource_error()
        {
            using var container = Compose();
            var provider = container.GetExportedValue<IInitialiseDeviceEntityProvider>();
            // The entity has an inbound binding, and model 3544 with interface 2 parses without
            // error.
            var wink = new Wink { InboundBinding = new InboundBindingBool() };

            provider.Parse(3544, 2, new EntityBase[] { wink });

            // Interface 1 has no start values for 3544. The `ResourceException` records both
            // numbers in `Data` under these keys.
            var ex = Assert.Throws<ResourceException>(() => provider.Parse(3544, 1, new EntityBase[] { wink }));
            Assert.Equal(3544, ex.Data["ModelNumberDataKey"]);
            Assert.Equal(1, ex.Data["InterfaceNumberDataKey"]);
        }

        [Fact]
        public void Both_providers_check_their_arguments_and_return_for_no_entities_before_any_lookup()
        {
            using var container = Compose();
            var device = container.GetExportedValue<IInitialiseDeviceEntityProvider>();
            var layer = container.GetExportedValue<IInitialiseChannelLayerEntityProvider>();
            var one = new EntityBase[] { new Wink() };

            Assert.Throws<ArgumentNullException>(() => device.Parse(3544, 2, null));
            // A zero model or interface number is rejected with `ArgumentException`, while a null
            // array is rejected with `ArgumentNullException`.
            Assert.Throws<ArgumentException>(() => device.Parse(0, 2, one));
            Assert.Throws<ArgumentException>(() => device.Parse(3544, 0, one));
            // An empty array returns even for the unknown pair 9999/9, so this return comes before
            // any resource lookup.
            device.Parse(9999, 9, new EntityBase[0]);

            Assert.Throws<ArgumentNullException>(() => layer.Parse(3544, 2, 0, 0, null));
            Assert.Throws<ArgumentException>(() => layer.Parse(0, 2, 0, 0, one));
            Assert.Throws<ArgumentException>(() => layer.Parse(3544, 0, 0, 0, one));
            layer.Parse(9999, 9, 0, 0, new EntityBase[0]);
        }

        [Fact]
        public void Layer_values_of_a_model_without_an_index_are_a_resource_error_and_a_missing_index_entry_stays_an_error_from_the_cache()
        {
            using var container = Compose();
            var layer = container.GetExportedValue<IInitialiseChannelLayerEntityProvider>();
            var one = new EntityBase[] { new Wink() };

            // A model with no layer index raises `ResourceException`, with the model number in
            // `Data`.
            var ex = Assert.Throws<ResourceException>(() => layer.Parse(1234, 1, 0, 0, one));
            Assert.Equal(1234, ex.Data["ModelNumberDataKey"]);

            // 3544 ships an index with no entries: the first call loads it, the second is served from memory.
            Assert.Throws<InvalidOperationException>(() => layer.Parse(3544, 2, 0, 1, one));
            // The same exception type comes back when the index is served from memory, so caching
            // the index neither hides the missing entry nor changes the kind of error.
            Assert.Throws<InvalidOperationException>(() => layer.Parse(3544, 2, 0, 1, one));
        }
    }
}
