using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Groups.Core;
using System;
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Low-shelf parameters for one LSF index (0 or 1) in a group.
    /// Each scalar (<see cref="Frequency"/> / <see cref="Slope"/> /
    /// <see cref="Gain"/>) has its own slot on the group layer.
    /// </summary>
    public sealed class GroupLowShelfCurveParams : GroupCurveParamsBase
    {
        /// <summary>
        /// This stays a no-op until Activate replaces it. Notify before activation still raises the
        /// events but leaves the response curve untouched.
        /// </summary>
        public Action Eval = () => { };

        private ResponseFreqRangeCollection _freqRange;
        private IFilterCofficientsCalculator _coeffCalc;

        public event EventHandler FrequencyChanged;

        /// <summary>
        /// Filter frequency. Writes go through
        /// <see cref="FrequencyValueFilter"/> when one is set.
        /// </summary>
        public double Frequency
        {
            get => Read(FreqParam);
            // With no filter set, the value is written unchanged; otherwise the filter's result is
            // stored.
            set => Write(FreqParam, FrequencyValueFilter?.Parse(value) ?? value);
        }

        public event EventHandler SlopeChanged;

        /// <summary>
        /// Shelf slope. Writes go through <see cref="SlopeValueFilter"/>
        /// when one is set.
        /// </summary>
        public double Slope
        {
            get => Read(SlopeParam);
            set => Write(SlopeParam, SlopeValueFilter?.Parse(value) ?? value);
        }

        public event EventHandler GainChanged;

        /// <summary>
        /// Filter gain. Writes go through <see cref="GainValueFilter"/>
        /// when one is set.
        /// </summary>
        public double Gain
        {
            get => Read(GainParam);
            set => Write(GainParam, GainValueFilter?.Parse(value) ?? value);
        }

        public FrequencyResponseCollection FrequencyResponse { get; private set; }
        public IReadOnlyList<IQuantisedItem> GainQuantisedValues { get; internal set; }

        public IReadOnlyList<IQuantisedItem> SlopeQuantisedValues { get; internal set; }

        public IReadOnlyList<IQuantisedItem> FrequencyQuantisedValues { get; internal set; }
        public IDoubleFilterPolicy FrequencyValueFilter { get; internal set; }

        public IDoubleFilterPolicy GainValueFilter { get; internal set; }

        public IDoubleFilterPolicy SlopeValueFilter { get; internal set; }

        public int GroupNumber { get; }

        public string Label { get; }

        internal GroupLowShelfCurveParams(int groupNumber, string label)
        {
            GroupNumber = groupNumber;
            Label = label;
        }

        /// <summary>
        /// Per-band group-layer overlay keys for this LSF instance
        /// (low-shelf bands are
        /// <c>"LowShelf1Gain"</c> / <c>"LowShelf2Gain"</c> / etc.).
        /// </summary>
        private OverlayParam GainParam => Band("Gain");
        private OverlayParam FreqParam => Band("Freq");
        private OverlayParam SlopeParam => Band("Slope");

        /// <summary>
        /// Index 1 with "Slope" parses "LowShelf2Slope". The factory only uses Index 0 and 1, and
        /// Enum.Parse throws for a name with no member.
        /// </summary>
        private OverlayParam Band(string kind)
            => (OverlayParam)Enum.Parse(typeof(OverlayParam),
                $"LowShelf{Index + 1}{kind}");

        /// <summary>
        /// Only this shelf's three keys react. Eval runs before the event, so handlers of an
        /// activated band see the recomputed curve.
        /// </summary>
        internal override void Notify(OverlayParam param)
        {
            if (param == GainParam)
            {
                Eval();
                GainChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (param == FreqParam)
            {
                Eval();
                FrequencyChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (param == SlopeParam)
            {
                Eval();
                SlopeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void Activate(ResponseFreqRangeCollection freqRange, FrequencyResponseCollection frequencyResponse, IFilterCofficientsCalculator coeffCalc)
        {
            this._freqRange = freqRange;
            this._coeffCalc = coeffCalc;
            this.FrequencyResponse = frequencyResponse;
            // The response is computed once before Eval is hooked, so the curve is filled before
            // the first change.
            ComputeResponse();
            Eval = () => ComputeResponse();
        }

        private void ComputeResponse()
        {
            // A group with no members shows a flat response instead of the shelf shape.
            if (!HasMembers)
            {
                SafeGuiInvoker.TryInvoke(() => FrequencyResponse.Flatten(), true);
                return;
            }

            // The curve uses the frequency of the range point found for the stored value, not the
            // stored value itself.
            var point = _freqRange.FindAfterOrDefault(Frequency);
            var biquads = _coeffCalc.Calc(point.Frequency, Gain, Slope);
            SafeGuiInvoker.TryInvoke(() => FrequencyResponse.Evaluate(biquads), true);
        }
    }
}
