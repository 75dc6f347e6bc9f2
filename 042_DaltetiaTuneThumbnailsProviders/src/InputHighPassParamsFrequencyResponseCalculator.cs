/*
 * Draws a thumbnail curve for an input high-pass filter from its frequency and shape inputs,
 * naming it after the connected device. Frequency and shape changes restart an event-consolidation
 * trigger, whose action runs ComputeResponse on a thread-pool task; a frequency change also
 * refreshes the _isOut flag first. Changes to the two hide inputs re-run the hide-level evaluator,
 * whose MakeHidden and MakeVisible callbacks set _isVisible and recompute at once on the calling
 * thread. ComputeResponse flattens the curve when it is hidden or when the frequency is at or
 * below the out limit, and otherwise evaluates crossover coefficients. Dispose detaches every
 * handler, including the session-changed subscription, and releases the evaluator's lifetime
 * context.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.IO;
using Daltetia.Security;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Daltetia.Tune.Thumbnails.Providers
{
  internal sealed class InputHighPassParamsFrequencyResponseCalculator : IThumbnailFrequencyResponseCalculator
  {
    private readonly IQuantisedDoubleValue _frequencyOutLimit;
    private readonly FrequencyResponseCollection _response;
    private readonly ResponseFreqRangeCollection _responseRange;
    private readonly XoverCoefficientsCalculator _calculator;
    private readonly EventConsolidationTrigger _consolidator;
    /// <summary>
    /// Set by the hide evaluator before the first ComputeResponse in the constructor.
    /// </summary>
    private bool _isVisible = true;
    private readonly HpfHideFrequency _frequencyHide;
    private readonly HpfFrequency _frequency;
    private readonly HpfHideShape _hideFilter;
    private readonly HpfShape _filter;
    private readonly ExportLifetimeContext<HideLevelEvaluatorProvider> _hideEvalLtc;
    private bool _isOut;
    private bool _isDisposed;

    public string Name { get; }
    public FrequencyResponseCollection FrequencyResponse => _response;

    public InputHighPassParamsFrequencyResponseCalculator(HpfFrequency frequency, HpfHideFrequency frequencyHide,HpfShape filter, HpfHideShape hideFilter, XoverCoefficientsCalculator calculator, ResponseFreqRangeCollection responseRange, FrequencyResponseCollection response, IQuantisedDoubleValue frequencyOutLimit, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
    {
      // The device's connection info supplies the name prefix; the filter input's Device must be
      // an IDevice, or this cast throws.
      var devInfo = ((IDevice)filter.Device).Connection.DeviceInfo;
      Name = devInfo.DeviceName + "/Input High Pass/";
      _frequencyOutLimit = frequencyOutLimit;
      _response = response;
      _responseRange = responseRange;
      _calculator = calculator;

      CurrentUserSecuityPrincipal.SessionChanged += CurrentUserSecuityPrincipal_SessionChanged;

      _frequencyHide = frequencyHide;
      _frequencyHide.PropertyChanged += EvaluateHides;

      _frequency = frequency;
      _frequency.PropertyChanged += Frequency_PropertyChanged;

      _hideFilter = hideFilter;
      _hideFilter.PropertyChanged += EvaluateHides;

      _filter = filter;
      _filter.PropertyChanged += Filter_PropertyChanged;

      // Computed here so that the first ComputeResponse, reached through Evaluate below, already
      // knows whether the frequency is out. For example, with a limit of 20, a frequency of 20
      // counts as out and 21 does not.
      _isOut = _frequency.Value <= _frequencyOutLimit.Value;
      _hideEvalLtc = hideEvalLtc;
      // Both callbacks call ComputeResponse, which checks _isVisible itself, so hiding and showing
      // share one path.
      _hideEvalLtc.Value.MakeHidden = () =>
      {
        _isVisible = false;
        ComputeResponse();
      };
      _hideEvalLtc.Value.MakeVisible = () =>
      {
        _isVisible = true;
        ComputeResponse();
      };
      // Runs before _consolidator is assigned; the callbacks call ComputeResponse directly and do
      // not touch the trigger.
      _hideEvalLtc.Value.Evaluate();
      _consolidator =
      new EventConsolidationTrigger(async () => await Task.Run(() => ComputeResponse()));
    }

    private void EvaluateHides(object sender, PropertyChangedEventArgs e)
    {
      _hideEvalLtc.Value.Evaluate();
    }

    private void Filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      _consolidator.Restart();
    }

    private void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      {
        // Refreshed before the restart so that the queued computation sees the new out state.
        _isOut = _frequency.Value <= _frequencyOutLimit.Value;
        _consolidator.Restart();
      }
    }

    private void CurrentUserSecuityPrincipal_SessionChanged(object sender, SecuityPrincipalChangeEventArgs e)
    {
    }

    internal void ComputeResponse()
    {
      if (_isVisible)
      {
        // The raw frequency is looked up in the response range with FindAfterOrDefault, and the
        // Frequency of the result drives the coefficients.
        var f= _responseRange.FindAfterOrDefault(_frequency.Value); 
        // The shape value is cast straight to XoverShape, so its numbering must match that enum.
        // High-pass, muted at the top end of the range, with gain 0.
        var range = _calculator.Calc(shape: (XoverShape)_filter.Value, isHighPass: true, isOffAtEnd: true, freq: f.Frequency, gain: 0); 
        // The out test uses _isOut, which compares the raw frequency rather than the looked-up
        // one, and it flattens even though coefficients were already calculated.
        if (_isOut)
        {
         _response.Flatten();
          return;
        }
        else
        {
          _response.Evaluate(range);
        }
      }
      else
        _response.Flatten();
    }

    private void Dispose(bool disposing)
    {
      // This guard makes repeated Dispose calls do nothing.
      if (!_isDisposed)
      {
        if (disposing)
        {
          _filter.PropertyChanged -= Filter_PropertyChanged;
          _frequency.PropertyChanged -= Frequency_PropertyChanged;
          _frequencyHide.PropertyChanged -= EvaluateHides;
          _hideFilter.PropertyChanged -= EvaluateHides;
          CurrentUserSecuityPrincipal.SessionChanged -= CurrentUserSecuityPrincipal_SessionChanged;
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
