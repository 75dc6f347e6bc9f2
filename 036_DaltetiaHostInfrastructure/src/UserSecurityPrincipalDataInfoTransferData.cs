/*
 * Serializable transfer object whose HideLevel and OemId are written as XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace Daltetia.Host.Infrastructure
{
    [Serializable]
    public sealed class UserSecurityPrincipalDataInfoTransferData
    {
        [XmlAttribute] public int HideLevel { get; set; }
        [XmlAttribute] public string OemId { get; set; }
    }
}
