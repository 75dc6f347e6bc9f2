namespace Daltetia.Data.Providers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;


    /// <summary>
    /// Represents the Physical Map of a Device
    /// </summary>
    [Serializable]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class DeviceLogicalMap
    {
        #region Public Properties

        /// <summary>
        /// Gets/sets the device's model number
        /// </summary>
        [XmlAttribute]
        public int ModelNumber { get; set; }

        /// <summary>
        /// Gets/sets the device's interface number
        /// </summary>
        [XmlAttribute]
        public int InterfaceNumber { get; set; }

        /// <summary>
        /// Gets/sets the physical map of devices' output channels
        /// </summary>
        [XmlElement(ElementName = "outdspchan")]
        public List<OutputDspChannelLogicalMap> OutputChannels { get; set; }

        /// <summary>
        /// Gets/sets the physical map of devices' input channels
        /// </summary>
        [XmlElement(ElementName = "indspchan")]
        public List<InputDspChannelLogicalMap> InputChannels { get; set; }

        /// <summary>
        /// Gets/sets the physical map of devices' non-channel based items
        /// </summary>
        [XmlElement(ElementName = "nonchan")]
        public List<EntityId> NonChannelItems { get; set; }

        /// <summary>
        /// Gets/sets the physical map of devices' physical input source channels
        /// </summary>
        [XmlElement(ElementName = "phyinchan")]
        public List<PhysicalInputSourceChannelLogicalMap> PhysicalInputSourceChannels { get; set; }

        #endregion


        /// <summary>
        /// Gets/sets the device saved presets
        /// </summary>
        [XmlElement(ElementName = "preset")]
        public List<DevicePresetLogicalMap> DevicePresets { get; set; }


        /// <summary>
        /// Default ctor
        /// </summary>
        public DeviceLogicalMap()
        {
            // Every list starts empty, so a map whose XML has no element of a kind still
            // enumerates as empty rather than null. PresetsModelFactory walks DevicePresets with
            // no null check, so it relies on this.
            this.OutputChannels = new List<OutputDspChannelLogicalMap>();
            this.InputChannels = new List<InputDspChannelLogicalMap>();
            this.NonChannelItems = new List<EntityId>();
            this.PhysicalInputSourceChannels = new List<PhysicalInputSourceChannelLogicalMap>();
            // With no "preset" elements, DevicePresets stays empty and the presets factory returns
            // an empty list.
            this.DevicePresets = new List<DevicePresetLogicalMap>();
        }
    }
}
