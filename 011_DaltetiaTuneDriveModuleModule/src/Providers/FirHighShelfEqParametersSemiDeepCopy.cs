/*
 * Captures the FIR high shelf's frequency, gain and enabled flag from its entity values, always
 * from the input-side entities. A null parameter set leaves every property at its default, and
 * IsFlat and UnflattenedGain are not filled by the copy.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using System;

namespace Daltetia.TuneDriveModule.Module.Providers
{
	[Serializable]
	internal class FirHighShelfEqParametersSemiDeepCopy
	{
		public void SemiDeepCopy(FirHighShelfEqParameters parameters)
		{
			if (parameters is null)
				return;

			var provider = new EntityPickerProvider(parameters.Values);
			Frequency = provider.FetchOne<EqHighShelfFirFrequencyInput>().Value;
			Gain = provider.FetchOne<EqHighShelfFirGainInput>().Value;
			IsEnabled = provider.FetchOne<EqHighShelfFirEnableInput>().Value;
		}

		public double Frequency { get; set; }

		public double Gain { get; set; }

		public bool IsEnabled { get; set; }

		public bool IsFlat { get; set; }

		public double UnflattenedGain { get; set; }
	}
}
