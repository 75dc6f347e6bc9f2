/*
 * Flat record of device identity and channel details, readable by both serializers. Each property
 * is an attribute for XmlSerializer and a data member for DataContractSerializer, and the type is
 * also marked serializable.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Daltetia.Branding;

namespace Daltetia.IO.File.Providers
{
    [Serializable]
    [DataContract]
    public sealed class DeviceInfo
    {
        [XmlAttribute]
        [DataMember]
        public int ModelNo { get; set; }

        [XmlAttribute]
        [DataMember]
        public int FirmwareVersion { get; set; }

        [XmlAttribute]
        [DataMember]
        public uint DeviceHandle { get; set; }

        [XmlAttribute]
        [DataMember]
        public string DeviceName { get; set; }

        [XmlAttribute]
        [DataMember]
        public string OemModelName { get; set; }

        [XmlAttribute]
        [DataMember]
        public int InterfaceNo { get; set; }

        [XmlAttribute]
        [DataMember]
        public bool IsDanteInstalled { get; set; }

        [XmlAttribute]
        [DataMember]
        public DeviceArchitecture Architecture { get; set; }

        [XmlAttribute]
        [DataMember]
        public int InputChannelCount { get; set; }

        [XmlAttribute]
        [DataMember]
        public int OutputChannelCount { get; set; }

        [XmlAttribute]
        [DataMember]
        public string OemBrandName { get; set; }

        [XmlAttribute]
        [DataMember]
        public string OemBrandId { get; set; }

        /// <summary>
        /// This and RackPosition are optional in data-contract input, so data without them still
        /// deserializes. Their internal setters allow writes only from this assembly and keep
        /// XmlSerializer, which handles public read/write properties, from writing them.
        /// </summary>
        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string RackLocation { get; internal set; }

        [XmlAttribute]
        [DataMember(IsRequired = false)]
        public string RackPosition { get; internal set; }
    }
}
