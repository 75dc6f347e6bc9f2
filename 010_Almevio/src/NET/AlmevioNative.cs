/*
 * Declares the managed side of calls into the native library "AlmevioNative", together with the
 * structs and callback delegate types that cross that boundary. Every import uses the cdecl
 * calling convention, and a device is referred to by an int handle in each call that acts on it.
 * Callbacks are passed as raw IntPtr function pointers, each with an IntPtr context that the
 * matching delegate types below also take as their first argument. The structs are passed by value
 * or by ref, so their field order sets their native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Almevio.NET
{
    internal static class AlmevioNative
    {
        /// <summary>
        /// Returns a pointer of the same IntPtr kind that StartDiscoveryService and both
        /// ReleaseDiscoveryService overloads take as their first argument.
        /// </summary>
        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateDiscoveryServiceWithContext(IntPtr discoveredCallback, IntPtr context);

        /// <summary>
        /// The I1 attribute marshals the result as a single byte instead of the default four-byte
        /// Win32 BOOL, so the native side must return a one-byte boolean.
        /// </summary>
        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAsAttribute(UnmanagedType.I1)]
        internal static extern bool ConnectDeviceAndSubscribeWithContext(DeviceConnectionDetails deviceConnectionDetails, IntPtr onParamCb, IntPtr onHeartbeatCb, IntPtr disconnectedCallback, IntPtr completionCallback, IntPtr context);

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ReleaseDiscoveryService(IntPtr ptr);

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ReleaseDiscoveryServiceWithContext(IntPtr ptr, IntPtr releasedCallback, IntPtr context);

        /// <summary>
        /// The int handle has the same type as DeviceConnectionDetails.GarsanixHandle and every
        /// get, set and subscribe call below.
        /// </summary>
        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ReleaseDeviceConnection(int garsanixHandle);

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ReleaseDeviceConnectionWithContext(int garsanixHandle, IntPtr releasedCallback, IntPtr context);

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int StartDiscoveryService(IntPtr discoveryServicePtr);

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RegisterLogHandler(IntPtr logHandlerPtr);

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RegisterLogLevelHandler(IntPtr logHandlerPtr);

        /// <summary>
        /// Get, set, subscribe and assignment calls report their outcome as a uint code rather than
        /// by throwing, so callers must check the value themselves.
        /// </summary>
        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SendGetParamMessage(int garsanixHandle, GetParamBuild paramMessage, int paramType); //E_DDERR_T

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint GetValue(int garsanixHandle, int objectNumber, int methodIndex, int layer, int paramType);//E_DDERR_T

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SendSetParamMessage(int garsanixHandle, SetParamBuild paramMessage); //E_DDERR_T

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SetValue(int garsanixHandle, int objectNumber, int methodIndex, int layer, int dataType, int value); //E_DDERR_T

        /// <summary>
        /// pBlobData must point to at least blobLength readable bytes while the call runs; the
        /// native side gets no managed array, only the pointer and length.
        /// </summary>
        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SetBlob(int garsanixHandle, int objectNumber, int methodIndex, int layer, int blobLength, IntPtr pBlobData); //E_DDERR_T

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint PlantAssignment(int garsanixHandle, PlantAssignmentBuild removeBuild); //E_DDERR_T

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint SubscribeValue(int garsanixHandle, int objectNumber, int methodIndex, int layer, int dataType); //E_DDERR_T

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RemoveAssignment(int garsanixHandle, RemoveAssignmentBuild removeBuild); //E_DDERR_T

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint UnsubscribeValue(int garsanixHandle, int objectNumber, int methodIndex, int layer, int dataType); //E_DDERR_T

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DisableGarsanixLog();

        [DllImport("AlmevioNative", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void EnableGarsanixLog();

        /// <summary>
        /// Pack=1 with sequential layout keeps the struct at exactly four bytes with no padding, so
        /// it can be embedded in the build structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack =1)]
        public struct IpAddressBytes
        {
            public byte byte1;
            public byte byte2;
            public byte byte3;
            public byte byte4;

            public IpAddressBytes(byte[] bytes)
            {
                // Only an array of exactly four bytes is accepted, so IPv6 addresses are rejected;
                // a null array throws NullReferenceException when its Length is read.
                if (4 != bytes.Length)
                    throw new ArgumentException("bytes should have length 4");

                // The bytes are kept in array order, so {192,168,1,10} gives byte1=192 through
                // byte4=10.
                this.byte1 = bytes[0];
                this.byte2 = bytes[1];
                this.byte3 = bytes[2];
                this.byte4 = bytes[3];
            }

            public System.Net.IPAddress ToIPAddress()
            {
                // A four-byte array makes IPAddress build an IPv4 address, so the result
                // round-trips the bytes given to the constructor.
                return new System.Net.IPAddress(new byte[] { this.byte1, this.byte2, this.byte3, this.byte4 });
            }
        }

        /// <summary>
        /// Passed by value to ConnectDeviceAndSubscribeWithContext and by ref to the discovery
        /// delegates, so the order of the auto-property backing fields is its marshaled layout.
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
            /// Each name is carried as a raw pointer plus an explicit length, so reading it needs
            /// both fields of the pair.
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

        /// <summary>
        /// Shared by PlantAssignmentBuild and RemoveAssignmentBuild, so a change here alters the
        /// layout of both.
        /// </summary>
        public struct AssignmentBuild
        {
            public DataBlobBuild dataBuild;
            public int destinationHandleNumber;
            public int destinationObjectNumber;
            public DataBuildAssignmentMethod method;
        };

        internal delegate void CompletionWithContextDelegate(IntPtr context, bool success);

        public struct DataBlobBuild
        {
            public IpAddressBytes sourceIpAddress;
            public IpAddressBytes destinationIpAddress;
            public int sourceHandleNumber;
            public int sourceObjectNumber;
            public int destinationHandleNumber;
            public int destinationObjectNumber;
            public SetDataParamMethod method;
        };

        public struct DataBuildAssignmentMethod
        {
            public int index;
            public int layer;
            public int dataType;
        };

        public struct DataDevice
        {
            public int eHandleType;
            public int handleNumber;
            public int objectNumber;
        };

        public struct DataMethod
        {
            public int index;
            public int layer;
            public int action;    //See EMethodActionT
            public int dataType;
        };

        public struct DataResults
        {
            /// <summary>
            /// Results carry addresses in the 16-byte form, unlike the four-byte IpAddressBytes
            /// used in the build structs.
            /// </summary>
            public IpAddressBytes16 sourceIpAddressBytes;
            public IpAddressBytes16 destinationIpAddressByte;
            public DataDevice sourceDevice;
            public DataDevice destinationDevice;
            public DataMethod method;
            public int param;
            /// <summary>
            /// lBlobLength and pBlobData describe a native buffer; param holds the integer value
            /// for results that are not blobs.
            /// </summary>
            public int lBlobLength;
            public IntPtr pBlobData;
        };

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
        };

        public struct GetParamBuild
        {
            public IpAddressBytes sourceIpAddress;
            public IpAddressBytes destinationIpAddress;
            public int sourceHandleNumber;
            public int sourceObjectNumber;
            public int destinationHandleNumber;
            public int destinationObjectNumber;
            public GetDataMethod method;
        };

        /// <summary>
        /// Four bytes followed by three ints gives 4 + 12 = 16 bytes, with every int on a four-byte
        /// boundary.
        /// </summary>
        public struct IpAddressBytes16
        {
            public byte byte1;
            public byte byte2;
            public byte byte3;
            public byte byte4;

            public int padding1;
            public int padding2;
            public int padding3;
        };

        /// <summary>
        /// Receiving the details by ref lets the callback read the struct in place without copying
        /// it from a pointer.
        /// </summary>
        internal delegate void IpCallbackDelegate(ref DeviceConnectionDetails deviceConnectionDetails);
        internal delegate void IpWithContextDelegate(IntPtr context, ref DeviceConnectionDetails deviceConnectionDetails);
        /// <summary>
        /// Receives the log text as a pointer and a length, matching how the name strings are
        /// carried in DeviceConnectionDetails.
        /// </summary>
        internal delegate void LoggingDelegate(IntPtr log, int logLength);
        /// <summary>
        /// A delegate whose pointer is passed to a native call must stay reachable for as long as
        /// native code may call it, or the garbage collector can reclaim it.
        /// </summary>
        internal delegate void OnHeartbeatWithContextDelegate(IntPtr context);
        internal delegate void OnParamWithContextDelegate(IntPtr context, ref DataResults dataResults);
        
        public struct PlantAssignmentBuild
        {
            public AssignmentBuild assignment;
            public int period;
        }

        /// <summary>
        /// Reports the handle of the released connection along with the context given to the
        /// release call.
        /// </summary>
        internal delegate void ReleasedWithContextDelegate(IntPtr context, int garsanixHandle);

        public struct RemoveAssignmentBuild
        {
            public AssignmentBuild assignment;
        }

        public struct SetDataParamMethod
        {
            public int index;
            public int layer;
            public int dataType;
        };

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
        };
    }
}
