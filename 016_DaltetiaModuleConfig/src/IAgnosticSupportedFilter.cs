using Daltetia.Data;

namespace Daltetia.ModuleConfig
{
    public interface IAgnosticSupportedFilter
    {
        /// <summary>
        /// DeviceValue is the integer form of the filter, grouped by a Daltetia.Data group.
        /// </summary>
        int DeviceValue { get; }

        string Name { get; }

        SupportedFilterGroup Group { get; }
    }
}
