/*
 * Carries a restore-device-state authorization result: violation and warning lists plus an id, all
 * settable only inside this assembly.
 */
using System.Collections.Generic;
using Daltetia.IO;

namespace Daltetia.IO.File.Providers
{
    internal sealed class RestoreDeviceStatePolicyResult : IRestoreDeviceStateAuthorizationResult
    {
        /// <summary>
        /// Unset lists stay null, not empty.
        /// </summary>
        public IReadOnlyList<string> Violations { get; internal set; }

        public IReadOnlyList<string> Warnings { get; internal set; }

        public string SourceOemBrandId { get; internal set; }
    }
}
