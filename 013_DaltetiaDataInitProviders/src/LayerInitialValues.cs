/*
 * Scalar and binary initial values for one channel layer, using the same sca and bin layout as the
 * device document but without model or interface numbers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daltetia.Data.Init.Providers
{
    [Serializable()]
    public sealed class LayerInitialValues
    {
        [XmlElement(ElementName = "sca")]
        public List<ScalarInitialValue> Scalars { get; set; }
        [XmlElement(ElementName = "bin")]
        public List<BinaryInitialValue> Binaries { get; set; }

        /// <summary>
        /// Empty defaults keep both lists non-null when the XML has no entries.
        /// </summary>
        public LayerInitialValues()
        {
            Scalars = new List<ScalarInitialValue>();
            Binaries = new List<BinaryInitialValue>();
        }
    }
}
