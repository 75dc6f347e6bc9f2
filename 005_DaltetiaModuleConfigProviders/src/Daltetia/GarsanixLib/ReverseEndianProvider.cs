/*
 * Converts big-endian (network order) values to host order through IPAddress.NetworkToHostOrder,
 * so on a little-endian host 0x12345678 becomes 0x78563412. Unsigned overloads cast through the
 * signed type of the same width, keeping the bits.
 */
using System;
using System.Net;

namespace Daltetia.GarsanixLib
{
    public class ReverseEndianProvider
    {
        public uint Parse(uint value)
        {
            return (uint) IPAddress.NetworkToHostOrder((int)value);
        }

        public int Parse(int value)
        {
            return IPAddress.NetworkToHostOrder(value);
        }

        public ushort Parse(ushort value)
        {
            return (ushort)IPAddress.NetworkToHostOrder((Int16)value);
        }

        public Int16 Parse(Int16 value)
        {
            return IPAddress.NetworkToHostOrder(value);
        }
    }
}
