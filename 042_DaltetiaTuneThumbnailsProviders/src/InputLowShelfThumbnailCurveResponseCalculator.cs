/*
 * Draws a thumbnail curve for an input low-shelf EQ band from its gain, frequency and slope
 * inputs. Parameter changes restart an event-consolidation trigger, whose action runs
 * ComputeResponse on a thread-pool task. Hide-input changes re-run the hide-level evaluator, which
 * reports through the MakeHidden and MakeVisible callbacks set here. Besides hiding, an all-pass
 * filter policy held through a second lifetime context can flatten the curve depending on the
 * current gain. Dispose detaches the six handlers and releases both lifetime contexts.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Security;

namespace Daltetia.Tune.Thumbnails.Providers
{
  internal sealed class InputLowShelfThumbnailCurveResponseCalculator : IThumbnailFrequencyResponseCalculator
  {
    private readonly ExportLifetimeContext<HideLevelEvaluatorProvider> _hideEvalLtc;
    private readonly ExportLifetimeContext<IAllPassFilterPolicyProvider> _filterLtc;
    private readonly IFilterCofficientsCalculator _calculator;

    private readonly EqLowShelfGainInput _gain;
    private readonly EqLowShelfHideGainInput _hideGain;
    private readonly EqLowShelfFrequencyInput _freq;
    private readonly EqLowShelfHideFrequencyInput _hideFreq;
    private readonly EqLowShelfSlopeInput _slope;
    private readonly EqLowShelfHideSlopeInput _hideSlope;
    private readonly EventConsolidationTrigger _consolidator;
    private bool _isDisposed;
    /// <summary>
    /// Defaults to false, so the curve is treated as shown until MakeHidden runs.
    /// </summary>
    private bool _isHidden;

    public InputLowShelfThumbnailCurveResponseCalculator(EqLowShelfGainInput gain, EqLowShelfHideGainInput hideGain, EqLowShelfFrequencyInput freq, EqLowShelfHideFrequencyInput hideFreq, EqLowShelfSlopeInput slope, EqLowShelfHideSlopeInput hideSlope, FrequencyResponseCollection frequencyResponse, IFilterCofficientsCalculator calculator, ExportLifetimeContext<IAllPassFilterPolicyProvider> filterLtc, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
    {
      _hideEvalLtc = hideEvalLtc;
      _filterLtc = filterLtc;
      _calculator = calculator;

      _gain = gain;
      _hideGain = hideGain;
      _freq = freq;
      _hideFreq = hideFreq;
      _slope = slope;
      _hideSlope = hideSlope;
      FrequencyResponse = frequencyResponse;
      Name = FrequencyResponse.Name;


      _gain.PropertyChanged += CurveParamsChanged;
      _freq.PropertyChanged += CurveParamsChanged;
      _slope.PropertyChanged += CurveParamsChanged;
      _hideGain.PropertyChanged += CurveHidesChanged;
      _hideFreq.PropertyChanged += CurveHidesChanged;
      _hideSlope.PropertyChanged += CurveHidesChanged;

      // Hiding flattens directly without going through ComputeResponse, while showing recomputes
      // from the current input values.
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

      // Makes the first visibility decision, which either flattens the curve or draws it once,
      // synchronously.
      _hideEvalLtc.Value.Evaluate();
    }

    private void ComputeResponse()
    {
      // The policy is asked with the current gain; if it reports activation, the curve is flat
      // whatever the visibility.
      if (_filterLtc.Value.IsActivated(_gain.Value)||_isHidden)
        FrequencyResponse.Flatten();
      else
      {
        // Unlike the FIR shelf's fixed slope, the slope here is read live from its input at
        // compute time.
        var coef = _calculator.Calc(_freq.Value, _gain.Value, _slope.Value);
        FrequencyResponse.Evaluate(coef);
      }
    }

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

    private void Dispose(bool disposing)
    {
      if (!_isDisposed)
      {
        // Both lifetime contexts are owned by this object and are released after the handlers are
        // detached.
        if (disposing)
        {
          _gain.PropertyChanged -= CurveParamsChanged;
          _freq.PropertyChanged -= CurveParamsChanged;
          _slope.PropertyChanged -= CurveParamsChanged;
          _hideGain.PropertyChanged -= CurveHidesChanged;
          _hideFreq.PropertyChanged -= CurveHidesChanged;
          _hideSlope.PropertyChanged -= CurveHidesChanged;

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
