/*
 * Runs the virtual device supervisor inside the Host's MEF catalog, with session data sent to a
 * temporary folder for each test. Tests drive it by publishing rack events or by executing the
 * insert command, and wait on the supervisor's events with ten-second timeouts. They then inspect
 * the device's layout, its group layer values, its name subscriptions, a smoothed meter or a
 * rejection. xUnit makes a new instance for each test, so the constructor bootstraps a fresh
 * container and starts the supervisor. Dispose restores the global UI poster, terminates any
 * devices still racked, and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Devices.Explorer.Module.Commands;
using Daltetia.Devices.Explorer.Module.Providers;
using Daltetia.Diagnostics;
using Daltetia.Groups.Core;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Providers.Groups;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.Session;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J12 (004): a virtual device put in a rack is built by the virtual supervisor from the shipped 3548/2 data,
    /// through the program's own device model factory, with the Host's catalogs (after the session bootstrap).
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class VirtualDeviceTests : IDisposable
    {
        /// <summary>
        /// A unique folder for each instance keeps each test's session files apart; Dispose deletes
        /// it.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-virtual-" + Guid.NewGuid().ToString("N"));
        readonly CompositionContainer _container;
        readonly EventAggregator _events = new EventAggregator();
        readonly IDeviceSupervisorProvider _supervisor;
        /// <summary>
        /// The static poster is captured here, because one test replaces it and Dispose has to put
        /// the original back.
        /// </summary>
        readonly GroupsUiMarshaller.IUiPoster _poster = GroupsUiMarshaller.Poster;

        public VirtualDeviceTests()
        {
            _container = new CompositionContainer(new AggregateCatalog(
                HostCatalog.Create("Daltetia.Session.Providers.SessionDatabaseInfo"), new TypeCatalog(typeof(SessionStateTests.SessionFolderPart))), true);
            _container.ComposeExportedValue<IEventAggregator>(_events);
            // The folder path is composed under the session tests' folder contract before the
            // bootstrap runs, so start-up already sees it.
            _container.ComposeExportedValue(SessionStateTests.FolderContract, _dir);
            _container.GetExportedValue<IBootstrapProvider>().Execute();
            // Among all supervisor exports, exactly one must be virtual and carry this name;
            // otherwise Single makes the setup throw.
            _supervisor = _container.GetExports<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>()
                .Single(s => s.Metadata.IsVirtual && s.Metadata.Name == "virtual.device.supervisor.1").Value;
            _supervisor.Start();
        }

        public void Dispose()
        {
            GroupsUiMarshaller.Poster = _poster;
            // Devices left in the rack are terminated first: the supervisor releases each one's exports on disposal,
            // which MEF has closed by then.
            foreach (var device in _supervisor.DevicesCopy)
                device.Terminate();
            // Termination completes asynchronously, so Dispose waits up to ten seconds for the
            // rack to empty; SpinUntil returns false on timeout instead of throwing, and cleanup
            // goes on either way.
            SpinWait.SpinUntil(() => !_supervisor.AnyDevices, 10000);
            (_container.GetExportedValue<IGroupSessionInfoProvider>() as IDisposable)?.Dispose();
            _container.Dispose();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Publishing this event is how a virtual device is requested; model and name vary by test,
        /// while interface 2, rack location "03" and position "07" are fixed and checked by the
        /// first test.
        /// </summary>
        void Rack(int model, string name) => _events.GetEvent<CreateVirtualDeviceInRackEvent>().Publish(new NewRackedVirtualDeviceInfo
        {
            ModelNo = model, InterfaceNo = 2, DeviceName = name, OemModelName = "V", RackLocation = "03", RackPosition = "07"
        });

        [Fact]
        public void A_racked_virtual_device_comes_ready_in_its_rack_place_and_terminate_removes_it()
        {
            // Handlers are attached before racking, because the device can be reported on another
            // thread at any moment after Publish.
            var found = new ManualResetEventSlim();
            IDevice device = null;
            _supervisor.NewDeviceFound += (s, e) => { device = e.Device; found.Set(); };
            var terminated = new ManualResetEventSlim();
            _supervisor.TerminateDevice += (s, e) => terminated.Set();

            Rack(3548, "Stage L");

            Assert.True(found.Wait(10000), "no NewDeviceFound");
            Assert.IsAssignableFrom<IVirtualDevice>(device);
            Assert.True(device.IsReady && device.IsConnected());
            Assert.Equal("Stage L", device.Layout.DeviceName.Value);
            Assert.Equal("Stage L", device.DeviceInfo.DeviceName);
            Assert.Equal("03", device.Layout.RackLocation.Value);
            Assert.Equal("07", device.Layout.RackPosition.Value);
            Assert.Same(device, device.Layout.DeviceName.Device);
            // Single also confirms that the supervisor holds no other device.
            Assert.Same(device, Assert.Single(_supervisor.DevicesCopy));

            device.Terminate();

            Assert.True(terminated.Wait(10000), "no TerminateDevice");
            // By the time TerminateDevice is raised, the supervisor's copy of its devices no
            // longer holds this one.
            Assert.Empty(_supervisor.DevicesCopy);
        }

        [Fact]
        public void The_flyouts_3548_inserted_through_029s_command_is_supervised_with_four_inputs_and_eight_outputs()
        {
            var found = new ManualResetEventSlim();
            IDevice device = null;
            _supervisor.NewDeviceFound += (s, e) => { device = e.Device; found.Set(); };
            // Takes the first brand whose supported models include 3548, then that brand's only
            // 3548 entry in the flyout listing.
            var brand = _container.GetExportedValue<IOemBrandingInfoProvider>().Fetch().First(b => b.SupportedModels.Any(m => m.ModelNumber == 3548));
            var entry = _container.GetExportedValue<VirtualDevicesFactory>().FetchAll(brand.Id).Single(v => v.ModelNumber == 3548);

            _container.GetExportedValue<InsertVirtualDeviceCommand>().Execute(entry);

            Assert.True(found.Wait(10000), "no NewDeviceFound");
            // The interface number comes from the listing entry and matches the 2 that Rack
            // publishes directly.
            Assert.Equal(2, entry.InterfaceNo);
            Assert.Equal(new[] { 1, 2, 3, 4 }, device.Layout.InputChannels.Select(c => c.ChannelNo));
            Assert.Equal(Enumerable.Range(1, 8), device.Layout.OutputDsps.Select(c => c.ChannelNo));
            // The command names the device after the model name with " (1)" appended; a model name
            // "X" gives "X (1)".
            Assert.Equal(entry.ModelName + " (1)", device.Layout.DeviceName.Value);
        }

        [Fact]
        public void The_flyouts_dante_choice_on_a_3548_with_no_saved_state_is_kept_for_the_next_listing()
        {
            var brand = _container.GetExportedValue<IOemBrandingInfoProvider>().Fetch().First(b => b.SupportedModels.Any(m => m.ModelNumber == 3548));
            var factory = _container.GetExportedValue<VirtualDevicesFactory>();
            var entry = factory.FetchAll(brand.Id).Single(v => v.ModelNumber == 3548);
            Assert.False(entry.IsDanteInstalled);

            // The choice is set on one listing's entry, and a fresh FetchAll must return it set,
            // so the factory keeps it between listings.
            entry.IsDanteInstalled = true;

            Assert.True(factory.FetchAll(brand.Id).Single(v => v.ModelNumber == 3548).IsDanteInstalled);
        }

        [Fact]
        public void A_racked_3548s_first_input_joined_to_group_1_takes_the_groups_gain_on_its_layer_1()
        {
            var found = new ManualResetEventSlim();
            IDevice device = null;
            _supervisor.NewDeviceFound += (s, e) => { device = e.Device; found.Set(); };
            // The inline poster runs UI-bound group work on the calling thread; Dispose puts the
            // original poster back.
            GroupsUiMarshaller.Poster = new GroupBootstrapTests.InlinePoster();
            // As the start-up's StartDeviceDiscoveryServicesExecutor does: the groups reach devices through the attached supervisors.
            typeof(AttachedDeviceSupervisors).GetProperty(nameof(AttachedDeviceSupervisors.Virtual)).SetValue(_container.GetExportedValue<AttachedDeviceSupervisors>(), _supervisor);
            var runtime = _container.GetExportedValue<GroupsRuntime>();
            // A zero audit period and zero debounce let group changes reach the device without
            // waiting.
            runtime.AuditPeriod = TimeSpan.Zero;
            runtime.Debounce = TimeSpan.Zero;
            runtime.LoadFromSession();
            runtime.StartDevices();
            var ticked = new SemaphoreSlim(0);
            // Each tick releases the semaphore once, so every tick is counted and not only the
            // first.
            runtime.Ticked += (s, e) => ticked.Release();

            Rack(3548, "Stage L");
            Assert.True(found.Wait(10000), "no NewDeviceFound");
            Assert.True(ticked.Wait(10000), "no first tick");   // first sight: the device's own membership is read in first
            // The member is identified by the device key and channel index 0, the first input.
            var key = DaltetiaDeviceKey.Of(device);
            var g1 = new GroupId(1);
            // One store update both adds the channel to group 1 and sets the group's gain to -6.
            runtime.Store.Update(d => d.AddMember(g1, new ChannelRef(key, 0)).UpdateValues(g1, v => v.With(OverlayParam.Gain, -6)));

            // The layer as the groups read it back from the device (3548/2's group input layer 1 on input channel 0).
            GroupValues layer = null;
            // Polls for up to ten seconds, blocking on each ObserveAsync result, and succeeds only
            // once layer key (0, group 1) holds a gain of -6; the failure message shows the last
            // gain seen.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // LiveGateway may return null, for example before the device is reached, and the
                // poll then just returns false.
                var state = runtime.LiveGateway(key)?.ObserveAsync(CancellationToken.None).Result;
                return state != null && state.LayerValues.TryGetValue(new LayerKey(0, g1), out layer) && layer[OverlayParam.Gain] == -6;
            }, 10000), "layer 1 of input 1: " + layer?[OverlayParam.Gain]);
        }

        [Fact]
        public void A_racked_3548s_output_name_read_twice_then_unwatched_tells_no_one_of_a_rename()
        {
            var found = new ManualResetEventSlim();
            IDevice device = null;
            _supervisor.NewDeviceFound += (s, e) => { device = e.Device; found.Set(); };
            Rack(3548, "Stage L");
            Assert.True(found.Wait(10000), "no NewDeviceFound");

            // As the preset explorer's output row does: its Name is read on every refresh, and the row unwatches on disposal.
            var output = device.Layout.OutputDsps.First();
            var resolver = _container.GetExportedValue<Daltetia.Host.Infrastructure.Providers.ComponentNameResolverProvider>();
            var told = 0;
            System.ComponentModel.PropertyChangedEventHandler watcher = (s, e) => told++;
            // The same handler is subscribed twice and removed once; the test expects that single
            // removal to leave nobody subscribed.
            resolver.ResolveName(output, watcher);
            resolver.ResolveName(output, watcher);
            resolver.RemoveSubscription(output, watcher);

            // The rename goes through the output's one InfoBandName entity.
            output.Values.OfType<InfoBandName>().Single().Value = "Sub";

            Assert.Equal(0, told);
        }

        [Fact]
        public void A_smoothed_output_meter_falls_to_a_lower_reading_and_stays_there()
        {
            var found = new ManualResetEventSlim();
            IDevice device = null;
            _supervisor.NewDeviceFound += (s, e) => { device = e.Device; found.Set(); };
            Rack(3548, "Stage L");
            Assert.True(found.Wait(10000), "no NewDeviceFound");

            // Output 1's meter from the shipped data, smoothed as SmoothedMetersProvider does for a physical device.
            var meter = device.Layout.OutputDsps.First().Values.OfType<MeterLevel>().Single();
            // The meter's legal range sets the two targets, 75% and 25% of its span; a range of
            // -60 to 0 would give -15 and -45.
            var range = (EntityLegalRange)meter.Contraints;
            double high = range.RealLower + (range.RealUpper - range.RealLower) * 0.75, low = range.RealLower + (range.RealUpper - range.RealLower) * 0.25;
            using (var decay = new MasterDecayTimer(10))
            using (var peak = new MasterDecayTimer(10))
            using (var level = new GainSmoothedMeterGlobalTimersProvider(meter, decay, peak))
            {
                level.Changed += (s, e) => { };
                meter.Value = high;
                // The smoothed level must rise to exactly the high reading.
                Assert.True(SpinWait.SpinUntil(() => level.GetLevel(0) == high, 5000), "no rise: " + level.GetLevel(0));

                // The reading drops once and then stays: the bar falls to it and no further.
                meter.Value = low;
                // The first wait only sees the level reach the low reading or go below it.
                Assert.True(SpinWait.SpinUntil(() => level.GetLevel(0) <= low, 5000), "no fall: " + level.GetLevel(0));
                // The pause gives the decay timers time to run, so the exact equality below proves
                // the level settled on the low reading and went no further.
                Thread.Sleep(300);
                Assert.Equal(low, level.GetLevel(0));
            }
        }

        [Fact]
        public void A_model_the_factory_cannot_build_is_rejected_and_not_supervised()
        {
            var rejected = new ManualResetEventSlim();
            ConnectionRejectedEventArgs args = null;
            _supervisor.ConnectionRejected += (s, e) => { args = e; rejected.Set(); };
            var found = false;
            // A plain flag is enough here, since any NewDeviceFound at all fails the test.
            _supervisor.NewDeviceFound += (s, e) => found = true;

            // Model 0 is one the factory cannot build, so the supervisor raises ConnectionRejected
            // instead of NewDeviceFound.
            Rack(0, "Nothing");

            Assert.True(rejected.Wait(10000), "no ConnectionRejected");
            Assert.IsType<DeviceNotSupportedException>(args.Exception);
            Assert.False(found);
            // No device is left under supervision after the rejection.
            Assert.False(_supervisor.AnyDevices);
        }
    }
}
