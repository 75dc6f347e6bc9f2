/*
 * A serializable report that pairs device info with lists of missing entries and unrecognised
 * messages. Under XmlSerializer, each list is written as repeated "missing" or "unrecognised"
 * elements with no wrapper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Daltetia.Dbug;

namespace Daltetia.IO.Providers
{
    [Serializable]
    public sealed class TimeOutReport
    {
        public DebugDeviceInfo Info;

        [XmlElement(ElementName = "missing")]
        public List<ObjectMethodDebugInfo> MissingSyncItems;

        [XmlElement(ElementName = "unrecognised")]
        public List<UnrecognizedMessage> UnrecognisedItems;
    }
}
