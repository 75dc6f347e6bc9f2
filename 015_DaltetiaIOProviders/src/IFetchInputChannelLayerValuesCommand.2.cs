/*
 * Contract for fetching input values for one device channel and layer.
 */
namespace Daltetia.IO.Providers
{
    interface IFetchInputChannelLayerValuesCommand
    {
        void Execute(int deviceChannelNo, int layer);
        void Init(SpecialEntitiesResult item, IGarsanixEndpoint endpoint);
    }
}
