/*
 * Holds one authorisation code read from XML, with its id in the id attribute and the code in the
 * ac attribute; debugger views hide the code.
 */
namespace Daltetia.Security
{
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable]
    public sealed class AuthorisationCode
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("ac")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerHidden]
        public string Code { get; set; }
    }
}
