/*
 * Serializable model for the preset limits XML: PresetConfigLimits groups numeric ranges and lists
 * of supported filters, and each range or filter can be turned into a read-only form with
 * AsReadonly. Ranges are written as short attributes u and l, filters as v, n and g, and the
 * filter lists appear as repeated inputhp, xoverhp and xoverlp elements directly under the root
 * rather than inside a wrapper element. PresetConfigRangeXmlProvider deserializes one instance of
 * this model and keeps only the read-only forms.
 */
using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>
	///  The config returned from <see cref="IPresetConfigRangeProvider"/>
	/// </summary>
	[Serializable]
	public sealed class PresetConfigLimits
	{
		/// <summary>
		/// Every range and list starts non-null, so if the XML omits an element the property keeps
		/// this default: an empty filter list, or a range with Lower 0 and Upper 0; for example a
		/// file without EqFrequencyRange yields 0 .. 0 for it.
		/// </summary>
		public PresetConfigLimits()
		{
			this.InputHighPass = new List<PresetSupportedFilter>();
			this.XOverLowPass = new List<PresetSupportedFilter>();
			this.XOverHighPass = new List<PresetSupportedFilter>();
			this.BellGainRange = new PresetAgnosticRangeLimitDouble();
			this.LowShelfGainRange = new PresetAgnosticRangeLimitDouble();
			this.EqFrequencyRange = new PresetAgnosticRangeLimitDouble();
			this.InputBellWidth = new PresetAgnosticRangeLimitDouble();
			this.OutputBellWidth = new PresetAgnosticRangeLimitDouble();
			this.InputLowShelfSlopeRange = new PresetAgnosticRangeLimitDouble();
			this.InputLowShelfFrequencyRange = new PresetAgnosticRangeLimitDouble();
			this.InputHighPassFrequencyRange = new PresetAgnosticRangeLimitDouble();
			this.BellGainRange = new PresetAgnosticRangeLimitDouble();
			this.HighPassXoverFrequencyRange = new PresetAgnosticRangeLimitDouble();
			this.LowPassXoverFrequencyRange = new PresetAgnosticRangeLimitDouble();
			this.OutputLowShelfSlopeRange = new PresetAgnosticRangeLimitDouble();
			this.OutputHighShelfSlopeRange = new PresetAgnosticRangeLimitDouble();
		}

		public PresetAgnosticRangeLimitDouble BellGainRange { get; set; }

		public PresetAgnosticRangeLimitDouble LowShelfGainRange { get; set; }

		public PresetAgnosticRangeLimitDouble EqFrequencyRange { get; set; }

		public PresetAgnosticRangeLimitDouble OutputBellWidth { get; set; }

		public PresetAgnosticRangeLimitDouble InputBellWidth { get; set; }

		public PresetAgnosticRangeLimitDouble InputLowShelfSlopeRange { get; set; }

		public PresetAgnosticRangeLimitDouble OutputLowShelfSlopeRange { get; set; }

		public PresetAgnosticRangeLimitDouble OutputHighShelfSlopeRange { get; set; }

		public PresetAgnosticRangeLimitDouble InputLowShelfFrequencyRange { get; set; }

		public PresetAgnosticRangeLimitDouble InputHighPassFrequencyRange { get; set; }

		public PresetAgnosticRangeLimitDouble HighPassXoverFrequencyRange { get; set; }

		public PresetAgnosticRangeLimitDouble LowPassXoverFrequencyRange { get; set; }

		/// <summary>
		/// XmlElement on a list makes each filter its own inputhp element, for example two inputhp
		/// elements deserialize into a list of two filters.
		/// </summary>
		[XmlElement(ElementName = "inputhp")]
		public List<PresetSupportedFilter> InputHighPass { get; set; }

		[XmlElement(ElementName = "xoverhp")]
		public List<PresetSupportedFilter> XOverHighPass { get; set; }

		[XmlElement(ElementName = "xoverlp")]
		public List<PresetSupportedFilter> XOverLowPass { get; set; }
	}


	[Serializable]
	[DebuggerDisplay("Range: {Lower,nq} .. {Upper,nq}")]
	public sealed class PresetAgnosticRangeLimitDouble
	{
		[XmlAttribute("u")]
		public double Upper { get; set; }

		[XmlAttribute("l")]
		public double Lower { get; set; }

		/// <summary>
		/// Builds a new snapshot on every call, copying Lower and Upper, so edits made to this
		/// object afterwards do not show in ranges already returned.
		/// </summary>
		internal IAgnosticRangeDouble AsReadonly()
		{
			return new ReadonlyPresetAgnosticRangeLimitDouble()
			{
				Lower = this.Lower,
				Upper = this.Upper
			};
		}
	}


	/// <summary>
	/// Represents a Daltetia Filter
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Filter Name: {Name,nq} ({Group,nq}), DeviceValue: {DeviceValue}")]
	public sealed class PresetSupportedFilter
	{
		/// <summary>
		/// Cached read-only copy, created on the first AsReadonly call and returned by every later
		/// call; it is not part of the XML.
		/// </summary>
		[XmlIgnore]
		private ReadonlySupportedAgnosticFilter _readonlyItem;

		/// <summary>
		///<c>InternalValue</c> attribute value for Daltetia filter.
		/// </summary>
		[XmlAttribute("v")]
		public int DeviceValue { get; set; }

		/// <summary>
		/// Name of the filter e.g. Bessel
		/// </summary>
		[XmlAttribute("n")]
		public String Name { get; set; }

		/// <summary>
		/// Group the filter belong to eg. Highpass (input), Highpass (Xover), Lowpass etc
		/// </summary>
		[XmlAttribute("g")]
		public SupportedFilterGroup Group { get; set; }

		/// <summary>
		/// Returns a readonly copy of the item
		/// </summary>
		internal IAgnosticSupportedFilter AsReadonly()
		{
			// Because the copy is cached, changes to DeviceValue, Name or Group made after the
			// first call are not seen in the returned object.
			ReadonlySupportedAgnosticFilter filter = this._readonlyItem;

			if (filter == null)
			{
				this._readonlyItem = filter = new ReadonlySupportedAgnosticFilter()
				{
					DeviceValue = this.DeviceValue,
					Name = this.Name,
					Group = this.Group
				};
			}

			return filter;
		}

	}
}
