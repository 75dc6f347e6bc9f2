/*
 * Tests preset libraries end to end. A shared toggle scenario runs the user and OEM sort commands,
 * and the import task runs against a fake installer and temporary-file provider. Real user library
 * files are composed by MEF from the ModuleConfig, database and diagnostics assemblies, with the
 * folders provider replaced by one rooted in the test folder. Full Host starts, with bootstrap,
 * cover restart and paste, and a published event drives the OEM EQ chart. Each test instance
 * creates its own temporary folder in the constructor and deletes it with its contents in Dispose.
 * Libraries and Host build the two container shapes, and Import and StartAndWait drive the import
 * task, one synchronously and one through Start.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Daltetia.Branding.Providers;
using Daltetia.Database;
using Daltetia.Diagnostics.Providers;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure.Serializeable;
using Daltetia.ModuleConfig;
using Daltetia.ModuleConfig.Providers;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.Security;
using Daltetia.Session;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.Providers;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using Prism.Events;
using Prism.Regions;
using Xunit;
using ImportFactory = Daltetia.UserModulePreset.Features.Module.ViewModel.ImportExternalFileIntoUserLibraryTaskFactory;
using OemSort = Daltetia.OemModulePreset.Features.Module.ViewModel.OemSortLibraryCommand;
using UserSort = Daltetia.UserModulePreset.Features.Module.ViewModel.UserSortLibraryCommand;

namespace Daltetia.Tests
{
    /// <summary>
    /// Preset libraries: the sort commands of the user (017) and OEM (026) library views (J22/J23),
    /// the import of library files into the user library (J24), and the user library files of
    /// Daltetia.ModuleConfig.Providers (J21/J22) composed by MEF as the program does; the library screen's start after a
    /// restart and a pasted preset's slot (J22) in the Host's catalogs; the OEM library's EQ chart (J23).
    /// </summary>
    public class PresetLibraryTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named folder for each instance; xUnit constructs a new instance per test,
        /// so tests never share files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-lib-" + Guid.NewGuid().ToString("N"));

        public PresetLibraryTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// The recursive delete removes libraries, copies and working files together.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        // ---- J22/J23 sort --------------------------------------------------------------------

        /// <summary>Presets b, a; a plain folder z; a device folder d; mixed up.</summary>
        static Folder MixedFolder()
        {
            var folder = new Folder();
            folder.AddPreset("b", 4, 1);
            folder.AddFolder("z");
            folder.AddPreset("a", 4, 2);
            // The device flag separates d from the plain folder z, so the two sort in different
            // groups.
            folder.AddFolder("d").IsDeviceFolder = true;
            return folder;
        }

        static void SortToggles(ICommand command, Action<Folder> setTarget, Func<DevicePresetFolderSortTypeEnum> currentOrder)
        {
            // A folder holding a single preset still reports Unsorted, so a lone item does not
            // count as already ordered.
            var single = new Folder();
            single.AddPreset("a", 4, 1);
            setTarget(single);
            Assert.Equal(DevicePresetFolderSortTypeEnum.Unsorted, currentOrder());

            var folder = MixedFolder();
            setTarget(folder);
            Assert.Equal(DevicePresetFolderSortTypeEnum.Unsorted, currentOrder());

            // An unsorted folder is sorted descending first (the whole order reversed: presets first).
            command.Execute(null);
            Assert.Equal(new[] { "b", "a", "d", "z" }, folder.SubItems.Select(i => i.Name));
            Assert.Equal(DevicePresetFolderSortTypeEnum.NameDescending, currentOrder());

            command.Execute(null);
            // Ascending places plain folders first, then device folders, then presets, each group
            // by name: z, d, a, b. Descending is that list reversed.
            Assert.Equal(new[] { "z", "d", "a", "b" }, folder.SubItems.Select(i => i.Name));
            Assert.Equal(DevicePresetFolderSortTypeEnum.NameAscending, currentOrder());

            // A third run returns to descending, so once sorted the command alternates between the
            // two orders.
            command.Execute(null);
            Assert.Equal(new[] { "b", "a", "d", "z" }, folder.SubItems.Select(i => i.Name));
        }

        [Fact]
        public void User_library_sort_orders_folders_device_folders_and_presets_by_name_and_toggles()
        {
            var command = new UserSort();
            // The same scenario runs against the user command here and the OEM command below. Each
            // receives its target through the lambda and reports its order through
            // GetCurrentSortOrder.
            SortToggles(command, f => command.TargetFolder = f, command.GetCurrentSortOrder);
        }

        [Fact]
        public void Oem_library_sort_orders_folders_device_folders_and_presets_by_name_and_toggles()
        {
            var command = new OemSort();
            SortToggles(command, f => command.TargetFolder = f, command.GetCurrentSortOrder);
        }

        [Fact]
        public void User_and_oem_preset_views_name_a_dante_direct_input_by_its_channel_description()
        {
            // Description and LogicalName differ, so the assertions show which one the view models
            // take as the name.
            var dante = new Daltetia.Data.Providers.DirectDanteInputChannelModel { ChannelNo = 5, Description = "Dante 5", LogicalName = "5", DeviceChannelNo = 4 };
            var module = new DriveModule(null, dante);

            Assert.Equal("Dante 5", new DanteDirectInputChannelViewModel(module).Name);
            Assert.Equal("Dante 5", new Daltetia.OemModulePreset.Features.Module.ViewModel.DanteDirectInputChannelViewModel(module).Name);
        }

        // ---- J24 import ----------------------------------------------------------------------

        sealed class TempFile : ITemporaryFile
        {
            /// <summary>
            /// Temporary file over a given path whose Dispose deletes it, which is why only the
            /// sources remain after an import.
            /// </summary>
            public TempFile(string path) { Info = new FileInfo(path); }
            public string FullName => Info.FullName;
            public FileInfo Info { get; }
            public void Dispose() => File.Delete(FullName);
        }

        sealed class TempFiles : ITemporaryFilesProvider
        {
            readonly string _dir;
            public TempFiles(string dir) { _dir = dir; }
            /// <summary>
            /// Working copies get unique .tmp names inside the test folder, so a test can count
            /// what is left there.
            /// </summary>
            public ITemporaryFile Create() => new TempFile(Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".tmp"));
            public void Dispose() { }
        }

        sealed class Library : IUserDriveModulePresetLibraryProvider
        {
            /// <summary>
            /// Provider returned for a successful install: its tree has only a root named
            /// installed, and FetchById throws NotSupportedException.
            /// </summary>
            public RootFolder FetchFolderTree() => new RootFolder { Name = "installed" };
            public IDriveModuleLibraryPreset FetchById(int id) => throw new NotSupportedException();
        }

        sealed class Outcome : IInstallUserLibraryResult
        {
            /// <summary>
            /// Install result pairing the outcome with a provider for the installed library;
            /// Provider stays null on failure.
            /// </summary>
            public InstallLibraryResult Result { get; set; }
            public IUserDriveModulePresetLibraryProvider Provider { get; set; }
        }

        /// <summary>Installs a copy whose source file is named "ok..."; fails the others.</summary>
        sealed class Installer : IInstallUserDriveModulePresetLibraryProvider
        {
            /// <summary>
            /// Hook run after each read; the cancellation test uses it to cancel the token once the
            /// first file has been handed over.
            /// </summary>
            public Action AfterInstall = () => { };
            public readonly List<string> Contents = new List<string>();

            public IInstallUserLibraryResult Execute(string filename, CancellationToken token)
            {
                // Reads the file the task passes in and records its text in call order, so the
                // tests can see which files were actually processed.
                var content = File.ReadAllText(filename);
                Contents.Add(content);
                AfterInstall();
                return content.StartsWith("ok")
                    ? new Outcome { Result = InstallLibraryResult.Installed, Provider = new Library() }
                    : new Outcome { Result = InstallLibraryResult.Failed };
            }
        }

        FileInfo Source(string content)
        {
            // The file's text equals its name, so the installer's ok check follows the file name:
            // ok1 installs and bad fails.
            var path = Path.Combine(_dir, content + ".lpr");
            File.WriteAllText(path, content);
            return new FileInfo(path);
        }

        (List<(string, InstallLibraryResult)> outcomes, List<string> calls, int installedEvents) Import(Installer installer, CancellationTokenSource cancel, params string[] files)
        {
            // Each import gets a fresh aggregator, so event counts never carry over between tests.
            var events = new EventAggregator();
            var outcomes = new List<(string, InstallLibraryResult)>();
            var calls = new List<string>();
            var installedEvents = 0;
            // Each outcome is recorded as source file name and result; the true argument keeps the
            // lambdas strongly referenced.
            events.GetEvent<PresetLibraryInstallationOutcomeEvent>().Subscribe(o => outcomes.Add((o.Source.Name, o.Outcome)), true);
            events.GetEvent<UserLibraryInstalledEvent>().Subscribe(l => installedEvents++, true);

            // Only the installer export factory, the temporary files provider and the aggregator
            // are supplied, so the path taken here must run with the other dependencies null.
            var factory = new ImportFactory(null, new ExportFactory<IInstallUserDriveModulePresetLibraryProvider>(() => Tuple.Create<IInstallUserDriveModulePresetLibraryProvider, Action>(installer, () => { })),
                null, null, null, null, new TempFiles(_dir), null, null, events);
            // The cast to the concrete task type gives access to ProcessQueue and the
            // InstalledFirstItem event.
            var task = (ImportFactory.ImportExternalFileIntoUserLibraryTask)factory.Create(files.Select(Source));
            task.ProgressChanged = p => { };
            task.ProgressMessageChanged = m => { };
            // The end callbacks and the first-install event append to calls, whose order the tests
            // compare.
            task.Completed = () => calls.Add("completed");
            task.Cancelled = () => calls.Add("cancelled");
            task.InstalledFirstItem += (s, e) => calls.Add("first installed");

            // ProcessQueue runs on the test thread and returns when the queue is done, so the
            // collected lists are final when returned.
            task.ProcessQueue(cancel.Token);
            return (outcomes, calls, installedEvents);
        }

        [Fact]
        public void Import_reports_one_outcome_per_file_and_announces_the_first_installed_library_once()
        {
            var installer = new Installer();
            var (outcomes, calls, installedEvents) = Import(installer, new CancellationTokenSource(), "bad", "ok1", "ok2");

            Assert.Equal(new[] { "bad", "ok1", "ok2" }, installer.Contents);
            Assert.Equal(new[] { ("bad.lpr", InstallLibraryResult.Failed), ("ok1.lpr", InstallLibraryResult.Installed), ("ok2.lpr", InstallLibraryResult.Installed) }, outcomes);
            // Two successful installs raise InstalledFirstItem only once but the user-library
            // event twice, once per installed file.
            Assert.Equal(new[] { "first installed", "completed" }, calls);
            Assert.Equal(2, installedEvents);
            Assert.Equal(3, Directory.GetFiles(_dir).Length); // the working copies are gone
        }

        [Fact]
        public void Cancelled_import_marks_the_files_not_yet_started_as_canceled()
        {
            var cancel = new CancellationTokenSource();
            // Cancelling inside the first install means ok2 and ok3 are never read. They are
            // reported Canceled, and the task ends through Cancelled instead of Completed.
            var installer = new Installer { AfterInstall = cancel.Cancel };
            var (outcomes, calls, _) = Import(installer, cancel, "ok1", "ok2", "ok3");

            Assert.Equal(new[] { "ok1" }, installer.Contents);
            Assert.Equal(new[] { ("ok1.lpr", InstallLibraryResult.Installed), ("ok2.lpr", InstallLibraryResult.Canceled), ("ok3.lpr", InstallLibraryResult.Canceled) }, outcomes);
            Assert.Equal(new[] { "first installed", "cancelled" }, calls);
        }

        /// <summary>
        /// Starts the task as the background tasks queue does and waits up to 10 s for the call that ends it; null when none
        /// comes. A task with no result view to show ends as cancelled, as the queue's Failed needs one.
        /// </summary>
        string StartAndWait(CancellationToken token, params FileInfo[] files)
        {
            var factory = new ImportFactory(null, new ExportFactory<IInstallUserDriveModulePresetLibraryProvider>(() => Tuple.Create<IInstallUserDriveModulePresetLibraryProvider, Action>(new Installer(), () => { })),
                null, null, null, null, new TempFiles(_dir), null, null, new EventAggregator());
            var task = factory.Create(files);
            string end = null;
            var ended = new ManualResetEventSlim();
            task.ProgressChanged = p => { };
            task.ProgressMessageChanged = m => { };
            // Each end callback records which end it was and releases the wait.
            task.Completed = () => { end = "completed"; ended.Set(); };
            task.Cancelled = () => { end = "cancelled"; ended.Set(); };
            task.Failed = () => { end = "failed"; ended.Set(); };
            // Unlike ProcessQueue, Start returns before the work ends, so the test blocks on the
            // event that the firing callback sets.
            task.Start(token);
            // The wait's result is ignored because a timeout leaves end null, which then fails the
            // caller's equality check.
            ended.Wait(TimeSpan.FromSeconds(10));
            return end;
        }

        [Fact]
        public void Import_cancelled_before_its_task_runs_still_ends_as_cancelled()
        {
            var cancel = new CancellationTokenSource();
            // The token is cancelled before Start, so the task has to call Cancelled even though
            // it never processes a file.
            cancel.Cancel();
            Assert.Equal("cancelled", StartAndWait(cancel.Token, Source("ok1")));
        }

        [Fact]
        public void Import_of_a_file_removed_after_it_was_queued_ends_instead_of_leaving_the_queue_waiting()
        {
            var removed = Source("ok1");
            // The FileInfo still names a path that no longer exists when the task starts.
            File.Delete(removed.FullName);
            Assert.Equal("cancelled", StartAndWait(CancellationToken.None, removed));
        }

        // ---- J21/J22 user library files ------------------------------------------------------

        [Export(typeof(IDriveModuleLibraryFoldersProvider))]
        public sealed class TestFolders : IDriveModuleLibraryFoldersProvider
        {
            /// <summary>
            /// Filled from the value exported under this contract name, which is the test folder.
            /// </summary>
            [Import("test.library.root")] public string Root { get; set; }

            /// <summary>
            /// Reuses the program's folders provider with user and common subfolders under that
            /// root.
            /// </summary>
            public IReadOnlyCollection<IDriveModuleLibraryFolderInfo> Create() =>
                new DriveModuleLibraryFoldersProvider(Path.Combine(Root, "user"), Path.Combine(Root, "common")).Create();
        }

        CompositionContainer Libraries()
        {
            var moduleConfig = typeof(DriveModuleLibraryFoldersProvider).Assembly;
            // Takes the ModuleConfig assembly without any part whose definition text contains
            // DriveModuleLibraryFoldersProvider, so TestFolders supplies the library folders. The
            // database and diagnostics assemblies, a branding provider loaded by name, and the
            // naming and brand parts complete the graph.
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(moduleConfig).Filter(d => !d.ToString().Contains("DriveModuleLibraryFoldersProvider")),
                new AssemblyCatalog(typeof(ISecureLiteDatabaseProvider).Assembly),
                new AssemblyCatalog(typeof(LogDbFactory).Assembly),
                new TypeCatalog(
                    typeof(OemInfo).Assembly.GetType("Daltetia.Branding.Providers.OemBrandingInfoProvider", true),
                    typeof(ObjectNamingStrategyProvider), typeof(FileNamingStrategyProvider),
                    typeof(AllAuthorisedBrandInfoCollection), typeof(TestFolders))), true);
            // Exported directly so that imports of these contracts resolve to the test's own
            // instances and folder.
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            container.ComposeExportedValue<ITemporaryFilesProvider>(new TempFiles(_dir));
            container.ComposeExportedValue("test.library.root", _dir);
            return container;
        }

        static NewDriveModuleLibraryPreset Preset(string name)
        {
            // Local builders for shelves and bells; the bells' frequencies, 1000 upward by index,
            // tell them apart.
            ShelfEqPoint Shelf(int id) => new ShelfEqPoint { Id = id, Frequency = 100, Slope = 6, Gain = -2 };
            BellEqConfigPointConfig Bell(int i) => new BellEqConfigPointConfig { Index = i, Frequency = 1000 + i, Width = 1, Gain = 3 };
            // A preset with input and output EQ, FIR and crossover sections filled, so reading it
            // back after reopening covers the nested data.
            return new NewDriveModuleLibraryPreset
            {
                Name = name,
                SlotNumber = 1,
                Authorisation = new AuthorisationInfo(),
                InputChannel = new InputDspConfig
                {
                    Name = "in",
                    Gain = -6.5,
                    Delay = 1.25,
                    Eq = new InputDspEqConfig
                    {
                        LowShelfs = new Collection<ShelfEqPoint> { Shelf(0), Shelf(1) },
                        Bells = new Collection<BellEqConfigPointConfig>(Enumerable.Range(0, 6).Select(Bell).ToList()),
                        FirHighShelf = new InputFirEqPoint { Frequency = 8000, Gain = 1 },
                        HighPass = new InputHighPassEqPointConfig { Frequency = 30 },
                    },
                },
                OutputChannels = new Collection<OutputDspConfig>
                {
                    new OutputDspConfig
                    {
                        ChannelNo = 1,
                        Name = "woofer",
                        Gain = 2.5,
                        Eq = new OutputDspEqConfig
                        {
                            LowShelfs = new Collection<ShelfEqPoint> { Shelf(0) },
                            BellEqPoints = new Collection<BellEqConfigPointConfig> { Bell(0) },
                            HighShelfsPoints = new Collection<ShelfEqPoint> { Shelf(1) },
                            OutputFirPoints = new Collection<OutputFirEqPoint> { new OutputFirEqPoint { Index = 0, Taps = new byte[] { 1, 2, 3 } } },
                        },
                        XOver = new OutputDspXOverConfig
                        {
                            HighPass = new XOverPassConfig { Frequency = 80, FilterShape = 2 },
                            LowPass = new XOverPassConfig { Frequency = 2000, FilterShape = 3 },
                        },
                    },
                },
            };
        }

        [Fact]
        public void Created_user_library_keeps_its_folder_and_preset_after_reopening_and_installs_from_a_copy()
        {
            using (var container = Libraries())
            {
                // Create returns an open library whose root carries the given name.
                var library = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>().Create("My library");
                var root = library.FetchFolderTree();
                Assert.Equal("My library", root.Name);

                var folder = root.AddFolder("Subs");
                // Insert stores the preset and returns it with its assigned Id, and the folder
                // entry refers to it by that Id.
                var stored = ((IDriveModulePresetLibraryAmendable)library).Insert(Preset("Sub 18"));
                folder.AddPreset("Sub 18", 1, stored.Id, 1);
                ((IDriveModulePresetLibraryAmendable)library).Update(root);
                // After Update has written the edited tree, the path is read before disposing so
                // the same file can be reopened.
                var path = ((IDriveModulePresetLibraryConnection)library).FilePath;
                library.DisposeOf();

                // Reopening goes through the connection factory, as opening a library file from
                // disk would.
                Assert.True(container.GetExportedValue<IDriveModulePresetLibraryConnectionFactoryProvider>().TryOpen(path, out var reopened));
                var reader = (IUserDriveModulePresetLibraryProvider)reopened;
                var info = (DriveModulePresetInfo)reader.FetchFolderTree().SubItems.OfType<Folder>().Single(f => f.Name == "Subs").SubItems.Single();
                Assert.Equal(("Sub 18", stored.Id), (info.Name, info.Id));
                var preset = reader.FetchById(stored.Id);
                // The gain, delay and six bells show that the nested input channel survived
                // storage.
                Assert.Equal((-6.5, 1.25, 6), (preset.InputChannel.Gain, preset.InputChannel.Delay, preset.InputChannel.Eq.Bells.Count));
                Assert.Equal(("woofer", 2.5, 2000.0), (preset.OutputChannels.Single().Name, preset.OutputChannels.Single().Gain, preset.OutputChannels.Single().XOver.LowPass.Frequency));
                // The copy is installed rather than the original file. The installed library keeps
                // the preset's Id but lives at a path other than the original's.
                var copy = Path.Combine(_dir, "shared.lpr");
                ((IDriveModulePresetLibraryConnection)reopened).CopyTo(copy);
                reopened.DisposeOf();

                var installed = container.GetExportedValue<IInstallUserDriveModulePresetLibraryProvider>().Execute(copy, CancellationToken.None);
                Assert.Equal(InstallLibraryResult.Installed, installed.Result);
                Assert.Equal(stored.Id, installed.Provider.FetchById(stored.Id).Id);
                Assert.NotEqual(path, ((IDriveModulePresetLibraryConnection)installed.Provider).FilePath);
                installed.Provider.DisposeOf();
            }
        }

        [Fact]
        public void User_library_whose_copy_fails_stays_ready_and_readable()
        {
            using (var container = Libraries())
            {
                var library = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>().Create("My library");
                var stored = ((IDriveModulePresetLibraryAmendable)library).Insert(Preset("Sub 18"));
                var connection = (IDriveModulePresetLibraryConnection)library;

                // The missing folder makes CopyTo throw; ThrowsAny accepts any IOException
                // subtype.
                Assert.ThrowsAny<IOException>(() => connection.CopyTo(Path.Combine(_dir, "no such folder", "copy.lpr")));

                // After the failed copy, the connection must still report ready and serve the
                // stored preset.
                Assert.True(connection.IsReady);
                Assert.Equal(stored.Id, library.FetchById(stored.Id).Id);
                library.DisposeOf();
            }
        }

        [Fact]
        public void Timed_save_of_a_draft_the_guard_refuses_does_not_throw_on_the_timer_thread()
        {
            using (var container = Libraries())
            {
                var library = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>().Create("My library");
                // No account id, as a new preset after the first of its output count gets.
                var stored = ((IDriveModulePresetLibraryAmendable)library).Insert(Preset("Sub 18"));
                // Item1 of the pair is the draft provider. The cast below reaches ProvisionalSave,
                // and Record.Exception returns null only when that call lets no exception escape.
                var draft = ((IProvisionalPresetRepositoryProvider)library).FetchProviders(stored.Id).Item1;

                // What the autosave timer runs a second after Store.
                Assert.Null(Record.Exception(() => ((UserProvisionalDriveModuleLibraryPresetRecoveryProvider)draft).ProvisionalSave(null)));
                draft.DisposeOf();
                library.DisposeOf();
            }
        }

        /// <summary>
        /// One start of the program: the Host's catalogs and session bootstrap, with the library and session folders in the
        /// test's folder. Parts whose imports need WPF are not rejected silently, so that those which Mono can run still compose.
        /// </summary>
        CompositionContainer Host()
        {
            // HostCatalog.Create is passed the full names of the folders provider and the session
            // database info. TestFolders and the session folder part fill those roles from the
            // test folder, and the container is thread-safe.
            var container = new CompositionContainer(new AggregateCatalog(
                HostCatalog.Create(typeof(DriveModuleLibraryFoldersProvider).FullName, typeof(Daltetia.Session.Providers.SessionDatabaseInfo).FullName),
                new TypeCatalog(typeof(TestFolders), typeof(SessionStateTests.SessionFolderPart))),
                CompositionOptions.DisableSilentRejection | CompositionOptions.IsThreadSafe);
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            container.ComposeExportedValue<IRegionManager>(new RegionManager());
            container.ComposeExportedValue("test.library.root", _dir);
            // The library root and the session folder contract both resolve to the same test
            // folder.
            container.ComposeExportedValue(SessionStateTests.FolderContract, _dir);
            // The bootstrap runs before the container is returned, as it would at program start.
            container.GetExportedValue<IBootstrapProvider>().Execute();
            return container;
        }

        [Fact]
        public void User_library_created_before_a_restart_is_listed_when_the_library_screen_starts_after_it()
        {
            // The first start creates Kept and disposes both the library and the container, so the
            // second start can only find it on disk.
            using (var before = Host())
                before.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>().Create("Kept").DisposeOf();

            using (var after = Host())
            {
                var libraries = after.GetExportedValue<IDiscoveredPresetLibraries>();
                // Straight after composition nothing is listed yet; the libraries appear once the
                // start command has run.
                Assert.Empty(libraries.UserLibraries);
                // With a library the screen goes on to the library views; their first level needs WPF, which Mono lacks
                // (without one it would show the no-libraries screen, which navigates quietly).
                var shown = Record.Exception(() => after.GetExportedValue<BootStrapViewModel>().StartCommand.Execute(null));
                Assert.Equal(new[] { "Kept" }, libraries.UserLibraries.Select(l => l.FetchFolderTree().Name));
                Assert.Contains(typeof(AllLibrariesViewModel).FullName, shown?.Message ?? "");
            }
        }

        [Fact]
        public void Preset_pasted_from_another_library_is_listed_under_the_slot_it_is_stored_in()
        {
            using (var container = Host())
            {
                var create = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>();
                var source = create.Create("Source");
                var stored = ((IDriveModulePresetLibraryAmendable)source).Insert(Preset("Sub 18"));
                var target = create.Create("Target").FetchFolderTree();
                // Top is stored in the target's own library and listed under slot 1, the same slot
                // that Preset gives Sub 18 in the source.
                target.AddPreset("Top", 1, ((IDriveModulePresetLibraryAmendable)target.Provider).Insert(Preset("Top")).Id, 1);

                // The copy provider's drop metadata needs WPF, so MEF under Mono cannot hand it to the paste command: joined here as MEF would.
                var naming = container.GetExportedValue<ObjectNamingStrategyProvider>();
                // Each export factory returns an already built part with a no-op release, so the
                // copier and the paste command are wired by hand.
                var copier = new CopyPresetToFolderDropProvider(new ExportFactory<ObjectNamingStrategyProvider>(() => Tuple.Create<ObjectNamingStrategyProvider, Action>(naming, () => { })));
                var paste = new PasteRepositoryCommand(null, null, new ExportFactory<CopyPresetToFolderDropProvider>(() => Tuple.Create<CopyPresetToFolderDropProvider, Action>(copier, () => { })),
                    null, null, container.GetExportedValue<IDiscoveredPresetLibraries>(), container.GetExportedValue<IEventAggregator>(), null) { Target = target };
                // The copy source names the preset by its Id and the source library by its file
                // path.
                paste.Paste(new PresetCopySource { Name = "Sub 18", Id = stored.Id, Location = ((IDriveModulePresetLibraryConnection)source).FilePath }, -1);

                // Slot 1 is taken, so the copy is stored under slot 2, and the folder lists it there.
                Assert.Equal(new[] { ("Top", 1), ("Sub 18", 2) }, target.SubItems.OfType<DriveModulePresetInfo>().Select(p => (p.Name, p.SlotNumber)));
            }
        }

        [Fact]
        public void Oem_library_is_not_created_for_a_user_who_is_not_an_oem()
        {
            using (var container = Libraries())
            {
                // Precondition: the test's current user is not an OEM, which is what makes the
                // refusal below meaningful.
                Assert.NotEqual(AuthorisedUserType.Oem, CurrentUserSecuityPrincipal.UserType);
                // The project's own UnauthorizedAccessException is expected, not the System one,
                // and the refusal leaves no file anywhere under the test folder.
                Assert.Throws<Daltetia.ModuleConfig.UnauthorizedAccessException>(() => container.GetExportedValue<ICreateMasterDriveModulePresetLibraryProvider>().Create("OEM"));
                Assert.Empty(Directory.GetFiles(_dir, "*", SearchOption.AllDirectories));
            }
        }

        /// <summary>The explorer with nothing selected, the only state in which the OEM library shows a preset's channels.</summary>
        sealed class NothingSelected : IDeviceModuleSelectionState
        {
            public List<Daltetia.IO.IDevice> SelectedDevices { get; } = new List<Daltetia.IO.IDevice>();
            public List<DriveModule> SelectedModules { get; } = new List<DriveModule>();
            /// <summary>
            /// Never raised, so the selection stays empty for the whole test.
            /// </summary>
            public event EventHandler<IDeviceModuleSelectionState> SelectionChanged;
            public SelectionMode CurrentSelectionMode => SelectionMode.None;
        }

        [Fact]
        public void Oem_eq_chart_asked_for_from_the_all_channels_view_is_shown()
        {
            var events = new EventAggregator();
            // The chart view model shares one aggregator with the pinned-memory state and sees an
            // empty selection.
            var eq = new Daltetia.OemModulePreset.Features.Module.ViewModel.SelectedEqViewModel(events, new NothingSelected(),
                new Daltetia.OemModulePreset.Features.Module.Providers.PinnedDeviceMemoryState(events));
            var input = new Daltetia.ModulePreset.Infrastructure.ViewModel.InputDspViewModel("oem");
            // The channel gets an Eq chart entry before the event is published.
            input.Charts[Daltetia.Tune.Charting.ChartTypes.Eq] = new Daltetia.ModulePreset.Infrastructure.ViewModel.Chart();

            // What the all-channels view's EQ button publishes.
            events.GetEvent<Daltetia.OemModulePreset.Features.Module.Events.ShowInputChannelEqEvent>().Publish(input);

            // Its subscriber runs on the aggregator's UI context.
            Assert.True(SpinWait.SpinUntil(() => eq.IsVisible, 5000), "the chart stayed hidden");
            // The channel shown is the very instance that was published.
            Assert.Same(input, eq.Channel);
        }
    }
}
