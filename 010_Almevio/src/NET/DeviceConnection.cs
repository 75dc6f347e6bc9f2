/*
 * Wraps one IDeviceConnectionDetails and forwards value reads, writes, blob writes and
 * subscriptions to native calls keyed by its GarsanixHandle. The wrapper never connects. Dispose
 * calls Disconnect on the details under a lock on this wrapper, and the finalizer does the same
 * when Dispose was never called.
 */
using System;

namespace Almevio.NET
{
    /// <summary>
    /// Gives access to one connected device through its GarsanixHandle, and disconnects it when
    /// disposed.
    /// </summary>
    public class DeviceConnection : IDisposable
    {
        private readonly IDeviceConnectionDetails _connDetails;

        public DeviceConnection(IDeviceConnectionDetails connDetails)
        {
            _connDetails = connDetails;
        }

        /// <summary>
        /// Dispose suppresses this finalizer, so a disposed wrapper never disconnects again.
        /// </summary>
        ~DeviceConnection()
        {
            Dispose();
        }

        public int ModelNumber => _connDetails.ModelNumber;

        public uint GetValue(int objectNumber, int methodIndex, int layer, int paramType)
        {
            return AlmevioNative.GetValue(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, paramType);
        }

        public bool HasGarsanixHandle(int garsanixHandle)
        {
            return _connDetails.GarsanixHandle == garsanixHandle;
        }

        public uint SetValue(int objectNumber, int methodIndex, int layer, int dataType, int value)
        {
            return AlmevioNative.SetValue(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, dataType, value);
        }

        public uint SetBlob(int objectNumber, int methodIndex, int layer, byte[] blobData)
        {
            // fixed pins the array so native code gets a stable address during the call. An empty
            // array yields a null pointer with length 0, and blobData must not be null because its
            // Length is read.
            unsafe
            {
                fixed (byte* arr = blobData)
                {
                    IntPtr p = (IntPtr)arr;
                    return AlmevioNative.SetBlob(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, blobData.Length, p);
                }
            }
        }

        public uint SubscribeValue(int objectNumber, int methodIndex, int layer, int dataType)
        {
            return AlmevioNative.SubscribeValue(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, dataType);
        }

        public uint UnsubscribeValue(int objectNumber, int methodIndex, int layer, int dataType)
        {
            return AlmevioNative.UnsubscribeValue(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, dataType);
        }

        public override string ToString()
        {
            var deviceIpAddress = new System.Net.IPAddress(_connDetails.DeviceIpAddressBytes);
            var destDeviceIpAddress = new System.Net.IPAddress(_connDetails.DestinationDeviceIpAddressBytes);
            return $"{deviceIpAddress} {_connDetails.GarsanixHandle} {destDeviceIpAddress} {_connDetails.DeviceName}";
        }

        public void Dispose()
        {
            lock (this)
            {
                // DeviceConnectionDetails.Disconnect does nothing once no listener exists, so
                // calling Dispose more than once has no further effect there.
                _connDetails.Disconnect();
            }
            GC.SuppressFinalize(this);
        }
    }
}
