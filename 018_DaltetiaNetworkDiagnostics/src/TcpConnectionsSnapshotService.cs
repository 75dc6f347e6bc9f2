using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace Daltetia.NetworkDiagnostics
{
    /// <summary>
    /// The structure contains information that describes a TCP connection in the 
    /// MIB_TCPROW_OWNER_PID and MIB_TCP6ROW_OWNER_PID tables.
    /// </summary>
    /// <remarks>
    /// Some fields in this structure require some manipulation before they can be used. For 
    /// example, to obtain the local port number, process ID, process start time, and remote port 
    /// number the following formula must be used. A function for converting from network byte order
    /// (big endian) to host byte order (little endian) can be found in Winsock2.h
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_TCPROW_OWNER_PID
    {
        /// <summary>
        /// The field order and 4-byte sizes must match the native row exactly: state, local
        /// address, local port, remote address, remote port, pid. That gives 24 bytes per row, and
        /// the loop steps through the buffer by this size.
        /// </summary>
        public MibTcpState state;

        /// <summary>
        /// The address is kept exactly as the native table lays it out. Passing it to IPAddress
        /// gives the dotted form directly, with no byte swap.
        /// </summary>
        public uint localAddr;

        /// <summary>
        /// The port takes a full 4-byte slot. Only the first two bytes carry the big-endian port,
        /// so the conversion reads bytes 0 and 1 and ignores the rest.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] localPort;

        public uint remoteAddr;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] remotePort;

        public int owningPid;
    }

    /// <summary>
    /// The structure contains information that describes a UDP connection in the
    /// MIB_UDPROW_OWNER_PID and MIB_UDP6ROW_OWNER_PID tables.
    /// </summary>
    /// <remarks>
    /// Some fields in this structure require some manipulation before they can be used. For example,
    /// to obtain the local port number and process ID, you must convert the fields from network byte
    /// order (big endian) to host byte order (little endian). A function for converting from network 
    /// byte order to host byte order can be found in Winsock2.h.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_UDPROW_OWNER_PID
    {
        /// <summary>
        /// The UDP row has no state or remote fields. It is 12 bytes: address, 4-byte port slot and
        /// pid.
        /// </summary>
        public uint localAddr;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] localPort;

        public int owningPid;
    }

    /// <summary>
    /// The structure contains a table with IPv4 listener information for the TCP protocol. The
    /// MIB_TCPTABLE_OWNER_PID structure is used by the GetExtendedTcpTable function.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_TCPTABLE_OWNER_PID
    {
        /// <summary>
        /// The native table is a 4-byte count followed by that many rows. This struct is used only
        /// to read the count, and the rows are walked by pointer arithmetic afterwards.
        /// </summary>
        public uint dwNumEntries;

        /// <summary>
        /// SizeConst is 1 only so the struct can be marshalled. The real row count comes from
        /// dwNumEntries, not from this array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1,
            ArraySubType = UnmanagedType.Struct)]
        public MIB_TCPROW_OWNER_PID[]
            table;
    }

    /// <summary>
    /// The structure contains a table of UDP listener information for the UDP protocol. This structure 
    /// is used by the GetExtendedUdpTable function.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_UDPTABLE_OWNER_PID
    {
        public uint dwNumEntries;

        /// <summary>
        /// As with the TCP table, only the leading count is relied on. Rows are read by pointer
        /// starting 4 bytes after the table start.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.Struct)]
        public MIB_UDPROW_OWNER_PID[] table;
    }






    /// <summary>
    /// The state of a Transmission Control Protocol (TCP) connection.
    /// </summary>
    public enum MibTcpState
    {
        /// <summary>
        /// All possible states.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// The TCP connection is closed. This is also the initial state of a 
        /// TCP connection.
        /// </summary>
        CLOSED = 1,

        /// <summary>
        /// The TCP connection is listening for a connection request.
        /// </summary>
        LISTENING = 2,

        /// <summary>
        /// The TCP connection is sending a connection request to a remote TCP 
        /// connection.
        /// </summary>
        SYN_SENT = 3,

        /// <summary>
        /// The TCP connection received a connection request from a remote TCP 
        /// connection.
        /// </summary>
        SYN_RCVD = 4,

        /// <summary>
        /// The TCP connection is open. The connection is ready for sending and 
        /// receiving data.
        /// </summary>
        ESTABLISHED = 5,

        /// <summary>
        /// The local application has initiated a graceful close and is waiting for the remote 
        /// application to acknowledge the connection termination request.
        /// </summary>
        FIN_WAIT1 = 6,

        /// <summary>
        /// The local application has initiated a graceful close and is waiting for the remote 
        /// application to terminate its connection.
        /// </summary>
        FIN_WAIT2 = 7,

        /// <summary>
        /// The local application received a connection termination request from the remote 
        /// application and sent an acknowledgment. This is a passive close and the local
        /// application is waiting for the local application to terminate the connection.
        /// </summary>
        CLOSE_WAIT = 8,

        /// <summary>
        /// The local application has initiated a close and the TCP connection is waiting for 
        /// acknowledgement of the termination request.
        /// </summary>
        CLOSING = 9,

        /// <summary>
        /// The local application received a connection termination request from the remote 
        /// application and sent an acknowledgment. This is a passive close and the local
        /// application is waiting for the local application to terminate the connection.
        /// </summary>
        LAST_ACK = 10,

        /// <summary>
        /// The TCP connection is waiting for enough time to pass to ensure that the remote 
        /// application received the acknowledgment of its connection termination request.
        /// </summary>
        TIME_WAIT = 11,

        /// <summary>
        /// The transmission control buffer (TCB) for the TCP connection is being deleted.
        /// </summary>
        DELETE_TCB = 12,
    }

    /// <summary>
    /// Protocol supported by
    /// <see cref="TcpConnectionsSnapshotService"/> and
    /// <see cref="UdpConnectionsSnapshotService"/>
    /// </summary>
    public enum Protocol
    {
        /// <summary>
        /// Transmission Control Protocol
        /// </summary>
        TCP =0,

        /// <summary>
        /// User Datagram Protocol
        /// </summary>
        UDP
    }

    /// <summary>
    /// Determines the type of TCP table structure retrieved by the 
    /// <see cref="TcpConnectionsSnapshotService"/> object.
    /// </summary>
    public enum TcpTableCategory
    {
        /// <summary>
        /// A TCP table that contains only IPv4 listeners.
        /// </summary>
        TCP_TABLE_BASIC_LISTENER,

        /// <summary>
        /// A TCP table that contains only IPv4 connections.
        /// </summary>
        TCP_TABLE_BASIC_CONNECTIONS,

        /// <summary>
        /// A TCP table that contains all IPv4 connections.
        /// </summary>
        TCP_TABLE_BASIC_ALL,

        /// <summary>
        /// A TCP table that contains only IPv4 listeners. For each connection, 
        /// the owning process ID (PID) is included.
        /// </summary>
        TCP_TABLE_OWNER_PID_LISTENER,

        /// <summary>
        /// A TCP table that contains only IPv4 connections. For each connection, 
        /// the owning process ID (PID) is included.
        /// </summary>
        TCP_TABLE_OWNER_PID_CONNECTIONS,

        /// <summary>
        /// A TCP table that contains all IPv4 connections. For each connection, 
        /// the owning process ID (PID) is included.
        /// </summary>
        TCP_TABLE_OWNER_PID_ALL,

        /// <summary>
        /// A TCP table that contains only IPv4 listeners. For each connection, 
        /// the owning process ID (PID) and the module associated with the owning 
        /// PID is included.
        /// </summary>
        TCP_TABLE_OWNER_MODULE_LISTENER,

        /// <summary>
        /// A TCP table that contains only IPv4 connections. For each connection, 
        /// the owning process ID (PID) and the module associated with the owning 
        /// PID is included.
        /// </summary>
        TCP_TABLE_OWNER_MODULE_CONNECTIONS,

        /// <summary>
        /// A TCP table that contains all IPv4 connections. For each connection, 
        /// the owning process ID (PID) and the module associated with the owning 
        /// PID is included.
        /// </summary>
        TCP_TABLE_OWNER_MODULE_ALL
    }

    /// <summary>
    /// Determines the type of UDP table structure retrieved by the 
    /// <see cref="UdpConnectionsSnapshotService"/> object.
    /// </summary>
    public enum UdpTableCategory
    {
        /// <summary>
        /// A UDP table that contains only IPv4 listener information.
        /// </summary>
        UDP_TABLE_BASIC,

        /// <summary>
        /// A UDP table that contains the IPv4 listener information and the owning process ID (PID). 
        /// </summary>
        UDP_TABLE_OWNER_PID,

        /// <summary>
        /// A UDP table that contains the IPv4 listener information, owning process ID (PID), and the 
        /// module associated with the owning PID.
        /// </summary>
        UDP_TABLE_OWNER_MODULE,
    }

    /// <summary>
    /// Gets the snapshot (List) of all Tcp connections and the processes that were connected to them, 
    /// retrieved from the operating system.
    /// </summary>
    public sealed class TcpConnectionsSnapshotService 
    {
        /// <summary>
        /// The address family for IPv4 addresses.
        /// </summary>
        private const int AF_INET = 2;

        /// <summary>
        /// The GetExtendedTcpTable function retrieves a table that contains a list of IPv4 
        /// or IPv6 TCP endpoints that were connected on the system. The table also includes the process
        /// ID (PID) for each entry. The list of TCP endpoints is sorted by local IP address, local port,
        /// remote IP address, and remote port.
        /// </summary>
        /// <param name="pTcpTable">
        /// A pointer to a buffer that receives the TCP connection table as a MIB_TCPTABLE_OWNER_PID or
        /// MIB_TCP6TABLE_OWNER_PID. See the Remarks section for more information.
        /// </param>
        /// <param name="pdwSize">
        /// A pointer to a variable that contains the size, in bytes, of the table that contains the list
        /// of TCP endpoints. If the buffer specified by the pTcpTable parameter is not large enough to 
        /// hold the returned table, the function returns ERROR_INSUFFICIENT_BUFFER and sets the variable
        /// pointed to by pdwSize to the required buffer size. See the Remarks section for more 
        /// information.
        /// </param>
        /// <param name="bOrder">
        /// <c>true</c> to sort the table in the order of the local IP address, local port, 
        /// remote IP address, and remote port; otherwise, <c>false</c>.
        /// </param>
        /// <param name="ulAf">
        /// The version of the IP used by the TCP endpoints. This can be one of the following values.
        /// <c>AF_INET</c> 
        /// The IPv4 address family. 
        /// <c>AF_INET6</c> 
        /// The IPv6 address family. 
        /// </param>
        /// <param name="tableClass">
        /// The type of TCP table structure to retrieve. This parameter can be one of the following values.
        /// 
        /// Value- Meaning
        /// <c>TCP_TABLE_BASIC_LISTENER</c> - A TCP table that contains only IPv4 or IPv6 listeners.
        /// 
        /// <c>TCP_TABLE_BASIC_CONNECTIONS</c> - A TCP table that contains only IPv4 or IPv6 connections.
        /// 
        /// <c>TCP_TABLE_BASIC_ALL</c> - A TCP table that contains all IPv4 or IPv6 connections.
        /// 
        /// <c>TCP_TABLE_OWNER_PID_LISTENER</c> - A TCP table that contains only IPv4 or IPv6 listeners. 
        /// For each connection, the owning process ID (PID) is included.
        /// 
        /// TCP_TABLE_OWNER_PID_CONNECTIONS - A TCP table that contains only IPv4 or IPv6 connections. 
        /// For each connection, the owning process ID (PID) is included.
        /// 
        /// TCP_TABLE_OWNER_PID_ALL - A TCP table that contains all IPv4 or IPv6 connections. For each 
        /// connection, the owning process ID (PID) is included.
        /// 
        /// TCP_TABLE_OWNER_MODULE_LISTENER - A TCP table that contains only IPv4 or IPv6 listeners. 
        /// For each connection, the owning process ID (PID) and the module associated with the owning 
        /// PID is included. The module information is not available and zeros are returned for the 
        /// owning module information when a 32-bit process calls this function.
        /// 
        /// TCP_TABLE_OWNER_MODULE_CONNECTIONS - A TCP table that contains only IPv4 or IPv6 connection
        /// information. For each connection, the owning process ID (PID) and the module associated with
        /// the owning PID is included. The module information is not available and zeros are returned
        /// for the owning module information when a 32-bit process calls this function.  
        /// 
        /// TCP_TABLE_OWNER_MODULE_ALL - A TCP table that contains all IPv4 or IPv6 connections. For
        /// each connection, the owning process ID (PID) and the module associated with the owning PID 
        /// is included. The module information is not available and zeros are returned for the owning
        /// module information when a 32-bit process calls this function.
        /// </param>
        /// <param name="reserved">This parameter is reserved.</param>
        /// <returns>
        /// If the function succeeds, the return value is NO_ERROR (= 0) and the variable pointed to 
        /// by pdwSize contains the number of bytes that the function returned in the buffer pointed 
        /// to by pTcpTable. If the returned table has no TCP endpoint information, for example, the
        /// function sets pdwSize to sizeof(MIB_TCPTABLE_OWNER_PID) and returns NO_ERROR. If the 
        /// function fails, the return value can be one of the following. 
        /// 
        /// ERROR_INSUFFICIENT_BUFFER (= 122) - The buffer pointed to by the pTcpTable parameter is not 
        /// large enough to hold the requested data and the function sets the variable pointed to by 
        /// pdwSize to the required buffer size. The calling function should allocate pdwSize bytes for
        /// the buffer pointed to by pTcpTable and call the function again . 
        /// 
        /// ERROR_INVALID_PARAMETER (= 87) - The parameter is incorrect. This error value is returned if
        /// the ulAf parameter is not a valid value or if the tableClass parameter is not a valid value. 
        /// 
        /// ERROR_NOT_SUPPORTED (= 50) - The operating system does not support this structure. For 
        /// example, the TCP_TABLE_OWNER_PID_* and the TCP_TABLE_OWNER_MODULE_* values for the 
        /// tableClass parameter require at least Windows XP with SP2. 
        /// 
        /// Other values - Error code returned by GetLastError.
        /// </returns>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int
           ulAf, TcpTableCategory tableClass, uint reserved = 0);

        /// <summary>
        /// Gets the snapshot (List) of all Tcp connections and the processes that were connected to them, 
        /// retrieved from the operating system.
        /// </summary>
        /// <returns>
        /// Collection of <see cref="TcpConnectedClientProcessInfo"/> that represents 
        /// Tcp connections on the local computer.
        /// </returns>
        public Collection<TcpConnectedClientProcessInfo> FetchAll()
        {
            // Starting at zero makes the first call fail with ERROR_INSUFFICIENT_BUFFER. The
            // native side then writes the required byte count back into this variable.
            int bufferSize = 0;

            // Get the size of the returned table. First call with a nul buffer.
            GetExtendedTcpTable(IntPtr.Zero, ref bufferSize, true, 
                AF_INET, TcpTableCategory.TCP_TABLE_OWNER_PID_ALL);

            List<TcpConnectedClientProcessInfo> result;
            // Allocate buffer and get actual TcpTable
            IntPtr tcpTableRecordBuffer = Marshal.AllocHGlobal(bufferSize);
            try
            {
                // The second call reuses the size from the first call. If connections were added
                // in between, the table may no longer fit. The call then returns a non-zero code
                // and an empty result is returned.
                uint retVal = GetExtendedTcpTable(tcpTableRecordBuffer, ref bufferSize, true, AF_INET, 
                    TcpTableCategory.TCP_TABLE_OWNER_PID_ALL);
                // Returning from inside the try block still runs the finally block, so the
                // unmanaged buffer is freed on this path too.
                if (retVal != 0) return new Collection<TcpConnectedClientProcessInfo>();

                // Only dwNumEntries is used from this copy. The one-element array describes at
                // most the first row.
                MIB_TCPTABLE_OWNER_PID tab = (MIB_TCPTABLE_OWNER_PID)
                    Marshal.PtrToStructure(tcpTableRecordBuffer, typeof(MIB_TCPTABLE_OWNER_PID));

                // get next row in the buffer - the first record is the count of records 
                IntPtr tableRowPtr = (IntPtr)((long)tcpTableRecordBuffer + 
                    Marshal.SizeOf(tab.dwNumEntries));

                result = new List<TcpConnectedClientProcessInfo>();
                // The count is read as a uint and compared to an int index. A count of zero yields
                // an empty list.
                for (int i = 0; i < tab.dwNumEntries; i++)
                {
                    // Each row is copied out of unmanaged memory. This happens before the finally
                    // block frees the buffer, so no entry keeps a pointer into it.
                    var row = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(tableRowPtr, 
                        typeof(MIB_TCPROW_OWNER_PID));


                    // Building each entry looks up its owning process. A large table therefore
                    // costs one process lookup per row.
                    var tcpInfo = new TcpConnectedClientProcessInfo(
                       new IPAddress(row.localAddr),
                       new IPAddress(row.remoteAddr),

                       // ports are stored in network byte order (big-endian)
                       // on little-endian computer we must convert from big-endian to little-endian
                       // that's why we have to reverse the bytes array
                       BitConverter.ToUInt16(new[] { row.localPort[1], row.localPort[0] }, 0),
                       BitConverter.ToUInt16(new[] { row.remotePort[1], row.remotePort[0] }, 0),
                       row.owningPid, row.state);


                    // The pointer advances by the marshalled row size, 24 bytes. For example, row
                    // 2 starts at offset 4 + 2 × 24 = 52 from the buffer start.
                    result.Add(tcpInfo);
                    // get next row in the buffer
                    tableRowPtr = (IntPtr)((long)tableRowPtr + Marshal.SizeOf(row));
                }
            }
            finally
            {
                // AllocHGlobal memory is not collected by the GC. This free is the only release of
                // the buffer, on success, failure and exception alike.
                Marshal.FreeHGlobal(tcpTableRecordBuffer);
            }
            // Distinct uses default equality on these entries. The result is wrapped in a new
            // Collection, so callers get their own list.
            return new Collection<TcpConnectedClientProcessInfo>(result.Distinct().ToList());
        }
    }

    /// <summary>
    /// Holds common information for both listening and connected processes
    /// down to the TCP level.
    /// </summary>
    public sealed class TcpConnectedClientProcessInfo : ConnectedClientProcessInfoBase
    {
        /// <summary>
        /// IPv4 address of the local computer.
        /// </summary>
        [DisplayName("Local Address")]
        public IPAddress LocalAddress => _localAddress;

        /// <summary>
        /// Local port of <see cref="LocalAddress"/> (Described by RFC 793)
        /// </summary>
        [DisplayName("Local Port")] 
        public ushort LocalPort => _localPort;

        /// <summary>
        /// IPv4 address of the remote connection, or <see cref="IPAddress.Any"/>
        /// if there is no connection.
        /// </summary>
        [DisplayName("Remote Address")]
        public IPAddress RemoteAddress => _remoteAddress;

        /// <summary>
        ///  Remote port for the <see cref="RemoteAddress"/> (Described by RFC 793)
        /// </summary>
        [DisplayName("Remote Port")]
        public ushort RemotePort => _remotePort;

        /// <summary>
        /// Status of the TCP connection (Described by RFC 793)
        /// </summary>
        [DisplayName("State")]
        public MibTcpState State => _state;


        #region private state
        private readonly IPAddress _localAddress;
        private readonly IPAddress _remoteAddress;
        /// <summary>
        /// The ports are already in host order here. Conversion from network order happens only
        /// while reading the native rows.
        /// </summary>
        private readonly ushort _localPort;
        private readonly ushort _remotePort;
        private readonly MibTcpState _state;
        #endregion

        public override string ToString()
        {
            return string.Format("TCP Local:{0}:{1}\tRemote:{2}:{3}\t{4}\t{5}",
                _localAddress, _localPort, _remoteAddress, _remotePort,
                _state, base.ToString());
        }

        /// <summary>
        /// The base constructor runs first, so the process lookup happens before the address and
        /// port fields are set.
        /// </summary>
        public TcpConnectedClientProcessInfo(IPAddress localIp, IPAddress remoteIp, 
            ushort localPort, ushort remotePort,int pId, MibTcpState state) : base(pId)
        {
            this._localAddress = localIp;
            this._remoteAddress = remoteIp;
            this._localPort = localPort;
            this._remotePort = remotePort;
            this._state = state;
        }
    }

    /// <summary>
    /// Gets the snapshot (List) of all Udp connections and the processes that were connected to them,
    /// retrieved from the operating system.
    /// </summary>
    public sealed class UdpConnectionsSnapshotService
    {
        /// <summary>
        /// The address family for IPv4 addresses.
        /// </summary>
        private const int AF_INET = 2;

        /// <summary>
        /// The GetExtendedUdpTable function retrieves a table that contains a list of UDP endpoints 
        /// available to the application, and the process ID.
        /// </summary>
        /// <param name="pUdpTable">
        /// A pointer to a buffer that receives the table of UDP connections as a MIB_UDPTABLE_OWNER_PID
        /// structure or a MIB_UDP6TABLE_OWNER_PID structure. See the Remarks section for more 
        /// information.
        /// </param>
        /// <param name="pdwSize">
        /// A pointer to a variable that contains the size, in bytes, of the table that contains 
        /// the list of UDP endpoints. If the buffer specified by the pUdpTable parameter is not 
        /// large enough to hold the returned table, the function returns ERROR_INSUFFICIENT_BUFFER
        /// and sets the pdwSize parameter to the required buffer size. See the Remarks section for 
        /// more information.
        /// </param>
        /// <param name="bOrder">
        /// <c>true</c> to sort the table by local IP address and local port number; otherwise, 
        /// <c>false</c>.
        /// </param>
        /// <param name="ulAf">
        ///  The version of the IP used by the UDP endpoints. This can be one of the following values.
        ///  
        ///  <c>AF_INET</c> The IPv4 address family. 
        ///  
        ///  <c>AF_INET6</c> The IPv6 address family. 
        /// </param>
        /// <param name="tableClass">
        /// The type of UDP table structure to retrieve. This parameter can be one of the following 
        /// values.
        /// 
        /// <c>UDP_TABLE_BASIC</c> - A UDP table that contains only IPv4 or IPv6 listener information.
        /// <c>UDP_TABLE_OWNER_PID</c> - A UDP table that contains the IPv4 or IPv6 listener information
        /// and the owning process ID (PID).
        /// <c>UDP_TABLE_OWNER_MODULE</c> - A UDP table that contains the IPv4 or IPv6 listener 
        /// information, owning process ID (PID), and the module associated with the owning PID.
        /// The module information is not available and zeros are returned for the owning module
        /// information when a 32-bit process calls this function.
        /// </param>
        /// <param name="reserved">This parameter is reserved.</param>
        /// <returns>
        /// If the function succeeds, the return value is <c>NO_ERROR</c> and the variable pointed to 
        /// by pdwSize contains the number of bytes that the function returned in the buffer pointed 
        /// to by pUdpTable. If the returned table has no UDP endpoint information, for example, the 
        /// function sets pdwSize to sizeof(MIB_UDPTABLE_OWNER_PID) and returns NO_ERROR. If the 
        /// function fails, the return value can be one of the following.
        /// 
        /// <c>ERROR_INSUFFICIENT_BUFFER (= 122)</c> - The buffer pointed to by the pUdpTable parameter 
        /// is not large enough to hold the requested data and the function sets the variable pointed 
        /// to by pdwSize to the required buffer size. The calling function should allocate pdwSize 
        /// bytes for the buffer pointed to by pUdpTable and call the function again . 
        /// 
        /// <c>ERROR_INVALID_PARAMETER (= 87)</c> - The parameter is incorrect. This error value is 
        /// returned if the ulAf parameter is not a valid address family or if the tableClass parameter
        /// is not a valid value. 
        /// 
        /// <c>ERROR_NOT_SUPPORTED (= 50)</c> - The operating system does not support this structure. 
        /// For example, only Windows XP with SP1 and Windows Server 2003 support IPv6 and GetExtendedUdpTable
        /// fails if the caller attempts to retrieve UDP over IPv6 endpoint information on your operating 
        /// system.
        /// </returns>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint GetExtendedUdpTable(IntPtr pUdpTable, ref int pdwSize, bool
           bOrder, int ulAf, UdpTableCategory tableClass, uint reserved = 0);


        /// <summary>
        /// Gets the snapshot (List) of all Udp connections and the processes that were connected to them, 
        /// retrieved from the operating system.
        /// </summary>
        /// <returns>
        /// Collection of <see cref="UdpConnectedClientProcessInfo"/> that represents 
        /// Udp connections on the local computer.
        /// </returns>
        public Collection<UdpConnectedClientProcessInfo> FetchAll()
        {
            // As in the TCP service, the zero size forces the first call to report the required
            // buffer size.
            int bufferSize = 0;

            // Get the size of the returned table. First call with a nul buffer.
            GetExtendedUdpTable(IntPtr.Zero, ref bufferSize, true,
                AF_INET, UdpTableCategory.UDP_TABLE_OWNER_PID);

            List<UdpConnectedClientProcessInfo> result;
            // Allocate buffer and get actual UdpTable
            IntPtr tcpTableRecordBuffer = Marshal.AllocHGlobal(bufferSize);
            try
            {
                // The table class must stay UDP_TABLE_OWNER_PID, because the row struct assumes
                // the pid layout. The module variant has a larger row and would misalign every row
                // after the first.
                uint retVal = GetExtendedUdpTable(tcpTableRecordBuffer, ref bufferSize, true, AF_INET,
                    UdpTableCategory.UDP_TABLE_OWNER_PID);
                // A non-zero code, such as a table that grew between the two calls, gives an empty
                // collection. The buffer is still freed in the finally block.
                if (retVal != 0) return new Collection<UdpConnectedClientProcessInfo>();

                MIB_UDPTABLE_OWNER_PID tab = (MIB_UDPTABLE_OWNER_PID)
                    Marshal.PtrToStructure(tcpTableRecordBuffer, typeof(MIB_UDPTABLE_OWNER_PID));

                // get next row in the buffer - the first record is the count of records 
                IntPtr tableRowPtr = (IntPtr)((long)tcpTableRecordBuffer +
                    Marshal.SizeOf(tab.dwNumEntries));

                result = new List<UdpConnectedClientProcessInfo>();
                // A count of zero skips the loop and returns an empty collection.
                for (int i = 0; i < tab.dwNumEntries; i++)
                {
                    // Each row is 12 bytes. For example, row 3 starts at 4 + 3 × 12 = 40 bytes
                    // into the buffer.
                    var row = (MIB_UDPROW_OWNER_PID)Marshal.PtrToStructure(tableRowPtr, 
                        typeof(MIB_UDPROW_OWNER_PID));
                    var udpInfo = new UdpConnectedClientProcessInfo(
                        new IPAddress(row.localAddr),

                        // ports are stored in network byte order (big-endian)
                        // on little-endian computer we must convert from big-endian to little-endian
                        // that's why we have to reverse the bytes array
                        BitConverter.ToUInt16(new[] { row.localPort[1], row.localPort[0] }, 0),
                        row.owningPid);
                    result.Add(udpInfo);

                    // get next row in the buffer
                    tableRowPtr = (IntPtr)((long)tableRowPtr + Marshal.SizeOf(row));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(tcpTableRecordBuffer);
            }

            // The rows are copied into a new Collection after the unmanaged buffer has been freed.
            return new Collection<UdpConnectedClientProcessInfo>(result.Distinct().ToList());
        }
    }

    /// <summary>
    /// Holds information for a process listening on a UDP port.
    /// </summary>
    public sealed class UdpConnectedClientProcessInfo : ConnectedClientProcessInfoBase
    {
        /// <summary>
        /// Local IP addresses on which the process is listening. These addresses will be one of the
        /// following. 
        ///  = IP address of local computer (on either interface if you have two or more network cards), 
        /// <c>INADDR_ANY (= 0)</c> The process will listen on all installed network cards. 
        /// <c>INADDR_LOOPBACK (= 16777343)</c> The process will listen on the loopback network card.
        /// </summary>
        [DisplayName("Local Address")]
        public IPAddress LocalAddress => _localAddress;

        /// <summary>
        /// The local port on which the listening process is receiving data. 
        /// </summary>
        [DisplayName("Local Port")]  public uint LocalPort => _localPort;


        #region private state
        private readonly IPAddress _localAddress;
        private readonly uint _localPort;
        #endregion
     

        public override string ToString()
        {
            
            return string.Format("UDP:{0}:{1}\t{2}", _localAddress, _localPort,  base.ToString());
        }

        /// <summary>
        /// The local port is stored as a uint but is always filled from a 16-bit value.
        /// </summary>
        public UdpConnectedClientProcessInfo(IPAddress localAddress, uint localPort, int pId) : base(pId)
        {
            this._localAddress = localAddress;
            this._localPort = localPort;
        }
    }
}
