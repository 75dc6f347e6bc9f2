/*
 * One serialised row of a double quantised table, read from the XML attributes i, o and r;
 * FetchDoubleDs copies each row into a DoubleQuantizedItem.
 */
namespace Daltetia.Data.Providers
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;


        [Serializable]
    [DebuggerDisplay("Garsanix value: {GarsanixValue}  Real world value:{Value}")]
    public sealed class EmbedDoubleQuantizedItem
    {
        [XmlAttribute("i")]
        [DebuggerHidden]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Index { get; set; }
        

        /// <summary>
        /// The link-side value is kept as a 16-bit short, next to the double table value held in r.
        /// </summary>
        [XmlAttribute("o")]
        [DebuggerHidden]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public short GarsanixValue { get; set; }

        [XmlAttribute("r")]
        [DebuggerHidden]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double Value { get; set; }
    }
}
