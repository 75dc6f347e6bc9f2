namespace Daltetia.Security
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Root of the embedded device.passwords.xml resource read by SecureDevicePasswordCollection
    /// and OemBrandPasswordLookupProvider. A root with no entries gives an empty list.
    /// </summary>
    [Serializable]
    [XmlRoot("DevicePasswords")]
    public sealed class DevicePasswords
    {
        [XmlElement("DevicePassword")]
        public List<DevicePassword> Items { get; set; } = new List<DevicePassword>();
    }
}
