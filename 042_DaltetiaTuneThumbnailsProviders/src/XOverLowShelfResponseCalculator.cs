/*
 * Maps a crossover low-pass filter's frequency and shape inputs to a thumbnail curve. The curve is
 * flattened when it is hidden or when the looked-up frequency is at or above a fixed out
 * frequency. Parameter changes run ParamsChanged directly. Hide changes run the hide-level
 * evaluator, whose MakeHidden callback flattens the curve and whose MakeVisible callback reruns
 * ParamsChanged. Dispose detaches the four handlers and releases the evaluator's lifetime context.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Security;
namespace Daltetia.Tune.Thumbnails.Providers
{
  /// <summary>
  /// Crossover low-pass thumbnail. Every change recomputes synchronously on the raising thread;
  /// hide changes re-evaluate visibility, and a hidden curve stays flat.
  /// </summary>
  internal sealed class XOverLowShelfResponseCalculator : IThumbnailFrequencyResponseCalculator, IDisposable
  {
    /// <summary>
    /// An upper bound: a looked-up frequency at or above this value counts as out, which mirrors
    /// the lower bound in the high-pass calculator.
    /// </summary>
    private readonly double _outFrequency;
    private readonly ResponseFreqRangeCollection _freqRange;
    private readonly FrequencyResponseCollection _response;
    private readonly XoverCoefficientsCalculator _calculator;
    private readonly LpfFrequency _frequency;
    private readonly LpfHideFrequency _hideFrequency;
    private bool disposedValue;
    private readonly LpfShape _shape;
    private readonly LpfHideShape _hideShape;
    private readonly ExportLifetimeContext<HideLevelEvaluatorProvider> _hideEvalLtc;
    /// <summary>
    /// Checked at the end of ParamsChanged rather than in the out test, so coefficients are still
    /// calculated while the curve is hidden.
    /// </summary>
    private bool _isHidden;

    public string Name => _response.Name;
    public FrequencyResponseCollection FrequencyResponse => _response;

    public XOverLowShelfResponseCalculator(LpfFrequency frequency, LpfHideFrequency hideFrequency, LpfShape shape, LpfHideShape hideShape, double outFrequency, FrequencyResponseCollection response, ResponseFreqRangeCollection freqRange, XoverCoefficientsCalculator calculator, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
    {
      _outFrequency = outFrequency;
      _freqRange = freqRange;
      _response = response;
      _calculator = calculator;

      _frequency = frequency;
      _hideFrequency = hideFrequency;
      _shape = shape;
      _hideShape = hideShape;
      _hideEvalLtc = hideEvalLtc;
      _hideEvalLtc.Value.MakeHidden = () =>
      {
        _isHidden = true;
        _response.Flatten();
      };
      _hideEvalLtc.Value.MakeVisible = () =>
      {
        _isHidden = false;
        // ParamsChanged ignores both arguments, so nulls are passed.
        ParamsChanged(null, null);
      };
      // Evaluated before subscribing so the curve is drawn once at construction.
      _hideEvalLtc.Value.Evaluate();
      _frequency.PropertyChanged += ParamsChanged;
      _hideFrequency.PropertyChanged += HidesChanged;
      _shape.PropertyChanged += ParamsChanged;
      _hideShape.PropertyChanged += HidesChanged;
    }

    private void ParamsChanged(object sender, PropertyChangedEventArgs e)
    {
      // The raw frequency is looked up in the range with FindAfterOrDefault, and the result's
      // Frequency feeds both the out test and the coefficients.
      var freq = _freqRange.FindAfterOrDefault(_frequency.Value);
      // For example, with _outFrequency 20000, a looked-up frequency of 20000 is out and flattens
      // the curve, while 19000 is drawn when the curve is visible.
      var isOut= freq.Frequency >= _outFrequency;
      // Coefficients are evaluated only when isOut is false, so a drawn curve always comes from
      // isOffAtEnd false.
      Biquad[] coef = _calculator.Calc(
  shape: (XoverShape)_shape.Value,
  isHighPass: false,
  isOffAtEnd: isOut,
  freq: freq.Frequency,
  gain: 0
  );
      if (isOut || _isHidden)
        _response.Flatten();
      else
        _response.Evaluate(coef);
    }
    private void HidesChanged(object sender, PropertyChangedEventArgs e) => _hideEvalLtc.Value.Evaluate();
   private void Dispose(bool disposing)
    {
      // This guard makes repeated Dispose calls do nothing; the handlers are detached before the
      // lifetime context is released.
      if (!disposedValue)
      {
        if (disposing)
        {
          _frequency.PropertyChanged -= ParamsChanged;
          _hideFrequency.PropertyChanged -= HidesChanged;
          _shape.PropertyChanged -= ParamsChanged;
          _hideShape.PropertyChanged -= HidesChanged;
          _hideEvalLtc.Dispose();
        }
        disposedValue = true;
      }
    }
    public void Dispose()
    {
      // DO NOT ALTER THIS CODE
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }
  }
}
