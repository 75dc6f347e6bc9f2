using log4net;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using static Almevio.NET.AlmevioNative;

namespace Almevio.NET
{
    internal static class AlmevioNative
    {
        #region Structs
        /// <summary>
        /// Pack = 1 keeps the four bytes contiguous with no padding, so the struct is exactly 4
        /// bytes wide when embedded in the build structs passed to the native library.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IpAddressBytes
        {
            public byte byte1;
            public byte byte2;
            public byte byte3;
            public byte byte4;

            public IpAddressBytes(byte[] bytes)
            {
                // The native side reads exactly four bytes in network order, so only IPv4
                // addresses fit; an IPv6 byte array (16 bytes) or null is rejected here rather
                // than silently truncated.
                if (bytes.Length != 4) throw new ArgumentException("bytes should have length 4");
                byte1 = bytes[0];
                byte2 = bytes[1];
                byte3 = bytes[2];
                byte4 = bytes[3];
            }

            public IPAddress ToIPAddress()
            {
                return new IPAddress(new byte[4] { byte1, byte2, byte3, byte4 });
            }
        }

        /// <summary>
        /// Passed by value to the Connect* imports and by ref to IpCallbackDelegate, so field order
        /// and types must match the native record; the string fields are raw pointers paired with
        /// explicit lengths.
        /// </summary>
        public struct DeviceConnectionDetails
        {
            public int PortNumber { get; set; }
            public IpAddressBytes DeviceIpAddressBytes { get; set; }
            public IpAddressBytes DestinationDeviceIpAddressBytes { get; set; }
            public int GarsanixHandle { get; set; }
            public byte DdpVersion { get; set; }
            public int ModelNumber { get; set; }
            public int FirmwareVersion { get; set; }
            public int GarsanixProtocolType { get; set; }
            public int InterfaceVersion { get; set; }
            public int LindexType { get; set; }
            /// <summary>
            /// Each name pointer is read together with its matching Length field; the pair must be
            /// kept in step when filling or reading this struct.
            /// </summary>
            public IntPtr HostName { get; set; }
            public int HostNameLength { get; set; }
            public IntPtr NetBiosName { get; set; }
            public int NetBiosNameLength { get; set; }
            public IntPtr DeviceName { get; set; }
            public int DeviceNameLength { get; set; }
            public IntPtr ModelName { get; set; }
            public int ModelNameLength { get; set; }
        }

        public struct AssignmentBuild
        {
            public DataBlobBuild dataBuild;
            public int destinationHandleNumber;
            public int destinationObjectNumber;
            public DataBuildAssignmentMethod method;
        }

        public struct DataBlobBuild
        {
            public IpAddressBytes sourceIpAddress;
            public IpAddressBytes destinationIpAddress;
            public int sourceHandleNumber;
            public int sourceObjectNumber;
            public int destinationHandleNumber;
            public int destinationObjectNumber;
            public SetDataParamMethod method;
        }

        public struct DataBuildAssignmentMethod
        {
            public int index;
            public int layer;
            public int dataType;
        }

        public struct DataDevice
        {
            public int eHandleType;
            public int handleNumber;
            public int objectNumber;
        }

        public struct DataMethod
        {
            public int index;
            public int layer;
            public int action;
            public int dataType;
        }

        /// <summary>
        /// Layout must match the native result record field for field; reordering or resizing any
        /// member shifts every field after it, including pBlobData.
        /// </summary>
        public struct DataResults
        {
            public IpAddressBytes16 sourceIpAddressBytes;
            public IpAddressBytes16 destinationIpAddressByte;
            public DataDevice sourceDevice;
            public DataDevice destinationDevice;
            public DataMethod method;
            public int param;
            public int lBlobLength;
            /// <summary>
            /// Points at lBlobLength bytes owned by the native side; copy them out inside the
            /// callback, since the code here holds no buffer of its own.
            /// </summary>
            public IntPtr pBlobData;
        }

        /// <summary>
        /// OnParam and OnHeartbeat hold native function pointers, so the delegates behind them must
        /// stay referenced for as long as the subscription lives or the garbage collector may free
        /// them.
        /// </summary>
        public struct DeviceSubscriber
        {
            public int garsanixHandle;
            public IntPtr OnParam;
            public IntPtr OnHeartbeat;
        }

        public struct GetDataMethod
        {
            public int index;
            public int layer;
        }

        public struct GetParamBuild
        {
            public IpAddressBytes sourceIpAddress;
            public IpAddressBytes destinationIpAddress;
            public int sourceHandleNumber;
            public int sourceObjectNumber;
            public int destinationHandleNumber;
            public int destinationObjectNumber;
            public GetDataMethod method;
        }

        /// <summary>
        /// Same four address bytes as IpAddressBytes, but padded with three Int32 fields so the
        /// struct occupies 16 bytes; DataResults depends on this width to line up its later fields
        /// with the native layout.
        /// </summary>
        public struct IpAddressBytes16
        {
            public byte byte1;
            public byte byte2;
            public byte byte3;
            public byte byte4;

            //pad to 16 bytes
            public Int32 padding1;
            public Int32 padding2;
            public Int32 padding3;
        }

        /// <summary>
        /// When this delegate is handed to native code as a function pointer, it must be kept alive
        /// by a managed reference, otherwise a later native callback can hit a collected delegate.
        /// </summary>
        internal delegate void IpCallbackDelegate(ref DeviceConnectionDetails deviceConnectionDetails);

        /// <summary>
        /// Receives a pointer to a log message and its length; the text is read from that pointer
        /// using the given length.
        /// </summary>
        internal delegate void LoggingDelegate(IntPtr log, Int32 logLength);

        public struct PlantAssignmentBuild
        {
            public AssignmentBuild assignment;
            public int period;
        }

        public struct RemoveAssignmentBuild
        {
            public AssignmentBuild assignment;
        }

        public struct SetDataParamMethod
        {
            public int index;
            public int layer;
            public int dataType;
        }

        public struct SetParamBuild
        {
            public IpAddressBytes sourceIpAddress;
            public IpAddressBytes destinationIpAddress;
            public int sourceHandleNumber;
            public int sourceObjectNumber;
            public int destinationHandleNumber;
            public int destinationObjectNumber;
            public SetDataParamMethod method;
            public int param;
        }
        #endregion

        #region Methods
        /// <summary>
        /// All imports use Cdecl; a different calling convention here would unbalance the stack on
        /// each call into the native library.
        /// </summary>
        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        [Obsolete("Use CreateDiscoveryServiceOnly instead")]
        internal static extern IntPtr CreateDiscoveryService(IntPtr connectCallback, IntPtr disconnectCallback);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateDiscoveryServiceOnly(IntPtr connectCallback);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        [Obsolete("Use ConnectDeviceAndSubscribe instead")]
        internal static extern Int32 ConnectDevice(DeviceConnectionDetails deviceConnectionDetails);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool ConnectDeviceAndSubscribe(DeviceConnectionDetails deviceConnectionDetails, IntPtr onParamCb, IntPtr onHeartbeatCb, IntPtr disconnectedCallback);
        
        /// <summary>
        /// Same as ConnectDeviceAndSubscribe plus a completion callback pointer, which backs the
        /// Connect overload taking ICompletionCallback.
        /// </summary>
        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool ConnectDeviceAndSubscribeWithCompletionCallback(DeviceConnectionDetails deviceConnectionDetails, IntPtr onParamCb, IntPtr onHeartbeatCb, IntPtr disconnectedCallback, IntPtr completionCallback);

        /// <summary>
        /// retryCount is forwarded unchanged to the native side; the Connect overload on
        /// IDeviceConnectionDetails defaults it to 3.
        /// </summary>
        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool ConnectDeviceAndSubscribeWithRetries(DeviceConnectionDetails deviceConnectionDetails, IntPtr onParamCb, IntPtr onHeartbeatCb, IntPtr disconnectedCallback, Int32 retryCount);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ReleaseDiscoveryService(IntPtr ptr);

        /// <summary>
        /// Takes the handle produced during connection; once released, that handle is not valid for
        /// GetValue, SetValue or subscription calls.
        /// </summary>
        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ReleaseDeviceConnection(Int32 garsanixHandle);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void StartDiscoveryService(IntPtr discoveryServicePtr);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RegisterLogHandler(IntPtr logHandlerPtr);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RegisterLogLevelHandler(IntPtr logHandlerPtr);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SendGetParamMessage(Int32 garsanixHandle, GetParamBuild paramMessage, Int32 paramType);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint GetValue(Int32 garsanixHandle, Int32 objectNumber, Int32 methodIndex, Int32 layer, Int32 paramType);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SendSetParamMessage(Int32 garsanixHandle, SetParamBuild paramMessage);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SetValue(Int32 garsanixHandle, Int32 objectNumber, Int32 methodIndex, Int32 layer, Int32 dataType, Int32 value);

        /// <summary>
        /// pBlobData must point at blobLength readable bytes that stay pinned or allocated until
        /// this call returns.
        /// </summary>
        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SetBlob(Int32 garsanixHandle, Int32 objectNumber, Int32 methodIndex, Int32 layer, Int32 blobLength, IntPtr pBlobData);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        [Obsolete("Use ConnectDeviceAndSubscribe instead")]
        internal static extern uint Subscribe(Int32 garsanixHandle, IntPtr onParamCb, IntPtr onHeartbeatCb);

        /// <summary>
        /// Pass the same callback pointers that were supplied when subscribing, so the native side
        /// can match the registration to remove.
        /// </summary>
        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint Unsubscribe(Int32 garsanixHandle, IntPtr onParamCb, IntPtr onHeartbeatCb);

        /// <summary>
        /// The parameter is named removeBuild but carries a PlantAssignmentBuild, whose period
        /// field travels with the assignment.
        /// </summary>
        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint PlantAssignment(Int32 garsanixHandle, PlantAssignmentBuild removeBuild);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SubscribeValue(Int32 garsanixHandle, Int32 objectNumber, Int32 methodIndex, Int32 layer, Int32 dataType);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RemoveAssignment(Int32 garsanixHandle, RemoveAssignmentBuild removeBuild);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint UnsubscribeValue(Int32 garsanixHandle, Int32 objectNumber, Int32 methodIndex, Int32 layer, Int32 dataType);

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DisableGarsanixLog();

        [DllImport("AlmevioNative.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void EnableGarsanixLog();
        #endregion
    }

    public interface ICompletionCallback
    {
        /// <summary>
        /// Called once the connection attempt finishes; the flag tells whether it succeeded.
        /// </summary>
        void Complete(bool sucess);
    }

    /// <summary>
    /// Mirrors the native DeviceConnectionDetails with managed types: byte arrays for addresses and
    /// strings for names in place of pointer and length pairs.
    /// </summary>
    public interface IDeviceConnectionDetails : IEquatable<IDeviceConnectionDetails>
    {
        /// <summary>
        /// The Version of DDP that is supported by the Device
        /// </summary>
        byte DdpVersion { get; set; }

        /// <summary>
        /// Destination IP Addess. The IP Address of the device to connect to
        /// </summary>
        byte[] DestinationDeviceIpAddressBytes { get; set; }

        /// <summary>
        /// The IP Addess of the Device, to be returned via DDP
        /// </summary>
        byte[] DeviceIpAddressBytes { get; set; }

        /// <summary>
        /// The device name of the device, to be returned via DDP
        /// </summary>
        string DeviceName { get; set; }

        /// <summary>
        /// Contains the Version Number of the Firmware
        /// </summary>
        int FirmwareVersion { get; set; }

        /// <summary>
        /// Specifies the name of the device or PC which created the connection. This is the value from the <code>System.Net.Dns.GetHostName()</code> function
        /// </summary>
        string HostName { get; set; }

        /// <summary>
        /// Version specifically for GARSANIX. Change this value if an GARSANIX Object Interface has changed (Parameters were added/removed/changed)
        /// </summary>
        int InterfaceVersion { get; set; }

        /// <summary>
        /// 1 for ORC-x00.  L-Index = (ORC-xxx.lindex_type * 10) + ORC-xxx.param_style
        /// </summary>
        int LindexType { get; set; }

        /// <summary>
        /// The model name of the device. This value is returned by the DTD. You can find all these values in the Device_List.x file in the SDK download page. Ex, ORC-x00, ORC-3FC
        /// </summary>
        string ModelName { get; set; }

        /// <summary>
        /// The unique model number of the device. This value is returned by the DTD. You can find all these values in the Device_List.x file in the SDK download page. Ex, ORC-x00, ORC-3FC
        /// </summary>
        int ModelNumber { get; set; }

        /// <summary>
        /// The Netbios name of the device, to be returned via DDP
        /// </summary>
        string NetBiosName { get; set; }

        /// <summary>
        /// GARSANIX Handle for the Device. This value is automatically generated by the SDK, and should be left unset.
        /// </summary>
        int GarsanixHandle { get; set; }

        /// <summary>
        /// Specifies the Transport Protocol to be used to connect to the device. 0 is UDP, 1 is TCP. A UDP connection has less overhead which is desirable when polling for values via the SDK methods. TCP should be used to establish a more 
        /// robust connection which may experience issues when UDP traffic is lost. The default value is UDP (0).
        /// </summary>
        int GarsanixProtocolType { get; set; }

        /// <summary>
        /// UDP Port Number. This is the port number that UDP traffic to/from the GARSANIX device should use. This number should be 3039 for ORC based devices.
        /// </summary>
        int PortNumber { get; set; }

        /// <summary>
        /// Establish a Connection to the Device.
        /// </summary>
        /// <param name="parameterCallback">The callback used to process Paracom Parameter Responses. A Paracom Parameter Response contains the value of a Paracom Object's Method. This could be a Get Value/Set Value response. Implementations should implement both the <code>OnParam(<see cref="IParameterInt"/>)</code> and the <code>OnParam(<see cref="IParameterBlob"/>)</code>. </param>
        /// <param name="disconnectCallback">The callback used to process Lost Device Connection events. This callback will be active until Disconnect() is called.</param>
        /// <param name="heartbeatCallback">The callback used to process device Heartbeats. This class will send a device Heartbeat, which the server should return on the same socket, at regular intervals to confirm the device connection is still active.</param>
        /// <param name="retryCount">The number of retries to attempt when establishing the connection.</param>
        void Connect(IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, IHeartbeatCallback heartbeatCallback = null, int retryCount = 3);

        /// <summary>
        /// Establish a Connection to the Device.
        /// </summary>
        /// <param name="parameterCallback">The callback used to process Paracom Parameter Responses. A Paracom Parameter Response contains the value of a Paracom Object's Method. This could be a Get Value/Set Value response. Implementations should implement both the <code>OnParam(<see cref="IParameterInt"/>)</code> and the <code>OnParam(<see cref="IParameterBlob"/>)</code>. </param>
        /// <param name="disconnectCallback">The callback used to process Lost Device Connection events. This callback will be active until Disconnect() is called.</param>
        /// <param name="heartbeatCallback">The callback used to process device Heartbeats. This class will send a device Heartbeat, which the server should return on the same socket, at regular intervals to confirm the device connection is still active.</param>
        /// <param name="completionCallback">The callback used to confirm connection establishment. When the connection attempt finishes, the Complete(bool) method will be called.</param>
        void Connect(IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, ICompletionCallback completionCallback, IHeartbeatCallback heartbeatCallback = null);

        /// <summary>
        /// Disconnect from the device
        /// </summary>
        void Disconnect();
    }

    public interface IDisconnectCallback
    {
        /// <summary>
        /// Invoked on lost connection; per the Connect documentation it stays active until
        /// Disconnect() is called.
        /// </summary>
        void Disconnected();
    }

    public interface IHeartbeatCallback
    {
        /// <summary>
        /// Called each time the device returns a heartbeat, which confirms the connection is still
        /// active.
        /// </summary>
        void OnHearbeat();
    }

    /// <summary>
    /// Interface to handle the Lookup of Model Inteface Methods
    /// </summary>
    public interface IModelInterfaceLookup
    {
        /// <summary>
        /// Lookup the definition of a specific paramter
        /// </summary>
        /// <param name="objectNum">the Paracom object number</param>
        /// <param name="methodNum">the Paracom method number</param>
        /// <param name="layerNum">the Paracom layer number</param>
        /// <returns></returns>
        MethodInfo Lookup(int objectNum, int methodNum, int layerNum);
    }

    /// <summary>
    /// Interface to handle the creation of a new <see cref="IModelInterfaceLookup"/>
    /// </summary>
    public interface IModelInterfaceLookupFactory
    {
        /// <summary>
        /// Create an instance of a model interface lookup
        /// </summary>
        /// <param name="modelNumber"></param>
        /// <returns></returns>
        IModelInterfaceLookup Create(int modelNumber);
    }

    public interface IParameter
    {
        /// <summary>
        /// The paracom object number which the data is associated with
        /// </summary>
        int objectNum { get; set; }

        /// <summary>
        /// The paracom method which the data is associated with
        /// </summary>
        int method { get; set; }

        /// <summary>
        /// The paracom layer which the data is associated with
        /// </summary>
        int layer { get; set; }

        /// <summary>
        /// The type of data that this paramter holds
        /// </summary>
        int dataType { get; set; }
    }

    public interface IParameterBlob : IParameter
    {
        byte[] blobData { get; set; }
    }

    /// <summary>
    /// Both overloads are needed: integer values arrive through the IParameterInt form and blob
    /// values through the IParameterBlob form.
    /// </summary>
    public interface IParameterCallback
    {
        void OnParam(IParameterBlob parameter);
        void OnParam(IParameterInt parameter);
    }

    public interface IParameterInt : IParameter
    {
        int value { get; set; }
    }
}
