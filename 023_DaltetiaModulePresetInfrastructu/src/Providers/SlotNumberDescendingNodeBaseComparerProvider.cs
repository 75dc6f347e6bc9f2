/*
 * Exported as Comparer<NodeBase> with Sort metadata SlotNumberDescending. It orders
 * DriveModulePresetInfo nodes by slot number, highest first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Daltetia.ModuleConfig;

namespace Daltetia.ModulePreset.Infrastructure.Providers;

[Export(typeof(Comparer<NodeBase>))]
[ExportMetadata("Sort", DevicePresetFolderSortTypeEnum.SlotNumberDescending)]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SlotNumberDescendingNodeBaseComparerProvider :
	Comparer<NodeBase>
{
	public override int Compare(NodeBase x, NodeBase y)
	{
		// The operands are swapped: slots 2 and 5 give a positive result, so slot 5 sorts first.
		// Any other pair compares equal.
		if (x is DriveModulePresetInfo xpss && y is DriveModulePresetInfo ypss) return ypss.SlotNumber.CompareTo(xpss.SlotNumber);
		return 0;
	}
}
