/*
 * Copies a library preset's input and output DSP settings onto a drive module's parameter entities
 * and reports preset features that need a warning. Apply is the entry point: it fills the input
 * model only when the module's input is an IInputDspModel, then pairs each module output with the
 * preset output channel at the same position and copies channel values, crossover filters, EQ
 * bands and the thermal limiter. The FIR, excursion and Vx limiter copies use the same positional
 * pairing but are not called from Apply. Every destination value is found by its entity type with
 * FetchOne or Single, so each expected entity must exist exactly once.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Explorer.Module.Properties;

namespace Daltetia.ModulePreset.Explorer.Module.Policies
{
    /// <summary>
    /// Base for preset policies; subclasses can override the internal virtual steps to change how
    /// input or outputs are copied.
    /// </summary>
    public abstract class BasePresetConfigPolicy : IDriveModulePresetPolicy
    {
        /// <summary>
        /// Filled by MEF composition; only the output bell copy reads it, so the policy must be
        /// composed before Apply reaches a preset whose bells have the all-pass flag set.
        /// </summary>
        [Import]
        private IAllPassFilterPolicyProvider _allPassPolicy;
        /// <summary>
        /// Rebuilt from scratch by every Validate call, so it holds only the warnings of the latest
        /// validation.
        /// </summary>
        public StringBuilder ErrorMessage;

        public void Apply(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            // Inputs that are not IInputDspModel are skipped and only the outputs are written.
            if (target.Input is IInputDspModel)
            {
                var input = (IInputDspModel) target.Input;
                ApplyInput(preset.InputChannel, input);
            }

            ApplyOutputs(preset, target);
        }

        /// <summary>
        /// Returns warning text, one line per matched condition, or an empty string when neither
        /// applies; the preset is still applicable either way.
        /// </summary>
        public virtual string Validate(IDriveModuleLibraryPreset preset, DriveModule target)
        {
            ErrorMessage = new StringBuilder();

            // Warns if any output channel carries FIR points, even a single one on one channel.
            if (preset.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any()))
                ErrorMessage.AppendLine(Resources.UnsupportedFirPresetWarning);

            // Warns if any output channel has an excursion limiter set in its crossover.
            if (preset.OutputChannels.Any(s => s.XOver.XMaxLimiter != null))
                ErrorMessage.AppendLine(Resources.ExcursionWarningPresetWarning);

            return ErrorMessage.ToString();
        }

        /// <summary>
        /// Single throws when the collection holds none or more than one item of type T, so a
        /// missing or duplicated parameter entity stops the copy at that point.
        /// </summary>
        internal T FetchOne<T>(IEnumerable<EntityBase> items)
        {
            return items.OfType<T>().Single();
        }

        internal virtual void ApplyInput(InputDspConfig config, IInputDspModel target)
        {
            ApplyInputVariables(config, target);
            ApplyInputBells(config, target);
            ApplyInputLowShelf(config, target);
            ApplyInputHighPass(config, target);
            ApplyInputFirHighPass(config, target);
        }

        /// <summary>
        /// Pairs outputs and preset channels by position: the counter is captured by the Select
        /// lambda and ToList runs it once, so output 0 gets channel 0, output 1 gets channel 1 and
        /// so on. There must be at least as many preset channels as outputs; extra preset channels
        /// are never read.
        /// </summary>
        internal virtual void ApplyOutputs(IDriveModuleLibraryPreset config, DriveModule target)
        {
            var index = 0;
            var outputModels = target.Outputs.Select(d => new PresetOutputModel {Destination = d, Source = config.OutputChannels[index++]})
                .ToList();

            outputModels.ForEach(m =>
            {
                // The EQ group list is taken once per output and shared by the bell and shelf
                // steps; the crossover steps fetch their own groups.
                var destEqParams = m.Destination.EqCurveParameters.ToList();

                ApplyOutputChannelVariables(m);
                ApplyOutputXoverHighPass(m);
                ApplyOutputXoverLowPass(m);
                ApplyOutputBells(destEqParams, m);
                ApplyOutputLowShelf(destEqParams, m);
                ApplyOutputHighShelf(destEqParams, m);
                ApplyOutputThermalLimiter(m);
            });
        }

        /// <summary>
        /// Uses the same positional pairing as ApplyOutputs and copies the preset's excursion
        /// limiter, plus the Vx mode hide flag taken from the Vx limiter, into each output's
        /// limiter values.
        /// </summary>
        internal virtual void ApplyOutputExcursionLimiter(IDriveModuleLibraryPreset presetOutputModel, DriveModule target)
        {
            var index = 0;
            var outputModels = target.Outputs.Select(d => new PresetOutputModel {Destination = d, Source = presetOutputModel.OutputChannels[index++]})
                .ToList();

            outputModels.ForEach(m =>
            {
                var presetLimiter = m.Source.XOver.XMaxLimiter;
                var vxLimiter = m.Source.XOver.VxLimiter;
                var limiterSink = m.Destination.LimiterValues;

                limiterSink.OfType<LimitExcursionFrequency>().Single().Value = presetLimiter.Frequency;
                limiterSink.OfType<LimitHideExcursionFrequency>().Single().Value = presetLimiter.IsFrequencyHidden;
                limiterSink.OfType<LimitExcursionMinFrequency>().Single().Value = presetLimiter.MinFrequency;
                limiterSink.OfType<LimitHideExcursionMinFrequency>().Single().Value = presetLimiter.IsMinFrequencyHidden;
                limiterSink.OfType<LimitExcursionThreshold>().Single().Value = presetLimiter.Threshold;
                limiterSink.OfType<LimitHideExcursionThreshold>().Single().Value = presetLimiter.IsThresholdHidden;
                limiterSink.OfType<LimitHideExcursionMode>().Single().Value = vxLimiter.IsVxModeHidden;
            });
        }

        /// <summary>
        /// Copies the crossover's thermal limiter attack, threshold and release, each with its hide
        /// flag, into the output's limiter values; each limiter entity type must be present once.
        /// </summary>
        private void ApplyOutputThermalLimiter(PresetOutputModel presetOutputModel)
        {
            var presetLimiter = presetOutputModel.Source.XOver.TMaxLimiter;
            var limiterSink = presetOutputModel.Destination.LimiterValues;

            limiterSink.OfType<LimitThermalAttackTime>().Single().Value = presetLimiter.Attack;
            limiterSink.OfType<LimitHideThermalAttack>().Single().Value = presetLimiter.IsAttackHidden;
            limiterSink.OfType<LimitThermalThreshold>().Single().Value = presetLimiter.Threshold;
            limiterSink.OfType<LimitHideThermalThreshold>().Single().Value = presetLimiter.IsThresholdHidden;
            limiterSink.OfType<LimitThermalReleaseTime>().Single().Value = presetLimiter.Release;
            limiterSink.OfType<LimitHideThermalRelease>().Single().Value = presetLimiter.IsReleaseHidden;
        }

        /// <summary>
        /// Pairs outputs and channels by position like ApplyOutputs, but with an anonymous pair
        /// type, then copies the Vx limiter's two headroom and two threshold settings, the split
        /// frequency and the twin mode flag.
        /// </summary>
        internal virtual void ApplyOutputVxLimiter(IDriveModuleLibraryPreset config, DriveModule target)
        {
            var index = 0;
            var outputModels = target.Outputs.Select(d => new {Destination = d, Source = config.OutputChannels[index++]})
                .ToList();

            outputModels.ForEach(m =>
            {
                var presetDspConfig = m.Source.XOver.VxLimiter;
                var limiterSink = m.Destination.LimiterValues;

                limiterSink.OfType<LimitHeadroom1>().Single().Value = presetDspConfig.Overshoot;
                limiterSink.OfType<LimitHideHeadroom1>().Single().Value = presetDspConfig.IsOvershootHidden;
                limiterSink.OfType<LimitHeadroom2>().Single().Value = presetDspConfig.OvershootHi;
                limiterSink.OfType<LimitHideHeadroom2>().Single().Value = presetDspConfig.IsOvershootHiHidden;
                limiterSink.OfType<LimitSplitFrequency>().Single().Value = presetDspConfig.VxFrequency;
                limiterSink.OfType<LimitHideSplitFrequency>().Single().Value = presetDspConfig.IsVxFrequencyHidden;
                limiterSink.OfType<LimitThresholdVolts>().Single().Value =  presetDspConfig.Threshold;
                limiterSink.OfType<LimitHideThresholdVolts>().Single().Value = presetDspConfig.IsThresholdHidden;
                limiterSink.OfType<LimitThreshold2>().Single().Value = presetDspConfig.ThresholdHi;
                limiterSink.OfType<LimitHideThreshold2>().Single().Value = presetDspConfig.IsThresholdHiHidden;
                limiterSink.OfType<LimitTwinMode>().Single().Value = presetDspConfig.IsVxMode;
            });
        }

        /// <summary>
        /// The destination values are materialised once so each FetchOne scans the same list.
        /// </summary>
        private void ApplyInputVariables(InputDspConfig config, IInputDspModel target)
        {
            var destination = target.Values.ToList();

            FetchOne<InputGain>(destination).Value = config.Gain;
            FetchOne<InputHideGain>(destination).Value = config.IsGainHidden;
            FetchOne<InputDelayTime>(destination).Value = config.Delay;
            FetchOne<InputHideDelay>(destination).Value = config.IsDelayHidden;
            FetchOne<InputMute>(destination).Value = config.IsMuted;
            FetchOne<InputPolarity>(destination).Value = config.Polarity;
            FetchOne<InputHidePolarity>(destination).Value = config.IsPolarityHidden;

            // A missing name is replaced on the preset's own config object, so the preset itself
            // is changed by applying it.
            if (config.Name == null)
                config.Name = "";

            // PadRight fills to twelve characters but never cuts: "Main" becomes "Main" followed
            // by eight spaces, while a fifteen-character name is written unchanged.
            FetchOne<BandInfoPath>(destination).Value = config.Name.PadRight(12, ' ');
        }

        /// <summary>
        /// Copies the output channel's name, mute, polarity, gain and delay with their hide flags,
        /// and the OEM delay and gain, into the output's values.
        /// </summary>
        private void ApplyOutputChannelVariables(PresetOutputModel presetOutputModel)
        {
            var dspValues = presetOutputModel.Destination.Values;
            var dspConfig = presetOutputModel.Source;

            // As with the input name, a null name is written back onto the preset channel as an
            // empty string, which then pads to twelve spaces.
            if (dspConfig.Name == null)
                dspConfig.Name = "";

            FetchOne<InfoBandName>(dspValues).Value = dspConfig.Name.PadRight(12, ' ');
            FetchOne<OutputMute>(dspValues).Value = dspConfig.IsMuted;
            FetchOne<OutputPolarity>(dspValues).Value = dspConfig.Polarity;
            FetchOne<OutputHidePolarity>(dspValues).Value = dspConfig.IsPolarityHidden;
            FetchOne<OutputGain>(dspValues).Value = dspConfig.Gain;
            FetchOne<OutputHideGain>(dspValues).Value = dspConfig.IsGainHidden;
            FetchOne<OutputDelayTime>(dspValues).Value = dspConfig.Delay;
            FetchOne<OutputHideDelay>(dspValues).Value = dspConfig.IsDelayHidden;
            FetchOne<OutputOemDelay>(dspValues).Value = dspConfig.OemDelay;
            FetchOne<OutputOemGain>(dspValues).Value = dspConfig.OemGain;
        }

        /// <summary>
        /// Copies the crossover high-pass frequency and filter shape, each with its hide flag, into
        /// the output's single XOverHighPassEqParameters group.
        /// </summary>
        private void ApplyOutputXoverHighPass(PresetOutputModel presetOutputModel)
        {
            var destEqParams = presetOutputModel.Destination.EqCurveParameters.ToList();
            var highPass = presetOutputModel.Source.XOver.HighPass;

            var xHpParams = destEqParams.OfType<XOverHighPassEqParameters>().Single();
            FetchOne<HpfFrequency>(xHpParams.Values).Value = highPass.Frequency;
            FetchOne<HpfHideFrequency>(xHpParams.Values).Value = highPass.IsFrequencyHidden;
            FetchOne<HpfShape>(xHpParams.Values).Value = highPass.FilterShape;
            FetchOne<HpfHideShape>(xHpParams.Values).Value = highPass.IsFilterShapeHidden;
        }

        /// <summary>
        /// Mirrors the high-pass step for the crossover low-pass, writing into the single
        /// XOverLowPassEqParameters group.
        /// </summary>
        private void ApplyOutputXoverLowPass(PresetOutputModel presetOutputModel)
        {
            var destEqParams = presetOutputModel.Destination.EqCurveParameters.ToList();
            var lowPass = presetOutputModel.Source.XOver.LowPass;

            var xLpParams = destEqParams.OfType<XOverLowPassEqParameters>().Single();
            FetchOne<LpfFrequency>(xLpParams.Values).Value = lowPass.Frequency;
            FetchOne<LpfHideFrequency>(xLpParams.Values).Value = lowPass.IsFrequencyHidden;
            FetchOne<LpfShape>(xLpParams.Values).Value = lowPass.FilterShape;
            FetchOne<LpfHideShape>(xLpParams.Values).Value = lowPass.IsFilterShapeHidden;
        }

        /// <summary>
        /// Writes nothing when no preset channel has FIR points; once any channel has one, every
        /// paired channel must hold exactly one FIR point, since Single is used on each.
        /// </summary>
        internal virtual void ApplyOutputsFir(IDriveModuleLibraryPreset config, DriveModule target)
        {
            if (!config.OutputChannels.Any(s => s.Eq.OutputFirPoints.Any()))
                return;

            var index = 0;
            var outputModels = target.Outputs.Select(d => new {Destination = d, Source = config.OutputChannels[index++]})
                .ToList();

            outputModels.ForEach(m =>
            {
                var destEqParams = m.Destination.EqCurveParameters.ToList();
                var fir = destEqParams.OfType<OutputFirEqParameters>().Single();
                var src = m.Source.Eq.OutputFirPoints.Single();

                // Missing taps are written as a one-element byte array rather than null.
                FetchOne<FirData>(fir.Values).Value = src.Taps == null ? new byte[1] : src.Taps;
                FetchOne<FirEnable>(fir.Values).Value = src.IsEnabled;
                FetchOne<FirName>(fir.Values).Value = src.FileName;
                FetchOne<FirHide>(fir.Values).Value = src.IsFirHidden;
                FetchOne<FirLatency>(fir.Values).Value = src.Latency;
                FetchOne<FirLength>(fir.Values).Value = src.Length;
            });
        }

        /// <summary>
        /// The preset channel must hold exactly one high-shelf point and the output exactly one
        /// high-shelf group; frequency, gain and slope are copied with their hide flags.
        /// </summary>
        private void ApplyOutputHighShelf(IEnumerable<EntityGroupBase> destinationEqParams, PresetOutputModel presetOutputModel)
        {
            var xParams = destinationEqParams.OfType<HighShelfEqParameters>().Single();
            var dhsCopyFrom = presetOutputModel.Source.Eq.HighShelfsPoints.Single();

            FetchOne<EqHighShelfFrequencyOutput>(xParams.Values).Value = dhsCopyFrom.Frequency;
            FetchOne<EqHighShelfGainOutput>(xParams.Values).Value = dhsCopyFrom.Gain;
            FetchOne<EqHighShelfSlopeOutput>(xParams.Values).Value = dhsCopyFrom.Slope;
            FetchOne<EqHighShelfHideFrequencyOutput>(xParams.Values).Value = dhsCopyFrom.IsFrequencyHidden;
            FetchOne<EqHighShelfHideGainOutput>(xParams.Values).Value = dhsCopyFrom.IsGainHidden;
            FetchOne<EqHighShelfHideSlopeOutput>(xParams.Values).Value = dhsCopyFrom.IsSlopeHidden;
        }

        /// <summary>
        /// Same one-to-one rule as the high shelf, using the channel's low-shelf list and the
        /// output's LowShelfEqParameters group.
        /// </summary>
        private void ApplyOutputLowShelf(IEnumerable<EntityGroupBase> destinationEqParams, PresetOutputModel presetOutputModel)
        {
            var xParams = destinationEqParams.OfType<LowShelfEqParameters>().Single();
            var dlsCopyFrom = presetOutputModel.Source.Eq.LowShelfs.Single();

            FetchOne<EqLowShelfFrequencyOutput>(xParams.Values).Value = dlsCopyFrom.Frequency;
            FetchOne<EqLowShelfGainOutput>(xParams.Values).Value = dlsCopyFrom.Gain;
            FetchOne<EqLowShelfSlopeOutput>(xParams.Values).Value = dlsCopyFrom.Slope;
            FetchOne<EqLowShelfHideFrequencyOutput>(xParams.Values).Value = dlsCopyFrom.IsFrequencyHidden;
            FetchOne<EqLowShelfHideGainOutput>(xParams.Values).Value = dlsCopyFrom.IsGainHidden;
            FetchOne<EqLowShelfHideSlopeOutput>(xParams.Values).Value = dlsCopyFrom.IsSlopeHidden;
        }

        /// <summary>
        /// Matches destination bells to preset bells by Index with an inner join, so a destination
        /// bell with no preset bell of the same Index keeps its current values and preset bells
        /// without a destination are dropped. Results follow the destination bells' ascending Index
        /// order; a duplicated Index on either side yields one pair per combination.
        /// </summary>
        private void ApplyOutputBells(IEnumerable<EntityGroupBase> destEqParams, PresetOutputModel m)
        {
            var destBells = destEqParams.OfType<BellEqParameters>().OrderBy(i => i.Index).ToList();
            // The value entities are looked up inside the join projection, so a bell group missing
            // one of them throws before any bell is written.
            var fromBells = destBells.Join(m.Source.Eq.BellEqPoints, d => d.Index, eq => eq.Index,
                (d, eq) => new
                {
                    Gain = FetchOne<BellGainOutput>(d.Values),
                    Frequency = FetchOne<BellFrequencyOutput>(d.Values),
                    Width = FetchOne<BellWidthOutput>(d.Values),
                    HideFrequency = FetchOne<BellHideFrequency>(d.Values),
                    HideGain = FetchOne<BellHideGain>(d.Values),
                    HideWidth = FetchOne<BellHideWidth>(d.Values),
                    Source = eq
                }).ToList();

            fromBells.ForEach(x =>
            {
                // With the all-pass flag on, the preset gain is ignored and the policy's
                // activation gain is written instead; frequency, width and the hide flags are
                // copied as they are in either case.
                x.Gain.Value = x.Source.IsAllPassFilterOn ? _allPassPolicy.ActivationGain : x.Source.Gain;
                x.HideGain.Value = x.Source.IsGainHidden;
                x.Frequency.Value = x.Source.Frequency;
                x.HideFrequency.Value = x.Source.IsFrequencyHidden;
                x.Width.Value = x.Source.Width;
                x.HideWidth.Value = x.Source.IsWidthHidden;
            });
        }

        /// <summary>
        /// Unlike the bell joins, the input low shelves match the destination's Index against the
        /// preset low shelf's Id; unmatched shelves on either side are left out.
        /// </summary>
        private void ApplyInputLowShelf(InputDspConfig config, IInputDspModel target)
        {
            var destLowShelfs = target.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index).ToList();
            var fromLowShelf = destLowShelfs.Join(config.Eq.LowShelfs, ls => ls.Index, cls => cls.Id,
                (ls, cls) => new
                {
                    Gain = FetchOne<EqLowShelfGainInput>(ls.Values),
                    Frequency = FetchOne<EqLowShelfFrequencyInput>(ls.Values),
                    Slope = FetchOne<EqLowShelfSlopeInput>(ls.Values),
                    IsFrequencyHidden = FetchOne<EqLowShelfHideFrequencyInput>(ls.Values),
                    IsGainHidden = FetchOne<EqLowShelfHideGainInput>(ls.Values),
                    IsSlopeHidden = FetchOne<EqLowShelfHideSlopeInput>(ls.Values),
                    Source = cls
                }).ToList();

            fromLowShelf.ForEach(x =>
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
        /// Matches input bells by Index on both sides and copies gain, frequency and width with
        /// their hide flags, without the all-pass substitution used for output bells.
        /// </summary>
        private void ApplyInputBells(InputDspConfig config, IInputDspModel target)
        {
            var destBells = target.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index).ToList();
            var fromBells = destBells.Join(config.Eq.Bells, d => d.Index, s => s.Index,
                (d, s) => new
                {
                    Gain = FetchOne<BellGainInput>(d.Values),
                    Frequency = FetchOne<BellFrequencyInput>(d.Values),
                    Width = FetchOne<BellWidthInput>(d.Values),
                    HideFrequency = FetchOne<BellHideFrequency>(d.Values),
                    HideGain = FetchOne<BellHideGain>(d.Values),
                    HideWidth = FetchOne<BellHideWidth>(d.Values),
                    Source = s
                }).ToList();

            fromBells.ForEach(x =>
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
        /// Copies the input's FIR high-shelf frequency, gain and enable state, each with a hide
        /// flag, into the one FirHighShelfEqParameters group of the input model.
        /// </summary>
        private void ApplyInputFirHighPass(InputDspConfig config, IInputDspModel target)
        {
            var destFirHighShelf = target.EqCurveParameters.OfType<FirHighShelfEqParameters>().Single();
            var fromFirHighShelf = config.Eq.FirHighShelf;

            FetchOne<EqHighShelfFirFrequencyInput>(destFirHighShelf.Values).Value = fromFirHighShelf.Frequency;
            FetchOne<EqHighShelfFirGainInput>(destFirHighShelf.Values).Value = fromFirHighShelf.Gain;
            FetchOne<EqHighShelfFirEnableInput>(destFirHighShelf.Values).Value = fromFirHighShelf.IsEnabled;
            FetchOne<EqHighShelfFirHideFrequencyInput>(destFirHighShelf.Values).Value = fromFirHighShelf.IsFrequencyHidden;
            FetchOne<EqHighShelfFirHideEnableInput>(destFirHighShelf.Values).Value = fromFirHighShelf.IsEnabledHidden;
            FetchOne<EqHighShelfFirHideGainInput>(destFirHighShelf.Values).Value = fromFirHighShelf.IsGainHidden;
        }

        /// <summary>
        /// Writes the input high-pass shape and frequency with their hide flags into the single
        /// InputHighPassEqParameters group, reusing the same Hpf value types as the crossover
        /// high-pass.
        /// </summary>
        private void ApplyInputHighPass(InputDspConfig config, IInputDspModel target)
        {
            var destEqParams = target.EqCurveParameters.OfType<InputHighPassEqParameters>().Single();
            var fromHighPass = config.Eq.HighPass;

            FetchOne<HpfShape>(destEqParams.Values).Value = fromHighPass.FilterShape;
            FetchOne<HpfFrequency>(destEqParams.Values).Value = fromHighPass.Frequency;
            FetchOne<HpfHideFrequency>(destEqParams.Values).Value = fromHighPass.IsFrequencyHidden;
            FetchOne<HpfHideShape>(destEqParams.Values).Value = fromHighPass.IsFilterShapeHidden;
        }
    }
}
