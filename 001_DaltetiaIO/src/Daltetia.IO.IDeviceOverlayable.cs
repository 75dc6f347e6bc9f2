/*
 * Adds and removes layer layouts, creates layer synchronisation auditors, and clears a numbered
 * layer on one input channel.
 */
using Daltetia.Data;
namespace Daltetia.IO
{
    public interface IDeviceOverlayable 
    {
        void Add(ILayerModelLayout layer);
        void Remove(ILayerModelLayout layer);
        ILayerSynchronisationAuditor Create(ILayerSyncInfo syncInfo);
        void Clear(IInputChannel channel,int layerNumber);
    }
}
