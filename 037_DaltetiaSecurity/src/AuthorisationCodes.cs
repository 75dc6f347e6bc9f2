namespace Daltetia.Security
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Root of the embedded authorisation.codes.xml resource read by AuthorisationCodeCollection.
    /// A root with no entries gives an empty list.
    /// </summary>
    [Serializable]
    [XmlRoot("AuthorisationCodes")]
    public sealed class AuthorisationCodes
    {
        [XmlElement("AuthorisationCode")]
        public List<AuthorisationCode> Items { get; set; } = new List<AuthorisationCode>();
    }
}
