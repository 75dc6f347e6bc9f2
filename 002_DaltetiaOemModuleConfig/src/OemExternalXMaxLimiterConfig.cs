/*
 * Holds excursion limiter settings: threshold, frequency and minimum frequency, each paired with a
 * hide flag and tied through OutputChannelAffiliation to a Daltetia.Data entity type. The
 * properties are written as XML attributes, and Clone copies all six values into an independent
 * instance.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using Daltetia.Data;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("Threshold: {Threshold}V  Freq: {Frequency}Hz  V  MinFrequency: {MinFrequency}Hz")]
	public sealed class OemExternalXMaxLimiterConfig : ICloneable
	{
		/// <summary>
		/// Each value and its hide flag map to separate entity types; for example, Threshold maps
		/// to LimitExcursionThreshold and IsThresholdHidden to LimitHideExcursionThreshold.
		/// </summary>
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitExcursionThreshold))]
		public double Threshold { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LimitHideExcursionThreshold))]
		public bool IsThresholdHidden { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LimitExcursionFrequency))]
		public double Frequency { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LimitHideExcursionFrequency))]
		public bool IsFrequencyHidden { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LimitExcursionMinFrequency))]
		public double MinFrequency { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LimitHideExcursionMinFrequency))]
		public bool IsMinFrequencyHidden { get; set; }

		public object Clone()
		{
			return new OemExternalXMaxLimiterConfig
			{
				Threshold = Threshold,
				IsThresholdHidden = IsThresholdHidden,
				Frequency = Frequency,
				IsFrequencyHidden = IsFrequencyHidden,
				IsMinFrequencyHidden = IsMinFrequencyHidden,
				MinFrequency = MinFrequency
			};
		}
	}
}
