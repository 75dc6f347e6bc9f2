using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Almevio.NET.Logging;
using log4net;
using System.Reflection;
using System.Net;
using Object = System.Object;

namespace Almevio
{
    /// <summary>
    /// Compares connection details using the Garsanix handle, which defines connection identity
    /// </summary>
    class DeviceConnectionDetailsComparer: IEqualityComparer<Almevio.NET.IDeviceConnectionDetails>
    {
        /// <summary>
        /// Equality rests on GarsanixHandle alone, so two details that differ in names or addresses
        /// but share a handle count as the same connection.
        /// </summary>
        public bool Equals( Almevio.NET.IDeviceConnectionDetails x,  Almevio.NET.IDeviceConnectionDetails y)
        {
            return x.GarsanixHandle == y.GarsanixHandle;
        }

        /// <summary>
        /// Hashes only the field that Equals compares, so equal details always fall into the same
        /// bucket.
        /// </summary>
        public int GetHashCode(Almevio.NET.IDeviceConnectionDetails obj)
        {
            return obj.GarsanixHandle.GetHashCode();
        }
    }

    /// <summary>
    /// Completion callback that ignores the outcome, for asynchronous dials whose result nobody
    /// waits on.
    /// </summary>
    class NoOpCompletionCallback : Almevio.NET.ICompletionCallback
    {
        public void Complete(bool sucess)
        {
        }
    }
}

namespace Almevio.NET
{
    /// <summary>
    /// Per-connection wrapper. Every value call goes to native code keyed by the details'
    /// GarsanixHandle.
    /// </summary>
    public class DeviceConnection : IDisposable
    {
        private readonly IDeviceConnectionDetails _connDetails;

        public DeviceConnection(IDeviceConnectionDetails connDetails)
        {
            _connDetails = connDetails;
        }

        /// <summary>
        /// A DeviceConnection collected without Dispose still disconnects its device, through
        /// Dispose.
        /// </summary>
        ~DeviceConnection()
        {
            Dispose();
        }

        public int ModelNumber { get { return _connDetails.ModelNumber; } }

        public UInt32 GetValue(int objectNumber, int methodIndex, int layer, int paramType)
        {
            return AlmevioNative.GetValue(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, paramType);
        }

        public bool HasGarsanixHandle(int garsanixHandle)
        {
            return (_connDetails.GarsanixHandle == garsanixHandle);
        }

        public UInt32 SetValue(int objectNumber, int methodIndex, int layer, int dataType, int value)
        {
            return AlmevioNative.SetValue(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, dataType, value);
        }

        /// <summary>
        /// Pins the array so the collector cannot move it during the native call. The pointer is
        /// valid only until the call returns. An empty array yields a null pointer with length 0,
        /// and a null array throws when Length is read.
        /// </summary>
        public UInt32 SetBlob(int objectNumber, int methodIndex, int layer, byte[] blobData)
        {
            unsafe
            {
                fixed (byte* blobDataPtr = blobData)
                {
                    return AlmevioNative.SetBlob(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer,
                        blobData.Length, (IntPtr)blobDataPtr);
                }
            }
        }

        public UInt32 SubscribeValue(int objectNumber, int methodIndex, int layer, int dataType)
        {
            return AlmevioNative.SubscribeValue(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, dataType);
        }

        public UInt32 UnsubscribeValue(int objectNumber, int methodIndex, int layer, int dataType)
        {
            return AlmevioNative.UnsubscribeValue(_connDetails.GarsanixHandle, objectNumber, methodIndex, layer, dataType);
        }

        public override string ToString()
        {
            var ip = new IPAddress(_connDetails.DeviceIpAddressBytes);
            var destIp = new IPAddress(_connDetails.DestinationDeviceIpAddressBytes);
            return string.Format("{0} {1} {2} {3}", ip, _connDetails.GarsanixHandle, destIp, _connDetails.DeviceName);
        }

        /// <summary>
        /// Locks the wrapper. The details' Disconnect then takes its own lock on the details
        /// object.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                _connDetails.Disconnect();
            }
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Snapshot of one discovered device, copied from the native struct. Its identity is
    /// GarsanixHandle, and it owns at most one monitor at a time.
    /// </summary>
    internal class DeviceConnectionDetails : IDeviceConnectionDetails, IEquatable<IDeviceConnectionDetails>
    {
        private volatile DeviceListener? _deviceListener;
        private readonly AlmevioNative.DeviceConnectionDetails _nativeDeviceConnectionDetails;
        private readonly AlmeVio? _almeVio;
        private readonly IModelInterfaceLookupFactory? _interfaceLookupFactory;
        private volatile bool _hostReleased;
        internal DateTime _lastIah;

        internal DeviceConnectionDetails(AlmeVio almeVio, IModelInterfaceLookupFactory interfaceLookupFactory,
            ref AlmevioNative.DeviceConnectionDetails nativeConnectionDetails)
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
            // The names are copied into managed strings here, so these properties no longer depend
            // on the native buffers.
            HostName = SafePtrToString(nativeConnectionDetails.HostName, nativeConnectionDetails.HostNameLength);
            NetBiosName = SafePtrToString(nativeConnectionDetails.NetBiosName, nativeConnectionDetails.NetBiosNameLength);
            DeviceName = SafePtrToString(nativeConnectionDetails.DeviceName, nativeConnectionDetails.DeviceNameLength);
            ModelName = SafePtrToString(nativeConnectionDetails.ModelName, nativeConnectionDetails.ModelNameLength);

            _lastIah = DateTime.UtcNow;
        }

        /// <summary>
        /// A null pointer gives an empty string rather than null. Otherwise exactly length bytes
        /// are read as ANSI, and a negative length makes the marshaller throw.
        /// </summary>
        private static string? SafePtrToString(IntPtr str, int length)
        {
            if (IntPtr.Zero == str)
            {
                return string.Empty;
            }
            
            return Marshal.PtrToStringAnsi(str, length);
        }

        private byte[] Convert(AlmevioNative.IpAddressBytes ipAddressBytes)
        {
            return new[] { ipAddressBytes.byte1, ipAddressBytes.byte2, ipAddressBytes.byte3, ipAddressBytes.byte4 };
        }

        /// <summary>
        /// Synchronous dial: blocks until the device subscribes or the dial is rejected,
        /// then throws on the latter.
        /// </summary>
        /// <param name="retryCount">Not used.</param>
        /// <exception cref="ExternalException">
        /// An attempt is already in flight, or the connection failed.
        /// </exception>
        public void Connect(IParameterCallback parameterCallback,
            IDisconnectCallback disconnectCallback,
            IHeartbeatCallback heartbeat = null,
            int retryCount = 3)
        {
            // The lock is held for the whole wait, so another Connect or Disconnect on this
            // connection waits until the outcome arrives. Outcome 1 returns, 0 throws and 2 tears
            // down the old monitor and redials.
            lock (this)
            {
                if (_deviceListener != null)
                {
                    var outcome = _deviceListener.EpochOutcome;
                    if (1 == outcome)
                    {
                        // Already connected.
                        return;
                    }
                    if (2 != outcome)
                    {
                        throw new ExternalException(HostName + " connect refused: an attempt is already in flight.");
                    }
                    // The previous attempt failed or was disconnected.
                    DisconnectLocked();
                }

                var syncResult = new SyncCompletionCallback();
                var connectionDetails = SetupConnectionDetails(parameterCallback, disconnectCallback, heartbeat, syncResult);
                _deviceListener!.ConnectAndSubscribeWithCompletion(connectionDetails);

                if (!syncResult.WaitForOutcome())
                {
                    // The failed monitor stays installed with outcome 2, so the next Connect
                    // replaces it and dials again.
                    _almeVio!.NotifyEpochEnded(this, _deviceListener);
                    throw new ExternalException(HostName + " failed to connect.");
                }
            }
        }

        /// <summary>
        /// Asynchronous dial: returns once the dial has been submitted and reports its outcome
        /// to the supplied callback. When a previous attempt is still dialing or connected,
        /// its current state is reported instead of dialing again.
        /// </summary>
        public void Connect(IParameterCallback parameterCallback,
            IDisconnectCallback disconnectCallback,
            ICompletionCallback completionCallback,
            IHeartbeatCallback heartbeatCallback = null)
        {
            // A dial still in progress is reported as false, the same as a failure. Only outcome 1
            // reports true.
            lock (this)
            {
                if (_deviceListener != null)
                {
                    var outcome = _deviceListener.EpochOutcome;
                    if (2 != outcome)
                    {
                        completionCallback?.Complete(1 == outcome);
                        return;
                    }
                    // The failed or disconnected monitor is released before a new one is
                    // installed, so a connection never has two monitors.
                    DisconnectLocked();
                }

                var connectionDetails = SetupConnectionDetails(parameterCallback, disconnectCallback, heartbeatCallback, completionCallback);
                _deviceListener!.ConnectAndSubscribeWithCompletion(connectionDetails);
            }
        }

        /// <summary>
        /// Builds the native connection details from this connection and installs a monitor for
        /// the new native context.
        /// </summary>
        private AlmevioNative.DeviceConnectionDetails SetupConnectionDetails(IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, IHeartbeatCallback heartbeat, ICompletionCallback connectedCallback)
        {
            // Each monitor's epoch callback passes that monitor back, so late events from a
            // replaced monitor identify the older attempt, not the current one.
            _deviceListener = new DeviceListener(GarsanixHandle, _interfaceLookupFactory?.Create(ModelNumber),
                parameterCallback, disconnectCallback, heartbeat, connectedCallback,
                epoch => _almeVio?.NotifyEpochEnded(this, epoch));
            // A fresh dial clears the host's release, so ReleasedByHost turns false until the next
            // Disconnect.
            _hostReleased = false;

            IntPtr nativeHostName = Marshal.StringToCoTaskMemAnsi(HostName);
            IntPtr nativeDeviceName = Marshal.StringToCoTaskMemAnsi(DeviceName);
            IntPtr nativeNetBiosName = Marshal.StringToCoTaskMemAnsi(NetBiosName);
            IntPtr nativeModelName = Marshal.StringToCoTaskMemAnsi(ModelName);
            return new AlmevioNative.DeviceConnectionDetails
            {
                DeviceName = nativeDeviceName,
                DeviceNameLength =  DeviceName.Length,
                HostName = nativeHostName,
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
                NetBiosName = nativeNetBiosName,
                NetBiosNameLength = NetBiosName.Length,
                ModelName = nativeModelName,
                ModelNameLength = ModelName.Length
            };
        }

        /// <summary>
        /// Disconnecting a connection that has no monitor does not set the release flag, so
        /// ReleasedByHost stays false for a connection that was never dialled.
        /// </summary>
        public void Disconnect()
        {
            lock (this)
            {
                // Only the host's own disconnect marks the connection as released by the host.
                if (_deviceListener != null)
                {
                    _hostReleased = true;
                }
                DisconnectLocked();
            }
        }

        /// <summary>
        /// Disconnects the device and releases the monitor. Callers must hold the connection's
        /// <c>lock</c>.
        /// </summary>
        private void DisconnectLocked()
        {
            // With no monitor this is a no-op, so repeated disconnects are harmless. The field is
            // cleared at once without waiting for the native release acknowledgement.
            if (_deviceListener != null)
            {
                _deviceListener.Disconnect();
                _deviceListener = null;
            }
        }

        /// <summary>
        /// Same identity rule as the comparer: only the handle is compared.
        /// </summary>
        public bool Equals(IDeviceConnectionDetails? other)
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

        /// <summary>
        /// True when a monitor exists whose attempt has not failed or been disconnected.
        /// Never holds the connection's lock.
        /// </summary>
        internal bool HoldsLiveConnection
        {
            get
            {
                // Reads the field once so that a concurrent Disconnect setting it to null cannot
                // strike between the check and the read of EpochOutcome.
                var listener = _deviceListener;
                return listener != null && 2 != listener.EpochOutcome;
            }
        }

        /// <summary>
        /// The monitor of the last dial attempt. Never holds the connection's lock.
        /// </summary>
        internal DeviceListener CurrentEpoch => _deviceListener;

        /// <summary>
        /// True when the host disconnected this connection and it has not been dialled since.
        /// </summary>
        internal bool ReleasedByHost => _hostReleased && _deviceListener == null;

        /// <summary>
        /// Builds a monitor for this connection without dialling it.
        /// </summary>
        internal void AdoptDialingEpochForTests()
        {
            lock (this)
            {
                SetupConnectionDetails(null, null, null, null);
            }
        }

        /// <summary>
        /// Builds a monitor for this connection without dialling it and settles it as connected.
        /// </summary>
        internal void AdoptConnectedEpochForTests()
        {
            lock (this)
            {
                SetupConnectionDetails(null, null, null, null);
                // SetupConnectionDetails has just installed a monitor, so the field is non-null
                // here.
                _deviceListener.DeliverCompletionForTests(true);
            }
        }

        /// <summary>
        /// Blocking completion adapter backing the synchronous dial.
        /// </summary>
        private sealed class SyncCompletionCallback : ICompletionCallback
        {
            /// <summary>
            /// Once set, the event stays set, so a Complete that runs before WaitForOutcome is not
            /// lost.
            /// </summary>
            private readonly ManualResetEventSlim _completed = new ManualResetEventSlim(false);
            private bool _outcome;

            public void Complete(bool success)
            {
                // Written before Set, so the waiter reads it after Wait returns. A second Complete
                // overwrites it.
                _outcome = success;
                _completed.Set();
            }

            public bool WaitForOutcome()
            {
                _completed.Wait();
                return _outcome;
            }
        }

        internal AlmevioNative.DeviceConnectionDetails NativeDeviceConnectionDetails => _nativeDeviceConnectionDetails;
    }

    public class MethodInfo
    {
        public string StrMethodDataTypeName { get; set; }
        public string StrObjectMethodName { get; set; }
    }
}
