/*
 * Applies a prepared list of ActionItems to a device, copying each item's value through its
 * PropertyInfo one at a time in list order. A failing item is recorded and the run carries on.
 * Progress is reported as a fraction, and the return value tells whether every item succeeded.
 * When anything failed, the first exception and a summary of all failures are sent to CrashLogger.
 */
using CountlyAnalytics;
using Daltetia.Data;
using Daltetia.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Represents a device bulk update provider for a session
    /// This provider uses a parsed archive to set the values of a device
    /// </summary>
    internal sealed class SessionDeviceBulkUpdateProvider : Daltetia.IO.IDeviceBulkUpdateAdapter
    {
        private readonly List<ActionItem> _schedule;
        /// <summary>
        /// Failures are never cleared, so a second Update call also counts the failures from
        /// earlier calls.
        /// </summary>
        private readonly List<Tuple<ActionItem, Exception>> _failedItems;

        /// <summary>
        /// Returns the target device
        /// </summary>
        public Daltetia.IO.IDevice TargetDevice { get; }

        /// <summary>
        /// Executes the update logic
        /// </summary>
        /// <param name="progressCallback">Method to call when the value changed</param>
        /// <returns>True indicates a successful operation</returns>
        public bool Update(Action<double> progressCallback)
        {
            var count = (double)_schedule.Count;
            // Starting at -1 makes the first item, at 0 percent, always trigger a callback.
            var reported = -1;

            foreach (var item in _schedule.Select((Item, Index) => new { Item, Index }))
            {
                try
                {
                    // A remapped value takes precedence. Otherwise the property is read from the
                    // source entity.
                    var sourceValue = item.Item.HasRemappedValue ? item.Item.RemappedValue : item.Item.Property.GetValue(item.Item.Source);

                    // A null source is recorded as a failure and the target is left untouched.
                    // Progress is still reported because no exception was thrown.
                    if (sourceValue is null)
                    {
                        var exception = new ScheduleItemFailedException("Source value was null");
                        _failedItems.Add(new(item.Item, exception));
                    }
                    else
                    {
                        // Pad a shorter source string to the length of the target's current value
                        // so that no stale trailing characters remain.
                        if (sourceValue is string sourceString)
                        {
                            var targetValue = item.Item.Property.GetValue(item.Item.Target);
                            if (targetValue is string targetString && sourceString.Length < targetString.Length)
                            {
                                // For example, "Amp" written over "Stage Left" becomes "Amp"
                                // followed by seven spaces. A source that is as long or longer
                                // passes through unchanged.
                                sourceValue = sourceString.PadRight(targetString.Length);
                            }
                        }

                        item.Item.Property.SetValue(item.Item.Target, sourceValue);
                    }

                    // A callback fires only when the whole percent rises. With 400 items, indexes
                    // 0 to 3 all give 0 percent, so only index 0 reports (0.0); index 4 reports
                    // 0.01. The last item reports below 1.0.
                    var percent = (int)((item.Index / count) * 100.0);
                    if (percent > reported)
                    {
                        reported = percent;
                        progressCallback((item.Index / count));
                    }
                }
                catch (Exception e)
                {
                    _failedItems.Add(new(item.Item, e));
                }
            }

            // The final 1 is always sent, including for an empty schedule, where the loop never
            // runs and nothing is divided by zero.
            progressCallback(1);

            if (_failedItems.Any())
            {
                // Each entry looks like "obj:5 method:2->5:2". The joined text is cut at 1000
                // characters with "..." added.
                var details = string.Join("; ", _failedItems.Select(f => $"obj:{f.Item1.Source.ObjectNumber} method:{f.Item1.Source.MethodNumber}->{f.Item1.Target.ObjectNumber}:{f.Item1.Target.MethodNumber}"));
                var crashKeys = new Dictionary<string, string>()
                {
                    { "Failed Count", _failedItems.Count.ToString() },
                    { "Total Count", _schedule.Count.ToString() },
                    { "Failed Items", details.Length > 1000 ? details.Substring(0, 1000) + "..." : details }
                };
                // Only the first exception is logged; the others appear only in the details text.
                CrashLogger.LogException(_failedItems.First().Item2, crashKeys);
            }

            var success = !_failedItems.Any();
            return success;
        }

        /// <summary>
        /// The list is stored as passed, not copied, so later changes to it by the caller affect
        /// the schedule.
        /// </summary>
        internal SessionDeviceBulkUpdateProvider(IDevice device, List<ActionItem> valueUpdateItems)
        {
            TargetDevice = device;
            _schedule = valueUpdateItems;
            _failedItems = new();
        }
    }
}
