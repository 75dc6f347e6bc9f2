/*
 * The XML shape of one embedded double quantised table: a desc attribute plus its rows as repeated
 * item elements.
 */
namespace Daltetia.Data.Providers
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;


    [Serializable]
    [DebuggerDisplay("{Description}   {Values.Length} item(s)")]
    public sealed class EmbedDoubleQuantizedSequence
    {
        [XmlAttribute("desc")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string Description;

        /// <summary>
        /// FetchDoubleDs copies these rows in document order.
        /// </summary>
        [XmlElement("item")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EmbedDoubleQuantizedItem[] Values;
    }
}
