/*
 * Builds the thumbnail EQ sum curve for a drive module's input channel. It makes one response
 * calculator per filter: one high pass, the bells and low shelves in index order, and one FIR high
 * shelf. Their frequency responses feed a summed collection, which becomes a sum curve bounded to
 * -15..15. A second, group sum curve is built only when the module has a group contribution. Each
 * calculator gets its own copy of the configured frequency range and its own hide evaluator
 * export, whose FetchState reads that filter's hide inputs. The constructor resolves the FIR high
 * shelf slope once, and Dispose releases the find-nearest factory context the constructor created.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Security;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Providers;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Events;
using System.Collections.Generic;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Host.Infrastructure;
using Daltetia.Tune.Charting.Curves;
using System;

namespace Daltetia.Tune.Thumbnails.Providers
{
    [Export(typeof(IInputEqThumbnailCurveFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class InputEqThumbnailCurveFactory : IInputEqThumbnailCurveFactory, IDisposable
    {
        /// <summary>
        /// Plain holder for what Create returns; the internal setters mean only this assembly fills
        /// it.
        /// </summary>
        private class Result : IInputEqThumbnailCurveResult
        {
            public SumEqThumbnailCurve Curve { get; internal set; }
            public SumEqThumbnailCurve GroupCurve { get; internal set; }
            public IInputChannelGroupsContributionModel GroupContribution { get; internal set; }
            public ThumbnailChartStyleInfo ChartStyle { get; internal set; }
        }

        private readonly ResponseCurveBuilder _curveBuilder;
        private readonly IInputEqCurvesBrushFactory _brushFactory;
        /// <summary>
        /// Created in the constructor and kept until Dispose. Used both there and by
        /// CreateInputHighPass for every module.
        /// </summary>
        private readonly ExportLifetimeContext<IFindNearestQuantisedDoubleValueProviderFactory> _findNearestQantDblLtc;
        private bool _disposed;

        private readonly IQuantisedDoubleValue _firHighShelfSlope;
        private readonly ExportFactory<HideLevelEvaluatorProvider> _hideEvaluatorFactory;
        private readonly ExportFactory<IAllPassFilterPolicyProvider> _allPassFilterPolicyFactory;
        private readonly IThumbnailCurvesGraphingConfiguration _config;
        private readonly IEventAggregator _eventAggregator;

        [ImportingConstructor]
        public InputEqThumbnailCurveFactory(
            ExportFactory<IAllPassFilterPolicyProvider> allPassFilterPolicy,
            ExportFactory<HideLevelEvaluatorProvider> hideEvaluatorFactory,
            IQuantisedSequenceProvider quantizedSeqProvider, 
            ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> findNearestQantDblAutoFact,
            IEventAggregator eventAggregator,
            IThumbnailCurvesGraphingConfiguration config,
            IInputEqCurvesBrushFactory brushFactory,
            ResponseCurveBuilder curveBuilder)
        {
            _config = config;
            _eventAggregator = eventAggregator;
            _hideEvaluatorFactory = hideEvaluatorFactory;
            _allPassFilterPolicyFactory = allPassFilterPolicy;
            _curveBuilder = curveBuilder;
            _brushFactory = brushFactory;
            _findNearestQantDblLtc = findNearestQantDblAutoFact.CreateExport();

            // The FIR high shelf slope is fixed: the quantised value nearest 12.0 under the
            // EqualOrJustBelow policy, resolved once and passed to every high-shelf calculator this
            // factory builds.
            var qFirHighShelfSlope = quantizedSeqProvider.Fetch(typeof(EqLowShelfSlopeInput));
            var provider = _findNearestQantDblLtc.Value.Create(FindNearestQuantisedValuePolicy.EqualOrJustBelow, qFirHighShelfSlope);
            _firHighShelfSlope = provider.Parse(12.0);
        }

        /// <summary>
        /// Each call builds a fresh, independent set of calculators and curves; calling twice for
        /// the same module gives two separate sets. The summed collection receives the responses in
        /// this order: high pass, bells, low shelves, FIR high shelf.
        /// </summary>
        public IInputEqThumbnailCurveResult Create(DriveModule module)
        {
            var parameter = new List<object>();
            var calculators = new List<ThumbnailResponseCurveBase>();
            var frequencyResponses = new List<FrequencyResponseCollection>();

            IInputChannel module1 = module.Input;
            // The cast throws InvalidCastException if the module's input does not implement
            // IInputDspModel.
            var channel = (IInputDspModel)module.Input;
            // The device's OEM brand id is passed to every hide evaluator created for this module.
            string oemId = module.SourceDevice.DeviceInfo.OemBrandId;
            var frequencyResponsesCollection = new List<FrequencyResponseCollection>();
            IThumbnailFrequencyResponseCalculator hpFre = CreateInputHighPass(channel, oemId);
            List<IThumbnailFrequencyResponseCalculator> bellFrqs = CreateBells(channel, oemId);
            List<IThumbnailFrequencyResponseCalculator> lsFrqs = CreateLowShelfs(channel, oemId);
            IThumbnailFrequencyResponseCalculator fshFre = CreateFirHighShelf(channel, oemId);

            frequencyResponsesCollection.Add(hpFre.FrequencyResponse);
            frequencyResponsesCollection.AddRange(bellFrqs.Select((i) => i.FrequencyResponse));
            frequencyResponsesCollection.AddRange(lsFrqs.Select((i) => i.FrequencyResponse));
            frequencyResponsesCollection.Add(fshFre.FrequencyResponse);

            var response = new SummedFrequencyResponseCollection("input.eq.sum.response", _eventAggregator);
            response.Subscribe(frequencyResponsesCollection);

            // The curve name ends in the module's logical name, so curves of different modules get
            // distinct names. The -15..15 bounds match those of the group curve.
            var curve = _curveBuilder.CreateThumbnailSumCurve(
                name: "Tune/Input/Sum.curve/" + module.LogicalName,
                label: "Sum Curve",
                lineBrush: _brushFactory.CreateSigmaLineBrush(),
                responses: response,
                minResponse: -15.0,
                maxResponse: 15.0
                );

            var result = new Result()
            {
                Curve = curve,
                GroupCurve = CreateGroupCurve(module),
                GroupContribution = module.GroupContribution,
                ChartStyle = _config.EqChartStyle
            };
            
            return result;
        }

        /// <summary>
        /// Returns null when the module has no group contribution, so GroupCurve in the result may
        /// be null and readers must check it.
        /// </summary>
        private SumEqThumbnailCurve CreateGroupCurve(DriveModule module)
        {
            SumEqThumbnailCurve curve;
            if (module.GroupContribution == null)
            {
                curve = null;
            }
            else
            {
                var frequencyResponse = new SummedFrequencyResponseCollection("input.eq.group.sum.response/" + module.LogicalName, _eventAggregator);
                // Hands the new summed collection to the module's group contribution model, which
                // supplies what the group curve sums.
                module.GroupContribution.Attach(frequencyResponse);
                curve = _curveBuilder.CreateThumbnailSumCurve(
                   name: "Tune/Input/Group/Sum.curve/" + module.LogicalName,
                   label: "Group Sum Curve",
                   lineBrush: _brushFactory.CreateGroupSigmaLineBrush(),
                   responses: frequencyResponse,
                   minResponse: -15.0,
                   maxResponse: 15.0
                   );
            }

            return curve;
        }

        /// <summary>
        /// The FIR high shelf takes its slope from _firHighShelfSlope, fixed in the constructor,
        /// rather than from a channel input.
        /// </summary>
        private IThumbnailFrequencyResponseCalculator CreateFirHighShelf(IInputDspModel channel, string oemId)
        {
            var calcFactory = new ShelfFilterCofficientsCalculatorFactory();
            var name = "thumb high shelf";
            // Single throws if the channel has no FirHighShelfEqParameters entry, or more than
            // one.
            var parameters = channel.EqCurveParameters.OfType<FirHighShelfEqParameters>().Single();
            var provider = new EntityPickerProvider(parameters.Values);

            var qhideFreq = provider.FetchOne<EqHighShelfFirHideFrequencyInput>();
            var qfreq = provider.FetchOne<EqHighShelfFirFrequencyInput>();
            var qhideGain = provider.FetchOne<EqHighShelfFirHideGainInput>();
            var qgain = provider.FetchOne<EqHighShelfFirGainInput>();
            var qenable = provider.FetchOne<EqHighShelfFirEnableInput>();
            var qhideenable = provider.FetchOne<EqHighShelfFirHideEnableInput>();
            // Cloning gives each response its own copy of the configured range instead of the
            // shared configuration instance.
            var freqRange = (ResponseFreqRangeCollection)_config.EqResponseRange.Clone();
            var frequencyResponse = new FrequencyResponseCollection(name, freqRange);
            var pole = freqRange.FindAfterOrDefault(qfreq.Value);

            var hideLevelEvaluatorCtx = _hideEvaluatorFactory.CreateExport();
            var filterPolicyCtx = _allPassFilterPolicyFactory.CreateExport();
            var hideLevelEvaluator = hideLevelEvaluatorCtx.Value;
            hideLevelEvaluator.DeviceOemId = oemId;
            // The lambda captures the inputs and reads their current values on every call. The
            // order here is hide frequency, hide enable, hide gain.
            hideLevelEvaluator.FetchState = () => new int[] { qhideFreq.Value, qhideenable.Value, qhideGain.Value };

            var calculator = calcFactory.CreateHighShelf(false, new BiquadConformalMapFactory());
            // This calculator gets the hide evaluator context but no all-pass policy context,
            // unlike the bells and low shelves.
            var frf = new InputFirHighShelfThumbnailCurveResponseCalculator(
                qgain,
                qhideGain,
                qfreq,
                qhideFreq,
                qenable,
                qhideenable,
                frequencyResponse,
                calculator,
                hideLevelEvaluatorCtx,
                _firHighShelfSlope
                );
            return frf;
        }

        private List<IThumbnailFrequencyResponseCalculator> CreateLowShelfs(IInputDspModel channel, string oemId)
        {
            var calcFactory = new ShelfFilterCofficientsCalculatorFactory();
            var thumbnailCalculators = new List<IThumbnailFrequencyResponseCalculator>();
            // Ordering by Index keeps the shelves in index order; the names are one-based, so
            // Index 0 becomes "thumb Low shelf 1".
            var parameters = channel.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy((i) => i.Index);
            foreach (var parameter in parameters)
            {
                string name = $"thumb Low shelf {parameter.Index + 1}";
                var provider = new EntityPickerProvider(parameter.Values);
                var qhideFreq = provider.FetchOne<EqLowShelfHideFrequencyInput>();
                var qfreq = provider.FetchOne<EqLowShelfFrequencyInput>();
                var qhideGain = provider.FetchOne<EqLowShelfHideGainInput>();
                var qgain = provider.FetchOne<EqLowShelfGainInput>();
                var qhideSlope = provider.FetchOne<EqLowShelfHideSlopeInput>();
                var qslope = provider.FetchOne<EqLowShelfSlopeInput>();
                var freqRange = (ResponseFreqRangeCollection)_config.EqResponseRange.Clone();
                var frequencyResponse = new FrequencyResponseCollection(name, freqRange);
                var pole = freqRange.FindAfterOrDefault(qfreq.Value);
                // Each shelf gets its own pair of exports, created per iteration and handed to
                // that shelf's calculator rather than kept by the factory.
                var hideLevelEvaluatorCtx = _hideEvaluatorFactory.CreateExport();
                var filterPolicyCtx = _allPassFilterPolicyFactory.CreateExport();
                var hideLevelEvaluator = hideLevelEvaluatorCtx.Value;
                hideLevelEvaluator.DeviceOemId = oemId;
                // The values are read in the order hide frequency, hide slope, hide gain.
                hideLevelEvaluator.FetchState = () => new int[] { qhideFreq.Value, qhideSlope.Value, qhideGain.Value };

                var calculator = calcFactory.CreateLowShelf(false, new BiquadConformalMapFactory());
                var frf = new InputLowShelfThumbnailCurveResponseCalculator(
                    qgain,
                    qhideGain,
                    qfreq,
                    qhideFreq,
                    qslope,
                    qhideSlope,
                    frequencyResponse,
                    calculator,
                    filterPolicyCtx,
                    hideLevelEvaluatorCtx
                    );
                thumbnailCalculators.Add(frf);
            }

            return thumbnailCalculators;
        }

        private IThumbnailFrequencyResponseCalculator CreateInputHighPass(IInputDspModel channel, string oemId)
        {
            var hpfCalc = new XoverCoefficientsCalculator(new BiquadConformalMapFactory());
            // Single throws unless the channel has exactly one InputHighPassEqParameters entry.
            var parameters = channel.EqCurveParameters.OfType<InputHighPassEqParameters>().Single();
            var provider = new EntityPickerProvider(parameters.Values);
            var qfreq = provider.FetchOne<HpfFrequency>();
            var qhideFreq = provider.FetchOne<HpfHideFrequency>();
            var qshape = provider.FetchOne<HpfShape>();
            var qhideShape = provider.FetchOne<HpfHideShape>();

            // Takes the second quantised frequency value as the detune threshold; First throws if
            // there are fewer than two values. isDetuneActive is true when the current frequency
            // is at or below that threshold.
            var qhpfDetune = (IQuantisedDoubleValue)qfreq.QuantisedValues.Skip(1).First();
            bool isDetuneActive = qfreq.Value <= qhpfDetune.Value;

            // Snaps the current frequency to the quantised value under EqualOrJustBelow, using
            // the factory held for this instance's lifetime.
            var findNearestQantDblFact = _findNearestQantDblLtc.Value.Create(FindNearestQuantisedValuePolicy.EqualOrJustBelow, qfreq.QuantisedValues);
            var fHz = findNearestQantDblFact.Parse(qfreq.Value);
            var freqRange = (ResponseFreqRangeCollection)_config.EqResponseRange.Clone();
            var frequencyResponse = new FrequencyResponseCollection("HPF", freqRange);
            var pole = freqRange.FindAfterOrDefault(fHz.Value);
            var hideLevelEvaluatorCtx = _hideEvaluatorFactory.CreateExport();
            hideLevelEvaluatorCtx.Value.DeviceOemId = oemId;
            // The high pass exposes only two hide inputs to its evaluator: frequency, then shape.
            hideLevelEvaluatorCtx.Value.FetchState = () => new int[] { qhideFreq.Value, qhideShape.Value };

            // The high pass gets freqRange directly as well as inside frequencyResponse, and
            // receives no all-pass policy context.
            var hp = new InputHighPassParamsFrequencyResponseCalculator(
                qfreq,
                qhideFreq,
                qshape,
                qhideShape,
                hpfCalc,
                freqRange,
                frequencyResponse,
                qhpfDetune,
                hideLevelEvaluatorCtx
                );
            return hp;
        }

        private List<IThumbnailFrequencyResponseCalculator> CreateBells(IInputDspModel channel, string oemId)
        {
            var thumbnailCalculators = new List<IThumbnailFrequencyResponseCalculator>();
            // ToList materialises the ordered bells once before the loop.
            var qBells = channel.EqCurveParameters.OfType<BellEqParameters>().OrderBy((i) => i.Index).ToList();
            foreach (var qBell in qBells)
            {
                // Each bell gets a new coefficient calculator, so no calculator is shared between
                // bells.
                var calculator = new BellFilterCofficientsCalculator(new BiquadConformalMapFactory());
                var provider = new EntityPickerProvider(qBell.Values);
                var qfreq = provider.FetchOne<BellFrequencyInput>();
                var qgain = provider.FetchOne<BellGainInput>();
                var qwidth = provider.FetchOne<BellWidthInput>();
                var qhideFreq = provider.FetchOne<BellHideFrequency>();
                var qhideGain = provider.FetchOne<BellHideGain>();
                var qhideWidth = provider.FetchOne<BellHideWidth>();

                // The name is one-based: Index 0 becomes "Thumb.Bell 1".
                string name = $"Thumb.Bell {qBell.Index + 1}";
                var freqRange = (ResponseFreqRangeCollection)_config.EqResponseRange.Clone();
                var frequencyResponse = new FrequencyResponseCollection(name, freqRange);
                var pole = freqRange.FindAfterOrDefault(qfreq.Value);

                // The bell calculator disposes both of these contexts in its own Dispose, so it
                // takes them over here.
                var hideLevelEvaluatorCtx = _hideEvaluatorFactory.CreateExport();
                var filterPolicyCtx = _allPassFilterPolicyFactory.CreateExport();
                var hideLevelEvaluator = hideLevelEvaluatorCtx.Value;
                hideLevelEvaluator.DeviceOemId = oemId;
                // The values are read in the order hide frequency, hide width, hide gain.
                hideLevelEvaluator.FetchState = () => new int[] { qhideFreq.Value, qhideWidth.Value, qhideGain.Value };
                var frf = new InputBellThumbnailCurveResponseCalculator(
                    qgain,
                    qhideGain,
                    qfreq,
                    qhideFreq,
                    qwidth,
                    qhideWidth,
                    frequencyResponse,
                    calculator,
                    filterPolicyCtx,
                    hideLevelEvaluatorCtx
                    );
                
                thumbnailCalculators.Add(frf);
            }

            return thumbnailCalculators;
        }

        /// <summary>
        /// Only the find-nearest context is released here. The factory keeps no reference to the
        /// calculators, curves or results it builds, so disposing them is left to whoever holds
        /// them.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _findNearestQantDblLtc.DisposeOf();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);

            GC.SuppressFinalize(this);
        }
    }
}
