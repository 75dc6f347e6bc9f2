/*
 * Makes the same group-layer request as the live fetch command, but is exported under the "dbug"
 * contract. Before each send it publishes a diagnostic entry with the channel, layer, object and
 * method. Init must run before Execute, which uses the fields and endpoint that Init stores.
 */
using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Diagnostics;

namespace Daltetia.IO.Providers
{
  [Export("dbug", typeof(IFetchInputChannelLayerValuesCommand))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal sealed class FetchInputChannelLayerValuesDebugCommand : IFetchInputChannelLayerValuesCommand
  {
    private readonly DiagnosticEvent _diagnosticEvent;
    private uint _method;
    private uint _object;
    /// <summary>
    /// The endpoint connection that will get used to send the request message with.
    /// </summary>
    private IGarsanixEndpoint _endpoint;
    private uint _type;

    /// <summary>
    /// The diagnostic event is resolved once here and reused by every Execute call.
    /// </summary>
    [ImportingConstructor]
    public FetchInputChannelLayerValuesDebugCommand(IEventAggregator eventAggregator)
    {
      _diagnosticEvent = eventAggregator.GetEvent<DiagnosticEvent>();
    }

    public void Execute(int deviceChannelNo, int layer)
    {
      // Publishing comes before the send, so the diagnostic entry is raised even if the endpoint
      // call then throws.
      _diagnosticEvent.Publish(new DiagnosticEventInfo
                      {
                        Title = Properties.Resources.String8,
                        Details = string.Format("Chan/Layer {0} / {1}    Obj/Meth: {2} / {3}",
                                                deviceChannelNo,
                                                layer, _object, _method)
                      });
      _endpoint.SetState(_object,
                         _method,
                         _type,
                         (ushort) layer,
                         (short) deviceChannelNo,
                         string.Format("GetLayer {0} on chan: {1}", layer, deviceChannelNo));
    }

    /// <summary>
    /// Reads the group-layer entry. Calling Init again replaces the target and endpoint for later
    /// Execute calls.
    /// </summary>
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
