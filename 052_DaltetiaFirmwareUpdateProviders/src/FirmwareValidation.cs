/*
 * Accepts a parsed firmware file only when its stored checksum equals the CRC computed while
 * reading it and its model number equals the target device's model.
 */
using System.ComponentModel.Composition;

namespace Daltetia.Firmware.Update.Providers
{
    [Export(typeof(IFirmwareFileValidation))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    internal class FirmwareValidation : IFirmwareFileValidation
    {
        public bool IsValid(FirmwareFile firmware, ushort deviceModelNumber)
        {
            return firmware.FileCheckSum.Equals(firmware.CalculatedCrc) &&
                   firmware.FirmwareModel.Equals(deviceModelNumber);
        }
    }
}
