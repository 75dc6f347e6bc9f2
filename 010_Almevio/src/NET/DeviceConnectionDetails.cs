/*
 * Holds the managed copy of one device announcement and owns that device's connection. The
 * constructor copies the native struct's numbers, IP bytes and length-counted strings into
 * properties; AlmeVio builds one per announcement and keeps only the first for each handle and IP.
 * Connect builds a DeviceListener and rebuilds a native struct from the properties, then hands
 * both, as delegate pointers, to native code. Disconnect undoes this. _deviceListener doubles as
 * the connected flag and only changes under lock(this). Equality uses only GarsanixHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace Almevio.NET
{
    internal class DeviceConnectionDetails : IDeviceConnectionDetails, IEquatable<IDeviceConnectionDetails>
    {
        /// <summary>
        /// Null while disconnected. Its delegates are the targets of the function pointers given to
        /// native code, so it stays referenced for as long as the device is connected.
        /// </summary>
        private DeviceListener _deviceListener;
        /// <summary>
        /// Kept as received and exposed through NativeDeviceConnectionDetails; Connect doesn't
        /// reuse it and builds a fresh struct from the properties.
        /// </summary>
        private readonly AlmevioNative.DeviceConnectionDetails _nativeDeviceConnectionDetails;
        private readonly AlmeVio _almeVio;
        private readonly IModelInterfaceLookupFactory _interfaceLookupFactory;

        /// <summary>
        /// This is the time the device last announced itself. AlmeVio's stale sweep compares it
        /// against the interval.
        /// </summary>
        internal DateTime _lastIah;

        internal DeviceConnectionDetails(AlmeVio almeVio, IModelInterfaceLookupFactory interfaceLookupFactory, ref AlmevioNative.DeviceConnectionDetails nativeConnectionDetails)
        {
            _almeVio = almeVio;
            _interfaceLookupFactory = interfaceLookupFactory;
            _nativeDeviceConnectionDetails = nativeConnectionDetails;

            PortNumber = nativeConnectionDetails.PortNumber;
            DeviceIpAddressBytes = Convert(nativeConnectionDetails.DeviceIpAddressBytes);
            DestinationDeviceIpAddressBytes = Convert(nativeConnectionDetails.DestinationDeviceIpAddressBytes);
            GarsanixHandle = nativeConnectionDetails.GarsanixHandle;
            DdpVersion = nativeConnectionDetails.DdpVersion;
            ModelNumber = nativeConnectionDetails.ModelNumber;
            FirmwareVersion = nativeConnectionDetails.FirmwareVersion;
            GarsanixProtocolType = nativeConnectionDetails.GarsanixProtocolType;
            InterfaceVersion = nativeConnectionDetails.InterfaceVersion;
            LindexType = nativeConnectionDetails.LindexType;
            // Strings are read using the counts from the native struct, not up to a terminator.
            HostName = SafePtrToString(nativeConnectionDetails.HostName, nativeConnectionDetails.HostNameLength);
            NetBiosName = SafePtrToString(nativeConnectionDetails.NetBiosName, nativeConnectionDetails.NetBiosNameLength);
            DeviceName = SafePtrToString(nativeConnectionDetails.DeviceName, nativeConnectionDetails.DeviceNameLength);
            ModelName = SafePtrToString(nativeConnectionDetails.ModelName, nativeConnectionDetails.ModelNameLength);
            // Setting the timestamp at construction lets a newly added entry survive sweeps for
            // one full interval.
            _lastIah = DateTime.UtcNow;
        }

        private static string SafePtrToString(IntPtr str, int length)
        {
            // A null pointer gives an empty string, so SetupConnectionDetails always has a Length
            // to read for strings set here.
            if (IntPtr.Zero == str)
            {
                return string.Empty;
            }
            // Reads exactly length bytes as ANSI text; for example, a length of 4 over "abcdef"
            // gives "abcd".
            return Marshal.PtrToStringAnsi(str, length);
        }

        private byte[] Convert(AlmevioNative.IpAddressBytes ipAddressBytes)
        {
            // byte1 comes first, so IPAddress prints the array as byte1.byte2.byte3.byte4.
            return new byte[4] { ipAddressBytes.byte1, ipAddressBytes.byte2, ipAddressBytes.byte3, ipAddressBytes.byte4 };
        }

        /// <summary>
        /// Connects only while no listener exists, so a second call on a connected device does
        /// nothing. On failure the device is removed from AlmeVio's list and ExternalException is
        /// thrown.
        /// </summary>
        public void Connect(IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, IHeartbeatCallback heartbeat = null, int retryCount = 3)
        {
            // Disconnect takes the same lock, so Connect and Disconnect never overlap on one
            // device.
            lock (this)
            {
                if (_deviceListener == null)
                {
                    // SetupConnectionDetails assigns _deviceListener, so it must run before the
                    // pointers below are taken from it. A no-op completion callback is passed
                    // because the listener calls its completion callback without a null check.
                    var connectionDetails = SetupConnectionDetails(parameterCallback, disconnectCallback, heartbeat, new NoOpCompletionCallback());
                    // retryCount goes to native code unchanged; it defaults to 3.
                    if (!AlmevioNative.ConnectDeviceAndSubscribeWithRetries(connectionDetails,
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnParam),
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnHeartbeat),
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnDisconnect),
                        retryCount))
                    {
                        // Clearing the listener lets a later Connect try again.
                        _deviceListener.Dispose();
                        _deviceListener = null;
                        _almeVio.NotifyDeviceConnectionLost(GarsanixHandle);
                        throw new ExternalException($"{HostName} failed to connect.");
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as the retrying overload, but passes no retry count and gives
        /// native code an OnConnected pointer that forwards to the caller's completionCallback.
        /// That callback must not be null, since the listener calls it without a check.
        /// </summary>
        public void Connect(IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, ICompletionCallback completionCallback, IHeartbeatCallback heartbeat = null)
        {
            lock (this)
            {
                if (_deviceListener == null)
                {
                    var connectionDetails = SetupConnectionDetails(parameterCallback, disconnectCallback, heartbeat, completionCallback);
                    if (!AlmevioNative.ConnectDeviceAndSubscribeWithCompletionCallback(connectionDetails,
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnParam),
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnHeartbeat),
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnDisconnect),
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnConnected)))
                    {
                        _deviceListener.Dispose();
                        _deviceListener = null;
                        _almeVio.NotifyDeviceConnectionLost(GarsanixHandle);
                        throw new ExternalException($"{HostName} failed to connect.");
                    }
                }
            }
        }

        private AlmevioNative.DeviceConnectionDetails SetupConnectionDetails(IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, IHeartbeatCallback heartbeat, ICompletionCallback connectedCallback)
        {
            // The caller's disconnect callback is wrapped, so a native disconnect also removes
            // this device from AlmeVio's list.
            var wrappedDisconnectCallback = new DisconnectCallback(new[] { disconnectCallback }, _almeVio, GarsanixHandle);
            // When the factory is null the listener gets no interface lookup, and its debug log
            // then omits method names.
            _deviceListener = new DeviceListener(GarsanixHandle,
                _interfaceLookupFactory?.Create(ModelNumber),
                parameterCallback,
                wrappedDisconnectCallback,
                heartbeat, connectedCallback);

            // Each string is copied into COM task memory as ANSI; the lengths below come from the
            // managed strings' Length.
            var hostNameNativePtr = Marshal.StringToCoTaskMemAnsi(HostName);

            var deviceNameNativePtr = Marshal.StringToCoTaskMemAnsi(DeviceName);

            var netBiosNameNativePtr = Marshal.StringToCoTaskMemAnsi(NetBiosName);

            var modelNameNative = Marshal.StringToCoTaskMemAnsi(ModelName);

            // Built from the current properties, so a property changed after construction is the
            // value native code receives.
            var connectionDetails = new AlmevioNative.DeviceConnectionDetails()
            {
                DeviceName = deviceNameNativePtr,
                DeviceNameLength = DeviceName.Length,
                HostName = hostNameNativePtr,
                HostNameLength = HostName.Length,
                PortNumber = PortNumber,
                DeviceIpAddressBytes = new AlmevioNative.IpAddressBytes(DeviceIpAddressBytes),
                DestinationDeviceIpAddressBytes = new AlmevioNative.IpAddressBytes(DestinationDeviceIpAddressBytes),
                GarsanixHandle = GarsanixHandle,
                DdpVersion = DdpVersion,
                ModelNumber = ModelNumber,
                FirmwareVersion = FirmwareVersion,
                GarsanixProtocolType = GarsanixProtocolType,
                InterfaceVersion = InterfaceVersion,
                LindexType = LindexType,
                NetBiosName = netBiosNameNativePtr,
                NetBiosNameLength = NetBiosName.Length,
                ModelName = modelNameNative,
                ModelNameLength = ModelName.Length
            };
            return connectionDetails;
        }

        public void Disconnect()
        {
            lock (this)
            {
                if (_deviceListener != null)
                {
                    // Unsubscribes with the same delegate pointers given at connect time, then
                    // releases the connection; only after both native calls does the listener go,
                    // and a null listener lets Connect run again.
                    AlmevioNative.Unsubscribe(GarsanixHandle,
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnParam),
                        Marshal.GetFunctionPointerForDelegate(_deviceListener.OnHeartbeat));
                    AlmevioNative.ReleaseDeviceConnection(GarsanixHandle);
                    _deviceListener.Dispose();
                    _deviceListener = null;
                }
            }
        }

        /// <summary>
        /// Matches DeviceConnectionDetailsComparer: only the handle counts.
        /// </summary>
        public bool Equals(IDeviceConnectionDetails other)
        {
            return other.GarsanixHandle == GarsanixHandle;
        }

        public int PortNumber { get; set; }

        public byte[] DeviceIpAddressBytes { get; set; }

        public byte[] DestinationDeviceIpAddressBytes { get; set; }

        public int GarsanixHandle { get; set; }

        public byte DdpVersion { get; set; }

        public int ModelNumber { get; set; }

        public int FirmwareVersion { get; set; }

        public int GarsanixProtocolType { get; set; }

        public int InterfaceVersion { get; set; }

        public int LindexType { get; set; }

        public string HostName { get; set; }

        public string NetBiosName { get; set; }

        public string DeviceName { get; set; }

        public string ModelName { get; set; }

        internal AlmevioNative.DeviceConnectionDetails NativeDeviceConnectionDetails => _nativeDeviceConnectionDetails;
    }
}
