/*
 * Adds or removes layer layouts on a device, creates sync auditors from layer sync info, and
 * clears a channel's layer.
 */
using Daltetia.Data;

namespace Daltetia.IO
{
    public interface IDeviceOverlayable
    {
        void Add(ILayerModelLayout layer);
        void Remove(ILayerModelLayout layer);
        ILayerSynchronisationAuditor Create(ILayerSyncInfo syncInfo);
        void Clear(IInputChannel channel, int layerNumber);
    }
}
