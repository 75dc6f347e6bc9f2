/*
 * Pairs a local IPv4 address with its subnet mask, both required and fixed at construction.
 * Membership, subnet sharing and prefix length are all computed from the raw address bytes. Value
 * equality over address and mask lets instances act as dictionary keys or be compared directly.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Daltetia.IO
{
    public sealed class LocalIpv4Network : IEquatable<LocalIpv4Network>
    {
        public LocalIpv4Network(IPAddress address, IPAddress mask)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address));
            Mask = mask ?? throw new ArgumentNullException(nameof(mask));
        }

        public IPAddress Address { get; }

        public IPAddress Mask { get; }

        public int PrefixLength => Mask.GetAddressBytes().Sum(b => CountBits(b));

        public bool Contains(IPAddress ip)
        {
            // A null or non-IPv4 address simply counts as not contained rather than raising an
            // error.
            if (ip == null || ip.AddressFamily != AddressFamily.InterNetwork) return false;

            var target = ip.GetAddressBytes();
            var network = Address.GetAddressBytes();
            var mask = Mask.GetAddressBytes();

            for (var i = 0; i < 4; i++)
            {
                if ((target[i] & mask[i]) != (network[i] & mask[i])) return false;
            }

            return true;
        }

        /// <summary>
        /// True only when both masks are identical and the other network's address falls inside
        /// this one.
        /// </summary>
        public bool SharesSubnetWith(LocalIpv4Network other)
            => other != null && Mask.Equals(other.Mask) && Contains(other.Address);

        public static bool IsLinkLocal(IPAddress ip)
        {
            var b = ip?.GetAddressBytes();
            // Matches 169.254.x.x only for four-byte addresses; a null address yields false.
            return b != null && b.Length == 4 && b[0] == 169 && b[1] == 254;
        }

        public bool Equals(LocalIpv4Network other) 
            => other != null && Address.Equals(other.Address) && Mask.Equals(other.Mask);

        public override bool Equals(object obj) => Equals(obj as LocalIpv4Network);

        /// <summary>
        /// Multiplies by 397 before XOR, so swapping the address and mask values gives a different
        /// hash.
        /// </summary>
        public override int GetHashCode() => (Address.GetHashCode() * 397) ^ Mask.GetHashCode();

        public override string ToString() => $"{Address}/{PrefixLength}";

        private static int CountBits(byte b)
        {
            var count = 0;
            while (b != 0)
            {
                count += b & 1;
                b >>= 1;
            }
            return count;
        }
    }
}
