/*
 * Checks that a library preset is validated and applied to a drive module by whichever policy the
 * configurator picks for the device model. The constructor builds a MEF container from exactly six
 * policy types, the configurator (loaded by name through reflection) and an all-pass filter
 * provider. Configure fetches a configurator from that container and invokes its `Validate` or
 * `Apply` method by reflection. The helpers build a stub preset and stub outputs that hold every
 * entity a policy may write, plus channel configs with fixed values. The tests compare validation
 * warnings per model, the values written per model, and how a Dante direct input is named.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Daltetia.Data;
using Daltetia.Data.Providers;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Explorer.Module.Policies;
using Xunit;
using Texts = Daltetia.ModulePreset.Explorer.Module.Properties.Resources;

namespace Daltetia.Tests
{
    /// <summary>J20 (009): a library preset is checked and written onto a drive module by the policy exported for the device's model.</summary>
    public sealed class PresetPoliciesTests : IDisposable
    {
        /// <summary>
        /// Serves twice: as the type name loaded from the policies' assembly, and as the contract
        /// name the configurator is fetched by.
        /// </summary>
        const string ConfiguratorName = "Daltetia.ModulePreset.Explorer.Module.Providers.DriveModuleModelConfigurator";
        readonly CompositionContainer _container;

        public PresetPoliciesTests()
        {
            // With throwOnError set to true, a missing type fails the constructor with a
            // TypeLoadException instead of passing null to the catalog.
            var configurator = typeof(BasePresetConfigPolicy).Assembly.GetType(ConfiguratorName, true);
            // The TypeCatalog limits composition to these parts, so the configurator can choose
            // only among these six policies; the test expects a model with no policy here
            // (WhiteChip) to throw.
            _container = new CompositionContainer(new TypeCatalog(
                typeof(AscWithFirPresetPolicy), typeof(AscWithoutFirPresetPolicy), typeof(IncludeAllPresetPolicy),
                typeof(StampWithFirNoExcursionLimiterPresetPolicy), typeof(StampWithoutFirNoExcursionLimiterPresetPolicy), typeof(StampWithoutFirPresetPolicy),
                configurator, typeof(DefaultAllPassFilterPolicyProvider)));
        }

        public void Dispose() => _container.Dispose();

        /// <summary>A new configurator (NonShared) calls its policy, which it picks once by model.</summary>
        object Configure(string method, IDriveModuleLibraryPreset preset, DriveModule target, SupportedModelTypes model)
        {
            var configurator = _container.GetExportedValue<object>(ConfiguratorName);
            try
            {
                // The method is looked up by name alone, and its arguments must come in the order
                // preset, target module, model.
                return configurator.GetType().GetMethod(method).Invoke(configurator, new object[] { preset, target, model });
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception with its own stack trace, so Assert.Throws sees the
                // policy's InvalidOperationException rather than a TargetInvocationException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Never reached; it exists only because the compiler cannot tell that Throw() does
                // not return.
                throw;
            }
        }

        /// <summary>
        /// Only OutputChannels carries data; the other members return a fixed id, an empty serial
        /// and nulls.
        /// </summary>
        sealed class Preset : IDriveModuleLibraryPreset
        {
            public int Id => 1;
            public Guid SerialNo => Guid.Empty;
            public AuthorisationInfo Authorisation => null;
            public InputDspConfig InputChannel => null;
            public Collection<OutputDspConfig> OutputChannels { get; } = new Collection<OutputDspConfig>();
        }

        /// <summary>
        /// Groups is the mutable list FullOutput fills, exposed read-only as EqCurveParameters;
        /// Values and LimiterValues are settable for the same reason.
        /// </summary>
        sealed class Output : IOutputDspModel
        {
            public Output(int channelNo) => ChannelNo = channelNo;
            public Guid Id => Guid.Empty;
            public IDeviceModelLayout Parent => null;
            public int ChannelNo { get; }
            public RouteSource Route => null;
            public RouteDanteSource DanteRoute => null;
            public RouteSocketSelect RouteSocket => null;
            public List<EntityGroupBase> Groups { get; } = new List<EntityGroupBase>();
            public IReadOnlyList<EntityGroupBase> EqCurveParameters => Groups;
            public IReadOnlyList<EntityBase> Values { get; set; }
            public IReadOnlyList<EntityBase> LimiterValues { get; set; }
            public IBridgeConfiguration BridgeConfiguration => null;
            public IReadOnlyList<ISupportedFilter> XOverHighPassFilters => null;
            public IReadOnlyList<ISupportedFilter> XOverLowPassFilters => null;
            public object Device => null;
        }

        /// <summary>
        /// Passing true allows non-public parameterless constructors; each listed type still needs
        /// one, otherwise CreateInstance throws.
        /// </summary>
        static List<EntityBase> Entities(params Type[] types) => types.Select(t => (EntityBase)Activator.CreateInstance(t, true)).ToList();

        /// <summary>
        /// Single throws when the entity is missing or appears twice, so an incomplete or
        /// duplicated stub fails the test at once.
        /// </summary>
        static T Of<T>(IEnumerable<EntityBase> entities) => entities.OfType<T>().Single();

        /// <summary>An output holding every value a policy may write: channel values, crossover, bells 1 to 3, shelves, FIR and limiters.</summary>
        static Output FullOutput(int channelNo)
        {
            var output = new Output(channelNo)
            {
                Values = Entities(typeof(InfoBandName), typeof(OutputMute), typeof(OutputPolarity), typeof(OutputHidePolarity), typeof(OutputGain),
                    typeof(OutputHideGain), typeof(OutputDelayTime), typeof(OutputHideDelay), typeof(OutputOemDelay), typeof(OutputOemGain)),
                LimiterValues = Entities(typeof(LimitThermalAttackTime), typeof(LimitHideThermalAttack), typeof(LimitThermalThreshold),
                    typeof(LimitHideThermalThreshold), typeof(LimitThermalReleaseTime), typeof(LimitHideThermalRelease),
                    typeof(LimitExcursionFrequency), typeof(LimitHideExcursionFrequency), typeof(LimitExcursionMinFrequency),
                    typeof(LimitHideExcursionMinFrequency), typeof(LimitExcursionThreshold), typeof(LimitHideExcursionThreshold), typeof(LimitHideExcursionMode),
                    typeof(LimitHeadroom1), typeof(LimitHideHeadroom1), typeof(LimitHeadroom2), typeof(LimitHideHeadroom2), typeof(LimitSplitFrequency),
                    typeof(LimitHideSplitFrequency), typeof(LimitThresholdVolts), typeof(LimitHideThresholdVolts), typeof(LimitThreshold2),
                    typeof(LimitHideThreshold2), typeof(LimitTwinMode)),
            };
            // Non-bell groups all use index 0; bells are the only groups told apart by index.
            output.Groups.Add(new XOverHighPassEqParameters(0, Entities(typeof(HpfFrequency), typeof(HpfHideFrequency), typeof(HpfShape), typeof(HpfHideShape))));
            output.Groups.Add(new XOverLowPassEqParameters(0, Entities(typeof(LpfFrequency), typeof(LpfHideFrequency), typeof(LpfShape), typeof(LpfHideShape))));
            // Bells are added out of order (3, 1, 2), so Apply has to match preset bells by Index
            // rather than by list position.
            foreach (var index in new[] { 3, 1, 2 })
                output.Groups.Add(new BellEqParameters(index, Entities(typeof(BellGainOutput), typeof(BellFrequencyOutput), typeof(BellWidthOutput),
                    typeof(BellHideFrequency), typeof(BellHideGain), typeof(BellHideWidth))));
            output.Groups.Add(new LowShelfEqParameters(0, Entities(typeof(EqLowShelfFrequencyOutput), typeof(EqLowShelfGainOutput), typeof(EqLowShelfSlopeOutput),
                typeof(EqLowShelfHideFrequencyOutput), typeof(EqLowShelfHideGainOutput), typeof(EqLowShelfHideSlopeOutput))));
            output.Groups.Add(new HighShelfEqParameters(0, Entities(typeof(EqHighShelfFrequencyOutput), typeof(EqHighShelfGainOutput), typeof(EqHighShelfSlopeOutput),
                typeof(EqHighShelfHideFrequencyOutput), typeof(EqHighShelfHideGainOutput), typeof(EqHighShelfHideSlopeOutput))));
            output.Groups.Add(new OutputFirEqParameters(0, Entities(typeof(FirData), typeof(FirEnable), typeof(FirName), typeof(FirHide), typeof(FirLatency), typeof(FirLength))));
            return output;
        }

        /// <summary>
        /// Every channel shares these values; withFir adds one 512-long "horn.fir" point,
        /// withExcursion sets an XMaxLimiter (otherwise null), and vxThreshold feeds the Vx limiter
        /// threshold. The bell at index 7 matches none of the output's bells 1 to 3, and bell 2
        /// turns the all-pass filter on.
        /// </summary>
        static OutputDspConfig Channel(string name, bool withFir = false, bool withExcursion = false, double vxThreshold = 0) => new OutputDspConfig
        {
            Name = name,
            Gain = -3,
            Delay = 1.5,
            IsMuted = true,
            OemGain = 2,
            Eq = new OutputDspEqConfig
            {
                LowShelfs = new Collection<ShelfEqPoint> { new ShelfEqPoint { Frequency = 100, Gain = 2, Slope = 6 } },
                HighShelfsPoints = new Collection<ShelfEqPoint> { new ShelfEqPoint { Frequency = 8000, Gain = -2, Slope = 12 } },
                BellEqPoints = new Collection<BellEqConfigPointConfig>
                {
                    new BellEqConfigPointConfig { Index = 1, Gain = 4, Frequency = 500, Width = 1 },
                    new BellEqConfigPointConfig { Index = 2, Gain = 6, Frequency = 900, IsAllPassFilterOn = true },
                    new BellEqConfigPointConfig { Index = 7, Gain = 9, Frequency = 50 },
                },
                OutputFirPoints = withFir
                    ? new Collection<OutputFirEqPoint> { new OutputFirEqPoint { FileName = "horn.fir", IsEnabled = true, Length = 512 } }
                    : new Collection<OutputFirEqPoint>(),
            },
            XOver = new OutputDspXOverConfig
            {
                HighPass = new XOverPassConfig { Frequency = 80, FilterShape = 2 },
                LowPass = new XOverPassConfig { Frequency = 12000, FilterShape = 3 },
                TMaxLimiter = new TMaxLimiterConfig { Attack = 5, Threshold = 30, Release = 50 },
                VxLimiter = new VxLimiterConfig { Threshold = vxThreshold, VxFrequency = 120 },
                XMaxLimiter = withExcursion ? new XMaxLimiterConfig { Threshold = 12, Frequency = 40 } : null,
            },
        };

        /// <summary>
        /// Preset channel i is paired with a full output numbered i + 1, so channels line up with
        /// outputs by position.
        /// </summary>
        static (Preset, DriveModule) ModuleAndPreset(params OutputDspConfig[] channels)
        {
            var preset = new Preset();
            var module = new DriveModule(null, null);
            for (var i = 0; i < channels.Length; i++)
            {
                preset.OutputChannels.Add(channels[i]);
                module.Add(FullOutput(i + 1));
            }
            return (preset, module);
        }

        [Fact]
        public void Validation_follows_the_policy_exported_for_the_model_and_a_model_without_one_throws()
        {
            // Each warning ends in a newline; several warnings are concatenated, excursion or
            // threshold first and FIR last.
            var fir = Texts.UnsupportedFirPresetWarning + Environment.NewLine;
            var excursion = Texts.ExcursionWarningPresetWarning + Environment.NewLine;
            var threshold = Texts.ThresholdLimitWarningPresetWarning + Environment.NewLine;
            // Builds a fresh preset and module for each call, so no assertion sees values written
            // by an earlier one.
            string Validate(SupportedModelTypes model, params OutputDspConfig[] channels)
            {
                var (preset, module) = ModuleAndPreset(channels);
                return (string)Configure("Validate", preset, module, model);
            }

            // Stamp44M raises no warning for the excursion limiter or a Vx threshold of 3; only a
            // FIR point (next line) triggers one.
            Assert.Equal("", Validate(SupportedModelTypes.Stamp44M, Channel("a"), Channel("b", withExcursion: true, vxThreshold: 3)));
            Assert.Equal(fir, Validate(SupportedModelTypes.Stamp44M, Channel("a"), Channel("b", withFir: true)));
            // Stamp44MF accepts FIR, excursion limiting and a Vx threshold with no warning.
            Assert.Equal("", Validate(SupportedModelTypes.Stamp44MF, Channel("a", withFir: true, withExcursion: true, vxThreshold: 3)));
            // Stamp88C warns about both excursion and FIR, while Stamp88CII warns about excursion
            // only.
            Assert.Equal(excursion + fir, Validate(SupportedModelTypes.Stamp88C, Channel("a", withFir: true, withExcursion: true)));
            Assert.Equal(excursion, Validate(SupportedModelTypes.Stamp88CII, Channel("a", withFir: true, withExcursion: true)));
            // With a nonzero Vx threshold, Asc48 warns about the threshold and FIR, while Asc48MII
            // warns about the threshold only.
            Assert.Equal(threshold + fir, Validate(SupportedModelTypes.Asc48, Channel("a", withFir: true, vxThreshold: 3)));
            Assert.Equal(threshold, Validate(SupportedModelTypes.Asc48MII, Channel("a", withFir: true, vxThreshold: 3)));

            // WhiteChip has no policy in the catalog, so the configurator is expected to throw.
            Assert.Throws<InvalidOperationException>(() => Validate(SupportedModelTypes.WhiteChip, Channel("a")));
        }

        [Fact]
        public void Apply_writes_each_channel_by_position_bells_by_index_and_fir_only_where_the_model_takes_it()
        {
            // The first channel uses every feature and has a 3-character name; the second has a
            // 16-character name and only the shared values.
            var (preset, stamp) = ModuleAndPreset(Channel("Sub", withFir: true, withExcursion: true, vxThreshold: 40), Channel("a-very-long-name"));
            // Only this module is kept; the preset built from "x" and "y" is discarded and the
            // first preset is reused.
            var (_, stampMf) = ModuleAndPreset(Channel("x"), Channel("y"));
            // Bell 3 is pre-set to a gain of 7; no preset point has Index 3, so Apply must leave
            // it alone.
            var untouched = stamp.Outputs.First().EqCurveParameters.OfType<BellEqParameters>().Single(b => b.Index == 3);
            Of<BellGainOutput>(untouched.Values).Value = 7;

            Configure("Apply", preset, stamp, SupportedModelTypes.Stamp44M);
            // The preset is changed only after the Stamp44M apply, so these additions reach only
            // the Stamp44MF module, via its second channel.
            preset.OutputChannels[1].Eq.OutputFirPoints.Add(new OutputFirEqPoint { FileName = "tweeter.fir" });
            preset.OutputChannels[1].XOver.XMaxLimiter = new XMaxLimiterConfig { Threshold = 8 };
            Configure("Apply", preset, stampMf, SupportedModelTypes.Stamp44MF);

            var first = stamp.Outputs.First();
            // "Sub" is expected padded with nine spaces to twelve characters, while the
            // 16-character name is written unchanged.
            Assert.Equal("Sub" + new string(' ', 9), Of<InfoBandName>(first.Values).Value);
            Assert.Equal("a-very-long-name", Of<InfoBandName>(stamp.Outputs.Last().Values).Value);
            // These are Channel's shared values: gain -3, delay 1.5, muted, OEM gain 2.
            Assert.Equal((-3.0, 1.5, true, 2.0), (Of<OutputGain>(first.Values).Value, Of<OutputDelayTime>(first.Values).Value, Of<OutputMute>(first.Values).Value, Of<OutputOemGain>(first.Values).Value));

            var bells = first.EqCurveParameters.OfType<BellEqParameters>().ToDictionary(b => b.Index, b => Of<BellGainOutput>(b.Values).Value);
            Assert.Equal(4.0, bells[1]);
            // Bell 2 has the all-pass filter on, and -15.2 is expected in place of the preset's
            // gain of 6.
            Assert.Equal(-15.2, bells[2]);
            // Still 7 from the set-up; the preset point at Index 7 matched no bell.
            Assert.Equal(7.0, bells[3]);
            Assert.Equal(500.0, Of<BellFrequencyOutput>(first.EqCurveParameters.OfType<BellEqParameters>().Single(b => b.Index == 1).Values).Value);
            Assert.Equal(900.0, Of<BellFrequencyOutput>(first.EqCurveParameters.OfType<BellEqParameters>().Single(b => b.Index == 2).Values).Value);

            Assert.Equal(80.0, Of<HpfFrequency>(first.EqCurveParameters.OfType<XOverHighPassEqParameters>().Single().Values).Value);
            Assert.Equal(12000.0, Of<LpfFrequency>(first.EqCurveParameters.OfType<XOverLowPassEqParameters>().Single().Values).Value);
            Assert.Equal(100.0, Of<EqLowShelfFrequencyOutput>(first.EqCurveParameters.OfType<LowShelfEqParameters>().Single().Values).Value);
            Assert.Equal(-2.0, Of<EqHighShelfGainOutput>(first.EqCurveParameters.OfType<HighShelfEqParameters>().Single().Values).Value);
            // Attack comes from TMaxLimiter (5), the volts threshold from the Vx threshold (40),
            // and the split frequency from VxFrequency (120).
            Assert.Equal((5.0, 40.0, 120.0), (Of<LimitThermalAttackTime>(first.LimiterValues).Value, Of<LimitThresholdVolts>(first.LimiterValues).Value, Of<LimitSplitFrequency>(first.LimiterValues).Value));

            // Stamp44M drops FIR and the excursion limiter; Stamp44MF writes both.
            Assert.Null(Of<FirName>(first.EqCurveParameters.OfType<OutputFirEqParameters>().Single().Values).Value);
            // The excursion threshold stays at the new entity's 0 even though the channel sets an
            // XMaxLimiter threshold of 12.
            Assert.Equal(0.0, Of<LimitExcursionThreshold>(first.LimiterValues).Value);
            var mf = stampMf.Outputs.First();
            var mfFir = mf.EqCurveParameters.OfType<OutputFirEqParameters>().Single().Values;
            Assert.Equal(("horn.fir", 512), (Of<FirName>(mfFir).Value, Of<FirLength>(mfFir).Value));
            // FirData is expected to hold a single zero byte.
            Assert.Equal(new byte[1], Of<FirData>(mfFir).Value);
            Assert.Equal(12.0, Of<LimitExcursionThreshold>(mf.LimiterValues).Value);
            // The FIR point added to the second channel after the first apply reaches the last
            // output of the Stamp44MF module.
            Assert.Equal("tweeter.fir", Of<FirName>(stampMf.Outputs.Last().EqCurveParameters.OfType<OutputFirEqParameters>().Single().Values).Value);
        }

        [Fact]
        public void Dante_direct_input_of_a_drive_module_is_named_by_its_channel_description()
        {
            // ChannelNo 5 and DeviceChannelNo 4 differ on purpose, so the asserts can show the
            // name comes from Description.
            var dante = new DirectDanteInputChannelModel { ChannelNo = 5, Description = "Dante 5", LogicalName = "5", DeviceChannelNo = 4 };
            var type = typeof(BasePresetConfigPolicy).Assembly.GetType("Daltetia.ModulePreset.Explorer.Module.ViewModel.DanteDirectInputChannelViewModel", true);

            // The view model is created by reflection with the drive module carrying the Dante
            // channel as its only constructor argument.
            var input = Activator.CreateInstance(type, new DriveModule(null, dante));

            // Name is expected to be the Description text, and LogicalName is passed through as
            // is.
            Assert.Equal("Dante 5", type.GetProperty("Name").GetValue(input));
            Assert.Equal("5", type.GetProperty("LogicalName").GetValue(input));
        }
    }
}
