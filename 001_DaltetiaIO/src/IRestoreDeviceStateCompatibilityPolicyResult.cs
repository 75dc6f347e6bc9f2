/*
 * Compatibility outcome: violation texts, warning texts, and whether presets may be restored.
 */
using System.Collections.Generic;

namespace Daltetia.IO
{
    public interface IRestoreDeviceStateCompatibilityPolicyResult
    {
        IReadOnlyList<string> Violations { get; }

        IReadOnlyList<string> Warnings { get; }

        bool ArePresetsAllowed { get; }
    }
}
