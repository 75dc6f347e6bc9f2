/*
 * Checks that connection lists, the connection mode, twelve groups and ignored networks persist in
 * a LiteDB session database across simulated restarts. Start composes a MEF container from chosen
 * session types and two whole assemblies, exports an event aggregator that collects exception
 * events plus the test's temporary folder, and runs the bootstrap provider. Exit disposes the
 * three session providers and then the container, so saves still pending are written out before a
 * second Start reads the same folder. Each test instance gets its own folder, which Dispose
 * deletes after exiting any container still open. The tests cover restart round trips, the
 * debounced save event, applying session documents, and the user state store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using Daltetia.Cataloguing;
using Daltetia.Database;
using Daltetia.Diagnostics;
using Daltetia.Diagnostics.Providers;
using Daltetia.Session;
using Daltetia.Session.Providers;
using LiteDB;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J31 (and the J7 connection lists): Daltetia.Session.Providers keeps the application state in the
    /// session database. Each "start" composes the providers as the Host does and runs the bootstrap
    /// provider; each "exit" disposes the session providers, then the container (Bootstrapper.Dispose).
    /// </summary>
    public class SessionStateTests : IDisposable
    {
        /// <summary>
        /// The contract under which Start exports the folder path and SessionFolderPart imports it.
        /// </summary>
        internal const string FolderContract = "daltetia.tests.session.folder";

        /// <summary>Puts the session database in the test's folder (the default is the user's local application data).</summary>
        public sealed class SessionFolderPart
        {
            [Import(FolderContract)]
            public string Folder { get; set; }

            /// <summary>
            /// A new SessionDatabaseInfo is built from the imported Folder each time the export is
            /// read.
            /// </summary>
            [Export(typeof(SessionDatabaseInfo))]
            public SessionDatabaseInfo Info => new SessionDatabaseInfo(Folder);
        }

        /// <summary>
        /// A unique folder per test instance, so no two tests share a session database.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-session-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Containers started and not yet exited; Exit removes each one, and Dispose exits whatever
        /// is left.
        /// </summary>
        readonly List<CompositionContainer> _open = new List<CompositionContainer>();
        /// <summary>
        /// Exception events gathered from every container this test starts; the subscription
        /// handler locks the list while adding.
        /// </summary>
        readonly List<LogExceptionInfo> _errors = new List<LogExceptionInfo>();

        public void Dispose()
        {
            try
            {
                // Iterates over a copy because Exit removes the container from _open during the
                // loop.
                foreach (var container in _open.ToList())
                    Exit(container);
            }
            finally
            {
                // In a finally block, so the folder is deleted even when an exit throws.
                if (Directory.Exists(_dir))
                    Directory.Delete(_dir, true);
            }
        }

        /// <summary>Composes the session providers over the test folder and runs the start-up bootstrap.</summary>
        CompositionContainer Start()
        {
            // Only these session types come from their own assemblies, while the secure LiteDB
            // provider's and the log database's assemblies are taken whole.
            var catalog = new AggregateCatalog(
                new TypeCatalog(
                    typeof(SessionBootstrapLiteProvider),
                    typeof(UserCentricConn),
                    typeof(DbUpgradeStep1_BetaDb_to_LiteDbEngine5_0_14),
                    typeof(BackgroundDocumentUpdateProvider<,>),
                    typeof(DeviceConnectionSessionInfoProvider),
                    typeof(GroupSessionInfoProvider),
                    typeof(NetworkConnectionSessionInfoProvider),
                    typeof(SessionFolderPart)),
                new AssemblyCatalog(typeof(ISecureLiteDatabaseProvider).Assembly),
                new AssemblyCatalog(typeof(LogDbFactory).Assembly));
            // The second argument makes the container thread-safe.
            var container = new CompositionContainer(catalog, true);
            var events = new EventAggregator();
            // The final true keeps a strong reference to the lambda, which Prism would otherwise
            // hold only weakly.
            events.GetEvent<InsertExceptionEvent>().Subscribe(e => { lock (_errors) _errors.Add(e); }, true);
            // Both exported values are added before the bootstrap runs, so parts composed during
            // it can import them.
            container.ComposeExportedValue<IEventAggregator>(events);
            container.ComposeExportedValue(FolderContract, _dir);
            _open.Add(container);

            var bootstrap = container.GetExport<IBootstrapProvider>();
            bootstrap.Value.Execute();
            // The bootstrap export is released once it has run; the container is returned for the
            // test to use.
            container.ReleaseExport(bootstrap);
            return container;
        }

        /// <summary>The Host's exit: each session provider is disposed (flushing what is pending), then the container.</summary>
        void Exit(CompositionContainer container)
        {
            Dispose<IGroupSessionInfoProvider>(container);
            Dispose<IDeviceConnectionSessionInfoProvider>(container);
            Dispose<INetworkConnectionSessionInfoProvider>(container);
            container.Dispose();
            // Removing the container here stops Dispose from exiting it a second time.
            _open.Remove(container);
        }

        /// <summary>
        /// GetExportedValueOrDefault yields default when there is no export, and the cast skips
        /// providers that are not IDisposable.
        /// </summary>
        static void Dispose<T>(CompositionContainer container)
        {
            (container.GetExportedValueOrDefault<T>() as IDisposable)?.Dispose();
        }

        static T Get<T>(CompositionContainer container) => container.GetExportedValue<T>();

        /// <summary>
        /// Joins each event's title and exception into one assertion message.
        /// </summary>
        string Errors() => string.Join(" | ", _errors.Select(e => e.Title + ": " + e.Exception));

        [Fact]
        public void Connection_lists_mode_groups_and_ignored_networks_come_back_after_a_restart()
        {
            var first = Start();
            var connections = Get<IDeviceConnectionSessionInfoProvider>(first).Fetch();
            // Traced: red {7}, green {9,2,5}, amber {30}; adding 7 to green leaves red empty and
            // green {9,2,5,7}; adding 5 and 41 to red leaves green {9,2,7} and red {5,41}.
            connections.AddRedItems(new List<uint> { 7 });
            connections.AddGreenItems(new List<uint> { 9, 2, 5 });
            connections.AddAmberItems(new List<uint> { 30 });
            connections.AddGreenItems(new List<uint> { 7 });          // moves from red to green
            connections.AddRedItems(new List<uint> { 5, 41 });        // 5 moves from green to red
            connections.ConnectionMode = DefaultConnectionMode.AmberFirst;

            // The bootstrap has already created groups 1 to 12.
            var group = Get<IGroupSessionInfoProvider>(first).Fetch().Single(g => g.Number == 3);
            group.Name = "Delay towers";
            // The three arguments come back as MasterGain, MasterDelayTime and IsMasterMuted.
            group.SetStripState(-6.5, 12.0, true);
            group.SetMembers(new List<GroupMemberSessionInfo>
            {
                new GroupMemberSessionInfo { DeviceKey = "3544-0001", Channel = 2 },
                new GroupMemberSessionInfo { DeviceKey = "3544-0002", Channel = 0 },
            });

            // Network addresses are plain uints; unlike the green list, they are expected back in
            // the order they were added.
            Get<INetworkConnectionSessionInfoProvider>(first).Fetch().AddNetworksToRedList(new uint[] { 0xC0A80100, 0x0A000000 });

            // No wait for the debounced save: the exit must flush what is still pending.
            Exit(first);

            var second = Start();
            var snapshot = Get<IDeviceConnectionSessionInfoProvider>(second).Fetch().GetSnapshot();
            // The green list comes back sorted (2, 7, 9) even though 9 was added first.
            Assert.Equal(new uint[] { 2, 7, 9 }, snapshot.GreenList);
            Assert.Equal(new uint[] { 30 }, snapshot.AmberList);
            Assert.Equal(new uint[] { 5, 41 }, snapshot.RedList);
            Assert.Equal(DefaultConnectionMode.AmberFirst, snapshot.ConnectionMode);

            var restored = Get<IGroupSessionInfoProvider>(second).Fetch().ToList();
            // All twelve groups survive, and group 4, never changed, keeps its default name.
            Assert.Equal(12, restored.Count);
            var three = restored.Single(g => g.Number == 3);
            Assert.Equal("Delay towers", three.Name);
            Assert.Equal(-6.5, three.MasterGain);
            Assert.Equal(12.0, three.MasterDelayTime);
            Assert.True(three.IsMasterMuted);
            Assert.Equal(new[] { "3544-0001:2", "3544-0002:0" }, three.Members.Select(m => m.DeviceKey + ":" + m.Channel));
            Assert.Equal("Group 4", restored.Single(g => g.Number == 4).Name);

            Assert.Equal(new uint[] { 0xC0A80100, 0x0A000000 }, Get<INetworkConnectionSessionInfoProvider>(second).Fetch().GetNetworkRedList());
            // No exception event was published during either run.
            Assert.True(_errors.Count == 0, Errors());
        }

        [Fact]
        public void First_start_creates_the_database_with_twelve_hidden_groups_and_empty_green_by_default_lists()
        {
            var container = Start();

            // The database file is created on the first start, under this name in the test folder.
            Assert.True(File.Exists(Path.Combine(_dir, "sessions.1.db")));
            var groups = Get<IGroupSessionInfoProvider>(container).Fetch().OrderBy(g => g.Number).ToList();
            Assert.Equal(Enumerable.Range(1, 12), groups.Select(g => g.Number));
            Assert.Equal(Enumerable.Range(1, 12).Select(n => "Group " + n), groups.Select(g => g.Name));
            Assert.All(groups, g => Assert.False(g.IsVisible));
            Assert.All(groups, g => Assert.Equal(-1, g.MixerPosition));
            // groups[2] is group 3, since the list is ordered by Number.
            Assert.Equal(new[] { 20.0, 150.0 }, new[] { groups[2].X, groups[2].Y });
            Assert.Equal(12, groups.Select(g => g.Color).Distinct().Count());

            var snapshot = Get<IDeviceConnectionSessionInfoProvider>(container).Fetch().GetSnapshot();
            Assert.Empty(snapshot.GreenList);
            Assert.Empty(snapshot.AmberList);
            Assert.Empty(snapshot.RedList);
            // A fresh database starts with no device lists and the GreenByDefault mode.
            Assert.Equal(DefaultConnectionMode.GreenByDefault, snapshot.ConnectionMode);
        }

        [Fact]
        public void A_change_is_saved_after_the_debounce_and_reported_with_the_saved_lists()
        {
            var container = Start();
            var provider = Get<IDeviceConnectionSessionInfoProvider>(container);
            var reported = new List<DeviceConnectionSnapshot>();
            // The snapshot is taken when the event fires, and the list is locked because the
            // handler and the polling read share it.
            provider.SessionChanged += (s, info) => { lock (reported) reported.Add(info.GetSnapshot()); };

            var connections = provider.Fetch();
            // Amber {4}, then green {8,4}, moves 4 out of amber, so the saved state is green {4,8}
            // and amber empty.
            connections.AddAmberItems(new List<uint> { 4 });
            connections.AddGreenItems(new List<uint> { 8, 4 });

            // Polls for up to ten seconds until a reported save shows green {4,8}.
            Assert.True(SpinWait.SpinUntil(() => { lock (reported) return reported.Any(r => r.GreenList.SequenceEqual(new uint[] { 4, 8 })); },
                TimeSpan.FromSeconds(10)), "no save within 10 s");
            Assert.Empty(reported.Last().AmberList);

            // Read straight from the database file the Host keeps open: the record is there before any exit.
            var conn = Get<UserCentricConn>(container);
            // Single: there must be exactly one connection document in the collection.
            var stored = conn.Db.GetCollection<DeviceConnectionSessionInfoLiteDb>().FindAll().Single();
            // Sorted before comparing, because only the contents of the stored list are checked,
            // not their order.
            Assert.Equal(new uint[] { 4, 8 }, stored.DeviceGreenList.OrderBy(x => x));
            Assert.Empty(stored.DeviceAmberList);
        }

        [Fact]
        public void Networks_taken_off_the_ignore_list_stay_off_after_a_restart()
        {
            var first = Start();
            var networks = Get<INetworkConnectionSessionInfoProvider>(first).Fetch();
            // Adding 1, 2 and 3 and then removing 2 should leave {1, 3} after the restart.
            networks.AddNetworksToRedList(new uint[] { 1, 2, 3 });
            networks.RemoveNetworksFromRedList(new uint[] { 2 });
            Exit(first);

            var second = Start();
            Assert.Equal(new uint[] { 1, 3 }, Get<INetworkConnectionSessionInfoProvider>(second).Fetch().GetNetworkRedList());
        }

        [Fact]
        public void Networks_ignored_one_after_the_other_all_stay_ignored_after_a_restart()
        {
            var first = Start();
            var provider = Get<INetworkConnectionSessionInfoProvider>(first);
            // Each ignore fetches the list anew (as the network explorer does), well within the save delay.
            provider.Fetch().AddNetworksToRedList(new uint[] { 1 });
            provider.Fetch().AddNetworksToRedList(new uint[] { 2 });
            Exit(first);

            var second = Start();
            // The second fetch and add must not overwrite the first, so both networks persist.
            Assert.Equal(new uint[] { 1, 2 }, Get<INetworkConnectionSessionInfoProvider>(second).Fetch().GetNetworkRedList());
        }

        [Fact]
        public void Group_info_applied_from_a_loaded_session_replaces_the_live_groups_and_is_kept()
        {
            var first = Start();
            var provider = Get<IGroupSessionInfoProvider>(first);
            var live = provider.Fetch().Single(g => g.Number == 1);
            // The group provider also acts as the session file database; the cast throws if it
            // does not.
            var database = (ISessionFileDatabase)provider;

            // The session file holds the groups as documents (as the session reader hands them back).
            var saved = database.GetDatabase();
            Assert.Equal(SessionDatabaseUsage.GroupSessionInfo, saved.Usage);
            // Each group is turned into a BsonDocument through the global mapper, using its
            // runtime type.
            var documents = ((IEnumerable<IGroupSessionInfo>)saved.Data)
                .Select(g => BsonMapper.Global.ToDocument(g.GetType(), g))
                .ToList();
            // documents[0] has to be group 1 for the asserts on live to hold.
            documents[0]["Name"] = "Front fill";
            documents[0]["MasterGain"] = -3.0;

            var applied = 0;
            // ApplyDatabase is expected to raise SessionDataApplied exactly once.
            provider.SessionDataApplied += () => applied++;
            database.ApplyDatabase(documents);

            Assert.Equal(1, applied);
            Assert.Equal("Front fill", live.Name);      // the live object is updated in place
            Assert.Equal(-3.0, live.MasterGain);
            Exit(first);

            var second = Start();
            var restored = Get<IGroupSessionInfoProvider>(second).Fetch().Single(g => g.Number == 1);
            Assert.Equal("Front fill", restored.Name);
            Assert.Equal(-3.0, restored.MasterGain);
        }

        [Fact]
        public void Groups_left_out_of_an_applied_session_are_no_longer_returned()
        {
            var container = Start();
            var provider = Get<IGroupSessionInfoProvider>(container);
            Assert.Equal(12, provider.Fetch().Count());
            var database = (ISessionFileDatabase)provider;
            // Only groups 1 to 3 are kept in the documents to apply.
            var documents = ((IEnumerable<IGroupSessionInfo>)database.GetDatabase().Data)
                .Where(g => g.Number <= 3)
                .Select(g => BsonMapper.Global.ToDocument(g.GetType(), g))
                .ToList();

            database.ApplyDatabase(documents);

            // Applying the three documents drops the other nine groups.
            Assert.Equal(new[] { 1, 2, 3 }, provider.Fetch().Select(g => g.Number).OrderBy(n => n));
        }

        [Fact]
        public void The_user_state_store_fetches_a_name_never_stored_as_an_empty_stream()
        {
            // Uses the Host's full catalog; a name never stored is expected to come back as a
            // zero-length stream, and the container is disposed by the using block.
            using (var container = new CompositionContainer(HostCatalog.Create(), true))
                Assert.Equal(0, container.GetExportedValue<IUserSessionStateProvider>("user.session.isolated.store").Fetch("never.stored." + Guid.NewGuid().ToString("N")).Length);
        }
    }
}
