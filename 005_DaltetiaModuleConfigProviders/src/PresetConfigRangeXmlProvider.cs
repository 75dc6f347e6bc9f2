/*
 * Loads the preset limit table once per construction from a gzip-compressed XML resource embedded
 * in this assembly. The XML is deserialized into the mutable PresetConfigLimits shape, whose
 * ranges and filter lists are then exposed as read-only objects through
 * IPresetConfigRangeProvider. PresetAgnosticRangeLimitDouble and PresetSupportedFilter are the
 * XML-bound element types, and their AsReadonly methods produce the objects handed to callers. A
 * missing resource makes the constructor throw, so the export cannot be composed.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// No PartCreationPolicy is given, so the container's default decides sharing. Every
    /// constructed instance decompresses and parses the resource again.
    /// </summary>
    [Export(typeof(IPresetConfigRangeProvider))]
    internal sealed class PresetConfigRangeXmlProvider : IPresetConfigRangeProvider
    {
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

        public PresetConfigRangeXmlProvider()
        {
            // GetManifestResourceStream returns null when no embedded resource has exactly this
            // name. The name is made from the project's default namespace plus the folder path, so
            // moving or renaming the file breaks the lookup.
            const string resourceName = "Daltetia.ModuleConfig.Providers.Resources.preset.agnostic.limits.gz";
            var stream = GetType().Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new MissingManifestResourceException($"{resourceName} missing");
            }

            PresetConfigLimits presetConfigLimits;
            // Disposing here releases the resource stream even if deserialization throws.
            using (stream)
            {
                // The stream has to be decompressed before parsing because the resource is stored
                // gzip-compressed.
                using (Stream gzip = new GZipStream(stream, CompressionMode.Decompress))
                {
                    presetConfigLimits = XmlFile.Deserialize<PresetConfigLimits>(gzip);
                }
            }

            // Each filter list keeps its XML order. Wrapping a new list in AsReadOnly stops
            // callers from casting back to a mutable list.
            InputHighPassFilters = presetConfigLimits.InputHighPass.Select(i => i.AsReadonly()).ToList().AsReadOnly();
            XOverHighPassFilters = presetConfigLimits.XOverHighPass.Select(i => i.AsReadonly()).ToList().AsReadOnly();
            XOverLowPassFilters = presetConfigLimits.XOverLowPass.Select(i => i.AsReadonly()).ToList().AsReadOnly();
            // Each range is copied into a new read-only object, so later changes to
            // presetConfigLimits do not reach callers.
            BellGainRange = presetConfigLimits.BellGainRange.AsReadonly();
            LowShelfGainRange = presetConfigLimits.LowShelfGainRange.AsReadonly();
            EqFrequencyRange = presetConfigLimits.EqFrequencyRange.AsReadonly();
            InputBellWidthRange = presetConfigLimits.InputBellWidth.AsReadonly();
            OutputBellWidthRange = presetConfigLimits.OutputBellWidth.AsReadonly();
            InputLowShelfSlopeRange = presetConfigLimits.InputLowShelfSlopeRange.AsReadonly();
            InputLowShelfFrequencyRange = presetConfigLimits.InputLowShelfFrequencyRange.AsReadonly();
            InputHighPassFrequencyRange = presetConfigLimits.InputHighPassFrequencyRange.AsReadonly();
            HighPassXoverFrequencyRange = presetConfigLimits.HighPassXoverFrequencyRange.AsReadonly();
            LowPassXoverFrequencyRange = presetConfigLimits.LowPassXoverFrequencyRange.AsReadonly();
        }
    }

    /// <summary>
    /// Properties without attributes map to XML elements of the same name. The three filter lists
    /// carry XmlElement, so their items appear as repeated inputhp, xoverhp and xoverlp elements
    /// with no wrapping element.
    /// </summary>
    [Serializable]
    public sealed class PresetConfigLimits
    {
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

        [XmlElement(ElementName = "inputhp")]
        public List<PresetSupportedFilter> InputHighPass { get; set; }

        [XmlElement(ElementName = "xoverhp")]
        public List<PresetSupportedFilter> XOverHighPass { get; set; }

        [XmlElement(ElementName = "xoverlp")]
        public List<PresetSupportedFilter> XOverLowPass { get; set; }

        /// <summary>
        /// An element missing from the XML leaves these defaults in place: an empty list or a 0..0
        /// range. This keeps the provider's AsReadonly calls from meeting null for absent entries.
        /// </summary>
        public PresetConfigLimits()
        {
            InputHighPass = new List<PresetSupportedFilter>();
            XOverLowPass = new List<PresetSupportedFilter>();
            XOverHighPass = new List<PresetSupportedFilter>();
            BellGainRange = new PresetAgnosticRangeLimitDouble();
            LowShelfGainRange = new PresetAgnosticRangeLimitDouble();
            EqFrequencyRange = new PresetAgnosticRangeLimitDouble();
            InputBellWidth = new PresetAgnosticRangeLimitDouble();
            OutputBellWidth = new PresetAgnosticRangeLimitDouble();
            InputLowShelfSlopeRange = new PresetAgnosticRangeLimitDouble();
            InputLowShelfFrequencyRange = new PresetAgnosticRangeLimitDouble();
            InputHighPassFrequencyRange = new PresetAgnosticRangeLimitDouble();
            BellGainRange = new PresetAgnosticRangeLimitDouble();
            HighPassXoverFrequencyRange = new PresetAgnosticRangeLimitDouble();
            LowPassXoverFrequencyRange = new PresetAgnosticRangeLimitDouble();
            OutputLowShelfSlopeRange = new PresetAgnosticRangeLimitDouble();
            OutputHighShelfSlopeRange = new PresetAgnosticRangeLimitDouble();
        }
    }

    /// <summary>
    /// Bound to XML attributes "l" and "u" on whatever element names the owning property.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Range: {" + nameof(Lower) + ",nq} .. {" + nameof(Upper) + ",nq}")]
    public sealed class PresetAgnosticRangeLimitDouble
    {
        [XmlAttribute("u")]
        public double Upper { get; set; }

        [XmlAttribute("l")]
        public double Lower { get; set; }

        /// <summary>
        /// Builds a new snapshot on every call, copying the current Lower and Upper.
        /// </summary>
        internal IAgnosticRangeDouble AsReadonly()
        {
            return new ReadonlyPresetAgnosticRangeLimitDouble { Lower = Lower, Upper = Upper };
        }
    }

    [Serializable]
    [DebuggerDisplay("Filter Name: {" + nameof(Name) + ",nq} ({" + nameof(Group) + ",nq}), DeviceValue: {" + nameof(DeviceValue) + "}")]
    public sealed class PresetSupportedFilter
    {
        /// <summary>
        /// Caches the read-only copy so repeated AsReadonly calls return the same instance.
        /// </summary>
        [XmlIgnore]
        private ReadonlySupportedAgnosticFilter _readonlyItem;

        [XmlAttribute("v")]
        public int DeviceValue { get; set; }

        [XmlAttribute("n")]
        public string Name { get; set; }

        /// <summary>
        /// XmlSerializer reads the enum from attribute "g" by member name.
        /// </summary>
        [XmlAttribute("g")]
        public SupportedFilterGroup Group { get; set; }

        /// <summary>
        /// The first call builds the read-only filter from the current values and caches it. Later
        /// calls return that cached object even if DeviceValue, Name or Group have changed since.
        /// </summary>
        internal IAgnosticSupportedFilter AsReadonly()
        {
            var item = _readonlyItem;
            if (item == null)
            {
                item = _readonlyItem = new ReadonlySupportedAgnosticFilter { DeviceValue = DeviceValue, Name = Name, Group = Group };
            }

            return item;
        }
    }
}
