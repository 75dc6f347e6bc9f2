/*
 * Exposes import intentions as an enumerable sequence of targets.
 */
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    public interface IImportIntentionTargets
    {
        IEnumerable<ImportIntentionBase> Targets { get; }
    }
}
