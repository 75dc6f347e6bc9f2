using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using Daltetia.Configuration;
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using Daltetia.Session;
using Daltetia.Session.Providers;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J6/J7 as the Host starts them (Bootstrapper.2: the session bootstrap, the physical supervisor that App.config names,
    /// started and attached as StartDeviceDiscoveryServicesExecutor does short of its WPF-bound availability notice, then
    /// the connection watcher) over the stand-in link: a listed device whose model the shipped data does not support is dialled
    /// on arrival and refused; its connection is closed, and it is not dialled again when the connection session changes.
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class RefusedDeviceTests : IDisposable
    {
        const string DeviceName = "refused-one";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-refused-" + Guid.NewGuid().ToString("N"));
        readonly CompositionContainer _container = new CompositionContainer(new AggregateCatalog(
            HostCatalog.Create(typeof(SessionDatabaseInfo).FullName), new TypeCatalog(typeof(SessionStateTests.SessionFolderPart))), true);

        public void Dispose()
        {
            // Stops the discovery, then flushes the session, before the container goes.
            (_container.GetExportedValue<AttachedDeviceSupervisors>().Physical as IDisposable)?.Dispose();
            (_container.GetExportedValue<IDeviceConnectionSessionInfoProvider>() as IDisposable)?.Dispose();
            try { _container.Dispose(); } catch (ObjectDisposedException) { }
            Environment.SetEnvironmentVariable("ALMEVIO_DEVICES", null);
            Environment.SetEnvironmentVariable("ALMEVIO_ANNOUNCE_MS", null);
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        static bool Within(int ms, Func<bool> done) => SpinWait.SpinUntil(done, ms);

        [Fact]
        public void A_refused_device_has_its_connection_closed_and_is_not_dialled_again()
        {
            var native = Path.Combine(Path.GetDirectoryName(typeof(Almevio.NET.AlmeVio).Assembly.Location), "libAlmevioNative.so");
            if (!File.Exists(native)) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libAlmevioNative.so"), native);
            Environment.SetEnvironmentVariable("ALMEVIO_DEVICES", DeviceName + "@127.0.0.4,model=1201,interface=3,firmware=5");
            Environment.SetEnvironmentVariable("ALMEVIO_ANNOUNCE_MS", "200");
            _container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            _container.ComposeExportedValue(SessionStateTests.FolderContract, _dir);
            _container.GetExportedValue<IBootstrapProvider>().Execute();
            var physical = _container.GetExports<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>()
                .Single(s => s.Metadata.Name == PhysicalDeviceDiscoverySection.Default.SupervisorProviderName).Value;
            physical.Start();
            typeof(AttachedDeviceSupervisors).GetProperty(nameof(AttachedDeviceSupervisors.Physical))
                .SetValue(_container.GetExportedValue<AttachedDeviceSupervisors>(), physical);

            int rejected = 0;
            bool heardAgain = false;
            uint handle = 0;
            physical.ConnectionRejected += (s, e) => Interlocked.Increment(ref rejected);
            _container.GetExportedValue<AvailableDeviceSupervisor>().DeviceFound += (s, e) =>
            {
                if (e.DeviceName != DeviceName) return;
                handle = e.DeviceHandle;
                heardAgain |= Volatile.Read(ref rejected) > 0;
            };
            _container.GetExportedValue<IDeviceConnectionWatcher>();

            // Closed, the link forgets the device and hears it anew at its next announce (an open one only refreshes it).
            Assert.True(Within(10000, () => Volatile.Read(ref heardAgain)), "the refused connection was not closed");

            var session = _container.GetExportedValue<IDeviceConnectionSessionInfoProvider>();
            var changed = new ManualResetEventSlim();
            session.SessionChanged += (s, e) => changed.Set();
            session.Fetch().AddGreenItems(new List<uint> { handle });
            Assert.True(changed.Wait(10000), "the session did not change");
            Thread.Sleep(1000);

            Assert.Equal(1, Volatile.Read(ref rejected));
        }
    }
}
