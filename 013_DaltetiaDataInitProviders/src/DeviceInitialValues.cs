/*
 * Root of a device's initial values: model and interface numbers as attributes, then scalar and
 * binary entries as repeated sca and bin child elements with no wrapping list element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daltetia.Data.Init.Providers
{
    [Serializable()]
    public sealed class DeviceInitialValues
    {
        [XmlAttribute("d")]
        public int ModelNumber { get; set; }
        [XmlAttribute("i")]
        public int InterfaceNumber { get; set; }
        [XmlElement(ElementName="sca")]
        public List<ScalarInitialValue> Scalars { get; set; }
        [XmlElement(ElementName = "bin")]
        public List<BinaryInitialValue> Binaries { get; set; }

        /// <summary>
        /// Starting both lists empty means a document with no sca or bin elements gives empty lists
        /// rather than null, so the providers can join over them directly.
        /// </summary>
        public DeviceInitialValues()
        {
            Scalars = new List<ScalarInitialValue>();
            Binaries = new List<BinaryInitialValue>();
        }
    }
}
