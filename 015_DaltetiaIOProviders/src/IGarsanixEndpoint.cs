/*
 * Declares an endpoint that sets and fetches state addressed by object id, method id and layer,
 * plants assignments, and raises separate events for scalar and blob messages.
 */
namespace Daltetia.IO.Providers
{
    using System;
    using Daltetia.Data;

    interface IGarsanixEndpoint
    {
        void SetState(uint objectId, uint methodId, uint methodType, ushort layer, short value, string tag);

        void SetState(uint objectId, uint methodId, uint methodType, ushort layer, short value);

        /// <summary>
        /// The blob overload takes no method type, unlike the scalar overloads.
        /// </summary>
        void SetState(uint objectId, uint methodId, ushort layer, byte[] blob);

        void FetchState(uint objectId, uint methodId, uint methodType, ushort layer);

        void Plant(ObjectMethodAssignment assignment);

        void Plant(IPeriodicAssignment assignment);

        event EventHandler<GarsanixScalarMessageEventArgs> ScalarMessageReceived;

        event EventHandler<GarsanixBinaryMessageEventArgs> BlobMessageReceived;
    }
}
