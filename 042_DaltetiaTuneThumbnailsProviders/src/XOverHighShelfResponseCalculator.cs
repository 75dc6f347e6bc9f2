using System;
using System.ComponentModel;
using Daltetia.Data;
using Daltetia.Graphing.Services;
namespace Daltetia.Tune.Thumbnails.Providers
{
  /// <summary>
  /// Crossover high-pass thumbnail. Every change, including the hide inputs, recomputes
  /// synchronously on the raising thread, with no consolidation.
  /// </summary>
  internal sealed class XOverHighShelfResponseCalculator : IThumbnailFrequencyResponseCalculator
  {
    private readonly ResponseFreqRangeCollection _freqRange;
    private readonly double _outFrequency;
    private readonly FrequencyResponseCollection _response;
    private readonly XoverCoefficientsCalculator _calculator;
    private readonly HpfFrequency _frequency;
    private readonly HpfHideFrequency _hideFrequency;
    private readonly HpfShape _shape;
    private readonly HpfHideShape _hideShape;
    private bool disposedValue;

    public string Name => _response.Name;
    public FrequencyResponseCollection FrequencyResponse => _response;

    public XOverHighShelfResponseCalculator(HpfFrequency frequency, HpfHideFrequency hideFrequency, HpfShape shape, HpfHideShape hideShape, double outFrequency, FrequencyResponseCollection response, ResponseFreqRangeCollection freqRange, XoverCoefficientsCalculator calculator)
    {
      _freqRange = freqRange;
      _outFrequency = outFrequency;
      _response = response;
      _calculator = calculator;

      _frequency = frequency;
      _hideFrequency = hideFrequency;
      _shape = shape;
      _hideShape = hideShape;
      // Called before subscribing so the curve is drawn once at construction. The null sender and
      // args are unused.
      ParamsChanged(null, null);
      _frequency.PropertyChanged += ParamsChanged;
      _hideFrequency.PropertyChanged += ParamsChanged;
      _shape.PropertyChanged += ParamsChanged;
      _hideShape.PropertyChanged += ParamsChanged;
    }

    private void ParamsChanged(object sender, PropertyChangedEventArgs e)
    {
      var freq = _freqRange.FindAfterOrDefault(_frequency.Value);
      // The test is inclusive and uses the range entry's frequency: with outFrequency 20 and an
      // entry of 20 the curve is flat.
      var isOut = freq.Frequency <= _outFrequency;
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
    private void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          _frequency.PropertyChanged -= ParamsChanged;
          _hideFrequency.PropertyChanged -= ParamsChanged;
          _shape.PropertyChanged -= ParamsChanged;
          _hideShape.PropertyChanged -= ParamsChanged;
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
