/*
 * Exported as Comparer<NodeBase> with Sort metadata SlotNumberAscending. It orders
 * DriveModulePresetInfo nodes by slot number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.Providers;

[Export(typeof(Comparer<NodeBase>))]
[ExportMetadata("Sort", DevicePresetFolderSortTypeEnum.SlotNumberAscending)]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SlotNumberAscendingNodeBaseComparerProvider :
	Comparer<NodeBase>
{
	public override int Compare(NodeBase x, NodeBase y)
	{
		// For slots 2 and 5 the result is negative, so slot 2 sorts first. Any pair that is not
		// two DriveModulePresetInfo nodes compares equal.
		if (x is DriveModulePresetInfo xpss && y is DriveModulePresetInfo ypss) return xpss.SlotNumber.CompareTo(ypss.SlotNumber);
		return 0;
	}
}
