/*
 * Holds thermal limiter settings: threshold, attack and release, each paired with a hide flag.
 * OutputChannelAffiliation ties every property to its own Daltetia.Data entity type, and Clone
 * copies all six values.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using Daltetia.Data;

namespace Daltetia.Oem.ModuleConfig
{
	[Serializable]
	[DebuggerDisplay("Threshold: {Threshold}V  Attack: {Attack}s  V  Release: {Release}X")]
	public sealed class OemExternalTMaxLimiterConfig : ICloneable
	{
		/// <summary>
		/// Reading these attributes by reflection runs the attribute constructor, which throws if a
		/// named type does not derive from EntityBase.
		/// </summary>
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitThermalThreshold))]
		public double Threshold { get; set; }
		
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitHideThermalThreshold))]
		public bool IsThresholdHidden { get; set; }
		
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitThermalAttackTime))]
		public double Attack { get; set; }

		[XmlAttribute, OutputChannelAffiliation(typeof(LimitHideThermalAttack))]
		public bool IsAttackHidden { get; set; }
		
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitThermalReleaseTime))]
		public double Release { get; set; }
		[XmlAttribute, OutputChannelAffiliation(typeof(LimitHideThermalRelease))]
		public bool IsReleaseHidden { get; set; }

		public object Clone()
		{
			return new OemExternalTMaxLimiterConfig
			{
				Threshold = Threshold,
				Attack = Attack,
				Release = Release,
				IsAttackHidden = IsAttackHidden,
				IsReleaseHidden = IsReleaseHidden,
				IsThresholdHidden = IsThresholdHidden
			};
		}
	}
}
