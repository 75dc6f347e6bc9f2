using System.Collections.Generic;
using System.Linq;

namespace Daltetia.Cataloguing
{
    /// <summary>
    /// The outcome of checking devices before a session save.
    /// </summary>
    public class DeviceSessionSaveValidationResult
    {
        public DeviceSessionSaveValidationResult(IEnumerable<DeviceSessionSaveFailure> failures)
        {
            Failures = (failures ?? Enumerable.Empty<DeviceSessionSaveFailure>()).ToList();
        }

        public IReadOnlyList<DeviceSessionSaveFailure> Failures { get; }

        /// <summary>
        /// Every failure's message, one a line; empty when the devices may be saved.
        /// </summary>
        public string SummaryMessage => string.Join("\n", Failures.Select(f => f.UserMessage));
    }
}
