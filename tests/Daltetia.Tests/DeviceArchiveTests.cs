/*
 * Tests device archives in two classes. The first builds a fake device with four addressed
 * entities. Its container joins the archive file providers, with their XML copy-list providers
 * swapped for two lists naming only the device name and gain. It also pulls in the database,
 * diagnostics and selected data, IO and branding types. Tests save through named writers, reopen
 * archives, select a restorer or authorizer by content-type metadata and apply it to a second
 * device. The second class starts the Host's virtual supervisor, racks two virtual devices and
 * restores one's settings onto the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Database;
using Daltetia.Diagnostics.Providers;
using Daltetia.IO;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J44 device archives: Daltetia.IO.File.Providers writes a device's settings or clone to an
    /// encrypted archive file, reads it back and restores it onto a device, composed by MEF beside the
    /// database, diagnostics, data, IO and branding providers. The per-model copy lists are maker data
    /// (not shipped), so the XML metadata providers are replaced by lists naming the test device's members.
    /// </summary>
    public class DeviceArchiveTests : IDisposable
    {
        /// <summary>
        /// These numbers are shared by `Info` and by the assertion on the refused writer's `Data`.
        /// </summary>
        const int Model = 3544, Interface = 2;

        /// <summary>
        /// All values are fixed except `IsAuthenticated` and `OemBrandId`, which are settable so a
        /// test can make a locked device or one of another brand.
        /// </summary>
        sealed class Info : IDeviceInfo
        {
            public DeviceArchitecture Architecture => DeviceArchitecture.Stamp;
            public uint DeviceHandle => 0x0A00002A;
            public string DeviceName => "amp";
            public int FirmwareVersion => 0x010203;
            public int InputChannelCount => 4;
            public int InterfaceNo => Interface;
            public int ReportedInterfaceNo => Interface;
            public bool IsAuthenticated { get; set; } = true;
            public bool IsDanteInstalled => false;
            public int ModelNo => Model;
            public string OemBrandId { get; set; } = "evtalin";
            public string OemBrandName => "Evtalin";
            public string OemModelName => "Q4";
            public int OutputChannelCount => 4;
        }

        sealed class Layout : IDeviceModelLayout
        {
            /// <summary>
            /// Name, location and position sit at object 1, methods 1 to 3, with binary string
            /// bindings. Gain sits at object 40, method 2, layer 1, with decibel bindings.
            /// </summary>
            public readonly DevName Name = new DevName { ObjectNumber = 1, MethodNumber = 1, InboundBinding = new InboundBindingBinaryString(), OutboundBinding = new OutboundBindingBinaryString() };
            public readonly DeviceIdRackLocation Location = new DeviceIdRackLocation { ObjectNumber = 1, MethodNumber = 2, InboundBinding = new InboundBindingBinaryString(), OutboundBinding = new OutboundBindingBinaryString() };
            public readonly DeviceIdRackPosition Position = new DeviceIdRackPosition { ObjectNumber = 1, MethodNumber = 3, InboundBinding = new InboundBindingBinaryString(), OutboundBinding = new OutboundBindingBinaryString() };
            public readonly BellGainOutput Gain = new BellGainOutput { ObjectNumber = 40, MethodNumber = 2, LayerNumber = 1, InboundBinding = new InboundBindingDecibels(), OutboundBinding = new OutboundBindingDecibels() };
            public IInterfaceInfo InterfaceInfo => null;
            public IReadOnlyList<IPhysicalInputChannelModel> PhysicalInputChannels => new IPhysicalInputChannelModel[0];
            public IReadOnlyList<IInputChannel> InputChannels => new IInputChannel[0];
            public IReadOnlyList<IOutputDspModel> OutputDsps => new IOutputDspModel[0];
            public IReadOnlyList<EntityBase> UncategorizedEntities => AllEntities;
            /// <summary>
            /// Each call builds a new array over the same four entity instances.
            /// `UncategorizedEntities` returns this same set.
            /// </summary>
            public IReadOnlyList<EntityBase> AllEntities => new EntityBase[] { Name, Location, Position, Gain };
            public IReadOnlyList<IDevicePreset> Presets => new IDevicePreset[0];
            public DevName DeviceName => Name;
            public DeviceIdRackLocation RackLocation => Location;
            public DeviceIdRackPosition RackPosition => Position;
        }

        sealed class Device : IDevice
        {
            /// <summary>
            /// The field initializers below run before this body, so `L` already exists. No
            /// outbound handlers are attached yet, so these writes go unobserved.
            /// </summary>
            public Device(string name, string location, double gain)
            {
                L.Name.Value = name;
                L.Location.Value = location;
                L.Position.Value = "01";
                L.Gain.Value = gain;
            }
            public readonly Layout L = new Layout();
            public readonly Info I = new Info();
            public IDeviceInfo DeviceInfo => I;
            public IConnection Connection => null;
            public IDeviceModelLayout Layout => L;
            public bool IsReady => true;
            public bool IsConnected() => true;
            public bool IsUnavailable => false;
            public bool RequiresFirmwareUpdate => false;
            public WorstAlarmSeverity WorstAlarmSeverity => default;
            public WorstAlarmReason WorstAlarmReason => default;
            /// <summary>
            /// These events are declared for the interface and are never raised.
            /// </summary>
            public event EventHandler<EventArgs> Ready, Unavailable, Terminated;
            public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
            public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;
            public void Terminate() { }
            /// <summary>
            /// The fake is always ready, so the action runs at once.
            /// </summary>
            public void CallWhenReady(Action action) => action();
        }

        /// <summary>
        /// Only the name (1/1) and the gain (40/2, layer 1) are listed. Location (1/2) and position
        /// (1/3) are left out, so a restore keeps the target's own rack place.
        /// </summary>
        static List<ArchiveEntityMemberInfoItem> NameAndGain() => new List<ArchiveEntityMemberInfoItem>
        {
            new ArchiveEntityMemberInfoItem { ObjectNumber = 1, MethodNumber = 1 },
            new ArchiveEntityMemberInfoItem { ObjectNumber = 40, MethodNumber = 2, LayerNumber = 1 },
        };

        /// <summary>The model's settings copy list: name and bell gain (the rack id stays with the device).</summary>
        [Export(typeof(IDeviceSettingsArchiveParseMetadataProvider))]
        public sealed class SettingsCopyList : IDeviceSettingsArchiveParseMetadataProvider
        {
            /// <summary>
            /// The same list is returned whatever model and interface are asked for.
            /// </summary>
            public DeviceSettingArchiveParseMetadata Fetch(int modelNumber, int interfaceNumber) =>
                new DeviceSettingArchiveParseMetadata { ModelNumber = modelNumber, InterfaceNumber = interfaceNumber, DirectCopyMembers = NameAndGain() };
        }

        [Export(typeof(IDeviceCloneArchiveParseMetadataProvider))]
        public sealed class CloneCopyList : IDeviceCloneArchiveParseMetadataProvider
        {
            public DeviceCloneArchiveParseMetadata Fetch(int modelNumber, int interfaceNumber) =>
                new DeviceCloneArchiveParseMetadata { ModelNumber = modelNumber, InterfaceNumber = interfaceNumber, DirectCopyMembers = NameAndGain() };
        }

        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-archive-" + Guid.NewGuid().ToString("N"));
        readonly CompositionContainer _container;
        /// <summary>
        /// Readers opened by tests are kept here and disposed in `Dispose` before the container.
        /// </summary>
        readonly List<IDisposable> _open = new List<IDisposable>();

        public DeviceArchiveTests()
        {
            Directory.CreateDirectory(_dir);
            var files = typeof(Daltetia.IO.File.Providers.DeviceState).Assembly;
            var io = typeof(Daltetia.IO.Providers.RefreshEntitiesProvider).Assembly;
            var branding = typeof(Daltetia.Branding.Providers.OemInfo).Assembly;
            // Types ending in `ParseMetadataXmlProvider` are filtered out, so the two test lists
            // are the only exports of those contracts. Passing `true` to `GetType` makes
            // composition fail at once if a named type is missing.
            _container = new CompositionContainer(new AggregateCatalog(
                new TypeCatalog(files.GetTypes().Where(t => !t.Name.EndsWith("ParseMetadataXmlProvider"))),
                new TypeCatalog(typeof(SettingsCopyList), typeof(CloneCopyList)),
                new AssemblyCatalog(typeof(ISecureLiteDatabaseProvider).Assembly),
                new AssemblyCatalog(typeof(LogDbFactory).Assembly),
                new TypeCatalog(
                    typeof(Daltetia.Data.Providers.DataContractSerializerEntityTypesProvider),
                    io.GetType("Daltetia.IO.Providers.DevNameToValidStringProvider", true),
                    io.GetType("Daltetia.IO.Providers.RemoveIllegalCharsFromFilePathProvider", true),
                    typeof(Daltetia.IO.Providers.RefreshEntitiesProvider),
                    branding.GetType("Daltetia.Branding.Providers.OemBrandingInfoProvider", true))), true);
            _container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
        }

        public void Dispose()
        {
            try
            {
                // The directory delete sits in `finally`, so the temporary files go even if a
                // disposal throws.
                foreach (var item in _open) item.Dispose();
                _container.Dispose();
            }
            finally
            {
                Directory.Delete(_dir, true);
            }
        }

        /// <summary>Writes the device with the named writer into a new archive file, closed afterwards.</summary>
        string Write(string writer, IDevice device, string file)
        {
            var path = Path.Combine(_dir, file);
            // The factory export is released in `finally`, so it is freed even when `Save` throws,
            // as the refused-writer test needs.
            var factory = _container.GetExport<IArchiveFactoryProvider>();
            try
            {
                // The archive is disposed before returning, so the file is closed before it is
                // reopened.
                using (var archive = factory.Value.Create(path, file))
                    _container.GetExportedValue<IDeviceArchiveStateWriterProvider>(writer).Save(device, archive);
            }
            finally
            {
                _container.ReleaseExport(factory);
            }
            return path;
        }

        async Task<IOpenArchiveReaderResult> Open(string path)
        {
            var reader = _container.GetExport<IArchiveReaderFactoryProvider>();
            try
            {
                var open = await reader.Value.OpenAsync(path);
                // The provider is null when the content is not recognised, so only real providers
                // are kept for disposal.
                if (open.Provider != null) _open.Add(open.Provider);
                return open;
            }
            finally
            {
                _container.ReleaseExport(reader);
            }
        }

        /// <summary>
        /// The resource text is read by reflection from the file providers' own resources class, so
        /// the test compares against the exact text those providers produce.
        /// </summary>
        static string Text(string name) => (string)typeof(Daltetia.IO.File.Providers.DeviceState).Assembly
            .GetType("Daltetia.IO.File.Providers.Properties.Resources", true)
            .GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .GetValue(null);

        [Fact]
        public async Task A_settings_backup_restores_the_listed_values_onto_another_device()
        {
            var source = new Device("Stage L", "A", -4.5);
            var path = Write("device.settings.writer", source, "stage-l.settings");

            var open = await Open(path);
            Assert.Equal(ArchiveContentType.DeviceSettings, open.ContentType);
            // The restorer is chosen by matching its metadata `ContentType` to the archive's.
            var restorer = _container.GetExports<IDeviceBulkUpdateAdapterFactoryProvider, IDeviceBulkUpdateAdapterFactoryProviderMetadata>()
                .First(e => e.Metadata.ContentType == open.ContentType).Value;
            var target = new Device("Spare", "Z", 0);
            var sent = new List<short>();
            ((IOutboundScalarBinding)target.L.Gain.OutboundBinding).SubmitMessage += (s, e) => sent.Add(e.Payload);

            Assert.True(restorer.Create(open.Provider, target, true).Update(null));

            Assert.Equal(source.L.Gain.Value, target.L.Gain.Value);
            Assert.Equal(source.L.Name.Value, target.L.Name.Value);
            // The gain is sent once as -4.5 × 200 = -900. Name values go through the binary
            // binding, which this handler does not see.
            Assert.Equal(new short[] { -900 }, sent);
            // Location is not on the copy list, so the target keeps `Z`.
            Assert.Equal("Z", target.L.Location.Value);
        }

        [Fact]
        public async Task A_clone_is_refused_for_an_unauthenticated_device_or_one_of_another_brand()
        {
            var path = Write("device.clone.writer", new Device("Stage L", "A", -4.5), "stage-l.clone");
            var open = await Open(path);
            Assert.Equal(ArchiveContentType.DeviceClone, open.ContentType);
            var authorization = _container.GetExports<IRestoreDeviceStateAuthorizationProvider, IRestoreDeviceStateAuthorizationProviderMetadata>()
                .First(e => e.Metadata.ContentType == ArchiveContentType.DeviceClone).Value;

            // The nested initializer sets a member on the existing `Info` instance rather than
            // replacing it.
            var locked = new Device("Spare", "Z", 0) { I = { IsAuthenticated = false } };
            var lockedResult = authorization.Parse(open.Provider, locked);
            Assert.Equal(new[] { Text("AuthorizationDenied") }, lockedResult.Violations);
            // The brand id comes from the archive, which holds the source device's value, and the
            // locked target yields exactly one violation.
            Assert.Equal("evtalin", lockedResult.SourceOemBrandId);

            // A target that is authenticated but has another brand id is refused in the same way.
            var otherBrand = new Device("Spare", "Z", 0) { I = { OemBrandId = "another" } };
            Assert.Equal(new[] { Text("AuthorizationDenied") }, authorization.Parse(open.Provider, otherBrand).Violations);
        }

        [Fact]
        public async Task The_writers_refuse_an_unauthenticated_device_and_store_no_state_of_it()
        {
            var locked = new Device("Stage L", "A", -4.5) { I = { IsAuthenticated = false } };

            // Both writers throw `SecurityException` for an unauthenticated device. `Data` carries
            // the model number and the authentication flag.
            var refused = Assert.Throws<SecurityException>(() => Write("device.settings.writer", locked, "locked.settings"));
            Assert.Throws<SecurityException>(() => Write("device.clone.writer", locked, "locked.clone"));

            Assert.Equal(Model, refused.Data["device.ModelNo"]);
            Assert.Equal(false, refused.Data["device.IsAuthenticated"]);
            // The refused write still leaves a file at this path. Restoring from it must throw and
            // leave the target's name unchanged.
            var open = await Open(Path.Combine(_dir, "locked.settings"));
            var restorer = _container.GetExports<IDeviceBulkUpdateAdapterFactoryProvider, IDeviceBulkUpdateAdapterFactoryProviderMetadata>()
                .First(e => e.Metadata.ContentType == open.ContentType).Value;
            var target = new Device("Spare", "Z", 0);
            Assert.ThrowsAny<Exception>(() => restorer.Create(open.Provider, target, true));
            Assert.Equal("Spare", target.L.Name.Value);
        }

        [Fact]
        public async Task A_file_that_is_not_an_archive_opens_as_unknown()
        {
            var plain = Path.Combine(_dir, "notes.settings");
            File.WriteAllText(plain, "not an archive");
            var empty = Path.Combine(_dir, "empty.settings");
            // An encrypted database with no archive content also opens as `Unknown`, with no
            // provider.
            using (_container.GetExportedValue<ISecureLiteDatabaseProvider>().Create(empty)) { }

            foreach (var path in new[] { plain, empty })
            {
                var open = await Open(path);
                Assert.Equal(ArchiveContentType.Unknown, open.ContentType);
                Assert.Null(open.Provider);
            }
        }
    }
    /// <summary>
    /// J44 with the shipped data: a virtual 3548/2, built from 022's model by the Host's catalogs, is written by the
    /// settings writer, read back, and restored onto another 3548/2 through 033's shipped copy list for that model.
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class VirtualDeviceArchiveTests : IDisposable
    {
        /// <summary>
        /// Each instance works in its own folder, which is exported as the session folder contract.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-varchive-" + Guid.NewGuid().ToString("N"));
        readonly CompositionContainer _container;
        readonly EventAggregator _events = new EventAggregator();
        readonly IDeviceSupervisorProvider _supervisor;

        public VirtualDeviceArchiveTests()
        {
            _container = new CompositionContainer(new AggregateCatalog(
                HostCatalog.Create("Daltetia.Session.Providers.SessionDatabaseInfo"), new TypeCatalog(typeof(SessionStateTests.SessionFolderPart))), true);
            _container.ComposeExportedValue<IEventAggregator>(_events);
            _container.ComposeExportedValue(SessionStateTests.FolderContract, _dir);
            // The bootstrap runs before the supervisor is looked up and started.
            _container.GetExportedValue<Daltetia.Session.IBootstrapProvider>().Execute();
            // `Single` requires exactly one virtual supervisor with this name and throws
            // otherwise.
            _supervisor = _container.GetExports<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>()
                .Single(s => s.Metadata.IsVirtual && s.Metadata.Name == "virtual.device.supervisor.1").Value;
            _supervisor.Start();
        }

        public void Dispose()
        {
            // Each device is terminated, then teardown waits up to 10 s for the supervisor to
            // report no devices. The wait's result is ignored, so teardown continues after a
            // timeout.
            foreach (var device in _supervisor.DevicesCopy)
                device.Terminate();
            System.Threading.SpinWait.SpinUntil(() => !_supervisor.AnyDevices, 10000);
            (_container.GetExportedValue<Daltetia.Session.IGroupSessionInfoProvider>() as IDisposable)?.Dispose();
            _container.Dispose();
            // The folder is removed only if it exists.
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        IDevice Rack(string name, string location) => Rack(_supervisor, _events, name, location);

        /// <summary>A virtual 3548/2 racked at the location's position 01 through the Host's event, once its supervisor reports it.</summary>
        internal static IDevice Rack(IDeviceSupervisorProvider supervisor, IEventAggregator events, string name, string location)
        {
            IDevice device = null;
            var found = new System.Threading.ManualResetEventSlim();
            // Only a device with the requested name completes the wait.
            EventHandler<NewDeviceFoundEventArgs> handler = (s, e) => { if (e.Device.DeviceInfo.DeviceName == name) { device = e.Device; found.Set(); } };
            // The handler is attached before publishing, so a device found while `Publish` runs is
            // not missed.
            supervisor.NewDeviceFound += handler;
            events.GetEvent<Daltetia.Host.Infrastructure.Events.CreateVirtualDeviceInRackEvent>().Publish(new Daltetia.Host.Infrastructure.Events.NewRackedVirtualDeviceInfo
            {
                ModelNo = 3548, InterfaceNo = 2, DeviceName = name, OemModelName = "V", RackLocation = location, RackPosition = "01"
            });
            // The wait lasts up to 10 s. A timeout fails the test with the device name in the
            // message.
            Assert.True(found.Wait(10000), "no NewDeviceFound for " + name);
            supervisor.NewDeviceFound -= handler;
            return device;
        }

        /// <summary>
        /// This takes the last `OutputGain` in the layout's entity order.
        /// </summary>
        static OutputGain Gain(IDevice device) => device.Layout.AllEntities.OfType<OutputGain>().Last();

        [Fact]
        public async Task A_virtual_3548s_settings_archive_reads_back_and_restores_its_settings_but_not_its_rack_place()
        {
            var source = Rack("Stage L", "03");
            var target = Rack("Spare", "09");
            // -6 is set on the source before the archive is written, so the written settings carry
            // it.
            Gain(source).Value = -6;
            var path = Path.Combine(_dir, "stage-l.settings");

            // The factory and reader are released before the container goes: MEF closes its export provider before disposing them.
            var factory = _container.GetExport<IArchiveFactoryProvider>();
            using (var archive = factory.Value.Create(path, "stage-l"))
                _container.GetExportedValue<IDeviceArchiveStateWriterProvider>("device.settings.writer").Save(source, archive);
            // The factory is released right after the archive closes, and the reader right after
            // opening, as the comment above explains.
            _container.ReleaseExport(factory);
            var reader = _container.GetExport<IArchiveReaderFactoryProvider>();
            var open = await reader.Value.OpenAsync(path);
            _container.ReleaseExport(reader);
            // The opened provider is disposed once the restore has run.
            using (open.Provider)
            {
                Assert.Equal(ArchiveContentType.DeviceSettings, open.ContentType);
                var restorer = _container.GetExports<IDeviceBulkUpdateAdapterFactoryProvider, IDeviceBulkUpdateAdapterFactoryProviderMetadata>()
                    .First(e => e.Metadata.ContentType == open.ContentType).Value;
                Assert.True(restorer.Create(open.Provider, target, true).Update(null));
            }

            // Gain and name are copied from the source, while the rack location stays at the
            // target's `09`.
            Assert.Equal(-6, Gain(target).Value);
            Assert.Equal("Stage L", target.Layout.DeviceName.Value);
            Assert.Equal("09", target.Layout.RackLocation.Value);
        }
    }
}
