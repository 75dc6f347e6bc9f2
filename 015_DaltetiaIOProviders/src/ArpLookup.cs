/*
 * Resolves an IPv4 address to a MAC address string on Windows through the IP Helper library.
 * GetMacAddressForIpAsync moves the work onto the thread pool and first searches the system
 * neighbor table that GetIpNetTable2 returns. Only when that search finds nothing does it send an
 * ARP request with SendARP. Both paths format six bytes as colon-separated uppercase hex, and
 * every failure ends in an empty string rather than an exception reaching the caller.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Daltetia.IO.Providers
{
    internal static class ArpLookup
    {
        private const int AF_INET = 2; // IPv4
        private const int NO_ERROR = 0;

        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int GetIpNetTable2(int Family, out IntPtr Table);

        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern void FreeMibTable(IntPtr Table);

        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(uint destIP, uint srcIP, byte[] macAddr, ref int physicalAddrLen);

        /// <summary>
        /// Returns an empty string for a null address, when neither lookup finds the address, and
        /// on any exception, which is written to the debug output. The native calls block, so they
        /// run inside Task.Run.
        /// </summary>
        public static async Task<string> GetMacAddressForIpAsync(IPAddress ipAddress)
        {
            if (ipAddress == null)
                return string.Empty;

            try
            {
                // Await the inner task and return its result
                return await Task.Run(() =>
                {
                    // The four address bytes are read as a uint without being reordered, so the
                    // value keeps network byte order in memory. The cache rows are compared in
                    // that form, and SendARP is passed the same value.
                    uint targetIp = BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0);

                    string macFromCache = GetMacFromCache(targetIp);
                    if (!string.IsNullOrEmpty(macFromCache))
                        return macFromCache;

                    return GetMacUsingSendArp(targetIp);
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Failed to get MAC address for {ipAddress}: {ex.Message}");
                return string.Empty;
            }
        }


        /// <summary>
        /// Mirrors the IPv4 view of the native socket address; the padding array pads the address
        /// out before the row's next field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SOCKADDR_INET
        {
            public ushort sin_family;
            public ushort sin_port;
            public uint sin_addr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] padding;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_IPNET_ROW2
        {
            public SOCKADDR_INET Address;
            public uint InterfaceIndex;
            public ulong InterfaceLuid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] PhysicalAddress;
            public uint PhysicalAddressLength;
            public uint State;
            public byte Flags;
            public uint ReachabilityTime;
        }

        /// <summary>
        /// Walks the table row by row, stepping by the marshalled row size. It returns the first
        /// IPv4 row whose address equals targetIp and whose hardware address has at least six
        /// bytes. A matching row with a shorter address is skipped and the scan goes on. The native
        /// table is freed in finally on every path, including the early returns.
        /// </summary>
        private static string GetMacFromCache(uint targetIp)
        {
            IntPtr pTable = IntPtr.Zero;
            try
            {
                int ret = GetIpNetTable2(AF_INET, out pTable);
                if (ret != NO_ERROR || pTable == IntPtr.Zero)
                    return string.Empty;

                // The table begins with a 32-bit entry count, and the rows follow it at the next
                // 8-byte boundary because each row holds a 64-bit field.
                uint numEntries = (uint)Marshal.ReadInt32(pTable);
                if (numEntries == 0)
                    return string.Empty;

                int rowSize = Marshal.SizeOf<MIB_IPNET_ROW2>();
                IntPtr rowPtr = IntPtr.Add(pTable, sizeof(ulong));

                for (int i = 0; i < numEntries; i++)
                {
                    var row = Marshal.PtrToStructure<MIB_IPNET_ROW2>(rowPtr);
                    if (row.Address.sin_family == AF_INET && row.Address.sin_addr == targetIp)
                    {
                        if (row.PhysicalAddressLength >= 6) // MAC address is at least 6 bytes
                        {
                            byte[] mac = new byte[6];
                            Array.Copy(row.PhysicalAddress, mac, 6);
                            return FormatMacAddress(mac);
                        }
                    }

                    rowPtr = IntPtr.Add(rowPtr, rowSize);
                }
            }
            finally
            {
                if (pTable != IntPtr.Zero)
                    FreeMibTable(pTable);
            }

            return string.Empty;
        }

        private static string GetMacUsingSendArp(uint targetIp)
        {
            byte[] macAddr = new byte[6];
            int macAddrLen = macAddr.Length;

            // On success all six bytes of the buffer are formatted, whatever length SendARP writes
            // back into macAddrLen.
            int ret = SendARP(targetIp, 0, macAddr, ref macAddrLen);
            if (ret == NO_ERROR)
            {
                return FormatMacAddress(macAddr);
            }

            return string.Empty;
        }

        /// <summary>
        /// Example: bytes 00 1A 2B 3C 4D 5E give "00:1A:2B:3C:4D:5E". Every byte of a longer array
        /// is joined, and null or fewer than six bytes give an empty string.
        /// </summary>
        private static string FormatMacAddress(byte[] macBytes)
        {
            if (macBytes == null || macBytes.Length < 6)
                return string.Empty;

            return string.Join(":", macBytes.Select(b => b.ToString("X2")));
        }
    }
}
