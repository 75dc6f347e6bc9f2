/*
 * One row of a model's overlay sync index, read from short XML attributes. It holds an inclusive
 * interface range, a layer and channel number, and the key of the resource listing that layer's
 * members.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("Interface {InterfaceFrom,nq}..{InterfaceTo,nq}  Layer:{LayerNumber,nq} ChannelNumber:{ChannelNumber,nq} [ResourceKey:{ResourceKey,nq}] [typeof(OverlayIndexItem).Name]")]
    public sealed class OverlayIndexItem
    {
        [XmlAttribute("frm")]
        public int InterfaceFrom { get; set; }

        [XmlAttribute("to")]
        public int InterfaceTo { get; set; }

        [XmlAttribute("lyr")]
        public int LayerNumber { get; set; }

        [XmlAttribute("chn")]
        public int ChannelNumber { get; set; }

        [XmlAttribute("res")]
        public string ResourceKey { get; set; }
    }
}
