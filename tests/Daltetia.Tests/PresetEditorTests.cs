/*
 * Checks parts of the preset editor, some through MEF and some built directly. It compares the
 * filter shapes and value ranges that the composed range provider offers with the filters the
 * device-filter provider reports as common. It also covers the output-count choices of the
 * add-preset factory, and how the output channel view model snaps values and signals changes over
 * a small step table. It tests the export command's enablement and default file name as its target
 * and the library's readiness change, and a hide-level policy reached by reflection. Each test
 * builds its own container, view model or command with the fakes declared beside it; the last test
 * alters two static fields of the security principal and restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.Commands;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>J21/J25 (023): the preset editor's channel values, the "add new preset" choices and the export command's target.</summary>
    public class PresetEditorTests
    {
        [Fact]
        public void The_editor_offers_the_filter_shapes_the_shipped_devices_share_each_named_and_ranges_that_are_not_empty()
        {
            // Composes the Host's catalog in thread-safe mode so the range provider and its
            // dependencies resolve as in the program. The aggregator is exported by hand before
            // the first part is fetched.
            using var container = new CompositionContainer(HostCatalog.Create(), true);
            var events = new EventAggregator();
            container.ComposeExportedValue<IEventAggregator>(events);
            var missing = new List<string>();
            // Publisher-thread delivery records each warning while the lookup that raised it is
            // still running. The true argument keeps the lambda strongly referenced, so it cannot
            // be collected before the assertions.
            events.GetEvent<Daltetia.Diagnostics.InsertWarningEvent>().Subscribe(w => missing.Add(w.Details), ThreadOption.PublisherThread, true);
            // limits is what the editor offers; shared is the set of filters that the
            // device-filter provider reports as common.
            var limits = container.GetExportedValue<IPresetConfigRangeProvider>();
            var shared = container.GetExportedValue<IFetchAllDeviceFiltersProvider>().Fetch();
            var strings = container.GetExportedValue<CommonStringsProvider>();

            // Assert.Equal on the projected sequences checks count and order, so the editor must
            // list the common shapes in the provider's order, not merely as the same set.
            Assert.Equal(shared.CommonInputHighPassFilters.Select(f => f.DeviceValue), limits.InputHighPassFilters.Select(f => f.DeviceValue));
            Assert.Equal(shared.CommonXOverHighPassFilters.Select(f => f.DeviceValue), limits.XOverHighPassFilters.Select(f => f.DeviceValue));
            Assert.Equal(shared.CommonXOverLowPassFilters.Select(f => f.DeviceValue), limits.XOverLowPassFilters.Select(f => f.DeviceValue));
            Assert.NotEmpty(limits.XOverLowPassFilters);
            foreach (var filter in limits.InputHighPassFilters.Concat(limits.XOverHighPassFilters).Concat(limits.XOverLowPassFilters))
            {
                // The looked-up texts are discarded; the calls are made only for any warning they
                // publish into missing.
                strings.FetchFilterCaption(filter.Name);
                strings.FetchFilterFullName(filter.Name);
            }
            Assert.Empty(missing);
            // Each range needs a strictly smaller lower bound, so equal bounds fail as well.
            foreach (var range in new[] { limits.BellGainRange, limits.EqFrequencyRange, limits.InputBellWidthRange, limits.InputLowShelfSlopeRange, limits.LowPassXoverFrequencyRange })
                Assert.True(range.Lower < range.Upper);
        }

        [Fact]
        public void Add_new_preset_offers_one_choice_per_output_count_from_one_to_the_maximum()
        {
            // A catalog of this one type shows that the factory composes without any other part.
            using var container = new CompositionContainer(new TypeCatalog(typeof(AddModuleConfigItemFactory)));
            var factory = container.GetExportedValue<AddModuleConfigItemFactory>();

            // With a maximum of 8, the choices carry channel counts 1 to 8 in ascending order; a
            // maximum of 0 yields no choice at all.
            Assert.Equal(Enumerable.Range(1, 8), factory.Create(8).Select(i => i.ChannelCount));
            Assert.Empty(factory.Create(0));
        }

        /// <summary>
        /// Step entry for the snapping table: only Value matters here, and the index and device
        /// value stay zero.
        /// </summary>
        sealed class Step : IQuantisedItem, IQuantisedDoubleValue
        {
            public Step(double value) => Value = value;
            public int Index => 0;
            public short GarsanixValue => 0;
            public double Value { get; }
        }

        /// <summary>
        /// Component stub whose Index is what the view model writes into the config's
        /// ComponentNameIndex.
        /// </summary>
        sealed class Component : IComponentNameInfo
        {
            public int Index { get; set; }
            public string Name => "horn";
        }

        [Fact]
        public void Output_channel_values_snap_to_the_nearest_step_write_through_to_the_config_and_signal_only_real_changes()
        {
            // One table of -2, 0, 2 and 4 serves all four filters, so every value set below lands
            // on one of these steps.
            var steps = new ValueFilterPolicyFactoryProvider().Create(new List<IQuantisedItem> { new Step(-2), new Step(0), new Step(2), new Step(4) });
            var config = new OutputDspConfig { Name = "Low", ComponentNameIndex = 5 };
            var vm = new OutputDspViewModel("evtalin") { Subject = config, GainFilter = steps, DelayTimeFilter = steps, OemGainFilter = steps, OemDelayTimeFilter = steps };
            var state = 0;
            var session = 0;
            vm.StateChanged += (s, e) => state++;
            vm.SessionStateChanged += (s, e) => session++;

            // 1.5 is 0.5 from 2 and 1.5 from 0, so it snaps to 2, is written through to the config
            // and raises StateChanged once.
            vm.Gain = 1.5;
            Assert.Equal((2.0, 2.0, 1), (vm.Gain, config.Gain, state));
            // 2.4 also snaps to 2, the value already held, so no event is raised.
            vm.Gain = 2.4;
            Assert.Equal(1, state);
            // 9 lies beyond the top step, so it snaps to 4, the nearest step.
            vm.Gain = 9;
            Assert.Equal((4.0, 4.0, 2), (vm.Gain, config.Gain, state));

            // -1.2 is 0.8 from -2 and 1.2 from 0, so the delay becomes -2, displayed with an ms
            // suffix and no decimals.
            vm.DelayTime = -1.2;
            Assert.Equal((-2.0, "-2ms"), (config.Delay, vm.DisplayDelayTime));
            // 2.9 is 0.9 from 2 and 1.1 from 4, so the OEM delay snaps down to 2.
            vm.OemDelayTime = 2.9;
            Assert.Equal((2.0, "2ms"), (config.OemDelay, vm.OemDisplayDelayTime));
            // Delay, OEM delay and OEM gain each add one raise, bringing the total to five.
            vm.OemGain = -1.2;
            Assert.Equal((-2.0, 5), (config.OemGain, state));

            vm.IsMuted = true;
            // The repeated mute write adds nothing; the four distinct flag writes take the count
            // from five to nine.
            vm.IsMuted = true;
            vm.Polarity = true;
            vm.IsGainHidden = 1;
            vm.IsBridged = true;
            Assert.Equal((true, true, 1, true, 9), (config.IsMuted, config.Polarity, config.IsGainHidden, config.IsBridged, state));

            // The config already holds this name, so no raise follows.
            vm.Name = "Low";
            Assert.Equal(9, state);
            vm.Name = "Sub";
            Assert.Equal(("Sub", 10), (config.Name, state));

            // Selecting a component copies its Index into the config. Clearing the selection
            // raises StateChanged again but leaves the index at 2.
            vm.SelectedComponentNameInfo = new Component { Index = 2 };
            vm.SelectedComponentNameInfo = null;
            Assert.Equal((2, 12), (config.ComponentNameIndex, state));

            // Selection affects only the session signal: StateChanged stays at 12 and
            // SessionStateChanged rises to 1.
            vm.IsSelected = true;
            Assert.Equal((12, 1), (state, session));
        }

        /// <summary>
        /// Library connection fake whose explicit event accessors let Hooks count the handlers
        /// attached to Ready and NotReady. It never raises either event itself.
        /// </summary>
        sealed class Library : IDriveModulePresetLibraryConnection
        {
            EventHandler _ready, _notReady;
            public int Hooks => (_ready?.GetInvocationList().Length ?? 0) + (_notReady?.GetInvocationList().Length ?? 0);
            public Guid LibraryId => Guid.Empty;
            public string Info => "";
            public string FilePath => "";
            public bool IsReady { get; set; }
            public event EventHandler Ready { add => _ready += value; remove => _ready -= value; }
            public event EventHandler NotReady { add => _notReady += value; remove => _notReady -= value; }
            public void CopyTo(string destFileName) { }
        }

        /// <summary>
        /// Export command with null base dependencies and a no-op Execute, so only enablement, the
        /// library subscription and DefaultFileName are exercised.
        /// </summary>
        sealed class ExportCommand : ExportPresetLibraryCommand
        {
            public ExportCommand() : base(null, null, null, new EventAggregator()) { }
            public override void Execute(object parameter) { }
        }

        [Fact]
        public void Export_is_enabled_for_a_library_or_folder_whose_library_is_ready_and_names_the_file_after_it()
        {
            var library = new Library { IsReady = true };
            var root = new RootFolder { Name = "Main", Provider = library };
            var folder = root.AddFolder("Subs");
            root.AddPreset("Horn", 2, 1);
            var preset = root.SubItems.OfType<DriveModulePresetInfo>().Single();
            var command = new ExportCommand();
            var changes = 0;
            command.CanExecuteChanged += (s, e) => changes++;

            // With no target, the command is disabled and proposes the generic file name.
            Assert.False(command.CanExecute(null));
            Assert.Equal("exported library.lpr", command.DefaultFileName);

            // A root folder is exportable, and the proposed name is built from the folder's name.
            command.Target = root;
            Assert.True(command.CanExecute(null));
            Assert.Equal("Main (exported preset library).lpr", command.DefaultFileName);

            // A subfolder is exportable as well and is named after itself.
            command.Target = folder;
            Assert.True(command.CanExecute(null));
            Assert.Equal("Subs (exported folder preset library).lpr", command.DefaultFileName);

            // A single preset is not an export target, so the command is disabled and falls back
            // to the generic name.
            command.Target = preset;
            Assert.False(command.CanExecute(null));
            Assert.Equal("exported library.lpr", command.DefaultFileName);

            // Readiness is taken from the library when the target is assigned. After that, the
            // command's own IsReady decides; it is set directly here because the fake never raises
            // Ready.
            library.IsReady = false;
            command.Target = root;
            Assert.False(command.CanExecute(null));
            command.IsReady = true;
            command.IsReady = true;
            Assert.True(command.CanExecute(null));
            // The count of five covers the four Target assignments and the two IsReady writes
            // together.
            Assert.Equal(5, changes);

            // Clearing the target disables the command and restores the generic name.
            command.Target = null;
            Assert.False(command.CanExecute(null));
            Assert.Equal("exported library.lpr", command.DefaultFileName);

            command.Target = root;
            // Targeting a folder attaches one handler to each of the library's two events, and
            // Dispose detaches both.
            Assert.Equal(2, library.Hooks);
            command.Dispose();
            Assert.Equal(0, library.Hooks);
        }

        [Fact]
        public void Export_listens_only_to_the_library_of_its_current_target()
        {
            var first = new Library { IsReady = true };
            var second = new Library { IsReady = true };
            var command = new ExportCommand();

            command.Target = new RootFolder { Name = "A", Provider = first };
            command.Target = new RootFolder { Name = "B", Provider = second };
            // Replacing the target detached the first library before attaching to the second, so
            // only the current library holds handlers.
            Assert.Equal((0, 2), (first.Hooks, second.Hooks));

            command.Target = null;
            Assert.Equal((0, 0), (first.Hooks, second.Hooks));
        }

        [Fact]
        public void A_user_above_the_oem_level_sees_own_account_subjects_whose_hide_level_is_at_or_below_theirs()
        {
            // The policy reads the current user's hide level and account id from private static
            // fields, which are set here through reflection.
            var principal = typeof(Daltetia.Security.CurrentUserSecuityPrincipal);
            var hideLevel = principal.GetField("_hideLevel", BindingFlags.NonPublic | BindingFlags.Static);
            var accountId = principal.GetField("_accountId", BindingFlags.NonPublic | BindingFlags.Static);
            var (level, account) = (hideLevel.GetValue(null), accountId.GetValue(null));
            // The policy type is looked up by name in the infrastructure assembly and created with
            // a non-public constructor allowed.
            var policy = Activator.CreateInstance(typeof(ExportPresetLibraryCommand).Assembly.GetType("Daltetia.ModulePreset.Infrastructure.Providers.HideIfAtLeast1SubjectIsHiddenPolicyProvider", true), true);
            bool Parse(string oemId, params int[] hideLevels) => (bool)policy.GetType().GetMethod("Parse").Invoke(policy, new object[] { oemId, hideLevels });
            // The finally block restores both statics because they are process-wide and outlive
            // this test.
            try
            {
                hideLevel.SetValue(null, 3);
                accountId.SetValue(null, "own");

                // With level 3 and account own, hide levels 0, 2 and 3 are all at or below 3, so
                // the subjects are visible. A 4 hides them, and a different account hides them
                // whatever the levels.
                Assert.True(Parse("own", 0, 2, 3));
                Assert.False(Parse("own", 2, 4));
                Assert.False(Parse("other", 0, 2));
            }
            finally
            {
                hideLevel.SetValue(null, level);
                accountId.SetValue(null, account);
            }
        }
    }
}
