/*
 * Holds the outcome of a restore compatibility check: its violations, its warnings, and whether
 * presets are allowed, all set through internal setters.
 */
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.IO.File.Providers
{
    internal sealed class RestoreDeviceStateCompatibilityPolicyResult : IRestoreDeviceStateCompatibilityPolicyResult
    {
        public IReadOnlyList<string> Violations { get; internal set; }

        public IReadOnlyList<string> Warnings { get; internal set; }

        public bool ArePresetsAllowed { get; internal set; }
    }
}
