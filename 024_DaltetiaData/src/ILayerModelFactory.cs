/*
 * Fetches a layer layout by model, interface, channel and layer, or returns a prototype layout.
 */
namespace Daltetia.Data
{
	public interface ILayerModelFactory
	{
		ILayerModelLayout Fetch(int modelNumber, int interfaceNumber, int channelNumber, int layerNumber);
		ILayerModelLayout FetchPrototype();
	}
}
