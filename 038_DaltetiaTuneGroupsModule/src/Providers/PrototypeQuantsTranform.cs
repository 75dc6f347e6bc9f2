/*
 * Copies the quantised value lists out of a layout prototype's EQ curve parameters into small
 * per-curve holder objects, grouped as bell curves, low-shelf curves and one FIR high-shelf curve.
 * All the work happens once in the constructor, and the get-only properties then expose the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data;

namespace Daltetia.Tune.Groups.Module.Providers
{
	internal sealed class PrototypeQuantsTranform
	{
		public PrototypeQuantsTranform(ILayerModelLayout prototype)
		{
			// Sorting by Index makes list order follow curve number, so indices 3, 1, 2 come out
			// as curves 1, 2, 3. Single() throws if a curve has none, or more than one, of a gain,
			// frequency or width input.
			var bellQuants = prototype.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index);

			// ToList runs the query now, so later reads of Bells get the same built objects
			// instead of re-querying the prototype.
			Bells = bellQuants.Select(m => new BellCurveQuant
			{
				CurveNo    = m.Index,
				GainQuants = m.Values.OfType<BellGainInput>().Single().QuantisedValues,
				FreqQuants = m.Values.OfType<BellFrequencyInput>().Single().QuantisedValues,
				WidthQuants = m.Values.OfType<BellWidthInput>().Single().QuantisedValues
			   }).ToList();

                       var lowShelfQuants = prototype.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index);

			LowShelfs = lowShelfQuants.Select(m => new LowShelfCurveQuant
			{
				CurveNo     = m.Index,
				GainQuants  = m.Values.OfType<EqLowShelfGainInput>().Single().QuantisedValues,
				FreqQuants  = m.Values.OfType<EqLowShelfFrequencyInput>().Single().QuantisedValues,
				SlopeQuants = m.Values.OfType<EqLowShelfSlopeInput>().Single().QuantisedValues
			}).ToList();

                       // First() throws when the prototype has no FIR high-shelf curve, and any
                       // further FIR high-shelf curves are ignored.
                       var firHighShelfQuants = prototype.EqCurveParameters.OfType<FirHighShelfEqParameters>().First();

			FirHighShelf = new FirHighShelfCurveQuant
			{
				CurveNo     = firHighShelfQuants.Index,
				GainQuants  = firHighShelfQuants.Values.OfType<EqHighShelfFirGainInput>().Single().QuantisedValues,
				FreqQuants  = firHighShelfQuants.Values.OfType<EqHighShelfFirFrequencyInput>().Single().QuantisedValues
			};
		}

                public IEnumerable<BellCurveQuant> Bells { get; }
                public IEnumerable<LowShelfCurveQuant> LowShelfs { get; }
                public FirHighShelfCurveQuant FirHighShelf { get; }
        }

        /// <summary>
        /// The internal setters mean only code in this assembly fills these values, while outside
        /// callers can only read them.
        /// </summary>
        public sealed class BellCurveQuant
        {
                public int CurveNo { get; internal set; }
                public IReadOnlyList<IQuantisedItem> GainQuants { get; internal set; }
                public IReadOnlyList<IQuantisedItem> FreqQuants { get; internal set; }
                public IReadOnlyList<IQuantisedItem> WidthQuants { get; internal set; }
        }

        public sealed class LowShelfCurveQuant
        {
                public int CurveNo { get; internal set; }
                public IReadOnlyList<IQuantisedItem> GainQuants { get; internal set; }
                public IReadOnlyList<IQuantisedItem> FreqQuants { get; internal set; }
                public IReadOnlyList<IQuantisedItem> SlopeQuants { get; internal set; }
        }

        public sealed class FirHighShelfCurveQuant
        {
                public int CurveNo { get; internal set; }
                public IReadOnlyList<IQuantisedItem> GainQuants { get; internal set; }
                public IReadOnlyList<IQuantisedItem> FreqQuants { get; internal set; }
        }
}
