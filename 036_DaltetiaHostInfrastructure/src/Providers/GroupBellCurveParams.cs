/*
 * Exposes one bell band of a group's EQ as Frequency, Width and Gain, each read from and written
 * to the owner's band layer under an OverlayParam key chosen from the band's Index. Setters pass
 * values through the matching filter policy when one is set. Notify takes a changed key; when it
 * is one of this band's three, it reruns Eval and raises the matching event. Until Activate
 * supplies a frequency range, response collection and calculator, Eval does nothing; afterwards
 * each notified change recomputes the plotted response.
 */
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Groups.Core;
using System;
using System.Collections.Generic;

namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Bell-filter parameters for a group. Each band is driven by its own
    /// <see cref="OverlayParam"/>s, read from and written to the owning
    /// <see cref="GroupModel"/>.
    /// </summary>
    public sealed class GroupBellCurveParams : GroupCurveParamsBase
    {
        public event EventHandler FrequencyChanged;

        /// <summary>
        /// Centre frequency. Writes go through
        /// <see cref="FrequencyValueFilter"/> when one is set.
        /// </summary>
        public double Frequency
        {
            get => Read(FreqParam);
            // The policy's Parse result is what gets written; when no filter is set the ?. yields
            // null and the raw value is written instead.
            set => Write(FreqParam, FrequencyValueFilter?.Parse(value) ?? value);
        }

        public event EventHandler WidthChanged;

        /// <summary>
        /// Bell width. Writes go through <see cref="WidthValueFilter"/>
        /// when one is set.
        /// </summary>
        public double Width
        {
            get => Read(WidthParam);
            set => Write(WidthParam, WidthValueFilter?.Parse(value) ?? value);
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

        /// <summary>
        /// Stays a no-op until Activate swaps in ComputeResponse, so notifications before
        /// activation only raise events.
        /// </summary>
        public Action Eval = () => { };

        private ResponseFreqRangeCollection _freqRange;
        private BellFilterCofficientsCalculator _coeffCalc;

        public FrequencyResponseCollection FrequencyResponse { get; private set; }

        public IReadOnlyList<IQuantisedItem> GainQuantisedValues { get; internal set; }

        public IReadOnlyList<IQuantisedItem> WidthQuantisedValues { get; internal set; }

        public IReadOnlyList<IQuantisedItem> FrequencyQuantisedValues { get; internal set; }

        public IDoubleFilterPolicy WidthValueFilter { get; internal set; }

        public IDoubleFilterPolicy GainValueFilter { get; internal set; }

        public IDoubleFilterPolicy FrequencyValueFilter { get; internal set; }

        /// <summary>Group-layer per-band overlay keys.</summary>
        private OverlayParam GainParam => Band("Gain");

        private OverlayParam FreqParam => Band("Freq");

        private OverlayParam WidthParam => Band("Width");

        /// <summary>
        /// Builds the enum member name from the 1-based band number, e.g. Index 2 and "Freq" give
        /// "Bell3Freq"; Enum.Parse throws ArgumentException if no such member exists, so Index must
        /// map to a defined band.
        /// </summary>
        private OverlayParam Band(string kind)
            => (OverlayParam)Enum.Parse(typeof(OverlayParam),
                $"Bell{Index + 1}{kind}");

        public GroupBellCurveParams(int groupNumber, string label, BellEqParameters param)
        {}

        internal override void Notify(OverlayParam param)
        {
            // The three keys are rebuilt on each comparison; a key matching none of them is
            // ignored.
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
            else if (param == WidthParam)
            {
                Eval();
                WidthChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fields are stored before the first ComputeResponse because it reads them; Eval is
        /// replaced only afterwards, so the initial response is computed once here.
        /// </summary>
        internal void Activate(ResponseFreqRangeCollection freqRange, FrequencyResponseCollection frequencyResponse, BellFilterCofficientsCalculator coeffCalc)
        {
            this._freqRange = freqRange;
            this._coeffCalc = coeffCalc;
            this.FrequencyResponse = frequencyResponse;
            ComputeResponse();
            Eval = () => ComputeResponse();
        }

        private void ComputeResponse()
        {
            // A group with no members gets a flat response instead of one built from the current
            // values.
            if (!HasMembers)
            {
                SafeGuiInvoker.TryInvoke(() => FrequencyResponse.Flatten(), true);
                return;
            }

            // The stored Frequency is mapped to a point of the range, and that point's frequency,
            // not the raw value, feeds the coefficients.
            var point = _freqRange.FindAfterOrDefault(Frequency);
            var biquads = _coeffCalc.Calc(point.Frequency, Gain, Width);
            SafeGuiInvoker.TryInvoke(() => FrequencyResponse.Evaluate(biquads), true);
        }
    }
}
