/*
 * XML-serialized description of a filter the device supports, with a device value, name and group,
 * which can hand out a cached read-only copy.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("Filter Name: {Name} ({Group}), DeviceValue: {DeviceValue}")]
    public sealed class SupportedFilter
    {
        [XmlIgnore]
        ReadonlySupportedFilter _readonlyItem;

        [XmlAttribute("v")]
        public int DeviceValue { get; set; }
        [XmlAttribute("n")]
        public string Name { get; set; }
        [XmlAttribute("g")]
        public SupportedFilterGroup Group { get; set; }

        /// <summary>
        /// The copy is made on the first call and reused, so property changes after that call do
        /// not reach it.
        /// </summary>
        internal ISupportedFilter AsReadonly()
        {
            if (_readonlyItem == null)
                _readonlyItem = new ReadonlySupportedFilter
                {
                    DeviceValue = DeviceValue,
                    Name = Name,
                    Group = Group
                };

            return _readonlyItem;
        }
    }
}
