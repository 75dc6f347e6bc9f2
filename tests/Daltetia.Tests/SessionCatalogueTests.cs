/*
 * Runs the session catalogue from end to end: devices are captured and saved, the tree is read
 * back, and sessions are overwritten, put into folders, renamed, deleted, exported and imported
 * into a second catalogue, then loaded back onto a device together with group and rack-name state.
 * Install builds one program instance, a MEF container plus an encrypted catalogue in its own
 * temporary folder, and its Save method runs the save command's steps in order. Device, Layout and
 * Info are small fixed implementations carrying a name, a rack place, one output gain and a group
 * blob, so each test can check those values survive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using Daltetia.Branding;
using Daltetia.Cataloguing;
using Daltetia.Cataloguing.Providers;
using Daltetia.Data;
using Daltetia.Database;
using Daltetia.Diagnostics;
using Daltetia.Diagnostics.Providers;
using Daltetia.IO;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J27-J30 sessions: Daltetia.Cataloguing.Providers captures devices, writes them to the encrypted
    /// catalogue, organises, exports, imports and loads them back onto devices, composed by MEF beside
    /// the database, diagnostics, data and file providers (the catalogue sits in a temporary folder); loading onto virtual
    /// 3548/2s composes the Host's catalogs (HostCatalog) with the shipped data.
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public class SessionCatalogueTests : IDisposable
    {
        /// <summary>
        /// The validator's label joins these two numbers, as in "Q4 (3544.2)".
        /// </summary>
        const int Model = 3544, Interface = 2;

        sealed class Info : IDeviceInfo
        {
            /// <summary>
            /// The settable members let a test change one property with an object initializer, as
            /// the validation test does with IsAuthenticated.
            /// </summary>
            public DeviceArchitecture Architecture { get; set; } = DeviceArchitecture.Stamp;
            /// <summary>
            /// Every Info starts with this handle, so tests that save two devices give the second
            /// its own handle, 0x0A00002B.
            /// </summary>
            public uint DeviceHandle { get; set; } = 0x0A00002A;
            public string DeviceName => "amp";
            public int FirmwareVersion => 0x010203;
            public int InputChannelCount => 4;
            public int InterfaceNo => Interface;
            public int ReportedInterfaceNo => Interface;
            public bool IsAuthenticated { get; set; } = true;
            public bool IsDanteInstalled => false;
            public int ModelNo => Model;
            public string OemBrandId => "evtalin";
            public string OemBrandName => "Evtalin";
            public string OemModelName { get; set; } = "Q4";
            public int OutputChannelCount => 4;
        }

        /// <summary>A device's layout: name, rack location and position, one output bell gain and the group blob.</summary>
        sealed class Layout : IDeviceModelLayout
        {
            /// <summary>
            /// Each entity has its own object and method number pair and bindings that match its
            /// value: strings for the name and rack fields, decibels for the gain and raw bytes for
            /// the group blob.
            /// </summary>
            public readonly DevName Name = new DevName { ObjectNumber = 1, MethodNumber = 1, InboundBinding = new InboundBindingBinaryString(), OutboundBinding = new OutboundBindingBinaryString() };
            public readonly DeviceIdRackLocation Location = new DeviceIdRackLocation { ObjectNumber = 1, MethodNumber = 2, InboundBinding = new InboundBindingBinaryString(), OutboundBinding = new OutboundBindingBinaryString() };
            public readonly DeviceIdRackPosition Position = new DeviceIdRackPosition { ObjectNumber = 1, MethodNumber = 3, InboundBinding = new InboundBindingBinaryString(), OutboundBinding = new OutboundBindingBinaryString() };
            /// <summary>
            /// GainOf finds this entity by type alone, so the layout must hold exactly one
            /// BellGainOutput.
            /// </summary>
            public readonly BellGainOutput Gain = new BellGainOutput { ObjectNumber = 40, MethodNumber = 2, LayerNumber = 1, InboundBinding = new InboundBindingDecibels(), OutboundBinding = new OutboundBindingDecibels() };
            public readonly ControllerData Groups = new ControllerData { ObjectNumber = 9, MethodNumber = 1, InboundBinding = new InboundBindingBinaryConvNone(), OutboundBinding = new OutboundBindingBinaryConvNone() };
            public IInterfaceInfo InterfaceInfo => null;
            public IReadOnlyList<IPhysicalInputChannelModel> PhysicalInputChannels => new IPhysicalInputChannelModel[0];
            public IReadOnlyList<IInputChannel> InputChannels => new IInputChannel[0];
            public IReadOnlyList<IOutputDspModel> OutputDsps => new IOutputDspModel[0];
            /// <summary>
            /// All entities count as uncategorised, because the layout lists no channels, DSPs or
            /// presets.
            /// </summary>
            public IReadOnlyList<EntityBase> UncategorizedEntities => AllEntities;
            /// <summary>
            /// A new array on each read, but of the same entity objects, so values set through the
            /// fields show up here.
            /// </summary>
            public IReadOnlyList<EntityBase> AllEntities => new EntityBase[] { Name, Location, Position, Gain, Groups };
            public IReadOnlyList<IDevicePreset> Presets => new IDevicePreset[0];
            public DevName DeviceName => Name;
            public DeviceIdRackLocation RackLocation => Location;
            public DeviceIdRackPosition RackPosition => Position;
        }

        sealed class Device : IDevice
        {
            public Device(string name, string location, string position, double gain, byte group = 0)
            {
                L.Name.Value = name;
                L.Location.Value = location;
                L.Position.Value = position;
                L.Gain.Value = gain;
                // The group byte goes first in a two-byte blob whose second byte is zero.
                L.Groups.Value = new[] { group, (byte)0 };
            }
            /// <summary>
            /// Field initialisers run before the constructor body, so the body can already write
            /// into L and its entities.
            /// </summary>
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
            public event EventHandler<EventArgs> Ready, Unavailable, Terminated;
            public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
            public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;
            public void Terminate() { }
            /// <summary>
            /// Runs the action at once, since the device always reports ready.
            /// </summary>
            public void CallWhenReady(Action action) => action();
        }

        /// <summary>No device on the wire to refresh from (saving only refreshes preset blobs, which these devices lack).</summary>
        [Export(typeof(IRefreshEntitiesProvider))]
        [PartCreationPolicy(CreationPolicy.NonShared)]
        public sealed class NoRefresh : IRefreshEntitiesProvider
        {
            public event EventHandler<SynchronizationCompletedEventArgs> Completed;
            public event EventHandler<EventArgs> TimedOut;
            public void Fill(IEnumerable<EntityBase> item) { }
        }

        /// <summary>One installation of the program: its own container and catalogue folder.</summary>
        sealed class Install : IDisposable
        {
            /// <summary>
            /// Each install gets a new folder, so two catalogues in one test never share files.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "daltetia-catalogue-" + Guid.NewGuid().ToString("N"));
            public readonly CompositionContainer Container;
            public readonly CatalogueDbFactory Catalogue;
            /// <summary>
            /// Exceptions the composed parts publish; tests assert the list is empty or print it
            /// with ErrorText.
            /// </summary>
            public readonly List<LogExceptionInfo> Errors = new List<LogExceptionInfo>();

            readonly bool _withSessionState;

            /// <param name="withSessionState">Also compose the application's session state (019), whose groups are saved with a session.</param>
            /// <param name="host">Compose the Host's catalogs instead (with the session state), whose virtual supervisor builds 3548/2s.</param>
            public Install(bool withSessionState = false, bool host = false)
            {
                // The host catalogs always bring session state, so host turns it on as well.
                _withSessionState = withSessionState || host;
                Directory.CreateDirectory(Dir);
                var cataloguing = typeof(CatalogueDbFactory).Assembly;
                var files = typeof(Daltetia.IO.File.Providers.DeviceState).Assembly;
                // Without host, every cataloguing type except CatalogueDbFactory is composed,
                // since that factory is built by hand below with this install's folder; the
                // archive metadata XML parser is left out of the file providers.
                Container = new CompositionContainer(host
                    ? new AggregateCatalog(HostCatalog.Create(typeof(CatalogueDbFactory).FullName, "Daltetia.Session.Providers.SessionDatabaseInfo"),
                        new TypeCatalog(typeof(SessionStateTests.SessionFolderPart)))
                    : new AggregateCatalog(
                    new TypeCatalog(cataloguing.GetTypes().Where(t => t != typeof(CatalogueDbFactory))),
                    new TypeCatalog(files.GetTypes().Where(t => !t.Name.EndsWith("ArchiveParseMetadataXmlProvider"))),
                    new AssemblyCatalog(typeof(ISecureLiteDatabaseProvider).Assembly),
                    new AssemblyCatalog(typeof(LogDbFactory).Assembly),
                    new AssemblyCatalog(typeof(Daltetia.Data.Providers.DataContractSerializerEntityTypesProvider).Assembly),
                    new TypeCatalog(typeof(NoRefresh)),
                    withSessionState ? SessionState() : new TypeCatalog()), true);
                var events = new EventAggregator();
                // The true argument keeps the lambda subscribed for the container's life, and the
                // lock lets publishes from any thread add to the list.
                events.GetEvent<InsertExceptionEvent>().Subscribe(e => { lock (Errors) Errors.Add(e); }, true);
                Container.ComposeExportedValue<IEventAggregator>(events);
                var provider = Container.GetExportedValue<ISecureLiteDatabaseProvider>();
                // The export factory hands out the one provider resolved above, and its release
                // action does nothing, so the provider stays owned by the container.
                Catalogue = new CatalogueDbFactory(new ExportFactory<ISecureLiteDatabaseProvider>(
                    () => Tuple.Create<ISecureLiteDatabaseProvider, Action>(provider, () => { })), Dir);
                // Registered so every part that imports the catalogue factory gets this instance
                // and this folder.
                Container.ComposeExportedValue(Catalogue);
                if (_withSessionState)
                {
                    // The session-state parts find their folder through this contract, set to the
                    // install folder; the bootstrap then runs once and its export is released.
                    Container.ComposeExportedValue(SessionStateTests.FolderContract, Dir);
                    var bootstrap = Container.GetExport<Daltetia.Session.IBootstrapProvider>();
                    bootstrap.Value.Execute();
                    Container.ReleaseExport(bootstrap);
                }
            }

            /// <summary>
            /// Just the session-state parts that group and rack-name saving need, so a session can
            /// carry them without the whole Host being composed.
            /// </summary>
            static ComposablePartCatalog SessionState() => new TypeCatalog(
                typeof(Daltetia.Session.Providers.SessionBootstrapLiteProvider),
                typeof(Daltetia.Session.Providers.UserCentricConn),
                typeof(Daltetia.Session.Providers.DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14),
                typeof(Daltetia.Session.Providers.BackgroundDocumentUpdateProvider<,>),
                typeof(Daltetia.Session.Providers.GroupSessionInfoProvider),
                typeof(Daltetia.Session.Providers.RackLocationSessionInfoProvider),
                typeof(Daltetia.Host.Infrastructure.Providers.RackLocationNameMapProvider),
                typeof(SessionStateTests.SessionFolderPart));

            public T Get<T>() => Container.GetExportedValue<T>();

            IDeviceSupervisorProvider _virtual;

            /// <summary>A virtual 3548/2 at the rack location's position 01, from the Host's virtual supervisor (host only).</summary>
            public IDevice Rack(string name, string location)
            {
                // The virtual supervisor is found and started on first use only; later calls reuse
                // it.
                if (_virtual == null)
                {
                    _virtual = Container.GetExports<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>()
                        .Single(s => s.Metadata.IsVirtual && s.Metadata.Name == "virtual.device.supervisor.1").Value;
                    _virtual.Start();
                }
                // The shared rack helper builds the named device at the given rack location on the
                // supervisor.
                return VirtualDeviceArchiveTests.Rack(_virtual, Get<IEventAggregator>(), name, location);
            }

            /// <summary>The save command's steps: gate, capture each device, gather the session databases, write with the rack names (when composed).</summary>
            public SessionModel Save(string name, SessionFolder folder, params IDevice[] devices)
            {
                // The test stops at the gate if any device fails validation, so the later steps
                // only see devices that can be saved.
                var gate = Get<IDeviceSessionSaveValidator>().Validate(devices);
                Assert.Empty(gate.Failures);
                var captured = devices.Select(d => Get<IDeviceSessionProvider>().Create(d)).ToList();
                // GatherFiles may return null, and null is then passed on to the writer.
                var files = Get<IDatabaseAggregator>().GatherFiles()?.ToList();
                // GetExportedValueOrDefault returns null when no rack-name map is composed, and
                // the writer then gets an empty map.
                var racks = Container.GetExportedValueOrDefault<Daltetia.Host.Infrastructure.Providers.RackLocationNameMapProvider>()?.CopyMap();
                // No preset blobs are written: the blob list is empty.
                Get<ISessionFileWriter>().Save(files, captured, name, folder, new byte[0][], racks ?? new Dictionary<string, string>());
                // The session is found by name in a freshly read tree, so with two sessions of the
                // same name the first found is returned.
                return Find(Tree(), name);
            }

            /// <summary>The catalogue tree as the workspace reloads it after each change (parent links rebuilt).</summary>
            public List<SessionTreeItem> Tree()
            {
                var tree = Get<ISessionFileReader>().GetTree().ToList();
                // The walk starts at each top-level folder and Link recurses, so every nested item
                // gets its parent set.
                foreach (var folder in tree.OfType<SessionFolder>())
                    Link(folder);
                return tree;
            }

            static void Link(SessionFolder folder)
            {
                foreach (var item in folder.Items)
                {
                    item.ParentFolder = folder;
                    if (item is SessionFolder child) Link(child);
                }
            }

            public SessionFolder Folder(string name) => Folders(Tree()).Single(f => f.Name == name);

            static IEnumerable<SessionFolder> Folders(IEnumerable<SessionTreeItem> items) =>
                items.OfType<SessionFolder>().SelectMany(f => new[] { f }.Concat(Folders(f.Items)));

            /// <summary>
            /// Searches depth first and returns the first session with the given name, or null if
            /// none matches.
            /// </summary>
            public static SessionModel Find(IEnumerable<SessionTreeItem> items, string name)
            {
                foreach (var item in items)
                {
                    if (item is SessionModel s && s.Name == name) return s;
                    if (item is SessionFolder f && Find(f.Items, name) is SessionModel found) return found;
                }
                return null;
            }

            /// <summary>Device records in the catalogue file, read as stored.</summary>
            public int DeviceRecords()
            {
                // Opens the catalogue file and counts the stored "sessionDevices" collection
                // directly, so device records left behind by a delete or an overwrite are counted
                // too.
                using (var db = Catalogue.Open())
                    return db.GetCollection("sessionDevices").Count();
            }

            public string ErrorText() => string.Join(" | ", Errors.Select(e => e.Title + ": " + e.Exception));

            public void Dispose()
            {
                try
                {
                    // Virtual devices are terminated, then the wait lasts up to ten seconds for
                    // the supervisor to hold none; with no supervisor both steps pass straight
                    // through.
                    foreach (var device in _virtual?.DevicesCopy ?? new List<IDevice>())
                        device.Terminate();
                    System.Threading.SpinWait.SpinUntil(() => _virtual?.AnyDevices != true, 10000);
                    // The session databases and the rack-location provider are disposed before the
                    // container that made them.
                    if (_withSessionState)
                    {
                        foreach (var database in Container.GetExportedValues<ISessionFileDatabase>())
                            (database as IDisposable)?.Dispose();
                        (Container.GetExportedValue<Daltetia.Session.IRackLocationSessionInfoProvider>() as IDisposable)?.Dispose();
                    }
                    Container.Dispose();
                    Catalogue.Dispose();
                }
                finally
                {
                    // Runs even when teardown throws, so the temporary folder is always removed.
                    Directory.Delete(Dir, true);
                }
            }
        }

        /// <summary>
        /// Built per test, since xUnit makes a new class instance for each test, so every test
        /// starts with an empty catalogue.
        /// </summary>
        readonly Install _install = new Install();
        /// <summary>
        /// Installs that tests create themselves are disposed after the main one.
        /// </summary>
        readonly List<IDisposable> _others = new List<IDisposable>();
        readonly string _exportDir = Path.Combine(Path.GetTempPath(), "daltetia-lsf-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try
            {
                _install.Dispose();
                foreach (var other in _others) other.Dispose();
            }
            finally
            {
                if (Directory.Exists(_exportDir)) Directory.Delete(_exportDir, true);
            }
        }

        /// <summary>
        /// Single throws unless the saved state holds exactly one gain, which matches the layout's
        /// one BellGainOutput.
        /// </summary>
        static BellGainOutput GainOf(SessionDevice device) => device.DeviceState.AllEntities.OfType<BellGainOutput>().Single();

        [Fact]
        public void A_saved_session_reads_back_with_each_device_and_its_values()
        {
            var left = new Device("Stage L", "A", "01", -4.5);
            var right = new Device("Stage R", "A", "02", 2.0) { I = { DeviceHandle = 0x0A00002B } };

            var saved = _install.Save("Friday show", null, left, right);

            Assert.NotNull(saved);
            // Sorted by name, since the order the devices were saved in is not asserted.
            Assert.Equal(new[] { "Stage L", "Stage R" }, saved.Devices.Select(d => d.SourceInfo.DeviceName).OrderBy(n => n));
            var loaded = _install.Get<ISessionFileReader>().Load(saved.Id);
            // If loading fails, the message lists every error published during the test.
            Assert.True(loaded != null, _install.ErrorText());
            Assert.Equal("Friday show", loaded.Name);
            var stageL = loaded.SessionDevices.Single(d => d.SourceDeviceInfo.DeviceName == "Stage L");
            Assert.Equal(-4.5, GainOf(stageL).Value);
            Assert.Equal("A", stageL.DeviceState.DeviceInfo.RackLocation);
            Assert.Equal("01", stageL.DeviceState.DeviceInfo.RackPosition);
            Assert.Equal(Model, stageL.SourceDeviceInfo.ModelNo);
            Assert.Equal(2.0, GainOf(loaded.SessionDevices.Single(d => d.SourceDeviceInfo.DeviceName == "Stage R")).Value);
            Assert.Empty(_install.Errors);
        }

        [Fact]
        public void Saving_is_refused_for_an_unauthenticated_device_and_one_without_a_rack_place()
        {
            // Four inputs go to the validator: an unauthenticated device, null, a device with no
            // rack place and a valid one.
            var locked = new Device("Sub 1", "B", "04", 0) { I = { IsAuthenticated = false } };
            var unplaced = new Device("", "00", "", 0) { I = { OemModelName = "Q4" } };
            var placed = new Device("Sub 2", "B", "05", 0);

            var result = _install.Get<IDeviceSessionSaveValidator>().Validate(new IDevice[] { locked, null, unplaced, placed });

            // The null entry and the valid device produce no failure, and the failures come back
            // in input order.
            Assert.Equal(new IDevice[] { locked, unplaced }, result.Failures.Select(f => f.Device));
            Assert.Equal("device is not authenticated", result.Failures[0].Reason);
            // Location "00" with an empty position counts as unset.
            Assert.Equal("rack location and position are unset (00)", result.Failures[1].Reason);
            // The nameless device is labelled by its OEM model name with the model and interface
            // numbers.
            Assert.Equal("Q4 (3544.2)", result.Failures[1].DeviceLabel);
            // Two failures give a summary of two lines.
            Assert.Equal(2, result.SummaryMessage.Split('\n').Length);
            Assert.Contains("Cannot save 'Sub 1'", result.SummaryMessage);
        }

        [Fact]
        public void Saving_over_the_loaded_session_keeps_its_identity_and_replaces_its_devices()
        {
            var saved = _install.Save("Rehearsal", null, new Device("Stage L", "A", "01", -4.5), new Device("Stage R", "A", "02", 0));
            var provider = _install.Get<IDeviceSessionProvider>();

            // Overwrite replaces the devices but keeps Id and Created; no database files, presets
            // or rack names are passed.
            _install.Get<ISessionFileWriter>().Overwrite(saved, new SessionDatabaseInformation[0],
                new[] { provider.Create(new Device("Stage L", "A", "01", -9.0)) }, new byte[0][], new Dictionary<string, string>());

            var tree = _install.Tree();
            var again = Install.Find(tree, "Rehearsal");
            Assert.Equal(saved.Id, again.Id);
            Assert.Equal(saved.Created, again.Created);
            // Still one session and one device record, so the two old records were removed rather
            // than left beside the new one.
            Assert.Single(tree);
            Assert.Equal(1, _install.DeviceRecords());
            Assert.Equal(-9.0, GainOf(_install.Get<ISessionFileReader>().Load(saved.Id).SessionDevices.Single()).Value);
        }

        [Fact]
        public void Folders_hold_sessions_and_deleting_removes_them_with_their_devices()
        {
            var writer = _install.Get<ISessionFileWriter>();
            // IsRootFolder marks a folder that sits at the top of the tree.
            var tours = new SessionFolder { Id = Guid.NewGuid(), Name = "Tours", IsRootFolder = true };
            writer.Save(tours);
            // Read back from the tree, so the child is added to the stored folder.
            tours = _install.Folder("Tours");
            // The child is saved through its parent: saving Tours writes its Items, including the
            // new folder.
            tours.Items.Add(new SessionFolder { Id = Guid.NewGuid(), Name = "2025", ParentFolderId = tours.Id, ParentFolder = tours });
            writer.Save(tours);
            _install.Save("Arena", _install.Folder("2025"), new Device("Stage L", "A", "01", -1));
            _install.Save("Festival", _install.Folder("2025"), new Device("Stage R", "A", "02", -1));
            _install.Save("Club", null, new Device("Stage L", "A", "01", -2));

            var tree = _install.Tree();
            // The root holds two items: the Club session and the Tours folder.
            Assert.Equal(new[] { "Club", "Tours" }, tree.Select(i => i.Name).OrderBy(n => n));
            var year = _install.Folder("2025");
            Assert.Equal("Tours", year.ParentFolder.Name);
            // Not sorted: the items keep the order they were saved in.
            Assert.Equal(new[] { "Arena", "Festival" }, year.Items.Select(i => i.Name));
            var arena = year.Items.OfType<SessionModel>().First();
            Assert.Single(arena.Devices);
            // One device record for each of the three sessions.
            Assert.Equal(3, _install.DeviceRecords());

            // Deleting a session inside a folder (as the workspace does): its file entry, then its folder saved without it.
            writer.Delete(arena);
            // Delete removes the session and its device records; removing it from Items and saving
            // the folder keeps the folder from still listing it.
            arena.ParentFolder.Items.Remove(arena);
            writer.Save(arena.ParentFolder);
            Assert.Equal(new[] { "Festival" }, _install.Folder("2025").Items.Select(i => i.Name));
            Assert.Null(_install.Get<ISessionFileReader>().Load(arena.Id));
            Assert.Equal(2, _install.DeviceRecords());

            // A rename is written back through the tree it sits in.
            var festival = _install.Folder("2025").Items.Single();
            festival.Name = "Festival (late)";
            // The item already sits in the folder's Items, so the new name is written back through
            // its tree.
            writer.Update(festival);
            Assert.Equal("Festival (late)", _install.Folder("2025").Items.Single().Name);
            Assert.Equal("Stage R", _install.Get<ISessionFileReader>().Load(festival.Id).SessionDevices.Single().SourceDeviceInfo.DeviceName);

            // Deleting a folder takes the sessions under it; the folders above and the session at the root stay.
            writer.Delete(_install.Folder("2025"));
            // Deleting the folder took Festival and its device with it, leaving only Club's
            // record.
            Assert.Empty(_install.Folder("Tours").Items);
            Assert.Equal(1, _install.DeviceRecords());
            // A session saved straight into Tours is removed with Tours, so the root again holds
            // only Club and one device record.
            _install.Save("Arena", _install.Folder("Tours"), new Device("Stage L", "A", "01", -1));
            writer.Delete(_install.Folder("Tours"));
            Assert.Equal(new[] { "Club" }, _install.Tree().Select(i => i.Name));
            Assert.Equal(1, _install.DeviceRecords());
        }

        [Fact]
        public void An_exported_session_file_imports_into_another_catalogue()
        {
            var saved = _install.Save("Festival", null, new Device("Delay 1", "C", "07", -3.5));
            Directory.CreateDirectory(_exportDir);
            // The file goes into its own folder, which the class's Dispose removes.
            var lsf = Path.Combine(_exportDir, "Festival.lsf");

            _install.Get<ISessionFileExporter>().Export(lsf, new[] { saved });

            // A second install with its own folder and container receives the import.
            var other = new Install();
            _others.Add(other);
            other.Get<ISessionFileImporter>().Import(lsf);
            var imported = Install.Find(other.Tree(), "Festival");
            Assert.NotNull(imported);
            // Import keeps the session's Id.
            Assert.Equal(saved.Id, imported.Id);
            var device = other.Get<ISessionFileReader>().Load(imported.Id).SessionDevices.Single();
            Assert.Equal("Delay 1", device.SourceDeviceInfo.DeviceName);
            Assert.Equal(-3.5, GainOf(device).Value);

            // Importing the same file again updates the session in place.
            other.Get<ISessionFileImporter>().Import(lsf);
            // A second import leaves one tree item and one device record.
            Assert.Single(other.Tree());
            Assert.Equal(1, other.DeviceRecords());
        }

        [Fact]
        public void An_exported_folder_carries_its_nested_sessions_and_their_devices()
        {
            var writer = _install.Get<ISessionFileWriter>();
            var venue = new SessionFolder { Id = Guid.NewGuid(), Name = "Venue", IsRootFolder = true };
            writer.Save(venue);
            _install.Save("Matinee", _install.Folder("Venue"), new Device("Fill", "D", "01", 1.5));
            _install.Save("Evening", _install.Folder("Venue"), new Device("Fill", "D", "01", -1.5));
            Directory.CreateDirectory(_exportDir);
            var lsf = Path.Combine(_exportDir, "Venue.lsf");

            // Exports the whole tree, which here holds just the Venue folder.
            _install.Get<ISessionFileExporter>().Export(lsf, _install.Tree());

            var other = new Install();
            _others.Add(other);
            other.Get<ISessionFileImporter>().Import(lsf);
            var folder = other.Tree().OfType<SessionFolder>().Single();
            Assert.Equal(new[] { "Evening", "Matinee" }, folder.Items.Select(i => i.Name).OrderBy(n => n));
            var evening = folder.Items.OfType<SessionModel>().Single(s => s.Name == "Evening");
            Assert.Equal(-1.5, GainOf(other.Get<ISessionFileReader>().Load(evening.Id).SessionDevices.Single()).Value);
            // Both nested sessions brought their device records.
            Assert.Equal(2, other.DeviceRecords());
        }

        [Fact]
        public void A_session_loaded_onto_another_virtual_3548_at_its_rack_place_writes_its_saved_values()
        {
            // The host install builds full virtual devices, so values pass through a real device
            // layout.
            var install = new Install(host: true);
            _others.Add(install);
            // Input 1's gain is picked by object number 10 and layer 0.
            InputGain Input1Gain(IDevice d) => d.Layout.AllEntities.OfType<InputGain>().First(e => e.ObjectNumber == 10 && e.LayerNumber == 0);
            // Both devices sit at rack location 01; the second is made after the first is
            // terminated.
            var stageL = install.Rack("Stage L", "01");
            Input1Gain(stageL).Value = -4.5;
            var saved = install.Save("Show", null, stageL);
            stageL.Terminate();
            var target = install.Rack("Spare", "01");
            var session = install.Get<ISessionFileReader>().Load(saved.Id);
            // The session's database files are applied before the device update.
            install.Get<IDatabaseAggregator>().ApplyFiles(session.SessionDatabaseFiles);

            // The update runs with both flags false and a progress callback that does nothing, and
            // it must report success.
            Assert.True(install.Get<ISessionDeviceUpdateFactory>().Create(session.SessionDevices.Single(), target, false, false).Update(_ => { }));

            Assert.Equal(-4.5, Input1Gain(target).Value);
            // Trailing spaces are trimmed from the name before it is compared.
            Assert.Equal("Stage L", target.Layout.DeviceName.Value.TrimEnd());
            Assert.True(install.Errors.Count == 0, install.ErrorText());
        }

        [Fact]
        public void Loading_a_session_brings_back_the_group_settings_saved_with_it()
        {
            var install = new Install(withSessionState: true);
            _others.Add(install);
            var groups = install.Get<Daltetia.Session.IGroupSessionInfoProvider>();
            // Group 2 is changed; group 3 is checked at the end to show that a group left alone
            // keeps its default name.
            var subs = groups.Fetch().Single(g => g.Number == 2);
            subs.Name = "Subs";
            // The three arguments are read back below as master gain, master delay time and muted.
            subs.SetStripState(-3.0, 0.5, false);
            var saved = install.Save("Show", null, new Device("Stage L", "A", "01", -4.5));

            // Changed after the save, so only the load can bring the saved values back.
            subs.Name = "Renamed later";
            subs.SetStripState(0.0, 0.0, true);
            var session = install.Get<ISessionFileReader>().Load(saved.Id);
            Assert.Contains(session.SessionDatabaseFiles, f => f.Usage == SessionDatabaseUsage.GroupSessionInfo);
            install.Get<IDatabaseAggregator>().ApplyFiles(session.SessionDatabaseFiles);

            var live = groups.Fetch().Single(g => g.Number == 2);
            // ApplyFiles updates the group objects in place, so the same instance comes back.
            Assert.Same(subs, live);
            Assert.Equal("Subs", live.Name);
            Assert.Equal(-3.0, live.MasterGain);
            Assert.Equal(0.5, live.MasterDelayTime);
            Assert.False(live.IsMasterMuted);
            Assert.Equal("Group 3", groups.Fetch().Single(g => g.Number == 3).Name);
            Assert.True(install.Errors.Count == 0, install.ErrorText());
        }

        [Fact]
        public void Loading_a_session_brings_back_the_rack_names_saved_with_it()
        {
            var install = new Install(withSessionState: true);
            _others.Add(install);
            var racks = install.Get<Daltetia.Host.Infrastructure.Providers.RackLocationNameMapProvider>();
            // Two rack locations are named before the save, so the saved map holds both.
            racks.UpdateNames(new Dictionary<string, string> { { "01", "Stage Left" }, { "02", "Delay Tower" } });
            var saved = install.Save("Show", null, new Device("Amp 1", "01", "01", 0), new Device("Amp 2", "02", "01", 0) { I = { DeviceHandle = 0x0A00002B } });

            // Names given after the save differ from the saved ones.
            racks.UpdateNames(new Dictionary<string, string> { { "01", "Renamed later" } });
            var session = install.Get<ISessionFileReader>().Load(saved.Id);
            // Applying the loaded map brings the names stored with the session back into the
            // provider.
            racks.UpdateNames(session.RackLocationNameMap); // as the load does, before the devices are applied

            // Returns null when the rack has no name.
            string Name(string rack) => racks.TryGetRackName(rack, out var name) ? name : null;
            // Both saved names come back, including 02, which the later update did not list.
            Assert.Equal(("Stage Left", "Delay Tower"), (Name("01"), Name("02")));
            Assert.True(install.Errors.Count == 0, install.ErrorText());
        }
    }
}
