/*
 * Draws a thumbnail frequency-response curve for a FIR high-shelf input stage from its gain,
 * frequency and enable inputs, plus a slope fixed at construction. Changes to gain, frequency or
 * enable restart an event-consolidation trigger, whose action recomputes the curve on a
 * thread-pool task. Changes to the three hide inputs ask the hide-level evaluator to decide
 * visibility, and it reports back through the MakeHidden and MakeVisible callbacks installed here.
 * Both paths end in FrequencyResponse being either evaluated from calculated coefficients or
 * flattened. Dispose detaches the six handlers and releases the evaluator's lifetime context.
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
  internal sealed class InputFirHighShelfThumbnailCurveResponseCalculator : IThumbnailFrequencyResponseCalculator
  {

    /// <summary>
    /// Copied from the quantised value once in the constructor, so later changes to that value
    /// never reach this curve.
    /// </summary>
    private readonly double _firHighShelfSlope;

    private readonly ExportLifetimeContext<HideLevelEvaluatorProvider> _hideEvalLtc;
    private readonly IFilterCofficientsCalculator _calculator;

    private readonly EqHighShelfFirGainInput _gain;
    private readonly EqHighShelfFirHideGainInput _hideGain;
    private readonly EqHighShelfFirFrequencyInput _freq;
    private readonly EqHighShelfFirHideFrequencyInput _hideFreq;
    private readonly EqHighShelfFirEnableInput _enable;
    private readonly EqHighShelfFirHideEnableInput _hideEnabled;
    private readonly EventConsolidationTrigger _consolidator;
    private bool _isDisposed;
    /// <summary>
    /// Starts false, so nothing is drawn until the evaluator calls MakeVisible.
    /// </summary>
    private bool _isVisible;

    public InputFirHighShelfThumbnailCurveResponseCalculator(EqHighShelfFirGainInput gain, EqHighShelfFirHideGainInput hideGain, EqHighShelfFirFrequencyInput freq, EqHighShelfFirHideFrequencyInput hideFreq, EqHighShelfFirEnableInput enabled, EqHighShelfFirHideEnableInput hideEnabled, FrequencyResponseCollection frequencyResponse, IFilterCofficientsCalculator calculator, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc, IQuantisedDoubleValue firHighShelfSlope)
    {
      _firHighShelfSlope = firHighShelfSlope.Value;
      _hideEvalLtc = hideEvalLtc;
      _calculator = calculator;

      _gain = gain;
      _hideGain = hideGain;
      _freq = freq;
      _hideFreq = hideFreq;
      _enable = enabled;
      _hideEnabled = hideEnabled;
      FrequencyResponse = frequencyResponse;
      Name = FrequencyResponse.Name;

      _gain.PropertyChanged += CurveParamsChanged;
      _freq.PropertyChanged += CurveParamsChanged;
      _enable.PropertyChanged += CurveParamsChanged;
      _hideGain.PropertyChanged += CurveHidesChanged;
      _hideFreq.PropertyChanged += CurveHidesChanged;
      _hideEnabled.PropertyChanged += CurveHidesChanged;
      // Installed before the Evaluate call at the end of the constructor, so the first visibility
      // decision lands in these callbacks.
      _hideEvalLtc.Value.MakeHidden = () =>
      {
        _isVisible = false;
        FrequencyResponse.Flatten();
      };
      _hideEvalLtc.Value.MakeVisible = () =>
      {
        _isVisible = true;
        ComputeResponse();
      };
      // Parameter changes go through this trigger, and its action runs ComputeResponse via
      // Task.Run, so the recomputation happens off the raising thread.
      _consolidator = new EventConsolidationTrigger(() => Task.Run(() => ComputeResponse()));
      _hideEvalLtc.Value.Evaluate();
    }

    private void ComputeResponse()
    {
      // A disabled stage or a hidden curve both give a flat response; coefficients are calculated
      // only when both checks pass.
      if (_enable.Value && _isVisible)
      {
        var coef = _calculator.Calc(_freq.Value, _gain.Value, _firHighShelfSlope);
        FrequencyResponse.Evaluate(coef);
      }
      else
        FrequencyResponse.Flatten();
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
      // This guard makes a second Dispose call do nothing.
      if (!_isDisposed)
      {
        if (disposing)
        {
          _gain.PropertyChanged -= CurveParamsChanged;
          _freq.PropertyChanged -= CurveParamsChanged;
          _enable.PropertyChanged -= CurveParamsChanged;
          _hideGain.PropertyChanged -= CurveHidesChanged;
          _hideFreq.PropertyChanged -= CurveHidesChanged;
          _hideEnabled.PropertyChanged -= CurveHidesChanged;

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
