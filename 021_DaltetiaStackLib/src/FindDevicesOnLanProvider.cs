/*
 * Reads the ARP table with two GetIpNetTable calls: the first gets the buffer size and the second
 * fills an unmanaged buffer. It then walks the rows and maps each usable IPv4 address to its
 * hardware address. The buffer is freed on every path out, and a missing library or entry point
 * gives an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Daltetia.StackLib
{
    /// <summary>
    /// Reads this machine's ARP table: each IPv4 neighbour with its hardware address. Where the
    /// table cannot be read (no iphlpapi, as off Windows) the result is empty.
    /// </summary>
    internal sealed class FindDevicesOnLanProvider
    {
        private const int MAXLEN_PHYSADDR = 8;
        private const uint MIB_IPNET_TYPE_INVALID = 2;

        /// <summary>
        /// Sequential layout with an 8-byte inline array gives a 24-byte row that matches the
        /// native row, so the loop can step through the rows by Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_IPNETROW
        {
            public uint dwIndex;
            public uint dwPhysAddrLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAXLEN_PHYSADDR)]
            public byte[] bPhysAddr;
            public uint dwAddr;
            public uint dwType;
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern int GetIpNetTable(IntPtr pIpNetTable, ref int pdwSize, bool bOrder);

        // ***************************************************
        public Dictionary<IPAddress, PhysicalAddress> FatchAll()
        {
            var result = new Dictionary<IPAddress, PhysicalAddress>();
            // The catches below cover only a missing DLL or entry point; the dictionary is then
            // returned as it stands, which is empty.
            try
            {
                var size = 0;
                // A null buffer only asks for the needed size; the returned status is not checked,
                // so size alone decides whether to go on.
                GetIpNetTable(IntPtr.Zero, ref size, false);
                if (size <= 0)
                {
                    return result;
                }

                var table = Marshal.AllocHGlobal(size);
                try
                {
                    // Any nonzero status returns the empty dictionary, and the finally block still
                    // frees the buffer.
                    if (GetIpNetTable(table, ref size, false) != 0)
                    {
                        return result;
                    }

                    // The table is a row count followed by the rows.
                    var count = Marshal.ReadInt32(table);
                    var rowSize = Marshal.SizeOf(typeof(MIB_IPNETROW));
                    for (var i = 0; i < count; i++)
                    {
                        // Rows start after the 4-byte count: with a 24-byte row, row 2 is read at
                        // byte 4 + 2 × 24 = 52.
                        var row = (MIB_IPNETROW)Marshal.PtrToStructure(table + 4 + i * rowSize, typeof(MIB_IPNETROW));
                        if (row.dwType == MIB_IPNET_TYPE_INVALID || row.dwPhysAddrLen == 0)
                        {
                            continue;
                        }

                        // At most 8 bytes are taken: a length of 6 copies the first six bytes of
                        // bPhysAddr.
                        var mac = new byte[System.Math.Min(row.dwPhysAddrLen, MAXLEN_PHYSADDR)];
                        Array.Copy(row.bPhysAddr, mac, mac.Length);
                        // This is indexer assignment, so a repeated address keeps the row read
                        // last.
                        result[new IPAddress(row.dwAddr)] = new PhysicalAddress(mac);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(table);
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }

            return result;
        }
    }
}
