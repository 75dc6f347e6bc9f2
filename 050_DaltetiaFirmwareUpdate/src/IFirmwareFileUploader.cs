/*
 * Async upload of a file to an IP address, returning an FtpStatus.
 */
using FluentFTP;
using System;
using System.Threading.Tasks;

namespace Daltetia.Firmware.Update
{
    public interface IFirmwareFileUploader
    {
        Task<FtpStatus> UploadAsync(string fileName, string ipAddress, IProgress<long> progress);
    }
}
