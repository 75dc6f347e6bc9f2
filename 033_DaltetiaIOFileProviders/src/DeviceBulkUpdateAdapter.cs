/*
 * Applies a prepared list of property copies to a target device, reporting progress and collecting
 * per-item failures instead of stopping at the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.IO.File.Providers;

internal sealed class DeviceBulkUpdateAdapter : IDeviceBulkUpdateAdapter
{
	private readonly List<ActionItem> _schedule;

	private readonly List<Tuple<ActionItem, Exception>> _failedItems;

	public IDevice TargetDevice { get; }

	public bool Update(Action<double> progressCallback)
	{
		Action<double> callback = progressCallback ?? (_ => { });

		double count = _schedule.Count;

		foreach (var entry in _schedule.Select((item, index) => new { Item = item, Index = index }))
		{
			ActionItem item = entry.Item;

			try
			{
				// The remapped value is used whenever HasRemappedValue is set, even if it is null.
				object value = item.HasRemappedValue ? item.RemappedValue : item.Property.GetValue(item.Source);

				item.Property.SetValue(item.Target, value);

				// Progress is the fraction of items before this one: with 4 items it reports 0,
				// 0.25, 0.5 and 0.75, then 1 after the loop.
				callback(entry.Index / count);
			}
			catch (Exception e)
			{
				_failedItems.Add(new Tuple<ActionItem, Exception>(item, e));
			}
		}

		callback(1d);

		return !_failedItems.Any();
	}

	internal DeviceBulkUpdateAdapter(IDevice device, List<ActionItem> valueUpdateItems)
	{
		TargetDevice = device;

		_schedule = valueUpdateItems;

		_failedItems = new();
	}
}
