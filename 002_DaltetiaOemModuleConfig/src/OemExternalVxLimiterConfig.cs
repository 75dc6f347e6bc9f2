/*
 * Holds a limiter's settings as seven value-and-hide-flag pairs: mode, threshold, ascending
 * threshold, overshoot, high overshoot, high threshold and split frequency.
 * OutputChannelAffiliation gives each property its own Daltetia.Data entity type, and that type's
 * name need not match the property's name. All are written as XML attributes under their property
 * names.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using Daltetia.Data;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("Threshold: {Threshold}  ThresholdHi: {ThresholdHi}dBr  V  Overshoot: {Overshoot}dB  OvershootHi: {OvershootHi}dB  VxFrequency: {VxFrequency}Hz")]
	public sealed class OemExternalVxLimiterConfig : ICloneable
	{
		/// <summary>
		/// IsVxMode maps to LimitTwinMode and its hide flag to LimitHideExcursionMode, so read the
		/// link from the attribute rather than from the property name.
		/// </summary>
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitTwinMode))]
		public bool IsVxMode { get; set; }

		/// <summary>
		/// XmlAttribute() with empty parentheses means the same as XmlAttribute without them.
		/// </summary>
		[XmlAttribute(), OutputChannelAffiliation(typeof(LimitHideExcursionMode))]
		public bool IsVxModeHidden { get; set; }
		
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitThresholdVolts))]
		public double Threshold { get; set; }
		
		[XmlAttribute(), OutputChannelAffiliation(typeof(LimitHideThresholdVolts))]
		public bool IsThresholdHidden { get; set; }
		
		/// <summary>
		/// ThresholdAsc and ThresholdHi map to the threshold types numbered 1 and 2, and Overshoot
		/// and OvershootHi to the headroom types numbered 1 and 2. Swapping an attribute swaps the
		/// entity that the value is linked to.
		/// </summary>
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitThreshold1))]
		public double ThresholdAsc { get; set; }
		
		[XmlAttribute(), OutputChannelAffiliation(typeof(LimitHideThreshold))]
		public bool IsThresholdAscHidden { get; set; }
		
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitHeadroom1))]
		public double Overshoot { get; set; }
		
		[XmlAttribute(), OutputChannelAffiliation(typeof(LimitHideHeadroom1))]
		public bool IsOvershootHidden { get; set; }
		
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitHeadroom2))]
		public double OvershootHi { get; set; }
		
		[XmlAttribute(), OutputChannelAffiliation(typeof(LimitHideHeadroom2))]
		public bool IsOvershootHiHidden { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LimitThreshold2))]
		public double ThresholdHi { get; set; }
		
		[XmlAttribute(), OutputChannelAffiliation(typeof(LimitHideThreshold2))]
		public bool IsThresholdHiHidden { get; set; }
		
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitSplitFrequency))]
		public double VxFrequency { get; set; }
		
		[XmlAttribute(), OutputChannelAffiliation(typeof(LimitHideSplitFrequency))]
		public bool IsVxFrequencyHidden { get; set; }

		/// <summary>
		/// Copies all fourteen properties. They are all value types, so the copy is independent of
		/// the source.
		/// </summary>
		public object Clone()
		{
			return new OemExternalVxLimiterConfig
			{
				IsVxModeHidden = IsVxModeHidden,
				IsOvershootHidden = IsOvershootHidden,
				IsOvershootHiHidden = IsOvershootHiHidden,
				IsThresholdHidden = IsThresholdHidden,
				IsThresholdAscHidden = IsThresholdAscHidden,
				IsThresholdHiHidden = IsThresholdHiHidden,
				IsVxFrequencyHidden = IsVxFrequencyHidden,
				IsVxMode = IsVxMode,
				Overshoot = Overshoot,
				OvershootHi = OvershootHi,
				Threshold = Threshold,
				ThresholdAsc = ThresholdAsc,
				ThresholdHi = ThresholdHi,
				VxFrequency = VxFrequency
			};
		}
	}
}
