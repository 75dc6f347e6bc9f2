/*
 * Runs a prepared schedule of property copies against a device and reports whether all of them
 * succeeded. Update works through the schedule in order, logging and recording each failed copy
 * and then continuing with the rest.
 */
namespace Daltetia.Cataloguing.Providers
{
    using Daltetia.IO;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class SessionDeviceBulkUpdateAdapter : IDeviceBulkUpdateAdapter
    {
        private readonly List<ActionItem> _schedule;
        private readonly List<Tuple<ActionItem, Exception>> _failedItems;
        public IDevice TargetDevice { get; }

        public bool Update()
        {
            foreach (ActionItem item in _schedule)
            {
                try
                {
                    item.Property.SetValue(item.Target, item.Property.GetValue(item.Source));
                }
                catch (Exception ex)
                {
                    // The logged reason names the source and target object and method numbers, so
                    // a failed copy can be traced to its entity pair.
                    Dictionary<string, string> props = new Dictionary<string, string>(){
                        { "Failed Reason", $"Failed to set {item.Property.PropertyType} from object: {item.Source.ObjectNumber} method: {item.Source.MethodNumber} to object: {item.Target.ObjectNumber} method: {item.Target.MethodNumber}" }
                    };
                    CountlyAnalytics.CrashLogger.LogException(ex, props);
                    _failedItems.Add(new Tuple<ActionItem, Exception>(item, ex));
                }
            }
            // Returns true for an empty schedule. The failure list is never cleared, so after one
            // failed run every later call also returns false.
            return !_failedItems.Any();
        }

        internal SessionDeviceBulkUpdateAdapter(IDevice device, List<ActionItem> valueUpdateItems)
        {
            TargetDevice = device;
            _schedule = valueUpdateItems;
            _failedItems = new List<Tuple<ActionItem, Exception>>();
        }
    }
}
