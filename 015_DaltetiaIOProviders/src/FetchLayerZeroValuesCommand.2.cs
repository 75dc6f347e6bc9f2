/*
 * Requests layer zero of the object and method taken from the GetLayer0 entity, sending value -1
 * and a resource tag through the endpoint supplied at construction.
 */
namespace Daltetia.IO.Providers {
    using Daltetia.Data;
    using System.Threading.Tasks;

    internal sealed class FetchLayerZeroValuesCommand {
        #region Fields

        /// <summary>
        /// The method number
        /// </summary>
        private readonly uint _method;

        /// <summary>
        /// The object number
        /// </summary>
        private readonly uint _object;

        /// <summary>
        /// The type
        /// </summary>
        private readonly uint _type;

        /// <summary>
        /// The GARSANIX endpoint
        /// </summary>
        private IGarsanixEndpoint _endpoint;

        #endregion Fields

        /// <summary>
        /// Being async void, Execute returns to its caller at the await, so the 500 ms delay does
        /// not hold the caller back.
        /// </summary>
        public async void Execute() {
            _endpoint.SetState(_object, _method, _type, 0, -1, Properties.Resources.String9);
            
            await Task.Delay(500);
        
        }

        #region Constructors

        public FetchLayerZeroValuesCommand(SpecialEntitiesResult item, IGarsanixEndpoint endpoint) {
            var entity = item.GetLayer0;
            // The cast throws InvalidCastException when the entity's outbound binding is another
            // type, so construction fails for such entities.
            var binding = (OutboundBindingScalarConvNone)entity.OutboundBinding;
            _object = entity.ObjectNumber;
            _method = entity.MethodNumber;
            _type = entity.MethodDataType;
            _endpoint = endpoint;
        }

        #endregion Constructors
    }
}
