/*
 * Copies a drive-module library preset onto a live DriveModule model. The input side gets gain,
 * delay, polarity, name and input EQ, and each output channel gets its variables, crossover
 * filters, bell and shelf EQ and thermal limiter values. Every destination parameter is found by
 * its concrete type inside a collection and written through its Value property, and Single()
 * demands exactly one match. Output channels pair with preset output channels by position, through
 * a counter captured in each Select lambda. Validate collects warning text about FIR and
 * excursion-limiter content, and the excursion, Vx and FIR writers run only when called directly,
 * since Apply does not call them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModuleConfig;

namespace Daltetia.Host.Infrastructure.Policies
{
    /// <summary>
    /// Abstract base for preset policies: Validate and the internal virtual steps can be
    /// overridden, while the individual parameter writers are private.
    /// </summary>
    public abstract class BasePresetConfigPolicy : IDriveModulePresetPolicy
    {
        /// <summary>
        /// Creates a fresh all-pass filter policy export for each ApplyOutputBells call; the export
        /// is disposed by the using block there.
        /// </summary>
        private readonly ExportFactory<IAllPassFilterPolicyProvider>
            _allPassPolicyFactory;
        /// <summary>
        /// Turns a component name index into the band name text written to each output's
        /// InfoBandName.
        /// </summary>
        private readonly ComponentNameResolverProvider
            _componentNameResolverProvider;

        protected BasePresetConfigPolicy(
            ComponentNameResolverProvider componentNameResolverProvider,
            ExportFactory<IAllPassFilterPolicyProvider> allPassPolicyFactory)
        {
            _allPassPolicyFactory = allPassPolicyFactory;
            _componentNameResolverProvider = componentNameResolverProvider;
        }

        /// <summary>
        /// Null until Validate first runs; the protected setter lets derived policies replace the
        /// builder.
        /// </summary>
        public StringBuilder ErrorMessage { get; protected set; }

        /// <summary>
        /// The input step runs only when target.Input implements IInputDspModel, and is otherwise
        /// skipped without error; outputs are always applied. Validate is not called here, so
        /// callers must run it separately.
        /// </summary>
        public void Apply(
            IDriveModuleLibraryPreset preset, DriveModule target, bool isForDeviceMemory)
        {
            if (target.Input is IInputDspModel input)
                ApplyInput(preset.InputChannel, input);

            ApplyOutputs(preset, target, isForDeviceMemory);
        }

        /// <summary>
        /// Returns the warnings as text, one per line through AppendLine, or an empty string when
        /// there are none. ErrorMessage is recreated on each call, so warnings from earlier presets
        /// do not pile up.
        /// </summary>
        public virtual string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            ErrorMessage = new StringBuilder();

            // Warns only for FIR points that are enabled; disabled points pass without a warning.
            if (preset.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any(b=> b.IsEnabled)))
                ErrorMessage.AppendLine(Properties.Resource.UnsupportedFirPresetWarning);

            if (preset.OutputChannels.Any(s => s.XOver.XMaxLimiter != null))
                ErrorMessage.AppendLine(Properties.Resource.ExcursionWarningPresetWarning);

            return ErrorMessage.ToString();
        }

        /// <summary>
        /// Throws InvalidOperationException when items holds no T or more than one. Every parameter
        /// write in this class depends on the destination model holding exactly one value of each
        /// requested type.
        /// </summary>
        internal T FetchOne<T>(IEnumerable<EntityBase> items) => items.OfType<T>().Single();

        /// <summary>
        /// Runs the input steps in a fixed order. If any step throws on a missing or duplicate
        /// parameter, values written by the earlier steps stay in place, because nothing is rolled
        /// back.
        /// </summary>
        internal virtual void ApplyInput(InputDspConfig config, IInputDspModel target)
        {
            ApplyInputVariables(config, target);
            ApplyInputBells(config, target);
            ApplyInputLowShelf(config, target);
            ApplyInputHighPass(config, target);
            ApplyInputFirHighPass(config, target);
        }

        internal virtual void ApplyOutputs(
            IDriveModuleLibraryPreset config, DriveModule target, bool isForDeviceMemory)
        {
            // channelIndex advances inside Select, and ToList runs that projection once, in order,
            // before ForEach starts. This pairs output k with OutputChannels[k]. With 3 outputs
            // and 4 preset channels, channels 0 to 2 are applied and channel 3 is ignored, while
            // more outputs than preset channels makes the indexing fail.
            var channelIndex = 0;
            target.Outputs
                .Select(d => new PresetOutputModel { Destination = d, Source = config.OutputChannels[channelIndex++] })
                .ToList()
                .ForEach(m =>
                {
                    // Materialised once and shared by the bell and shelf steps; the crossover
                    // steps read EqCurveParameters again themselves.
                    var destinationEqParams = m.Destination.EqCurveParameters.ToList();

                    ApplyOutputChannelVariables(m, isForDeviceMemory);
                    ApplyOutputXoverHighPass(m);
                    ApplyOutputXoverLowPass(m);
                    ApplyOutputBells(destinationEqParams, m);
                    ApplyOutputLowShelf(destinationEqParams, m);
                    ApplyOutputHighShelf(destinationEqParams, m);
                    ApplyOutputThermalLimiter(m);
                });
        }

        /// <summary>
        /// Needs a non-null XMaxLimiter and VxLimiter on every paired source channel, or the
        /// property reads throw NullReferenceException. Output pairing is positional, as in
        /// ApplyOutputs.
        /// </summary>
        internal virtual void ApplyOutputExcursionLimiter(
            IDriveModuleLibraryPreset presetOutputModel, DriveModule target)
        {
            var channelIndex = 0;
            target.Outputs
                .Select(d => new PresetOutputModel {Destination = d, Source = presetOutputModel.OutputChannels[channelIndex++]})
                .ToList()
                .ForEach(m =>
                {
                    var excursionLimiter = m.Source.XOver.XMaxLimiter;
                    var twinLimiter = m.Source.XOver.VxLimiter;
                    var limiterValues = m.Destination.LimiterValues;
                    limiterValues.OfType<LimitExcursionFrequency>().Single().Value =
                        excursionLimiter.Frequency;
                    limiterValues.OfType<LimitHideExcursionFrequency>().Single().Value =
                        excursionLimiter.IsFrequencyHidden;
                    limiterValues.OfType<LimitExcursionMinFrequency>().Single().Value =
                        excursionLimiter.MinFrequency;
                    limiterValues.OfType<LimitHideExcursionMinFrequency>().Single().Value =
                        excursionLimiter.IsMinFrequencyHidden;
                    limiterValues.OfType<LimitExcursionThreshold>().Single().Value =
                        excursionLimiter.Threshold;
                    limiterValues.OfType<LimitHideExcursionThreshold>().Single().Value =
                        excursionLimiter.IsThresholdHidden;
                    m.Destination.LimiterValues.OfType<LimitHideExcursionMode>().Single().Value =
                        twinLimiter.IsVxModeHidden;
                });
        }

        /// <summary>
        /// Needs a non-null TMaxLimiter on the source channel and exactly one value of each thermal
        /// limiter type on the destination.
        /// </summary>
        private void ApplyOutputThermalLimiter(PresetOutputModel presetOutputModel)
        {
            var thermalLimiter = presetOutputModel.Source.XOver.TMaxLimiter;
            var limiterValues = presetOutputModel.Destination.LimiterValues;
            limiterValues.OfType<LimitThermalAttackTime>().Single().Value =
                thermalLimiter.Attack;
            limiterValues.OfType<LimitHideThermalAttack>().Single().Value =
                thermalLimiter.IsAttackHidden;
            limiterValues.OfType<LimitThermalThreshold>().Single().Value =
                thermalLimiter.Threshold;
            limiterValues.OfType<LimitHideThermalThreshold>().Single().Value =
                thermalLimiter.IsThresholdHidden;
            limiterValues.OfType<LimitThermalReleaseTime>().Single().Value =
                thermalLimiter.Release;
            limiterValues.OfType<LimitHideThermalRelease>().Single().Value =
                thermalLimiter.IsReleaseHidden;
        }

        /// <summary>
        /// Pairs outputs with preset channels by position, through an anonymous type instead of
        /// PresetOutputModel. Each source channel's VxLimiter must be non-null.
        /// </summary>
        internal virtual void ApplyOutputVxLimiter(IDriveModuleLibraryPreset config, DriveModule target)
        {
            var channelIndex = 0;
            target.Outputs
                .Select(d => new
                { Destination = d, Source = config.OutputChannels[channelIndex++] })
                .ToList()
                .ForEach(m =>
                {
                    var twinLimiter = m.Source.XOver.VxLimiter;
                    var limiterValues = m.Destination.LimiterValues;
                    limiterValues.OfType<LimitHeadroom1>().Single().Value =
                        twinLimiter.Overshoot;
                    limiterValues.OfType<LimitHideHeadroom1>().Single().Value =
                        twinLimiter.IsOvershootHidden;
                    limiterValues.OfType<LimitHeadroom2>().Single().Value =
                        twinLimiter.OvershootHi;
                    limiterValues.OfType<LimitHideHeadroom2>().Single().Value =
                        twinLimiter.IsOvershootHiHidden;
                    limiterValues.OfType<LimitSplitFrequency>().Single().Value =
                        twinLimiter.VxFrequency;
                    limiterValues.OfType<LimitHideSplitFrequency>().Single().Value =
                        twinLimiter.IsVxFrequencyHidden;
                    limiterValues.OfType<LimitThresholdVolts>().Single().Value =
                        twinLimiter.Threshold;
                    limiterValues.OfType<LimitHideThresholdVolts>().Single().Value =
                        twinLimiter.IsThresholdHidden;
                    limiterValues.OfType<LimitThreshold2>().Single().Value =
                        twinLimiter.ThresholdHi;
                    limiterValues.OfType<LimitHideThreshold2>().Single().Value =
                        twinLimiter.IsThresholdHiHidden;
                    limiterValues.OfType<LimitTwinMode>().Single().Value = twinLimiter.IsVxMode;
                });
        }

        /// <summary>
        /// Writes the input gain, delay, mute, polarity and name values, each found by type in a
        /// list materialised once.
        /// </summary>
        private void ApplyInputVariables(InputDspConfig config, IInputDspModel target)
        {
            var values = target.Values.ToList();
            FetchOne<InputGain>(values).Value = config.Gain;
            FetchOne<InputHideGain>(values).Value = config.IsGainHidden;
            FetchOne<InputDelayTime>(values).Value = config.Delay;
            FetchOne<InputHideDelay>(values).Value = config.IsDelayHidden;
            FetchOne<InputMute>(values).Value = config.IsMuted;
            FetchOne<InputPolarity>(values).Value = config.Polarity;
            FetchOne<InputHidePolarity>(values).Value = config.IsPolarityHidden;
            // A null name is replaced in the preset config object itself, so the caller's preset
            // is changed.
            if (config.Name == null)
                config.Name = string.Empty;

            // PadRight widens shorter names to 12 characters and leaves longer names as they are,
            // without cutting them. For example, "Main" becomes "Main" followed by 8 spaces, and a
            // 15-character name stays at 15.
            FetchOne<BandInfoPath>(values).Value = config.Name.PadRight(12, ' ');
        }

        private void ApplyOutputChannelVariables(
            PresetOutputModel presetOutputModel, bool isForDeviceMemory)
        {
            var destVariables = presetOutputModel.Destination.Values;
            var source = presetOutputModel.Source;

            if (source.Name == null)
                source.Name = string.Empty;

            // The component number goes into the model only when writing to device memory, but the
            // band name below is written in both cases.
            if (isForDeviceMemory)
            {
                FetchOne<InfoComponentNumber>(destVariables).Value = source.ComponentNameIndex;
            }

            // The band name comes from ComponentNameIndex and the destination's device, with null
            // passed as the second argument, and is padded to 12 characters like the input name.
            FetchOne<InfoBandName>(destVariables).Value =
                _componentNameResolverProvider
                    .ResolveName(source.ComponentNameIndex, null, presetOutputModel.Destination.Device)
                    .PadRight(12, ' ');

            FetchOne<OutputMute>(destVariables).Value = source.IsMuted;
            FetchOne<OutputPolarity>(destVariables).Value = source.Polarity;
            FetchOne<OutputHidePolarity>(destVariables).Value = source.IsPolarityHidden;
            FetchOne<OutputGain>(destVariables).Value = source.Gain;
            FetchOne<OutputHideGain>(destVariables).Value = source.IsGainHidden;
            FetchOne<OutputDelayTime>(destVariables).Value = source.Delay;
            FetchOne<OutputHideDelay>(destVariables).Value = source.IsDelayHidden;
            FetchOne<OutputOemDelay>(destVariables).Value = source.OemDelay;
            FetchOne<OutputOemGain>(destVariables).Value = source.OemGain;
        }

        /// <summary>
        /// Needs exactly one XOverHighPassEqParameters group on the destination, and HighPass
        /// config on the source crossover.
        /// </summary>
        private void ApplyOutputXoverHighPass(PresetOutputModel presetOutputModel)
        {
            var destinationEqParams = presetOutputModel.Destination.EqCurveParameters.ToList();
            var sourceOutputConfig = presetOutputModel.Source.XOver.HighPass;

            var xOverHighPassEqParameters =
                destinationEqParams.OfType<XOverHighPassEqParameters>().Single();
            FetchOne<HpfFrequency>(xOverHighPassEqParameters.Values).Value =
                sourceOutputConfig.Frequency;
            FetchOne<HpfHideFrequency>(xOverHighPassEqParameters.Values).Value = 
                sourceOutputConfig.IsFrequencyHidden;
            FetchOne<HpfShape>(xOverHighPassEqParameters.Values).Value =
                sourceOutputConfig.FilterShape;
            FetchOne<HpfHideShape>(xOverHighPassEqParameters.Values).Value =
                sourceOutputConfig.IsFilterShapeHidden;
        }

        /// <summary>
        /// Mirrors the high-pass writer for the single XOverLowPassEqParameters group, using the
        /// source crossover's LowPass config.
        /// </summary>
        private void ApplyOutputXoverLowPass(PresetOutputModel presetOutputModel)
        {
            var destinationEqParams = presetOutputModel.Destination.EqCurveParameters.ToList();
            var sourceOutputConfig = presetOutputModel.Source.XOver.LowPass;

            var xOverLowPassEqParameters =
                destinationEqParams.OfType<XOverLowPassEqParameters>().Single();
            FetchOne<LpfFrequency>(xOverLowPassEqParameters.Values).Value =
                sourceOutputConfig.Frequency;
            FetchOne<LpfHideFrequency>(xOverLowPassEqParameters.Values).Value =
                sourceOutputConfig.IsFrequencyHidden;
            FetchOne<LpfShape>(xOverLowPassEqParameters.Values).Value =
                sourceOutputConfig.FilterShape;
            FetchOne<LpfHideShape>(xOverLowPassEqParameters.Values).Value =
                sourceOutputConfig.IsFilterShapeHidden;
        }

        /// <summary>
        /// Does anything only if some preset output has at least one FIR point, enabled or not.
        /// Once it runs, every paired channel must have exactly one point. For example, channel 0
        /// with one point and channel 1 with none makes Single() throw on channel 1, after channel
        /// 0 has already been written.
        /// </summary>
        internal virtual void ApplyOutputsFir(IDriveModuleLibraryPreset config, DriveModule target)
        {
            if (config.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any()))
            {
                var channelIndex = 0;
                target.Outputs
                    .Select(d => new
                        {Destination = d, Source = config.OutputChannels[channelIndex++]})
                    .ToList()
                    .ForEach(i =>
                    {
                        var destinationPoint = i.Destination.EqCurveParameters.ToList();
                        var destinationPointVal = destinationPoint.OfType<OutputFirEqParameters>()
                            .Single();
                        var sourcePoint = i.Source.Eq.OutputFirPoints.Single();
                        // Null taps are replaced by a one-element byte array, so FirData never
                        // receives null.
                        FetchOne<FirData>(destinationPointVal.Values).Value =
                            sourcePoint.Taps ?? new byte[1];
                        FetchOne<FirEnable>(destinationPointVal.Values).Value = sourcePoint.IsEnabled;
                        FetchOne<FirName>(destinationPointVal.Values).Value = sourcePoint.FileName;
                        FetchOne<FirHide>(destinationPointVal.Values).Value = sourcePoint.IsFirHidden;
                        FetchOne<FirLatency>(destinationPointVal.Values).Value = sourcePoint.Latency;
                        FetchOne<FirLength>(destinationPointVal.Values).Value = sourcePoint.Length;
                    });
            }
        }

        /// <summary>
        /// Needs exactly one HighShelfEqParameters group on the destination and exactly one
        /// HighShelfsPoints entry on the source, or Single() throws.
        /// </summary>
        private void ApplyOutputHighShelf(IEnumerable<EntityGroupBase> destinationEqParams,
            PresetOutputModel presetOutputModel)
        {
            var shelfParams = destinationEqParams.OfType<HighShelfEqParameters>().Single();
            var outputConfig = presetOutputModel.Source.Eq.HighShelfsPoints.Single();
            FetchOne<EqHighShelfFrequencyOutput>(shelfParams.Values).Value = outputConfig.Frequency;
            FetchOne<EqHighShelfGainOutput>(shelfParams.Values).Value = outputConfig.Gain;
            FetchOne<EqHighShelfSlopeOutput>(shelfParams.Values).Value = outputConfig.Slope;
            FetchOne<EqHighShelfHideFrequencyOutput>(shelfParams.Values).Value =
                outputConfig.IsFrequencyHidden;
            FetchOne<EqHighShelfHideGainOutput>(shelfParams.Values).Value =
                outputConfig.IsGainHidden;
            FetchOne<EqHighShelfHideSlopeOutput>(shelfParams.Values).Value =
                outputConfig.IsSlopeHidden;
        }

        /// <summary>
        /// Same contract as the high shelf, using the LowShelfEqParameters group and the source's
        /// single LowShelfs entry.
        /// </summary>
        private void ApplyOutputLowShelf(
            IEnumerable<EntityGroupBase> destinationEqParams, PresetOutputModel presetOutputModel)
        {
            var shelfParams = destinationEqParams.OfType<LowShelfEqParameters>().Single();
            var outputConfig = presetOutputModel.Source.Eq.LowShelfs.Single();
            FetchOne<EqLowShelfFrequencyOutput>(shelfParams.Values).Value = outputConfig.Frequency;
            FetchOne<EqLowShelfGainOutput>(shelfParams.Values).Value = outputConfig.Gain;
            FetchOne<EqLowShelfSlopeOutput>(shelfParams.Values).Value = outputConfig.Slope;
            FetchOne<EqLowShelfHideFrequencyOutput>(shelfParams.Values).Value =
                outputConfig.IsFrequencyHidden;
            FetchOne<EqLowShelfHideGainOutput>(shelfParams.Values).Value =
                outputConfig.IsGainHidden;
            FetchOne<EqLowShelfHideSlopeOutput>(shelfParams.Values).Value =
                outputConfig.IsSlopeHidden;
        }

        /// <summary>
        /// Pairs the destination bell groups with source bell points through an inner join on
        /// Index. Bells present on only one side are left untouched. If a source Index appears
        /// twice, the same destination group is written twice and the later point wins. ToList
        /// resolves all six value objects per pair before any value is written.
        /// </summary>
        private void ApplyOutputBells(IEnumerable<EntityGroupBase> destEqParams,
            PresetOutputModel m)
        {
            var bellOutputVariables = destEqParams.OfType<BellEqParameters>()
                .OrderBy(i => i.Index).ToList();
            var bellOutputValues = bellOutputVariables.Join(
                    m.Source.Eq.BellEqPoints, d => d.Index, eq => eq.Index,
                    (d, eq) => new
                    {
                        Gain = FetchOne<BellGainOutput>(d.Values),
                        Frequency = FetchOne<BellFrequencyOutput>(d.Values),
                        Width = FetchOne<BellWidthOutput>(d.Values),
                        HideFrequency = FetchOne<BellHideFrequency>(d.Values),
                        HideGain = FetchOne<BellHideGain>(d.Values),
                        HideWidth = FetchOne<BellHideWidth>(d.Values),
                        Source = eq
                    })
                .ToList();

            // The export is created even when no bells matched. Disposing it at the end of the
            // block releases the policy instance used for this channel.
            using (var apfLtc = _allPassPolicyFactory.CreateExport())
            {
                bellOutputValues
                    .ForEach(x =>
                    {
                        // When the source point has its all-pass flag set, the written gain is the
                        // policy's ActivationGain rather than the preset gain. The width,
                        // frequency and hide flags are still copied from the preset.
                        x.Gain.Value =
                            x.Source.IsAllPassFilterOn ? apfLtc.Value.ActivationGain : x.Source.Gain;
                        x.HideGain.Value = x.Source.IsGainHidden;
                        x.Frequency.Value = x.Source.Frequency;
                        x.HideFrequency.Value = x.Source.IsFrequencyHidden;
                        x.Width.Value = x.Source.Width;
                        x.HideWidth.Value = x.Source.IsWidthHidden;
                    });
            }

        }

        /// <summary>
        /// Joins the destination low-shelf Index to the source shelf Id, not to an Index as the
        /// bell joins do. Shelves without a matching Id are skipped.
        /// </summary>
        private void ApplyInputLowShelf(InputDspConfig config,
            IInputDspModel target)
        {
            var inputLsParams = target.EqCurveParameters.OfType<LowShelfEqParameters>()
                .OrderBy(i => i.Index).ToList();
            var inputLsValues = inputLsParams.Join(
                    config.Eq.LowShelfs, ls => ls.Index, cls => cls.Id,
                    (ls, cls) => new
                    {
                        Gain = FetchOne<EqLowShelfGainInput>(ls.Values),
                        Frequency = FetchOne<EqLowShelfFrequencyInput>(ls.Values),
                        Slope = FetchOne<EqLowShelfSlopeInput>(ls.Values),
                        IsFrequencyHidden = FetchOne<EqLowShelfHideFrequencyInput>(ls.Values),
                        IsGainHidden = FetchOne<EqLowShelfHideGainInput>(ls.Values),
                        IsSlopeHidden = FetchOne<EqLowShelfHideSlopeInput>(ls.Values),
                        Source = cls
                    })
                .ToList();
            inputLsValues.ForEach(x =>
                {
                    x.Gain.Value = x.Source.Gain;
                    x.Frequency.Value = x.Source.Frequency;
                    x.Slope.Value = x.Source.Slope;
                    x.IsGainHidden.Value = x.Source.IsGainHidden;
                    x.IsFrequencyHidden.Value = x.Source.IsFrequencyHidden;
                    x.IsSlopeHidden.Value = x.Source.IsSlopeHidden;
                });
        }

        /// <summary>
        /// Same inner-join rule as the output bells, keyed on Index on both sides. Input bells have
        /// no all-pass substitution, so gain is always copied from the preset.
        /// </summary>
        private void ApplyInputBells(InputDspConfig config, IInputDspModel target)
        {
            var bellInputVariables = target.EqCurveParameters.OfType<BellEqParameters>()
                .OrderBy(i => i.Index).ToList();
            var bellInputValues = bellInputVariables.Join(
                    config.Eq.Bells, d => d.Index, s => s.Index,
                    (d, s) => new
                    {
                        Gain = FetchOne<BellGainInput>(d.Values),
                        Frequency = FetchOne<BellFrequencyInput>(d.Values),
                        Width = FetchOne<BellWidthInput>(d.Values),
                        HideFrequency = FetchOne<BellHideFrequency>(d.Values),
                        HideGain = FetchOne<BellHideGain>(d.Values),
                        HideWidth = FetchOne<BellHideWidth>(d.Values),
                        Source = s
                    })
                .ToList();
            bellInputValues
                .ForEach(x =>
                {
                    x.Gain.Value = x.Source.Gain;
                    x.HideGain.Value = x.Source.IsGainHidden;
                    x.Frequency.Value = x.Source.Frequency;
                    x.HideFrequency.Value = x.Source.IsFrequencyHidden;
                    x.Width.Value = x.Source.Width;
                    x.HideWidth.Value = x.Source.IsWidthHidden;
                });
        }

        /// <summary>
        /// Needs exactly one FirHighShelfEqParameters group on the input model. It copies
        /// frequency, gain, enable and their hide flags from the config's FirHighShelf.
        /// </summary>
        private void ApplyInputFirHighPass(InputDspConfig config, IInputDspModel target)
        {
            var inputHighPassParams = target.EqCurveParameters.OfType<FirHighShelfEqParameters>()
                .Single();
            var inputHighPass = config.Eq.FirHighShelf;
            FetchOne<EqHighShelfFirFrequencyInput>(inputHighPassParams.Values).Value = inputHighPass.Frequency;
            FetchOne<EqHighShelfFirGainInput>(inputHighPassParams.Values).Value = inputHighPass.Gain;
            FetchOne<EqHighShelfFirEnableInput>(inputHighPassParams.Values).Value = inputHighPass.IsEnabled;
            FetchOne<EqHighShelfFirHideFrequencyInput>(inputHighPassParams.Values).Value = inputHighPass.IsFrequencyHidden;
            FetchOne<EqHighShelfFirHideEnableInput>(inputHighPassParams.Values).Value = inputHighPass.IsEnabledHidden;
            FetchOne<EqHighShelfFirHideGainInput>(inputHighPassParams.Values).Value = inputHighPass.IsGainHidden;
        }

        /// <summary>
        /// Uses the same Hpf value types as the crossover high pass, but inside the input's single
        /// InputHighPassEqParameters group.
        /// </summary>
        private void ApplyInputHighPass(InputDspConfig config, IInputDspModel target)
        {
            var inputHighPassParams = target.EqCurveParameters.OfType<InputHighPassEqParameters>()
                .Single();
            var inputHighPass = config.Eq.HighPass;
            FetchOne<HpfShape>(inputHighPassParams.Values).Value = inputHighPass.FilterShape;
            FetchOne<HpfFrequency>(inputHighPassParams.Values).Value = inputHighPass.Frequency;
            FetchOne<HpfHideFrequency>(inputHighPassParams.Values).Value = inputHighPass.IsFrequencyHidden;
            FetchOne<HpfHideShape>(inputHighPassParams.Values).Value = inputHighPass.IsFilterShapeHidden;
        }
    }
}
