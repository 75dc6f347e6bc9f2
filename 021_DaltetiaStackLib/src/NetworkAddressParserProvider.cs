/*
 * Works out subnet facts from IPAddress byte arrays: the network address by ANDing with the mask,
 * the broadcast address by ORing with the inverted mask, and a same-subnet check built on the
 * network address. A static helper finds an address's mask by searching the IPv4 unicast addresses
 * of this machine's network interfaces. It returns the first match's mask, or null when the
 * address is not local.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Daltetia.StackLib
{
    internal sealed class NetworkAddressParserProvider
    {
        // ***************************************************
        public IPAddress GetNetworkAddress( IPAddress address, IPAddress subnetMask )
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            // An IPv4 address (4 bytes) with an IPv6 mask (16 bytes), or the reverse, throws here.
            if ( ipAdressBytes.Length != subnetMaskBytes.Length )
            {
                throw new ArgumentException( "Lengths of IP address and subnet mask do not match." );
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];

            for ( int i = 0; i < broadcastAddress.Length; i++ )
            {
                broadcastAddress[i] = (byte)( ipAdressBytes[i] & ( subnetMaskBytes[i] ) );
            }

            return new IPAddress( broadcastAddress );
        }

        // ***************************************************
        public static IPAddress GetSubnetMask( IPAddress address )
        {
            // Fluent / Extension calls are hard as hell to read, 
            // but I cannot resist this LINQ abuse! Looky: 

            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany( adapter =>
                    adapter.GetIPProperties().UnicastAddresses,
                    ( adapter, unicastIpAddressInformation ) => new { adapter, unicastIpAddressInformation } )
                .Where( c => c.unicastIpAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork )
                .Where( c => address.Equals( c.unicastIpAddressInformation.Address ) )
                .Select( c => c.unicastIpAddressInformation )
                .Select( unicastIpAddressInformation => unicastIpAddressInformation.IPv4Mask )
                .FirstOrDefault();
        }

        // ***************************************************
        public IPAddress GetBroadcastAddress( IPAddress address, IPAddress subnetMask )
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            // Same length rule as GetNetworkAddress.
            if ( ipAdressBytes.Length != subnetMaskBytes.Length )
            {
                throw new ArgumentException( "Lengths of IP address and subnet mask do not match." );
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];

            for ( int i = 0; i < broadcastAddress.Length; i++ )
            {
                broadcastAddress[i] = (byte)( ipAdressBytes[i] | ( subnetMaskBytes[i] ^ 255 ) );
            }

            return new IPAddress( broadcastAddress );
        }

        // ***************************************************
        public bool IsInSameSubnet( IPAddress address, IPAddress address2, IPAddress subnetMask )
        {
            IPAddress network1 = GetNetworkAddress( address, subnetMask );
            IPAddress network2 = GetNetworkAddress( address2, subnetMask );

            return network1.Equals( network2 );
        }       
    }
}
