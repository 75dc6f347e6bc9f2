/*
 * Builds the thumbnail sum curve for one channel's output EQ. Each bell parameter set gets its own
 * calculator, ordered by Index, and the low shelf and high shelf get one each; every calculator
 * has its own cloned frequency range, response collection, hide evaluator and all-pass policy
 * export. The individual responses are subscribed to one summed collection, from which the curve
 * is built. The class is a shared part, and the only resource it holds itself is the
 * quantised-value factory export that the constructor creates and Dispose releases.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.Tune.Thumbnails.Providers
{
  [Export(typeof(IOutputEqThumbnailCurveFactory))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class OutputEqThumbnailCurveFactory : IOutputEqThumbnailCurveFactory, IDisposable
  {
    private readonly ResponseCurveBuilder _curveBuilder;
    private readonly IOutputEqCurvesBrushFactory _brushFactory;
    /// <summary>
    /// Created once in the constructor and released only in Dispose.
    /// </summary>
    private readonly ExportLifetimeContext<IFindNearestQuantisedDoubleValueProviderFactory> _findNearestQantDblLtc;
    private bool _isDisposed;
    private readonly ExportFactory<HideLevelEvaluatorProvider> _hideEvaluatorFactory;
    private readonly ExportFactory<IAllPassFilterPolicyProvider> _allPassFilterPolicyFactory;
    private readonly IThumbnailCurvesGraphingConfiguration _graphingConfig;
    private readonly IEventAggregator _eventAggregator;

    [ImportingConstructor]
    public OutputEqThumbnailCurveFactory(
      ExportFactory<IAllPassFilterPolicyProvider> allPassFilterPolicy,
      ExportFactory<HideLevelEvaluatorProvider> hideEvaluatorFactory,
      IQuantisedSequenceProvider quantizedSeqProvider,
      ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> findNearestQantDblAutoFact,
      IThumbnailCurvesGraphingConfiguration graphingConfig,
      IEventAggregator eventAggregator,
      IOutputEqCurvesBrushFactory brushFactory,
      ResponseCurveBuilder curveBuilder
      )
    {
      _eventAggregator = eventAggregator;
      _graphingConfig = graphingConfig;
      _hideEvaluatorFactory = hideEvaluatorFactory;
      _allPassFilterPolicyFactory = allPassFilterPolicy;
      _curveBuilder = curveBuilder;
      _brushFactory = brushFactory;
      _findNearestQantDblLtc = findNearestQantDblAutoFact.CreateExport();
      var slopeQuantizedValues = quantizedSeqProvider.Fetch(typeof(EqLowShelfSlopeOutput));
      var nearestSlopeQntDblProvider = _findNearestQantDblLtc.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, slopeQuantizedValues);
    }

    public IOutputEqThumbnailCurveResult Create(IOutputDspModel channel)
    {
      var item = channel;
      // The cast throws InvalidCastException if the device does not implement IDevice; the OEM id
      // read here goes to every hide evaluator.
      string oemId = ((Daltetia.IO.IDevice)channel.Device).DeviceInfo.OemBrandId;
      var freqInstances = new List<FrequencyResponseCollection>();
      var bellCalcs = CreateBells(item, oemId);
      var hsc = CreateLowShelf(item, oemId);
      var lsc = CreateHighShelf(item, oemId);

      // The summed list runs bells in index order, then hsc (built by CreateLowShelf), then lsc
      // (built by CreateHighShelf).
      freqInstances.AddRange(bellCalcs.Select(i => i.FrequencyResponse));
      freqInstances.Add(hsc.FrequencyResponse);
      freqInstances.Add(lsc.FrequencyResponse);

      var summedFrq = new SummedFrequencyResponseCollection("Output.eq.sum.response", _eventAggregator);
      
      summedFrq.Subscribe(freqInstances);
      
      // The sum curve uses the sigma line brush, unlike the crossover curve, which uses a
      // per-channel brush.
      var curve = _curveBuilder.CreateThumbnailSumCurve("Tune/Output/Sum.curve", "Sum Curve", _brushFactory.CreateSigmaLineBrush(), summedFrq, -15, 15);

      // The calculators go with the curve; the caller releases them with it.
      var output = new Result { Curve = curve, Calculators = bellCalcs.Concat(new[] { hsc, lsc }).ToList(), ChartStyle = _graphingConfig.EqChartStyle };
      return output;
    }

    /// <summary>
    /// Single() throws unless the channel has exactly one high-shelf parameter set; the six
    /// entities come from that set's values.
    /// </summary>
    private IThumbnailFrequencyResponseCalculator CreateHighShelf(IOutputDspModel channel, string oemId)
    {
      var hsqf = new ShelfFilterCofficientsCalculatorFactory();
      var eqPrms = channel.EqCurveParameters.OfType<HighShelfEqParameters>().Single();
      var header = $"out thumb high shelf";
      var picker = new EntityPickerProvider(eqPrms.Values);
      var hideFreq = picker.FetchOne<EqHighShelfHideFrequencyOutput>();
      var freq = picker.FetchOne<EqHighShelfFrequencyOutput>();
      var hideGain = picker.FetchOne<EqHighShelfHideGainOutput>();
      var eqGain = picker.FetchOne<EqHighShelfGainOutput>();
      var hideSlope = picker.FetchOne<EqHighShelfHideSlopeOutput>();
      var slope = picker.FetchOne<EqHighShelfSlopeOutput>();


      // Each calculator clones its own range, so no two responses share a range instance.
      var responseFreqRange = (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone();
      var frequencyResponse = new FrequencyResponseCollection(header, responseFreqRange);
      var anchor = responseFreqRange.FindAfterOrDefault(freq.Value);
      var hideEvalLtc = _hideEvaluatorFactory.CreateExport();
      var filterLtc = _allPassFilterPolicyFactory.CreateExport();

      hideEvalLtc.Value.DeviceOemId = oemId;
      // The state array holds the hide values in the order frequency, slope, gain.
      hideEvalLtc.Value.FetchState = () => new int[] { hideFreq.Value, hideSlope.Value, hideGain.Value };
      var calculator = hsqf.CreateHighShelf(false, new BiquadConformalMapFactory());
      return new OutputHighShelfThumbnailCurveResponseCalculator(eqGain, hideGain, freq, hideFreq, slope, hideSlope, frequencyResponse, calculator, filterLtc, hideEvalLtc);
    }

    /// <summary>
    /// Mirrors CreateHighShelf using the low-shelf entity types and a low-shelf coefficients
    /// calculator.
    /// </summary>
    private IThumbnailFrequencyResponseCalculator CreateLowShelf(IOutputDspModel channel, string oemId)
    {
      var hsqf = new ShelfFilterCofficientsCalculatorFactory();
      var eqPrms = channel.EqCurveParameters.OfType<LowShelfEqParameters>().Single();
      var header = $"out thumb Low shelf";
      var picker = new EntityPickerProvider(eqPrms.Values);
      var hideFreq = picker.FetchOne<EqLowShelfHideFrequencyOutput>();
      var freq = picker.FetchOne<EqLowShelfFrequencyOutput>();
      var hideGain = picker.FetchOne<EqLowShelfHideGainOutput>();
      var eqGain = picker.FetchOne<EqLowShelfGainOutput>();
      var hideSlope = picker.FetchOne<EqLowShelfHideSlopeOutput>();
      var slope = picker.FetchOne<EqLowShelfSlopeOutput>();


      var responseFreqRange = (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone();
      var frequencyResponse = new FrequencyResponseCollection(header, responseFreqRange);
      var anchor = responseFreqRange.FindAfterOrDefault(freq.Value);
      var hideEvalLtc = _hideEvaluatorFactory.CreateExport();
      var filterLtc = _allPassFilterPolicyFactory.CreateExport();

      hideEvalLtc.Value.DeviceOemId = oemId;
      hideEvalLtc.Value.FetchState = () => new int[] { hideFreq.Value, hideSlope.Value, hideGain.Value };
      var calculator = hsqf.CreateLowShelf(false, new BiquadConformalMapFactory());
      return new OutputLowShelfThumbnailCurveResponseCalculator(eqGain, hideGain, freq, hideFreq, slope, hideSlope, frequencyResponse, calculator, filterLtc, hideEvalLtc);
    }

    /// <summary>
    /// Ordering by Index fixes the list order whatever order the parameters are stored in; a
    /// channel with no bells gives an empty list.
    /// </summary>
    private List<IThumbnailFrequencyResponseCalculator> CreateBells(IOutputDspModel channel, string oemId)
    {
      var outCurves = new List<IThumbnailFrequencyResponseCalculator>();
      var bells = channel.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index).ToList();

      foreach (var item in bells)
      {
        // Unlike the crossover, where one coefficients calculator is shared, each bell gets its
        // own.
        var calculator = new BellFilterCofficientsCalculator(new BiquadConformalMapFactory());
        var picker = new EntityPickerProvider(item.Values);
        var freq = picker.FetchOne<BellFrequencyOutput>();
        var gain = picker.FetchOne<BellGainOutput>();
        var width = picker.FetchOne<BellWidthOutput>();
        var hideFreq = picker.FetchOne<BellHideFrequency>();
        var hideGain = picker.FetchOne<BellHideGain>();
        var hideWidth = picker.FetchOne<BellHideWidth>();
        // The display name is one-based: Index 0 gives "Thumb.Bell 1".
        var thumbName = $"Thumb.Bell {item.Index + 1}";

        var responseFreqRange = (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone();
        var frequencyResponse = new FrequencyResponseCollection(thumbName, responseFreqRange);
        var anchor = responseFreqRange.FindAfterOrDefault(freq.Value);
        var hideEvalLtc = _hideEvaluatorFactory.CreateExport();
        var filterLtc = _allPassFilterPolicyFactory.CreateExport();

        hideEvalLtc.Value.DeviceOemId = oemId;
        // The locals are declared inside the loop body, so each closure reads its own bell's hide
        // entities, in the order frequency, width, gain.
        hideEvalLtc.Value.FetchState = () => new int[] { hideFreq.Value, hideWidth.Value, hideGain.Value };
        var bellCalc = new OutputBellThumbnailCurveResponseCalculator(gain, hideGain, freq, hideFreq, width, hideWidth, frequencyResponse, calculator, filterLtc, hideEvalLtc);

        outCurves.Add(bellCalc);
      }
      return outCurves;
    }

    /// <summary>
    /// Only the export this factory created is released here; the calculators it built are not
    /// tracked by it.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        if (disposing)
        {
          _findNearestQantDblLtc.DisposeOf();
        }
        _isDisposed = true;
      }
    }
    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Internal setters mean only this assembly fills the result.
    /// </summary>
    private class Result : IOutputEqThumbnailCurveResult
    {
      public SumEqThumbnailCurve Curve { get; internal set; }

      public IReadOnlyList<IThumbnailFrequencyResponseCalculator> Calculators { get; internal set; }

      public ThumbnailChartStyleInfo ChartStyle { get; internal set; }
    }
  }
}
