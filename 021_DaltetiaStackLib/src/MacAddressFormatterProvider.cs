using System.Net.NetworkInformation;

namespace Daltetia.StackLib
{
    // takes a MAC address (PhysicalAddress object) and returns a properly formatted MAC address (string)
    internal sealed class MacAddressFormatterProvider
    {
        // ***************************************************
        public string Format( PhysicalAddress macAddress )
        {
            // A null address yields an empty string.
            if ( null == macAddress )
            {
                return string.Empty;
            }

            // Expects at least six bytes; fewer throws on indexing.
            var address = macAddress.GetAddressBytes();
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", 
                address[0], address[1], address[2], address[3], address[4], address[5]);
        }       
    }
}
