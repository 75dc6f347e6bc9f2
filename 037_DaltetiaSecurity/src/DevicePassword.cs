/*
 * Holds one device password read from XML: the id and p attributes, plus an optional
 * SecondaryAccounts array whose items are SecondaryAccount elements; debugger views hide the
 * password.
 */
namespace Daltetia.Security
{
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable]
    public sealed class DevicePassword
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("p"), DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerHidden()]
        public string Password { get; set; }


        [XmlArrayItem("SecondaryAccount")]
        public DeviceSecondaryAccount[] SecondaryAccounts { get; set; }
    }
}
