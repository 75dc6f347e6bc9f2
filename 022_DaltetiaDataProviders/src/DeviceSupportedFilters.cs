namespace Daltetia.Data.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;


    /// <summary>
    /// Represents the supported filters of a device interface
    /// </summary>
    [Serializable]
    public sealed class DeviceSupportedFilters
    {
        #region Public Properties

        /// <summary>
        /// Gets/sets the model number
        /// </summary>
        [XmlAttribute]
        public int ModelNumber { get; set; }

        /// <summary>
        /// Gets/sets the interface number
        /// </summary>
        [XmlAttribute]
        public int InterfaceNumber { get; set; }

        /// <summary>
        /// Gets/sets the list of supported input high pass items
        /// </summary>
        [XmlElement(ElementName = "inputhp")]
        public List<SupportedFilter> InputHighPass { get; set; }

        /// <summary>
        /// Gets/sets the list of supported x-over high pass curves
        /// </summary>
        [XmlElement(ElementName = "xoverhp")]
        public List<SupportedFilter> XOverHighPass { get; set; }


        /// <summary>
        /// Gets/sets the list of supported x-over low pass curves
        /// </summary>
        [XmlElement(ElementName = "xoverlp")]
        public List<SupportedFilter> XOverLowPass { get; set; }

        #endregion


        /// <summary>
        ///  Default Ctor
        /// </summary>
        public DeviceSupportedFilters()
        {
            // All three filter lists start empty, so a device interface with no "inputhp",
            // "xoverhp" or "xoverlp" elements reports no supported filters of that kind instead of
            // null. Code reading these lists can enumerate them without null checks.
            this.InputHighPass = new List<SupportedFilter>();
            this.XOverLowPass = new List<SupportedFilter>();
            this.XOverHighPass = new List<SupportedFilter>();
        }
    }
}
