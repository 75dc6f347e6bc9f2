/*
 * Requests layer 0 values from a device through the endpoint. It uses the object, method and data
 * type of the layer-0 entry captured when the command is constructed.
 */
using System.Threading.Tasks;
using Daltetia.Data;

namespace Daltetia.IO.Providers
{
  internal sealed class FetchLayerZeroValuesCommand
  {
    private readonly uint _method;
    private readonly uint _object;
    private readonly uint _type;
    /// <summary>
    /// The endpoint connection that will get used to send the request message with.
    /// </summary>
    private IGarsanixEndpoint _endpoint;

    public FetchLayerZeroValuesCommand(SpecialEntitiesResult item, IGarsanixEndpoint endpoint)
    {
      GetAll t = item.GetLayer0;
      var binding = (OutboundBindingScalarConvNone) t.OutboundBinding;
      _object = t.ObjectNumber;
      _method = t.MethodNumber;
      _type = t.MethodDataType;
      _endpoint = endpoint;
    }

    public async void Execute()
    {
      // Layer is fixed at 0 and channel at -1, unlike the per-channel fetch commands, which pass
      // both from their caller.
      _endpoint.SetState(_object,
                         _method,
                         _type,
                         0,
                         -1,
                         Properties.Resources.String9);

      await Task.Delay(500);
    }
  }
}
