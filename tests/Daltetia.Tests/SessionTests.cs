/*
 * Checks the static session display settings against a fake preferences store. Each test loads the
 * settings from the fake, then checks three things: the values the settings expose, the property
 * names announced through StaticPropertyChanged, and the writes the fake records. The settings are
 * static and shared across tests, so each test sets up the state it checks rather than relying on
 * earlier tests. Announced subscribes a recorder only for the duration of one action, so each test
 * sees only the announcements its own calls caused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Daltetia.Session;
using Xunit;
using SortType = Daltetia.Session.CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.Session: the session's display settings, loaded from and saved to the user's stored preferences.</summary>
    public class SessionTests
    {
        /// <summary>The stored preferences: hands out its values and records what is written back.</summary>
        sealed class StoredPreferences : ICurrentSessionDisplayUnitsInfoProvider, ICurrentSessionDisplayUnitsInfo
        {
            /// <summary>
            /// Every setter appends "Name value" here in call order, so tests can check both what
            /// was saved and that loading or reloading saved nothing.
            /// </summary>
            public readonly List<string> Writes = new List<string>();

            public double AmbientTemprature { get; set; }
            public DelayDisplayUnits DelayDisplayUnits { get; set; }
            public BandwidthDisplayUnits BandwidthDisplayUnits { get; set; }
            public SortType CurrentSortOrder { get; set; }
            /// <summary>
            /// Both scale values default to 1.0, so a store built without them loads a neutral
            /// scale.
            /// </summary>
            public double UIScaleRatio { get; set; } = 1.0;
            public double UIScalePercent { get; set; } = 1.0;

            /// <summary>
            /// Fetching always succeeds and hands back this same object, so values a test changes
            /// after Init are what the next reload reads.
            /// </summary>
            public bool TryFetch(out ICurrentSessionDisplayUnitsInfo info) { info = this; return true; }
            public ICurrentSessionDisplayUnitsInfo Create() => this;
            public event EventHandler SessionInformationChanged;
            /// <summary>
            /// The test chooses the sender, which lets it show that only a change raised by the
            /// store itself triggers a reload.
            /// </summary>
            public void RaiseChanged(object sender) => SessionInformationChanged?.Invoke(sender, EventArgs.Empty);

            /// <summary>
            /// The backing property is updated before the write is recorded, so a listener on the
            /// announcement can read the stored value and tell whether saving came first.
            /// </summary>
            public void SetAmbientTemp(double v) { AmbientTemprature = v; Writes.Add("AmbientTemp " + v); }
            public void SetDelayDisplayUnits(DelayDisplayUnits v) { DelayDisplayUnits = v; Writes.Add("DelayDisplayUnits " + v); }
            public void SetBandwidthDisplayUnits(BandwidthDisplayUnits v) { BandwidthDisplayUnits = v; Writes.Add("BandwidthDisplayUnits " + v); }
            public void SetCurrentSortOrder(SortType v) { CurrentSortOrder = v; Writes.Add("CurrentSortOrder " + v); }
            public void SetUIScaleRatio(double v) { UIScaleRatio = v; Writes.Add("UIScaleRatio " + v); }
            public void SetUIScalePercent(double v) { UIScalePercent = v; Writes.Add("UIScalePercent " + v); }
            /// <summary>
            /// The tune-view setters only record the call; they have no property to read back.
            /// </summary>
            public void SetTuneViewCellSplit(double v) => Writes.Add("TuneViewCellSplit " + v);
            public void SetTuneViewCellMargin(double v) => Writes.Add("TuneViewCellMargin " + v);
            public void SetTuneViewCellSize(double v) => Writes.Add("TuneViewCellSize " + v);
            public void SetTuneViewGridCellWidth(double v) => Writes.Add("TuneViewGridCellWidth " + v);
            public void SetTuneViewGridCellHeight(double v) => Writes.Add("TuneViewGridCellHeight " + v);
            public void SetTuneViewGridLineThickness(double v) => Writes.Add("TuneViewGridLineThickness " + v);
        }

        /// <summary>Runs the action while recording the StaticPropertyChanged names (tests in this class run one at a time).</summary>
        static List<string> Announced(Action action, Action<string> onEach = null)
        {
            var names = new List<string>();
            // The handler calls onEach at the moment each name is announced, which lets a test
            // sample other state as it was at that instant.
            EventHandler<PropertyChangedEventArgs> handler = (s, e) => { names.Add(e.PropertyName); onEach?.Invoke(e.PropertyName); };
            // StaticPropertyChanged is static, so the handler is removed in finally; otherwise it
            // would keep recording into later tests, even when the action throws.
            CurrentSessionConfiguration.StaticPropertyChanged += handler;
            try { action(); }
            finally { CurrentSessionConfiguration.StaticPropertyChanged -= handler; }
            return names;
        }

        [Fact]
        public void Init_loads_the_stored_values_floors_the_scale_and_resets_the_flyout_flag()
        {
            // A ratio of 0 and a percent of 0.2 are both below the floors Init applies, so the
            // assertions below show the clamping.
            var stored = new StoredPreferences
            {
                AmbientTemprature = 21.5,
                DelayDisplayUnits = DelayDisplayUnits.Imperial,
                BandwidthDisplayUnits = BandwidthDisplayUnits.Q,
                CurrentSortOrder = SortType.IpAscending,
                UIScaleRatio = 0,
                UIScalePercent = 0.2,
            };
            // The flag is set beforehand so the test can show that Init clears it.
            CurrentSessionConfiguration.SetShowOutputFlyoutOnException(true);

            var names = Announced(() => CurrentSessionConfiguration.Init(stored));

            Assert.Equal(21.5, CurrentSessionConfiguration.AmbientTemperature);
            Assert.Equal(DelayDisplayUnits.Imperial, CurrentSessionConfiguration.DelayDisplayUnits);
            Assert.Equal(BandwidthDisplayUnits.Q, CurrentSessionConfiguration.BandwidthDisplayUnits);
            Assert.Equal(SortType.IpAscending, CurrentSessionConfiguration.CurrentSortOrder);
            // The stored ratio 0 is raised to 0.1, and the stored percent 0.2 is raised to 0.5 on
            // the next line.
            Assert.Equal(0.1, CurrentSessionConfiguration.UIScaleRatio);
            Assert.Equal(0.5, CurrentSessionConfiguration.UIScalePercent);
            // The expected result is 0.1, not the product 0.1 × 0.5 = 0.05.
            Assert.Equal(0.1, CurrentSessionConfiguration.CalculatedUIScale());
            Assert.False(CurrentSessionConfiguration.ShowOutputFlyoutOnException);
            // Clamping the loaded values does not write them back to the store.
            Assert.Empty(stored.Writes);
            // The announcement order is checked exactly: one name per loaded value, in load order.
            Assert.Equal(new[] { "AmbientTemperature", "DelayDisplayUnits", "BandwidthDisplayUnits", "CurrentSortOrder", "UIScaleRatio", "UIScalePercent" }, names);
        }

        [Fact]
        public void Stored_preferences_changing_reloads_the_values_but_other_senders_are_ignored()
        {
            var stored = new StoredPreferences { AmbientTemprature = 10 };
            CurrentSessionConfiguration.Init(stored);
            // These changes reach the settings only when the store raises its change event.
            stored.AmbientTemprature = 35;
            stored.UIScaleRatio = 1.2;
            stored.UIScalePercent = 1.25;

            // A change raised by any other sender announces nothing, and the old temperature of 10
            // stays.
            Assert.Empty(Announced(() => stored.RaiseChanged(new object())));
            Assert.Equal(10, CurrentSessionConfiguration.AmbientTemperature);

            // The flag is set again so the test can show that a reload also clears it.
            CurrentSessionConfiguration.SetShowOutputFlyoutOnException(true);
            var names = Announced(() => stored.RaiseChanged(stored));

            Assert.Equal(35, CurrentSessionConfiguration.AmbientTemperature);
            // The ratio 1.2 and percent 1.25 give 1.2 × 1.25 = 1.5, compared to 10 decimal places
            // because the product is floating-point.
            Assert.Equal(1.5, CurrentSessionConfiguration.CalculatedUIScale(), 10);
            Assert.False(CurrentSessionConfiguration.ShowOutputFlyoutOnException);
            Assert.Contains("AmbientTemperature", names);
            Assert.Empty(stored.Writes);
        }

        [Fact]
        public void Setter_saves_before_announcing_and_an_unchanged_value_does_neither()
        {
            var stored = new StoredPreferences { AmbientTemprature = 20 };
            CurrentSessionConfiguration.Init(stored);
            var savedWhenAnnounced = new List<double>();

            var names = Announced(() =>
            {
                CurrentSessionConfiguration.SetAmbientTemperature(30);
                // The second call passes the value the first call already set.
                CurrentSessionConfiguration.SetAmbientTemperature(30);
            }, _ => savedWhenAnnounced.Add(stored.AmbientTemprature));

            // The repeated value produces no second announcement.
            Assert.Equal(new[] { "AmbientTemperature" }, names);
            // The store already held 30 when the single announcement fired, so the value is saved
            // before it is announced.
            Assert.Equal(new[] { 30.0 }, savedWhenAnnounced);
            Assert.Equal(new[] { "AmbientTemp 30" }, stored.Writes);
        }

        /// <summary>
        /// NameAscending steps to NameDescending; RackDescending is the last order and wraps to
        /// Unsorted.
        /// </summary>
        [Theory]
        [InlineData(SortType.NameAscending, SortType.NameDescending)]
        [InlineData(SortType.RackDescending, SortType.Unsorted)]
        public void StepSortAlgorithm_moves_to_the_next_order_wrapping_at_the_end_and_saves_it(SortType start, SortType expected)
        {
            var stored = new StoredPreferences { CurrentSortOrder = start };
            CurrentSessionConfiguration.Init(stored);

            var names = Announced(CurrentSessionConfiguration.StepSortAlgorithm);

            Assert.Equal(expected, CurrentSessionConfiguration.CurrentSortOrder);
            // The recorded write holds the enum's name, since it is joined into the string by
            // concatenation.
            Assert.Equal(new[] { "CurrentSortOrder " + expected }, stored.Writes);
            Assert.Equal(new[] { "CurrentSortOrder" }, names);
        }

        [Theory]
        [InlineData(Pane.All)]
        [InlineData(Pane.Input)]
        public void Choosing_the_all_or_input_pane_resets_the_output_channel(Pane pane)
        {
            // LastSelectedPresetChannel is reached through the static settings, so no Init is
            // needed to use it.
            var selection = CurrentSessionConfiguration.LastSelectedPresetChannel;
            // An output channel is chosen first so that the reset to 0 is visible.
            selection.SetOutputSelected(3);

            if (pane == Pane.All) selection.SetAllSelected();
            else selection.SetInputSelected();

            Assert.Equal(pane, selection.SelectedPane);
            Assert.Equal(0, selection.SelectedOutputChannel);
        }
    }
}
