/*
 * Filter snapshot whose setters are internal, so outside code reads it through ISupportedFilter;
 * SupportedFilter.AsReadonly creates and caches it.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Data.Providers
{
    [Serializable]
    [DebuggerDisplay("Filter Name: {Name} ({Group}), DeviceValue: {DeviceValue}")]
    internal sealed class ReadonlySupportedFilter : ISupportedFilter
    {
        public int DeviceValue { get; internal set; }
        public string Name { get; internal set; }
        public SupportedFilterGroup Group { get; internal set; }
    }
}
