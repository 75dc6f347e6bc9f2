/*
 * Captures the high shelf's gain, frequency and slope from its entity values, always from the
 * output-side entities with no input or output choice.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using System;

namespace Daltetia.TuneDriveModule.Module.Providers
{
	[Serializable]
	internal class HighShelfEqParametersSemiDeepCopy
	{
		public double Frequency { get; set; }

		public double Gain { get; set; }

		public double Slope { get; set; }

		public bool IsFlat { get; set; }

		public double UnflattenedGain { get; set; }

		public void SemiDeepCopy(HighShelfEqParameters parameters)
		{
			// A null parameter set leaves the defaults in place, and IsFlat and UnflattenedGain
			// are never set here.
			if (parameters is null)
				return;

			var provider = new EntityPickerProvider(parameters.Values);

			Gain = provider.FetchOne<EqHighShelfGainOutput>().Value;
			Frequency = provider.FetchOne<EqHighShelfFrequencyOutput>().Value;
			Slope = provider.FetchOne<EqHighShelfSlopeOutput>().Value;
		}
	}
}
