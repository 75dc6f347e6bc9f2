/*
 * Groups an output channel's crossover high-pass and low-pass filters with its three limiter
 * configurations, and Clone deep-copies each of them.
 */
using System;
using System.Xml.Serialization;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	public sealed class OemExternalOutputDspXOverConfig : ICloneable
	{
		/// <summary>
		/// HighPass and LowPass share one type, so they carry the same property attributes.
		/// </summary>
		public OemExternalXOverPassConfig HighPass { get; set; }
		public OemExternalXOverPassConfig LowPass { get; set; }
		public OemExternalXMaxLimiterConfig XMaxLimiter { get; set; }
		public OemExternalTMaxLimiterConfig TMaxLimiter { get; set; }
		public OemExternalVxLimiterConfig VxLimiter { get; set; }
		public object Clone()
		{
			// All five properties must be non-null, because Clone is called on each.
			return new OemExternalOutputDspXOverConfig
			{
				HighPass = (OemExternalXOverPassConfig) HighPass.Clone(),
				LowPass = (OemExternalXOverPassConfig) LowPass.Clone(),
				XMaxLimiter = (OemExternalXMaxLimiterConfig) XMaxLimiter.Clone(),
				TMaxLimiter = (OemExternalTMaxLimiterConfig) TMaxLimiter.Clone(),
				VxLimiter = (OemExternalVxLimiterConfig) VxLimiter.Clone()
			};
		}
	}
}
