using System.ComponentModel.Composition;
using System.Linq;
using System;
using System.Collections.Generic;

namespace Daltetia.Diagnostics.Providers
{
    [Export(typeof(ExceptionFloodShieldProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ExceptionFloodShieldProvider
    {
        private readonly List<QueueMember> _queue = new List<QueueMember>();

        /// <summary>
        /// Returns false when an equal string (case-insensitive) is already held, and refreshes its
        /// timestamp so repeated errors stay suppressed. Only new strings return true. The list is
        /// locked, which matters since it is a shared part.
        /// </summary>
        public bool TryAdd(string exString)
        {
            lock (_queue)
            {
                var match = _queue.FirstOrDefault(i => i.ExString.Equals(exString, StringComparison.InvariantCultureIgnoreCase));
                if (match != null)
                {
                    match.TimeStamp = DateTime.Now;
                    return false;
                }

                _queue.Add(new QueueMember
                {
                    TimeStamp = DateTime.Now,
                    ExString = exString
                });

                var now = DateTime.Now;
                // Pruning runs only after an add. Entries untouched for over 3000 seconds (50 minutes)
                // are dropped, so the same error may then be reported again.
                var oldOutOfRangeStatments = _queue.Where(i => now.Subtract(i.TimeStamp).TotalSeconds > 3000).ToList();
                oldOutOfRangeStatments.ForEach(i => _queue.Remove(i));
                return true;
            }
        }

        private sealed class QueueMember
        {
            public string ExString;
            public DateTime TimeStamp;
        }
    }
}
