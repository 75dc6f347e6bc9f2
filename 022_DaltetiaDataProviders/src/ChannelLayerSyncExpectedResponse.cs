/*
 * XML shape of a channel layer sync response, hidden from editor completion. Each repeated item
 * element deserializes into one OverlayLayerMember.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Daltetia.Xml;
using System.Xml;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class ChannelLayerSyncExpectedResponse
    {
        [XmlElement(ElementName = "item")]
        public List<OverlayLayerMember> LayerMembers { get; set; }
    }
}
