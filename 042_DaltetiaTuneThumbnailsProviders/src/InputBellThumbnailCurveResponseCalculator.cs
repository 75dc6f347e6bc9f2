/*
 * Keeps one bell filter's thumbnail frequency response current. Changes to gain, frequency or
 * width restart an EventConsolidationTrigger, which runs ComputeResponse on the thread pool once
 * the inputs go quiet. Changes to any hide input make the injected hide evaluator re-evaluate, and
 * the evaluator switches the response through the MakeHidden and MakeVisible callbacks set here.
 * The _isHidden flag is shared between those callbacks and ComputeResponse. Both lifetime contexts
 * passed in are owned by this instance and disposed with it.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Security;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Daltetia.Tune.Thumbnails.Providers
{
    sealed class InputBellThumbnailCurveResponseCalculator : IThumbnailFrequencyResponseCalculator, IDisposable
    {
        private readonly ExportLifetimeContext<HideLevelEvaluatorProvider> _hideEvalLtc;
        private readonly ExportLifetimeContext<IAllPassFilterPolicyProvider> _filterLtc;
        private readonly BellFilterCofficientsCalculator _calculator;

        private readonly BellGainInput _gain;
        private readonly BellHideGain _hideGain;
        private readonly BellFrequencyInput _freq;
        private readonly BellHideFrequency _hideFreq;
        private readonly BellWidthInput _width;
        private readonly BellHideWidth _hideWidth;
        private readonly EventConsolidationTrigger _consolidator;
        private bool _isDisposed;
        private bool _isHidden;

        public InputBellThumbnailCurveResponseCalculator(BellGainInput gain, BellHideGain hideGain, BellFrequencyInput freq, BellHideFrequency hideFreq, BellWidthInput width, BellHideWidth hideWidth, FrequencyResponseCollection frequencyResponse, BellFilterCofficientsCalculator calculator, ExportLifetimeContext<IAllPassFilterPolicyProvider> filterLtc, ExportLifetimeContext<HideLevelEvaluatorProvider> hideEvalLtc)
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

            // These callbacks must be assigned before the Evaluate call at the end of the
            // constructor, because that call may invoke either one. MakeHidden flattens at once.
            // MakeVisible recomputes synchronously on the caller's thread and bypasses the
            // consolidator.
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

            // The trigger's action only queues ComputeResponse with Task.Run, so the timer
            // callback returns without waiting for the coefficient calculation.
            _consolidator = new EventConsolidationTrigger(() => Task.Run(() => ComputeResponse()));

            _hideEvalLtc.Value.Evaluate();
        }

        private void ComputeResponse()
        {
            // The response is flat when the all-pass policy reports activation for the current
            // gain value, or when the filter is hidden. Only otherwise are biquad coefficients
            // computed from frequency, gain and width and evaluated into FrequencyResponse.
            if (_filterLtc.Value.IsActivated(_gain.Value) || _isHidden)
            {
                FrequencyResponse.Flatten();
                return;
            }

            var biquad = _calculator.Calc(_freq.Value, _gain.Value, _width.Value);
            FrequencyResponse.Evaluate(biquad);
        }

        private void CurveHidesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _hideEvalLtc.Value.Evaluate();
        }

        private void CurveParamsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => _consolidator.Restart();

        public string Name { get; }
        public FrequencyResponseCollection FrequencyResponse { get; }
        /// <summary>
        /// Unsubscribing from all six inputs stops further recomputes and hide evaluations
        /// triggered by them. Both lifetime contexts are released here, so this instance is their
        /// only owner.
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
