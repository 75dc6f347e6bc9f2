/*
 * Exposes a sequence of import intentions, all typed by their shared base class.
 */
using System.Collections;
using System.Collections.Generic;

namespace Daltetia.ModuleConfig
{
    public interface IImportIntentionTargets
    {
        IEnumerable<ImportIntentionBase> Targets { get; }
    }
}
