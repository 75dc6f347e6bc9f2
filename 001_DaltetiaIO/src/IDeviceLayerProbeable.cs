/*
 * Creates a layer synchronisation auditor that probes the given collection of object and method
 * targets.
 */
using System.Collections.Generic;
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IDeviceLayerProbeable
    {
        ILayerSynchronisationAuditor CreateProbe(
            ILayerSyncInfo syncInfo,
            IReadOnlyCollection<LayerProbeTarget> targets);
    }
}
