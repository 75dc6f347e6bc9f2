/*
 * Exported as Comparer<NodeBase> with Sort metadata Unsorted. Every pair compares equal, so an
 * unstable sort need not keep the existing order.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.Providers;

[Export(typeof(Comparer<NodeBase>))]
[ExportMetadata("Sort", DevicePresetFolderSortTypeEnum.Unsorted)]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class UnsortedNodeBaseComparerProvider : Comparer<NodeBase>
{
	public override int Compare(NodeBase x, NodeBase y) => 0;
}
