/*
 * Maps a crossover high-pass filter's frequency and shape inputs to a thumbnail curve. The curve
 * is flattened when it is hidden or when the looked-up frequency is at or below a fixed out
 * frequency. Parameter changes go straight to ParamsChanged, which calculates coefficients and
 * updates the response. Hide changes run the hide-level evaluator, whose MakeHidden callback
 * flattens the curve and whose MakeVisible callback reruns ParamsChanged. Dispose detaches the
 * four handlers and releases the evaluator's lifetime context.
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
  /// Crossover high-pass thumbnail. Every change recomputes synchronously on the raising thread,
  /// with no consolidation; hide changes re-evaluate visibility, and a hidden curve stays flat.
  /// </summary>
  internal sealed class XOverHighShelfResponseCalculator : IThumbnailFrequencyResponseCalculator, IDisposable
  {
    private readonly ResponseFreqRangeCollection _freqRange;
    /// <summary>
    /// Fixed at construction; a looked-up frequency at or below this value counts as out.
    /// </summary>
    private readonly double _outFrequency;
    private readonly FrequencyResponseCollection _response;
    private readonly XoverCoefficientsCalculator _calculator;
    private readonly HpfFrequency _frequency;
    private readonly HpfHideFrequency _hideFrequency;
    private readonly HpfShape _shape;
    private readonly HpfHideShape _hideShape;
    private readonly ExportLifetimeContext<HideLevelEvaluatorProvider> _hideEvalLtc;
    /// <summary>
    /// Folded into isOut in ParamsChanged, so a parameter change while the curve is hidden still
    /// leaves it flat.
    /// </summary>
    private bool _isHidden;
    private bool disposedValue;

    public string Name => _response.Name;
    public FrequencyResponseCollection FrequencyResponse => _response;

    public XOverHighShelfResponseCalculator(HpfFrequency frequency, HpfHideFrequency hideFrequency, HpfShape shape, HpfHideShape hideShape, double outFrequency, FrequencyResponseCollection response, ResponseFreqRangeCollection freqRange, XoverCoefficientsCalculator calculator, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
    {
      _freqRange = freqRange;
      _outFrequency = outFrequency;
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
        // Null sender and args are fine here because ParamsChanged reads neither.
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
      // For example, with _outFrequency 20, a looked-up frequency of 20 is out and gives a flat
      // curve, while 25 is drawn unless the curve is hidden.
      var isOut = freq.Frequency <= _outFrequency || _isHidden;
      // Always high-pass, muted at the top end of the range.
      Biquad[] coef = _calculator.Calc(
  shape: (XoverShape)_shape.Value,
  isHighPass: true,
  isOffAtEnd: true,
  freq: freq.Frequency,
  gain: 0
  );
      if (isOut)
        _response.Flatten();
      else
        _response.Evaluate(coef);
    }
    private void HidesChanged(object sender, PropertyChangedEventArgs e) => _hideEvalLtc.Value.Evaluate();
    private void Dispose(bool disposing)
    {
      // This guard makes repeated Dispose calls do nothing.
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
