/*
 * Holds a group's FIR high-shelf settings, Frequency and Gain, read from and written to the owner
 * under the fixed HighShelfFreq and HighShelfGain keys. Setters write values unchanged; the
 * quantised lists and filter policies are only exposed. Notify reruns Eval for either key and
 * raises that key's event. Once Activate sets the range, response collection and calculator, Eval
 * recomputes the plotted response.
 */
using Daltetia.Graphing.Services;
using Daltetia.Groups.Core;
using System;
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// High-shelf FIR parameters for a group. Each scalar
    /// (<see cref="Frequency"/> / <see cref="Gain"/>) has its own slot
    /// on the group layer.
    /// </summary>
    public sealed class GroupHighShelfFirCurveParams : GroupCurveParamsBase
    {
        public event EventHandler FrequencyChanged;

        /// <summary>
        /// Filter frequency.
        /// </summary>
        public double Frequency
        {
            get => Read(OverlayParam.HighShelfFreq);
            set => Write(OverlayParam.HighShelfFreq, value);
        }

        public event EventHandler GainChanged;

        /// <summary>
        /// Filter gain.
        /// </summary>
        public double Gain
        {
            get => Read(OverlayParam.HighShelfGain);
            set => Write(OverlayParam.HighShelfGain, value);
        }

        public IReadOnlyList<IQuantisedItem> GainQuantisedValues { get; internal set; }

        public IDoubleFilterPolicy GainFilterPolicy { get; internal set; }

        public IReadOnlyList<IQuantisedItem> FrequencyQuantisedValues { get; internal set; }

        public IDoubleFilterPolicy FreqFilterPolicy { get; internal set; }

        /// <summary>
        /// Private here, unlike the bell and low-shelf classes; remains a no-op until Activate.
        /// </summary>
        private Action Eval = () => { };

        private ResponseFreqRangeCollection _freqRange;
        private IFilterCofficientsCalculator _coeffCalc;

        public FrequencyResponseCollection FrequencyResponse { get; private set; }

        public GroupHighShelfFirCurveParams(int groupNumber, string label)
        {}

        internal override void Notify(OverlayParam param)
        {
            switch (param)
            {
                case OverlayParam.HighShelfFreq:
                    Eval();
                    FrequencyChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case OverlayParam.HighShelfGain:
                    Eval();
                    GainChanged?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        private void ComputeResponse()
        {
            // With no group members the response is flattened rather than computed.
            if (!HasMembers)
            {
                SafeGuiInvoker.TryInvoke(() => FrequencyResponse.Flatten(), true);
                return;
            }

            var point = _freqRange.FindAfterOrDefault(Frequency);
            // The third argument is fixed at 12 for this shelf, where the bell passes Width and
            // the low shelf passes Slope.
            var biquads = _coeffCalc.Calc(point.Frequency, Gain, 12d);
            SafeGuiInvoker.TryInvoke(() => FrequencyResponse.Evaluate(biquads), true);
        }

        internal void Activate(ResponseFreqRangeCollection freqRange, FrequencyResponseCollection frequencyResponse,
            IFilterCofficientsCalculator coeffCalc)
        {
            this._freqRange = freqRange;
            this._coeffCalc = coeffCalc;
            this.FrequencyResponse = frequencyResponse;
            // Fields are assigned first because ComputeResponse reads them; Eval is swapped in
            // only after that first computation.
            ComputeResponse();
            Eval = () => ComputeResponse();
        }
    }
}
