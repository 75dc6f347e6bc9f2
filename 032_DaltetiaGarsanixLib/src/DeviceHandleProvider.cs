/*
 * Splits 32-bit object handles into a device address (upper 16 bits) and an object number (lower
 * 16 bits), and checks protocol-type words.
 */
namespace Daltetia.GarsanixLib
{
    public sealed class DeviceHandleProvider
    {
        public string CrackObjectHandleAsString(uint objectHandle)
        {
            // For handle 0x00050002 this gives "0x00050002 (address=0x0005(00005),
            // object=0x0002(00002), isPCHandle=False)".
            return string.Format("0x{0:X8} (address=0x{1:X4}({1:D5}), object=0x{2:X4}({2:D5}), isPCHandle={3})",
                objectHandle, GetDeviceAddress(objectHandle), GetObjectNumber(objectHandle), IsPcHandle(objectHandle));
        }


        public eAssignmentTypes GetAssignmentType(uint uProtocolType)
        {
            // Bits 14 and up become the assignment type, so a 16-bit protocol type yields a value
            // from 0 to 3.
            uProtocolType >>= 14;
            return (eAssignmentTypes)uProtocolType;
        }


        public uint GetDeviceAddress(uint uHandle) => (uHandle & GarsanixInternalConstants.uDeviceAddressMask) >> GarsanixInternalConstants.uDeviceAddressShift;


        /// <summary>
        /// Unlike GetDeviceAddress, this leaves the address in place: 0x00050002 gives 0x00050000
        /// here but 5 there.
        /// </summary>
        public uint GetDeviceHandle(uint uHandle) => uHandle & GarsanixInternalConstants.uDeviceAddressMask;


        public uint GetObjectNumber(uint uHandle) => uHandle & 65535u;


        public bool IsPcHandle(uint uHandle) => ((uHandle & GarsanixConstants.uPCHandle) == GarsanixConstants.uPCHandle);


        public bool ValidProtocolType(uint uProtocolType)
        {
            uint uTransportMask = 13054u;
            // Valid only when the assignment type is below 3 and no bit of the transport mask is
            // set.
            return (int)GetAssignmentType(uProtocolType) < 3 && ((uProtocolType & uTransportMask) == 0);
        }
    }
}
