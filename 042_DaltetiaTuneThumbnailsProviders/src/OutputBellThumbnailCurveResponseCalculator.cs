/*
 * Keeps one bell filter's thumbnail frequency response in step with its gain, frequency and width
 * entities. A change to any of those restarts a consolidation trigger, which later recomputes on a
 * thread-pool task; a change to a hide value instead re-runs the hide evaluator, whose MakeHidden
 * and MakeVisible callbacks flatten the response or recompute it. The object holds the all-pass
 * policy and hide evaluator exports and releases them, along with its six event handlers, on
 * Dispose.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Security;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.Tune.Thumbnails.Providers
{
  internal sealed class OutputBellThumbnailCurveResponseCalculator : IThumbnailFrequencyResponseCalculator, IDisposable
  {
    private readonly ExportLifetimeContext<HideLevelEvaluatorProvider> _hideEvalLtc;
    private readonly ExportLifetimeContext<IAllPassFilterPolicyProvider> _filterLtc;
    private readonly BellFilterCofficientsCalculator _calculator;
    private readonly BellGainOutput _gain;
    private readonly BellHideGain _hideGain;
    private readonly BellFrequencyOutput _freq;
    private readonly BellHideFrequency _hideFreq;
    private readonly BellWidthOutput _width;
    private readonly BellHideWidth _hideWidth;
    /// <summary>
    /// Every parameter change restarts it; when it fires, ComputeResponse runs through Task.Run, so
    /// the response updates off the thread that raised the change.
    /// </summary>
    private readonly EventConsolidationTrigger _consolidator;
    private bool _isDisposed;
    /// <summary>
    /// Set only by the evaluator callbacks; ComputeResponse reads it so that a recompute still
    /// pending after hiding still produces a flat line.
    /// </summary>
    private bool _isHidden;

    public OutputBellThumbnailCurveResponseCalculator(BellGainOutput gain,
      BellHideGain hideGain,
      BellFrequencyOutput freq,
      BellHideFrequency hideFreq,
      BellWidthOutput width,
      BellHideWidth hideWidth,
      FrequencyResponseCollection frequencyResponse,
      BellFilterCofficientsCalculator calculator,
      ExportLifetimeContext<IAllPassFilterPolicyProvider> filterLtc,
      ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
    {
      _hideEvalLtc = hideEvalLtc;
      _filterLtc = filterLtc;
      _calculator = calculator;
      _gain = gain;
      _hideGain = hideGain;
      _freq = freq;
      _hideFreq = hideFreq;
      _width = width;
      _hideWidth = hideWidth;
      FrequencyResponse = frequencyResponse;
      Name = FrequencyResponse.Name;
      _gain.PropertyChanged += CurveParamsChanged;
      _freq.PropertyChanged += CurveParamsChanged;
      _width.PropertyChanged += CurveParamsChanged;
      _hideGain.PropertyChanged += CurveHidesChanged;
      _hideFreq.PropertyChanged += CurveHidesChanged;
      _hideWidth.PropertyChanged += CurveHidesChanged;
      // The callbacks must be assigned before Evaluate runs below, since the evaluator reaches
      // this object only through them.
      _hideEvalLtc.Value.MakeHidden = () =>
      {
        _isHidden = true;
        FrequencyResponse.Flatten();
      };
      _hideEvalLtc.Value.MakeVisible = () =>
      {
        _isHidden = false;
        ComputeResponse();
      };
      _consolidator = new EventConsolidationTrigger(() => Task.Run(() => ComputeResponse()));

      // Runs once, after every handler and callback exists, so whichever callback it invokes acts
      // on a fully built object.
      _hideEvalLtc.Value.Evaluate();
    }

    /// <summary>
    /// Flattens when the all-pass policy reports activation for the current gain or when hidden;
    /// otherwise computes biquads from frequency, gain and width. It runs both from thread-pool
    /// tasks and from the thread that calls MakeVisible.
    /// </summary>
    private void ComputeResponse()
    {
      if (_filterLtc.Value.IsActivated(_gain.Value) || _isHidden)
      {
        FrequencyResponse.Flatten();
      }
      else
      {
        var biquads = _calculator.Calc(_freq.Value, _gain.Value, _width.Value);
        FrequencyResponse.Evaluate(biquads);
      }
    }
    /// <summary>
    /// Hide changes do not recompute directly; the evaluator decides between hiding and showing.
    /// </summary>
    private void CurveHidesChanged(object sender, PropertyChangedEventArgs e)
    {
      _hideEvalLtc.Value.Evaluate();
    }

    private void CurveParamsChanged(object sender, PropertyChangedEventArgs e)
    {
      _consolidator.Restart();
    }

    public string Name { get; }

    public FrequencyResponseCollection FrequencyResponse { get; }

    /// <summary>
    /// Guarded by _isDisposed, so repeat calls do nothing; unhooking the handlers stops the
    /// entities from referencing this object.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        if (disposing)
        {
          _gain.PropertyChanged -= CurveParamsChanged;
          _freq.PropertyChanged -= CurveParamsChanged;
          _width.PropertyChanged -= CurveParamsChanged;
          _hideGain.PropertyChanged -= CurveHidesChanged;
          _hideFreq.PropertyChanged -= CurveHidesChanged;
          _hideWidth.PropertyChanged -= CurveHidesChanged;
          _filterLtc.Dispose();
          _hideEvalLtc.Dispose();
        }

        _isDisposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }
  }
}
