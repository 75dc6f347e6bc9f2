/*
 * Captures the object, method and data type numbers of an item's assign-to-all entry. When
 * executed, it sends them to the endpoint's SetState together with the fixed values 0 and 1 and a
 * resource string.
 */
using Daltetia.Data;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    internal sealed class AssignToAllObjectsCommand
    {
        private readonly uint _method;
        private readonly uint _object;
        private readonly uint _type;
        private IGarsanixEndpoint _endpoint;

        public void Execute()
        {
            _endpoint.SetState(
                _object,
                _method,
                _type,
                0,
                1,
                Resources.String5);
        }

        /// <summary>
        /// The outbound binding is cast to OutboundBindingScalarConvNone, so an item whose binding
        /// is another type throws InvalidCastException here.
        /// </summary>
        public AssignToAllObjectsCommand(SpecialEntitiesResult item, IGarsanixEndpoint endpoint)
        {
            var assignToAll = item.AssignToAll;
            var rout = (OutboundBindingScalarConvNone)assignToAll.OutboundBinding;
            _object = assignToAll.ObjectNumber;
            _method = assignToAll.MethodNumber;
            _type = assignToAll.MethodDataType;
            _endpoint = endpoint;
        }
    }
}
