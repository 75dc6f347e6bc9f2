/*
 * Wraps one TCP/IP device session from the Almevio library behind the Garsanix endpoint
 * interfaces. The constructor captures the address, the port and a DeviceConnection built from the
 * same connection details. Connect opens the session with this object as its callbacks and waits
 * up to ten seconds for the handler's result. Inbound parameter callbacks become Garsanix scalar
 * or binary event args and are re-raised as events, while FetchState, Plant and SetState pass
 * object, method and layer numbers down to DeviceConnection as ints. Dispose disconnects once, and
 * the disconnect callback is re-raised as DeviceDisconnected on a pool thread.
 */
using Daltetia.Data;
using System;
using System.Net;
using Almevio.NET;
using System.Threading.Tasks;

namespace Daltetia.IO.Providers
{
    internal class AlmevioConnection : IConnection, IGarsanixEndpoint, IParameterCallback, ITcpipConnection, IDisposable, IDisconnectCallback
    {
        internal AlmevioConnection(IDeviceConnectionDetails deviceConnectionDetails, IDeviceInfo deviceInfo)
        {
            // Construction time in UTC ticks; CreationTime returns it and the disconnect message
            // prints it in hex, so events from successive connections to one device can be told
            // apart.
            _creationTime = DateTime.UtcNow.Ticks;
            _deviceConnection = new DeviceConnection(deviceConnectionDetails);
            _deviceConnectionDetails = deviceConnectionDetails;
            _deviceInfo = deviceInfo;
            _port = deviceConnectionDetails.PortNumber;
            // DeviceIpAddressBytes must hold 4 or 16 bytes for the IPAddress constructor to accept
            // it; address and port then stay fixed for the life of the object.
            _ipAddress = new IPAddress(deviceConnectionDetails.DeviceIpAddressBytes);
        }

        public async Task Connect()
        {
            var completionCallbackHandler = new CompletionCallbackHandler();
            System.Console.WriteLine($"AlmevioConnection.ConnectInternal: {_deviceConnectionDetails.GarsanixHandle:x} connecting to {_ipAddress}:{_port}....");

            // Passes this instance as two of the callback arguments; the outcome does not come
            // back from this call but arrives later through completionCallbackHandler's task.
            _deviceConnectionDetails.Connect(this, this, completionCallbackHandler, null);

            var completionTask = completionCallbackHandler.CompletionTask;

            // Add a timeout to prevent infinite waiting
            var timeoutTask = Task.Delay(ConnectionTimeout);
            // Races the connect result against a ten-second delay; whichever finishes first is
            // returned and compared by reference below to pick the branch.
            var completedTask = await Task.WhenAny(completionTask, timeoutTask).ConfigureAwait(false);

            if (completedTask == timeoutTask)
            {
                System.Console.WriteLine($"AlmevioConnection.ConnectInternal: {_deviceConnectionDetails.GarsanixHandle:x} connection timed out after {ConnectionTimeout.TotalSeconds}s");
                throw new TimeoutException($"Connection to {_ipAddress}:{_port} (handle {_deviceConnectionDetails.GarsanixHandle:x}) timed out after {ConnectionTimeout.TotalSeconds}s");
            }

            // Awaiting the already finished task unwraps its bool, and rethrows any exception the
            // handler faulted it with.
            if (await completionTask.ConfigureAwait(false))
            {
                System.Console.WriteLine($"AlmevioConnection.ConnectInternal: {_deviceConnectionDetails.GarsanixHandle:x} connected successfully");
                // The MAC is resolved before DeviceConnected fires, so handlers that read
                // MacAddress see the looked-up value.
                _macAddress = await ArpLookup.GetMacAddressForIpAsync(_ipAddress);
                DeviceConnectedUpdate();
            }
            else
            {
                System.Console.WriteLine($"AlmevioConnection.ConnectInternal: {_deviceConnectionDetails.GarsanixHandle:x} connection callback returned false");
                throw new Exception($"Connection to {_ipAddress}:{_port} (handle {_deviceConnectionDetails.GarsanixHandle:x}) failed - device rejected connection");
            }
        }

        public IDeviceInfo DeviceInfo => _deviceInfo;

        public IPAddress Address => _ipAddress;

        public ushort PortNo => (ushort)_port;

        public string MacAddress => _macAddress;

        public event EventHandler<GarsanixScalarMessageEventArgs> ScalarMessageReceived;

        public event EventHandler<GarsanixBinaryMessageEventArgs> BlobMessageReceived;

        public event EventHandler DeviceConnected;
        public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

        public void FetchState(uint objectId, uint methodId, uint methodType, ushort layer)
        {
            // GetValue takes layer third and method type last, the same argument order SetValue
            // uses.
            _deviceConnection.GetValue((int)objectId, (int)methodId, layer, (int)methodType);
        }

        public void OnParam(IParameterBlob parameter)
        {
            // NumBytes is narrowed to short, so it equals the payload length only for blobs of up
            // to 32767 bytes.
            var e = new GarsanixBinaryMessageEventArgs
            {
                MethodNumber = (uint)parameter.method,
                ObjectNumber = (uint)parameter.objectNum,
                NumBytes = (short)(parameter.blobData.Length),
                Payload = parameter.blobData,
                LayerNumber = (ushort)parameter.layer
            };

            BlobMessageReceived?.Invoke(this, e);
        }

        public void OnParam(IParameterInt parameter)
        {
            // Payload is narrowed to short, so scalar values outside -32768 to 32767 do not arrive
            // unchanged.
            var e = new GarsanixScalarMessageEventArgs
            {
                MethodNumber = (uint)parameter.method,
                ObjectNumber = (uint)parameter.objectNum,
                TypeId = (uint)parameter.dataType,
                Payload = (short)parameter.value,
                LayerNumber = (ushort)parameter.layer
            };

            ScalarMessageReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Both Plant overloads subscribe with layer 0 whatever layer the assignment belongs to.
        /// </summary>
        public void Plant(ObjectMethodAssignment assignment)
        {
            _deviceConnection.SubscribeValue((int)assignment.ObjectNumber,
                               (int)assignment.MethodNumber,
                               0,
                               (int)assignment.MethodDataType);
        }

        public void Plant(IPeriodicAssignment assignment)
        {
            _deviceConnection.SubscribeValue((int)assignment.ObjectNumber,
                               (int)assignment.MethodNumber,
                               0,
                               (int)assignment.MethodDataType);
        }

        public void SetState(uint objectId, uint methodId, uint methodType, ushort layer, short value, string tag)
        {
            _deviceConnection.SetValue((int)objectId, (int)methodId, layer, (int)methodType, value);
        }

        public void SetState(uint objectId, uint methodId, uint methodType, ushort layer, short value)
        {
            _deviceConnection.SetValue((int)objectId, (int)methodId, layer, (int)methodType, value);
        }

        /// <summary>
        /// Blobs go through SetBlob, which takes no method type.
        /// </summary>
        public void SetState(uint objectId, uint methodId, ushort layer, byte[] blob)
        {
            _deviceConnection.SetBlob((int)objectId, (int)methodId, layer, blob);
        }

        public void Dispose()
        {
            // The lock and flag make only the first caller disconnect; later or concurrent calls
            // return without touching the connection details again.
            lock (_disposeLock)
            {
                if (_disposed)
                    return;

                _deviceConnectionDetails?.Disconnect();
                _disposed = true;
            }
            
            GC.SuppressFinalize(this);
        }

        public void Disconnected()
        {
            // Handlers run on a pool thread, so the library's disconnect callback returns without
            // waiting on subscribers, and a handler's exception ends up in the discarded task
            // rather than in the library.
            Task.Run(() =>
            {
                DeviceDisconnected?.Invoke(this, new DeviceDisconnectedEventArgs($"AlmevioConnection.Disconnected  {_creationTime:x}", (uint)_deviceConnectionDetails.GarsanixHandle));
            });
        }

        internal void DeviceConnectedUpdate()
        {
            // Raised with null instead of EventArgs.Empty, so handlers must not read the args.
            DeviceConnected?.Invoke(this, null);
        }

        /// <summary>
        /// Upper bound on how long Connect waits for the completion callback before it throws
        /// TimeoutException.
        /// </summary>
        private static readonly TimeSpan ConnectionTimeout = TimeSpan.FromSeconds(10);

        private readonly DeviceConnection _deviceConnection;
        private readonly IDeviceConnectionDetails _deviceConnectionDetails;
        private readonly IDeviceInfo _deviceInfo;
        private readonly int _port;
        private readonly IPAddress _ipAddress;
        private readonly long _creationTime;
        /// <summary>
        /// Stays empty until a successful Connect fills it from the ARP lookup.
        /// </summary>
        private string _macAddress = string.Empty;
        private bool _disposed = false;
        private readonly object _disposeLock = new object();

        public long CreationTime()
        {
            return _creationTime;
        }
    }
}
