/*
 * Sends a device request for one input channel's values on a given layer. The object, method and
 * data type come from the group-layer entry of a special-entities result. Init must run before
 * Execute, because Execute only reads the fields and endpoint that Init stores.
 */
using System.ComponentModel.Composition;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
  [Export("live", typeof(IFetchInputChannelLayerValuesCommand))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class FetchInputChannelLayerValuesCommand : IFetchInputChannelLayerValuesCommand
  {
    private uint _method;
    private uint _object;
    /// <summary>
    /// The endpoint connection that will get used to send the request message with.
    /// </summary>
    private IGarsanixEndpoint _endpoint;
    private uint _type;

    /// <summary>
    /// The layer is narrowed to ushort and the channel to short, so values outside those ranges
    /// wrap before they reach the endpoint.
    /// </summary>
    public void Execute(int deviceChannelNo, int layer)
    {
      _endpoint.SetState(_object,
                         _method,
                         _type,
                         (ushort) layer,
                         (short) deviceChannelNo,
                         string.Format("Get Layer {0} chan: {1}", layer, deviceChannelNo));
    }

    public void Init(SpecialEntitiesResult item, IGarsanixEndpoint endpoint)
    {
      GetAllModule temp = item.GetGroupLayer;
      var binding = (OutboundBindingScalarConvNone) temp.OutboundBinding;
      _object = temp.ObjectNumber;
      _method = temp.MethodNumber;
      _type = temp.MethodDataType;
      _endpoint = endpoint;
    }
  }
}
