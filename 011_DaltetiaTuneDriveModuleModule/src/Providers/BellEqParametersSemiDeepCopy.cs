/*
 * Holds a snapshot of one bell band's frequency, gain and width, read from the band's entity
 * values. The isOutput flag chooses whether the output-side or the input-side entities are read.
 * SemiDeepCopy does not set the flat or all-pass properties.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using System;

namespace Daltetia.TuneDriveModule.Module.Providers
{
	[Serializable]
	internal class BellEqParametersSemiDeepCopy
	{
		public double Frequency { get; set; }

		public double Gain { get; set; }

		public double Width { get; set; }

		public bool IsFlat { get; set; }

		public double UnflattenedGain { get; set; }

		public double UnflattenedAllPassGain { get; set; }

		public bool IsAllPassFilterMode { get; set; }

		public void SemiDeepCopy(BellEqParameters bellParams, bool isOutput)
		{
			// A null band leaves every property at its default instead of throwing.
			if (bellParams is null)
				return;

			var provider = new EntityPickerProvider(bellParams.Values);
			if (isOutput)
			{
				Frequency = provider.FetchOne<BellFrequencyOutput>().Value;
				Gain = provider.FetchOne<BellGainOutput>().Value;
				Width = provider.FetchOne<BellWidthOutput>().Value;
			}
			else
			{
				Frequency = provider.FetchOne<BellFrequencyInput>().Value;
				Gain = provider.FetchOne<BellGainInput>().Value;
				Width = provider.FetchOne<BellWidthInput>().Value;
			}
		}
	}
}
