/*
 * Captures one low-shelf band's gain, frequency and slope from its entity values, choosing
 * output-side or input-side entities by isOutput. A null band leaves every property at its
 * default, and IsFlat and UnflattenedGain are not set by the copy.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using System;

namespace Daltetia.TuneDriveModule.Module.Providers
{
	[Serializable]
	internal class LowShelfEqParametersSemiDeepCopy
	{
		public double Frequency { get; set; }

		public double Gain { get; set; }

		public double Slope { get; set; }

		public bool IsFlat { get; set; }

		public double UnflattenedGain { get; set; }

		public void SemiDeepCopy(LowShelfEqParameters parameters, bool isOutput)
		{
			if (parameters is null)
				return;

			var provider = new EntityPickerProvider(parameters.Values);

			// Both branches read the same three values in the same order; only the entity types
			// differ.
			if (isOutput)
			{
				Gain = provider.FetchOne<EqLowShelfGainOutput>().Value;
				Frequency = provider.FetchOne<EqLowShelfFrequencyOutput>().Value;
				Slope = provider.FetchOne<EqLowShelfSlopeOutput>().Value;
			}
			else
			{
				Gain = provider.FetchOne<EqLowShelfGainInput>().Value;
				Frequency = provider.FetchOne<EqLowShelfFrequencyInput>().Value;
				Slope = provider.FetchOne<EqLowShelfSlopeInput>().Value;
			}
		}
	}
}
