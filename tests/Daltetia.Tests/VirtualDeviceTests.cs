using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J12 (004): a virtual device put in a rack is built by the virtual supervisor as the Host composes it.</summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class VirtualDeviceTests : IDisposable
    {
        /// <summary>The model data the tree lacks: one device name and the rack fields; model 0 has none.</summary>
        sealed class Layout : IDeviceModelLayout
        {
            public Layout() => AllEntities = new EntityBase[] { DeviceName, RackLocation, RackPosition };
            public IInterfaceInfo InterfaceInfo => null;
            public IReadOnlyList<IPhysicalInputChannelModel> PhysicalInputChannels => new IPhysicalInputChannelModel[0];
            public IReadOnlyList<IInputChannel> InputChannels => new IInputChannel[0];
            public IReadOnlyList<IOutputDspModel> OutputDsps => new IOutputDspModel[0];
            public IReadOnlyList<EntityBase> UncategorizedEntities => AllEntities;
            public IReadOnlyList<EntityBase> AllEntities { get; }
            public IReadOnlyList<IDevicePreset> Presets => new IDevicePreset[0];
            public DevName DeviceName { get; } = new DevName();
            public DeviceIdRackLocation RackLocation { get; } = new DeviceIdRackLocation();
            public DeviceIdRackPosition RackPosition { get; } = new DeviceIdRackPosition();
        }

        [Export(typeof(IDeviceModelFactory))]
        sealed class Models : IDeviceModelFactory
        {
            public IDeviceModelLayout Create(int model, int iface, bool dante) => model == 0 ? throw new DeviceNotSupportedException() : new Layout();
            public IEnumerable<EntityLegalRange> FetchEntityValueLimits(int model, int iface) => new EntityLegalRange[0];
            public IEnumerable<IInterfaceInfo> FetchAllInterfaceInfo() => new IInterfaceInfo[0];
            public IInterfaceInfo FetchInterfaceInfo(int model, int iface) => null;
        }

        [Export(typeof(IInitialiseDeviceEntityProvider))]
        sealed class Init : IInitialiseDeviceEntityProvider { public void Parse(int m, int i, IEnumerable<EntityBase> e) { } }

        [Export(typeof(IInitialiseChannelLayerEntityProvider))]
        sealed class LayerInit : IInitialiseChannelLayerEntityProvider { public void Parse(int m, int i, int c, int l, IEnumerable<EntityBase> e) { } }

        [Export(typeof(IDeviceModelLayoutBindingProvider))]
        sealed class Binder : IDeviceModelLayoutBindingProvider
        {
            public void BindDevice(object device, IDeviceModelLayout model) { foreach (var e in model.AllEntities) e.Device = device; }
        }

        [Export(typeof(IOemComponentNamesProvider))]
        sealed class Names : IOemComponentNamesProvider { public IEnumerable<IOemComponentName> Fetch() => new IOemComponentName[0]; }

        [Export(typeof(IAppendDeviceInfoToExceptionDataProvider))]
        sealed class ExceptionData : IAppendDeviceInfoToExceptionDataProvider
        {
            public void Append(IDevice d, Exception e, string p = "device") { }
            public void Append(IDeviceInfo d, Exception e, string p = "device") { }
        }

        readonly CompositionContainer _container;
        readonly EventAggregator _events = new EventAggregator();
        readonly IDeviceSupervisorProvider _supervisor;

        public VirtualDeviceTests()
        {
            var asm = System.Reflection.Assembly.Load("Daltetia.IO.Virtual.Providers");
            Func<string, Type> t = n => asm.GetType("Daltetia.IO.Virtual.Providers." + n, true);
            _container = new CompositionContainer(new TypeCatalog(
                t("VirtualDeviceSupervisorProvider"), t("VirtualDeviceDiscoveryProvider"), t("VirtualDevice"), t("MeterEnvelopeLibrary"), t("MeterNoiseScheduler"),
                typeof(MeterEnvelopePlaybackSettings), typeof(Models), typeof(Init), typeof(LayerInit), typeof(Binder), typeof(Names), typeof(ExceptionData)));
            _container.ComposeExportedValue<IEventAggregator>(_events);
            _supervisor = _container.GetExports<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>()
                .Single(s => s.Metadata.IsVirtual && s.Metadata.Name == "virtual.device.supervisor.1").Value;
            _supervisor.Start();
        }

        public void Dispose() => _container.Dispose();

        void Rack(int model, string name) => _events.GetEvent<CreateVirtualDeviceInRackEvent>().Publish(new NewRackedVirtualDeviceInfo
        {
            ModelNo = model, InterfaceNo = 1, DeviceName = name, OemModelName = "V", RackLocation = "03", RackPosition = "07"
        });

        [Fact]
        public void A_racked_virtual_device_comes_ready_in_its_rack_place_and_terminate_removes_it()
        {
            var found = new ManualResetEventSlim();
            IDevice device = null;
            _supervisor.NewDeviceFound += (s, e) => { device = e.Device; found.Set(); };
            var terminated = new ManualResetEventSlim();
            _supervisor.TerminateDevice += (s, e) => terminated.Set();

            Rack(7, "Stage L");

            Assert.True(found.Wait(10000), "no NewDeviceFound");
            Assert.IsAssignableFrom<IVirtualDevice>(device);
            Assert.True(device.IsReady && device.IsConnected());
            Assert.Equal("Stage L", device.Layout.DeviceName.Value);
            Assert.Equal("Stage L", device.DeviceInfo.DeviceName);
            Assert.Equal("03", device.Layout.RackLocation.Value);
            Assert.Equal("07", device.Layout.RackPosition.Value);
            Assert.Same(device, device.Layout.DeviceName.Device);
            Assert.Same(device, Assert.Single(_supervisor.DevicesCopy));

            device.Terminate();

            Assert.True(terminated.Wait(10000), "no TerminateDevice");
            Assert.Empty(_supervisor.DevicesCopy);
        }

        [Fact]
        public void A_model_the_factory_cannot_build_is_rejected_and_not_supervised()
        {
            var rejected = new ManualResetEventSlim();
            ConnectionRejectedEventArgs args = null;
            _supervisor.ConnectionRejected += (s, e) => { args = e; rejected.Set(); };
            var found = false;
            _supervisor.NewDeviceFound += (s, e) => found = true;

            Rack(0, "Nothing");

            Assert.True(rejected.Wait(10000), "no ConnectionRejected");
            Assert.IsType<DeviceNotSupportedException>(args.Exception);
            Assert.False(found);
            Assert.False(_supervisor.AnyDevices);
        }
    }
}
