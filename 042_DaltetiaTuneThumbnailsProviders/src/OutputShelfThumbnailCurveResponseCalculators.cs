/*
 * Computes the frequency response drawn for an output shelf thumbnail. Two sealed classes adapt
 * the high- and low-shelf output entities to one base by passing getters for gain, frequency and
 * slope plus the entities to watch. The base delays recomputation after parameter changes through
 * a consolidation trigger, routes hide changes to the hide-level evaluator, and writes a flat or
 * calculated response into the shared FrequencyResponseCollection. Dispose unhooks everything and
 * releases both lifetime contexts.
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
  /// <summary>
  /// Thumbnail curve for the output high-shelf (built by OutputEqThumbnailCurveFactory).
  /// </summary>
  internal sealed class OutputHighShelfThumbnailCurveResponseCalculator : OutputShelfThumbnailCurveResponseCalculatorBase
  {
    /// <summary>
    /// The getters read each entity's Value when a response is computed, not when this object is
    /// built; gain, freq and slope are watched as parameters and their hide entities as hide
    /// switches.
    /// </summary>
    public OutputHighShelfThumbnailCurveResponseCalculator(EqHighShelfGainOutput gain, EqHighShelfHideGainOutput hideGain, EqHighShelfFrequencyOutput freq, EqHighShelfHideFrequencyOutput hideFreq, EqHighShelfSlopeOutput slope, EqHighShelfHideSlopeOutput hideSlope, FrequencyResponseCollection frequencyResponse, IFilterCofficientsCalculator calculator, ExportLifetimeContext<IAllPassFilterPolicyProvider> filterLtc, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
      : base(() => gain.Value, () => freq.Value, () => slope.Value, new EntityBase[] { gain, freq, slope }, new EntityBase[] { hideGain, hideFreq, hideSlope }, frequencyResponse, calculator, filterLtc, hideEvalLtc)
    {
    }
  }

  /// <summary>
  /// Thumbnail curve for the output low-shelf (built by OutputEqThumbnailCurveFactory).
  /// </summary>
  internal sealed class OutputLowShelfThumbnailCurveResponseCalculator : OutputShelfThumbnailCurveResponseCalculatorBase
  {
    public OutputLowShelfThumbnailCurveResponseCalculator(EqLowShelfGainOutput gain, EqLowShelfHideGainOutput hideGain, EqLowShelfFrequencyOutput freq, EqLowShelfHideFrequencyOutput hideFreq, EqLowShelfSlopeOutput slope, EqLowShelfHideSlopeOutput hideSlope, FrequencyResponseCollection frequencyResponse, IFilterCofficientsCalculator calculator, ExportLifetimeContext<IAllPassFilterPolicyProvider> filterLtc, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
      : base(() => gain.Value, () => freq.Value, () => slope.Value, new EntityBase[] { gain, freq, slope }, new EntityBase[] { hideGain, hideFreq, hideSlope }, frequencyResponse, calculator, filterLtc, hideEvalLtc)
    {
    }
  }

  /// <summary>
  /// Works as InputLowShelfThumbnailCurveResponseCalculator: flat while hidden or while the all-pass
  /// policy is activated for the gain; gain, frequency and slope changes recompute after the
  /// consolidation delay, hide changes re-evaluate at once. Owns both lifetime contexts.
  /// </summary>
  internal abstract class OutputShelfThumbnailCurveResponseCalculatorBase : IThumbnailFrequencyResponseCalculator, IDisposable
  {
    private readonly Func<double> _gain;
    private readonly Func<double> _freq;
    private readonly Func<double> _slope;
    /// <summary>
    /// Kept only to subscribe in the constructor and unsubscribe in Dispose.
    /// </summary>
    private readonly EntityBase[] _params;
    private readonly EntityBase[] _hides;
    private readonly IFilterCofficientsCalculator _calculator;
    private readonly ExportLifetimeContext<IAllPassFilterPolicyProvider> _filterLtc;
    private readonly ExportLifetimeContext<HideLevelEvaluatorProvider> _hideEvalLtc;
    private readonly EventConsolidationTrigger _consolidator;
    /// <summary>
    /// Set only by the MakeHidden and MakeVisible callbacks and read by ComputeResponse, so a
    /// delayed recomputation that runs while hidden still yields a flat curve.
    /// </summary>
    private bool _isHidden;
    private bool _isDisposed;

    protected OutputShelfThumbnailCurveResponseCalculatorBase(Func<double> gain, Func<double> freq, Func<double> slope, EntityBase[] parameters, EntityBase[] hides, FrequencyResponseCollection frequencyResponse, IFilterCofficientsCalculator calculator, ExportLifetimeContext<IAllPassFilterPolicyProvider> filterLtc, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
    {
      _gain = gain;
      _freq = freq;
      _slope = slope;
      _params = parameters;
      _hides = hides;
      _calculator = calculator;
      _filterLtc = filterLtc;
      _hideEvalLtc = hideEvalLtc;
      FrequencyResponse = frequencyResponse;
      Name = frequencyResponse.Name;

      foreach (var i in _params) i.PropertyChanged += CurveParamsChanged;
      foreach (var i in _hides) i.PropertyChanged += CurveHidesChanged;

      // Both callbacks are assigned before the Evaluate call below, which may invoke one of them
      // to set the initial state.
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
      // When the trigger fires, ComputeResponse runs on a thread-pool task; reached through
      // MakeVisible it runs on the caller's thread instead.
      _consolidator = new EventConsolidationTrigger(() => Task.Run(() => ComputeResponse()));

      // Apart from this call, the constructor computes no response, since ComputeResponse is
      // reached only from MakeVisible or the trigger.
      _hideEvalLtc.Value.Evaluate();
    }

    public string Name { get; }

    public FrequencyResponseCollection FrequencyResponse { get; }

    private void ComputeResponse()
    {
      // A flattened curve never calls the calculator; otherwise the calculator's result for the
      // current frequency, gain and slope, in that argument order, is evaluated into the
      // collection.
      if (_filterLtc.Value.IsActivated(_gain()) || _isHidden)
        FrequencyResponse.Flatten();
      else
        FrequencyResponse.Evaluate(_calculator.Calc(_freq(), _gain(), _slope()));
    }

    private void CurveHidesChanged(object sender, PropertyChangedEventArgs e) => _hideEvalLtc.Value.Evaluate();

    private void CurveParamsChanged(object sender, PropertyChangedEventArgs e) => _consolidator.Restart();

    public void Dispose()
    {
      // The flag makes repeat calls no-ops, so the consolidator and lifetime contexts are disposed
      // once; handlers are removed first, so parameter changes stop reaching the consolidator
      // before it is disposed.
      if (_isDisposed) return;
      foreach (var i in _params) i.PropertyChanged -= CurveParamsChanged;
      foreach (var i in _hides) i.PropertyChanged -= CurveHidesChanged;
      _consolidator.Dispose();
      _filterLtc.Dispose();
      _hideEvalLtc.Dispose();
      _isDisposed = true;
    }
  }
}
