/*
 * Contract for building FirmwareFile results from one path, from embedded resources, or from
 * several paths plus a model number.
 */
using System.Collections.Generic;

namespace Daltetia.Firmware.Update
{
    public interface IFirmwareFileReader
    {
        FirmwareFile ReadFile(string fileLocation);
        IEnumerable<FirmwareFile> ReadFilesFromResources();
        FirmwareFile ReadFiles(IEnumerable<string> fileLocations, ushort desiredModelNumbers);
    }
}
