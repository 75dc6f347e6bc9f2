/*
 * Contract for a Garsanix endpoint, addressed by object and method ids.
 */
namespace Daltetia.IO.Providers
{
    using System;
    using System.ComponentModel.Composition;
    using Daltetia.Dbug;
    using Daltetia.Data;


    interface IGarsanixEndpoint
    {
        /// <summary>
        /// Every SetState overload writes to one object id, method id and layer; the scalar
        /// overloads also take a method type, and this one adds a tag.
        /// </summary>
        void SetState(uint objectId, uint methodId, uint methodType, UInt16 layer, Int16 value, string tag);
        void SetState(uint objectId, uint methodId, uint methodType, UInt16 layer, Int16 value);
        /// <summary>
        /// Blob values take no method type and go as a byte array.
        /// </summary>
        void SetState(uint objectId, uint methodId, UInt16 layer, byte[] blob);
        /// <summary>
        /// FetchState returns nothing; replies arrive through the two events below.
        /// </summary>
        void FetchState(uint objectId, uint methodId, uint methodType, UInt16 layer);
        void Plant(ObjectMethodAssignment assignment);
        /// <summary>
        /// Scalar replies and blob replies come on separate events.
        /// </summary>
        event EventHandler<GarsanixScalarMessageEventArgs> ScalarMessageReceived;
        event EventHandler<GarsanixBinaryMessageEventArgs> BlobMessageReceived;

        void Plant(IPeriodicAssignment assignment);
    }
}
