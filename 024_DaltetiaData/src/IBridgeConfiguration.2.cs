/*
 * Contract exposing an enabled flag, a partner output channel and entity values.
 */
using System.Collections.Generic;

namespace Daltetia.Data
{
    public interface IBridgeConfiguration
    {
        bool IsEnabled { get; }

        IOutputDspModel PartnerChannel { get; }

        IReadOnlyList<EntityBase> Values { get; }
    }
}
