/*
 * Supplies two MEF-exported node comparers tagged with Sort metadata, so an importer can choose
 * ascending or descending name order; NonShared creates a fresh instance per import.
 */
namespace Daltetia.ModulePreset.Infrastructure.Providers
{
    using ModuleConfig;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    [Export(typeof(Comparer<NodeBase>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportMetadata("Sort", DevicePresetFolderSortTypeEnum.NameAscending)]
    public sealed class NameAscendingNodeBaseComparerProvider : Comparer<NodeBase>
    {
        /// <inheritdoc />
        public override int Compare(NodeBase x, NodeBase y)
        {
            // Uses string CompareTo, which is culture-sensitive, and a null Name on x throws.
            return x.Name.CompareTo(y.Name);
        }
    }

    [Export(typeof(Comparer<NodeBase>))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportMetadata("Sort", DevicePresetFolderSortTypeEnum.NameDescending)]
    public sealed class NameDescendingNodeBaseComparerProvider : Comparer<NodeBase>
    {
        /// <inheritdoc />
        public override int Compare(NodeBase x, NodeBase y)
        {
            // Swapping the operands turns ascending name order into descending order.
            return y.Name.CompareTo(x.Name);
        }
    }
}
