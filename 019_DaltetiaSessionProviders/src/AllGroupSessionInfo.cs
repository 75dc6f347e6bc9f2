/*
 * Root object for the grouping settings: a list of group entries that XML serialization writes as
 * repeated "item" elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Daltetia.Session.Providers
{
    [Serializable]
    public sealed class AllGroupSessionInfo
    {
        public AllGroupSessionInfo()
        {
        }


        [XmlElement(ElementName = "item")]
        public List<GroupSessionInfoConfigItemLiteDb> Items
        {
            get; set;
        }
    }
}
