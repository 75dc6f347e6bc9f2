/*
 * Holds a low shelf band's frequency, gain and slope, filled either from group curve parameters or
 * from a device entity group.
 */
using System;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.Tune.Groups.Module.Providers
{
    [Serializable]
    internal sealed class LowShelfEqParametersSemiDeepCopy
    {
        public double Frequency { get; set; }

        public double Gain { get; set; }

        public double Slope { get; set; }

        /// <summary>
        /// Neither SemiDeepCopy overload sets IsFlat or UnflattenedGain, so they keep whatever was
        /// assigned through their setters, false and 0 by default.
        /// </summary>
        public bool IsFlat { get; set; }

        public double UnflattenedGain { get; set; }

        public void SemiDeepCopy(GroupLowShelfCurveParams parameters)
        {
            if (parameters == null) return;
            Gain = parameters.Gain;
            Frequency = parameters.Frequency;
            Slope = parameters.Slope;
        }

        public void SemiDeepCopy(LowShelfEqParameters parameters)
        {
            // A null argument returns early and leaves existing values unchanged.
            if (parameters == null) return;
            var provider = new EntityPickerProvider(parameters.Values);
            Gain = provider.FetchOne<EqLowShelfGainInput>().Value;
            Frequency = provider.FetchOne<EqLowShelfFrequencyInput>().Value;
            Slope = provider.FetchOne<EqLowShelfSlopeInput>().Value;
        }
    }
}
