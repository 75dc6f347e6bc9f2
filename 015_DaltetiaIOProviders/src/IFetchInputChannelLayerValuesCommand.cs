/*
 * Declares a command with an Init taking a result and endpoint, and an Execute per channel and
 * layer.
 */
namespace Daltetia.IO.Providers
{
    internal interface IFetchInputChannelLayerValuesCommand
    {
        void Execute(int deviceChannelNo, int layer);

        void Init(SpecialEntitiesResult item, IGarsanixEndpoint endpoint);
    }
}
