/*
 * XML index of quantised table resources, read as QuantizedTableResourceInfo arrays: ShortItems
 * from sitm elements and DoubleItems from ditm elements.
 */
using System;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers {
    [Serializable]
    public sealed class QuantizedTablesResourcesMasterIndex {
        [XmlElement("sitm")]
        public QuantizedTableResourceInfo[] ShortItems {
            get;
            set;
        }

        [XmlElement("ditm")]
        public QuantizedTableResourceInfo[] DoubleItems {
            get;
            set;
        }
    }
}
