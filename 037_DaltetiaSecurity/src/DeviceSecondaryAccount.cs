/*
 * Names one secondary account by the id attribute of its XML element.
 */
namespace Daltetia.Security
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public sealed class DeviceSecondaryAccount
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
    }
}
