/*
 * Holds the frequency and gain of a FIR high shelf band, filled either from group curve parameters
 * or from a device entity group.
 */
using System;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.Tune.Groups.Module.Providers
{
    [Serializable]
    internal sealed class FirHighShelfEqParametersSemiDeepCopy
    {
        public void SemiDeepCopy(GroupHighShelfFirCurveParams parameters)
        {
            if (parameters == null) return;
            Frequency = parameters.Frequency;
            Gain = parameters.Gain;
        }

        public void SemiDeepCopy(FirHighShelfEqParameters parameters)
        {
            // A null argument returns early and leaves any earlier values in place.
            if (parameters == null) return;
            // Picks the frequency and gain inputs by their type from the entity group's values.
            var provider = new EntityPickerProvider(parameters.Values);
            Frequency = provider.FetchOne<EqHighShelfFirFrequencyInput>().Value;
            Gain = provider.FetchOne<EqHighShelfFirGainInput>().Value;
        }

        public double Frequency { get; set; }

        public double Gain { get; set; }
    }
}
