/*
 * Single check of whether a FirmwareFile suits a given device model number.
 */
namespace Daltetia.Firmware.Update
{
    public interface IFirmwareFileValidation
    {
        bool IsValid(FirmwareFile file, ushort deviceModelNumber);
    }
}
