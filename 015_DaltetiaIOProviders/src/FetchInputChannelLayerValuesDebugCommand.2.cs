namespace Daltetia.IO.Providers {
    using Prism.Events;
    using Daltetia.Data;
    using Daltetia.Diagnostics;
    using System.ComponentModel.Composition;
    using System.Globalization;

    /// <summary>
    /// Command object used to poll/fetch input channel layer values (debug information enabled)
    /// </summary>
    [Export("dbug", typeof(IFetchInputChannelLayerValuesCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FetchInputChannelLayerValuesDebugCommand : IFetchInputChannelLayerValuesCommand {
        /// <summary>
        /// The method number
        /// </summary>
        private uint _method;

        /// <summary>
        /// The object number
        /// </summary>
        private uint _object;

        /// <summary>
        /// The type
        /// </summary>
        private uint _type;

        /// <summary>
        /// The endpoint
        /// </summary>
        private IGarsanixEndpoint _endpoint;

        /// <summary>
        /// The event agregator
        /// </summary>
        private readonly DiagnosticEvent _evnter;

        /// <summary>
        /// Fetches the layer values.
        /// </summary>
        /// <param name="deviceChannelNo">the device channel</param>
        /// <param name="layer">this routes input channel's layer</param>
        public void Execute(int deviceChannelNo, int layer) {
            // The diagnostic event is published before the request is sent, so the log entry
            // appears even if SetState then throws.
            _evnter.Publish(new DiagnosticEventInfo {
                Title = Properties.Resources.String8,
                Details = string.Format(CultureInfo.CurrentCulture, "Chan/Layer {0} / {1}    Obj/Meth: {2} / {3}", deviceChannelNo, layer, _object, _method)
            });
            // The request sent here is the same one the live command sends, and only the tag text
            // differs. Channel and layer narrow to short and ushort in the same way.
            _endpoint.SetState(_object, _method, _type, (ushort)layer, (short)deviceChannelNo, string.Format(CultureInfo.CurrentCulture, "GetLayer {0} on chan: {1}", layer, deviceChannelNo));
        }

        /// <summary>
        /// Initializes the command object
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="endpoint">the live fetch session endpoint</param>
        public void Init(SpecialEntitiesResult item, IGarsanixEndpoint endpoint) {
            var entity = item.GetGroupLayer;
            // As in the live command, the cast fails fast with InvalidCastException when the
            // binding is not the no-conversion type.
            var binding = (OutboundBindingScalarConvNone)entity.OutboundBinding;
            _object = entity.ObjectNumber;
            _method = entity.MethodNumber;
            _type = entity.MethodDataType;
            _endpoint = endpoint;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FetchInputChannelLayerValuesDebugCommand"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        [ImportingConstructor]
        public FetchInputChannelLayerValuesDebugCommand(IEventAggregator eventAggregator) {
            // The DiagnosticEvent is resolved once at construction and reused on every Execute.
            this._evnter = eventAggregator.GetEvent<DiagnosticEvent>();
        }
    }
}
