/*
 * Copies scheduled property values from source objects onto target objects for one device and
 * reports progress along the way. Each ActionItem supplies a property, a source and a target, and
 * may carry a remapped value that replaces the source read. An item that yields a null value or
 * throws is collected rather than stopping the run. Update then logs the first failure with a
 * summary of all of them and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CountlyAnalytics;
using Daltetia.IO;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Updates the TargetDevice so that its properties take the scheduled source values
    /// </summary>
    internal sealed class SessionDeviceBulkUpdateProvider : IDeviceBulkUpdateAdapter
    {
        public IDevice TargetDevice { get; }

        private readonly List<ActionItem> _schedule;
        /// <summary>
        /// Pairs each failed item with the exception that explains it: either a built
        /// ScheduleItemFailedException for a null value or the exception that was caught.
        /// </summary>
        private readonly List<Tuple<ActionItem, Exception>> _failedItems;

        internal SessionDeviceBulkUpdateProvider(IDevice device, List<ActionItem> valueUpdateItems)
        {
            TargetDevice = device;
            _schedule = valueUpdateItems;
            _failedItems = new List<Tuple<ActionItem, Exception>>();
        }

        public bool Update(Action<double> progressCallback)
        {
            double total = _schedule.Count;
            int lastReported = -1;

            foreach (var (item, index) in _schedule.Select((Item, Index) => (Item, Index)))
            {
                try
                {
                    // A remapped value is used as is, without reading the source property at all.
                    object value = item.HasRemappedValue ? item.RemappedValue : item.Property.GetValue(item.Source);
                    if (value == null)
                    {
                        var ex = new ScheduleItemFailedException("Source value was null");
                        ex.Data["ObjectNumber"] = item.Source.ObjectNumber;
                        ex.Data["MethodNumber"] = item.Source.MethodNumber;
                        ex.Data["PropertyName"] = item.Property.Name;
                        ex.Data["SourceType"] = item.Source.GetType().Name;
                        ex.Data["HasRemappedValue"] = item.HasRemappedValue;
                        _failedItems.Add(new Tuple<ActionItem, Exception>(item, ex));
                    }
                    else
                    {
                        // A shorter string is padded with spaces to the length of the target's
                        // current string, so the stored text never gets shorter. For example, "ab"
                        // written over "abcd" becomes "ab  ".
                        if (value is string s &&
                            item.Property.GetValue(item.Target) is string names &&
                            s.Length < names.Length)
                        {
                            value = s.PadRight(names.Length);
                        }
                        item.Property.SetValue(item.Target, value);
                    }

                    // The index is zero-based, so the first report is 0. With 200 items the
                    // percentage rises only every second item, and the callback fires at most once
                    // per whole percent. An item that throws skips this report, but a null-valued
                    // item still reaches it.
                    int currentPercentage = (int)((index / total) * 100);
                    if (currentPercentage > lastReported)
                    {
                        lastReported = currentPercentage;
                        progressCallback(index / total);
                    }
                }
                catch (Exception ex)
                {
                    _failedItems.Add(new Tuple<ActionItem, Exception>(item, ex));
                }
            }

            // A final full report is always sent, also when the schedule is empty.
            progressCallback(1.0);

            if (_failedItems.Any())
            {
                // Each failure is described by its source and target object and method numbers.
                // The joined text is cut to 1000 characters plus "..." before logging.
                var descriptions = string.Join("; ", _failedItems.Select(f =>
                    $"obj:{f.Item1.Source.ObjectNumber} method:{f.Item1.Source.MethodNumber}->{f.Item1.Target.ObjectNumber}:{f.Item1.Target.MethodNumber}"));

                var extra = new Dictionary<string, string>
                {
                    { "Failed Count", _failedItems.Count.ToString() },
                    { "Total Count", _schedule.Count.ToString() },
                    { "Failed Items", descriptions.Length > 1000 ? descriptions.Substring(0, 1000) + "..." : descriptions },
                    { "Device Model", TargetDevice?.DeviceInfo?.ModelNo.ToString() ?? "Unknown" },
                    { "Device Firmware", TargetDevice?.DeviceInfo?.FirmwareVersion.ToString() ?? "Unknown" }
                };

                // Only the first failure's exception is logged; the others appear only in the
                // extra fields.
                CrashLogger.LogException(_failedItems.First().Item2, extra);
            }

            return !_failedItems.Any();
        }
    }
}
