namespace Daltetia.Data.Providers
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;


    /// <summary>
    /// Represents a supported interface/model
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{ModelNumber,nq}/{InterfaceNumber,nq} {Remarks,nq}")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class InterfaceInfoDataItem
    {
        /// <summary>
        /// Gets/sets the id/alias of this interface
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        /// Gets/sets the interface number
        /// </summary>
        [XmlAttribute(AttributeName = "i")]
        public int InterfaceNumber { get; set; }

        /// <summary>
        /// Gets/sets the interface's model number
        /// </summary>
        [XmlAttribute(AttributeName = "m")]
        public int ModelNumber { get; set; }

        /// <summary>
        /// Gets/sets the interface's remarks
        /// </summary>
        [XmlElement]
        public string Remarks { get; set; }
    }
}
