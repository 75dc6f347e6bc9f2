/*
 * Loads the supported filters and value ranges for presets from a gzip-compressed XML resource
 * embedded in this assembly and exposes them as read-only values through
 * IPresetConfigRangeProvider. The Export attribute lets a MEF composition container supply this
 * class for that interface. All work happens in the constructor: open the resource stream,
 * decompress it, deserialize it into PresetConfigLimits, then convert each filter list and range
 * with AsReadonly, so the properties never change after construction.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Resources;
using System.IO;
using System.IO.Compression;
using Daltetia.Xml;

namespace Daltetia.ModuleConfig.Providers
{
	/// <summary>
	/// Implemented by <c>PresetConfigRangeXmlProvider</c>.
	/// </summary>
	[Export(typeof(IPresetConfigRangeProvider))]
	internal sealed class PresetConfigRangeXmlProvider : IPresetConfigRangeProvider
	{
		public PresetConfigRangeXmlProvider()
		{
			// Must match the embedded resource's manifest name exactly; any mismatch makes
			// GetManifestResourceStream return null and the constructor throw.
			const string PresetDefaultsLimitResourceName = "Daltetia.ModuleConfig.Providers.Resources.preset.agnostic.limits.gz";
			var manifestResourceStream = GetType().Assembly.GetManifestResourceStream(PresetDefaultsLimitResourceName);
			
			if (manifestResourceStream == null)
			{
				throw new MissingManifestResourceException(PresetDefaultsLimitResourceName + " missing");
			}
			PresetConfigLimits config;
			
			// The inner using disposes the GZipStream first, then the outer one disposes the
			// resource stream.
			using (var uncompressedStream = manifestResourceStream)
			{
				using (Stream decompStream = new GZipStream(uncompressedStream, CompressionMode.Decompress))
				{
					config = XmlFile.Deserialize<PresetConfigLimits>(decompStream);
				}
			}

			// Each list is copied with ToList and wrapped by AsReadOnly, so callers cannot add or
			// remove filters; the items are each filter's cached read-only copy.
			this.InputHighPassFilters = config.InputHighPass.Select(i => i.AsReadonly()).ToList().AsReadOnly();
			this.XOverHighPassFilters = config.XOverHighPass.Select(i => i.AsReadonly()).ToList().AsReadOnly();
			this.XOverLowPassFilters = config.XOverLowPass.Select(i => i.AsReadonly()).ToList().AsReadOnly();
			// Each range becomes its own snapshot; a range missing from the XML arrives here as
			// Lower 0, Upper 0 from the PresetConfigLimits constructor.
			this.BellGainRange = config.BellGainRange.AsReadonly();
			this.LowShelfGainRange = config.LowShelfGainRange.AsReadonly();
			this.EqFrequencyRange = config.EqFrequencyRange.AsReadonly();
			// The model's InputBellWidth and OutputBellWidth feed the properties named
			// InputBellWidthRange and OutputBellWidthRange.
			this.InputBellWidthRange = config.InputBellWidth.AsReadonly();
			this.OutputBellWidthRange = config.OutputBellWidth.AsReadonly();
			this.InputLowShelfSlopeRange = config.InputLowShelfSlopeRange.AsReadonly();
			this.InputLowShelfFrequencyRange = config.InputLowShelfFrequencyRange.AsReadonly();
			this.InputHighPassFrequencyRange = config.InputHighPassFrequencyRange.AsReadonly();
			this.HighPassXoverFrequencyRange = config.HighPassXoverFrequencyRange.AsReadonly();
			this.LowPassXoverFrequencyRange = config.LowPassXoverFrequencyRange.AsReadonly();
		}

		public IReadOnlyList<IAgnosticSupportedFilter> InputHighPassFilters { get; }

		public IReadOnlyList<IAgnosticSupportedFilter> XOverHighPassFilters { get; }

		public IReadOnlyList<IAgnosticSupportedFilter> XOverLowPassFilters { get; }

		public IAgnosticRangeDouble BellGainRange { get; }

		public IAgnosticRangeDouble LowShelfGainRange { get; }

		public IAgnosticRangeDouble EqFrequencyRange { get; }

		public IAgnosticRangeDouble InputBellWidthRange { get; }

		public IAgnosticRangeDouble OutputBellWidthRange { get; }

		public IAgnosticRangeDouble InputLowShelfSlopeRange { get; }

		public IAgnosticRangeDouble InputLowShelfFrequencyRange { get; }

		public IAgnosticRangeDouble InputHighPassFrequencyRange { get; }

		public IAgnosticRangeDouble HighPassXoverFrequencyRange { get; }

		public IAgnosticRangeDouble LowPassXoverFrequencyRange { get; }
	}
}
