/*
 * Tells whether a model number and firmware version number pair is supported.
 */
namespace Daltetia.IO
{
    public interface IModelFirmwareSupported
    {
        bool IsSupported(int modelNumber, int firmwareVersionNumber);
    }
}
