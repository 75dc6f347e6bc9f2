namespace Daltetia.IO.Providers {
    using Daltetia.Data;
    using System.ComponentModel.Composition;
    using System.Globalization;

    /// <summary>
    /// Command object used to poll/fetch input channel layer values
    /// </summary>
    [Export("live", typeof(IFetchInputChannelLayerValuesCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FetchInputChannelLayerValuesCommand : IFetchInputChannelLayerValuesCommand {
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
        /// The GARSANIX endpoint
        /// </summary>
        private IGarsanixEndpoint _endpoint;

        /// <summary>
        /// Fetches the layer values.
        /// </summary>
        /// <param name="deviceChannelNo">the device channel</param>
        /// <param name="layer">this routes input channel's layer</param>
        public void Execute(int deviceChannelNo, int layer) {
            // The fetch is sent as a SetState whose value slot carries the channel number. The
            // layer and channel are narrowed to ushort and short, so values outside those ranges
            // wrap silently. Init must run first, or _endpoint is null.
            _endpoint.SetState(_object, _method, _type, (ushort)layer, (short)deviceChannelNo, string.Format(CultureInfo.CurrentCulture, "Get Layer {0} chan: {1}", layer, deviceChannelNo));
        }

        /// <summary>
        /// Initializes the command object
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="endpoint">The GARSANIX endpoint.</param>
        public void Init(SpecialEntitiesResult item, IGarsanixEndpoint endpoint) {
            var entity = item.GetGroupLayer;
            // This cast throws InvalidCastException when the entity's outbound binding is another
            // type, so Init only accepts entities bound with no conversion.
            var binding = (OutboundBindingScalarConvNone)entity.OutboundBinding;
            _object = entity.ObjectNumber;
            _method = entity.MethodNumber;
            _type = entity.MethodDataType;
            _endpoint = endpoint;
        }
    }
}
