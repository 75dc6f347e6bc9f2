/*
 * Returns layer sync info for a model, interface, device channel and layer.
 */
namespace Daltetia.Data
{
   public interface ILayerSyncInfoFactory
   {
      ILayerSyncInfo Fetch(int modelNumber, int interfaceNumber, int deviceChannelNo, int layerNumber);
   }
}
