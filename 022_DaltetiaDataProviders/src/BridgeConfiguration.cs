/*
 * XML-serializable bridge settings for a channel. The master flag, bridgeable flag and partner
 * channel number are attributes, and a list of entity ids sits alongside them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
using Daltetia.Xml;

namespace Daltetia.Data.Providers
{
#pragma warning disable 649

    [Serializable]
    [DebuggerDisplay("Master: {IsMaster,nq}, Bridgeable:{IsBridgeable,nq}, Partner chan:{PartnerChannelNumber,nq}")]
    public sealed class BridgeConfiguration
    {
        [XmlAttribute("bridgeMaster")] public bool IsMaster { get; set; }

        [XmlAttribute("bridgeable")] public bool IsBridgeable { get; set; }

        [XmlAttribute("partnerChNo")] public int PartnerChannelNumber { get; set; }

        public List<EntityId> Values { get; set; }

        public BridgeConfiguration()
        {
            // XmlSerializer runs this constructor before reading attributes, so a document without
            // partnerChNo leaves the partner at int.MinValue.
            PartnerChannelNumber = int.MinValue;
        }
    }
#pragma warning restore 649
}
