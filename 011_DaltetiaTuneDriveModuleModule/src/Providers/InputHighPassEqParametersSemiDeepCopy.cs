/*
 * Captures the input high-pass filter's frequency and integer shape from its entity values. When
 * the parameter set is null, both stay at their default of 0.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using System;

namespace Daltetia.TuneDriveModule.Module.Providers
{
	[Serializable]
	internal class InputHighPassEqParametersSemiDeepCopy
	{
		public void SemiDeepCopy(InputHighPassEqParameters parameters)
		{
			if (parameters is null)
				return;

			var provider = new EntityPickerProvider(parameters.Values);
			this.Frequency = provider.FetchOne<HpfFrequency>().Value;
			this.Shape = provider.FetchOne<HpfShape>().Value;
		}

		public double Frequency { get; set; }

		public int Shape { get; set; }
	}
}
